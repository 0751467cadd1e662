/*
 * Holds one photo's ids, URLs and acceptance flag, stores its thumbnail or full-size texture once
 * loaded, and raises onPhotoChangedE after either is set so listeners can react.
 */
using UnityEngine;

public class PhotoInfo
{
	public delegate void PhotoChangeHandler();

	public int photoUID;

	public int ownerUID = -1;

	public string photoUrl = string.Empty;

	public string thumbnailUrl = string.Empty;

	public bool isAccepted;

	public Texture2D photoThumbnail;

	public Texture2D photoHiRes;

	public event PhotoInfo.PhotoChangeHandler onPhotoChangedE;

	public PhotoInfo()
	{
	}

	public PhotoInfo(int nPhotoUID, int nOwnerUID, string sPhotoUrl, string sThumbnailUrl, bool bIsAccepted)
	{
		this.photoUID = nPhotoUID;
		this.ownerUID = nOwnerUID;
		this.photoUrl = sPhotoUrl;
		this.thumbnailUrl = sThumbnailUrl;
		this.isAccepted = bIsAccepted;
	}

	public void SetPhoto(Texture2D photo, bool isThumbnail)
	{
		if (isThumbnail)
		{
			this.photoThumbnail = photo;
		}
		else
		{
			this.photoHiRes = photo;
		}
		// Listeners are not told which texture changed, and a null texture is stored and announced
		// like any other.
		if (this.onPhotoChangedE != null)
		{
			this.onPhotoChangedE();
		}
	}
}
