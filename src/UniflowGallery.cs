using UnityEngine;

/// <summary>
/// The row of module thumbnails in the module selection popup. Each child is one thumbnail; the
/// selected one is centred and shown larger.
/// </summary>
public class UniflowGallery : MonoBehaviour
{
	private const float SelectedScale = 1.25f;

	private int _selectedIndex;

	void Start()
	{
		ShowSelection();
	}

	/// <summary>
	/// Moves the selection one thumbnail right or left, stopping at either end.
	/// </summary>
	public void ScrollSelectedThumbnail(bool right)
	{
		if (transform.childCount == 0)
		{
			return;
		}

		_selectedIndex = Mathf.Clamp(_selectedIndex + (right ? 1 : -1), 0, transform.childCount - 1);
		ShowSelection();
	}

	/// <summary>
	/// The thumbnails are hidden while the tutorial prompt is shown over the popup.
	/// </summary>
	public void ShowingTutorial(bool showing)
	{
		foreach (Transform thumbnail in transform)
		{
			thumbnail.gameObject.SetActive(!showing);
		}
	}

	private void ShowSelection()
	{
		if (transform.childCount == 0)
		{
			return;
		}

		Transform selected = transform.GetChild(_selectedIndex);
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).localScale = Vector3.one * (i == _selectedIndex ? SelectedScale : 1f);
		}

		Vector3 position = transform.localPosition;
		position.x = -selected.localPosition.x * transform.localScale.x;
		transform.localPosition = position;
	}
}
