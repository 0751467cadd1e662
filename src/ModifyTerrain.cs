/*
 * Edits a PicaVoxel volume with the mouse. MouseActivity marches a ray from the editor camera into
 * the volume and picks a cell. Depending on the selected tool toggle, it then adds, removes or
 * paints voxels or blocks, draws boxes, extrudes faces, flood-fills or selects connected voxels.
 * On mouse-down the current frame's Voxels are copied into an EditingVoxels array, and the box
 * tools draw into that copy. On mouse-up the cells inside _changedVoxelExtents are pushed as an
 * undo state, then ApplyEditedChanges copies the edited cells back. Selected voxels can be lifted
 * into VoxelPersistance.Brush and moved, rotated, scaled, raised or flipped, with
 * _previousBrushPos and _selectedPointsEditing linking each step to the drop on release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;
using PicaVoxel;

public class ModifyTerrain : MonoBehaviour
{
	/// <summary>
	/// The volume that every edit, ray test and undo copy in this class reads and writes, always
	/// through its current frame.
	/// </summary>
	public Volume voxelObject;
	/// <summary>
	/// A second volume that only draws the selection outline: each selected array position is set
	/// to data 255 there, and it is regenerated whenever the selection changes.
	/// </summary>
	public Volume wireframeVoxelObject;
	/// <summary>
	/// Spawned where a solid voxel is removed, and tinted with that voxel's palette colour.
	/// </summary>
	public GameObject destroyParticlePrefab;
	/// <summary>
	/// Spawned by the subtract tool instead of the debris prefab when the chosen cell is already
	/// empty, and oriented from a physics hit normal.
	/// </summary>
	public GameObject subtractMissParticlePrefab;
	/// <summary>
	/// Looked up in Start. It is used to push palette textures, add duplicated shapes and read the
	/// tutorial flag.
	/// </summary>
	World world;

	public bool destroyMode;

	public Texture circleTex;
	public bool zooming;

	public bool counting;
	/// <summary>
	/// Edge length in voxels of the cube that the single add, subtract and paint tools affect.
	/// Values above 1 go through SetMultipleBlocks and snap the corner with
	/// RoundToSelectedVoxelSize.
	/// </summary>
	public int selectedBlockSize = 1;

	/// <summary>
	/// Static, so all instances share it. It is only created on the render-texture branch of
	/// InitialiseMagnifyTexture.
	/// </summary>
	private static RenderTexture renderTexture;
	private Camera renderTextureCamera;

	public GameObject magnifyPreviewObj;
	public GameObject magnifyPreview;
	public float magnifyXOffset;
	public float magnifyYOffset;
	public float circleSize = 175;
	/// <summary>
	/// Width and height in pixels of the magnifier texture. The render-camera path also uses it to
	/// pick the field of view.
	/// </summary>
	public int zoomedPreviewResolution = 48;

	/// <summary>
	/// Chooses between a render-texture camera and copying screen pixels. InitialiseMagnifyTexture
	/// sets it to false before branching, so after the first magnifier use the screen-copy path
	/// runs.
	/// </summary>
	bool usePRO = true;

	public bool cameraOrbiting;

	/// <summary>
	/// Static, point-filtered RGB24 texture that receives a screen patch around the cursor; it is
	/// created once and shared.
	/// </summary>
	static Texture2D zoomedTexture = null;

	private bool _mouseDownInBlockerModule;
	/// <summary>
	/// Makes InitialiseMagnifyTexture run once per instance, on the first magnifier update.
	/// </summary>
	private bool _magnifyTextureInitialised;

	public int framesSinceMouseDown;

	public Vector2[] blockSizeIconSizes;

	/// <summary>
	/// Bounding box, in array positions, of every cell changed by the current press. Each edit path
	/// grows it, and brush transforms widen it on release. It then limits both the undo snapshot
	/// and the copy in ApplyEditedChanges, so a cell written outside it is lost when EditingVoxels
	/// is dropped.
	/// </summary>
	private PicaVoxelBox _changedVoxelExtents;
	/// <summary>
	/// When true, dirty marks and chunk rebuilds go to every frame of the volume instead of only
	/// the current one.
	/// </summary>
	private bool _propogateAllFrames;

	/// <summary>
	/// Cell where a box drag or face press started; ApplyEditedChanges resets it to null.
	/// </summary>
	private PicaVoxelPoint _boxStart;
	/// <summary>
	/// Box from _boxStart to the current cell. Before each redraw its area of EditingVoxels is
	/// restored from Voxels, so a shrinking box leaves no stale cells.
	/// </summary>
	private PicaVoxelBox _currentBox;

	public enum VoxelPaintMode { Color, Value };
	/// <summary>
	/// Box paint writes the selected colour only in Color mode; the Value case writes nothing.
	/// </summary>
	private VoxelPaintMode _paintMode;

	/// <summary>
	/// Minimum corner, in array positions, where the brush was last drawn.
	/// ClearBrushFromEditingVoxels erases around it, and on release its offset from the source
	/// bounds becomes the selection move.
	/// </summary>
	private PicaVoxelPoint _previousBrushPos = new PicaVoxelPoint(0, 0, 0);

	private bool _brushReplace;

	/// <summary>
	/// True from a press to the matching release. It lets events with no press or release go on
	/// while the button is held, and Update uses it to start the magnifier.
	/// </summary>
	bool _mouseIsDownOnHitbox;

	/// <summary>
	/// Number of layers the extruded face currently sits away from the clicked face along
	/// _normalFaceDirection; it can go below zero when digging in.
	/// </summary>
	public int _currentFaceSteps;
	/// <summary>
	/// World distance dragged along the face normal since the face press, summed from each drag
	/// event's projected offset.
	/// </summary>
	public float _currentRaiseLevel;
	/// <summary>
	/// Unit axis from GetMainAxis for the clicked face, pointing toward the empty neighbour.
	/// </summary>
	Vector3 _normalFaceDirection = Vector3.zero;
	/// <summary>
	/// Point that the camera-facing drag plane passes through. NewBlockFace sets it to its
	/// rayPoint, which is the hit point on press and Vector3.zero on drag calls.
	/// </summary>
	Vector3 _planePosition;

	/// <summary>
	/// Palette index of the clicked face voxel; extruded layers are filled with it.
	/// </summary>
	byte _faceColour;

	/// <summary>
	/// World positions of the connected face cells found on press; drag steps reuse them, and
	/// release in face mode clears them.
	/// </summary>
	HashSet<Vector3> _activeFaceWorldPositions = new HashSet<Vector3>();

	/// <summary>
	/// Array positions of the selected voxels. Each is mirrored as a 255 voxel in
	/// wireframeVoxelObject, and MoveSelection or SetSelection replaces the set object rather than
	/// editing it.
	/// </summary>
	public HashSet<PicaVoxelPoint> _selectedPoints = new HashSet<PicaVoxelPoint>();
	/// <summary>
	/// Cells written by the last rotate, scale or flip pass; on release they become the selection.
	/// </summary>
	public HashSet<PicaVoxelPoint> _selectedPointsEditing = new HashSet<PicaVoxelPoint>();

	/// <summary>
	/// Undo and redo stacks held as lists, where the last element is the top.
	/// </summary>
	List<EditedBox> _undoBoxes = new List<EditedBox>();
	List<EditedBox> _redoBoxes = new List<EditedBox>();

	/// <summary>
	/// Hit point of the previous drag step, used to fill gaps along fast strokes. Vector3.zero
	/// means there is no previous point, and release of add or subtract resets it to that.
	/// </summary>
	Vector3 _lastAffectedBlockWorldPosition;

	/// <summary>
	/// Layer count at which extrusion first met an empty cell; 99 marks that none has been found
	/// yet.
	/// </summary>
	int _addingPivot;

	/// <summary>
	/// Cells that have already spawned removal particles during this press, so each cell spawns at
	/// most once; cleared on release.
	/// </summary>
	HashSet<PicaVoxelPoint> _pointsClearedThisAction = new HashSet<PicaVoxelPoint>();

	/// <summary>
	/// Set by any drag event after a press. A release that follows a drag does not change the
	/// selection.
	/// </summary>
	bool _isDragging;

	/// <summary>
	/// Voxel accepted by the latest MouseActivity ray march, or null when the ray accepted none.
	/// </summary>
	public Voxel? _currentHitVoxel;

	/// <summary>
	/// Makes the next AddChangeState also snapshot the palette, after which that call clears it.
	/// SelectColour sets it when it overwrites a slot still in use, and Undo and Redo set it before
	/// recording.
	/// </summary>
	public bool _paletteChanged;

	// Use this for initialization
	void Start ()
	{
		// GetComponent by type name returns a Component, so the as-cast leaves world null if that
		// component is not a World.
		world = gameObject.GetComponent("World") as World;
		ReferenceManagerStart.Instance.blockSizeSlider.GetComponent<UISlider> ().value = 0.25f;

		ReferenceManagerStart.Instance.SetBlockSize ();

	}


	/// <summary>
	/// Reads the option's material colour, and its metallic and smoothness from PaletteColor. Both
	/// 0..1 floats are scaled to bytes by truncation, e.g. 0.5 gives 127. The overload below
	/// resolves them to a palette index.
	/// </summary>
	public int SelectColour(Transform colorOption, bool apply = true)
	{
		Color color = colorOption.GetComponent<Renderer>().material.color;
		PaletteColor pc = colorOption.GetComponent<PaletteColor> ();
		return SelectColour (color, (byte)(255f * pc.metallic), (byte)(255f * pc.smoothness), apply);
	}

	/// <summary>
	/// Finds or allocates a palette slot for this exact colour, metallic and smoothness. The index
	/// is stored as the selected colour and also returned. Slot 0 is never scanned or chosen, since
	/// voxel data 0 is used throughout as an empty cell.
	/// </summary>
	public int SelectColour(Color32 color, byte metallic, byte smoothness, bool apply = true)
	{

		int matchingIndex = -1;
		// The least-referenced slot among those scanned so far; ties keep the earlier slot.
		// Example: ref counts 3, 0, 0 for slots 1 to 3 give slot 2.
		int firstUnusedIndex = 1;

		for (int i = 1; i < 0xFF; i++)
		{
			if (color.r == Volume.PaletteColors [i].r
			    && color.g == Volume.PaletteColors [i].g
			    && color.b == Volume.PaletteColors [i].b
			    && color.a == Volume.PaletteColors [i].a
			    && metallic == Volume.PaletteMetallic [i]
			    && smoothness == Volume.PaletteSmoothness [i])
			{
				matchingIndex = i;
				break;
			}
			// Only slots scanned before a match reach this line; it matters only when no match is
			// found.
			if (Volume.PaletteRefCount [i] < Volume.PaletteRefCount [firstUnusedIndex])
				firstUnusedIndex = i;
		}

		// With no exact match, the least-referenced slot is overwritten. A non-zero ref count
		// means existing voxels change colour too, so the palette is flagged for the next undo
		// snapshot.
		if (matchingIndex == -1)
		{
			if (Volume.PaletteRefCount [firstUnusedIndex] != 0)
				_paletteChanged = true;
			matchingIndex = firstUnusedIndex;
			Volume.PaletteColors [matchingIndex] = color;
			Volume.PaletteMetallic [matchingIndex] = metallic;
			Volume.PaletteSmoothness [matchingIndex] = smoothness;

			// Passing apply false lets a caller change several slots before pushing textures once.
			if (apply)
				world.ApplyTexturesFromData ();
		}

		VoxelPersistance.SelectedColor = matchingIndex;
		return matchingIndex;
	}

	/// <summary>
	/// Creates the magnifier target once per instance. The screen-copy branch makes a static,
	/// point-filtered square texture of zoomedPreviewResolution pixels, only if none exists yet.
	/// </summary>
	public void InitialiseMagnifyTexture()
	{
		usePRO = false;
		if (usePRO)
		{
			if (renderTexture == null)
			{
				// The render camera copies the editor camera's layer and culling mask, so it draws
				// the same shapes into a square target with a 24-bit depth buffer.
				renderTexture = new RenderTexture(zoomedPreviewResolution, zoomedPreviewResolution, 24, RenderTextureFormat.ARGB32);
				GameObject cameraObject = new GameObject("RenderTexCamera");
				cameraObject.layer = ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.layer;
				renderTextureCamera = cameraObject.AddComponent<Camera>();
				renderTextureCamera.aspect = 1f;
				renderTextureCamera.cullingMask = ReferenceManagerSplash.Instance.editorShapesCamera.cullingMask;
				renderTextureCamera.targetTexture = renderTexture;
			}
		}else{
			if(zoomedTexture==null)
			{
				zoomedTexture = new Texture2D(zoomedPreviewResolution, zoomedPreviewResolution, TextureFormat.RGB24, false);
				zoomedTexture.filterMode = FilterMode.Point;
			}
		}
		_magnifyTextureInitialised = true;
	}

	/// <summary>
	/// Destroys only the camera object made on the render-texture path; the static textures remain
	/// for later instances.
	/// </summary>
	void OnDestroy()
	{
		if(renderTextureCamera)
		{
			Destroy(renderTextureCamera.gameObject);
		}
	}

	/// <summary>
	/// Coroutine that Update starts every frame while a press is held long enough. It creates the
	/// magnifier on demand, moves it to the cursor and refreshes its image; MouseActivity destroys
	/// the preview on release.
	/// </summary>
	public IEnumerator UpdateZoomedTexture(Vector2 vMousePos)
	{
		if (!_magnifyTextureInitialised)
		{
			InitialiseMagnifyTexture();
		}

		// ReadPixels copies from the finished frame, so the screen-copy path waits until the end
		// of the frame before reading.
		if(!usePRO) yield return new WaitForEndOfFrame();

		// The preview is created lazily, only while the left button is down, from the prefab's
		// "preview" child with an unlit material. The screen-copy path then swaps in zoomedTexture
		// as the main texture.
		if (magnifyPreview == null && Input.GetMouseButton(0))
		{
			magnifyPreview = Instantiate(magnifyPreviewObj, Vector3.zero, Quaternion.identity) as GameObject;
			

			Material previewMaterial = new Material(Shader.Find("Unlit/Texture"));
			previewMaterial.SetTexture("_MainTex",renderTexture);
			
			Transform p = magnifyPreview.transform.Find("preview");
			p.transform.GetComponent<Renderer>().material= previewMaterial;
			
			if(!usePRO){
				p.transform.GetComponent<Renderer>().material.mainTexture = zoomedTexture;
			}
		}

		// Places the preview at the last mouse position converted through the UI camera, shifted
		// left by magnifyXOffset and up by magnifyYOffset.
		if (magnifyPreview)
		{
			float vec3x = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(DesktopInputManager.Instance.LastMousePosition).x;
			float vec3y = ReferenceManagerStart.Instance.otherUICamera.ScreenToWorldPoint(DesktopInputManager.Instance.LastMousePosition).y ;
			
			magnifyPreview.transform.position = new Vector3(vec3x - magnifyXOffset, vec3y + magnifyYOffset, 0f);
		}

		if (usePRO)
		{

			if(magnifyPreview){
			magnifyPreview.transform.localScale = new Vector3(-1f,-1f,1f);
			}

			// Render path: finds where the cursor ray meets the z = 0 plane and moves the render
			// camera by that x and y from the editor camera, keeping its rotation.
			Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(DesktopInputManager.Instance.LastMousePosition);

			Plane p = new Plane(Vector3.forward, Vector3.zero);
			float aa = 0;

			if(p.Raycast(ray, out aa))
			{
				Vector3 hitpoint = ray.GetPoint(aa);
				renderTextureCamera.transform.position = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position + new Vector3(hitpoint.x,hitpoint.y,0);
				renderTextureCamera.transform.rotation = ReferenceManagerSplash.Instance.editorShapesCamera.transform.rotation;
				
				// Picks the field of view so that zoomedPreviewResolution screen pixels fill the
				// target: 2·atan(res·tan(fov/2)/screenHeight), then 0.9 of it. Example: fov 60,
				// height 1080, res 48 give about 2.94°, then 2.65°.
				float f = (2f * Mathf.Rad2Deg * Mathf.Atan( (zoomedPreviewResolution) * Mathf.Tan(Mathf.Deg2Rad * ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView * 0.5f) / Screen.height ) );
				f*=0.9f;
				renderTextureCamera.fieldOfView = f;
			}
		}
		else
		{
			float halfSize = zoomedTexture.width/2f;

			// The patch is centred on the cursor and is copied only if the whole square is on
			// screen. Near an edge the texture keeps its previous pixels, though Apply still runs.
			if (vMousePos.x - halfSize >= 0 && vMousePos.x + halfSize < Screen.width && vMousePos.y - halfSize >= 0 && vMousePos.y + halfSize < Screen.height)
			{
				zoomedTexture.ReadPixels(new Rect(vMousePos.x - halfSize, vMousePos.y - halfSize, zoomedTexture.width, zoomedTexture.height), 0, 0);
		
				List<Color> l = new List<Color>(zoomedTexture.GetPixels());

				// GetPixels is row-major from the bottom-left, so reversing the whole list turns
				// the patch by 180 degrees, flipping rows and columns together.
				l.Reverse();

				zoomedTexture.SetPixels(l.ToArray());
			}

			zoomedTexture.Apply();
		}
	}

	/// <summary>
	/// Writes one voxel at a world point, using the selected colour, or 0 (empty) when the subtract
	/// tool is selected, and rebuilds the dirty chunks.
	/// </summary>
	public void AddBlockAtMousePosition(Vector3 hitPoint)
	{
		voxelObject.SetVoxelAtWorldPosition(hitPoint, new Voxel { data = !ReferenceManagerStart.Instance.selectableSubtract.isSelected ? (byte)VoxelPersistance.SelectedColor : (byte)0 });
		voxelObject.UpdateChunks(true);
	}

	// Handle raycasts for building/destroying etc
	void Update()
	{
		if (Singleton<World>.Instance.isActive)
		{
		}
		
		// Switching away from the select tool drops any selection and its outline.
		if (!ReferenceManagerStart.Instance.selectableCamera.isSelected && _selectedPoints.Count > 0)
			ClearSelection();

		// editing screen shape
		if (_mouseIsDownOnHitbox)
		{
			// The magnifier appears only after the button has been held more than half a second,
			// and not in select, face or eyedropper modes; a new coroutine starts each such frame.
			if (Time.time - DesktopInputManager.Instance.mouseDownTime > .5f
			    && !ReferenceManagerStart.Instance.selectableCamera.isSelected
			    && !ReferenceManagerStart.Instance.selectableFace.isSelected
			    && !ColorPicker.isEyeDropperEnabled)
			{
				StartCoroutine(UpdateZoomedTexture(DesktopInputManager.Instance.LastMousePosition));
			}
		}
	}

	/// <summary>
	/// Replaces EditingVoxels with a new array the size of the volume and copies all of Voxels into
	/// it. Any edits still in the old copy are therefore discarded, which is why press handling
	/// calls it only when a new action starts.
	/// </summary>
	void SetAllEditingVoxels()
	{
		voxelObject.GetCurrentFrame().EditingVoxels = new Voxel[voxelObject.XSize * voxelObject.YSize * voxelObject.ZSize];
		Helper.CopyVoxelsInBox(
			ref voxelObject.GetCurrentFrame().Voxels, ref voxelObject.GetCurrentFrame().EditingVoxels,
			new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize),
			new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize));
	}

	/// <summary>
	/// Empties the set, then routes through SetSelection; with no points, that clears the outline,
	/// hides the controls and nulls BrushSourceBounds.
	/// </summary>
	public void ClearSelection()
	{
		_selectedPoints.Clear();
		SetSelection(_selectedPoints);
	}

	/// <summary>
	/// Resets the outline volume's frame and rebuilds all its chunks, so the next outline is drawn
	/// from scratch.
	/// </summary>
	void ClearWireframeData()
	{
		wireframeVoxelObject.GetCurrentFrame().GenerateNewFrame();
		wireframeVoxelObject.UpdateAllChunks();
	}

	/// <summary>
	/// Shifts every selected point by delta, redraws the outline there and moves BrushSourceBounds
	/// by the same delta. Example: a brush lifted from minimum (4,4,9) and dropped at (6,4,9) gives
	/// delta (2,0,0).
	/// </summary>
	void MoveSelection(PicaVoxelPoint delta)
	{
		HashSet<PicaVoxelPoint> newSelection = new HashSet<PicaVoxelPoint>();
		ClearWireframeData();

		foreach (PicaVoxelPoint point in _selectedPoints)
		{
			PicaVoxelPoint newPoint = new PicaVoxelPoint(point.X + delta.X, point.Y + delta.Y, point.Z + delta.Z);
			wireframeVoxelObject.SetVoxelAtArrayPosition(newPoint, new Voxel { data = 255 });
			newSelection.Add(newPoint);
		}
		_selectedPoints = newSelection;

		VoxelPersistance.BrushSourceBounds.BottomLeftFront += delta;
		VoxelPersistance.BrushSourceBounds.TopRightBack += delta;

		ShapeManager.Instance.CreateVoxelManipulationControls(VoxelPersistance.BrushSourceBounds, VoxelPersistance.BrushRotationQuantised);
	}

	/// <summary>
	/// Replaces the selection and redraws its outline. With the select tool active and at least one
	/// point, it resets brush offset, rotation and scale and rebuilds the manipulation controls.
	/// Otherwise it hides them and nulls BrushSourceBounds.
	/// </summary>
	public void SetSelection(HashSet<PicaVoxelPoint> newSelection, bool calculateBounds = true)
	{
		_selectedPoints = newSelection;

		ClearWireframeData();
		if (ReferenceManagerStart.Instance.selectableCamera.isSelected && _selectedPoints.Count > 0)
		{
			VoxelPersistance.BrushDragOffset = Vector3.zero;
			VoxelPersistance.BrushRotation = Vector3.zero;
			VoxelPersistance.BrushRotationQuantised = Vector3.zero;
			VoxelPersistance.BrushScale = Vector3.one;
			// The bounds start at 999 for the minimum and 0 for the maximum, so the first point
			// sets both and the rest widen them. Callers that pass calculateBounds false must
			// already have set BrushSourceBounds.
			PicaVoxelPoint bottomLeftFront = new PicaVoxelPoint(999, 999, 999);
			PicaVoxelPoint topRightBack = new PicaVoxelPoint(0, 0, 0);
			foreach (PicaVoxelPoint point in _selectedPoints)
			{
				wireframeVoxelObject.SetVoxelAtArrayPosition(point, new Voxel { data = 255 });

				if (calculateBounds)
				{
					if (point.X < bottomLeftFront.X) bottomLeftFront.X = point.X;
					if (point.X > topRightBack.X) topRightBack.X = point.X;
					if (point.Y < bottomLeftFront.Y) bottomLeftFront.Y = point.Y;
					if (point.Y > topRightBack.Y) topRightBack.Y = point.Y;
					if (point.Z < bottomLeftFront.Z) bottomLeftFront.Z = point.Z;
					if (point.Z > topRightBack.Z) topRightBack.Z = point.Z;
				}
			}

			if (calculateBounds)
			{
				VoxelPersistance.BrushSourceBounds = new PicaVoxelBox(bottomLeftFront, topRightBack);
			}
			ShapeManager.Instance.CreateVoxelManipulationControls(VoxelPersistance.BrushSourceBounds, VoxelPersistance.BrushRotationQuantised);
		}
		else
		{
			ShapeManager.Instance.HideManipulationControls();
			VoxelPersistance.BrushSourceBounds = null;
		}
	}

	/// <summary>
	/// Returns the signed unit axis of the largest absolute component. Ties between x and y fall to
	/// y or z, and ties between y and z fall to z. Example: (0.3, −0.45, 0.1) gives (0,−1,0); a
	/// zero vector gives (0,0,−1).
	/// </summary>
	Vector3 GetMainAxis(Vector3 direction)
	{
		Vector3 mainAxis = Vector3.zero;
		if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
		{
			if (Mathf.Abs(direction.x) > Mathf.Abs(direction.z))
			{
				mainAxis.x = direction.x > 0 ? 1 : -1;
			}
			else
			{
				mainAxis.z = direction.z > 0 ? 1 : -1;
			}
		}
		else
		{
			if (Mathf.Abs(direction.y) > Mathf.Abs(direction.z))
			{
				mainAxis.y = direction.y > 0 ? 1 : -1;
			}
			else
			{
				mainAxis.z = direction.z > 0 ? 1 : -1;
			}
		}
		return mainAxis;
	}

	/// <summary>
	/// Handles one mouse event. It updates the press and drag state, then marches a ray to find a
	/// cell and applies the selected tool. On release it records an undo state, drops any brush,
	/// fixes up the selection and commits the editing copy. previousPosition is only used to
	/// project face drags.
	/// </summary>
	public void MouseActivity(Vector2 currentMousePixels, bool mouse1Down, bool mouse1Up, bool mouseDrag, Vector2 previousPosition)
	{
		// While a manipulation handle action other than camera orbit is running, only releases get
		// through, so the handles and this editing do not fight over presses and drags.
		if (!mouse1Up && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.None && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit)
		{
			return;
		}
		// Plain mouse moves with no press, release or held button are ignored, unless a brush is
		// being dragged.
		if (!mouse1Up && !mouse1Down && !_mouseIsDownOnHitbox)
		{
			if (!mouseDrag || VoxelPersistance.Brush == null)
			{
				return;
			}
		}

		if (mouse1Down)
		{
			_mouseIsDownOnHitbox = true;
			_isDragging = false;
		}

		if (mouse1Up)
		{
			// On release, the category panel closes if it is open outside orbit, or after an orbit
			// click that never started a drag.
			if ((ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit && VoxelPanelManager.Instance.categoryRootPanel.activeSelf) || (!DesktopInputManager.Instance.isDragStarted && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit))
			{
				VoxelPanelManager.Instance.CloseCategoryPanel();
			}

			_mouseIsDownOnHitbox = false;
		}

		if (mouseDrag)
		{
			_isDragging = true;
		}

		// This return comes after the press and drag flags are updated, so they stay correct while
		// full rotation blocks editing.
		if (DesignManager.Instance.completeRotationActive)
		{
			return;
		}

		Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(currentMousePixels);
		bool voxelFound = false;
		bool fromSelection = false;
		_currentHitVoxel = null;
		Voxel? voxelData;

		Vector3 hitPoint = Vector3.zero;
		// Steps along the ray in tenths of a voxel for up to 200 voxel sizes, which is 2000
		// samples. The first accepted cell ends the march at the break near the end of this loop.
		for (float d = 0; d < voxelObject.VoxelSize * 200; d += voxelObject.VoxelSize * 0.1f)
		{
			hitPoint = ray.GetPoint(d);
			PicaVoxelPoint point = voxelObject.GetVoxelArrayPosition(hitPoint);
			Voxel? voxel = voxelObject.GetVoxelAtArrayPosition(point);

			if (ReferenceManagerStart.Instance.selectableAdd.isSelected ||
				ReferenceManagerStart.Instance.selectableSubtract.isSelected ||
				ReferenceManagerStart.Instance.selectablePaint.isSelected ||
				ReferenceManagerStart.Instance.selectableBoxAdd.isSelected ||
				ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected ||
				ReferenceManagerStart.Instance.selectableBoxPaint.isSelected ||
				(ReferenceManagerStart.Instance.selectableFace.isSelected && mouse1Down) ||
				(VoxelPersistance.Brush != null || (_selectedPoints.Count > 0 && mouseDrag)))
			{
				// Until the ray first reaches a cell of the volume, samples are skipped. After
				// that, empty cells are skipped so the march stops at the first solid voxel, or at
				// the first null once the ray has left the volume.
				if (voxel.HasValue)
				{
					voxelFound = true;
				}

				if (!voxelFound)
				{
					continue;
				}

				if (voxel.HasValue)
				{
					if (!voxel.Value.Active)
					{
						continue;
					}
				}

				// Add, box-add, face and select modes, and a ray that has left the volume outside
				// paint, look for the empty neighbour across the face the ray entered through.
				if (ReferenceManagerStart.Instance.selectableAdd.isSelected ||
					ReferenceManagerStart.Instance.selectableBoxAdd.isSelected ||
					ReferenceManagerStart.Instance.selectableFace.isSelected ||
					(voxel == null && !ReferenceManagerStart.Instance.selectablePaint.isSelected) || ReferenceManagerStart.Instance.selectableCamera.isSelected)
				{
					// The dominant axis of the offset from the cell's position to the sample picks
					// that face. Example: an offset of (−0.4, 0.1, 0) gives axis (−1,0,0) and the
					// neighbour at X−1.
					Vector3 hitNormal = hitPoint - voxelObject.GetVoxelWorldPosition(point.X, point.Y, point.Z);

					Vector3 mainAxis = GetMainAxis(hitNormal);

					PicaVoxelPoint mainAxisPoint = new PicaVoxelPoint((int)mainAxis.x, (int)mainAxis.y, (int)mainAxis.z);

					Voxel? voxel2 = voxelObject.GetVoxelAtArrayPosition(point + mainAxisPoint);

					// A neighbour is usable only if it is inside the volume and empty. Face mode
					// also accepts a face on the volume boundary, where the neighbour is outside.
					bool insideValidVoxelSpace = voxel2 != null && !voxel2.Value.Active;

					if (!insideValidVoxelSpace &&
						ReferenceManagerStart.Instance.selectableFace.isSelected &&
						voxel2 == null)
					{
						insideValidVoxelSpace = true;
					}

					// Up to two fallbacks: the dominant component is removed and the next-largest
					// axis is tried. This way a corner hit whose first neighbour is solid can
					// still use another side.
					for (int i = 1; !insideValidVoxelSpace && i < 3; i++)
					{
						Vector3 side = new Vector3(hitNormal.x * Mathf.Abs(mainAxis.x), hitNormal.y * Mathf.Abs(mainAxis.y), hitNormal.z * Mathf.Abs(mainAxis.z));
						hitNormal -= side;
						mainAxis = GetMainAxis(hitNormal);
						mainAxisPoint = new PicaVoxelPoint((int)mainAxis.x, (int)mainAxis.y, (int)mainAxis.z);
						voxel2 = voxelObject.GetVoxelAtArrayPosition(point + mainAxisPoint);
						insideValidVoxelSpace = voxel2 != null && !voxel2.Value.Active;
					}

					// With no usable side, this break leaves the ray loop, so the event changes
					// nothing.
					if (!insideValidVoxelSpace)
					{
						break;
					}

					// Face mode keeps the solid cell and only records the normal. The other tools
					// move the target one unit along the axis to the empty neighbour, where a new
					// voxel will go.
					if (ReferenceManagerStart.Instance.selectableFace.isSelected)
					{
						_normalFaceDirection = mainAxis;
					}
					else
					{
						hitPoint += mainAxis;
						point += mainAxisPoint;
						voxel = voxel2;
					}

				}
				// For tools that skip the neighbour search, a null here means the ray has left the
				// volume, so the march stops.
				if (voxel == null)
				{
					break;
				}
			}

			if (voxel.HasValue)
			{
				if (voxel.Value.Active ||
				    ReferenceManagerStart.Instance.selectableAdd.isSelected ||
				    ReferenceManagerStart.Instance.selectableBoxAdd.isSelected ||
				    ReferenceManagerStart.Instance.selectableFace.isSelected ||
				    VoxelPersistance.Brush != null ||
				    ReferenceManagerStart.Instance.selectableSubtract.isSelected ||
				    ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected ||
				    ReferenceManagerStart.Instance.selectablePaint.isSelected ||
				    ReferenceManagerStart.Instance.selectableBoxPaint.isSelected ||
				    (_selectedPoints.Count > 0 && mouseDrag))
				{
					// Corner snapped to the block grid for multi-voxel tools; for size 1 it is the
					// cell itself.
					PicaVoxelPoint pointStart = RoundToSelectedVoxelSize(point);

					_currentHitVoxel = voxel;

					// A press without a brush starts a new action. Every tool but select gets a
					// fresh editing copy; box tools record the start cell, and single tools seed
					// the changed extents with the hit cell.
					if (mouse1Down && VoxelPersistance.Brush == null)
					{
						if (!ReferenceManagerStart.Instance.selectableCamera.isSelected)
						{
							SetAllEditingVoxels();
						}

						if (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected ||
						    ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected ||
						    ReferenceManagerStart.Instance.selectableFace.isSelected ||
						    ReferenceManagerStart.Instance.selectableBoxPaint.isSelected)
						{
							_boxStart = point;

							_currentBox = new PicaVoxelBox(_boxStart, _boxStart);
							_changedVoxelExtents = new PicaVoxelBox(_boxStart, _boxStart);
						}

						if (ReferenceManagerStart.Instance.selectableAdd.isSelected ||
						    ReferenceManagerStart.Instance.selectableSubtract.isSelected ||
						    ReferenceManagerStart.Instance.selectablePaint.isSelected)
						{
							_changedVoxelExtents = new PicaVoxelBox(point, point);
						}
					}

					if (VoxelPersistance.Brush == null)
					{
						if (mouse1Down || mouseDrag)
						{
							// A face press fills out the connected face from the clicked voxel and
							// extrudes it by one layer right away.
							if (mouse1Down && ReferenceManagerStart.Instance.selectableFace.isSelected)
							{
								Vector3 worldPoint = voxelObject.GetCurrentFrame().GetVoxelWorldPosition(point.X, point.Y, point.Z);
								NewBlockFace(true, false, 1, worldPoint, hitPoint);
							}
							

							if (mouseDrag && (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxPaint.isSelected))
							{
								// Each box drag first restores the last box's area of
								// EditingVoxels from Voxels, then draws the new box. The extents
								// become the union of every box drawn, so cells drawn and then
								// undrawn are still committed and recorded.
								if (_boxStart != null)
								{

									// Reset all the editing voxels by copying the current box back
									Helper.CopyVoxelsInBox(
									ref voxelObject.GetCurrentFrame().Voxels, ref voxelObject.GetCurrentFrame().EditingVoxels,
									_currentBox, _currentBox,
									new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize),
									new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize));


									_currentBox = new PicaVoxelBox(_boxStart, point);

									if (_currentBox.BottomLeftFront.X < _changedVoxelExtents.BottomLeftFront.X)
										_changedVoxelExtents.BottomLeftFront.X = _currentBox.BottomLeftFront.X;

									if (_currentBox.BottomLeftFront.Y < _changedVoxelExtents.BottomLeftFront.Y)
										_changedVoxelExtents.BottomLeftFront.Y = _currentBox.BottomLeftFront.Y;

									if (_currentBox.BottomLeftFront.Z < _changedVoxelExtents.BottomLeftFront.Z)
										_changedVoxelExtents.BottomLeftFront.Z = _currentBox.BottomLeftFront.Z;

									if (_currentBox.TopRightBack.X > _changedVoxelExtents.TopRightBack.X)
										_changedVoxelExtents.TopRightBack.X = _currentBox.TopRightBack.X;

									if (_currentBox.TopRightBack.Y > _changedVoxelExtents.TopRightBack.Y)
										_changedVoxelExtents.TopRightBack.Y = _currentBox.TopRightBack.Y;

									if (_currentBox.TopRightBack.Z > _changedVoxelExtents.TopRightBack.Z)
										_changedVoxelExtents.TopRightBack.Z = _currentBox.TopRightBack.Z;

									// Cells are indexed x + XSize·(y + YSize·z); with a 16×16
									// base, (2,3,4) is 2 + 16·67 = 1074. Box add fills only cells
									// empty in Voxels, box subtract clears every cell, and box
									// paint recolours only solid cells.
									for (int x = _currentBox.BottomLeftFront.X; x <= _currentBox.TopRightBack.X; x++)
									{
										for (int y = _currentBox.BottomLeftFront.Y; y <= _currentBox.TopRightBack.Y; y++)
										{
											for (int z = _currentBox.BottomLeftFront.Z; z <= _currentBox.TopRightBack.Z; z++)
											{
												if (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected &&
												    !voxelObject.GetCurrentFrame().Voxels[x + voxelObject.XSize * (y + voxelObject.YSize * z)].Active)
												{
													voxelObject.GetCurrentFrame().EditingVoxels[x + voxelObject.XSize * (y + voxelObject.YSize * z)] = new Voxel
													{
														data = (byte)VoxelPersistance.SelectedColor
													};
												}
												if (ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)
												{
													voxelObject.GetCurrentFrame().EditingVoxels[x + voxelObject.XSize * (y + voxelObject.YSize * z)] = new Voxel
													{
														data = (byte)0
													};
												}

												if (ReferenceManagerStart.Instance.selectableBoxPaint.isSelected && voxelObject.GetCurrentFrame().Voxels[x + voxelObject.XSize * (y + voxelObject.YSize * z)].Active)
												{
													switch (_paintMode)
													{
														case VoxelPaintMode.Color:
															voxelObject.GetCurrentFrame().EditingVoxels[x + voxelObject.XSize * (y + voxelObject.YSize * z)] = new Voxel
															{
																data = voxelObject.GetCurrentFrame().Voxels[x + voxelObject.XSize * (y + voxelObject.YSize * z)].Active
																? (byte)VoxelPersistance.SelectedColor
																: (byte)0
															};
															break;
														case VoxelPaintMode.Value:
															
															break;
													}
												}
											}
										}
									}

									// Chunks are marked dirty over the extents plus one voxel on
									// every side, so a change on a chunk edge also marks the chunk
									// next to it.
									for (int x = _changedVoxelExtents.BottomLeftFront.X - 1; x <= _changedVoxelExtents.TopRightBack.X + 1; x++)
									{
										for (int y = _changedVoxelExtents.BottomLeftFront.Y - 1; y <= _changedVoxelExtents.TopRightBack.Y + 1; y++)
										{
											for (int z = _changedVoxelExtents.BottomLeftFront.Z - 1; z <= _changedVoxelExtents.TopRightBack.Z + 1; z++)
											{
												if (_propogateAllFrames)
												{
													foreach (Frame frame in voxelObject.Frames)
													{
														frame.SetChunkAtVoxelPositionDirty(x, y, z, false);
													}
												}
												else
												{
													voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(x , y , z, false);
												}
											}
										}
									}

			                        voxelObject.UpdateChunks(true);

									// Box subtract and box paint show the manipulation controls as
									// an outline of the current box.
									if (ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected || ReferenceManagerStart.Instance.selectableBoxPaint.isSelected)
									{
										ShapeManager.Instance.CreateVoxelManipulationControls(_currentBox, Vector3.zero, false);
									}
								}
							}


							// Projects the current and previous cursor positions onto a
							// camera-facing plane through _planePosition. Their offset along the
							// face normal is added to the raise level.
							if (mouseDrag && ReferenceManagerStart.Instance.selectableFace.isSelected)
							{
								Vector3 vWorldCurrent = Vector3.zero;
								Vector3 vWorldPrevious = Vector3.zero;
								
								Ray currentMouseRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(currentMousePixels);
								Ray previousMouseRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(previousPosition);
								Plane planeOrtho = new Plane(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, _planePosition);

								float currentDistance = 0;
								float previousDistance = 0;
								
								if (planeOrtho.Raycast(currentMouseRay, out currentDistance) && planeOrtho.Raycast(previousMouseRay, out previousDistance))
								{
									vWorldCurrent = currentMouseRay.GetPoint(currentDistance);
									vWorldPrevious = previousMouseRay.GetPoint(previousDistance);
									Vector3 offSet = vWorldCurrent - vWorldPrevious;

									_currentRaiseLevel += Vector3.Dot(offSet, _normalFaceDirection);

									// Layers to move, rounded from how far the raise level is past
									// the current layer. Example with voxel size 1: one layer out
									// and a raise of 2.6 give round(1.6) = 2 new layers.
									int steps = Mathf.RoundToInt((_currentRaiseLevel-voxelObject.VoxelSize*_currentFaceSteps) / voxelObject.VoxelSize);
									
									// Growing starts as soon as the raise level passes the current
									// layer. Shrinking waits until it falls a whole voxel below
									// it, leaving a one-voxel dead zone.
									if ((_normalFaceDirection.sqrMagnitude > 0 && _currentRaiseLevel > voxelObject.VoxelSize * _currentFaceSteps) ||
									    (_normalFaceDirection.sqrMagnitude < 0 && _currentRaiseLevel < voxelObject.VoxelSize * _currentFaceSteps))
									{
										NewBlockFace(true, true, steps, Vector3.zero, Vector3.zero);
									}
									else if ((_normalFaceDirection.sqrMagnitude > 0 && _currentRaiseLevel < voxelObject.VoxelSize * _currentFaceSteps - voxelObject.VoxelSize) ||
									         (_normalFaceDirection.sqrMagnitude < 0 && _currentRaiseLevel > voxelObject.VoxelSize * _currentFaceSteps + voxelObject.VoxelSize))
									{
										// Example: three layers out and a raise of 1.7 give
										// round(−1.3) = −1; NewBlockFace makes that positive and
										// removes one layer.
										NewBlockFace(false, true, steps, Vector3.zero, Vector3.zero);
									}
								}
							}

							// Single add, subtract and paint, and box add or subtract on the press
							// itself, write straight into the volume here. This branch only runs
							// on press or drag, so the return at its end never skips release
							// handling.
							if (ReferenceManagerStart.Instance.selectableAdd.isSelected ||
							    ReferenceManagerStart.Instance.selectableSubtract.isSelected ||
							    ReferenceManagerStart.Instance.selectablePaint.isSelected ||
								(mouse1Down && (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected))
							    )
							{
								// True when the chosen cell is already empty; for subtract it
								// picks the miss particle over coloured debris.
								bool finalHit = voxel.HasValue && !voxel.Value.Active;

								// Size 1 and the box tools grow the extents by the one hit cell
								// and set it; larger sizes write a whole block from the snapped
								// corner.
								if (selectedBlockSize == 1 || ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)
								{
									if (point.X < _changedVoxelExtents.BottomLeftFront.X) _changedVoxelExtents.BottomLeftFront.X = point.X;
									if (point.Y < _changedVoxelExtents.BottomLeftFront.Y) _changedVoxelExtents.BottomLeftFront.Y = point.Y;
									if (point.Z < _changedVoxelExtents.BottomLeftFront.Z) _changedVoxelExtents.BottomLeftFront.Z = point.Z;
									if (point.X > _changedVoxelExtents.TopRightBack.X) _changedVoxelExtents.TopRightBack.X = point.X;
									if (point.Y > _changedVoxelExtents.TopRightBack.Y) _changedVoxelExtents.TopRightBack.Y = point.Y;
									if (point.Z > _changedVoxelExtents.TopRightBack.Z) _changedVoxelExtents.TopRightBack.Z = point.Z;
									voxelObject.SetVoxelAtWorldPosition(hitPoint, new Voxel { data = !ReferenceManagerStart.Instance.selectableSubtract.isSelected && !ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected ? (byte)VoxelPersistance.SelectedColor : (byte)0 });
								}
								else
								{
									SetMultipleBlocks(pointStart);
								}

								// Subtract casts a physics ray against the "Shapes" layer to
								// orient the miss particle from the surface normal. rotationFix is
								// about π/2: it turns about x by default, about y for normals with
								// no x or z, and about x and y for normals along x only.
								if (ReferenceManagerStart.Instance.selectableSubtract.isSelected)
								{
									RaycastHit hit;

									int layerMask = 1 << LayerMask.NameToLayer("Shapes");

									Ray shapesRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(currentMousePixels);

									float rotationFix = 1.570797f;

									Vector3 newRot = new Vector3(rotationFix,0,0);

									if (Physics.Raycast(shapesRay, out hit, Mathf.Infinity, layerMask))
									{
										Debug.DrawRay(hit.point, hit.normal * 5, Color.green, 5);

										if (hit.normal.x == 0 && hit.normal.z == 0)
										{
											newRot = new Vector3(0,rotationFix,0);
										}
										else if (hit.normal.y == 0 && hit.normal.z == 0)
										{
											newRot = new Vector3(rotationFix,rotationFix,0);
										}
									}

									// Particles spawn once per cell per press, even when a drag
									// crosses the same cell again.
									if (!_pointsClearedThisAction.Contains(point))
									{
										GameObject particles = Instantiate(finalHit ? subtractMissParticlePrefab : destroyParticlePrefab, hitPoint, Quaternion.identity) as GameObject;
										if (!finalHit)
										{
											particles.GetComponent<ParticleSystem>().startColor = Volume.PaletteColors[voxel.Value.data];
										}
										else if (newRot.x != 90 || newRot.y != 0 || newRot.z != 0)
										{
											particles.transform.Find("ShatteredGround").GetComponent<ParticleSystem>().startRotation3D = newRot;
										}
										_pointsClearedThisAction.Add(point);
									}
									// The outline box spans size−1 cells up in x and y and down in
									// z from the snapped corner. Example: size 3 at (6,9,14) gives
									// a box to (8,11,12).
									ShapeManager.Instance.CreateVoxelManipulationControls(new PicaVoxelBox(pointStart, pointStart + new PicaVoxelPoint(selectedBlockSize - 1, selectedBlockSize - 1, 1 - selectedBlockSize)), Vector3.zero, false);
								}
								if (ReferenceManagerStart.Instance.selectablePaint.isSelected)
								{
									ShapeManager.Instance.CreateVoxelManipulationControls(new PicaVoxelBox(pointStart, pointStart + new PicaVoxelPoint(selectedBlockSize - 1, selectedBlockSize - 1, 1 - selectedBlockSize)), Vector3.zero, false);
								}

								if (ReferenceManagerStart.Instance.selectableAdd.isSelected ||
								    ReferenceManagerStart.Instance.selectableSubtract.isSelected ||
								    ReferenceManagerStart.Instance.selectablePaint.isSelected)
								{
									// During a drag, a hit that moved more than one block width
									// since the last step gets intermediate blocks at whole-width
									// steps along the line. Example: a width of 1 and a distance
									// of 3.4 give blocks at 1, 2 and 3.
									if (mouseDrag)
									{
										if (_lastAffectedBlockWorldPosition != Vector3.zero)
										{
											float distance = Vector3.Distance(hitPoint, _lastAffectedBlockWorldPosition);
											if (distance > voxelObject.VoxelSize * selectedBlockSize)
											{
												int blocks = Mathf.FloorToInt(distance / (voxelObject.VoxelSize * selectedBlockSize));

												for (int i = 1; i <= blocks; i++)
												{
													Vector3 newPoint = Vector3.MoveTowards(_lastAffectedBlockWorldPosition, hitPoint,
														i * (voxelObject.VoxelSize * selectedBlockSize));
													// Paint skips intermediate points whose cell is
													// empty.
													if (ReferenceManagerStart.Instance.selectablePaint.isSelected)
													{
														Voxel? v = voxelObject.GetCurrentFrame().GetVoxelAtWorldPosition(newPoint);
														if (v == null || !v.Value.Active)
														{
															continue;
														}
													}
													if (ReferenceManagerStart.Instance.selectableAdd.isSelected ||
													    ReferenceManagerStart.Instance.selectableSubtract.isSelected)
													{
														bool closestHit = true;
														// Add and subtract walk this event's ray back toward
														// the camera from sample d. If a different cell
														// there passes IsVoxelAtArrayPosition, the
														// intermediate point is skipped; the walk stops once
														// the ray leaves the volume.
														for (float e = d - voxelObject.VoxelSize * 0.1f; e > 0; e -= voxelObject.VoxelSize * 0.1f)
														{
															Vector3 checkPos = ray.GetPoint(e);
															PicaVoxelPoint checkPoint = voxelObject.GetVoxelArrayPosition(checkPos);
															if (checkPoint != point && voxelObject.GetCurrentFrame().IsVoxelAtArrayPosition(checkPoint))
															{
																closestHit = false;
																break;
															}
															voxelData = voxelObject.GetVoxelAtArrayPosition(checkPoint);
															if (voxelData == null)
															{
																break;
															}
														}
														if (!closestHit)
														{
															continue;
														}
													}
													if (selectedBlockSize == 1 || ReferenceManagerStart.Instance.selectableBoxAdd.isSelected || ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)
													{
														if (ReferenceManagerStart.Instance.selectableSubtract.isSelected)
														{
															PicaVoxelPoint newVoxelPoint = voxelObject.GetVoxelArrayPosition(newPoint);
															newVoxelPoint = RoundToSelectedVoxelSize(newVoxelPoint);

															// Gap-filled removals spawn debris once per snapped
															// cell, and only for non-empty voxels, tinted with
															// that voxel's colour.
															if (!_pointsClearedThisAction.Contains(newVoxelPoint))
															{
																Voxel? clickedVoxel = voxelObject.GetVoxelAtWorldPosition(newPoint);
																if (clickedVoxel != null && clickedVoxel.Value.data != 0)
																{
																	GameObject particles = Instantiate(destroyParticlePrefab, newPoint, Quaternion.identity) as GameObject;
																	particles.GetComponent<ParticleSystem>().startColor = Volume.PaletteColors[clickedVoxel.Value.data];
																	_pointsClearedThisAction.Add(newVoxelPoint);
																}
															}
														}
														// Each intermediate voxel is written first, and then
														// its actual array position grows the extents.
														voxelObject.SetVoxelAtWorldPosition(newPoint, new Voxel { data = !ReferenceManagerStart.Instance.selectableSubtract.isSelected ? (byte)VoxelPersistance.SelectedColor : (byte)0 });
														PicaVoxelPoint pontTemp = voxelObject.GetVoxelArrayPosition(newPoint);
														if (pontTemp.X < _changedVoxelExtents.BottomLeftFront.X)
															_changedVoxelExtents.BottomLeftFront.X = pontTemp.X;
														if (pontTemp.Y < _changedVoxelExtents.BottomLeftFront.Y)
															_changedVoxelExtents.BottomLeftFront.Y = pontTemp.Y;
														if (pontTemp.Z < _changedVoxelExtents.BottomLeftFront.Z)
															_changedVoxelExtents.BottomLeftFront.Z = pontTemp.Z;
														if (pontTemp.X > _changedVoxelExtents.TopRightBack.X)
															_changedVoxelExtents.TopRightBack.X = pontTemp.X;
														if (pontTemp.Y > _changedVoxelExtents.TopRightBack.Y)
															_changedVoxelExtents.TopRightBack.Y = pontTemp.Y;
														if (pontTemp.Z > _changedVoxelExtents.TopRightBack.Z)
															_changedVoxelExtents.TopRightBack.Z = pontTemp.Z;
													}
													else
													{
														PicaVoxelPoint newVoxelPoint = voxelObject.GetVoxelArrayPosition(newPoint);
														PicaVoxelPoint newPointStart = RoundToSelectedVoxelSize(newVoxelPoint);
														SetMultipleBlocks(newPointStart);
													}
												}
											}
										}
										// Chunks are rebuilt once after all intermediate blocks of
										// this drag step are written.
										voxelObject.UpdateChunks(true);
									}

									if (mouse1Down || mouseDrag)
									{
										_lastAffectedBlockWorldPosition = hitPoint;

									}

								}

								// Ends this event here, so the hit-point update at the end of the
								// method is skipped for these tools; the line above has already
								// stored it.
								return;
							}
							else
							{
								// With the select tool, a press notes whether it landed on a
								// selected voxel. A later drag with a selection then lifts it into
								// the brush, leaving orbit so the camera does not turn as well.
								if (ReferenceManagerStart.Instance.selectableCamera.isSelected && mouse1Down)
								{
									if (_selectedPoints.Contains(point))
									{
										mouseDownOnSelectedVoxel = true;
									}
								}
								else if (ReferenceManagerStart.Instance.selectableCamera.isSelected && mouseDrag && _selectedPoints.Count > 0)
								{
									// user has started dragging off a selection
									if (mouseDownOnSelectedVoxel || ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit)
									{
										if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit)
											ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;

										// Lifting clears the selected cells in the volume and
										// draws them only through the brush from now on.
										TakeSelectedVoxelsIntoBrush();

										if (world.blockerTutorialActive && TutorialManager.Instance.inputNeeded == "selectBlocks" && _selectedPoints.Count > 0)
										{
											TutorialManager.Instance.ProgressTutorial(0);
										}
									}
								}
							}
						}
					}

					// Each brush drag erases the brush at its last place and redraws it anchored
					// at the hit cell; the controls follow the new box.
					if (VoxelPersistance.Brush != null)
					{
						if (mouseDrag)
						{
							// Restore the editing voxels for the frame to remove the previous positions of the voxels we're holding
							ClearBrushFromEditingVoxels();

							// Set voxels to the new location
							PicaVoxelPoint rayPoint = new PicaVoxelPoint(voxelObject.GetVoxelPosition(hitPoint));
							// SetEditingVoxelsFromBrush also updates _previousBrushPos, which the
							// box below and the release code both rely on.
							SetEditingVoxelsFromBrush(rayPoint);

							PicaVoxelBox changedBox = new PicaVoxelBox(_previousBrushPos, _previousBrushPos + VoxelPersistance.BrushSourceBounds.GetSizeMinusOne());

							ShapeManager.Instance.CreateVoxelManipulationControls(changedBox, VoxelPersistance.BrushRotationQuantised);
						}
					}
					else
					{
						// Make a selection
						if (mouse1Up && !_isDragging && ReferenceManagerStart.Instance.selectableCamera.isSelected)
						{
							// A release without a drag in select mode clears any selection.
							// Clicking a voxel already selected only deselects. Otherwise the
							// connected solid voxels of any colour are selected, with bounds
							// computed here, so SetSelection skips its own pass.
							bool clearedSelection = true;
							if (_selectedPoints.Count > 0)
							{
								if (_selectedPoints.Contains(point))
								{
									clearedSelection = false;
								}
								ClearSelection();
							}

							if (clearedSelection)
							{
								fromSelection = true;
								HashSet<PicaVoxelPoint> newSelection = GetConnectedPoints(point, true, out VoxelPersistance.BrushSourceBounds, false);

								VoxelPersistance.BrushRotation = Vector3.zero;
								VoxelPersistance.BrushRotationQuantised = Vector3.zero;
								SetSelection(newSelection, false);
							}
						}
						else if (mouse1Up && !_isDragging && ReferenceManagerStart.Instance.selectableFillPaint.isSelected)
						{
							// Fill paint recolours every voxel connected to the clicked one that
							// has its colour, then marks chunks dirty over their padded extents
							// and rebuilds them.
							PicaVoxelBox selection_box;

							HashSet<PicaVoxelPoint> newSelection = GetConnectedPoints(
								point,
								false,
								out selection_box,
								true);

							if (newSelection.Count > 0)
							{
								_changedVoxelExtents = new PicaVoxelBox(point, point);

								foreach (PicaVoxelPoint pv in newSelection)
								{
									voxelObject.SetVoxelAtArrayPosition(
										pv,
										new Voxel { 
											data = (byte)VoxelPersistance.SelectedColor
										},
										true);

									// Update extents of the region to update
									if (pv.X < _changedVoxelExtents.BottomLeftFront.X)
										_changedVoxelExtents.BottomLeftFront.X = pv.X;
									if (pv.Y < _changedVoxelExtents.BottomLeftFront.Y)
										_changedVoxelExtents.BottomLeftFront.Y = pv.Y;
									if (pv.Z < _changedVoxelExtents.BottomLeftFront.Z)
										_changedVoxelExtents.BottomLeftFront.Z = pv.Z;
									if (pv.X > _changedVoxelExtents.TopRightBack.X)
										_changedVoxelExtents.TopRightBack.X = pv.X;
									if (pv.Y > _changedVoxelExtents.TopRightBack.Y)
										_changedVoxelExtents.TopRightBack.Y = pv.Y;
									if (pv.Z > _changedVoxelExtents.TopRightBack.Z)
										_changedVoxelExtents.TopRightBack.Z = pv.Z;

								}


								for (int x = _changedVoxelExtents.BottomLeftFront.X - 1; x <= _changedVoxelExtents.TopRightBack.X + 1; x++)
								{
									for (int y = _changedVoxelExtents.BottomLeftFront.Y - 1; y <= _changedVoxelExtents.TopRightBack.Y + 1; y++)
									{
										for (int z = _changedVoxelExtents.BottomLeftFront.Z - 1; z <= _changedVoxelExtents.TopRightBack.Z + 1; z++)
										{
											if (_propogateAllFrames)
											{
												foreach (Frame frame in voxelObject.Frames)
												{
													frame.SetChunkAtVoxelPositionDirty(x, y, z, false);
												}
											}
											else
											{
												voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(x , y , z, false);
											}
										}
									}
								}

								if (_propogateAllFrames)
								{
									foreach (Frame frame in voxelObject.Frames)
									{
										frame.UpdateChunks(true);
									}
								}
								else
								{
									voxelObject.UpdateChunks(true);
								}
							}

						}
					}


					// The first accepted cell ends the ray march, whether or not a tool acted on
					// it.
					break;
				}
			}
		}


		// For tools that did not return above, this remembers the hit point; if no cell was
		// accepted it is the last sample on the ray.
		if (mouseDrag)
		{
			if (mouse1Down || mouseDrag)
			{
				_lastAffectedBlockWorldPosition = hitPoint;
			}
		}

		if (mouse1Up)
		{
			if (ReferenceManagerStart.Instance.selectableFace.isSelected)
			{
				_activeFaceWorldPositions.Clear();
			}

			// Release starts clean-up for the next action; cells that spawned particles may spawn
			// again on the next press.
			_pointsClearedThisAction.Clear();

			// Done Editing and set data in current frame
			// apply editing changes
			if (VoxelPersistance.Brush != null)
			{
				// put the current brush pixels into the frame
				RestoreBrushVoxels();

				// The lifted brush has just been copied back to its source bounds in Voxels. The
				// undo snapshot below therefore holds the shape in its original place, and the
				// extents start from those bounds.
				_changedVoxelExtents = VoxelPersistance.BrushSourceBounds;

				// A rotation result can reach past the source bounds, so the extents are widened
				// before recording.
				if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3D)
				{
					// A rotated box can grow up to its diagonal (in x and y, or, turned in 3D, in z
					// too), so the changed extents are widened by the difference. Example: for a
					// 3x4x1 brush, r is 5 and the box grows by (2, 1, 4) on each side.
					float r = (int)Mathf.Sqrt(VoxelPersistance.BrushSize.X * VoxelPersistance.BrushSize.X + VoxelPersistance.BrushSize.Y * VoxelPersistance.BrushSize.Y + VoxelPersistance.BrushSize.Z * VoxelPersistance.BrushSize.Z);
					PicaVoxelPoint diff = new PicaVoxelPoint((int)(r), (int)(r), (int)(r)) - VoxelPersistance.BrushSize;

					_changedVoxelExtents.BottomLeftFront -= diff;
					_changedVoxelExtents.TopRightBack += diff;
				}
				else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Extrude)
				{
					// Scaling grows the shape toward +x and toward −y and −z, so only those sides
					// of the extents move. Example: width 4 at scale 1.5 gives (int)6 − 4 = 2
					// extra cells in x.
					int extraX = (int)(VoxelPersistance.BrushSize.X * VoxelPersistance.BrushScale.x) - VoxelPersistance.BrushSize.X;
					int extraY = (int)(VoxelPersistance.BrushSize.Y * VoxelPersistance.BrushScale.y) - VoxelPersistance.BrushSize.Y;
					int extraZ = (int)(VoxelPersistance.BrushSize.Z * VoxelPersistance.BrushScale.z) - VoxelPersistance.BrushSize.Z;
					if (extraX > 0)
					{
						_changedVoxelExtents.TopRightBack += new PicaVoxelPoint(extraX, 0, 0);
					}
					if (extraY > 0 || extraZ > 0)
					{
						_changedVoxelExtents.BottomLeftFront -= new PicaVoxelPoint(0, extraY > 0 ? extraY : 0, extraZ > 0 ? extraZ : 0);
					}
				}
				else if (ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.Flip && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.Delete)
				{
					// A plain move combines the extents, through the box's + operator, with the
					// dropped brush's minimum corner and with its far corner.
					_changedVoxelExtents += _previousBrushPos;
					_changedVoxelExtents += _previousBrushPos + VoxelPersistance.BrushSourceBounds.GetSizeMinusOne();
				}
			}

			// Any press that made an editing copy becomes one undo step. Redo history is dropped,
			// and the Voxels inside the extents are stored before ApplyEditedChanges overwrites
			// them. A selection box is stored only for plain brush moves.
			if (voxelObject.GetCurrentFrame().EditingVoxels != null)
			{
				// Reset any redo states for changes
				_redoBoxes.Clear();
				ReferenceManagerStart.Instance.blockerRedoButton.enabled = false;

				AddChangeState(true, voxelObject.GetCurrentFrame().Voxels, _changedVoxelExtents,
					new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize),
					VoxelPersistance.Brush != null && (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.None || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit) ? VoxelPersistance.BrushSourceBounds : null,
					_selectedPoints);

				// In the tutorial, the release reports which tool was used when the expected input
				// matches.
				if (world.blockerTutorialActive)
				{
					if (ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableSubtract.isSelected)
					{
						if (TutorialManager.Instance.inputNeeded == "singleBlockModes")
						{
							TutorialManager.Instance.BlockPlacedOrRemoved(ReferenceManagerStart.Instance.selectableAdd.isSelected);
						}
					}
					else
						if (ReferenceManagerStart.Instance.selectablePaint.isSelected)
						{
							if (TutorialManager.Instance.inputNeeded == "singleBoxPaintModes")
							{
								TutorialManager.Instance.BlocksPainted(true);
							}
						}
						else
							if (ReferenceManagerStart.Instance.selectableBoxPaint.isSelected)
							{
								if (TutorialManager.Instance.inputNeeded == "singleBoxPaintModes")
								{
									TutorialManager.Instance.BlocksPainted(false);
								}
							}
							else
								if (ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected)
								{
									if (TutorialManager.Instance.inputNeeded == "removeBox")
									{
										TutorialManager.Instance.ProgressTutorial(0);
									}
								}
								else
									if (ReferenceManagerStart.Instance.selectableBoxAdd.isSelected)
									{
										if (TutorialManager.Instance.inputNeeded == "drawBox")
										{
											TutorialManager.Instance.ProgressTutorial(0);
										}
									}
				}
			}

			// Position brush and reset
			if (VoxelPersistance.Brush != null)
			{
				// After a drop: rotate, flip, scale and extrude adopt the cells they wrote as the
				// new selection; delete clears it; a move shifts it by the drop offset.
				if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3D || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Flip ||
					ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Extrude)
				{
					SetSelection(_selectedPointsEditing);
				}
				else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Delete)
				{
					ClearSelection();
				}
				else
				{
					MoveSelection(_previousBrushPos - VoxelPersistance.BrushSourceBounds.BottomLeftFront);
				}
				fromSelection = true;
				// Clearing the brush ends the lift; the next press starts from the committed
				// volume.
				VoxelPersistance.Brush = null;

				if (world.blockerTutorialActive)
				{
					if (TutorialManager.Instance.inputNeeded == "selectedBlockMovement")
					{
						TutorialManager.Instance.ProgressTutorial(0);
					}
				}
			}

			mouseDownOnSelectedVoxel = false;

			if (ReferenceManagerStart.Instance.selectableAdd.isSelected || ReferenceManagerStart.Instance.selectableSubtract.isSelected)
			{
				// Resets the gap-fill anchor so the next stroke does not connect to this one.
				_lastAffectedBlockWorldPosition = Vector3.zero;
			}

			// An orbit click with no drag and no UI action clears a selection made earlier, but
			// not one made during this release.
			if (_selectedPoints.Count > 0 && !fromSelection && ReferenceManagerStart.Instance.selectableCamera.isSelected && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit && !DesktopInputManager.Instance.isDragStarted && !ShapeManager.Instance.uiActionMade)
			{
				ClearSelection();
			}

			if (ReferenceManagerStart.Instance.selectableSubtract.isSelected ||
			    ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected ||
			    ReferenceManagerStart.Instance.selectablePaint.isSelected ||
			    ReferenceManagerStart.Instance.selectableBoxPaint.isSelected)
			{
				// These tools show the controls only as a live cursor outline, so the outline is
				// hidden once the action ends.
				ShapeManager.Instance.HideManipulationControls();
			}
			// Commits the editing copy last, after the undo snapshot above has been taken from the
			// old Voxels.
			ApplyEditedChanges();
		}

		// The magnifier only lives while the button is held.
		if (mouse1Up && magnifyPreview!=null)
		{
			Destroy(magnifyPreview);
		}

	}

	/// <summary>
	/// Writes a cube of selectedBlockSize cells from pv, growing +x, +y and −z. Paint skips cells
	/// that fail IsVoxelAtArrayPosition, subtract writes 0, other tools write the selected colour.
	/// Each written cell grows the changed extents.
	/// </summary>
	void SetMultipleBlocks(PicaVoxelPoint pv)
	{
		if (pv == null || voxelObject == null)
		{
			Debug.LogWarning("SetMultipleBlocks with null pv " + pv + " or voxelObject " + voxelObject);
			return;
		}

		if (ReferenceManagerStart.Instance.selectableAdd.isSelected)
		{
			// The add tool places nothing if the cube would leave the volume. Example: XSize 32,
			// size 4 and pv.X 29 give 33 > 32. Other tools write the cube as far as the volume
			// accepts it.
			if (pv.X + selectedBlockSize > voxelObject.XSize ||
				pv.Y + selectedBlockSize > voxelObject.YSize || pv.Z + 1 - selectedBlockSize < 0)
			{
				return;
			}
		}
		for (int i = 0; i < selectedBlockSize; i++)
		{
			for (int ii = 0; ii < selectedBlockSize; ii++)
			{
				for (int iii = 0; iii < selectedBlockSize; iii++)
				{
					PicaVoxelPoint newPoint = new PicaVoxelPoint(pv.X + i, pv.Y + ii, pv.Z - iii);
					if (!ReferenceManagerStart.Instance.selectablePaint.isSelected ||
						voxelObject.GetCurrentFrame().IsVoxelAtArrayPosition(newPoint))
					{
						voxelObject.SetVoxelAtArrayPosition(newPoint, new Voxel { data = ReferenceManagerStart.Instance.selectableSubtract.isSelected
							? (byte)0 : (byte)VoxelPersistance.SelectedColor});

						if (newPoint.X < _changedVoxelExtents.BottomLeftFront.X) _changedVoxelExtents.BottomLeftFront.X = newPoint.X;
						if (newPoint.Y < _changedVoxelExtents.BottomLeftFront.Y) _changedVoxelExtents.BottomLeftFront.Y = newPoint.Y;
						if (newPoint.Z < _changedVoxelExtents.BottomLeftFront.Z) _changedVoxelExtents.BottomLeftFront.Z = newPoint.Z;
						if (newPoint.X > _changedVoxelExtents.TopRightBack.X) _changedVoxelExtents.TopRightBack.X = newPoint.X;
						if (newPoint.Y > _changedVoxelExtents.TopRightBack.Y) _changedVoxelExtents.TopRightBack.Y = newPoint.Y;
						if (newPoint.Z > _changedVoxelExtents.TopRightBack.Z) _changedVoxelExtents.TopRightBack.Z = newPoint.Z;
					}
				}
			}
		}
	}



	/// <summary>
	/// Lifts the selection into the brush; it needs BrushSourceBounds from a current selection.
	/// Each selected voxel is copied, relative to the bounds minimum, into the capture volume and
	/// then cleared in the edited volume. Brush then refers to the capture frame's voxel array
	/// itself, not a copy.
	/// </summary>
	void TakeSelectedVoxelsIntoBrush()
	{
		VoxelPersistance.BrushSize = VoxelPersistance.BrushSourceBounds.GetSize();

		ShapeCapture.Instance.volume.CreateNew(VoxelPersistance.BrushSize.X, VoxelPersistance.BrushSize.Y, VoxelPersistance.BrushSize.Z);

		foreach (PicaVoxelPoint point in _selectedPoints)
		{
			Voxel? v = voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(point, false);
			ShapeCapture.Instance.volume.GetCurrentFrame().SetVoxelAtArrayPosition(
				new PicaVoxelPoint(
					point.X - VoxelPersistance.BrushSourceBounds.BottomLeftFront.X,
					point.Y - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Y,
					point.Z - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Z),
				new Voxel { data = v == null || !v.HasValue ? (byte)0 : v.Value.data });
			voxelObject.SetVoxelAtArrayPosition(point, new Voxel { data = 0 });
		}

		// The brush starts at its source corner; later drops and moves are measured from here.
		_previousBrushPos = VoxelPersistance.BrushSourceBounds.BottomLeftFront;
		VoxelPersistance.Brush = ShapeCapture.Instance.volume.GetCurrentFrame().Voxels;
	}

	/// <summary>
	/// Copies the whole brush back into Voxels at its source bounds. Nothing happens when the
	/// volume has no current frame.
	/// </summary>
	void RestoreBrushVoxels()
	{
		// Restore the voxels where the brush was
		if (voxelObject.GetCurrentFrame() == null) return;


		Helper.CopyVoxelsInBox(
			ref VoxelPersistance.Brush, ref voxelObject.GetCurrentFrame().Voxels,
			new PicaVoxelBox(PicaVoxelPoint.zero, VoxelPersistance.BrushSourceBounds.TopRightBack - VoxelPersistance.BrushSourceBounds.BottomLeftFront),
			VoxelPersistance.BrushSourceBounds,
			VoxelPersistance.BrushSize,
			new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize),
			true);
	}

	/// <summary>
	/// Erases the drawn brush by copying Voxels back into EditingVoxels over the last brush box,
	/// padded by one chunk size on each side, then marks those chunks dirty. Example: corner
	/// (10,10,10), size 4, scale 1 and 16-voxel chunks cover x from −6 to 30.
	/// </summary>
	void ClearBrushFromEditingVoxels()
	{
		if (voxelObject.GetCurrentFrame().EditingVoxels == null)
		{
			SetAllEditingVoxels();
		}

		// x and y follow the current brush scale so an enlarged brush is fully erased; z uses the
		// unscaled depth.
		PicaVoxelPoint scaledSize = new PicaVoxelPoint(
			(int)(VoxelPersistance.BrushSize.X * VoxelPersistance.BrushScale.x),
			(int)(VoxelPersistance.BrushSize.Y * VoxelPersistance.BrushScale.y),
			VoxelPersistance.BrushSize.Z);

		Helper.CopyVoxelsInBox(
			ref voxelObject.GetCurrentFrame().Voxels, ref voxelObject.GetCurrentFrame().EditingVoxels,
			new PicaVoxelBox(
				_previousBrushPos.X - voxelObject.XChunkSize, _previousBrushPos.Y - voxelObject.YChunkSize, _previousBrushPos.Z - voxelObject.ZChunkSize,
				_previousBrushPos.X + scaledSize.X + voxelObject.XChunkSize, _previousBrushPos.Y + scaledSize.Y + voxelObject.YChunkSize,
				_previousBrushPos.Z + scaledSize.Z + voxelObject.ZChunkSize),
			new PicaVoxelBox(
				_previousBrushPos.X - voxelObject.XChunkSize, _previousBrushPos.Y - voxelObject.YChunkSize, _previousBrushPos.Z - voxelObject.ZChunkSize,
				_previousBrushPos.X + scaledSize.X + voxelObject.XChunkSize, _previousBrushPos.Y + scaledSize.Y + voxelObject.YChunkSize,
				_previousBrushPos.Z + scaledSize.Z + voxelObject.ZChunkSize),
			new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize),
			new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize));

		SetChunksInBoxDirty(new PicaVoxelBox(
			_previousBrushPos.X - voxelObject.XChunkSize, _previousBrushPos.Y - voxelObject.YChunkSize, _previousBrushPos.Z - voxelObject.ZChunkSize,
			_previousBrushPos.X + VoxelPersistance.BrushSize.X + voxelObject.XChunkSize, _previousBrushPos.Y + VoxelPersistance.BrushSize.Y + voxelObject.YChunkSize,
			_previousBrushPos.Z + VoxelPersistance.BrushSize.Z + voxelObject.ZChunkSize));
	}


	/// <summary>
	/// Set by a select-tool press on a selected voxel, so a following drag lifts the selection even
	/// during orbit; release resets it.
	/// </summary>
	public bool mouseDownOnSelectedVoxel;

	/// <summary>
	/// Draws the brush with its anchor cell at brushPos and stores the resulting minimum corner in
	/// _previousBrushPos. Only active brush cells are written, so empty cells leave the volume
	/// below visible. Cells outside the volume are skipped.
	/// </summary>
	void SetEditingVoxelsFromBrush(PicaVoxelPoint brushPos)
	{
		// Anchor offset per axis: half the size for Center, size−1 for Right, Top or Back, else 0.
		// Example: width 5 centred at x 12 gives a corner at 10.
		int x = brushPos.X - (VoxelPersistance.BrushAnchorX == VoxelPersistance.AnchorX.Center ? (VoxelPersistance.BrushSize.X / 2) : VoxelPersistance.BrushAnchorX == VoxelPersistance.AnchorX.Right ? VoxelPersistance.BrushSize.X - 1 : 0);
		int y = brushPos.Y - (VoxelPersistance.BrushAnchorY == VoxelPersistance.AnchorY.Center ? (VoxelPersistance.BrushSize.Y / 2) : VoxelPersistance.BrushAnchorY == VoxelPersistance.AnchorY.Top ? VoxelPersistance.BrushSize.Y - 1 : 0);
		int z = brushPos.Z - (VoxelPersistance.BrushAnchorZ == VoxelPersistance.AnchorZ.Center ? (VoxelPersistance.BrushSize.Z / 2) : VoxelPersistance.BrushAnchorZ == VoxelPersistance.AnchorZ.Back ? VoxelPersistance.BrushSize.Z - 1 : 0);

		_previousBrushPos = new PicaVoxelPoint(x, y, z);

		for (int i = 0; i < VoxelPersistance.BrushSize.X; i++)
		{
			for (int ii = 0; ii < VoxelPersistance.BrushSize.Y; ii++)
			{
				for (int iii = 0; iii < VoxelPersistance.BrushSize.Z; iii++)
				{
					if (x < 0 || y < 0 || z < 0 || x >= voxelObject.XSize || y >= voxelObject.YSize || z >= voxelObject.ZSize)
					{
						// x, y and z advance alongside i, ii and iii, so a skipped cell must still
						// step z, or later cells would shift.
						z++;
						continue;
					}
					if (VoxelPersistance.Brush[i + VoxelPersistance.BrushSize.X * (ii + VoxelPersistance.BrushSize.Y * iii)].Active)
					{
						Voxel v = VoxelPersistance.Brush[i + VoxelPersistance.BrushSize.X * (ii + VoxelPersistance.BrushSize.Y * iii)];
						voxelObject.SetVoxelAtArrayPosition(x, y, z, new Voxel { data = v.data });
					}
					z++;
				}
				// z is reset after each column and y after each slice, using the same anchor
				// formula as the corner.
				z = brushPos.Z - (VoxelPersistance.BrushAnchorZ == VoxelPersistance.AnchorZ.Center ? (VoxelPersistance.BrushSize.Z / 2) : VoxelPersistance.BrushAnchorZ == VoxelPersistance.AnchorZ.Back ? VoxelPersistance.BrushSize.Z - 1 : 0);
				y++;
			}
			y = brushPos.Y - (VoxelPersistance.BrushAnchorY == VoxelPersistance.AnchorY.Center ? (VoxelPersistance.BrushSize.Y / 2) : VoxelPersistance.BrushAnchorY == VoxelPersistance.AnchorY.Top ? VoxelPersistance.BrushSize.Y - 1 : 0);
			x++;
		}

		voxelObject.UpdateChunks(true);

	}

	/// <summary>
	/// Panning discards uncommitted edits in the same way a pinch does.
	/// </summary>
	public void OnPanAround()
	{
		OnPinchOccurred();
	}


	// This effectively 'clears' the currently rendered editing voxels out.
	public void OnPinchOccurred()
	{
		// EditingVoxels is dropped without being copied to Voxels, and all chunks are rebuilt.
		if (voxelObject.GetCurrentFrame().EditingVoxels != null)
		{
			voxelObject.GetCurrentFrame().EditingVoxels = null;
			voxelObject.UpdateAllChunks();
		}
	}

	/// <summary>
	/// Turns the brush about axis, through the centre of the selection's world box, by the angle
	/// the cursor sweeps around that centre. It snaps the angle to 5° and redraws by sampling the
	/// unrotated brush. The written cells go to _selectedPointsEditing for release.
	/// </summary>
	public void RotateShape(Vector3 currentMousePos, Vector3 previousMousePos, Vector3 axis)
	{
		Vector3 bottomLeftFront = voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.BottomLeftFront);
		Vector3 topRightBack = voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.TopRightBack);

		if (VoxelPersistance.Brush == null)
		{
			TakeSelectedVoxelsIntoBrush();
			// The rotation centre is set only when the brush is first lifted, so later drags turn
			// about the same point.
			VoxelPersistance.BrushRotationCentre = new Vector3(0.5f * (topRightBack.x + bottomLeftFront.x), 0.5f * (topRightBack.y + bottomLeftFront.y), 0.5f * (topRightBack.z + bottomLeftFront.z));
		}

		ClearBrushFromEditingVoxels();

		Vector3 mouseOffsetUpdated = currentMousePos - VoxelPersistance.BrushRotationCentre;
		Vector3 mouseOffsetPrevious = previousMousePos - VoxelPersistance.BrushRotationCentre;
		// Angle between the previous and current cursor offsets from the centre; the cross product
		// with the axis gives its sign.
		float angle = (float)Vector3.Angle(mouseOffsetPrevious, mouseOffsetUpdated);
		Vector3 cross = Vector3.Cross(mouseOffsetPrevious, axis);
		if (Vector3.Dot(mouseOffsetUpdated, cross) < 0)
		{
			angle = -angle;
		}


		VoxelPersistance.BrushRotation += angle * axis;
		// Snaps each axis toward zero in 5° steps, e.g. 37.8 gives 35 and −7.3 gives −5.
		VoxelPersistance.BrushRotationQuantised = new Vector3((int)(VoxelPersistance.BrushRotation.x / 5f) * 5, (int)(VoxelPersistance.BrushRotation.y / 5f) * 5,
			(int)(VoxelPersistance.BrushRotation.z / 5f) * 5);
		float angleQuantised = axis.x != 0 ? VoxelPersistance.BrushRotationQuantised.x : axis.y != 0 ? VoxelPersistance.BrushRotationQuantised.y : VoxelPersistance.BrushRotationQuantised.z;

		Quaternion aboutAxis = Quaternion.AngleAxis(angleQuantised, axis);

		Debug.Log("RotationAngle " + angleQuantised + " axis " + axis);

		// Two corner offsets of the brush, rotated below to estimate how far the rotated shape
		// reaches from its centre; a y-axis turn uses the opposite diagonal for the second one.
		Vector3 pivot = new Vector3(0.5f * VoxelPersistance.BrushSize.X, -0.5f * VoxelPersistance.BrushSize.Y, 0);
		Vector3 realPivot = new Vector3(0.5f * VoxelPersistance.BrushSize.X, 0.5f * VoxelPersistance.BrushSize.Y, 0);
		if (axis == new Vector3(0, 1, 0) || axis == new Vector3(0, -1, 0))
		{
			realPivot = new Vector3(-0.5f * VoxelPersistance.BrushSize.X, -0.5f * VoxelPersistance.BrushSize.Y, 0);
		}
		Vector3 rotBottomLeftFront = aboutAxis * pivot;
		Vector3 rotTopRightBack = aboutAxis * realPivot;

		// Half-extent of the sampling box in whole cells, covering the rotated corners. Ceil minus
		// 0.5 keeps samples on cell centres. Example: a rotated corner reach of 2.3 gives a range
		// of −2.5..2.5, which is 6 samples. That holds where the centre is on a cell corner; along
		// a side an odd number of cells long it is on a cell centre, and the samples move half a
		// cell.
		float aox = Mathf.Ceil(Mathf.Max(0.5f * VoxelPersistance.BrushSize.X, Mathf.Max(Mathf.Abs(rotBottomLeftFront.x), Mathf.Abs(rotTopRightBack.x)))) - 0.5f;
		float aoy = Mathf.Ceil(Mathf.Max(0.5f * VoxelPersistance.BrushSize.Y, Mathf.Max(Mathf.Abs(rotBottomLeftFront.y), Mathf.Abs(rotTopRightBack.y)))) - 0.5f;
		float aoz = Mathf.Ceil(Mathf.Max(0.5f * VoxelPersistance.BrushSize.Z, Mathf.Max(Mathf.Abs(rotBottomLeftFront.z), Mathf.Abs(rotTopRightBack.z)))) - 0.5f;

		Vector3 half = 0.5f * new Vector3(VoxelPersistance.BrushSize.X % 2, VoxelPersistance.BrushSize.Y % 2, VoxelPersistance.BrushSize.Z % 2);

		_selectedPointsEditing.Clear();
		// Walks every target sample in the box around the centre. For each, it rotates the same
		// offset to find which brush cell lands there, so each target cell is decided once and the
		// result has no gaps.
		for (float i = -aox; i <= aox; i++)
		{
			for (float ii = -aoy; ii <= aoy; ii++)
			{
				for (float iii = -aoz; iii <= aoz; iii++)
				{
					Vector3 targetPoint = new Vector3(VoxelPersistance.BrushRotationCentre.x + i, VoxelPersistance.BrushRotationCentre.y + ii, VoxelPersistance.BrushRotationCentre.z + iii) + half;
					Vector3 sourcePoint = new Vector3(i, ii, iii) + half;
					Vector3 sourcePointRotated = VoxelPersistance.BrushRotationCentre + aboutAxis * sourcePoint;
					PicaVoxelPoint targetVoxel = voxelObject.GetVoxelArrayPosition(targetPoint);
					PicaVoxelPoint sourcePointRotatedVoxel = voxelObject.GetVoxelArrayPosition(sourcePointRotated);
					PicaVoxelPoint sourceVoxel = sourcePointRotatedVoxel - VoxelPersistance.BrushSourceBounds.BottomLeftFront;

					// Targets whose source falls outside the brush or on an empty brush cell are
					// left as ClearBrushFromEditingVoxels restored them.
					if (sourceVoxel.X >= 0 && sourceVoxel.X < VoxelPersistance.BrushSize.X &&
						sourceVoxel.Y >= 0 && sourceVoxel.Y < VoxelPersistance.BrushSize.Y &&
						sourceVoxel.Z >= 0 && sourceVoxel.Z < VoxelPersistance.BrushSize.Z &&
						VoxelPersistance.Brush[sourceVoxel.X + VoxelPersistance.BrushSize.X * (sourceVoxel.Y + VoxelPersistance.BrushSize.Y * sourceVoxel.Z)].Active)
					{
						voxelObject.SetVoxelAtArrayPosition(targetVoxel, new Voxel { data = VoxelPersistance.Brush[sourceVoxel.X + VoxelPersistance.BrushSize.X * (sourceVoxel.Y + VoxelPersistance.BrushSize.Y * sourceVoxel.Z)].data }, true);
						_selectedPointsEditing.Add(targetVoxel);
					}
				}
			}
		}

		// The controls keep the unrotated corners and show the snapped rotation.
		ShapeManager.Instance.CreateVoxelManipulationControls(bottomLeftFront, topRightBack, VoxelPersistance.BrushRotationQuantised);
	}

	public void ExtrudeShape(Vector3 currentMousePos, Vector3 previousMousePos)
	{
		// Only the z components go through, so extrusion changes depth alone.
		ScaleShape(new Vector3(0, 0, currentMousePos.z), new Vector3(0, 0, previousMousePos.z));
	}

	/// <summary>
	/// Stretches the brush by the cursor motion relative to the selection's world size, then
	/// redraws it by mapping each target cell back to a brush cell. Width grows toward +x, height
	/// and depth toward −y and −z. Written cells go to _selectedPointsEditing.
	/// </summary>
	public void ScaleShape(Vector3 currentMousePos, Vector3 previousMousePos)
	{
		Vector3 bottomLeftFront = voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.BottomLeftFront);
		Vector3 bottomRightBack = voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.TopRightBack);
		// One cell past the maximum corner, so maxOffset spans the selection's full world width,
		// not centre to centre.
		Vector3 topRightBack = voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.TopRightBack + PicaVoxelPoint.one);

		if (VoxelPersistance.Brush == null)
		{
			TakeSelectedVoxelsIntoBrush();
		}
		ClearBrushFromEditingVoxels();

		Vector3 maxOffset = topRightBack - bottomLeftFront;
		Vector3 mouseOffsetDiff = currentMousePos - previousMousePos;
		// Scale changes by the cursor offset divided by the box size; y and z are negated so that
		// dragging down or back grows the shape.
		VoxelPersistance.BrushScale += new Vector3(mouseOffsetDiff.x / maxOffset.x, -mouseOffsetDiff.y / maxOffset.y, -mouseOffsetDiff.z / maxOffset.z);
		// Each scale factor is held at no less than one cell's worth, e.g. 1/4 for a width of 4,
		// so every axis keeps at least one cell.
		VoxelPersistance.BrushScale = Vector3.Max(VoxelPersistance.BrushScale, new Vector3(1f / VoxelPersistance.BrushSize.X, 1f / VoxelPersistance.BrushSize.Y, 1f / VoxelPersistance.BrushSize.Z));

		// Target size in cells, truncated: width 4 at scale 1.6 gives 6.
		PicaVoxelPoint realSize = new PicaVoxelPoint((int)(VoxelPersistance.BrushSize.X * VoxelPersistance.BrushScale.x), (int)(VoxelPersistance.BrushSize.Y * VoxelPersistance.BrushScale.y), (int)(VoxelPersistance.BrushSize.Z * VoxelPersistance.BrushScale.z));
		Vector3 fullSize = new Vector3((float)VoxelPersistance.BrushSize.X / (float)realSize.X, (float)VoxelPersistance.BrushSize.Y / (float)realSize.Y, (float)VoxelPersistance.BrushSize.Z / (float)realSize.Z);
		_selectedPointsEditing.Clear();
		// Target cells start at the source minimum in x and at the source maximum in y and z, then
		// step away from them.
		for (int i = 0; i < realSize.X; i++)
		{
			int sx = VoxelPersistance.BrushSourceBounds.BottomLeftFront.X + i;
			for (int ii = 0; ii < realSize.Y; ii++)
			{
				int sy = VoxelPersistance.BrushSourceBounds.TopRightBack.Y - ii;
				for (int iii = 0; iii < realSize.Z; iii++)
				{
					int sz = VoxelPersistance.BrushSourceBounds.TopRightBack.Z - iii;
					Vector3 point = voxelObject.GetCurrentFrame().GetVoxelWorldPosition(sx, sy, sz);
					Vector3 pointProportion = new Vector3(point.x - bottomLeftFront.x, point.y - bottomRightBack.y, point.z - bottomRightBack.z);
					pointProportion.Scale(fullSize);
					// Maps each target offset back to a brush cell by scaling with size/realSize.
					// Example at one unit per voxel: width 4 scaled to 6 sends target column 3 to
					// 3·4/6 = 2.
					int hp = (int)((VoxelPersistance.BrushSize.X) * pointProportion.x / (maxOffset.x));
					// y and z are measured down from the top-back corner, so offsets there are
					// zero or negative and are added to size−1.
					int vp = (VoxelPersistance.BrushSize.Y - 1) + (int)((VoxelPersistance.BrushSize.Y) * pointProportion.y / (maxOffset.y));
					int dp = (VoxelPersistance.BrushSize.Z - 1) + (int)((VoxelPersistance.BrushSize.Z) * pointProportion.z / (maxOffset.z));
					if (hp >= 0 && hp < VoxelPersistance.BrushSize.X &&
						vp >= 0 && vp < VoxelPersistance.BrushSize.Y &&
						dp >= 0 && dp < VoxelPersistance.BrushSize.Z &&
						VoxelPersistance.Brush[hp + VoxelPersistance.BrushSize.X * (vp + VoxelPersistance.BrushSize.Y * dp)].Active)
					{
						voxelObject.SetVoxelAtArrayPosition(sx, sy, sz, new Voxel { data = VoxelPersistance.Brush[hp + VoxelPersistance.BrushSize.X * (vp + VoxelPersistance.BrushSize.Y * dp)].data });
						_selectedPointsEditing.Add(new PicaVoxelPoint(sx, sy, sz));
					}
				}
			}
		}

		int extraX = (int)(VoxelPersistance.BrushSize.X * VoxelPersistance.BrushScale.x) - VoxelPersistance.BrushSize.X;
		int extraY = (int)(VoxelPersistance.BrushSize.Y * VoxelPersistance.BrushScale.y) - VoxelPersistance.BrushSize.Y;
		int extraZ = (int)(VoxelPersistance.BrushSize.Z * VoxelPersistance.BrushScale.z) - VoxelPersistance.BrushSize.Z;
		// The brush's minimum corner moves down and back by the cells added in y and z, which
		// release uses for its bounds; the controls also reach extraX cells further in x.
		_previousBrushPos = VoxelPersistance.BrushSourceBounds.BottomLeftFront - new PicaVoxelPoint(0, extraY, extraZ);
		bottomLeftFront = voxelObject.GetCurrentFrame().GetVoxelWorldPosition(_previousBrushPos);
		bottomRightBack = voxelObject.GetCurrentFrame().GetVoxelWorldPosition(VoxelPersistance.BrushSourceBounds.TopRightBack + new PicaVoxelPoint(extraX, 0, 0));

		ShapeManager.Instance.CreateVoxelManipulationControls(bottomLeftFront, bottomRightBack, VoxelPersistance.BrushRotationQuantised);
	}

	/// <summary>
	/// Moves the brush along z by the cursor drag. Only whole units move it; the fractional
	/// remainder stays in BrushDragOffset for the next call.
	/// </summary>
	public void RaiseShape(Vector3 currentMousePos, Vector3 previousMousePos)
	{
		if (VoxelPersistance.Brush == null)
		{
			TakeSelectedVoxelsIntoBrush();
		}

		ClearBrushFromEditingVoxels();

		VoxelPersistance.BrushDragOffset += (currentMousePos - previousMousePos);

		// Truncation keeps the sign of the remainder: 1.7 moves 1 and keeps 0.7; −1.7 moves −1 and
		// keeps −0.7.
		int numZ = (int)VoxelPersistance.BrushDragOffset.z;
		VoxelPersistance.BrushDragOffset.z -= numZ;

		// The anchor point is the brush's middle in x and y and its far z edge, plus numZ. With a
		// centre, centre, back anchor, the brush moves numZ cells in z from its last corner.
		PicaVoxelPoint rayPoint = _previousBrushPos + new PicaVoxelPoint((int)(VoxelPersistance.BrushSize.X * 0.5f), (int)(VoxelPersistance.BrushSize.Y * 0.5f), (VoxelPersistance.BrushSize.Z - 1) + numZ);
		SetEditingVoxelsFromBrush(rayPoint);

		PicaVoxelBox changedBox = new PicaVoxelBox(_previousBrushPos, _previousBrushPos + VoxelPersistance.BrushSourceBounds.GetSizeMinusOne());
		ShapeManager.Instance.CreateVoxelManipulationControls(changedBox, VoxelPersistance.BrushRotationQuantised);
	}

	/// <summary>
	/// Redraws the brush so that, with the same anchor and its corner still at the source minimum,
	/// the brush's far z face lands on ZSize−1.
	/// </summary>
	public void ResetRaise()
	{
		if (VoxelPersistance.Brush == null)
		{
			TakeSelectedVoxelsIntoBrush();
		}
		ClearBrushFromEditingVoxels();

		// Example: ZSize 32 and a source spanning z 20 to 23 give dy 8, so the corner moves to z
		// 28 and the far face to 31.
		int dy = voxelObject.ZSize - 1 - VoxelPersistance.BrushSourceBounds.TopRightBack.Z;

		PicaVoxelPoint rayPoint = _previousBrushPos + new PicaVoxelPoint((int)(VoxelPersistance.BrushSize.X * 0.5f), (int)(VoxelPersistance.BrushSize.Y * 0.5f), (VoxelPersistance.BrushSize.Z - 1) + dy);
		SetEditingVoxelsFromBrush(rayPoint);
	}

	/// <summary>
	/// Mirrors the selection in place, across x or across y depending on which way the camera
	/// looks, and records the resulting solid cells in _selectedPointsEditing for release.
	/// </summary>
	public void FlipShape()
	{
		SetAllEditingVoxels();
		Vector3 horiz = new Vector3(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward.x, ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward.y, 0);
		horiz.Normalize();
		float dot = Vector3.Dot(horiz, Vector3.right);
		// The camera's forward direction is flattened to the xy plane. If it lies within 45° of
		// the x axis (|dot| > 0.707) the shape flips in y, otherwise in x. Example: (0.2, 0.9)
		// normalises to a dot of about 0.22, giving an x flip.
		bool flipHorizontal = !(dot > 0.707f || dot < -0.707f);
		// A fresh editing copy is made first, and lifting then clears the selected cells, so the
		// mirrored result is written over empty space.
		TakeSelectedVoxelsIntoBrush();
		_selectedPointsEditing.Clear();
		for (int i = 0; i < VoxelPersistance.BrushSize.X; i++)
		{
			int x = VoxelPersistance.BrushSourceBounds.BottomLeftFront.X + i;
			for (int ii = 0; ii < VoxelPersistance.BrushSize.Y; ii++)
			{
				int y = VoxelPersistance.BrushSourceBounds.BottomLeftFront.Y + ii;
				for (int iii = 0; iii < VoxelPersistance.BrushSize.Z; iii++)
				{
					int z = VoxelPersistance.BrushSourceBounds.BottomLeftFront.Z + iii;
					// Cells are written where either the original or its mirror is solid, so a
					// cell whose mirror is empty is overwritten with empty data.
					if (VoxelPersistance.Brush[i + VoxelPersistance.BrushSize.X * (ii + VoxelPersistance.BrushSize.Y * iii)].Active ||
						(flipHorizontal && VoxelPersistance.Brush[VoxelPersistance.BrushSize.X - i - 1 + VoxelPersistance.BrushSize.X * (ii + VoxelPersistance.BrushSize.Y * iii)].Active) ||
						(!flipHorizontal && VoxelPersistance.Brush[i + VoxelPersistance.BrushSize.X * (VoxelPersistance.BrushSize.Y - ii - 1 + VoxelPersistance.BrushSize.Y * iii)].Active))
					{
						if (flipHorizontal)
						{
							voxelObject.SetVoxelAtArrayPosition(x, y, z, new Voxel { data = VoxelPersistance.Brush[VoxelPersistance.BrushSize.X - i - 1 + VoxelPersistance.BrushSize.X * (ii + VoxelPersistance.BrushSize.Y * iii)].data });
						}
						else
						{
							voxelObject.SetVoxelAtArrayPosition(x, y, z, new Voxel { data = VoxelPersistance.Brush[i + VoxelPersistance.BrushSize.X * (VoxelPersistance.BrushSize.Y - ii - 1 + VoxelPersistance.BrushSize.Y * iii)].data });
						}

						PicaVoxelPoint pvp = new PicaVoxelPoint(x, y, z);

						// Only cells that end up solid join the new selection.
						if (voxelObject.GetVoxelAtArrayPosition(pvp, true).Value.Active)
							_selectedPointsEditing.Add(pvp);

					}
				}
			}
		}
	}

	/// <summary>
	/// Snaps a cell to the block grid when blocks are larger than one voxel. x and y snap down to
	/// multiples of the size; z snaps from the top of the volume.
	/// </summary>
	private PicaVoxelPoint RoundToSelectedVoxelSize(PicaVoxelPoint point)
	{
		PicaVoxelPoint pv = new PicaVoxelPoint(point);
		if (selectedBlockSize > 1)
		{
			pv.X = RoundToNearestMultiple(pv.X, selectedBlockSize, voxelObject.XSize);
			pv.Y = RoundToNearestMultiple(pv.Y, selectedBlockSize, voxelObject.YSize);
			pv.Z = RoundToNearestMultiple(pv.Z, selectedBlockSize, voxelObject.ZSize, true);
		}
		return pv;
	}

	/// <summary>
	/// Truncating division snaps toward zero. With zLevel, the count starts at max−1, so for ZSize
	/// 32 and size 3, z 24 and z 25 both snap to 25, and z 26 snaps to 28.
	/// </summary>
	public int RoundToNearestMultiple(float numberToRound, int multipleOf, int max, bool zLevel = false)
	{
		int value = zLevel ? (int)((max - 1 - numberToRound) / multipleOf) : (int)(numberToRound / multipleOf);
		int newVal = value * multipleOf;
		if (zLevel)
		{
			newVal = max - 1 - newVal;
		}
		return newVal;
	}

	/// <summary>
	/// Builds a new frame the size of the selection bounds, copies the selected voxels into it
	/// relative to the bounds minimum and hands it to World.AddShape. The edited volume is left
	/// unchanged.
	/// </summary>
	public void DuplicateShape()
	{
		PicaVoxelPoint newShapeDimensions = VoxelPersistance.BrushSourceBounds.GetSize();

		GameObject newFrameObject = (GameObject)Instantiate(voxelObject.FramePrefab, Vector3.zero, Quaternion.identity);
		Frame frame = newFrameObject.GetComponent<Frame>();

		frame.XSize = newShapeDimensions.X;
		frame.YSize = newShapeDimensions.Y;
		frame.ZSize = newShapeDimensions.Z;
		frame.Voxels = new Voxel[frame.XSize * frame.YSize * frame.ZSize];

		for (int iiii = 0; iiii < frame.Voxels.Length; iiii++)
		{
			frame.Voxels[iiii].data = 0;
		}

		foreach (PicaVoxelPoint point in _selectedPoints)
		{
			Voxel? v = voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(point);
			
			frame.SetVoxelAtArrayPosition(
				new PicaVoxelPoint(
					point.X - VoxelPersistance.BrushSourceBounds.BottomLeftFront.X,
					point.Y - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Y,
					point.Z - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Z),
				new Voxel { data = v == null || !v.HasValue ? (byte)0 : v.Value.data }, true);
		}

		StartCoroutine(world.AddShape(frame));
	}

	/// <summary>
	/// Copies the selected voxels, relative to the bounds minimum, into the capture volume, leaving
	/// the edited volume unchanged, and then starts the capture process for a voxel design.
	/// </summary>
	public void CaptureShape()
	{
		// copy index from sourceVoxels to brushVoxels
		PicaVoxelPoint brushVoxelSize = VoxelPersistance.BrushSourceBounds.GetSize();

		ShapeCapture.Instance.volume.CreateNew(brushVoxelSize.X, brushVoxelSize.Y, brushVoxelSize.Z);

		foreach (PicaVoxelPoint point in _selectedPoints)
		{
			Voxel? v = voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(point);

			ShapeCapture.Instance.volume.GetCurrentFrame().SetVoxelAtArrayPosition(
				new PicaVoxelPoint(
					point.X - VoxelPersistance.BrushSourceBounds.BottomLeftFront.X,
					point.Y - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Y,
					point.Z - VoxelPersistance.BrushSourceBounds.BottomLeftFront.Z),
				new Voxel { data = v == null || !v.HasValue ? (byte)0 : v.Value.data });

		}
		ShapeCapture.Instance.OpenCaptureProcess(EnuDesignType.Voxel);

	}

	/// <summary>
	/// Lifting the selection clears its cells in a fresh editing copy. The release path for the
	/// Delete action then commits that and clears the selection.
	/// </summary>
	public void DeleteShape()
	{
		SetAllEditingVoxels();
		TakeSelectedVoxelsIntoBrush();
	}

	/// <summary>
	/// Collects the 6-connected solid voxels reachable from the origin, layer by layer; sameColour
	/// limits them to the origin's palette index. The origin is always included. With getBounds,
	/// bounds receives their min/max box; otherwise it stays null.
	/// </summary>
	private HashSet<PicaVoxelPoint> GetConnectedPoints(PicaVoxelPoint origArrayPos, bool getBounds, out PicaVoxelBox bounds, bool sameColour)
	{
		Voxel? origVoxel = voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(origArrayPos);
		bounds = null;
		// The minimum starts at 999 and the maximum at 0, so the first point sets both.
		PicaVoxelPoint bottomLeftFront = new PicaVoxelPoint(999, 999, 999);
		PicaVoxelPoint topRightBack = new PicaVoxelPoint(0, 0, 0);
		HashSet<PicaVoxelPoint> resultSelection = new HashSet<PicaVoxelPoint>();
		HashSet<PicaVoxelPoint> hitPoints = new HashSet<PicaVoxelPoint>();
		hitPoints.Add(origArrayPos);
		resultSelection.Add(origArrayPos);
		// Only the newest layer is expanded each pass, and a neighbour is taken if it is neither
		// already collected nor already queued. The loop ends on the first pass that adds nothing.
		while (true)
		{
			HashSet<PicaVoxelPoint> tempHitPoints = new HashSet<PicaVoxelPoint>();
			foreach (PicaVoxelPoint point in hitPoints)
			{
				PicaVoxelPoint tempPoint = new PicaVoxelPoint(point.X + 1, point.Y, point.Z);
				Voxel? v = voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(tempPoint);

				if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && v != null && v.HasValue && v.Value.Active)
				{
                    if(!sameColour || v.Value.data == origVoxel.Value.data)
					    tempHitPoints.Add(tempPoint);
				}

				tempPoint = new PicaVoxelPoint(point.X - 1, point.Y, point.Z);
				v = voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(tempPoint);
				if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && v != null && v.HasValue && v.Value.Active)
				{
					if(!sameColour || v.Value.data == origVoxel.Value.data)
					    tempHitPoints.Add(tempPoint);
				}

				tempPoint = new PicaVoxelPoint(point.X, point.Y + 1, point.Z);
				v = voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(tempPoint);
				if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && v != null && v.HasValue && v.Value.Active)
				{
                    if(!sameColour || v.Value.data == origVoxel.Value.data)
					    tempHitPoints.Add(tempPoint);
				}

				tempPoint = new PicaVoxelPoint(point.X, point.Y - 1, point.Z);
				v = voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(tempPoint);
				if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && v != null && v.HasValue && v.Value.Active)
				{
					if(!sameColour || v.Value.data == origVoxel.Value.data)
					    tempHitPoints.Add(tempPoint);
				}

				tempPoint = new PicaVoxelPoint(point.X, point.Y, point.Z + 1);
				v = voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(tempPoint);
				if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && v != null && v.HasValue && v.Value.Active)
				{
					if (!sameColour || v.Value.data == origVoxel.Value.data)
                        tempHitPoints.Add(tempPoint);
				}

				tempPoint = new PicaVoxelPoint(point.X, point.Y, point.Z - 1);
				v = voxelObject.GetCurrentFrame().GetVoxelAtArrayPosition(tempPoint);
				if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && v != null && v.HasValue && v.Value.Active)
				{
                    if (!sameColour || v.Value.data == origVoxel.Value.data)
					    tempHitPoints.Add(tempPoint);
				}
			}
			if (tempHitPoints.Count == 0)
				break;

			resultSelection.UnionWith(tempHitPoints);
			hitPoints.Clear();
			hitPoints.UnionWith(tempHitPoints);
		}
		// Bounds come from every collected point, origin included.
		if (getBounds)
		{
			foreach (PicaVoxelPoint point in resultSelection)
			{
				if (point.X < bottomLeftFront.X) bottomLeftFront.X = point.X;
				if (point.X > topRightBack.X) topRightBack.X = point.X;
				if (point.Y < bottomLeftFront.Y) bottomLeftFront.Y = point.Y;
				if (point.Y > topRightBack.Y) topRightBack.Y = point.Y;
				if (point.Z < bottomLeftFront.Z) bottomLeftFront.Z = point.Z;
				if (point.Z > topRightBack.Z) topRightBack.Z = point.Z;
			}
			bounds = new PicaVoxelBox(bottomLeftFront, topRightBack);
		}
		return resultSelection;
	}

	#region Undo and Redo

	/// <summary>
	/// One undo or redo record. It holds the box in volume positions, a compact copy of its voxels,
	/// an optional selection box and points, and palette arrays that stay null unless the palette
	/// changed.
	/// </summary>
	public class EditedBox
	{
		public PicaVoxelBox sourceBox;
		public Voxel[] voxels;
		public PicaVoxelBox selectionBox;
		public HashSet<PicaVoxelPoint> selectionPoints;

		public Color32[] paletteColours;
		public byte[] paletteMetallic;
		public byte[] paletteSmoothness;

		/// <summary>
		/// Copies the static palette arrays, so later SelectColour writes do not alter the
		/// snapshot.
		/// </summary>
		public void FillPaletteArrays()
		{
			paletteColours = new Color32[Volume.PaletteColors.Length];
			paletteMetallic = new byte[Volume.PaletteMetallic.Length];
			paletteSmoothness = new byte[Volume.PaletteSmoothness.Length];

			Array.Copy(Volume.PaletteColors, paletteColours, Volume.PaletteColors.Length);
			Array.Copy(Volume.PaletteMetallic, paletteMetallic, Volume.PaletteMetallic.Length);
			Array.Copy(Volume.PaletteSmoothness, paletteSmoothness, Volume.PaletteSmoothness.Length);
		}
	}

	/// <summary>
	/// Drops all history and disables both buttons, e.g. when another design is loaded.
	/// </summary>
	public void ResetUndoStates()
	{
		_undoBoxes.Clear();
		_redoBoxes.Clear();
		ReferenceManagerStart.Instance.blockerUndoButton.enabled = false;
		ReferenceManagerStart.Instance.blockerRedoButton.enabled = false;
	}

	/// <summary>
	/// Copies sourceVoxels inside sourceBox into a compact array and pushes it onto the undo or
	/// redo stack, enabling the matching button. A null box or a missing current frame records
	/// nothing.
	/// </summary>
	public void AddChangeState(bool undo, Voxel[] sourceVoxels, PicaVoxelBox sourceBox, PicaVoxelPoint sourceSize,
		PicaVoxelBox selectionBox = null, HashSet<PicaVoxelPoint> selectionPoints = null)
	{
		if (sourceBox == null || voxelObject.GetCurrentFrame() == null)
		{
			return;
		}

		PicaVoxelPoint size = sourceBox.GetSize();

		PicaVoxelBox destBox = new PicaVoxelBox(new PicaVoxelPoint(Vector3.zero), size);

		EditedBox newBox = new EditedBox();
		newBox.sourceBox = sourceBox;
		newBox.voxels = new Voxel[size.X * size.Y * size.Z];
		if (selectionBox != null)
		{
			newBox.selectionBox = new PicaVoxelBox(selectionBox);
			// Without explicit points, the current selection is copied. Passed points are stored
			// as the same set object, not a copy.
			if (selectionPoints == null)
			{
				newBox.selectionPoints = new HashSet<PicaVoxelPoint>(_selectedPoints);
			}
			else
			{
				newBox.selectionPoints = selectionPoints;
			}
		}

		// The palette is stored only when flagged, and the flag is cleared at the end either way.
		if (_paletteChanged)
			newBox.FillPaletteArrays();

		Helper.CopyVoxelsInBox(ref sourceVoxels, ref newBox.voxels, sourceBox, destBox, sourceSize,
			new PicaVoxelPoint(size.X, size.Y, size.Z));

		if (undo)
		{
			_undoBoxes.Add(newBox);
			ReferenceManagerStart.Instance.blockerUndoButton.enabled = true;
		}
		else
		{
			_redoBoxes.Add(newBox);
			ReferenceManagerStart.Instance.blockerRedoButton.enabled = true;
		}

		_paletteChanged = false;
	}

	/// <summary>
	/// Restores the top undo record. With addToRedo, the current state of the same box is pushed to
	/// redo first, including the current palette when the record has one. Then the palette and
	/// voxels are restored, the volume rebuilt and serialised, and the selection fixed up.
	/// </summary>
	public void Undo(bool addToRedo = true)
	{
		// Set to last state
		if (_undoBoxes.Count == 0)
			return;

		EditedBox box = _undoBoxes[_undoBoxes.Count - 1];

		if (addToRedo)
		{
			// Setting the flag before recording makes the redo entry hold the palette that is
			// about to be replaced.
			if (box.paletteColours != null)
				_paletteChanged = true;

			AddChangeState(false, voxelObject.GetCurrentFrame().Voxels, box.sourceBox, new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize),
				box.selectionBox);
		}

		if (box.paletteColours != null)
		{
			// The live palette arrays become the record's arrays themselves, not copies.
			Volume.PaletteColors = box.paletteColours;
			Volume.PaletteMetallic = box.paletteMetallic;
			Volume.PaletteSmoothness = box.paletteSmoothness;

			world.ApplyTexturesFromData();
		}

		// Copy data
		PicaVoxelPoint size = box.sourceBox.GetSize();

		PicaVoxelBox destBox = new PicaVoxelBox(new PicaVoxelPoint(Vector3.zero), size);

		// Voxels go back into the same box they came from, in the frame's Voxels rather than the
		// editing copy.
		Helper.CopyVoxelsInBox(ref box.voxels, ref voxelObject.GetCurrentFrame().Voxels, destBox, box.sourceBox, new PicaVoxelPoint(size.X, size.Y, size.Z),
			new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize));

		// Set dirty chunks
		for (int x = box.sourceBox.BottomLeftFront.X - 1; x <= box.sourceBox.TopRightBack.X + 1; x++)
		{
			for (int y = box.sourceBox.BottomLeftFront.Y - 1; y <= box.sourceBox.TopRightBack.Y + 1; y++)
			{
				for (int z = box.sourceBox.BottomLeftFront.Z - 1; z <= box.sourceBox.TopRightBack.Z + 1; z++)
				{
					voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(x , y , z, false);
				}
			}
		}

		voxelObject.UpdateChunks(true);

		// Serialises the restored volume into the design data.
		OnDataChanged();

		// A record without a selection box clears the selection. Otherwise an existing selection
		// is moved so its minimum corner matches the recorded box.
		if (box.selectionBox == null)
		{
			ClearSelection();
		}
		else
		{
			if (_selectedPoints != null && _selectedPoints.Count > 0)
			{
				MoveSelection(box.selectionBox.BottomLeftFront - VoxelPersistance.BrushSourceBounds.BottomLeftFront);
			}
		}

		// The record is removed only after it has been applied.
		_undoBoxes.RemoveAt(_undoBoxes.Count - 1);

		if (_undoBoxes.Count == 0)
			ReferenceManagerStart.Instance.blockerUndoButton.enabled = false;

		Debug.Log("undoBoxes : " + _undoBoxes.Count + " / redoBoxes : " + _redoBoxes.Count);
	}

	/// <summary>
	/// Mirror of Undo: pushes the current state onto the undo stack without clearing redo, then
	/// restores the top redo record. The selection is left as it is.
	/// </summary>
	public void Redo()
	{
		// Set to last state
		if (_redoBoxes.Count == 0)
			return;

		EditedBox box = _redoBoxes[_redoBoxes.Count - 1];

		if (box.paletteColours != null)
			_paletteChanged = true;


		AddChangeState(true, voxelObject.GetCurrentFrame().Voxels, box.sourceBox, new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize),
			box.selectionBox);

		if (box.paletteColours != null)
		{
			Volume.PaletteColors = box.paletteColours;
			Volume.PaletteMetallic = box.paletteMetallic;
			Volume.PaletteSmoothness = box.paletteSmoothness;

			world.ApplyTexturesFromData();
		}

		// Copy data
		PicaVoxelPoint size = box.sourceBox.GetSize();

		PicaVoxelBox destBox = new PicaVoxelBox(new PicaVoxelPoint(Vector3.zero), size);

		Helper.CopyVoxelsInBox(ref box.voxels, ref voxelObject.GetCurrentFrame().Voxels, destBox, box.sourceBox, new PicaVoxelPoint(size.X, size.Y, size.Z),
			new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize));

		// Set dirty chunks
		for (int x = box.sourceBox.BottomLeftFront.X - 1; x <= box.sourceBox.TopRightBack.X + 1; x++)
		{
			for (int y = box.sourceBox.BottomLeftFront.Y - 1; y <= box.sourceBox.TopRightBack.Y + 1; y++)
			{
				for (int z = box.sourceBox.BottomLeftFront.Z - 1; z <= box.sourceBox.TopRightBack.Z + 1; z++)
				{
					voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(x , y , z, false);
				}
			}
		}

		voxelObject.UpdateChunks(true);

		OnDataChanged();


		_redoBoxes.RemoveAt(_redoBoxes.Count - 1);

		if (_redoBoxes.Count == 0)
			ReferenceManagerStart.Instance.blockerRedoButton.enabled = false;

		Debug.Log("undoBoxes : " + _undoBoxes.Count + " / redoBoxes : " + _redoBoxes.Count);
	}
	#endregion Undo and Redo

	/// <summary>
	/// Commits the press: copies EditingVoxels into Voxels inside _changedVoxelExtents only, drops
	/// the editing copy, clears the box state and serialises the design. Without an editing copy it
	/// does nothing.
	/// </summary>
	public void ApplyEditedChanges()
	{

		if (voxelObject.GetCurrentFrame().EditingVoxels != null)
		{
			Helper.CopyVoxelsInBox(
				ref voxelObject.GetCurrentFrame().EditingVoxels, ref voxelObject.GetCurrentFrame().Voxels,
				_changedVoxelExtents, _changedVoxelExtents,
				new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize),
				new PicaVoxelPoint(voxelObject.XSize, voxelObject.YSize, voxelObject.ZSize));

			voxelObject.GetCurrentFrame().EditingVoxels = null;
			_currentBox = null;
			_boxStart = null;

			OnDataChanged();
		}
	}

	/// <summary>
	/// Extrudes or digs a flat face by steps layers. A press (dragging false) resets the layer
	/// count and finds the connected face from vWorldPos. Drags reuse the cells found on press.
	/// Cells are written at each layer along _normalFaceDirection, and the affected chunks are
	/// rebuilt.
	/// </summary>
	void NewBlockFace(bool add, bool dragging, int steps, Vector3 vWorldPos, Vector3 rayPoint)
	{
		HashSet<Vector3> resultSelection = new HashSet<Vector3>();
		if (dragging)
		{
			resultSelection.UnionWith(_activeFaceWorldPositions);
		}
		else
		{
			_currentRaiseLevel = 0;
			_currentFaceSteps = 0;
			HashSet<Vector3> hitPoints = new HashSet<Vector3>();
			hitPoints.Add(vWorldPos);
			resultSelection.Add(vWorldPos);
			while (true)
			{
				HashSet<Vector3> tempHitPoints = new HashSet<Vector3>();
				foreach (Vector3 point in hitPoints)
				{
					// The face spreads in voxel-size steps only along the two axes perpendicular
					// to the normal. Each neighbour is accepted through
					// IsVoxelInDirectionOfWorldPosition, with the same layered pass as
					// GetConnectedPoints.
					if (_normalFaceDirection.x == 0)
					{
						Vector3 tempPoint = point + Vector3.right*voxelObject.VoxelSize;
						if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(point, "right", _normalFaceDirection))
						{
							tempHitPoints.Add(tempPoint);
						}

						tempPoint = point + Vector3.left*voxelObject.VoxelSize;
						if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(point, "left", _normalFaceDirection))
						{
							tempHitPoints.Add(tempPoint);
						}
					}
					if (_normalFaceDirection.y == 0)
					{
						Vector3 tempPoint = point + Vector3.up*voxelObject.VoxelSize;
						if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(point, "up", _normalFaceDirection))
						{
							tempHitPoints.Add(tempPoint);
						}

						tempPoint = point + Vector3.down*voxelObject.VoxelSize;
						if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(point, "down", _normalFaceDirection))
						{
							tempHitPoints.Add(tempPoint);
						}
					}
					if (_normalFaceDirection.z == 0)
					{
						Vector3 tempPoint = point + Vector3.forward*voxelObject.VoxelSize;
						if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(point, "forward", _normalFaceDirection))
						{
							tempHitPoints.Add(tempPoint);
						}

						tempPoint = point + Vector3.back*voxelObject.VoxelSize;
						if (!resultSelection.Contains(tempPoint) && !tempHitPoints.Contains(tempPoint) && voxelObject.GetCurrentFrame().IsVoxelInDirectionOfWorldPosition(point, "backward", _normalFaceDirection))
						{
							tempHitPoints.Add(tempPoint);
						}


					}
				}
				if (tempHitPoints.Count == 0)
					break;

				resultSelection.UnionWith(tempHitPoints);

				hitPoints.Clear();
				hitPoints.UnionWith(tempHitPoints);
			}
		}
		if (resultSelection.Count > 0)
		{
			if (!dragging)
			{
				// On press, the colour comes from the voxel under the ray point, and the extents
				// start at that cell.
				_faceColour = voxelObject.GetVoxelAtWorldPosition(rayPoint).Value.data;
				PicaVoxelPoint point = voxelObject.GetVoxelArrayPosition(rayPoint);
				_changedVoxelExtents = new PicaVoxelBox(point, point);
				_addingPivot = 99;
			}
			// Negative step counts from drag-back are made positive; add decides the direction.
			if (steps < 0)
			{
				steps = -steps;
			}
			for (int i = 0; i < steps; i++)
			{
				// Growing advances the layer before writing it; shrinking writes the current layer
				// and then steps back.
				if (add)
				{
					_currentFaceSteps++;
				}

				// Reaching layer 0 forgets the pivot, so the face layer itself is checked again.
				if (_currentFaceSteps == 0)
				{
					_addingPivot = 99;
				}
				// The pivot is the first layer count at which any face cell's cell along the
				// normal is empty.
				if (_addingPivot == 99)
				{
					foreach (Vector3 point in resultSelection)
					{
						Voxel? v = voxelObject.GetCurrentFrame().GetVoxelAtWorldPosition(point + _normalFaceDirection*(voxelObject.VoxelSize*_currentFaceSteps));
						if (v != null && v.HasValue)
						{
							if (!v.Value.Active)
							{
								_addingPivot = _currentFaceSteps;
								break;
							}
						}
					}
				}

				// Layers at or past the pivot are filled when growing, and layers are cleared when
				// shrinking. Without a pivot, only growth to layer 0 or below fills. Example: a
				// press on an open top face finds layer 1 empty and fills it; two steps back clear
				// layer 1, then the face layer.
				bool adding = ((_addingPivot != 99 && ((add && _currentFaceSteps >= _addingPivot) || (!add && _currentFaceSteps < _addingPivot))) || (_addingPivot == 99 && add && _currentFaceSteps < 1));
				foreach (Vector3 point in resultSelection)
				{
					Vector3 hitPoint = point + _normalFaceDirection*(voxelObject.VoxelSize*_currentFaceSteps);
					voxelObject.SetVoxelAtWorldPosition(hitPoint, new Voxel { data = adding ? _faceColour : (byte)0 });
					PicaVoxelPoint pvTemp = voxelObject.GetVoxelArrayPosition(hitPoint);
					if (pvTemp.X < _changedVoxelExtents.BottomLeftFront.X)
						_changedVoxelExtents.BottomLeftFront.X = pvTemp.X;
					if (pvTemp.Y < _changedVoxelExtents.BottomLeftFront.Y)
						_changedVoxelExtents.BottomLeftFront.Y = pvTemp.Y;
					if (pvTemp.Z < _changedVoxelExtents.BottomLeftFront.Z)
						_changedVoxelExtents.BottomLeftFront.Z = pvTemp.Z;

					if (pvTemp.X > _changedVoxelExtents.TopRightBack.X)
						_changedVoxelExtents.TopRightBack.X = pvTemp.X;
					if (pvTemp.Y > _changedVoxelExtents.TopRightBack.Y)
						_changedVoxelExtents.TopRightBack.Y = pvTemp.Y;
					if (pvTemp.Z > _changedVoxelExtents.TopRightBack.Z)
						_changedVoxelExtents.TopRightBack.Z = pvTemp.Z;
				}

				if (!add)
				{
					_currentFaceSteps--;
				}
			}

			// Chunks are marked dirty over the extents plus one voxel on every side, then rebuilt.
			for (int x = _changedVoxelExtents.BottomLeftFront.X - 1; x <= _changedVoxelExtents.TopRightBack.X + 1; x++)
			{
				for (int y = _changedVoxelExtents.BottomLeftFront.Y - 1; y <= _changedVoxelExtents.TopRightBack.Y + 1; y++)
				{
					for (int z = _changedVoxelExtents.BottomLeftFront.Z - 1; z <= _changedVoxelExtents.TopRightBack.Z + 1; z++)
					{
						if (_propogateAllFrames)
						{
							foreach (Frame frame in voxelObject.Frames)
							{
								frame.SetChunkAtVoxelPositionDirty(x, y, z, false);
							}
						}
						else
						{
							voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(x , y , z, false);
						}
					}
				}
			}

			if (_propogateAllFrames)
			{
				foreach (Frame frame in voxelObject.Frames)
				{
					frame.UpdateChunks(true);
				}
			}
			else
			{
				voxelObject.UpdateChunks(true);
			}

			// Only a press replaces the stored face cells; drags keep using the ones found on
			// press.
			if (!dragging)
			{
				_activeFaceWorldPositions.Clear();
				_activeFaceWorldPositions.UnionWith(resultSelection);
			}
		}
		// The next drag projects onto a plane through this point.
		_planePosition = rayPoint;
	}

	/// <summary>
	/// Records a change in the current design: stamps the time in ticks and stores the serialised
	/// volume as Base64 after a fixed four-character prefix. When dimensions are enabled, it also
	/// refreshes them from the data.
	/// </summary>
	public void OnDataChanged()
	{
		DesignInfo design = ShapeManager.Instance.GetDesign();
		design.lastChange = System.DateTime.Now.Ticks;
		byte[] data = voxelObject.SaveForSerialize();
		design.otherData = "MEv1" + Convert.ToBase64String(data);

		if (DimensionsManager.Instance._enabled)
			world.SetDimensionsFromData();
	}



	// Set all of the chunks that the brush could be overlapping to dirty.
	public void SetChunksInBoxDirty(PicaVoxelBox picaVoxelBox)
	{
		// Steps through the box in chunk-size strides, so each chunk in it gets about one dirty
		// call instead of one per voxel.
		for (int x = picaVoxelBox.BottomLeftFront.X; x <= picaVoxelBox.TopRightBack.X; x += voxelObject.XChunkSize)
		{
			for (int y = picaVoxelBox.BottomLeftFront.Y; y <= picaVoxelBox.TopRightBack.Y; y += voxelObject.YChunkSize)
			{
				for (int z = picaVoxelBox.BottomLeftFront.Z; z <= picaVoxelBox.TopRightBack.Z; z += voxelObject.ZChunkSize)
				{
					if (_propogateAllFrames)
					{
						foreach (Frame frame in voxelObject.Frames)
						{
							frame.SetChunkAtVoxelPositionDirty(x , y , z, false);
						}
					}
					else
					{
						voxelObject.GetCurrentFrame().SetChunkAtVoxelPositionDirty(x , y , z, true);
					}
				}
			}
		}
	}
}
