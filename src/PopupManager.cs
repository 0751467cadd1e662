/*
 * Creates the app's popups under the popup root and routes keyboard shortcuts to whichever popup
 * is current. Awake stores this component in a static instance, which the static helpers and other
 * classes read, so Awake must run before any popup is shown. Each Show method builds a prefab
 * through CreatePopup and moves it toward the camera with a higher panel depth. It then records
 * the popup in currentPopup and, depending on the kind, in currentInfoPopup, currentMenuPopup or
 * currentTextPopup. Under the Persian culture it reshapes the text with ArabicFixer, then hands
 * the labels, colour and icon to the popup's own Show method. ShortcutPressed and ButtonPress
 * later read those references to press the popup's buttons.
 */
using UnityEngine;
using System.Collections;
using SmartLocalization;
using ArabicSupport;

/// <summary>
/// Chooses a popup's background colour and icon sprite; save_changes has no case in either switch,
/// so it gets blue and no sprite.
/// </summary>
public enum PopupType
{
	message,
	warning,
	delete,
	get_design,
	save_changes,
	clear_blocks,
	upload_image,
	clear_doodles,
	enter_email
}

public class PopupManager : MonoBehaviour
{	
	public GameObject popupInfoPrefab;
	public GameObject popupInfoLicensePrefab;
	public GameObject popupInfo2RowPrefab;
	public GameObject moduleSelectionPrefab;
	public GameObject reportDesignPrefab;
	public GameObject sendSTLPrefab;
	public GameObject sendSTLGearsPrefab;
	public GameObject loadingIndicatorPrefab;
	public GameObject uploadProgressBarPrefab;
	public GameObject proxyDetailsPopupPrefab;
	public GameObject imageEditorPrefab;
	public GameObject replaceSubmissionPopupPrefab;
	public GameObject popupSchoolDetailsPrefab;
	public GameObject popupFeedbackPrefab;
	public GameObject popupEditMeshInfoPrefab;
	/// <summary>
	/// Set by OnBuyAreYouInSchool to "stl." plus the lowercased module name; for example, a Gears
	/// design gives "stl.gears", and a Default design gives "stl.shaper".
	/// </summary>
	public string currentPopupData;
	/// <summary>
	/// Background colours assigned in the Inspector and picked by GetBackgroundColourFromType.
	/// </summary>
	public Color orange;
	public Color purple;
	public Color green;
	public Color blue;
	public Color pink;
	public Color yellow;
	public Color red;
	/// <summary>
	/// True while a shortcut press is under way, so further shortcuts are ignored. It is cleared at
	/// once for single-button popups, or at the end of ButtonPress after its 0.25 second wait.
	/// </summary>
	public bool processingShortcut;
	
	#region variables

	/// <summary>
	/// Set only by ShowInfoPopup and ShowEditMeshPopup; ShowInfoPopup closes it before opening a
	/// new one, and UnsetCurrentInfoPopup clears it.
	/// </summary>
	private SimplePopup currentInfoPopup;
	/// <summary>
	/// Holds the module selection or replace submission menu; ShowModuleSelectionPopup checks it to
	/// avoid opening a second selection menu.
	/// </summary>
	public SimplePopup currentMenuPopup;
	private SimplePopup currentPopup;
	/// <summary>
	/// The text input popup last shown; ShortcutPressed and ButtonPress fall back to it when
	/// currentPopup is null.
	/// </summary>
	public TextInputPopup currentTextPopup;

	/// <summary>
	/// Assigned in Awake; if several managers exist, the last one to wake is the one used.
	/// </summary>
	private static PopupManager instance;

    public SimplePopup CurrentPopup {
      get{ 
        return currentPopup;  
      } 
      set{ 
        currentPopup = null;
      }
    }

	public static PopupManager Instance { get { return instance; } }
	#endregion
	
	#region MonoBehaviour

	void Awake()
	{
		// Static helpers such as CreatePopup and CreateLoadingIndicator read this field, so they
		// fail if called before Awake.
		instance = this;
	}

	#endregion
	
	/// <summary>
	/// Escape presses the right button and any other shortcut presses the left one, but a
	/// single-button popup always gets its centre button clicked.
	/// </summary>
	public void ShortcutPressed(bool escape)
	{
		// With no popup open, a non-escape shortcut is left to a focused input field that has
		// submit handlers, so that field handles the key itself.
		if (currentPopup == null && !escape && UIInput.selection != null && UIInput.selection.onSubmit.Count > 0)
			return;

		if (processingShortcut)
			return;

		if (currentPopup == null && currentTextPopup == null)
			return;

		// Set before any button is pressed, so a repeated key during the press delay does nothing.
		processingShortcut = true;

		// A single-button popup is clicked directly with no delay, so the flag is cleared at once.
		if (currentPopup != null && currentPopup.singleButton)
		{
			currentPopup.OnCenterButtonClicked();
			processingShortcut = false;
		}
		else if (escape)
		{
			// currentPopup takes priority; the text popup's button is used only when no
			// SimplePopup is current.
			if (currentPopup != null)
				currentPopup.buttonRight.OnPressed();
			else
				currentTextPopup.buttonRight.OnPressed();

			// OnPressed only plays the button's pressed state; the click message itself is sent
			// after the delay in ButtonPress.
			StartCoroutine(ButtonPress(false));
		}
		else
		{
			if (currentPopup != null)
				currentPopup.buttonLeft.OnPressed();
			else
				currentTextPopup.buttonLeft.OnPressed();

			StartCoroutine(ButtonPress(true));
		}
	}

	/// <summary>
	/// Waits 0.25 seconds so the pressed state can show, then sends OnLeftButtonClicked or
	/// OnRightButtonClicked. It reads the current popup again after the wait, so the message goes
	/// to whichever popup is current at that moment.
	/// </summary>
	IEnumerator ButtonPress(bool left)
	{
		yield return new WaitForSeconds(0.25f);

		GameObject popup = currentPopup != null ? currentPopup.gameObject : currentTextPopup.gameObject;

		if (left)
			popup.SendMessage("OnLeftButtonClicked");
		else
			popup.SendMessage("OnRightButtonClicked");

		processingShortcut = false;
	}
	
	/// <summary>
	/// The reference is cleared only if the given popup is still the current info popup, so closing
	/// an older popup never clears a newer one.
	/// </summary>
	public void UnsetCurrentInfoPopup(SimplePopup infoPopup)
	{
		if (currentInfoPopup == infoPopup)
			currentInfoPopup = null;		
	}
	
	/// <summary>
	/// Does nothing unless the current menu's object name is "ModuleSelection".
	/// ShowModuleSelectionPopup names the object after its prefab, so this only matches when the
	/// prefab has that name.
	/// </summary>
	public void ScrollModuleSelectPopup(bool right)
	{
		if (currentMenuPopup == null || currentMenuPopup.name != "ModuleSelection")
			return;
			
		UniflowGallery uniflow = currentMenuPopup.GetComponentInChildren<UniflowGallery>();
		
		uniflow.ScrollSelectedThumbnail(right);
	}
	
	/// <summary>
	/// Types with no case here, clear_blocks and save_changes, get blue, the same colour as
	/// clear_doodles.
	/// </summary>
	private Color GetBackgroundColourFromType(PopupType pType)
	{
		switch (pType)
		{
		case PopupType.message:
			return yellow;
		case PopupType.warning:
			return orange;
		case PopupType.delete:
			return red;
		case PopupType.get_design:
            return green;
		case PopupType.upload_image:
			return purple;
		case PopupType.clear_doodles:
			return blue;
		case PopupType.enter_email:
			return pink;
		default:
			return blue;
		}
	}	
	
	/// <summary>
	/// Types with no case return an empty sprite name, which callers pass on unchanged as the
	/// popup's icon.
	/// </summary>
	private string GetSpriteNameFromType (PopupType pType)
	{
		switch (pType)
		{
		case PopupType.message:
			return "p-notes";
		case PopupType.warning:
			return "p-warning";
		case PopupType.delete:
			return "p-delete";
		case PopupType.get_design:
			return "p-3dprinter";
        case PopupType.upload_image:
            return "p-camera";
		case PopupType.clear_blocks:
			return "p-noblock";
		case PopupType.enter_email:
			return "p-email";
		case PopupType.clear_doodles:
			return "p-nodoodle";
		default:
            return string.Empty;
		}
	}

	/// <summary>
	/// Returns null and shows nothing in image-maker mode. Only one info popup is shown at a time:
	/// the previous one is closed through its centre button before the new one is made.
	/// </summary>
	public GameObject ShowInfoPopup(string sTitle, string sMessage, string sButtonLabel, GameObject responseReceiver = null, string sResponseMessage = "", bool withLicense = false, PopupType pType = PopupType.message, string messageLanguage = "", string url = "")
	{
		if (SocialManager.Instance.isImageMaker)
			return null;

        //Close the currentInfoPopup if its not null
        if (currentInfoPopup != null)
            currentInfoPopup.OnCenterButtonClicked();

        // While the mesh importer panel is open, its camera is turned off so the popup is not
        // drawn behind the mesh view.
        if (MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy)
			MeshImporter.Instance.meshImportCameraObject.SetActive(false);
		
		GameObject objNewPopup = CreatePopup(withLicense ? popupInfoLicensePrefab : popupInfoPrefab);
		// Moving 10 units toward the camera and setting panel depth 10 places this popup in front
		// of text input popups, which use 8.
		objNewPopup.transform.localPosition -= new Vector3(0,0,10);
		
		UIPanel panel = objNewPopup.GetComponent<UIPanel>();
		if (panel)
			panel.depth = 10;
		
		objNewPopup.name = "PopupInfo";

		// Recorded both as the info popup, so the next ShowInfoPopup closes it, and as the current
		// popup, so shortcuts reach it.
		currentInfoPopup = currentPopup = objNewPopup.GetComponent<SimplePopup>();

		// A link is attached only when a non-empty URL is given.
		if (url != string.Empty)
			currentInfoPopup.onClickUrl = url;

		Color c = GetBackgroundColourFromType(pType);
		string sName = GetSpriteNameFromType(pType);

		//handle arabic_translation
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
		{
			// Under the fa-IR culture the title and button label are always reshaped. The message
			// is reshaped only when messageLanguage is empty or "fa-IR", so a message marked with
			// another language is left as it is.
			sTitle = ArabicFixer.Fix(sTitle,false,false);
			sButtonLabel = ArabicFixer.Fix(sButtonLabel,false,false);
            if (messageLanguage == string.Empty || messageLanguage == "fa-IR") {
				sMessage = ArabicFixer.Fix(sMessage, false , false);
            }
			

		}

		
		currentInfoPopup.ShowInfoPopup(sTitle, sMessage, sButtonLabel, responseReceiver, sResponseMessage, c, sName);
		
		return objNewPopup;
	}
	
	/// <summary>
	/// Returns without showing anything if the selection menu is already current, or in image-maker
	/// mode.
	/// </summary>
	public void ShowModuleSelectionPopup(GameObject responseReceiver = null, string sResponseMessage = "")
	{
        //return if the module selection popup is already active.
        if ((currentMenuPopup != null && currentMenuPopup.name == "ModuleSelection") || SocialManager.Instance.isImageMaker)
			return;

		SocialManager.Instance.LogAnalyticsScreen("Module selection");
		
		// Created at a fixed world position instead of through CreatePopup. It is therefore not
		// parented under the popup root, gets no scale animation and keeps the prefab's layer.
		GameObject objNewPopup = GameObject.Instantiate(moduleSelectionPrefab, new Vector3(-9997.831f, 2.765088f, -3.087789f), Quaternion.identity) as GameObject;
		objNewPopup.name = moduleSelectionPrefab.name;

		// The SimplePopup is looked up among the children, because it need not sit on the root
		// object.
		currentMenuPopup = objNewPopup.GetComponentInChildren<SimplePopup>();
		
		// After showing the menu, the login screen's back button is hidden.
		currentMenuPopup.ShowCreatePopup(responseReceiver, sResponseMessage);

		//this popup doesn't require a back button.
		LoginRegistationManagerNew.Instance.backButton.SetActive(false);
	}
	
	public void ShowReplaceSubmissionPopup(GameObject responseReceiver, string sResponseMessage)
	{
		// Created at the world origin with no parent, and it replaces whatever menu popup was
		// current.
		GameObject objNewPopup = GameObject.Instantiate(replaceSubmissionPopupPrefab, new Vector3(0f,0f,0f), Quaternion.identity) as GameObject;
		objNewPopup.name = replaceSubmissionPopupPrefab.name;
		
		currentMenuPopup = objNewPopup.GetComponent<SimplePopup>();
		
		currentMenuPopup.ShowReplaceSubmissionPopup(responseReceiver, sResponseMessage);
	}

	/// <summary>
	/// Built like an info popup but not stored as currentInfoPopup, so a later ShowInfoPopup does
	/// not close it.
	/// </summary>
	public void ShowIncorrectPasswordPopup(string sTitle, string sMessage, string sButtonLabel, GameObject responseReceiver, string sResponseMessage)
	{
		GameObject objNewPopup = CreatePopup(popupInfoPrefab);
		objNewPopup.transform.localPosition -= new Vector3(0,0,10);
		
		UIPanel panel = objNewPopup.GetComponent<UIPanel>();
		if (panel)
			panel.depth = 10;
		
		objNewPopup.name = "PopupIncorrectPassword";

		currentPopup = objNewPopup.GetComponent<SimplePopup>();

		//handle arabic_translation
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
		{
			sTitle = ArabicFixer.Fix(sTitle,false,false);
			sMessage = ArabicFixer.Fix(sMessage,false,false);
			sButtonLabel = ArabicFixer.Fix(sButtonLabel,false,false);
		}
		
		objNewPopup.GetComponent<SimplePopup>().ShowIncorrectPasswordPopup(sTitle, sMessage, sButtonLabel, responseReceiver, sResponseMessage);
	}

	public void ShowEditMeshPopup(DataModelMesh dataModelMesh, GameObject responseReceiver, string sResponseMessage)
	{
		GameObject objNewPopup = CreatePopup(popupEditMeshInfoPrefab);
		objNewPopup.transform.localPosition -= new Vector3(0,0,10);
		
		UIPanel panel = objNewPopup.GetComponent<UIPanel>();
		if (panel)
			panel.depth = 10;
		
		objNewPopup.name = "PopupEditMesh";
		
		// Stored as the info popup, so the next ShowInfoPopup closes this mesh editor.
		currentInfoPopup = currentPopup = objNewPopup.GetComponent<SimplePopup>();
		
		currentInfoPopup.ShowEditMeshPopup(dataModelMesh, responseReceiver, sResponseMessage);
	}
	
	/// <summary>
	/// One depth value sets both the move toward the camera and the panel depth; the default of 10
	/// matches the other popups.
	/// </summary>
	public void ShowYesNoPopup(string sTitle, string sMessage, string sButtonLabelYes, string sButtonLabelNo, GameObject responseReceiver, string sResponseMessage, PopupType pType = PopupType.message, int depth = 10, bool showMaskedMakers = false)
	{
		GameObject objNewPopup = CreatePopup(popupInfoPrefab);
		objNewPopup.transform.localPosition -= new Vector3(0,0,depth);

		UIPanel panel = objNewPopup.GetComponent<UIPanel>();
		if (panel)
			panel.depth = depth;
		
		objNewPopup.name = "PopupYesNo";
		
		currentPopup = objNewPopup.GetComponent<SimplePopup>();
		
		Color c = GetBackgroundColourFromType(pType);
		string sName = GetSpriteNameFromType(pType);

		//handle arabic_translation
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
		{
			sTitle = ArabicFixer.Fix(sTitle,false,false);
			sMessage = ArabicFixer.Fix(sMessage,false,false);
			sButtonLabelYes = ArabicFixer.Fix(sButtonLabelYes,false,false);
			sButtonLabelNo = ArabicFixer.Fix(sButtonLabelNo,false,false);
		}

		// The last argument is true only for upload_image popups.
		objNewPopup.GetComponent<SimplePopup>().ShowYesNoPopup(sTitle, sMessage, sButtonLabelYes, sButtonLabelNo, responseReceiver, sResponseMessage,c,sName,(pType == PopupType.upload_image));

		// When showMaskedMakers is set, SimplePopup.ShowMaskedMakers is called after the buttons
		// are set up.
		if (showMaskedMakers)
		{
			objNewPopup.GetComponent<SimplePopup>().ShowMaskedMakers();
		}
	}
	
	public void ShowThreeButtonsPopup(string sTitle, string sMessage, string sLeftButtonLabel, string sCenterButtonLabel, string sRightButtonLabel, GameObject responseReceiver, string sResponseMessage, PopupType pType = PopupType.message)
	{
		// Uses the same prefab as the info popup; SimplePopup.ShowThreeButtonsPopup receives the
		// labels for its left, centre and right buttons.
		GameObject objNewPopup = CreatePopup(popupInfoPrefab);
		objNewPopup.transform.localPosition -= new Vector3(0,0,10);
		
		UIPanel panel = objNewPopup.GetComponent<UIPanel>();
		if (panel)
			panel.depth = 10;
		
		objNewPopup.name = "ThreeButtonsPopup";
		
		currentPopup = objNewPopup.GetComponent<SimplePopup>();
		
		Color c = GetBackgroundColourFromType(pType);
		string sName = GetSpriteNameFromType(pType);

		//handle arabic_translation
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
		{
			sTitle = ArabicFixer.Fix(sTitle,false,false);
			sMessage = ArabicFixer.Fix(sMessage,false,false);
			sLeftButtonLabel = ArabicFixer.Fix(sLeftButtonLabel,false,false);
			sCenterButtonLabel = ArabicFixer.Fix(sCenterButtonLabel,false,false);
			sRightButtonLabel = ArabicFixer.Fix(sRightButtonLabel,false,false);
		}
		
		objNewPopup.GetComponent<SimplePopup>().ShowThreeButtonsPopup(sTitle, sMessage, sLeftButtonLabel, sCenterButtonLabel, sRightButtonLabel, responseReceiver, sResponseMessage,c,sName);		
	}
	
	public void ShowFiveButtonsPopup(string sTitle, string sMessage, string sLeftTopButtonLabel, string sCenterTopButtonLabel, string sRightTopButtonLabel, string sLeftBotButtonLabel, string sRightBotButtonLabel, GameObject responseReceiver, string sResponseMessage)
	{
		// Uses the two-row prefab and takes no PopupType, so this popup is given no colour or
		// icon.
		GameObject objNewPopup = CreatePopup(popupInfo2RowPrefab);
		objNewPopup.transform.localPosition -= new Vector3(0,0,10);
		
		UIPanel panel = objNewPopup.GetComponent<UIPanel>();
		if (panel)
			panel.depth = 10;
		
		objNewPopup.name = "FiveButtonsPopup";
		
		currentPopup = objNewPopup.GetComponent<SimplePopup>();

		//handle arabic_translation
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
		{
			sTitle = ArabicFixer.Fix(sTitle,false,false);
			sMessage = ArabicFixer.Fix(sMessage,false,false);
			sLeftTopButtonLabel = ArabicFixer.Fix(sLeftTopButtonLabel,false,false);
			sCenterTopButtonLabel = ArabicFixer.Fix(sCenterTopButtonLabel,false,false);
			sRightTopButtonLabel = ArabicFixer.Fix(sRightTopButtonLabel,false,false);
			sLeftBotButtonLabel = ArabicFixer.Fix(sLeftBotButtonLabel,false,false);
			sRightBotButtonLabel = ArabicFixer.Fix(sRightBotButtonLabel,false,false);
		}
		
		objNewPopup.GetComponent<SimplePopup>().ShowFiveButtonsPopup(sTitle, sMessage, sLeftTopButtonLabel, sCenterTopButtonLabel, sRightTopButtonLabel, sLeftBotButtonLabel, sRightBotButtonLabel, responseReceiver, sResponseMessage);
	}

	public TextInputPopup ShowTextInputPopup(EnuTextInputPopupType eType, PopupType popupType = PopupType.message)
	{
		GameObject objPopup = null;
		string sName = string.Empty;
		// Each listed type picks its own prefab and object name; the name lets other code find the
		// popup by name.
		switch (eType)
		{
		case EnuTextInputPopupType.SendSTLEmail:
			objPopup = sendSTLPrefab;
			sName = "SendSTLEmailPopup";
			break;
		case EnuTextInputPopupType.SendSTLEmailGears:
			objPopup = sendSTLGearsPrefab;
			sName = "SendSTLEmailGearsPopup";
			break;
		case EnuTextInputPopupType.ReportDesign:
			objPopup = reportDesignPrefab;
			sName = "ReportDesignPopup";
			break;
		case EnuTextInputPopupType.SetProxyCredentials:
			objPopup = proxyDetailsPopupPrefab;
			sName = "ProxyDetailsPopup";
			break;
		case EnuTextInputPopupType.SchoolDetails:
			objPopup = popupSchoolDetailsPrefab;
			sName = "SchoolDetailsPopup";
			break;
		case EnuTextInputPopupType.Feedback:
			objPopup = popupFeedbackPrefab;
			sName = "FeedbackPopup";
			break;
		}
		
		GameObject objNewPopup = CreatePopup(objPopup);
		// Moved 8 units and given panel depth 8, so info and yes/no popups at depth 10 appear in
		// front of it.
		objNewPopup.transform.localPosition -= new Vector3(0,0,8);
		
		UIPanel panel = objNewPopup.GetComponent<UIPanel>();
		if (panel)
			panel.depth = 8;
		
		objNewPopup.name = sName;
		
		TextInputPopup textPopup = objNewPopup.GetComponent<TextInputPopup>();
		currentTextPopup = textPopup;
		// A text input prefab may also carry a SimplePopup; if it does not, currentPopup becomes
		// null and shortcuts use currentTextPopup instead.
		currentPopup = objNewPopup.GetComponent<SimplePopup>();

		// Only the background colour comes from popupType; no icon sprite is looked up for text
		// input popups.
		Color c = GetBackgroundColourFromType(popupType);

		//animate textInput popup to it's full size
		if (textPopup.popupRoot != null)
		{
			// Grows from zero to full size over 0.35 seconds with an overshooting ease.
			textPopup.popupRoot.transform.localScale = Vector3.zero;
			iTween.ScaleTo(textPopup.popupRoot, iTween.Hash("scale",Vector3.one,"time",0.35f,"easetype","easeOutBack"));
		}

		textPopup.ShowTextInputPopup(eType, c);
		
		return textPopup;
	}
	
	#region other popups
    public void ShowImageEditor()
	{
		// Placed under the popup root like CreatePopup, but it is not tracked, not animated and
		// keeps its prefab layer.
		GameObject objNewPopup = GameObject.Instantiate(imageEditorPrefab) as GameObject;
		objNewPopup.transform.parent = ReferenceManagerSplash.Instance.popupHighRoot;
		objNewPopup.transform.localPosition = Vector3.zero;
		objNewPopup.transform.localRotation = Quaternion.identity;
		objNewPopup.transform.localScale = Vector3.one;
		objNewPopup.name = imageEditorPrefab.name;
	}

	public static GameObject CreatePopup(GameObject prefab)
	{
		// Parented under the popup root with an identity local transform, so the z offsets callers
		// subtract afterwards are relative to that root.
		GameObject objNewPopup = GameObject.Instantiate(prefab) as GameObject;
		objNewPopup.transform.parent = ReferenceManagerSplash.Instance.popupHighRoot;
		objNewPopup.transform.localPosition = Vector3.zero;
		objNewPopup.transform.localRotation = Quaternion.identity;
		objNewPopup.transform.localScale = Vector3.one;
		objNewPopup.name = prefab.name;

		SimplePopup menu = objNewPopup.GetComponent<SimplePopup>();
		
		//set the current popup reference
		if (menu != null)
		{
			Instance.CurrentPopup = objNewPopup.GetComponent<SimplePopup>();

			//animate popup to it's full size
			if (menu.popupRoot != null)
			{
				// Popups with a popupRoot start at zero scale and grow to full size over 0.35
				// seconds.
				menu.popupRoot.transform.localScale = Vector3.zero;
				iTween.ScaleTo(menu.popupRoot, iTween.Hash("scale",Vector3.one,"time",0.35f,"easetype","easeOutBack"));
			}
		}
		
		// The whole tree is moved onto the popup camera's layer so that camera draws it.
		SetLayer (objNewPopup, ReferenceManagerSplash.Instance.popupsCamera.gameObject.layer);

		return objNewPopup;
	}
	
	public static GameObject CreateLoadingIndicator(GameObject parent)
	{
		// Reads the prefab through the static instance, so Awake must have run first.
		GameObject objNewPopup = GameObject.Instantiate(instance.loadingIndicatorPrefab) as GameObject;
		objNewPopup.transform.parent = parent.transform;
		// Placed 3 units toward the camera with panel depth 50 so it shows over the parent's
		// content; it takes the parent's layer.
		objNewPopup.transform.localPosition = new Vector3(0,0,-3);
		
		UIPanel panel = objNewPopup.GetComponent<UIPanel>();
		if (panel)
			panel.depth = 50;
		
		objNewPopup.transform.localRotation = Quaternion.identity;
		objNewPopup.transform.localScale = Vector3.one;

		SetLayer (objNewPopup, parent.layer);
		
		return objNewPopup;
	}
	
	public static GameObject CreateUploadProgressBar(GameObject parent, string message, UploadProgressBar.CancelClickedDelegate cancelDelegate = null, UIWidget backgroundWidget = null)
	{
		GameObject objNewPopup = GameObject.Instantiate(instance.uploadProgressBarPrefab) as GameObject;			

		UploadProgressBar script = objNewPopup.GetComponent<UploadProgressBar>();
		
		// The cancel button appears only when a delegate is given, and that delegate is added to
		// onCancelClicked.
		if (cancelDelegate != null)
		{
			script.cancelButton.SetActive(true);
			script.onCancelClicked += cancelDelegate;
		}
		else
		{
			script.cancelButton.SetActive(false);
		}

        //handle arabic_translation
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            // The message is reshaped for fa-IR before it is written to the label.
            message = ArabicFixer.Fix(message, false, false);
        }

		script.label.text = message;

		objNewPopup.transform.parent = parent.transform;
		objNewPopup.transform.localPosition = new Vector3(0,0,-3);
		
		UIPanel panel = objNewPopup.GetComponent<UIPanel>();
		if (panel)
			panel.depth = 15;
		
		objNewPopup.transform.localRotation = Quaternion.identity;
		objNewPopup.transform.localScale = Vector3.one;

		// Workaround to ensure the progress bar is always the correct size
		if (backgroundWidget != null)
			script.backgroundOverlay.SetAnchor(backgroundWidget.transform);

		SetLayer (objNewPopup, parent.layer);
		
		return objNewPopup;
	}
	#endregion
	
	//
	// Set the layer of an entire GameObject including children recursively
	//
	public static void SetLayer(GameObject obj, int nLayer)
	{
		// Sets this object's layer, then calls itself on each child, so every descendant ends up
		// on the same layer.
		obj.layer = nLayer;
			
		foreach (Transform child in obj.transform)
		{
			SetLayer (child.gameObject, nLayer);
		}
	}	
	
	public void LicenseKeyAdded()
	{
        //clean up the currently active info popup and open up the next one
		Destroy(currentInfoPopup.gameObject);
		

		// Logs the selected design's UID and title joined by a colon before the email popup opens.
		SocialManager.Instance.LogAnalyticsEvent("Browser","License key added to purchase popup",DesignManager.Instance.selectedDesign.globalUID + ":" + DesignManager.Instance.selectedDesign.title);

		DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
		SocialManager.Instance.LogAnalyticsScreen("Export STL to email popup");

		// A Gears design gets the gears variant of the email popup; every other design type gets
		// the standard one.
		switch(selectedDesign.designType)
		{
		case EnuDesignType.Gears:
			Instance.ShowTextInputPopup(EnuTextInputPopupType.SendSTLEmailGears,PopupType.enter_email);
			break;
		default:
			Instance.ShowTextInputPopup(EnuTextInputPopupType.SendSTLEmail,PopupType.enter_email);
			break;
		}
	}

	#region OnBuyButtonClicked Events

	public void OnBuyAreYouInSchool(bool inSchool)
	{
		// Users in school get the school details form; the others get the add-on purchase prompt,
		// but only when a design is selected.
		if(inSchool)
		{
			SocialManager.Instance.LogAnalyticsScreen("School details popup");
			Instance.ShowTextInputPopup (EnuTextInputPopupType.SchoolDetails,PopupType.enter_email);
		}
		else
		{
			SocialManager.Instance.LogAnalyticsScreen("Purchase STL addon popup");

			if(DesignManager.Instance.selectedDesign!=null)
			{
				EnuDesignType _designType = DesignManager.Instance.selectedDesign.designType;
				
				// A Default design is treated as Shaper for both the data key and the name shown.
				if(_designType ==EnuDesignType.Default)
					_designType = EnuDesignType.Shaper;
				
				string _moduleString = _designType.ToString ();

				Instance.currentPopupData = "stl." + _moduleString.ToLower();

				LanguageManager _instance = LanguageManager.Instance;
				
				// For the five listed types the shown name comes from a localisation key, with an
				// English fallback when no LanguageManager exists; other types keep the enum name.
				if(_designType == EnuDesignType.Shaper)
					_moduleString = _instance? _instance.GetTextValue("ModuleMenu13"): "Shaper";
				else if(_designType == EnuDesignType.Voxel)
					_moduleString = _instance? _instance.GetTextValue("ModuleMenu11"): "Blocker";
				else if(_designType == EnuDesignType.Avatar)
					_moduleString = _instance? _instance.GetTextValue("ModuleMenu10"): "Character";
				else if(_designType == EnuDesignType.ToyDesigner)
					_moduleString = _instance? _instance.GetTextValue("ModuleMenu21"): "Toy Designer";
				else if(_designType == EnuDesignType.Gears)
					_moduleString = _instance? _instance.GetTextValue("ModuleMenu23"): "Cogger";
				
				// "<arg>" in the dialog text is replaced by the module name, and the button
				// response goes to MakerAssets as "ConfirmSTLPurchasePopup".
				Instance.ShowThreeButtonsPopup(_instance.GetTextValue("DialogTitle4"), _instance.GetTextValue("DialogContent5").Replace("<arg>",_moduleString) +"\n\n" +_instance.GetTextValue ("PopupContentDoYouHaveLicense"), _instance.GetTextValue ("ButtonBuy"), _instance.GetTextValue ("ButtonRestore"), _instance.GetTextValue ("ButtonCancel"), MakerAssets.Instance.gameObject, "ConfirmSTLPurchasePopup");
			}
		}
	}	
	#endregion
}
