/*
 * Routes mouse, touch and keyboard input for the shape editor and its neighbouring screens to the
 * managers that act on it, by subscribing to IT_Gesture's static events in OnEnable and polling
 * keys and the scroll wheel in Update. Touch down and up go through the same handlers as the
 * primary mouse button. A press sets ShapeManager's currentShapeAction from what lies under the
 * pointer. Each later drag turns the current and previous screen positions into world points on a
 * plane and applies that action, and the release handles icon taps, selection and cleanup.
 * Single-finger drags are passed to the multi-finger path while a third-button or multi-finger
 * action is active. Boolean fields such as isMouse1DownOnCanvas, isDragStarted, isDragMFStarted
 * and isMFAction carry state from one handler to the next across frames, so the order press, drag,
 * release matters.
 */
using UnityEngine;
using VacuumShaders.TextureAdjustments;
using System;
using SmartLocalization;

/// <summary>
/// Single-instance component: Awake stores whichever instance woke last in the static Instance, and
/// every handler reads the other managers through their own static Instance fields.
/// </summary>
public class DesktopInputManager : MonoBehaviour
{

    /// <summary>
    /// Compared as a squared length (5 * 5 = 25) against screen-position differences. A press at
    /// (100,100) with the pointer now at (103,104) gives 9 + 16 = 25. That is not below 25, so
    /// Update no longer treats it as a held tap, and OnDrag gets past its early tap return. It is
    /// also not above 25, so OnDrag does not yet set isDragStarted.
    /// </summary>
    private static float MAX_DRAG_THRESHOLD_FOR_TAP = 5f; //touch + mouse
    /// <summary>
    /// Used only by Update's hold check. Once a still press in Maker3D has lasted longer than 1.5
    /// seconds, Update deletes the shape under the pointer and moves mouseDownTime forward, so a
    /// delete happens at most once per 1.5 seconds of holding.
    /// </summary>
    private static float MAX_TIME_FOR_TAP = 1.5f; //if they hold for too long, we know they are trying to drag - mouse only

    /// <summary>
    /// Assigned in Awake, so it is set before this object's OnEnable subscribes any handlers.
    /// </summary>
    public static DesktopInputManager Instance;

    /// <summary>
    /// Set in OnDrag once the pointer passes the tap threshold, or at once for a camera orbit, and
    /// cleared only by OnDragEnd. While it is true, OnMouse1Up skips its tap branches and Update
    /// skips the hold check.
    /// </summary>
    public bool isDragStarted = false; //one finger drag & mouse drag
    /// <summary>
    /// Set by OnDragMF and cleared by OnDragMFEnd, OnMouse3Up and a release that ends a camera pan
    /// or zoom. While it is true, OnDrag ignores single-pointer drags.
    /// </summary>
    public bool isDragMFStarted = false; //multiple finger drag & mouse 3 drag

    /// <summary>
    /// Set by OnPinch and OnPanAround and cleared at the end of OnMouse1Down. While it is true,
    /// OnMouse1Up does not select the shape under the pointer, so a pinch or pan is not taken as a
    /// tap.
    /// </summary>
    private bool isMFAction;
    /// <summary>
    /// Latched true by a canvas press that sees more than one touch, and reset by Update only once
    /// Input.touchCount drops to zero. Until then it suppresses the hold actions in Update.
    /// </summary>
    private bool multipleTouchSinceTouchStarted;

    // Mouse
    public bool isMouse1Down;
    /// <summary>
    /// True only when a press landed where shape editing applies. OnPinch routes zoom to
    /// ShapeManager when it is set, which is why the scroll wheel and double-click set it around
    /// their zoom calls. OnMouse1Up clears it on every release that gets past its early returns.
    /// </summary>
    public bool isMouse1DownOnCanvas;
    /// <summary>
    /// Marks a press in the skateboard 3D view; OnPinch sends the pinch to SkateboardTouchActions
    /// only when this is set and isMouse1DownOnCanvas is not.
    /// </summary>
    private bool isMouse1DownOn3DView;
    /// <summary>
    /// Set by a third-button press or a multi-finger drag over the editor canvas. It makes OnDrag
    /// hand drags to OnDragMF, and it makes OnPanAround move the editor, importer or capture
    /// camera.
    /// </summary>
    private bool isMouse3DownOnCanvas;
    /// <summary>
    /// The skateboard counterpart of isMouse3DownOnCanvas; OnPanAround sends the shift to
    /// SkateboardTouchActions when only this flag is set.
    /// </summary>
    private bool isMouse3DownOn3DView;
    /// <summary>
    /// Time of the latest press that reached the canvas check in OnMouse1Down. It is used for
    /// double-click timing and for how long a still press has been held, and Update's hold-delete
    /// also moves it forward.
    /// </summary>
    public float mouseDownTime;
    /// <summary>
    /// A press counts as a double click when it comes no more than 0.25 seconds after the previous
    /// canvas press: presses at 10.00 s and 10.20 s differ by 0.20, which is within the limit, so
    /// the second one is a double click.
    /// </summary>
    public static float mouseDoubleClickThreshold = 0.25f;
    private bool isDoubleClick;
    /// <summary>
    /// Written only when OnMouse1Down gets past its ShapeManager and AdjustGear checks. It is the
    /// reference point for every tap-versus-drag threshold test in Update and OnDrag.
    /// </summary>
    private Vector2 mouseDownLocation;

    /// <summary>
    /// Updated on primary presses, every accepted drag step and third-button presses; Update's hold
    /// check measures drift from mouseDownLocation to this point.
    /// </summary>
    private Vector2 lastMousePos;

    /// <summary>
    /// Canvas-space point captured on a press that starts a move or a camera operation; kept public
    /// so other code can read where the operation began.
    /// </summary>
    public Vector3 lastMousePositionOnCanvas;
    public float wheelScalingFactor = 1;
    /// <summary>
    /// Multiplies pinch and wheel zoom amounts passed to ShapeManager and ImageEditor.
    /// </summary>
    public float zoomMultiplier = 1;
    /// <summary>
    /// Scale from wheel axis to pinch units: a scroll value of 0.1 becomes OnPinch(-25), since the
    /// wheel sign is flipped.
    /// </summary>
    private float pinchStep = 250;

    /// <summary>
    /// Read-only view of the pointer position last seen by a press or drag handler.
    /// </summary>
    public Vector2 LastMousePosition { get { return lastMousePos; } }

    void Awake()
    {
        Instance = this;
    }

    protected void OnEnable()
    {
        // Subscriptions are skipped only when there is no splash reference manager and the loaded
        // scene is one of these two. OnDisable still removes the handlers, and removing a delegate
        // that was never added to a C# event does nothing.
        if (ReferenceManagerSplash.Instance == null)
        {
            if (Application.loadedLevelName == "Maker3DStart" || Application.loadedLevelName == "Maker3DEditor")
            {
                return;
            }
        }

        //touch/mouse
        IT_Gesture.onDraggingE += OnDrag;
        IT_Gesture.onDraggingEndE += OnDragEnd;

        //touch/mouse 3
        IT_Gesture.onMFDraggingE += OnDragMF;
        IT_Gesture.onMFDraggingEndE += OnDragMFEnd;
        // Touch down and touch up are wired into the same primary-button logic as mouse clicks, so
        // the canvas classification, double-tap and selection rules apply to fingers as well.
        IT_Gesture.onMouse1UpE += OnMouse1Up;
        IT_Gesture.onMouse1DownE += OnMouse1Down;
        IT_Gesture.onMouse3UpE += OnMouse3Up;
        IT_Gesture.onMouse3DownE += OnMouse3Down;
        IT_Gesture.onTouchDownE += OnTouchDown;
        IT_Gesture.onTouchUpE += OnTouchUp;
        IT_Gesture.onPinchE += OnPinch;
    }

    protected void OnDisable()
    {
        // Every += in OnEnable has its -= here. The events are static members of IT_Gesture, so a
        // handler left attached would keep calling into this component after it is disabled.
        IT_Gesture.onDraggingE -= OnDrag;
        IT_Gesture.onDraggingEndE -= OnDragEnd;
        IT_Gesture.onMFDraggingE -= OnDragMF;
        IT_Gesture.onMFDraggingEndE -= OnDragMFEnd;
        IT_Gesture.onMouse1UpE -= OnMouse1Up;
        IT_Gesture.onMouse1DownE -= OnMouse1Down;
        IT_Gesture.onMouse3UpE -= OnMouse3Up;
        IT_Gesture.onMouse3DownE -= OnMouse3Down;
        IT_Gesture.onTouchDownE -= OnTouchDown;
        IT_Gesture.onTouchUpE -= OnTouchUp;
        IT_Gesture.onPinchE -= OnPinch;
    }

    /// <summary>
    /// Maps a touch onto the primary-button press, passing the finger id along with the screen
    /// position.
    /// </summary>
    private void OnTouchDown(Touch touch)
    {
        OnMouse1Down(touch.position, touch.fingerId);
    }

    private void OnTouchUp(Touch touch)
    {
        OnMouse1Up(touch.position, touch.fingerId);
    }

    /// <summary>
    /// Mouse events carry no finger, so id 0 is passed to the shared handler.
    /// </summary>
    private void OnMouse1Down(Vector2 position)
    {
        OnMouse1Down(position, 0);
    }
    
    private void OnMouse1Up(Vector2 position)
    {
        OnMouse1Up(position, 0);
    }

    private void OnDrag(DragInfo dragInfo)
    {
        // Rebuilds the previous pointer position from the reported delta. With pos (200,150) and
        // delta (6,-2) the previous position is (194,152), and the worker OnDrag gets both points.
        if (dragInfo != null)
        {
            OnDrag(dragInfo.pos, dragInfo.pos - dragInfo.delta, dragInfo.index, dragInfo.fingerCount);
        }
    }

    private void OnDragEnd(DragInfo dragInfo)
    {
        // Ending a drag clears only isDragStarted. currentShapeAction is left alone here, and
        // OnMouse1Up still sees it and acts on it.
        isDragStarted = false;
    }

    private void OnDragMF(DragInfo dragInfo)
    {
        // Reconstructs the previous position in the same way as OnDrag and hands both points to
        // the multi-finger worker, which turns them into a camera pan.
        OnDragMF(dragInfo.pos, dragInfo.pos - dragInfo.delta, dragInfo.index);
    }

    private void OnDragMFEnd(DragInfo dragInfo)
    {
        // Clears both third-button flags together with the multi-finger flag, so the next
        // single-pointer drag is handled by OnDrag's own path and not redirected to panning.
        isMouse3DownOnCanvas = false;
        isMouse3DownOn3DView = false;
        isDragMFStarted = false;
    }

    private void OnPinch(PinchInfo pi)
    {
        // Only the pinch magnitude is passed on. Its sign decides zoom direction in the receivers.
        OnPinch(pi.magnitude);
    }

    /// <summary>
    /// Each frame runs three stages in order. First come keyboard shortcuts and hold-to-act, which
    /// run only when no image editor or popup is open. Then scroll-wheel zoom. Last, CameraZoom and
    /// CameraPan actions are cancelled once their modifier key is no longer held.
    /// </summary>
    protected void Update()
    {
        //don't process keyboard events while popups are open
        if (ImageEditor.Instance == null && (PopupManager.Instance == null || (PopupManager.Instance.CurrentPopup == null && PopupManager.Instance.currentTextPopup == null)))
        {
            // Editor branch. The else branch further down handles keys on the start, login and
            // gallery screens.
            if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                bool tapHeld = false;
                // A held tap needs a press that landed on the canvas and has not turned into a
                // drag. The pointer must also still be within the tap radius, no second finger can
                // have joined since the touch began, and the shape editor must be closed.
                if (isMouse1DownOnCanvas && !isDragStarted)
                {
                    if ((mouseDownLocation - lastMousePos).sqrMagnitude < MAX_DRAG_THRESHOLD_FOR_TAP * MAX_DRAG_THRESHOLD_FOR_TAP)
                    {
                        if (!multipleTouchSinceTouchStarted && !ShapeEditor.IsShapeEditorEnabled)
                        {
                            if (SocialManager.Instance.application == EnuApplication.Maker3D)
                            {
                                Transform canvasItem;
                                Vector3 mousePosOnCanvas;
                                // Holding over a selected shape, or over any part of a
                                // ConnectingRod, calls ElectrifyShape every frame, passing the
                                // time held so far.
                                if (ShapeManager.Instance.IsMouseOverCanvas(lastMousePos, out canvasItem, out mousePosOnCanvas) && canvasItem != null && canvasItem.GetComponent<Collider>() != null)
                                {
                                    GameObject go = canvasItem.GetComponent<Collider>().gameObject;
                                    bool validProperty = go.GetComponent<ViewShape>() != null && ShapeManager.Instance.selectedShapes.Contains(go) || go.GetComponentInParent<ConnectingRod>() != null;
                                    if (validProperty)
                                    {
                                        // The elapsed time keeps growing each frame until the
                                        // hold-delete below moves mouseDownTime forward again.
                                        ShapeManager.Instance.ElectrifyShape(mousePosOnCanvas, Time.time - mouseDownTime);
                                    }
                                }

                                // Deletes at most once per MAX_TIME_FOR_TAP: after a 1.6 s hold
                                // the delete fires and mouseDownTime is set to now, so the next
                                // one can fire only after another 1.5 s of holding.
                                if (Time.time - mouseDownTime > MAX_TIME_FOR_TAP)
                                {
                                    ShapeManager.Instance.DeleteShapeAtMousePosition(lastMousePos);
                                    mouseDownTime = Time.time; //a hack to assure delete is not called constantly - but only once per the time interval
                                }
                                // Marks the hold as active so the particle stop below is skipped
                                // for this frame.
                                tapHeld = true;
                            }
                        }
                    }
                }

                // A ground particle left playing from a hold is stopped on any frame without a
                // held tap.
                if (!tapHeld && ShapeManager.Instance.groundParticle != null && ShapeManager.Instance.groundParticle.isPlaying)
                {
                    ShapeManager.Instance.StopParticle();
                }

                // Only clears the latch once every finger is lifted, so a gesture that used two
                // fingers cannot turn into a hold later in the same touch.
                if (Input.touchCount == 0)
                    multipleTouchSinceTouchStarted = false;

                // Keyboard shortcuts are disabled while the mesh importer panel or the shape
                // explorer is showing.
                if (MeshImporter.Instance == null || !MeshImporter.Instance.panel.activeInHierarchy)
                {
                    if (ShapeExplorer.Instance == null || !ShapeExplorer.Instance.rootObject.activeInHierarchy)
                    {
                        //if ctrl z pressed, do undo
                        if (Input.GetKeyDown(KeyCode.LeftControl) && Input.GetKey(KeyCode.Z) || Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Z))
                        {
                            // Because && binds tighter than ||, the shortcut fires when either key
                            // is the one newly pressed this frame, so Ctrl then Z and Z then Ctrl
                            // both trigger once. Only the left Control key is checked. Voxel
                            // designs undo through the terrain modifier instead of ShapeManager.
                            if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                            {
                                Singleton<World>.Instance.modifyTerrain.Undo(true);
                            }
                            else
                            {
                                ShapeManager.Instance.Undo();
                            }
                        }

                        //if ctrl y pressed, do redo
                        if (Input.GetKeyDown(KeyCode.LeftControl) && Input.GetKey(KeyCode.Y) || Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Y))
                        {
                            // Same two-way key check as undo, with voxel designs redone through
                            // the terrain modifier.
                            if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                            {
                                Singleton<World>.Instance.modifyTerrain.Redo();
                            }
                            else
                            {
                                ShapeManager.Instance.Redo();
                            }
                        }

                        //if del pressed, do chuck shape
                        if (UIInput.selection == null && !TextPanelState.Instance.inputField.isFocused && Input.GetKeyDown(KeyCode.Delete))
                        {
                            // Ignored while a UI input or the text panel's field has focus, so
                            // Delete typed into a text box does not remove shapes.
                            ShapeManager.Instance.DeleteShape(true, false);
                        }

                        if (UIInput.selection == null && !TextPanelState.Instance.inputField.isFocused)
                        {
                            // One undo entry is recorded before any arrow moves are applied, so
                            // several arrows pressed in the same frame are all undone by a single
                            // undo.
                            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow))
                            {
                                ShapeManager.Instance.AddSelectedAndChildrenToUndo(EnuUndoRedoType.Move);

                                // Left passes +shapeArrowMoveAmount on x and Right the negative
                                // value; Up passes a negative y and Down a positive y. The start
                                // position is Vector3.zero, so only the offset matters.
                                if (Input.GetKeyDown(KeyCode.LeftArrow)) ShapeManager.Instance.MoveShape(Vector3.zero, new Vector3(ShapeManager.Instance.shapeArrowMoveAmount, 0, 0), false);
                                if (Input.GetKeyDown(KeyCode.RightArrow)) ShapeManager.Instance.MoveShape(Vector3.zero, new Vector3(-ShapeManager.Instance.shapeArrowMoveAmount, 0, 0), false);
                                if (Input.GetKeyDown(KeyCode.UpArrow)) ShapeManager.Instance.MoveShape(Vector3.zero, new Vector3(0, -ShapeManager.Instance.shapeArrowMoveAmount, 0), false);
                                if (Input.GetKeyDown(KeyCode.DownArrow)) ShapeManager.Instance.MoveShape(Vector3.zero, new Vector3(0, ShapeManager.Instance.shapeArrowMoveAmount, 0), false);
                            }
                        }

                        if (UIInput.selection == null && !TextPanelState.Instance.inputField.isFocused && Input.GetKeyDown(KeyCode.Escape))
                        {
                            // Escape first clears the selection; only with nothing selected does
                            // it leave the editor, and not while the capture panel is open or a
                            // save-on-leave is already running (as for Backspace below).
                            if (ShapeManager.Instance.selectedShapes.Count > 0)
                                ShapeManager.Instance.DeselectAllShapes();

                            // also escape editor
                            else if (!ShapeCapture.Instance.rootPanel.activeInHierarchy && !DesignManager.Instance.savingDesignInLeaveEditor)
                                DesignManager.Instance.LeaveEditor(false, false);
                        }

                        // Unlike Escape, Backspace leaves the editor at once whatever is selected
                        // and whether or not the capture panel is open. It is held back only while
                        // a save-on-leave is running or text input has focus.
                        if (!DesignManager.Instance.savingDesignInLeaveEditor && UIInput.selection == null && 
                            !TextPanelState.Instance.inputField.isFocused && Input.GetKeyDown(KeyCode.Backspace))
                        {
                            DesignManager.Instance.LeaveEditor(false, false);
                        }

                    }
                }
            }
            else
            {
                // Outside the editor, keys act only while the start screen's web view is hidden or
                // absent.
                if(ReferenceManagerStart.Instance == null || !ReferenceManagerStart.Instance.webView.visible)
                {
                    if (LoginRegistationManagerNew.Instance != null)
                    {
                        // Escape always goes back on the login screens. Backspace does so only
                        // when no UI input is selected, so it can still delete characters in a
                        // field.
                        if (Input.GetKeyDown(KeyCode.Escape) || (Input.GetKeyDown(KeyCode.Backspace) && UIInput.selection == null))
                        {
                            LoginRegistationManagerNew.Instance.OnBackButtonClicked(null);
                        }
                    }

                    // Delete removes the selected gallery design only while its panel is active
                    // and no UI input has focus.
                    if (SelectedGalleryItem.Instance != null && SelectedGalleryItem.Instance.gameObject.activeInHierarchy && !UICamera.inputHasFocus)
                    {
                        if (Input.GetKeyDown(KeyCode.Delete))
                        {
                            DesignManager.Instance.DeleteDesignByUserRequest();
                        }
                    }

                    if (ReferenceManagerStart.Instance != null && ReferenceManagerStart.Instance.homePageCamera.enabled)
                    {
                        if (MeshImporter.Instance == null || !MeshImporter.Instance.panel.activeInHierarchy)
                        {
                            // Tab moves to the next gallery; holding the left Shift key makes it
                            // move to the previous one.
                            if (Input.GetKeyDown(KeyCode.Tab))
                            {
                                if (Input.GetKey(KeyCode.LeftShift))
                                {
                                    DesignManager.Instance.SelectPreviousGallery();
                                }
                                else
                                {
                                    DesignManager.Instance.SelectNextGallery();
                                }
                            }
                        }
                    }
                    else if (PopupManager.Instance != null && PopupManager.Instance.currentMenuPopup != null && PopupManager.Instance.currentMenuPopup.gameObject.activeInHierarchy)
                    {
                        if (MeshImporter.Instance == null || !MeshImporter.Instance.panel.activeInHierarchy)
                        {
                            // Left and right arrows scroll the module-select popup while the home
                            // camera is off and that popup is showing.
                            if (Input.GetKeyDown(KeyCode.LeftArrow)) PopupManager.Instance.ScrollModuleSelectPopup(false);
                            if (Input.GetKeyDown(KeyCode.RightArrow)) PopupManager.Instance.ScrollModuleSelectPopup(true);
                        }
                    }
                }
            }
        }

        // From here on the method runs regardless of popups. Wheel handling continues only if the
        // editor, the image editor, an imported object or the capture panel is active.
        bool importedObjectShown = MeshImporter.Instance != null && MeshImporter.Instance.CurrentObject != null;

        //validate whether its ok to do mouse scroll input for zoom
        if ((ShapeManager.Instance == null || !ShapeManager.Instance.isEditorEnabled) && ImageEditor.Instance == null &&
            !importedObjectShown && !ShapeCapture.Instance.rootPanel.activeSelf)
            return;

        //below is zoom stuff for mouse - mouse pinch is handled in OnPinch
        if (importedObjectShown || ShapeCapture.Instance.rootPanel.activeSelf || 
            ReferenceManagerSplash.Instance.editorShapesCamera && ReferenceManagerSplash.Instance.editorShapesCamera.enabled || EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled || ImageEditor.Instance != null)
        {
            //hack - on hover on newly added shape sometimes the canvas is not colliding
            if (ShapeExplorer.Instance != null && ShapeExplorer.Instance.rootObject.activeInHierarchy || LevelUpStinger.Instance.IsVisible)
                return;

            // A scroll of zero means no wheel movement this frame, and nothing further is done.
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll != 0)
            {
                // The skateboard view reacts only when the hovered UI object is on the 3DScene
                // layer. A scroll of 0.1 becomes a pinch of -250 there.
                if (EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled)
                {
                    if (UICamera.hoveredObject.layer == LayerMask.NameToLayer("3DScene"))
                    {
                        SkateboardTouchActions.Instance.OnPinchOccurred(-scroll * 2500, true);
                    }
                }
                else if (ImageEditor.Instance != null)
                {
                    // In the image editor a scroll of 0.1 becomes OnPinch(-25), which OnPinch
                    // negates and scales, so the image editor receives 25 * zoomMultiplier.
                    OnPinch(-scroll * pinchStep);
                }
                else if (importedObjectShown || ShapeCapture.Instance.rootPanel.activeSelf || ReferenceManagerSplash.Instance.editorShapesCamera.enabled) //dont really need this condition anymore
                {
                    Transform canvasItem;
                    Vector3 canvasPos;
                    // The canvas flag is raised just for the OnPinch call so it routes zoom to
                    // ShapeManager. It is then dropped, and isMFAction is cleared again so a wheel
                    // zoom does not block the next tap's selection.
                    if (ShapeManager.Instance.IsMouseOverCanvas(Input.mousePosition, out canvasItem, out canvasPos))
                    {
                        isMouse1DownOnCanvas = true;
                        OnPinch(-scroll * pinchStep);
                        isMouse1DownOnCanvas = false;
                        isMFAction = false;
                    }
                }
            }
        }

        // CameraZoom is chosen on press while Alt is held; releasing both Alt keys ends it even if
        // the button is still down.
        if (ShapeManager.Instance != null && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraZoom &&
            !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt))
        {
            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
        }

        // CameraPan works the same way with the Control keys.
        if (ShapeManager.Instance != null && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraPan &&
            !Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
        {
            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
        }
    }

    /// <summary>
    /// Decides on press what the following drag will do by setting ShapeManager's
    /// currentShapeAction from the object under the pointer. It also sets the canvas and 3D-view
    /// flags that OnDrag, OnPinch and OnMouse1Up read later.
    /// </summary>
    private void OnMouse1Down(Vector2 position, int id)
    {
        // Recorded before any early return, so Update and LastMousePosition see this press even
        // when classification is skipped.
        lastMousePos = position;
        
        isMouse1Down = true;

        // Without a ShapeManager nothing can be classified. While a gear is being adjusted the
        // current action is kept, so the press does not interrupt it.
        if (ShapeManager.Instance == null || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.AdjustGear) 
            return;

        mouseDownLocation = position;
        // Every classified press starts from None, so an action from an earlier gesture never
        // carries into this one.
        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;

        Transform canvasItem = null;
        Vector3 mousePosOnCanvas = Vector3.zero;

        // Classification happens only while the editor camera, an imported object, the capture
        // panel or the level-up stinger is active. Otherwise both press flags are cleared at the
        // end.
        if (ReferenceManagerSplash.Instance.editorShapesCamera.enabled || MeshImporter.Instance.CurrentObject != null || ShapeCapture.Instance.rootPanel.activeInHierarchy || LevelUpStinger.Instance.IsVisible)
        {
            if (ShapeManager.Instance.IsMouseOverCanvas(position, out canvasItem, out mousePosOnCanvas))
            {
                bool isMultipleTouch = Input.touchCount > 1;

                // Latches true for the rest of the touch once any press sees two or more touches;
                // Update clears it when all fingers are up.
                multipleTouchSinceTouchStarted = multipleTouchSinceTouchStarted || isMultipleTouch;

                float time = Time.time;
                // mouseDownTime is overwritten on every canvas press. A third press within 0.25 s
                // of the second therefore also counts as a double click.
                isDoubleClick = ((time - mouseDownTime) <= mouseDoubleClickThreshold);
                mouseDownTime = time;

                //double tap
                if (!isMultipleTouch && isDoubleClick)
                {
                    // Voxel designs skip the double-tap handling, and their second press is
                    // classified like any other press.
                    if (ShapeManager.Instance.GetDesign() == null || ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                    {
                        if (EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled)
                        {
                            // In the skateboard view a double tap triggers its zoom event and
                            // clears the 3D-view flag.
                            SkateboardTouchActions.Instance.ZoomEvent(true);
                            isMouse1DownOn3DView = false;
                        }
                        else
                        {
                            if (canvasItem)
                            {
                                // A double click on a rotate icon resets the 3D rotation of the
                                // first selected shape. It returns before isMFAction is cleared at
                                // the end of the method.
                                if ((canvasItem.name == "RotateIcon" || canvasItem.name == "Rotate3DIcon") && 
                                    ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                                {
                                    ShapeManager.Instance.Reset3DRotation(ShapeManager.Instance.selectedShapes[0]);
                                    isDoubleClick = false;
                                    return;
                                }
                            }

                            // Any other double click zooms, with the canvas flag raised just for
                            // the call, unless the design is voxel and the hit item is the Hitbox.
                            // With no design loaded nothing happens, yet the method still returns
                            // below.
                            if (ShapeManager.Instance.GetDesign() != null && (ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel || 
                                canvasItem == null || canvasItem.name != "Hitbox")) //for voxels dont allow zoom center for hit box 
                            {
                                isMouse1DownOnCanvas = true;
                                ShapeManager.Instance.ZoomEvent(true);
                                isMouse1DownOnCanvas = false;
                                isMFAction = false;
                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
                            }
                        }

                        isDoubleClick = false;
                        // Returning here skips classification, so the second press of a double
                        // click never starts a drag action.
                        return;
                    }
                }

                // While the level-up stinger is showing, presses only close it via its exit button
                // and never start an action.
                if (LevelUpStinger.Instance.IsVisible)
                {
                    if (canvasItem && canvasItem.name == "exit_button")
                    {
                        LevelUpStinger.Instance.Close(false);
                    }

                    return;
                }
                else
                {
                    // The mesh importer and the capture panel allow only axis rotation or a camera
                    // orbit.
                    if (MeshImporter.Instance.CurrentObject != null || ShapeCapture.Instance.rootPanel.activeInHierarchy)
                    {
                        if (canvasItem)
                        {
                            // Only rotate_x, rotate_y and rotate_z set an action here. Other names
                            // containing rotate_, such as rotate_free, leave the action at None.
                            if (canvasItem.name.Contains("rotate_"))
                            {
                                if (canvasItem && canvasItem.name == "rotate_x")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dx;
                                }
                                else if (canvasItem && canvasItem.name == "rotate_y")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dy;
                                }
                                else if (canvasItem && canvasItem.name == "rotate_z")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dz;
                                }
                            }
                            //using name contains base to recoginse bridgebase or propellerbase as an identifier
                            else if (canvasItem.name.Contains("background") || canvasItem.name.Contains("base") ||
                                canvasItem.gameObject.layer == LayerMask.NameToLayer("ImportedMesh") ||
                                ShapeCapture.Instance.rootPanel.activeSelf || ShapeCapture.Instance.rootPanel.activeSelf && canvasItem.name == "Hitbox") //pick on background, begin camera orbit operation
                            {
                                // An orbit starts only if UICamera's last hit is not on the UI
                                // layer. While the capture panel is active, this branch is taken
                                // for any hit item.
                                if (UICamera.lastHit.transform.gameObject.layer != LayerMask.NameToLayer("UI"))
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.CameraOrbit;
                            }
                            else
                            {
                                //dont do shit if its not background or any of the 3 axis
                                isMouse1DownOnCanvas = false;
                                // A press on anything else in these views starts nothing, and both
                                // flags are cleared so later pinches and release selection ignore
                                // it.
                                isMouse1DownOn3DView = false;
                            }
                        }
                        else
                        {
                            //dont do shit if its not background or any of the 3 axis
                            isMouse1DownOnCanvas = false;
                            isMouse1DownOn3DView = false;
                        }
                    }
                    else if (CompleteStepsHandler.Instance != null && CompleteStepsHandler.Instance.standardRewardPanel.activeInHierarchy)
                    {
                        // On the reward panel a press on an item whose name contains reward claims
                        // it. No drag action is set.
                        if (canvasItem && canvasItem.name.Contains("reward"))
                        {
                            ChallengeManager.Instance.RewardClicked();
                        }
                    }
                    else if (EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled)
                    {
                        // Skateboard view: the press counts as 3D-view input, so OnPinch and
                        // panning go to SkateboardTouchActions.
                        isMouse1DownOnCanvas = false;
                        isMouse1DownOn3DView = true;
                    }
                    else
                    {
                        isMouse1DownOn3DView = false;

                        if (!ShapeEditor.IsShapeEditorEnabled)
                        {
                            // During stages 26 to 29 of the shaper tutorial the press is ignored
                            // entirely. isMouse1DownOnCanvas then keeps its value, which the
                            // previous release cleared.
                            if(!(TutorialManager.Instance.currentTutorial == "shaper" && TutorialManager.Instance.tutorialStage >= 26 
                                 && TutorialManager.Instance.tutorialStage <= 29))
                            {
                                // Raised before the icon checks so that a release without a drag
                                // can still select the shape under the pointer.
                                isMouse1DownOnCanvas = true;

                                // Icons are matched by exact GameObject name in order, and the
                                // first match decides the action.
                                if (canvasItem && canvasItem.name == "RotateIcon")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate;
                                }
                                else if (canvasItem && canvasItem.name == "BendCenterIcon")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.BendCenter;
                                }
                                else if (canvasItem && canvasItem.name == "ScaleIcon")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Scale;
                                    // Called once on press, before any drag step reaches
                                    // ScaleShape.
                                    ShapeManager.Instance.SetResizeValues();
                                }
                                else if (canvasItem && canvasItem.name == "ShearIcon" && ShapeManager.Instance.selectedShapes[0].GetComponent<GFGear>() == null)
                                {
                                    // The shear icon starts a shear only when the first selected
                                    // shape has no GFGear. On a gear the same icon is handled on
                                    // release as the gear-settings toggle.
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Shear;
                                    ShapeManager.Instance.SetShearValues();
                                }
                                else if (canvasItem && canvasItem.name == "ExtrudeIcon")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Extrude;
                                }
                                else if (canvasItem && canvasItem.name == "RaiseIcon")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Raise;
                                }
                                else if (canvasItem && canvasItem.name == "Rotate3DIcon")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3D;
                                }
                                else if (canvasItem && canvasItem.name == "rotate_x")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dx;
                                }
                                else if (canvasItem && canvasItem.name == "rotate_y")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dy;
                                }
                                else if (canvasItem && canvasItem.name == "rotate_z")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dz;
                                }
                                else if (canvasItem && canvasItem.name == "rotate_free")
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Rotate3Dfree;
                                }
                                else if (canvasItem && canvasItem.name.Contains("DimensionLabel"))
                                {
                                    ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.SelectDimension;
                                }
                                //new proper way to handle attachment points - once an attachment point is selected, 
                                //the new block is attached and the attachment point is assoc with the block added
                                //also case 13946
                                else if (canvasItem && canvasItem.name == "PinSubtractor" && DesignManager.Instance.currentModule != EnuDesignType.Competition && DesignManager.Instance.ownerOfCurrentDesign)
                                {
                                    // A press on a pin starts drawing a joining rod from it. This
                                    // is only allowed outside Competition and for the design's
                                    // owner, and OnMouse1Up completes the rod if the drag ends on
                                    // another pin.
                                    GearsManager.Instance.StartDrawingJoiningRod(canvasItem.gameObject);
                                }
                                //voxels
                                else if (!ColorPicker.isEyeDropperEnabled && canvasItem && canvasItem.name == "Hitbox" && Singleton<World>.Instance.isActive && 
                                         DesignManager.Instance.currentModule != EnuDesignType.Competition && DesignManager.Instance.ownerOfCurrentDesign)
                                {
                                    // The three booleans passed to MouseActivity mean press,
                                    // release and drag in that order across this file. This call
                                    // is the press, at the screen position.
                                    Singleton<World>.Instance.modifyTerrain.MouseActivity(position, true, false, false, Vector2.zero);
                                }
                                //if we clicked on a selected shape, assure we do out move operation
                                else if (ShapeManager.Instance.selectedShapes.Count > 0 && 
                                    ShapeManager.Instance.GetDesign().designType != EnuDesignType.Curator && DesignManager.Instance.currentModule != EnuDesignType.Competition && DesignManager.Instance.ownerOfCurrentDesign)
                                {
                                    // With something selected, a press starts a Move either when
                                    // it hits a selected shape directly or when a ray through the
                                    // pointer lands inside the selection's bounds.
                                    GameObject selectedShape = ShapeManager.Instance.selectedShapes[0];

                                    if (canvasItem != null && ShapeManager.Instance.selectedShapes.Contains(canvasItem.gameObject)) //contains is not rate limitting - but its okay
                                    {
                                        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Move;
                                    }
                                    else
                                    {
                                        //raycast to see if an selected object is under cursor
                                        Vector3 pos = Vector3.zero;

                                        Camera cam = ReferenceManagerSplash.Instance.editorShapesCamera;
                                        // The test plane faces +z through the first selected
                                        // shape, or faces the camera in ThirdDimension mode. A ray
                                        // parallel to it misses, and then no Move is set.
                                        Plane plane = new Plane(Vector3.forward, selectedShape.transform.position);
                                        if (ShapeManager.Instance.mode == ShapeManager.EnuManipulationMode.ThirdDimension)
                                        {
                                            plane = new Plane(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, selectedShape.transform.position);
                                        }

                                        Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(position);

                                        float distance = 0;
                                        if (plane.Raycast(ray, out distance))
                                        {
                                            pos = ray.GetPoint(distance);
                                            if (ShapeManager.Instance.IsMouseInSelectedBound(pos))
                                            {
                                                ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Move;
                                            }
                                        }
                                    }

                                    // Stored even when no Move was chosen, so a camera operation
                                    // chosen below has a starting point too.
                                    lastMousePositionOnCanvas = mousePosOnCanvas; //update position for start of a move operation
                                }

                                //if we havent iterated through all the buttons, we may need to cam pan
                                if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.None)
                                {
                                    // Still None means no icon or shape claimed the press. A
                                    // camera operation is then chosen for a background hit,
                                    // another layer while something is selected, an empty hit,
                                    // Hero designs, Competition, a non-owner, an active completed
                                    // rotation, or a selected voxel camera when not pressing on a
                                    // selected voxel.
                                    if ((canvasItem && (canvasItem.tag == "BackGround")  || (canvasItem && canvasItem.tag == "Layer" && ShapeManager.Instance.selectedShapes.Count > 0)) ||
                                        canvasItem == null || 
                                        (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero) ||
                                        DesignManager.Instance.currentModule == EnuDesignType.Competition ||
                                        !DesignManager.Instance.ownerOfCurrentDesign || DesignManager.Instance.completeRotationActive ||
                                        (Singleton<World>.Instance.isActive && ReferenceManagerStart.Instance.selectableCamera.isSelected && !Singleton<World>.Instance.modifyTerrain.mouseDownOnSelectedVoxel))//background or another layer's background clicked if something selected or nothing at all so camera rotate instead of shape move
                                    {
                                        // The modifier held at press time picks the camera
                                        // operation: Control pans, Alt zooms, and otherwise the
                                        // camera orbits. Update drops pan or zoom once its key is
                                        // released.
                                        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                                        {
                                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.CameraPan;
                                        }
                                        else if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                                        {
                                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.CameraZoom;
                                        }
                                        else
                                        {
                                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.CameraOrbit;
                                        }

                                        lastMousePositionOnCanvas = mousePosOnCanvas;
                                    }
                                    else if (ShapeManager.Instance.selectedShapes.Count == 0)
                                    {
                                        // With nothing selected, a press on a shape drags it right
                                        // away. Its whole group comes with it if it has a
                                        // groupUID, and the dragged shapes are collected in
                                        // unselectedObjectsMoving, which is cleared first.
                                        GameObject shape = ShapeManager.Instance.FindMouseHoveredShape(position);

                                        ShapeManager.Instance.unselectedObjectsMoving.Clear();

                                        if(shape != null)
                                        {
                                            string groupUID = shape.GetComponent<ViewShape>().dataModelShape.modelBase.groupUID;

                                            // When groupUID differs from string.Empty, every shape
                                            // in ShapeManager.shapes with the same groupUID, the
                                            // pressed one included, is marked Selected and added.
                                            // Otherwise only the pressed shape is added.
                                            if (groupUID != string.Empty)
                                            {
                                                foreach (GameObject thatShape in ShapeManager.Instance.shapes)
                                                {
                                                    ViewShape vShape = thatShape.GetComponent<ViewShape>();
                                                    if (vShape.dataModelShape.modelBase.groupUID == groupUID)
                                                    {
                                                        vShape.Selected = true;
                                                        ShapeManager.Instance.unselectedObjectsMoving.Add(thatShape);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                ShapeManager.Instance.unselectedObjectsMoving.Add(shape);
                                            }

                                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Move;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                //dont do shit if its not background or any of the 3 axis
                isMouse1DownOnCanvas = false;
                isMouse1DownOn3DView = false;
            }
        }
        else
        {
            //dont do shit if its not background or any of the 3 axis
            isMouse1DownOnCanvas = false;
            isMouse1DownOn3DView = false;
        }

        // Reached by every press that did not return early. Clearing it here means a pinch only
        // blocks selection for the gesture in which it happened.
        isMFAction = false;
    }

    /// <summary>
    /// Finishes a gesture. It handles eyedropper sampling, icon taps, joining-rod completion, voxel
    /// release, minimum shape size and tap selection. It then commits or cancels the current
    /// action.
    /// </summary>
    private void OnMouse1Up(Vector2 position, int id)
    {
        isMouse1Down = false;

        if(ColorPicker.isEyeDropperEnabled)
        {
            // With the eyedropper on, the release samples a colour at the pointer and does nothing
            // else.
            StartCoroutine(ColorPicker.GetColorSample(position));
            return;
        }

        // Taps on the canvas have no meaning while the shape editor is open or the main editor is
        // off.
        if (ShapeEditor.IsShapeEditorEnabled || ShapeManager.Instance == null || !ShapeManager.Instance.isEditorEnabled)
            return;

        // Maker3D cleanup on every release: particles stop, pin highlights are cleared, rods left
        // unstable are deleted, pending bone rotations are written, and a completed rotation
        // resumes.
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            ShapeManager.Instance.StopParticle();

            GearsManager.Instance.TogglePinholeHighlight(false, null); //a cloned rod may have taken up its status

            GearsManager.Instance.DeleteAnyUnstableJoiningRods(); //case 12596

            if (Controller.Instance.GetAvatar() != null && DesignManager.Instance.currentModule != EnuDesignType.Competition && 
                DesignManager.Instance.ownerOfCurrentDesign && Controller.Instance.characterPoser.needsBoneRotationUpdate)
            {
                Controller.Instance.characterPoser.UpdateBoneRotationValues();
            }

            if (DesignManager.Instance.completeRotationActive)
            {
                DesignManager.Instance.ResumeCompletedRotation();
            }
        }

        // Stays false unless the pointer was over the canvas, so the voxel release below runs only
        // when the canvas path did not already send one.
        bool handledOnCanvas = false;

        // The same IsMouseOverCanvas hit test as the press is repeated at the release point, so
        // the release acts on whatever is under the pointer now.
        if (ReferenceManagerSplash.Instance.editorShapesCamera.enabled || LevelUpStinger.Instance.IsVisible || ShapeExplorer.Instance.luckyDipPanel.activeInHierarchy)
        {
            Transform canvasItem;
            Vector3 mousePosOnCanvas;
            if (ShapeManager.Instance.IsMouseOverCanvas(position, out canvasItem, out mousePosOnCanvas))
            {
                // Icon taps count only when no drag has started, so ending a drag over an icon
                // does not trigger it.
                if (!isDragStarted)
                {
                    if (canvasItem && canvasItem.name == "MenuIcon")
                    {
                        // A locked tutorial menu returns from the whole handler, so none of the
                        // later release steps run for this release.
                        if (TutorialManager.Instance != null && TutorialManager.Instance.IsShaperManipMenuLocked())
                            return;

                        ShapeManager.Instance.ToggleMenu();
                    }
                    else if (canvasItem && canvasItem.name == "MenuBooleanIcon")
                    {
                        ShapeManager.Instance.ToggleMenuBoolean();
                    }
                    else if (canvasItem && canvasItem.name == "BoneTarget")
                    {
                        Controller.Instance.characterPoser.SelectBone(canvasItem.gameObject);
                    }
                    else if (canvasItem && canvasItem.name == "DeleteIcon")
                    {
                        // Outside voxel designs, deleting sets anyActionMade so ActionComplete
                        // runs at the end of this method. Voxel designs delete through the terrain
                        // modifier under a Delete action.
                        if (ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
                            ShapeManager.Instance.anyActionMade = true;
                            ShapeManager.Instance.DeleteShape(true, false);
                        }
                        else
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Delete;
                            Singleton<World>.Instance.modifyTerrain.DeleteShape();
                        }
                    }
                    else if (canvasItem && canvasItem.name == "ShearIcon" && ShapeManager.Instance.selectedShapes[0].GetComponent<GFGear>() != null)
                    {
                        // Flips the gear panel to the opposite of what gearSettingsShowing
                        // reports.
                        GearsManager.Instance.UpdateGearPanel(!GearsManager.Instance.gearSettingsShowing);
                        // A tap on the gear settings icon is a UI action: the gear stays selected.
                        ShapeManager.Instance.uiActionMade = true;
                    }
                    else if (canvasItem && canvasItem.name == "BendIcon")
                    {
                        ShapeManager.Instance.ToggleBendMode();
                    }
                    else if (canvasItem && canvasItem.name == "IntersectIcon")
                    {
                        ShapeManager.Instance.ToggleIntersectMode();
                    }
                    else if (canvasItem && canvasItem.name == "SubtractIcon")
                    {
                        ShapeManager.Instance.ToggleSubtractMode();
                    }
                    else if (canvasItem && canvasItem.name == "CaptureIcon")
                    {
                        ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Capture;
                        Singleton<World>.Instance.modifyTerrain.CaptureShape();
                    }
                    else if (canvasItem && canvasItem.name == "ApplyBooleanIcon")
                    {
                        ShapeManager.Instance.ApplyOrIgnoreBoolean();
                    }
                    else if (canvasItem && canvasItem.name == "SnappingIcon")
                    {
                        ShapeManager.Instance.ToggleSnapping();
                    }
                    else if (canvasItem && canvasItem.name == "FlipIcon")
                    {
                        if (ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                        {
                            ShapeManager.Instance.FlipShape();
                        }
                        else
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Flip;
                            Singleton<World>.Instance.modifyTerrain.FlipShape();
                        }
                    }
                    else if (canvasItem && canvasItem.name == "RaiseIcon")
                    {
                        if (HelpManager.Instance.helping)
                        {
                            HelpManager.Instance.PlayMovie("Raise");
                        }
                        else if (ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                        {
                            ShapeManager.Instance.ResetRaise(true);
                        }
                        else
                        {
                            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.Raise;
                            Singleton<World>.Instance.modifyTerrain.ResetRaise();
                        }
                    }
                    else if (canvasItem && (canvasItem.name.Contains("DimensionLabel")) || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.SelectDimension)
                    {
                        // Because && binds tighter than ||, this branch also runs for any release
                        // while the action is SelectDimension, even with no item hit. It marks the
                        // release as a UI action so it does not select.
                        ShapeManager.Instance.uiActionMade = true;
                    }
                    else if (canvasItem && canvasItem.name == "AttachmentPoint")
                    {
                        // Attachment points are picked by tap, with the hit transform passed
                        // straight to ShapeManager.
                        ShapeManager.Instance.SelectAttachmentPoint(canvasItem);
                    }
                    //case background tray panel then unselect it - this is specifically for avatar bone stuff - we can take off anything else to a common last undo mouse down on bg
                    else if ((canvasItem && canvasItem.tag == "BackGround") || canvasItem == null)
                    {
                        // A background or empty release only deselects bones in an avatar design's
                        // bones mode. In other designs, selection happens in the block below.
                        if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Avatar && Controller.Instance.currentMode == "bones")
                        {
                            Controller.Instance.characterPoser.DeselectBones();
                        }
                    }
                    else if (canvasItem && canvasItem.name.Contains("DuplicateIcon"))
                    {
                        // Duplicates through ShapeManager or the voxel terrain and marks a UI
                        // action, so the tap does not also change selection.
                        if (ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                        {
                            ShapeManager.Instance.DuplicateLayers();
                        }
                        else
                        {
                            Singleton<World>.Instance.modifyTerrain.DuplicateShape();
                        }

                        ShapeManager.Instance.uiActionMade = true;
                    }
                    else if (canvasItem && canvasItem.name.Contains("GroupIcon"))
                    {
                        ShapeManager.Instance.ToggleGrouping();
                        ShapeManager.Instance.uiActionMade = true;
                    }
                    else if (canvasItem && (canvasItem.name.Contains("RotateIcon") || canvasItem.name.Contains("Rotate3D") || canvasItem.name.Contains("rotate_")))
                    {
                        // Matches rotate names by substring, so RotateIcon, Rotate3DIcon and every
                        // rotate_ handle land here. In help mode a movie plays; otherwise
                        // non-voxel designs toggle the rotation handles.
                        if (HelpManager.Instance.helping)
                        {
                            HelpManager.Instance.PlayMovie("Rotate");
                        }
                        else if (ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                        {
                            ShapeManager.Instance.ToggleRotationHandles();
                        }

                        ShapeManager.Instance.uiActionMade = true;

                    }
                    else if (canvasItem && (canvasItem.name.Contains("ScaleIcon")))
                    {
                        if (HelpManager.Instance.helping)
                        {
                            HelpManager.Instance.PlayMovie("Scale");
                        }
                        else if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Shaper || ShapeManager.Instance.GetDesign().designType == EnuDesignType.ToyDesigner)
                        {
                            // Only Shaper and ToyDesigner designs toggle the locked scale ratio.
                            // The returned state picks which localized message is shown.
                            bool enabled = ShapeManager.Instance.ToggleOptionScale();

                            if (enabled)
                            {
                                ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenScaleRatioLocked"), string.Empty);
                            }
                            else
                            {
                                ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenScaleRatioUnlocked"), string.Empty);
                            }
                        }

                        ShapeManager.Instance.uiActionMade = true;
                    }
                    else if (canvasItem && canvasItem.name == "luckydipmachine")
                    {
                        // A tap on the lucky-dip machine uses it through ShapeExplorer.
                        ShapeExplorer.Instance.UseLuckyDip();
                    }
                    //case background panel then show message telling user how to use the manip controls
                    else if ((canvasItem && canvasItem.tag == "ManipulationControls"))
                    {
                        // Catches any other manipulation control that was tapped and not dragged.
                        // For example a ShearIcon on a shape without a gear reaches here, and
                        // unless help mode plays its movie the user is told to drag.
                        bool show = true;
                        if (HelpManager.Instance.helping)
                        {
                            switch (canvasItem.name)
                            {
                                case "RotateIcon":
                                    HelpManager.Instance.PlayMovie("Rotate");
                                    show = false;
                                    break;
                                case "ShearIcon":
                                    HelpManager.Instance.PlayMovie("Shear");
                                    show = false;
                                    break;
                                case "ScaleIcon":
                                    HelpManager.Instance.PlayMovie("Scale");
                                    show = false;
                                    break;
                                case "ExtrudeIcon":
                                    HelpManager.Instance.PlayMovie("Extrude");
                                    show = false;
                                    break;
                            }
                        }
                        if (show)
                        {
                            // The literal is the fallback text; in Maker3D the localized
                            // EditorScreenDragNotTap text replaces it.
                            string message = "Please drag instead of tapping";
                            if (SocialManager.Instance.application == EnuApplication.Maker3D)
                            {
                                message = LanguageManager.Instance.GetTextValue("EditorScreenDragNotTap");
                            }

                            ShapeManager.Instance.ShowMessageAtTop(message, string.Empty);
                        }

                        ShapeManager.Instance.uiActionMade = true;
                    }
                }
                else if (isDragStarted && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.DrawJoiningRod)
                {
                    // When a rod drag ends, the highlight is cleared. The rod is built only if the
                    // release lands on a pin that differs from the one where it started.
                    GearsManager.Instance.TogglePinholeHighlight(false, null);

                    if (canvasItem && canvasItem.name == "PinSubtractor" && GearsManager.Instance.pinStart != null && GearsManager.Instance.pinStart != canvasItem.gameObject)
                    {
                        GearsManager.Instance.pinEnd = canvasItem.gameObject;
                        GearsManager.Instance.DrawJoiningRod();
                    }
                }
                else if (canvasItem && canvasItem.tag == "ManipulationControls")
                {
                    // A drag that ends on a manipulation control is marked as a UI action so the
                    // release does not select what lies beneath.
                    ShapeManager.Instance.uiActionMade = true;
                }

                //if voxels is possible, do such operation
                if (!ColorPicker.isEyeDropperEnabled && Singleton<World>.Instance && Singleton<World>.Instance.isActive && 
                    DesignManager.Instance.currentModule != EnuDesignType.Competition && DesignManager.Instance.ownerOfCurrentDesign)
                    Singleton<World>.Instance.modifyTerrain.MouseActivity(position, false, true, false, Vector2.zero);

                // Set even when no icon matched, because the release was over the canvas.
                handledOnCanvas = true;
            }
        }
        // case light brush mode of a single voxel
        if (!handledOnCanvas && !ColorPicker.isEyeDropperEnabled && Singleton<World>.Instance && Singleton<World>.Instance.isActive && 
            DesignManager.Instance.currentModule != EnuDesignType.Competition && DesignManager.Instance.ownerOfCurrentDesign && 
            Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().EditingVoxels != null)
        {
            // Off the canvas, a voxel release is still sent while the current voxel frame has
            // editing voxels, so a single-voxel brush stroke finishes.
            Singleton<World>.Instance.modifyTerrain.MouseActivity(position, false, true, false, Vector2.zero);
        }

        if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
        {
            //shot up scale and shear to update their side values on every file time a drag operation is made
            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale ||
                ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Shear)
            {
                // currentShapeAction still holds the action set on press, so a scale or shear
                // gesture ends by enforcing a minimum size on the selected shapes.
                ShapeManager.Instance.AssureMinimalShapeSize(ShapeManager.Instance.selectedShapes);
            }
        }

        //select whats under mouse - this will assure right click helps you select uinder mouse position
        if (isMouse1DownOnCanvas && !ShapeManager.Instance.anyActionMade && !ShapeManager.Instance.uiActionMade && !isMFAction && 
            !isDragStarted && Input.touchCount < 2 && DesignManager.Instance.ownerOfCurrentDesign)
        {
            // Tap selection needs all of these: the press landed on the canvas, no action or UI
            // action was made, no pinch or pan, no drag, fewer than two touches, and the user owns
            // the design. A Shaper category panel left open is closed first.
            if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Shaper && ShapePanelManager.Instance.categoryRootPanel.activeSelf)
            {
                ShapePanelManager.Instance.CloseCategoryPanel();
            }

            // Holding the left Shift key switches multi-selection on before selecting. Nothing
            // here switches it off.
            bool multiSelection = Input.GetKey(KeyCode.LeftShift) ? true : false;

            //if you touch down on the panel, the multi selection always gets switched on
            if (multiSelection)
            {
                EventDelegatemanager.toggleMultiSelection(multiSelection);
            }

            // Selects at the release position, which can differ slightly from the press within the
            // tap radius.
            ShapeManager.Instance.SelectShapeAtPosition(position);
        }

        // Always cleared on release, so the next gesture starts off the canvas until a press sets
        // it again.
        isMouse1DownOnCanvas = false;

        // A gesture that changed shapes is committed through ActionComplete. Otherwise a camera
        // pan or zoom is cancelled, and its multi-finger flags are cleared too.
        if (ShapeManager.Instance.anyActionMade)
            ShapeManager.Instance.ActionComplete();
        else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraPan || ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraZoom)
        {
            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
            isMouse3DownOnCanvas = false;
            isDragMFStarted = false;
        }

        // Reset on every release that gets this far, so a UI tap only protects selection for its
        // own gesture.
        ShapeManager.Instance.uiActionMade = false;
    }

    /// <summary>
    /// A third-button press only records the pointer and marks where the press landed. Panning
    /// happens in OnDrag and OnDragMF.
    /// </summary>
    private void OnMouse3Down(Vector2 mousePos)
    {
        lastMousePos = mousePos;

        // The canvas flag is set only if the pointer is over the editor canvas while the editor
        // camera or the importer panel is active.
        if (ReferenceManagerSplash.Instance.editorShapesCamera.enabled || MeshImporter.Instance.panel.activeInHierarchy)
        {
            Transform canvasItem;
            Vector3 mousePosOnCanvas;
            if (ShapeManager.Instance.IsMouseOverCanvas(mousePos, out canvasItem, out mousePosOnCanvas))
            {
                isMouse3DownOn3DView = false;
                isMouse3DownOnCanvas = true;
            }
        }
        else if (EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled)
        {
            // In the skateboard view the press counts only when the hovered UI object is on the
            // 3DScene layer.
            if (UICamera.hoveredObject.layer == LayerMask.NameToLayer("3DScene"))
            {
                isMouse3DownOnCanvas = false;
                isMouse3DownOn3DView = true;
            }
        }
    }

    private void OnMouse3Up(Vector2 mousePos)
    {
        // Releasing the third button clears both landing flags and the multi-finger flag, so later
        // single drags are not redirected to panning.
        isMouse3DownOnCanvas = false;
        isMouse3DownOn3DView = false;
        isDragMFStarted = false;
    }

    /// <summary>
    /// Applies one drag step. startPos and endPos are computed from the current and previous screen
    /// positions, and the pair is passed to the handler for currentShapeAction, the voxel terrain
    /// or a camera orbit.
    /// </summary>
    private void OnDrag(Vector2 position, Vector2 previousPosition, int id, int fingerCount)
    {
        float sqrMag = (position - previousPosition).sqrMagnitude;
        // A step longer than 1000 pixels (squared length over 1,000,000) or a NaN length is
        // dropped before any state changes.
        if (sqrMag > 1000000 || float.IsNaN(sqrMag))
        {
            Debug.LogWarning("ignoring OnDrag - deltaSqrMagnitude " + sqrMag);
            return;
        }

        // Recorded before the early returns, so Update's hold check sees the drift even when the
        // drag itself is ignored.
        lastMousePos = position;

        if(ColorPicker.isEyeDropperEnabled)
        {
            // With the eyedropper on, dragging only refreshes its zoomed preview.
            StartCoroutine(ColorPicker.Instance.UpdateZoomedTexture(position));
            return;
        }

        // Because && binds tighter than ||, this returns when there is no image editor and either
        // ShapeManager is missing or the editor is off with the importer panel present but
        // inactive.
        if ((ShapeManager.Instance == null || !ShapeManager.Instance.isEditorEnabled && MeshImporter.Instance.panel &&
             !MeshImporter.Instance.panel.activeSelf) && ImageEditor.Instance == null)
            return;

        // Third-button drags, drags with more than one finger and CameraPan drags are all turned
        // into panning. The missing-ShapeManager case is also routed there.
        if (isMouse3DownOnCanvas || isMouse3DownOn3DView || fingerCount > 1 || ShapeManager.Instance == null || (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraPan))
        {
            OnDragMF(position, previousPosition, id); //orbit and pan around
            return;
        }
        else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraZoom)
        {
            //dip for future zoom - pinch
            Vector3 pinchVector = position - previousPosition;
            // Zoom follows whichever axis moved more. A step of (10,-3) gives OnPinch(-10), and a
            // step of (2,8) gives OnPinch(-8).
            if (Mathf.Abs(pinchVector.x) > Mathf.Abs(pinchVector.y))
            {
                OnPinch(-pinchVector.x); //drag up/back pulls closer. Dont run ratio; that just for zoom        
            }
            else
            {
                OnPinch(-pinchVector.y); //drag up/back pulls closer. Dont run ratio; that just for zoom        
            }
            return;
        }
        
        // While a multi-finger gesture is running, or with more than one touch down,
        // single-pointer shape edits are held off.
        if (isDragMFStarted || Input.touchCount > 1)
            return;

        Vector2 delta = position - previousPosition;
        // A step with no movement changes nothing and is skipped.
        if (delta.sqrMagnitude < Mathf.Epsilon)
        {
            return;
        }

        if (!isDragStarted)
        {
            // Until a drag has started, steps within five pixels of the press point are ignored,
            // so small jitter during a tap does not move shapes.
            if ((mouseDownLocation - position).sqrMagnitude < MAX_DRAG_THRESHOLD_FOR_TAP * MAX_DRAG_THRESHOLD_FOR_TAP)
                return;
        }

        if (ShapeEditor.IsShapeEditorEnabled)
            return;

        //code for moving/ resizing shapes by \dragging follows
        Vector3 startPos = Vector3.zero;
        Vector3 endPos = Vector3.zero;
        // Becomes true only when both rays hit the chosen plane; every shape operation below
        // depends on it.
        bool worldPointCalculated = false;

        bool meshImporterAvatarCheck = MeshImporter.Instance.panel.activeSelf && MeshImporter.Instance.CurrentObject != null;
        // Avatar editing counts only when no imported object is showing in the mesh importer.
        bool validEditorAvatarCheck = !meshImporterAvatarCheck && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Avatar;
        Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(position);
        Ray previousRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(previousPosition);

        if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dx ||
            ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dy ||
            ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dz ||
            ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dfree) 
        {

            //@HACK - for avatar and mesh importer, ray doesnt hit the plane, for mesh imported overall rot is -25 degrees, so that messes up ray with an offset
            if (ShapeManager.Instance.selectedShapes.Count > 0 || validEditorAvatarCheck || meshImporterAvatarCheck)
            {
                //@HACK - avatar uses another camera as pivot that is positioned at bone - to properly interact with avatar, it too should point its orbitCam at it
                Camera cam = meshImporterAvatarCheck ? MeshImporter.Instance.modelCamera : ReferenceManagerSplash.Instance.editorShapesCamera;
                // The rotation pivot is the imported object, the current avatar bone or the first
                // selected shape, and the camera is the model camera or the editor camera to
                // match.
                GameObject selectedShape = meshImporterAvatarCheck ? MeshImporter.Instance.CurrentObject : validEditorAvatarCheck ? Controller.Instance.characterPoser.CurrentBone : ShapeManager.Instance.selectedShapes[0];

                if (selectedShape != null)
                {
                    // A camera-facing plane through the pivot keeps both points at the pivot's
                    // depth, so only on-screen motion affects the rotation.
                    Plane plane = new Plane(cam.transform.forward, selectedShape.transform.position);

                    float distance = 0;
                    float previousDistance = 0;
                    if (plane.Raycast(ray, out distance) && plane.Raycast(previousRay, out previousDistance))
                    {
                        // startPos comes from the current ray and endPos from the previous one,
                        // and every operation below receives them in that order.
                        startPos = ray.GetPoint(distance);
                        endPos = previousRay.GetPoint(previousDistance);
                        worldPointCalculated = true;
                    }
                }
            }
        }
        else
        {
            // Default plane faces +z through (0, 0, 1.9). In ThirdDimension mode it faces the
            // camera through the same point.
            Plane plane = new Plane(Vector3.forward, new Vector3(0, 0, 1.9f));

            //for first dimension, drag won't make shape go forward or backward along z axis
            if (ShapeManager.Instance.mode == ShapeManager.EnuManipulationMode.ThirdDimension)
            {
                plane = new Plane(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, new Vector3(0, 0, 1.9f));
            }
            else
            {
                //in 2D mode, get shape z and take that as reference plane, so drag operation is relative
                if (ShapeManager.Instance.selectedShapes.Count > 0)
                {
                    GameObject selectedShape = ShapeManager.Instance.selectedShapes[0];
                    ViewShape vs = selectedShape.GetComponent<ViewShape>();

                    if (vs != null && vs.meshForCollision != null)
                    {
                        // The plane is built from the shape's forward axis and a distance value
                        // computed from the centre of the back face of its collision bounds,
                        // transformed to world space.
                        Bounds b = vs.meshForCollision.bounds;

                        Vector3 backWorldPoint;
                        backWorldPoint = selectedShape.transform.localToWorldMatrix.MultiplyPoint(b.center + new Vector3(0, 0, b.extents.z));

                        plane = new Plane(vs.transform.forward, Vector3.Dot(vs.transform.forward, backWorldPoint));
                    }
                }
                else //this is the tmp fix for new add where ship is added, but panel is still open so user drags - happens sometimes
                {
                    //transform.position.z - camera is usually in front of design
                    float cameraZCheck = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position.z < 0 ? 1 : -1;
                    // With nothing selected, the z direction of both rays is forced toward the
                    // design side. A camera at z = -10 gives a factor of 1, so both rays point
                    // toward +z.
                    ray.direction = new Vector3(ray.direction.x, ray.direction.y, cameraZCheck * Mathf.Abs(ray.direction.z));
                    previousRay.direction = new Vector3(previousRay.direction.x, previousRay.direction.y, cameraZCheck * Mathf.Abs(previousRay.direction.z));
                }
            }

            float distance = 0;
            float previousDistance = 0;
            if (plane.Raycast(ray, out distance) && plane.Raycast(previousRay, out previousDistance))
            {
                startPos = ray.GetPoint(distance);
                endPos = previousRay.GetPoint(previousDistance);
                worldPointCalculated = true;
            }
            else //if we miss the shape plane, fire in the very least default design z
            {
                // If the first plane missed, a camera-facing plane through (0, 0, 1.9) is tried so
                // the drag still gets world points.
                Plane defaultDesignPlane = new Plane(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, new Vector3(0, 0, 1.9f));

                if (defaultDesignPlane.Raycast(ray, out distance) && defaultDesignPlane.Raycast(previousRay, out previousDistance))
                {
                    startPos = ray.GetPoint(distance);
                    endPos = previousRay.GetPoint(previousDistance);
                    worldPointCalculated = true;
                }
            }

            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.DrawJoiningRod && GearsManager.Instance.inProgressRod != null)
            {
                // While drawing a joining rod, the rod's loose end follows the current world point
                // and its mesh is rebuilt every step.
                GearsManager.Instance.inProgressRod.fingerPosition = startPos;
                GearsManager.Instance.inProgressRod.RefreshMesh();
            }
        }

        // A camera orbit counts as a drag at once, without the threshold wait that shape actions
        // use.
        if (!isDragStarted && ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit)
            isDragStarted = true;

        //if voxels is possible, do such operation
        if (!ColorPicker.isEyeDropperEnabled && Singleton<World>.Instance && Singleton<World>.Instance.isActive && 
            DesignManager.Instance.currentModule != EnuDesignType.Competition && DesignManager.Instance.ownerOfCurrentDesign)
            Singleton<World>.Instance.modifyTerrain.MouseActivity(position, false, false, true, previousPosition);

        // The voxel drag above is sent whether or not the ray hit. Everything below needs both
        // world points.
        if (worldPointCalculated)
        {
            if (ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.None && 
                ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraOrbit && !isDragStarted)
            {
                // The first step beyond five pixels from the press starts the drag and records one
                // undo entry for the selection. The entry is skipped while the importer panel is
                // active, so later steps of the same drag add nothing.
                if ((mouseDownLocation - position).sqrMagnitude > MAX_DRAG_THRESHOLD_FOR_TAP * MAX_DRAG_THRESHOLD_FOR_TAP)
                {
                    isDragStarted = true;

                    if(MeshImporter.Instance.panel != null && !(MeshImporter.Instance.panel.activeSelf))
                        ShapeManager.Instance.AddSelectedAndChildrenToUndo(EnuUndoRedoType.Move);
                }
            }

            if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Move)
            {
                // The left Shift key lets the move apply to the whole multi-selection.
                bool multiSelection = Input.GetKey(KeyCode.LeftShift) ? true : false;

                ShapeManager.Instance.MoveShape(startPos, endPos, multiSelection);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Scale)
            {
                if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    Singleton<World>.Instance.modifyTerrain.ScaleShape(startPos, endPos);
                }
                else
                {
                    // For non-voxel shapes the left Shift key locks the aspect ratio and the left
                    // Control key locks the ratio position.
                    bool lockRatio = Input.GetKey(KeyCode.LeftShift) ? true : false;
                    bool lockRatioPosition = Input.GetKey(KeyCode.LeftControl) ? true : false;

                    ShapeManager.Instance.ScaleShape(startPos, endPos, lockRatio, lockRatioPosition, -1, string.Empty, false);
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate)
            {
                if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    Singleton<World>.Instance.modifyTerrain.RotateShape(startPos, endPos, Vector3.forward);
                }
                else
                {
                    ShapeManager.Instance.RotateShape(startPos, endPos);
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.BendCenter)
            {
                ShapeManager.Instance.AdjustBendCenter(startPos, endPos);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Shear)
            {
                ShapeManager.Instance.ShearShape(startPos, endPos);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Extrude)
            {
                if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    Singleton<World>.Instance.modifyTerrain.ExtrudeShape(startPos, endPos);
                }
                else
                {
                    ShapeManager.Instance.ExtrudeShape(startPos, endPos, -1, null);
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Raise)
            {
                if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    Singleton<World>.Instance.modifyTerrain.RaiseShape(startPos, endPos);
                }
                else
                {
                    ShapeManager.Instance.RaiseShape(startPos, endPos);
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3D)
            {
                if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    Vector3 normal = new Vector3(0, 1, 0);

                    // Voxel 3D rotation turns about the world axis matching the camera's view. A
                    // camera forward of (0.8, 0.1, 0.6) gives right 0.8 against up 0.1, so the x
                    // axis is used; otherwise the y axis is kept.
                    float right = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, Vector3.right);
                    float up = Vector3.Dot(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, Vector3.up);
                    if (Mathf.Abs(right) > Mathf.Abs(up))
                    {
                        normal = new Vector3(1, 0, 0);
                    }
                    Singleton<World>.Instance.modifyTerrain.RotateShape(startPos, endPos, normal);
                }
                else
                {
                    // Vector3.one with true is the free 3D rotation. The per-axis handles below
                    // pass a single unit axis with false.
                    ShapeManager.Instance.RotateShape3D(startPos, endPos, Vector3.one, true);
                }
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dx)
            {
                ShapeManager.Instance.RotateShape3D(startPos, endPos, Vector3.right, false);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dy)
            {
                ShapeManager.Instance.RotateShape3D(startPos, endPos, Vector3.up, false);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dz)
            {
                ShapeManager.Instance.RotateShape3D(startPos, endPos, Vector3.forward, false);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.Rotate3Dfree)
            {
                ShapeManager.Instance.RotateShape3D(startPos, endPos, Vector3.one, false);
            }
            else if (ShapeManager.Instance.currentShapeAction == ShapeManager.ShapeActionType.CameraOrbit && SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                // Orbiting uses the raw screen delta, not the world points. It turns the importer,
                // capture or editor camera, and the editor camera stays still while the tutorial
                // locks camera movement.
                if (MeshImporter.Instance.CurrentObject != null)
                {
                    MeshImporter.Instance.modelCamera.GetComponent<CameraOrbit>().DoOrbit(delta);
                }
                else if (ShapeCapture.Instance.rootPanel.activeSelf)
                {
                    ShapeCapture.Instance.CurrentCamera.GetComponent<CameraOrbit>().DoOrbit(delta);
                }
                else
                {
                    if (TutorialManager.Instance.IsCameraMovementLocked())
                        return;

                    ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().DoOrbit(delta);
                }
            }
        }
    }

    /// <summary>
    /// Handles two-finger and third-button drags. The image editor always gets the screen delta;
    /// when the editor or importer is in use, the world-space shift between the two points is
    /// turned into a camera pan.
    /// </summary>
    private void OnDragMF(Vector2 position, Vector2 previousPosition, int id)
    {
        if (ImageEditor.Instance != null)
        {
            // Forwarded before the editor check, so image-editor dragging works even when the
            // shape editor is off.
            ImageEditor.Instance.OnBackgroundDragged(null, position - previousPosition);
        }

        if (ShapeManager.Instance == null || (!ShapeManager.Instance.isEditorEnabled && MeshImporter.Instance.CurrentObject == null))
            return;

        // Set on every accepted step. It stops OnDrag from applying single-pointer edits until
        // OnDragMFEnd, OnMouse3Up or a pan-ending release clears it.
        isDragMFStarted = true;

        Vector3 delta = Vector3.zero;

        // Mouse drags report zero touches and two-finger drags report two, and both are accepted.
        // With three or more fingers nothing happens.
        if (Input.touchCount <= 2)
        {
            // Re-derived from whichever camera is active, so OnPanAround knows which view to pan
            // even when no third-button press came first.
            isMouse3DownOnCanvas = ReferenceManagerSplash.Instance.editorShapesCamera.enabled || MeshImporter.Instance.CurrentObject != null;
            isMouse3DownOn3DView = EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled;

            //code for moving/ resizing shapes by \dragging follows
            Vector3 startPos = Vector3.zero;
            Vector3 endPos = Vector3.zero;

            Ray ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(position);
            Ray previousRay = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(previousPosition);

            // By default the plane faces the editor camera through (0, 0, 1.9). The importer and
            // capture views use their own camera, with the plane through the origin.
            Plane plane = new Plane(ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward, new Vector3(0, 0, 1.9f));

            if (MeshImporter.Instance.CurrentObject != null)
            {
                ray = MeshImporter.Instance.modelCamera.ScreenPointToRay(position);
                previousRay = MeshImporter.Instance.modelCamera.ScreenPointToRay(previousPosition);
                plane = new Plane(MeshImporter.Instance.modelCamera.transform.forward, Vector3.zero);
            }
            else if (ShapeCapture.Instance.rootPanel.activeSelf)
            {
                ray = ShapeCapture.Instance.CurrentCamera.ScreenPointToRay(position);
                previousRay = ShapeCapture.Instance.CurrentCamera.ScreenPointToRay(previousPosition);
                plane = new Plane(ShapeCapture.Instance.CurrentCamera.transform.forward, Vector3.zero);
            }

            float distance = 0;
            float previousDistance = 0;
            // If either ray misses, both points stay at zero and the pan shift is zero.
            if (plane.Raycast(ray, out distance) && plane.Raycast(previousRay, out previousDistance))
            {
                startPos = ray.GetPoint(distance);
                endPos = previousRay.GetPoint(previousDistance);
            }

            // The shift is the previous point minus the current one, divided by 3. A current point
            // of (1,0,0) and a previous point of (0.4,0,0) give (-0.2,0,0).
            OnPanAround((endPos - startPos) / 3.0f);
        }
    }

    /// <summary>
    /// Shared zoom entry for real pinches, wheel scrolls and Alt-drag zooming, routed to the image
    /// editor, the shape editor or the skateboard view.
    /// </summary>
    private void OnPinch(float val)
    {
        if(ImageEditor.Instance != null)
        {
            // The image editor receives the value negated and scaled, and no other zoom target is
            // touched.
            ImageEditor.Instance.OnPinchOccurred(- val * zoomMultiplier, true);
            return;
        }

        // Any action other than CameraZoom is cancelled, so a pinch in the middle of a gesture
        // stops shape edits. Alt-drag zoom keeps its action while it feeds this method.
        if (ShapeManager.Instance != null && ShapeManager.Instance.currentShapeAction != ShapeManager.ShapeActionType.CameraZoom)
        {
            ShapeManager.Instance.currentShapeAction = ShapeManager.ShapeActionType.None;
        }

        //@HACK - cases for mesh importer showing?
        if (isMouse1DownOnCanvas || MeshImporter.Instance.CurrentObject != null || ShapeCapture.Instance.rootPanel.activeInHierarchy)
        {
            if (ShapeManager.Instance != null)
            {
                // ShapeManager gets the raw value with zoomMultiplier, and voxel designs also
                // notify the terrain modifier.
                ShapeManager.Instance.OnPinchOccurred(val, zoomMultiplier, true);
            }

            if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
            {
                Singleton<World>.Instance.modifyTerrain.OnPinchOccurred();
            }

            // Marks the gesture as a multi-finger action so its release does not select a shape.
            isMFAction = true;
        }
        else if (isMouse1DownOn3DView && SkateboardTouchActions.Instance != null)
        {
            // The skateboard view gets ten times the value.
            SkateboardTouchActions.Instance.OnPinchOccurred(val * 10, true);
        }
    }

    /// <summary>
    /// Moves the camera of the active view by a world-space shift. It also updates tutorial
    /// progress and tells ShapeManager that the view changed.
    /// </summary>
    private void OnPanAround(Vector3 positionShift)
    {
        if (isMouse3DownOnCanvas)
        {
            if (TutorialManager.Instance != null)
            {
                // A locked tutorial blocks panning. While it asks for a pan, each call adds 4 to
                // cameraMovementReceived.
                if (TutorialManager.Instance.IsCameraPanLocked())
                    return;

                if (TutorialManager.Instance.needCameraPan || TutorialManager.Instance.inputNeeded == "cameraPan")
                {
                    TutorialManager.Instance.cameraMovementReceived += 4;
                }
            }

            if (MeshImporter.Instance.CurrentObject != null)
            {
                MeshImporter.Instance.modelCamera.GetComponent<CameraOrbit>().DoPan(positionShift);
            }
            else if (ShapeCapture.Instance.rootPanel.activeSelf)
            {
                ShapeCapture.Instance.CurrentCamera.GetComponent<CameraOrbit>().DoPan(positionShift);
            }
            else
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    if (!ShapeEditor.IsShapeEditorEnabled)
                    {
                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().DoPan(positionShift);
                    }
                }
                else
                {
                    // Outside Maker3D the editor camera is moved directly by subtracting the
                    // shift, rather than through CameraOrbit.
                    ReferenceManagerSplash.Instance.editorShapesCamera.transform.position -= positionShift;
                }

                if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                {
                    Singleton<World>.Instance.modifyTerrain.OnPanAround();
                }
            }

            //in non shape manip modes where we are using a mesh shape imtl the editor, but dont want scaling
            if (MeshImporter.Instance.CurrentObject == null)
            {
                // Runs after any pan outside the importer, together with a flag that the view has
                // changed since the last save.
                ShapeManager.Instance.OnZoom();
            }

            isMFAction = true;

            if (MeshImporter.Instance.CurrentObject == null)
            {
                ShapeManager.Instance.viewRotatedSinceSave = true;
            }
        }
        else if(isMouse3DownOn3DView)
        {
            // Third-button or multi-finger drags that started in the skateboard view pan that view
            // instead.
            SkateboardTouchActions.Instance.OnPanAroundOccurred(positionShift);
        }
    }
}
