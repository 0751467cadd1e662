/*
 * Imports an STL mesh through a multi-stage panel. It reads a local file and hands its bytes to
 * SocialManager for validation, then tracks the upload with a WWW request that Update polls. When
 * a mesh is opened, it builds a preview with outline and shadow copies and steps the user through
 * tabbed stages for scale, rotation, licence and details. The last stage captures a large icon and
 * a thumbnail, and CompleteMesh sends the edited metadata and registers the mesh locally before
 * closing. _currentDataModelMesh and _currentMeshObject are shared by nearly every handler, so
 * OpenMesh and OnMeshDataReceived must run before the tab, rotation and completion handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SmartLocalization;
using ArabicSupport;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Instance holds the most recently awakened importer, and StartSTLUpload reaches its own label
/// through it.
/// </summary>
public class MeshImporter : MonoBehaviour
{
	public static MeshImporter Instance;

	public GameObject panel;
	public GameObject uploadProgressObject;
	public UploadProgressBar uploadProgressBar;
	public UILabel uploadProgressLabel;
	public GameObject loadingProgressObject;
	public UploadProgressBar loadingProgressBar;
	public Camera shadowCamera;
	public Camera outlineCamera;
	public Material materialMeshOutline;
	public Material materialMeshShadow;
	public UIInput meshTitleInput;

	public UIButtonSelectable[] tabButtons;
	public GameObject[] stagePanels;

	public Camera modelCamera;
	public UIViewport cameraViewport;
	public Transform targetTransform;
	public GameObject rotationHandlesPrefab;
	public GameObject platform;
	public UISlider scaleSlider;
	public GameObject okayButtonObject;
	public UILabel okayButtonText;
	public UIToggle licenseToggle;
	public GameObject meshImportCameraObject;

	public UITexture iconTexture;
	public GameObject newIconQuestionPanel;
	public GameObject newIconSnapPanel;
	public Transform topLeft;
	public Transform topLeftIcon;
	public Transform bottomRight;
	public Transform bottomRightIcon;

	public UISprite iconBorder;

	public GameObject snapShotBackground;
	public GameObject licenseErrorObject;

	public GameObject licensePanelQuestion;
	public GameObject licensePanelMine;
	public GameObject licensePanelNotMine;
	public UIInput licenseUrlInput;
	public GameObject urlErrorObject;
	public GameObject hasBeenScaledLabelObject;

	public UILabel authorLabel;
	public UIInput descriptionInput;
	public UILabel selectedTokenCostLabel;
	public UISlider costSlider;

	public List<Camera> allCameras = new List<Camera>();

	public DataModelMesh CurrentMesh
	{
		get{ return _currentDataModelMesh; }
		set{ _currentDataModelMesh = value; }
	}
	
	public GameObject CurrentObject
	{
		get{ return _currentMeshObject; }
	}

	/// <summary>
	/// Write-only from outside; SetTab shows the value through hasBeenScaledLabelObject when stage
	/// 1 opens, and DataModelMeshFromData overwrites it from the server data.
	/// </summary>
	public bool HasBeenScaled
	{
		set{ _hasBeenScaled = value; }
	}

	/// <summary>
	/// True from entering stage 2 until the handles are destroyed on moving to stage 1 or a later
	/// stage; the UnityEngine.Object comparison reports a destroyed handle object as null.
	/// </summary>
	public bool AcceptingRotation
	{
		get{ return _rotationHandles != null; }
	}

	/// <summary>
	/// CloseMeshImporter zeroes this and previousAngleIncrement so a later import starts without
	/// leftover drag state.
	/// </summary>
	public float currentRotationDrag = 0;
	public int previousAngleIncrement = 0;
	public int rotationSnapIncrement = 5;
	public UILabel snapRotationLabel;

	/// <summary>
	/// Axis and running total behind snapRotationLabel; switching to a different axis restarts the
	/// total at zero.
	/// </summary>
	private Vector3 _currentRotationAxis = Vector3.zero;
	private float _currentRotationValue = 0;
	private Texture2D _snappedIcon;
	private GameObject _shadowMeshObj;
	private GameObject _outlineMeshObj;

	List<Camera> _enabledCameras = new List<Camera> ();
	/// <summary>
	/// Mesh ids requested by OpenMesh that have not yet become a preview; OnMeshDataReceived
	/// removes the current one and CloseMeshImporter clears them all.
	/// </summary>
	List<string> _waitingOnMeshes = new List<string>();

	private DataModelMesh _currentDataModelMesh;
	public GameObject iconPanel;

	/// <summary>
	/// Meshes whose edit CompleteMesh has sent, keyed by unique id, until MeshEdited removes them;
	/// Dictionary.Add throws if the same id is completed again before that removal.
	/// </summary>
	private Dictionary<string, DataModelMesh> _editingTheseMeshes = new Dictionary<string, DataModelMesh>();
	private GameObject _currentMeshObject;
	private GameObject _rotationHandles;
	/// <summary>
	/// Notification handed to OpenMesh, closed by CompleteMesh once the import finishes.
	/// </summary>
	private int _associatedNotificationId;
	private bool _hasBeenScaled;
	/// <summary>
	/// -1 means no preview is loaded yet, which makes ScaleSliderMoved ignore slider events;
	/// OnMeshDataReceived sets it to the starting slider position.
	/// </summary>
	private float _previousScale = -1;
	/// <summary>
	/// Upload request polled by Update; null whenever no upload is being tracked.
	/// </summary>
	private WWW _www;

	/// <summary>
	/// Unit axis of the preview's largest bounds dimension, chosen in OnMeshDataReceived and turned
	/// into a label by LabelFromAxis for scaling.
	/// </summary>
	private Vector3 _largestAxis = Vector3.zero;

	/// <summary>
	/// Wires every tab button to SetTab with a one-based stage number, so button 0 calls SetTab(1),
	/// and points the preview viewport at the popups camera.
	/// </summary>
	void Awake ()
	{
		Instance = this;
		cameraViewport.sourceCamera = ReferenceManagerSplash.Instance.popupsCamera;

		for( int i = 0; i < tabButtons.Length; i++ )
		{
			// A fresh delegate per button is needed because the stage is stored in the delegate's
			// parameter; one shared delegate would make every button pass the last value.
			EventDelegate del = new EventDelegate(this, "SetTab");
			del.parameters[0].value = i + 1;
			EventDelegate.Set(tabButtons[i].onClickWhenSelecting, del);
		}
	}

	void Update()
	{
		// Progress is polled only while the progress panel is visible. Once the request reports
		// done, FinishUpload clears _www, so it runs a single time per request.
		if( _www != null && uploadProgressObject.activeSelf )
		{
			if( !_www.isDone )
			{
				uploadProgressBar.sliderValue = _www.uploadProgress;
			}
			else
			{
				FinishUpload();
			}
		}
	}

	/// <summary>
	/// Linear scan of the pending ids; an empty list returns false.
	/// </summary>
	public bool IsWaitingOnMesh( string meshId )
	{
		foreach( string id in _waitingOnMeshes )
		{
			if( id == meshId )
				return true;
		}
		return false;
	}

	/// <summary>
	/// Reads the whole file into memory, derives an upload name and passes the bytes to
	/// SocialManager; the progress bar starts only when StartUploadProgress receives the request. A
	/// missing file is only logged, and files over 20,000,000 bytes are refused with a popup.
	/// </summary>
	public void StartSTLUpload( string path )
	{
		// Removes only the first five-character "root/" occurrence, e.g. "/data/root/a.stl"
		// becomes "/data/a.stl".
		if (path.Contains ("root/")) {
			int rootIndex = path.IndexOf ("root/");
			path = path.Remove(rootIndex,5);
			Debug.Log ("stl test without root =" + path);
		}

		Debug.Log ("File exists? " + File.Exists (path));

		FileInfo fInfo = new FileInfo (path);

		if (fInfo.Exists) {

			if(fInfo.Length > 20000000){
				//too big
				LanguageManager lm = LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(lm.GetTextValue ("PopupTitle45"),lm.GetTextValue("PopupContentFileSizeError"),
				                                    lm.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty );
				return;
			}

			FileStream sourceFileStream = fInfo.OpenRead ();
			// The size check above keeps the length well inside array range before the buffer is
			// sized from it.
			byte[] buffer = new byte[fInfo.Length];

			sourceFileStream.Read (buffer, 0, buffer.Length);
			sourceFileStream.Close ();

			// Builds the upload name: spaces become underscores, RemoveSpecialCharacters filters
			// the stem, then the original extension with its dot is added, e.g. "My Part.stl"
			// becomes "My_Part" before filtering and then gets ".stl".
			string safeName =  Path.GetFileNameWithoutExtension(path);
			safeName = safeName.Replace (" ", "_");
			
			string extension = fInfo.Extension;
			string saferName = safeName.RemoveSpecialCharacters ();
			saferName += extension;		
			
			Debug.Log ("safe name =" + saferName);
			
			MeshImporter.Instance.uploadProgressLabel.text = LanguageManager.Instance.GetTextValue ("UploadingTitle") + " " + saferName + "...";
			
			// The validation result arrives through the HandleSocialEvents game object rather than
			// as a return value.
			SocialManager.Instance.UploadMeshForValidation (saferName, buffer, HandleSocialEvents.Instance.gameObject);
		}
		else
			Debug.Log ("file doesn't exist");
	}

	/// <summary>
	/// Starts tracking a request and hides in-app notifications while the bar is up;
	/// CancelSTLUpload shows them again, while FinishUpload shows its own completion notification.
	/// </summary>
	public void StartUploadProgress( WWW www )
	{
		NotificationsManager.Instance.HideInAppNotifications();
		uploadProgressBar.ResetBar();
		uploadProgressObject.SetActive(true);
		_www = www;
	}

	/// <summary>
	/// Sets SocialManager's cancel flag and drops the local request so Update stops polling.
	/// </summary>
	public void CancelSTLUpload()
	{
		SocialManager.Instance.cancelSTLUpload = true;
		uploadProgressObject.SetActive (false);
		_www = null;
		NotificationsManager.Instance.ShowInAppNotifications ();
	}

	/// <summary>
	/// Runs from Update once the request is done. For the fa-IR culture, the text passes through
	/// ArabicFixer before display, as elsewhere in this class.
	/// </summary>
	private void FinishUpload()
	{
		uploadProgressObject.SetActive(false);
		_www = null;

		string desc = LanguageManager.Instance.GetTextValue( "NotificationMeshUploaded" );
		if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR") {
			desc = ArabicFixer.Fix (desc, false, false);
		}

		InAppNotification inNote = NotificationsManager.Instance.AddInAppNotification( -98, "mesh_uploaded", string.Empty, desc, string.Empty,
		                                                                              string.Empty, string.Empty, string.Empty, string.Empty, 0, false, string.Empty );
		NotificationsManager.Instance.ShowSpecificNotification( inNote );
	}

	/// <summary>
	/// Puts the panel into a loading state and requests both the mesh info and the mesh file for
	/// meshUid. The stage panels stay hidden and the OK button stays off until OnMeshDataReceived
	/// builds the preview and calls SetTab(1); SetTab returns early while the loading bar is
	/// active.
	/// </summary>
	public void OpenMesh( int notificationId, string meshUid )
	{
		// The shadow camera is switched on only while SnapIcon captures.
		shadowCamera.enabled = false;
	
		loadingProgressBar.ResetBar();
		loadingProgressObject.SetActive(true);
		platform.SetActive(false);
		ReenableMeshCamera();

		okayButtonObject.SetActive(false);

		foreach( GameObject stagePanel in stagePanels )
		{
			stagePanel.SetActive(false);
		}

		panel.SetActive(true);

		_associatedNotificationId = notificationId;
		// Hides the palette button group while the importer is open; CloseMeshImporter decides
		// whether to show it again.
		ReferenceManagerStart.Instance.paletteButtons[ 0 ].transform.parent.gameObject.SetActive( false );

		authorLabel.text = "by " + SocialManager.Instance.m_sUsername;

		// Recorded so IsWaitingOnMesh reports this id as pending until the preview is built or the
		// importer closes.
		_waitingOnMeshes.Add( meshUid );
		SocialManager.Instance.GetBasicMeshInfo (new List<string>(){ meshUid }, HandleSocialEvents.Instance.gameObject);
        SocialManager.Instance.GetMeshFile( meshUid, true, false, false );
	}
    
    /// <summary>
    /// Requires _currentDataModelMesh to be set, for example by DataModelMeshFromData. If the mesh
    /// file is already available, the preview is built at once; otherwise this only fills the
    /// title.
    /// </summary>
    public void ShowMeshMetaData()
    {
        meshTitleInput.value = _currentDataModelMesh.localisedName;

		if( MeshManager.Instance.IsMeshFileAvailable( _currentDataModelMesh.uniqueID ) )
		{
			OnMeshDataReceived();
		}
    }

	/// <summary>
	/// Builds a custom-type mesh model owned by the signed-in user and makes it the current mesh.
	/// "DisplayName" and "has_been_scaled" must be present as strings, or the lookup or cast
	/// throws, while the picture URLs fall back to empty. The scaled flag is true when the value
	/// contains "t" in any case, e.g. "True", while "false" gives false.
	/// </summary>
	public DataModelMesh DataModelMeshFromData( string meshUID, Dictionary<string, object> meshData )
	{
		DataModelMesh dataModelMesh = new DataModelMesh ();
		dataModelMesh.uniqueID = meshUID;
		dataModelMesh.ownerID = SocialManager.Instance.m_nUserID;
		dataModelMesh.ownerName = SocialManager.Instance.m_sUsername;
		
		string localisedName = (string)meshData["DisplayName"];
		string hasBeenScaled = (string)meshData ["has_been_scaled"];
		_hasBeenScaled = hasBeenScaled.ToLower().Contains("t");

		if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR") {
			ArabicFixer.Fix (localisedName, false, false);
		}

		dataModelMesh.meshName = localisedName;
		dataModelMesh.localisedName = localisedName;
		dataModelMesh.meshType = DataModel.MeshType.Custom;
		
		dataModelMesh.pictureUrl = meshData.ContainsKey( "picture_url" ) ? (string)meshData[ "picture_url" ] : string.Empty;
		dataModelMesh.largePictureUrl = meshData.ContainsKey( "large_picture_url" ) ? (string)meshData[ "large_picture_url" ] : string.Empty;
        _currentDataModelMesh = dataModelMesh;
        return dataModelMesh;
	}

    /// <summary>
    /// Turns the loaded mesh file into the preview: a ViewShape with a fixed colour at one
    /// hundredth scale, plus two child copies of its mesh for the outline and the shadow. It
    /// returns early with no current mesh, and clears the waiting list if the panel has been closed
    /// in the meantime.
    /// </summary>
    public void OnMeshDataReceived()
	{
        if( _currentDataModelMesh == null )
            return;
        
        if( !panel.activeInHierarchy || _currentDataModelMesh == null )
		{
			_waitingOnMeshes.Clear();
			return;
		}
		_waitingOnMeshes.Remove( _currentDataModelMesh.uniqueID );
		DataModelShape dataModelShape = DataModelShape.CreateShape(_currentDataModelMesh.uniqueID, string.Empty, Vector3.zero, Vector3.one, -1 );
		dataModelShape.SetColor(new Color(107f / 255f, 95f / 255f, 83f / 255f, 1f), "_Color", 0f );
		GameObject displayerObject = new GameObject( _currentDataModelMesh.meshName );
		ViewShape viewShape = displayerObject.AddComponent<ViewShape>();
		viewShape.SetupView(dataModelShape, 0, 0f, 0f, true, false, false);

		// The slider starts at the largest dimension mapped into the ShapeManager scale range;
		// ties prefer x, then y. For example, bounds of 10 x 40 x 20 pick Vector3.up, and with a
		// range of 0 to 100 the slider starts at 0.4.
		Vector3 size = viewShape.meshForDisplay.bounds.size;
		float maxSize = Mathf.Max( new float[]{ size.x, size.y, size.z } );
		_largestAxis = maxSize == size.x ? Vector3.right : maxSize == size.y ? Vector3.up : Vector3.forward;

		float scaleVal = Mathf.InverseLerp( ShapeManager.Instance.minimumShapeScale, ShapeManager.Instance.maximumShapeScale, maxSize );
		_previousScale = scaleVal;
		scaleSlider.value = scaleVal;

		displayerObject.transform.localScale = Vector3.one * 0.01f;
		_currentMeshObject = displayerObject;
		loadingProgressObject.SetActive(false);

		// Outline copy, 8% larger and offset by -0.04 on each local axis, sharing the preview's
		// mesh and placed on the Ignore Raycast layer.
		_outlineMeshObj = NGUITools.AddChild( _currentMeshObject.transform.gameObject );
		_outlineMeshObj.transform.localScale = Vector3.one * 1.08f;
		_outlineMeshObj.transform.localPosition = Vector3.zero;
		_outlineMeshObj.transform.localPosition -= new Vector3( 0.04f, 0.04f, 0.04f );
		
		MeshFilter meshF = _outlineMeshObj.AddComponent<MeshFilter>();
		meshF.mesh = _currentMeshObject.GetComponent<MeshFilter>().mesh;
		MeshRenderer meshR = _outlineMeshObj.AddComponent<MeshRenderer>();
		meshR.material = materialMeshOutline;
		_outlineMeshObj.layer = LayerMask.NameToLayer( "Ignore Raycast" );
		
		// Shadow copy, at the same scale, with a further (0.05, 0, 0.1) on top of the outline
		// offset, for a total of (-0.09, -0.04, -0.14), placed on the Carousel layer.
		_shadowMeshObj = NGUITools.AddChild( _currentMeshObject.transform.gameObject );
		_shadowMeshObj.transform.localScale = Vector3.one * 1.08f;
		_shadowMeshObj.transform.localPosition = Vector3.zero;
		_shadowMeshObj.transform.localPosition -= new Vector3( 0.04f, 0.04f, 0.04f ) + new Vector3( 0.05f, 0f, 0.1f );
		
		meshF = _shadowMeshObj.AddComponent<MeshFilter>();
		meshF.mesh = _currentMeshObject.GetComponent<MeshFilter>().mesh;
		meshR = _shadowMeshObj.AddComponent<MeshRenderer>();
		meshR.material = materialMeshShadow;
		_shadowMeshObj.layer = LayerMask.NameToLayer( "Carousel" );

		// The loading bar was hidden above, so SetTab(1) is not blocked by its loading check.
		platform.SetActive(true);
		SetTab(1);
    }

	/// <summary>
	/// Hides the panel and resets the rotation, licence and current-mesh state so the next OpenMesh
	/// starts clean. Destroy on the preview also removes its children: the outline, the shadow and
	/// any rotation handles. The palette group returns only in the editor, except during a tutorial
	/// that hides colours, in competitions, or for Avatar, Hero and Doodler designs.
	/// </summary>
	public void CloseMeshImporter()
	{
		panel.SetActive(false);
		okayButtonObject.SetActive(false);
		licenseToggle.value = false;

		currentRotationDrag = 0;
		previousAngleIncrement = 0;
		_currentRotationValue = 0;

		_currentDataModelMesh = null;
		_waitingOnMeshes.Clear();

		if( _currentMeshObject )
		{
			Destroy( _currentMeshObject );
		}

		if( _outlineMeshObj )
		{
			Destroy( _outlineMeshObj );
		}

		if( _shadowMeshObj )
		{
			Destroy( _shadowMeshObj );
		}

		_currentMeshObject = null;

		if( ShapeManager.Instance.isEditorEnabled )
		{
			// A null design counts as NoModule, which none of the excluded design types match.
			EnuDesignType designType = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.NoModule;
			bool inTutorial = TutorialManager.Instance.IsATutorialRunning() && !TutorialManager.Instance.ColorsAreVisible();
			ReferenceManagerStart.Instance.paletteButtons[ 0 ].transform.parent.gameObject.SetActive (!inTutorial && DesignManager.Instance.currentModule != EnuDesignType.Competition 
			                                                                                         && designType != EnuDesignType.Avatar && designType != EnuDesignType.Hero && designType != EnuDesignType.Doodler );
		}
		
		SocialManager.Instance.LogAnalyticsEvent( "Mesh Importer", "close mesh import panel", string.Empty );
	}

	/// <summary>
	/// Advances to the tab after the selected one. Tabs are zero-based here while SetTab takes
	/// one-based stages, hence +2; for example, with index 1 selected, SetTab(3) opens. With no tab
	/// selected, index 0 is assumed. On the last tab, it checks the licence input and then starts
	/// SnapIcon, which ends in CompleteMesh.
	/// </summary>
	public void NextButtonPressed()
	{
		int currentIndex = 0;

		for( int i = 0; i < tabButtons.Length; i++ )
		{
			if( tabButtons[ i ].isSelected )
			{
				currentIndex = i;
				break;
			}
		}

		if( currentIndex < tabButtons.Length - 1 )
		{
			SetTab( currentIndex + 2 );
		}
		else
		{
			// The check depends on which licence panel is visible: an owned mesh needs the toggle
			// ticked, and a not-owned mesh needs a URL. If neither panel is visible, the snap goes
			// ahead.
			if( licensePanelMine.activeSelf && !licenseToggle.value )
			{
				// Restarting the coroutine by name starts the error display over on repeated
				// presses.
				StopCoroutine( "ShowForgotLicenseError" );
				StartCoroutine( "ShowForgotLicenseError" );
			}
			else if( licensePanelNotMine.activeSelf && licenseUrlInput.value == string.Empty )
			{
				StopCoroutine( "ShowUrlEmptyError" );
				StartCoroutine( "ShowUrlEmptyError" );
			}
			else
			{
				StartCoroutine( "SnapIcon" );
			}
		}
	}

	/// <summary>
	/// Moves the preview along z so that the largest z among its bounds points lands at 0; for
	/// example, a top at z = 3 gives a move of -3. The move goes through ViewShape at
	/// ShapeManager's current time.
	/// </summary>
	public void SnapToPlatform()
	{
		Vector3[] boundsPoints = ShapeManager.Instance.GetBoundsPointsNoAlloc( _currentMeshObject );

		float highestZ = float.NegativeInfinity;
		for( int i = 0; i < boundsPoints.Length; i++ )
		{
			if( boundsPoints[ i ].z > highestZ )
			{
				highestZ = boundsPoints[ i ].z;
			}
		}

		ViewShape viewShape = _currentMeshObject.GetComponent<ViewShape>();
		Vector3 changePosition = new Vector3( 0,0, -highestZ );

		viewShape.Move( changePosition, ShapeManager.Instance.CurrentTime, true, true );

		SocialManager.Instance.LogAnalyticsEvent( "Mesh Importer", "pressed snap to platform", _currentDataModelMesh.uniqueID );
	}

	/// <summary>
	/// Adds adjustment to the running total for this axis and shows it; for example, two +5 steps
	/// on Vector3.up show "y : 10". Any axis other than right or up is labelled z. Restarting the
	/// hide coroutine keeps the label up until 2.5 seconds after the last call.
	/// </summary>
	public void ShowSnapRotation( Vector3 axis, int adjustment )
	{
		if( axis != _currentRotationAxis )
		{
			_currentRotationValue = 0;
			_currentRotationAxis = axis;
		}
		_currentRotationValue += adjustment;

		
		snapRotationLabel.text = ( axis == Vector3.right ? "x : " : axis == Vector3.up ? "y : " : "z : " ) + _currentRotationValue.ToString();
		snapRotationLabel.gameObject.SetActive( true );
		StopCoroutine( "HideAngleLabel" );
		StartCoroutine( "HideAngleLabel" );
	}

	private IEnumerator HideAngleLabel()
	{
		yield return new WaitForSeconds( 2.5f );
		snapRotationLabel.gameObject.SetActive( false );
	}

	/// <summary>
	/// Clears the shown total and hides the label at once, stopping any pending hide. The stored
	/// axis is kept, so the next step on that axis counts up from zero.
	/// </summary>
	public void ResetRotation()
	{
		ShapeManager.Instance.Reset3DRotation( _currentMeshObject );
		
		_currentRotationValue = 0;
		StopCoroutine( "HideAngleLabel" );
		snapRotationLabel.gameObject.SetActive( false );

		SocialManager.Instance.LogAnalyticsEvent( "Mesh Importer", "pressed reset rotation", _currentDataModelMesh.uniqueID );
	}

	/// <summary>
	/// Logs the miss and shows the error sprite at the tween's start colour; after three seconds,
	/// the tween replays from its beginning.
	/// </summary>
	private IEnumerator ShowForgotLicenseError()
	{
		SocialManager.Instance.LogAnalyticsEvent( "Mesh Importer", "forgot to tick license box on owned import", _currentDataModelMesh.uniqueID );
		licenseErrorObject.SetActive( true );
		TweenColor tweenColour = licenseErrorObject.GetComponent<TweenColor>();
		licenseErrorObject.GetComponent<UISprite>().color = tweenColour.from;
		
		yield return new WaitForSeconds( 3f );
		tweenColour.ResetToBeginning();
		tweenColour.PlayForward();
	}

	/// <summary>
	/// Same flow as ShowForgotLicenseError, for the URL error sprite.
	/// </summary>
	private IEnumerator ShowUrlEmptyError()
	{
		SocialManager.Instance.LogAnalyticsEvent( "Mesh Importer", "forgot to enter url on non-owned import", _currentDataModelMesh.uniqueID );
		urlErrorObject.SetActive( true );
		TweenColor tweenColour = urlErrorObject.GetComponent<TweenColor>();
		urlErrorObject.GetComponent<UISprite>().color = tweenColour.from;
		
		yield return new WaitForSeconds( 3f );
		tweenColour.ResetToBeginning();
		tweenColour.PlayForward();
	}

	/// <summary>
	/// Selects tab stage-1 and shows only the matching stage panel, so stage is one-based. The call
	/// is ignored while the loading bar is active. Stage 1 removes the handles and shows the
	/// platform and scaled label. Stage 2 creates handles, stages 3 and up remove them, and stage 5
	/// restarts the licence question.
	/// </summary>
	public void SetTab( int stage )
	{
		if( loadingProgressObject.activeInHierarchy )
		{
			return;
		}

		for( int i = 0; i < tabButtons.Length; i++ )
		{
			tabButtons[ i ].ChangeSelection( stage - 1 == i );
		}

		for( int i = 0; i < stagePanels.Length; i++ )
		{
			stagePanels[ i ].SetActive( i == stage - 1 );
		}

		LanguageManager lm = LanguageManager.Instance;
		string nextButtonKey = lm.GetTextValue( stage == tabButtons.Length ? "ButtonDone" : "ButtonNext" ).ToUpper();

		if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR") {
			nextButtonKey = ArabicFixer.Fix (nextButtonKey, false, false);
		}

		if (!okayButtonObject.activeSelf) {
			okayButtonObject.SetActive (true);		
		}

		// Every stage hides the platform; only stage 1 shows it again below.
		platform.SetActive (false);

		if (stage < 3) {
			cameraViewport.topLeft = topLeft;
			cameraViewport.bottomRight = bottomRight;
			if (!_currentMeshObject.activeSelf) {
				_currentMeshObject.SetActive (true);
			}

			if (!okayButtonObject.activeSelf) {
				okayButtonObject.SetActive (true);
			}
		}

		if( stage == 1 )
		{
			if( _rotationHandles )
			{
				Destroy( _rotationHandles );
			}		
			platform.SetActive(true);
			hasBeenScaledLabelObject.SetActive( _hasBeenScaled );
		}
		else if( stage == 2 )
		{
			// The handles are parented to the preview, so they follow its transform and are
			// destroyed along with it.
			_rotationHandles = GameObject.Instantiate( rotationHandlesPrefab ) as GameObject;
			_rotationHandles.transform.parent = _currentMeshObject.transform;

			Bounds objectBounds = _currentMeshObject.GetComponent<ViewShape>().meshForDisplay.bounds;
			// Mesh bounds are in the preview's local space, so this puts the handles at the mesh
			// centre.
			_rotationHandles.transform.localPosition = objectBounds.center;
			_rotationHandles.transform.localRotation = Quaternion.identity;
			_rotationHandles.transform.localScale = Vector3.one;
		}
		else if( stage >= 3 )
		{
			if( _rotationHandles )
			{
				Destroy( _rotationHandles );
			}
			cameraViewport.topLeft = topLeft;
			cameraViewport.bottomRight = bottomRight;

			if( stage == 5 )
			{
				// Stage 5 always opens on the ownership question, which also hides the OK button
				// until an answer is given.
				SetLicensePanel( "question" );
			}
		}

		// Assumes a current mesh; with none, this dereference throws.
		SocialManager.Instance.LogAnalyticsEvent( "Mesh Importer", "set different tab", stage.ToString() + " / " + _currentDataModelMesh.uniqueID );
	}

	public void CostSliderMoved( UISlider slider )
	{
		// Displayed price runs from 1 to 50, matching the stored price. Slider 0 gives 1, 0.5
		// gives 25, and 1 gives 50.
		int cost = Mathf.Clamp( Mathf.RoundToInt( slider.value * 50 ), 1, 50 );
		selectedTokenCostLabel.text = cost.ToString();
	}

	/// <summary>
	/// The string parameter hides the panel field inside this method. A known name shows exactly
	/// one of the three panels, while an unknown name hides all three and shows the OK button.
	/// </summary>
	private void SetLicensePanel( string panel )
	{
		licensePanelQuestion.SetActive( panel == "question" );
		licensePanelMine.SetActive( panel == "mine" );
		licensePanelNotMine.SetActive( panel == "not_mine" );
		okayButtonObject.SetActive( panel != "question" );
	}

	public void OnYesOrNoLicenseButtonPressed( string bName )
	{
		// Any name containing "yes" counts as owned; everything else, including an empty name,
		// counts as not owned.
		if( bName.Contains( "yes" ) )
		{
			SetLicensePanel( "mine" );
		}
		else
		{
			SetLicensePanel( "not_mine" );
		}

		SocialManager.Instance.LogAnalyticsEvent( "Mesh Importer", "pressed stl is " + ( bName.Contains( "yes" ) ? "mine" : "not_mine" ) + " button", _currentDataModelMesh.uniqueID );
	}

	/// <summary>
	/// Captures the preview twice from the screen: a 256x256 large icon, then a 64x64 thumbnail
	/// after widening the view. It saves both, restores the cameras and calls CompleteMesh. Enabled
	/// scene cameras are switched off during capture. Each read waits for end of frame so it sees a
	/// finished render.
	/// </summary>
	private IEnumerator SnapIcon()
	{
		platform.SetActive( false );

		shadowCamera.enabled = true;
		yield return new WaitForEndOfFrame();

		modelCamera.GetComponent<UIViewport>().enabled = false;

		// Shrinks the model camera's viewport to 260 screen pixels square in normalised units,
		// e.g. 260/1040 = 0.25 for a 1040-pixel width. Its origin is kept, and that corner's
		// screen position is where the reads start.
		float scaleRatioX = ( float ) 260  / ( float ) Screen.width;
		float scaleRatioY = ( float ) 260  / ( float ) Screen.height;
		modelCamera.rect = new Rect( modelCamera.rect.x, modelCamera.rect.y, scaleRatioX, scaleRatioY );

		Vector2 position = ( Vector2 ) modelCamera.ViewportToScreenPoint( new Vector3( 0f, 0f ) );
		List<Camera> enabledCameras = new List<Camera>();

		// This local list combines the splash, start and editor reference cameras with the open
		// menu popup's camera; the importer's own three cameras are skipped below.
		List<Camera> allCameras = new List<Camera>( ReferenceManagerSplash.Instance.sceneCameras );
		allCameras.AddRange( ReferenceManagerStart.Instance.sceneCameras );
		allCameras.AddRange( ReferenceManagerEditor.Instance.sceneCameras );

		if( PopupManager.Instance.currentMenuPopup != null )
		{
			Camera cam = PopupManager.Instance.currentMenuPopup.GetComponentInParent<Camera>();
			if( cam )
			{
				allCameras.Add( cam );
			}
		}

		foreach( Camera camera in allCameras )
		{
			if( camera == shadowCamera || camera == modelCamera || camera == outlineCamera )
			{
				continue;
			}
			// Only cameras that were enabled are recorded, so cameras already off stay off after
			// the restore.
			if( camera != null && camera.enabled )
			{
				enabledCameras.Add( camera );
				camera.enabled = false;
			}
		}

		outlineCamera.gameObject.SetActive( true );
		shadowCamera.gameObject.GetComponent<Blur>().blurSpread = 0.6f;
		shadowCamera.gameObject.SetActive( true );
		yield return new WaitForEndOfFrame();

		_snappedIcon = new Texture2D( 256, 256, TextureFormat.ARGB32, false );
		_snappedIcon.ReadPixels( new Rect( position.x, position.y, 256, 256 ), 0, 0 );
		_snappedIcon.Apply();

		// Every pixel with RGB exactly 0,0,0 gets alpha 0, wherever it comes from; all other
		// pixels keep their alpha.
		Color32[] pixels = _snappedIcon.GetPixels32();
		for( int i = 0; i < pixels.Length; i++ )
		{
			if( pixels[ i ].r == 0 && pixels[ i ].g == 0 && pixels[ i ].b == 0 )
			{
				pixels[ i ].a = 0;
			}
		}

		_snappedIcon.SetPixels32( pixels );
		_snappedIcon.Apply();

		byte[] bytes = _snappedIcon.EncodeToPNG();
		shadowCamera.gameObject.GetComponent<Blur>().blurSpread = 0.1f;

		// Makes the frustum four times taller at the same distance. The distance cancels out, so
		// the new angle depends only on the old one; for example, 60 degrees becomes 2*atan(4*tan
		// 30°) ≈ 133.2 degrees.
		float originalFieldOfView = modelCamera.fieldOfView;
		float distance = modelCamera.transform.position.magnitude;
		float frustumHeight = 2.0f * distance * Mathf.Tan( modelCamera.fieldOfView * 0.5f * Mathf.Deg2Rad );
		frustumHeight *= 4;
		modelCamera.fieldOfView = 2.0f * Mathf.Atan( frustumHeight * 0.5f / distance ) * Mathf.Rad2Deg;
		yield return new WaitForEndOfFrame();

		Texture2D thumbnail = new Texture2D( 64, 64, TextureFormat.ARGB32, false );
		// Starts at 37.5% of the shrunken viewport, so the 64-pixel read covers about its central
		// quarter, which after the fourfold widening holds roughly what the large icon showed.
		position = ( Vector2 ) modelCamera.ViewportToScreenPoint( new Vector3( 0.375f, 0.375f ) );
		thumbnail.ReadPixels( new Rect( position.x, position.y, 64, 64 ), 0, 0 );
		thumbnail.Apply();

		pixels = thumbnail.GetPixels32();
		for( int i = 0; i < pixels.Length; i++ )
		{
			if( pixels[ i ].r == 0 && pixels[ i ].g == 0 && pixels[ i ].b == 0 )
			{
				pixels[ i ].a = 0;
			}
		}

		thumbnail.SetPixels32( pixels );
		thumbnail.Apply();

		byte[] tBytes = thumbnail.EncodeToPNG();
		// Restores the original preview field of view after the thumbnail
		// read.
		modelCamera.fieldOfView = originalFieldOfView;
		
		// The thumbnail is stored as <id>.png and the large icon as <id>_lrg.png under
		// MakerAssets.PATH_MESHES; existing files are overwritten.
		File.WriteAllBytes( MakerAssets.PATH_MESHES + _currentDataModelMesh.uniqueID + ".png", tBytes );
		File.WriteAllBytes( MakerAssets.PATH_MESHES + _currentDataModelMesh.uniqueID + "_lrg.png", bytes );
		_currentDataModelMesh.largeTexture = _snappedIcon;
		_currentDataModelMesh.texture = thumbnail;
		
		shadowCamera.gameObject.SetActive( false );
		outlineCamera.gameObject.SetActive( false );
		
		foreach( Camera camera in enabledCameras )
		{
			camera.enabled = true;
		}

		// Uploads both PNGs through SocialManager; CompleteMesh runs right after without waiting
		// for this coroutine.
		StartCoroutine( SocialManager.Instance.EditMeshIcons( _currentDataModelMesh.uniqueID, tBytes, bytes, null, HandleSocialEvents.Instance.gameObject ) );

		modelCamera.GetComponent<UIViewport>().enabled = true;
		CompleteMesh();
	}

	/// <summary>
	/// Clears the pending entry added by CompleteMesh; unknown ids are ignored.
	/// </summary>
	public void MeshEdited( string meshId )
	{
		if( _editingTheseMeshes.ContainsKey( meshId ) )
		{
			_editingTheseMeshes.Remove( meshId );
		}
	}

	/// <summary>
	/// Requires a connection and a title of at least three characters: "Cup" passes, while "Go"
	/// shows a popup and returns, leaving the importer open. It then snaps the preview, stores its
	/// scale, snap rotation and position in the model, and sends the edit with the "_imported" tag
	/// and cost. Finally it adds the mesh to the drawer, closes the linked notification, saves and
	/// registers the mesh, and closes.
	/// </summary>
	public void CompleteMesh()
	{
		if( SocialManager.Instance.m_bIsConnectedToInternet )
		{
			LanguageManager lm = LanguageManager.Instance;

			if( meshTitleInput.value.Length < 3 )
			{
				PopupManager.Instance.ShowInfoPopup( lm.GetTextValue("PopupTitle45"), lm.GetTextValue("PopupContentShortTitle"),
				                                    lm.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty );
				return;
			}

			// Snapping first means the position stored below is the platform-aligned one.
			SnapToPlatform();
			
			ViewShape viewShape = _currentMeshObject.GetComponent<ViewShape>();
			_currentDataModelMesh.ScaleAndRotate( viewShape.dataModelShape.GetScale(ShapeManager.Instance.CurrentTime).x, viewShape.dataModelShape.GetSnapRotation(ShapeManager.Instance.CurrentTime), viewShape.dataModelShape.GetPosition(ShapeManager.Instance.CurrentTime) );

			string appendFile = string.Empty;
			if(  licensePanelNotMine.activeSelf )
			{
				appendFile = licenseUrlInput.value;
				_currentDataModelMesh.source_link = appendFile;
			}
			
			// Same mapping as CostSliderMoved, so the sent cost matches the label; for example,
			// 0.3 gives 15 and 0 is clamped up to 1.
			int cost = Mathf.Clamp( Mathf.RoundToInt( costSlider.value * 50 ), 1, 50 );

			DataModel.DataModelTag tag = new DataModel.DataModelTag();
			tag.text = "_imported";
			tag.userID = SocialManager.Instance.m_nUserID;
			tag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
			_currentDataModelMesh.tagDatas.Add( tag );

			SocialManager.Instance.EditMesh( _currentDataModelMesh.uniqueID, meshTitleInput.value, descriptionInput.value, 
			                                cost,"_imported",  appendFile,
			                                _currentDataModelMesh.DoSerializeBase(), 
			                                true, HandleSocialEvents.Instance.gameObject );

			SocialManager.Instance.AddMeshToDrawer( _currentDataModelMesh.uniqueID, EnuDesignType.Shaper, HandleSocialEvents.Instance.gameObject );
			_editingTheseMeshes.Add( _currentDataModelMesh.uniqueID, _currentDataModelMesh );
			
			PopupManager.Instance.ShowInfoPopup( lm.GetTextValue("PopupTitleMeshReady"), lm.GetTextValue("PopupContentMeshReady"),
			                                    lm.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty );

			NotificationsManager.Instance.CloseNotification( _associatedNotificationId );

			// Saved and registered before the display fields below change. The later GetMeshData
			// check then either saves and adds again if the manager lacks the mesh, or saves only
			// metadata, which picks up the new name, description and cost.
			_currentDataModelMesh.Save( true, true, true, false );
			MeshManager.Instance.AddMeshData( _currentDataModelMesh );

			_currentDataModelMesh.isInDrawer = true;
			_currentDataModelMesh.unlocked = true;
			_currentDataModelMesh.localisedDescription = descriptionInput.value;
			_currentDataModelMesh.cost = cost;
			_currentDataModelMesh.meshName = meshTitleInput.value;
			_currentDataModelMesh.localisedName = meshTitleInput.value;

			// The id goes to the front of the "_imported" category list only when that category is
			// already loaded; no list is created here.
			if( HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey( "_imported" ) )
			{
				HandleSocialEvents.Instance.meshInCategoriesIds[ "_imported" ].Insert( 0, _currentDataModelMesh.uniqueID );
			}
			
			PopulateAssets.Instance.AddNewShape( _currentDataModelMesh.uniqueID, "_imported" );
			
			if( MeshManager.Instance.GetMeshData( _currentDataModelMesh.uniqueID ) == null )
			{
				_currentDataModelMesh.Save( true, true, false, false );
				MeshManager.Instance.AddMeshData( _currentDataModelMesh );
			}
			else
			{
				_currentDataModelMesh.SaveMetadata( false );
			}
			
			SocialManager.Instance.LogAnalyticsEvent( "Mesh Importer", "completed mesh import", _currentDataModelMesh.uniqueID );
			
			CloseMeshImporter();
		}
		else
		{
			LanguageManager lm = LanguageManager.Instance;
			PopupManager.Instance.ShowInfoPopup( lm.GetTextValue( "ConnectionRequiredTitle" ), lm.GetTextValue( "ConnectionErrorTryAgain" ),
			                                    lm.GetTextValue( "ButtonOk" ), null, string.Empty, false, PopupType.message, string.Empty, string.Empty );
		}
	}

	public void ReenableMeshCamera()
	{
		meshImportCameraObject.SetActive( true );
	}

	/// <summary>
	/// Ignored until OnMeshDataReceived has set a preview and a starting value, and also when the
	/// value is unchanged. Maps the slider from 0..1 linearly onto the ShapeManager scale range and
	/// raises the result to at least 5; for example, a range of 1 to 101 at 0.5 gives 51.
	/// </summary>
	public void ScaleSliderMoved( UISlider slider )
	{
		if( _previousScale == -1 || _currentMeshObject == null )
			return;

		if( slider.value == _previousScale )
			return;

		float newScale = Mathf.Lerp( ShapeManager.Instance.minimumShapeScale, ShapeManager.Instance.maximumShapeScale, slider.value );
		newScale = Mathf.Clamp( newScale, 5f, ShapeManager.Instance.maximumShapeScale );
		SetScale( newScale );
		_previousScale = slider.value;
	}

	/// <summary>
	/// Returns without scaling if the preview has no ViewShape; otherwise it passes the value and
	/// the largest axis label to ShapeManager.ScaleShape.
	/// </summary>
	private void SetScale( float scale )
	{
		ViewShape viewShape = _currentMeshObject.GetComponent<ViewShape>();
		if( viewShape == null )
		{
			return;
		}

		Vector3 size = viewShape.meshForDisplay.bounds.size;
		string maxAxis = LabelFromAxis( _largestAxis );
		ShapeManager.Instance.ScaleShape( Vector3.zero, Vector3.zero, true, true, scale, maxAxis, true );
		_previousScale = scale;
	}

	/// <summary>
	/// Any axis other than right or up maps to "Depth", including the zero vector held before a
	/// mesh loads.
	/// </summary>
	private string LabelFromAxis( Vector3 axis )
	{
		if( axis == Vector3.right )
		{
			return "Width";
		}
		else if( axis == Vector3.up )
		{
			return "Height";
		}
		else
		{
			return "Depth";
		}
	}
}
