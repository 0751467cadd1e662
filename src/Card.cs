using UnityEngine;

/// <summary>
/// A shape card of the shape explorer and the level-up reward. It shows the mesh's name and
/// description and its picture (the thumbnail when useThumbnailImage is set, otherwise the large
/// one); a locked mesh is shown greyed out. A lucky-dip card shows a mesh just won.
/// </summary>
public class Card : MonoBehaviour
{
	public DataModelMesh dataModelMesh;
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UIDragCamera uiDragCamera;
	public bool useThumbnailImage;
	public bool luckyDip;

	private static readonly Color LockedColour = new Color(0.35f, 0.35f, 0.35f, 1f);

	private UITexture Picture
	{
		get { return GetComponentInChildren<UITexture>(true); }
	}

	/// <summary>
	/// With showImage false the picture stays empty until ShowImage is called, e.g. once a won
	/// mesh's picture has been downloaded.
	/// </summary>
	public void SetMesh(DataModelMesh mesh, bool showImage = true)
	{
		dataModelMesh = mesh;
		titleLabel.text = mesh.localisedName;
		descriptionLabel.text = mesh.localisedDescription;

		if (showImage)
		{
			ShowImage(useThumbnailImage);
		}
		else if (Picture != null)
		{
			Picture.mainTexture = null;
		}

		if (luckyDip || mesh.unlocked)
		{
			CardUnlocked();
		}
		else if (Picture != null)
		{
			Picture.color = LockedColour;
		}
	}

	public void ShowImage(bool thumbnail)
	{
		UITexture picture = Picture;
		if (picture == null || dataModelMesh == null)
		{
			return;
		}

		picture.mainTexture = thumbnail ? dataModelMesh.GetTexture() : dataModelMesh.GetLargeTexture();
	}

	public void CardUnlocked()
	{
		if (Picture != null)
		{
			Picture.color = Color.white;
		}
	}

	/// <summary>
	/// Turns the card face down (back to the viewer) or face up, at once or over half a second.
	/// </summary>
	public void Flip(bool faceDown, bool immediate)
	{
		float y = faceDown ? 180f : 0f;
		if (immediate)
		{
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, y, transform.localEulerAngles.z);
		}
		else
		{
			iTween.RotateTo(gameObject, iTween.Hash("y", y, "time", 0.5f, "islocal", true, "easetype", "easeInOutQuad"));
		}
	}

	public void Clear()
	{
		dataModelMesh = null;
		luckyDip = false;
		titleLabel.text = string.Empty;
		descriptionLabel.text = string.Empty;
		if (Picture != null)
		{
			Picture.mainTexture = null;
		}
	}
}
