/*
 * Drives one gallery tile that shows a design photo's thumbnail, or a plus tile for adding an
 * image, and turns NGUI press and drag events into taps. SetPhotoInfo binds a PhotoInfo,
 * subscribes OnPhotoChanged to its change event and may start a thumbnail download. Reset and
 * OnDestroy remove that subscription. A tap either opens the upload popup or selects the tile and
 * requests the hi-res image. The accept and remove buttons send their requests through
 * SocialManager.
 */
using UnityEngine;
using System;
using SmartLocalization;

public class PhotoSelector : MonoBehaviour
{
	public PhotoInfo photoInfo;
	/// <summary>
	/// OnDrag compares squared distances, so this acts as a 10-unit radius (100 squared).
	/// </summary>
	private static float MAX_DRAG_THRESHOLD_FOR_TAP = 10;
	private static float MAX_TIME_FOR_TAP = 1; // second
	
	public UITexture textureObject;
	public UISprite backgroundSprite;
	public UISprite plusSprite;
	public UISprite selectionSprite;
	public GameObject acceptButton;
	public GameObject removeButton;
	
	/// <summary>
	/// isPressed is set on touch down and cleared on release or by a long press. dragged is set
	/// once the touch leaves the tap radius. Both are reset on release.
	/// </summary>
	bool isPressed = false;
	Vector2 mouseDownLocation;
	bool dragged = false;
	
	float timePressed = 0;
	
	public LoadingIndicator loadingIndicator;
	
	
	/// <summary>
	/// Either button may be unassigned, so each listener is only attached when its button exists.
	/// </summary>
	void Awake()
	{
		if( removeButton != null ) {
			UIEventListener listener;
            listener = UIEventListener.Get(removeButton);
            listener.onClick += OnRemoveButtonClicked;

		}
		
		if( acceptButton != null ) {
			UIEventListener listener;
            listener = UIEventListener.Get(acceptButton);
            listener.onClick += OnAcceptButtonClicked;

		}
    }
	
	void OnDestroy()
	{
		if( photoInfo != null ) {
			photoInfo.onPhotoChangedE -= OnPhotoChanged;
		}
	}
	
	public void SetPhotoInfo( PhotoInfo info )
	{
		this.photoInfo = info;
		photoInfo.onPhotoChangedE += OnPhotoChanged;
		
		// The loading indicator stays up until OnPhotoChanged finds a thumbnail, which happens
		// when the download raises the change event.
		if( photoInfo.photoThumbnail == null && string.IsNullOrEmpty(info.thumbnailUrl ) == false ) {
			MakerAssets.Instance.StartCoroutine( SocialManager.Instance.LoadTextureWWW(photoInfo.thumbnailUrl, photoInfo.photoUID.ToString(), DesignManager.Instance.selectedDesign.globalUID, false, true, true));
			ShowLoadingIndicator();
		}
		
		// Runs once right away so an already loaded thumbnail shows without waiting for an event.
		OnPhotoChanged();
		
		// Accept and remove appear only for photos not yet accepted, and only when the current
		// user is the design's author.
		if( photoInfo!= null && photoInfo.isAccepted == false && DesignManager.Instance.selectedDesign.authorID == SocialManager.Instance.m_nUserID ) {
			acceptButton.SetActive(true);
			removeButton.SetActive(true);
		}
	}
	
	void Update()
	{
		if (dragged == false && isPressed == true) 
		{
			if( SocialManager.Instance.application == EnuApplication.Pictodeck  || SocialManager.Instance.application == EnuApplication.Maker3D || SocialManager.Instance.application == EnuApplication.StickABug)
			{
				// A press held past one second without dragging clears isPressed, so the later
				// release is not handled as a tap.
				if( Time.time - timePressed > MAX_TIME_FOR_TAP ) {
					isPressed = false;
					
					SelectedGalleryItem.Instance.ShowOrHideRemoveButtons(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Puts the tile back in its empty state: the background is shown, the texture is cleared and
	/// hidden, and the plus, selection and buttons are hidden.
	/// </summary>
	public void Reset()
	{
		if( photoInfo != null ) {
			photoInfo.onPhotoChangedE -= OnPhotoChanged;
			photoInfo = null;
		}
		
		HideLoadingIndicator();
		
		textureObject.mainTexture = null;
		textureObject.enabled = false;
		backgroundSprite.enabled = true;
		plusSprite.enabled = false;
		selectionSprite.enabled = false;
		
		acceptButton.SetActive(false);
		removeButton.SetActive(false);
		
	}
	
	void OnPress (bool pressed)
    {
		
		if( pressed ) {
			isPressed = true;
			
			mouseDownLocation = UICamera.currentTouch.pos;
			
			timePressed = Time.time;
		}
		else {
			
			if (dragged == false && isPressed == true) {
				// The plus sprite marks the add-image tile. ChooseImage, named in the popup call,
				// opens the file input when passed true and logs a cancellation otherwise.
				if( plusSprite.enabled ) {
					SocialManager.Instance.LogAnalyticsEvent("Gallery", "Add design image pressed", "design id - " + DesignManager.Instance.selectedDesign.globalUID);
					
					
					LanguageManager languageManager = LanguageManager.Instance;
					PopupManager.Instance.ShowYesNoPopup(
						languageManager.GetTextValue("InfoLincense3DPrint").ToUpper(),
						languageManager.GetTextValue( "PopupContentImageUpload"),
						languageManager.GetTextValue( "ButtonOk" ),						
						languageManager.GetTextValue( "ButtonCancel" ), 
						gameObject,
						"ChooseImage", PopupType.upload_image);
					
				}
				else {
					SocialManager.Instance.LogAnalyticsEvent("Gallery", "Switched design image", photoInfo != null? "Photo uid - " + photoInfo.photoUID : "original image");
					
					SelectedGalleryItem.Instance.SelectPhotoGalleryItem( this );
					
					// A null photoInfo is the original-image tile. The hi-res image is fetched
					// only if it is not loaded yet and a URL exists.
					if( photoInfo != null && photoInfo.photoHiRes == null && string.IsNullOrEmpty(photoInfo.photoUrl) == false ) {
						MakerAssets.Instance.StartCoroutine( SocialManager.Instance.LoadTextureWWW(photoInfo.photoUrl, photoInfo.photoUID.ToString(), DesignManager.Instance.selectedDesign.globalUID, false, false, true));
					}
				}
			}
			
			// Cleared on every release so the next press starts fresh, even after a drag or a long
			// press.
			isPressed = false;
			dragged = false;
		}
    }
	
	
	public void ChooseImage(bool displayBrowser)
	{
		if(displayBrowser) 
		{
			MakerAssets.Instance.StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Photo));
		} else
		{
			SocialManager.Instance.LogAnalyticsEvent("Gallery", "Add design image cancelled", "design id - " + DesignManager.Instance.selectedDesign.globalUID);
		}
	}
	
	
	void OnDrag(Vector2 delta)
    {
        if( isPressed == true && dragged == false ) {
			// Example: moving 6 by 8 gives 100, which is not above 100, so it still counts as a
			// tap. Moving 11 along one axis gives 121 and marks a drag.
			float dist = (mouseDownLocation - UICamera.currentTouch.pos).sqrMagnitude;
			
			if( dist > MAX_DRAG_THRESHOLD_FOR_TAP * MAX_DRAG_THRESHOLD_FOR_TAP ) {
				dragged = true;
			}
		}
    }
	
	
	/// <summary>
	/// Requires both login and connectivity. Maker3D shows localized popups, while other
	/// applications show English text.
	/// </summary>
	void OnRemoveButtonClicked( GameObject go)
	{
		if( SocialManager.IsLoggedIn) 
		{	
			if(SocialManager.IsConnectedToInternet) 
			{
				if(DesignManager.Instance.selectedDesign != null) 
				{
					SocialManager.Instance.RemoveDesignPhoto( DesignManager.Instance.selectedDesign.globalUID,
					                         photoInfo.photoUID,
					                         HandleSocialEvents.Instance.gameObject);
				}
				
				// The tile leaves the gallery even when no design is selected and no server
				// request was sent.
				SelectedGalleryItem.Instance.RemovePhotoGalleryItem( this );
			}
			else{
				if(SocialManager.Instance.application == EnuApplication.Maker3D)
				{
					LanguageManager languageManager = LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(
							languageManager.GetTextValue("PopupTitle66"),
							languageManager.GetTextValue("ConnectionError"),
							languageManager.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message);
				}
				else
				{
					PopupManager.Instance.ShowInfoPopup( "Remove Photo Error", 
					                                    "No network connection available.",
					                                    "OK",
					                                    null, string.Empty, false, PopupType.message);	
				}
				return;
			}
		}else {
			if(SocialManager.Instance.application == EnuApplication.Maker3D)
			{
				LanguageManager languageManager = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(
						languageManager.GetTextValue("PopupTitle66"),
						languageManager.GetTextValue("PopupContent8"),
						languageManager.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message);
			}
			else
			{
				PopupManager.Instance.ShowInfoPopup( "Remove Photo Error", 
				                                    "Oops! It seems that you are not logged in.",
				                                    "OK",
				                                    null, string.Empty, false, PopupType.message);
			}

			return;
		}
		
	}
	
	
	void OnAcceptButtonClicked( GameObject go)
	{
		
		// The buttons are hidden before the request is sent, so they cannot be pressed again.
		acceptButton.SetActive(false);
		removeButton.SetActive(false);
		
		if(DesignManager.Instance.selectedDesign != null) {
			SocialManager.Instance.AcceptDesignPhoto( DesignManager.Instance.selectedDesign.globalUID,
			                         photoInfo.photoUID,
			                         HandleSocialEvents.Instance.gameObject);	
		}
	}
	
	
	void OnPhotoChanged()
	{
		if( photoInfo != null ) {
			
			textureObject.mainTexture = photoInfo.photoThumbnail;
			
			if( textureObject.mainTexture != null ) {
				
				textureObject.name = "PhotoSelector PhotoImage:" + photoInfo.photoUID + " w: " + textureObject.mainTexture.width + " h: " + textureObject.mainTexture.height;

				textureObject.enabled = true;
				backgroundSprite.enabled = false;
				HideLoadingIndicator();
				
				// scale texture to not be output at aspect
				float ratioX = (float)textureObject.width / (float)textureObject.mainTexture.width;
				float ratioY = (float)textureObject.height / (float)textureObject.mainTexture.height;
				
				// does texture require proportional upscaling?
				if( ratioX > 1 || ratioY > 1 ) {
					if( ratioX > ratioY ) {
						ratioY /= ratioX;
						ratioX = 1;
					}
					else {
						ratioX /= ratioY;
						ratioY = 1;
					}
				}
				
				this.textureObject.uvRect = new Rect(0.5f * (1f - ratioX), 0.5f  * (1f - ratioY), ratioX, ratioY);
			}
			
			// if selected, update the screen image
			if( selectionSprite.enabled ) {
				SelectedGalleryItem.Instance.RefreshPhotoImage( this.photoInfo );
			}
		}
	}
	
	
	public void HideLoadingIndicator()
	{
		// Unity's implicit bool conversion also treats a destroyed indicator as absent.
		if(loadingIndicator) 
			loadingIndicator.gameObject.SetActive(false);
	}
	
	
	public void ShowLoadingIndicator()
	{
		if( loadingIndicator != null ) {
			loadingIndicator.gameObject.SetActive(true);
		}
	}
}
