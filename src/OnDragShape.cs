using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;

/// <summary>
/// This script is attached to the drag and drop objects from the Shape Drawer
/// </summary>
public class OnDragShape : MonoBehaviour {
	
	////////////////////////////////////////////////////////////////////////////////
	/// Data Members
	////////////////////////////////////////////////////////////////////////////////
	
	/// <summary>
	/// Check if the drag and drop object is shape or a group
	/// </summary>
	private bool isShape = false, isGroup = false;
	public GameObject target;
	static float MAX_DRAG_THRESHOLD_FOR_ADD = 50;
	static float MAX_DRAG_THRESHOLD_FOR_TAP = 40;
	static float MAX_TIME_FOR_TAP = 1;
	public int chainFlashTimes = 10;
	public bool isShapeTemplate = true;
	public bool inShapeExplorer = false;
	
	//Vars for checking where player pressed
	private bool isPressed;
	
	//properties
	DataModelMesh dataModelMesh = null;
	public DataModelMesh GetMesh{
		get{
			return dataModelMesh;
		}
	}
	
	public string uniqueID{
		get{ if(isShape){ return dataModelMesh.uniqueID; } else { return string.Empty; } }
	}
	
	public bool MeshLocked
	{
		get{ return dataModelMesh.unlocked; }
	}
	
	public GameObject removeFromDrawerButton;
	
	
	public GameObject loadingIndicator;
	public UITexture iconTexture;
	public GameObject lockIconObject;
	public GameObject newIconObject;
	public GameObject noResultObject;		// Used in GroupDrawer to indicate that no matching results have been found
	public GameObject selectedObject;		// Used by SocialShapeExplorer to indicate which of the drag elements has been selected
	public UISprite indicator;
	public UIDragScrollView dragPanelContents;
	
	private Vector2 mouseDownLocation;
	private bool dragged = false;
	private bool draggedTooFarToAdd = false;				// Set to tru when touch dragged too far up or down to result in drag and drop when dragging outside the drag panel
	private float timePressed;								// Game time when shape was first tapped
	
	////////////////////////////////////////////////////////////////////////////////
	/// Functions
	////////////////////////////////////////////////////////////////////////////////
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake(){
		//make sure this has a target, if not assume itself
		if(target == null){
			target = this.gameObject;
		}
		
		dragPanelContents = GetComponent<UIDragScrollView>();
	}
	
	void OnDestroy()
	{
		if(dataModelMesh != null)
			dataModelMesh.onMeshChangedE -= OnMeshChanged;
	}
	
	//Update
	void Update(){
		// A press that never became a drag is dropped after MAX_TIME_FOR_TAP seconds, but only for
		// these three applications; elsewhere isPressed stays set until release.
		if( !dragged )	// Dragging never finished, reset flag
		{
			if(isPressed)	// User may have dragged too far and left our touch area
			{
				if( SocialManager.Instance.application == EnuApplication.Pictodeck || SocialManager.Instance.application == EnuApplication.Maker3D|| SocialManager.Instance.application == EnuApplication.StickABug)
				{
					if( Time.time - timePressed > MAX_TIME_FOR_TAP )
					{
						isPressed = false;
					}
				}
			}
		}
	}
	
	//Check for when user presses shape and when user drags it.
	/// <summary>
	/// Raises the press event.
	/// </summary>
	/// <param name="pressed">If set to <c>true</c> pressed.</param>
	void OnPress(bool _pressed){
		// Clean up handlers after all touch / mouse events
		if(ShapeEditor.IsShapeEditorEnabled){	// block normal drag & drop if Shape Editor is enabled
			// While the Shape Editor is enabled a release only asks to save when it was a tap on a
			// shape other than the one already selected, then falls through to the normal release
			// handling below.
			if( !_pressed )
			{
				if( !dragged && PopulateAssets.Instance.selectedShapeId != uniqueID)
					ShapeEditor.Instance.ShowSaveDialog();
				dragged = false;
			}
			else
			{
				// A press in Shape Editor mode records the start point for OnDrag's tap threshold
				// and skips the rest, so isPressed is never set and no add can start from this
				// press.
				mouseDownLocation = UICamera.currentTouch.pos;
				return;
			}
		}
		
		// Don't deal with OnPress if eye dropper tool is enabled
		if(ColorPicker.isEyeDropperEnabled) return;
		
		if(_pressed){
			
			isPressed = true;
			// Guarded because currentTouch can be null here; the Shape Editor branch above reads
			// it without that check.
			mouseDownLocation = UICamera.currentTouch != null ? UICamera.currentTouch.pos : Vector2.zero;
			timePressed = Time.time;
			draggedTooFarToAdd = false;
		}else{
			// Only a release with no drag counts as a tap; a press that timed out in Update or
			// already spawned a shape in OnDrag has isPressed cleared and does nothing here.
			if( !dragged && isPressed )
			{
				if(inShapeExplorer)
					ShapeExplorer.Instance.SelectShape(this);
				else if( dataModelMesh != null )
				{
					// Locked shapes are only blocked outside ToyDesigner designs, and also when
					// there is no design at all.
					if( !dataModelMesh.unlocked && (ShapeManager.Instance.GetDesign() == null || ShapeManager.Instance.GetDesign().designType != EnuDesignType.ToyDesigner))
					{
						if(TutorialManager.Instance.IsATutorialRunning())
						{
							return;
						}
						
						// Let user know they're viewing a locked shape / template
						if( !SocialManager.Instance.m_bIsConnectedToInternet ) {
							LanguageManager lm = LanguageManager.Instance;
							PopupManager.Instance.ShowInfoPopup( lm.GetTextValue( "ConnectionErrorTitle" ), 
								lm.GetTextValue( "PopupContentShapeLockedOffline" ),
								lm.GetTextValue("ButtonOk") );
						}
						else if( ShapeExplorer.Instance != null )
						{
							// Animate our way into the shape explorer
							ShapeExplorer.Instance.OpenOnCard(dataModelMesh.uniqueID);
						}
						
						// Returns before the reset at the end of this branch, so isPressed and
						// dragged keep their values and the drag panel is not re-enabled on this
						// path.
						return;
					}

					// We simply need to download the packageAsset if it doesn't exist locally
					// Shapes can live without texture for a short while until it has been downloaded
					if( dataModelMesh.isBaseDataLoaded == false && dataModelMesh.GetBaseData() == false)
					{
						if( !SocialManager.Instance.m_bIsConnectedToInternet ){
							LanguageManager lm = LanguageManager.Instance;
							PopupManager.Instance.ShowInfoPopup( lm.GetTextValue( "ConnectionErrorTitle" ),
								lm.GetTextValue( "PopupContentMissingMeshData" ),
								lm.GetTextValue("ButtonOk") );
						}
						else
						{
							ShapeManager.Instance.shapeToAdd = dataModelMesh.uniqueID;
							SocialManager.Instance.GetMeshFile(dataModelMesh.uniqueID,false);
						}
						
						if (newIconObject != null && newIconObject.activeSelf)
						{
							dataModelMesh.newShape = false;
							newIconObject.SetActive(false);
						}
						
						// Also returns before the flag reset below, after clearing the new badge
						// here because the shared badge clear further down is skipped.
						return;
					}
					
					// In a ToyDesigner design with a selected attachment point that already holds
					// a shape, a tap replaces that shape instead of adding one.
					if(ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.ToyDesigner && ShapeManager.Instance.selectedAttachmentPoint != null && ShapeManager.Instance.ShapeAtPosition( ShapeManager.Instance.selectedAttachmentPoint.transform.position ) != null)
					{
						ShapeManager.Instance.ReplaceShape(uniqueID);
					}
					// Capture shapes cannot be added directly to the stage
					else if( dataModelMesh.meshType == DataModel.MeshType.Capture )
					{
						if( !World.Instance.blockerTutorialActive )		// While the blocker tutorial is active dont allow additional blocks or shapes to be added, the tutorial voxels should have a stronger focus
							StartCoroutine( World.Instance.AddCapture( dataModelMesh ) );
					}
					else
						StartCoroutine( AddNewLayer(true) );
				}
				else
					Debug.Log("DataModelMesh null in OnDragShape.OnPress");
			}
			
			if (newIconObject != null && newIconObject.activeSelf)
			{
				dataModelMesh.newShape = false;
				newIconObject.SetActive(false);
			}
			
			
			// Clearing both flags here ends the gesture so the next press starts as a fresh tap.
			isPressed = false;
			dragged = false;
			
			// OnDrag disables the scroll view when a shape is dragged onto the canvas; it is only
			// turned back on here.
			if( dragPanelContents != null ){
				dragPanelContents.enabled = true;
			}
		}
		
	}
	
	public void BreakChains()
	{
		// A coroutine cannot be started on an inactive object, so the lock icon is hidden at once
		// without the flash.
		if(this.isActiveAndEnabled)
		{
			StartCoroutine("BreakChainsCoroutine");
		}
		else
		{
			lockIconObject.SetActive(false);
		}
	}
	
	IEnumerator BreakChainsCoroutine()
	{
		lockIconObject.GetComponent<UISprite>().spriteName = "chain_broken";
		
		// Each pass toggles visibility, so the icon flashes chainFlashTimes times at 0.1 s apiece,
		// 1 s for the default of 10, and ends hidden either way.
		for (int i = 0; i < chainFlashTimes; i++)
		{
			// swap active state
			lockIconObject.SetActive(!lockIconObject.activeSelf);
			yield return new WaitForSeconds(0.1f);
		}
		
		lockIconObject.SetActive(false);
	}
	
	public void OnTextureChanged()
	{
		if(dataModelMesh != null && iconTexture != null)
		{
			iconTexture.mainTexture = dataModelMesh.GetTexture();
			// The loading spinner stays up until the mesh actually returns a texture.
			if( iconTexture.mainTexture != null )
				loadingIndicator.SetActive(false);
		}
	}
	
	/// <summary>
	/// inCentre true adds at the origin after showing the loading indicator; false raycasts the
	/// last mouse position onto the drag plane and starts a move action at the hit point.
	/// </summary>
	public IEnumerator AddNewLayer(bool inCentre)
	{
		if(inCentre){
			if( TutorialManager.Instance == null || !TutorialManager.Instance.IsAddShapesLocked())
			{
				// The order of function calls here is important; We need to show the spinner first and wait a frame
				// to force the indicator to render, before we add the actual shape. Otherwise the shape-adding will processed
				// immediately and the spinner will only show when the shape has already been added to the scene.
				ShapeManager.Instance.ShowLoadingIndicator();		// Load shape but dissable GUI. Otherwise shape might get selected multiple times resulting in multiple sets being displayed after download completed
				yield return null;
				if(isShape){
					// The last argument is false for ToyDesigner designs and true otherwise.
					ShapeManager.Instance.AddAndSelectShape(Vector3.zero, uniqueID, true, ShapeManager.Instance.GetDesign().designType != EnuDesignType.ToyDesigner);
				}
			}
		}else{		// drop outside of drag panel
			Ray camRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(DesktopInputManager.Instance.LastMousePosition);
			//Create a new drag plane relative to the editor camera and manipulation objects forward direction
			Plane dragPlane = new Plane(new Vector3(0,0,1),new Vector3(0,0,1.9f));
			
			// In 3D mode the plane faces the camera so the drop follows the view; otherwise it is
			// the fixed plane with normal (0,0,1) through z = 1.9.
			if(ShapeManager.Instance.mode == ShapeManager.EnuManipulationMode.ThirdDimension) {
				dragPlane = new Plane(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward,new Vector3(0,0,1.9f));
			}
			
			float dist = 0;
			
			// If the ray misses the plane nothing is added and no move action starts.
			if(dragPlane.Raycast(camRay, out dist)){
				Vector3 position = camRay.GetPoint(dist);
				
				if(isShape){
					ShapeManager.Instance.AddAndSelectShape(position, uniqueID, true, false);
				}	
				
				ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Move;
				DesktopInputManager.Instance.lastMousePositionOnCanvas = position;
			}
		}	
		
		
	}
	
	void OnDrag(Vector2 _delta){
		// In these modes dragging only marks the gesture as a drag once it passes the tap radius,
		// so the release is not treated as a tap; nothing is added.
		if( (ShapeEditor.IsShapeEditorEnabled && !ShapeEditor.Instance.drawShape) || inShapeExplorer )	// block normal drag & drop if Shape Editor is enabled)
		{
			if( !dragged )
			{
				// Squared distance against a squared threshold: 40 px becomes 1600, which avoids a
				// square root.
				if( (mouseDownLocation - UICamera.currentTouch.pos).sqrMagnitude > MAX_DRAG_THRESHOLD_FOR_TAP * MAX_DRAG_THRESHOLD_FOR_TAP )
					dragged = true;
			}
			return;
		}
		
		if( isPressed )
		{
			
			Transform t = null;
			Vector3 voxelVec = Vector3.zero;
			
			bool res = ShapeManager.Instance.IsMouseOverCanvas(DesktopInputManager.Instance.LastMousePosition, out t, out voxelVec);
			
			// A drag adds only once the pointer is over the canvas, the shape is unlocked, and the
			// touch has not moved vertically past MAX_DRAG_THRESHOLD_FOR_ADD.
			if(res && dataModelMesh.unlocked && !draggedTooFarToAdd)
			{
				if (newIconObject != null && newIconObject.activeSelf)
				{
					dataModelMesh.newShape = false;
					newIconObject.SetActive(false);
				}
				
				// Make sure we have the data locally for our dragged shape before dragging it into the stage
				// NOTE: assuming our shape has already been downloaded/unwrapped if this is a capture shape
				if( dataModelMesh.meshType == DataModel.MeshType.Capture )
				{
					if( dataModelMesh.isBaseDataLoaded == false && dataModelMesh.GetBaseData() == false)
					{
						if( !SocialManager.Instance.m_bIsConnectedToInternet ){
							LanguageManager lm = LanguageManager.Instance;
							PopupManager.Instance.ShowInfoPopup( lm.GetTextValue( "ConnectionErrorTitle" ),
								lm.GetTextValue( "PopupContentMissingMeshData" ),
								lm.GetTextValue("ButtonOk") );
						}
						else
						{
							ShapeManager.Instance.shapeToAdd = dataModelMesh.uniqueID;
							SocialManager.Instance.GetMeshData(uniqueID, HandleSocialEvents.Instance.gameObject);
						}
						
						// Returns with isPressed still set, so every later OnDrag over the canvas
						// repeats the data check until the data is loaded.
						return;
					}
					
					// Capture shapes are not added while a voxel brush is active.
					if( !World.Instance.blockerTutorialActive && VoxelPersistance.Brush == null )		// While the blocker tutorial is active dont allow additional blocks or shapes to be added, the tutorial voxels should have a stronger focus
						StartCoroutine( World.Instance.AddCapture( dataModelMesh ) );
					
				}
				// Make sure we have the data locally for our dragged shape before dragging it into the stage
				else if( dataModelMesh.isBaseDataLoaded == false && dataModelMesh.GetBaseData() == false)
				{
					if( !SocialManager.Instance.m_bIsConnectedToInternet ){
						LanguageManager lm = LanguageManager.Instance;
						PopupManager.Instance.ShowInfoPopup( lm.GetTextValue( "ConnectionErrorTitle" ),
							lm.GetTextValue( "PopupContentMissingMeshData" ),
							lm.GetTextValue("ButtonOk") );
					}
					else
					{
						ShapeManager.Instance.shapeToAdd = dataModelMesh.uniqueID;
						SocialManager.Instance.GetMeshData( uniqueID, HandleSocialEvents.Instance.gameObject );
						ShapeManager.Instance.ShowLoadingIndicator();		// Load shape but disable GUI. Otherwise shape might get selected multiple times resulting in multiple sets being displayed after download completed
					}
					
					return;
				}
				else
				{
					StartCoroutine( AddNewLayer(false) );
				}
				
				// Clearing isPressed makes the drop happen once per press, and turning off the
				// scroll view stops the drawer scrolling along with the dragged shape.
				isPressed = false;
				dragPanelContents.enabled = false;
			}
			else
			{
				if( !dragged )
				{
					if( (mouseDownLocation - UICamera.currentTouch.pos).sqrMagnitude > MAX_DRAG_THRESHOLD_FOR_TAP * MAX_DRAG_THRESHOLD_FOR_TAP )
					{
						// Past the tap radius the press counts as a drag, so the release is not
						// taken as a tap; isPressed stays set so the shape can still be added when
						// the pointer reaches the canvas.
						dragged = true;		// get here only if we haven't touched the canvas and our tap becomes a drag. Otherwise our shape will be added AND treated as a tap and replace this
						return;
					}
				}
				
				if( !draggedTooFarToAdd )
				{
					// Only vertical travel counts: more than 50 px up or down stops this press
					// from adding a shape, while horizontal travel that scrolls the drawer does
					// not.
					float yDelta = Mathf.Abs(mouseDownLocation.y - UICamera.currentTouch.pos.y);
					if( yDelta > MAX_DRAG_THRESHOLD_FOR_ADD )
					{
						draggedTooFarToAdd = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// /Set the meshData and meshName for prefabToSpawned
	/// </summary>
	/// <param name="meshData">Mesh data</param>
	public void SetMeshInfo(DataModelMesh meshData)
	{
		// These flags are set before the null check, so a null meshData still marks this as a
		// shape, and uniqueID would then dereference null.
		isShape = true;
		isGroup = false;
		
		// Unsubscribes from the previous mesh first so a reused icon never receives change events
		// from two meshes.
		if(dataModelMesh != null)
			dataModelMesh.onMeshChangedE -= OnMeshChanged;
		
		dataModelMesh = meshData;
		if(dataModelMesh != null && target != null){
			
			dataModelMesh.onMeshChangedE += OnMeshChanged;
			
			target.name = ("Shape" + dataModelMesh.uniqueID);
			OnMeshChanged();
			
			//Check if attached to a shape in the tool box grid display, or the 3D toy display
			if (lockIconObject != null && transform.parent != null && transform.parent.parent != null && transform.parent.parent.gameObject != ReferenceManagerStart.Instance.shape3DInToyDesignerGrid)
				lockIconObject.SetActive(!dataModelMesh.unlocked);
		}
		else
		{
			Debug.LogWarning( "SetMeshInfo called with null meshData " + meshData + " or target " + target );
		}
	}
	
	private void OnMeshChanged()
	{	
	}
}
