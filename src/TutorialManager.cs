/*
 * Runs step-by-step guided tutorials for four editor modules: shaper, blocker, doodler and
 * character. The state is one tutorial name and one shared stage number. StartTutorial sets a
 * module's active flag and name. ProgressTutorial advances the stage, clears the pending-input
 * flags, shows the stage's prompt in the speech bubble, and sets the flags, gesture icons and
 * raised UI panels that the new stage needs. Other components read the Is...Locked queries to gate
 * features, report user actions through ProgressTutorial, BlockPlacedOrRemoved, BlocksPainted or
 * ToggleTooltip, and raise cameraMovementReceived, which Update turns into a slogan whose
 * coroutine advances the stage two seconds later. ExitTutorial undoes one module's panel changes,
 * and ExitAllTutorials runs it for all four modules and then clears every flag.
 */
using UnityEngine;
using System.Collections;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System;
using SmartLocalization;
using ArabicSupport;

/// <summary>
/// As a MonoBehaviour it depends on Unity calling Awake to publish Instance and calling Update once
/// per frame to run every timer, flash and completion check below.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// StartTutorial turns this parent on; nothing in this class turns it off again.
    /// </summary>
    public GameObject tutorialUIParent;

    /// <summary>
    /// Holds "shaper", "blocker", "doodler" or "character" while a tutorial runs, and is empty
    /// otherwise. Every lock query and ProgressTutorial branch compares against these exact
    /// strings.
    /// </summary>
    public string currentTutorial;

    /// <summary>
    /// On Maker3D builds only the length of this array is used, as the range for a localization key
    /// index; on other builds a random element is shown directly.
    /// </summary>
    public string[] encouragingSlogans;

    /// <summary>
    /// Joined with a random index to form a localization key, for example the prefix followed by 3.
    /// </summary>
    public string encouragingSlogansKeyPrefix = "EncouragingSlogan";

    /// <summary>
    /// Indexed by stage on non-Maker3D builds. Its length also sets where the shaper tutorial ends
    /// on every build, including Maker3D, where the text comes from localization keys.
    /// </summary>
    public string[] shaperPrompts;

    /// <summary>
    /// Joined with tutorialStage to form the Maker3D key, for example the prefix followed by 12 at
    /// stage 12.
    /// </summary>
    public string shaperPromptsKeyPrefix = "ShaperPrompts";

    /// <summary>
    /// Indexed by stage for the blocker prompts; its length sets where the blocker tutorial ends.
    /// </summary>
    public string[] blockerPrompts;

    /// <summary>
    /// Joined with tutorialStage to form the Maker3D key for blocker prompts.
    /// </summary>
    public string blockerPromptsKeyPrefix = "BlockerPrompts";

    /// <summary>
    /// Indexed by stage for the doodler prompts; its length sets where the doodler tutorial ends.
    /// </summary>
    public string[] doodlerPrompts;

    /// <summary>
    /// Joined with tutorialStage to form the Maker3D key for doodler prompts.
    /// </summary>
    public string doodlerPromptsKeyPrefix = "DoodlerPrompts";

    /// <summary>
    /// Indexed by stage for the character prompts; the character tutorial ends at Length - 1.
    /// </summary>
    public string[] avatarPrompts;

    /// <summary>
    /// Joined with tutorialStage to form the Maker3D key for character prompts.
    /// </summary>
    public string avatarPromptsKeyPrefix = "CharacterPrompts";

    /// <summary>
    /// Holds the current step. ExitTutorial resets it to 0, and ProgressTutorial increments it or
    /// forces it to a value. All four tutorials share this one counter, so the lock queries also
    /// check which tutorial is running.
    /// </summary>
    public int tutorialStage;

    /// <summary>
    /// Update adds this amount to the bubble scale every frame rather than every second, so the
    /// growth speed depends on the frame rate.
    /// </summary>
    public float speechBubbleGrowthRate;

    /// <summary>
    /// Shown by StartTutorial for every module except the avatar.
    /// </summary>
    public GameObject cancelButtonLeft;

    /// <summary>
    /// Shown only at character stage 2; both cancel buttons are hidden on exit.
    /// </summary>
    public GameObject cancelButtonRight;

    /// <summary>
    /// Every label is set to the same text. CancelPressed reads only element 0 to choose between
    /// skipping and quitting, so the array must have at least one entry.
    /// </summary>
    public UILabel[] cancelTexts;

    public Texture handTex;

    /// <summary>
    /// Instantiated at blocker stage 5 and at character stages 7, 10 and 14.
    /// </summary>
    public GameObject pointingHandPrefab;

    /// <summary>
    /// The single live hand instance. It is destroyed on every stage change, on cancel and on exit,
    /// so a new stage never shows the previous stage's hand.
    /// </summary>
    GameObject pointingHand;

    /// <summary>
    /// Shown at stage 2 of each tutorial, then hidden by the next ProgressTutorial, by the
    /// completion branch in Update, or by ExitAllTutorials.
    /// </summary>
    public GameObject oneFingerSwipeGestureIcon;

    /// <summary>
    /// Shown at stage 3 of each tutorial.
    /// </summary>
    public GameObject pinchGestureIcon;

    /// <summary>
    /// Shown at stage 4 of each tutorial.
    /// </summary>
    public GameObject twoFingerDragGestureIcon;

    /// <summary>
    /// Shown at shaper stage 19, the lowered-view step.
    /// </summary>
    public GameObject swipeUpGestureIcon;

    /// <summary>
    /// Update moves this icon over the first shape while the stage's input tag needs a shape and
    /// none is selected.
    /// </summary>
    public GameObject tappingFingerIcon;

    /// <summary>
    /// Added in popups-camera world space after the shape position has been projected into that
    /// camera.
    /// </summary>
    public Vector3 tappingHandOffset;

    /// <summary>
    /// Shown by ToggleTooltip once scale, rotate and shear have been tried, and hidden by
    /// HideLowerCameraGestureIcon.
    /// </summary>
    public GameObject lowerCameraGestureIcon;

    /// <summary>
    /// Must be non-empty while fireworksOn is set, because Update picks an index with Range(0,
    /// Length).
    /// </summary>
    public GameObject[] fireworkPrefabs;

    /// <summary>
    /// Set when the stage reaches the closing prompt and cleared only by ExitAllTutorials.
    /// </summary>
    public bool fireworksOn;

    /// <summary>
    /// Counts down in Update; when it drops below zero, one firework spawns and the timer is
    /// re-randomised.
    /// </summary>
    public float fireworksTimer;

    /// <summary>
    /// Seconds left before the hint prompt appears; StartPromptTimer sets it.
    /// </summary>
    private float promptTimer;

    private bool promptTimerCounting;

    /// <summary>
    /// Time left until the next-arrow blink. It is not reset when blinking starts, so the first
    /// toggle may come on the very next frame.
    /// </summary>
    private float arrowTimer;

    private bool arrowTimerCounting;

    /// <summary>
    /// Set at shaper stage 10 and cleared by ProgressTutorial. While it is set,
    /// colourThresholdTimer accumulates time.
    /// </summary>
    private bool colourThresholdCounting;

    /// <summary>
    /// Seconds since stage 10 began; ProgressTutorial refuses to advance while this is below 0.25.
    /// </summary>
    private float colourThresholdTimer;

    public GameObject yesButton;

    public GameObject noButton;

    /// <summary>
    /// The bottom bubble that holds the stage prompt. ProgressTutorial shrinks it to zero on each
    /// stage and Update grows it back.
    /// </summary>
    public GameObject bottomSpeechBubbleObj;

    public UILabel bottomSpeechBubbleText;

    public UISprite bottomSpeechBubbleBackground;

    /// <summary>
    /// Visible only on stages where a tap advances the tutorial, and blinks while
    /// arrowTimerCounting is set.
    /// </summary>
    public GameObject bottomNextArrow;

    /// <summary>
    /// The delayed hint box, shown by ShowPrompt and hidden by HidePrompt on each stage change.
    /// </summary>
    public GameObject promptObject;

    public UILabel promptLabel;

    /// <summary>
    /// Replaces the bottom bubble for two seconds after a step is completed.
    /// </summary>
    public GameObject encouragementObj;

    public UILabel encouragementText;

    /// <summary>
    /// Alternated with the original colour every 0.75 s on flashed icons and on manipulation
    /// controls that have not been used.
    /// </summary>
    public Color flashColour;

    /// <summary>
    /// Shown by ToggleTooltip for a named control and hidden when it receives an empty type.
    /// </summary>
    public GameObject tooltipPanel;

    /// <summary>
    /// Only the tooltip whose GameObject name equals the type passed to ToggleTooltip stays active.
    /// </summary>
    public GameObject[] manipulationTooltips;

    /// <summary>
    /// Matched to tooltip types by GameObject name. Each entry needs a child named "Background"
    /// carrying a UISprite, because both the blink and the colour restore look that child up.
    /// </summary>
    public List<GameObject> manipulationControls = new List<GameObject>();
    /// <summary>
    /// Records each distinct control name in first-use order. Its count indexes manipulationTicks
    /// and triggers the six-control check in ToggleTooltip.
    /// </summary>
    private List<string> usedManipulationControls = new List<string>();

    /// <summary>
    /// Shown in the order controls are first used, one tick per distinct control.
    /// </summary>
    public GameObject[] manipulationTicks;

    /// <summary>
    /// Colour restored to a control once it is used, and the alternate colour of the blink.
    /// </summary>
    public Color manipControlOriginalColour;

    public Vector3 singleColourOffsetPosition;

    public UIToggle neverAgainCheckbox;

    /// <summary>
    /// Tag for the input the current stage expects, such as "selectedShape" or "drawBox"; empty
    /// means none. Update treats any non-empty tag as pending input for the movement threshold, and
    /// IsAwaitingAddedShape checks for "addShape".
    /// </summary>
    public string inputNeeded = string.Empty;

    /// <summary>
    /// Each need flag below marks a stage that completes when cameraMovementReceived passes its
    /// threshold in Update, which then clears the flag. ProgressTutorial sets the camera and shape
    /// flags at fixed stages.
    /// </summary>
    public bool needCameraMovement = false;
    public bool needCameraZoom = false;
    public bool needCameraPan = false;
    public bool needShapeMovement = false;
    public bool needShapeScale = false;
    public bool needShapeShear = false;
    public bool needShapeRotate = false;
    /// <summary>
    /// Set at shaper stage 17; Update flashes MenuIcon while it is on.
    /// </summary>
    public bool awaitingMenuPress = false;
    public bool needShapeExtrude = false;
    public bool needShapeRaise = false;
    /// <summary>
    /// This flag and the following awaiting flags are cleared by every ProgressTutorial and set
    /// again only by the stage that needs them.
    /// </summary>
    public bool awaitingNewColour = false;
    public bool awaitingColourPicker = false;
    public bool awaitingCustomColourChosen = false;
    public bool awaitingLoweredView = false;
    public bool awaitingText = false;
    public bool awaitingDelete = false;
    /// <summary>
    /// Set by ShowPrompt at shaper stage 22; Update then flashes DeleteIcon until the step
    /// completes or the stage changes.
    /// </summary>
    public bool promptedDelete = false;
    public bool awaitingDrawPress = false;
    public bool awaitingDrawnShape = false;
    public bool awaitingDrawnShapeUndo = false;
    public bool awaitingHiddenColourPicker = false;
    public bool awaitingCharacterPause = false;
    /// <summary>
    /// Reset to unit scale by RemoveScaleTweener.
    /// </summary>
    public UISprite undoButtonSprite;
    /// <summary>
    /// When set, RemoveScaleTweener destroys it and resets the undo sprite's scale.
    /// </summary>
    private TweenScale _undoScaleTweener;
    public Collider drawButtonCollider;

    /// <summary>
    /// Together with needBlocksDeleted and needSlidersSet, this completes at the fixed movement
    /// threshold of 3 instead of the inspector value.
    /// </summary>
    public bool needBlocksPlaced = false;
    public bool needBlocksDeleted = false;
    public bool awaitingBlockResize = false;
    /// <summary>
    /// Set to zero by StartTutorial for the voxel module and increased by BlockPlacedOrRemoved.
    /// </summary>
    int _blocksPlaced;
    int _blocksRemoved;
    /// <summary>
    /// Both paint flags are cleared by ExitTutorial for the voxel module and set by BlocksPainted.
    /// </summary>
    bool _singleBlocksPainted;
    bool _boxBlocksPainted;

    /// <summary>
    /// Set at doodler stage 7, the only stage where IsDoodlerModelPlacementLocked allows placement.
    /// </summary>
    public bool awaitingDoodlerModelPlacement = false;
    /// <summary>
    /// Set at doodler stage 8 and cleared by the completion branch in Update.
    /// </summary>
    public bool needSomeDoodling = false;

    /// <summary>
    /// Set at character stage 1.
    /// </summary>
    public bool awaitingCharSpawn = false;
    public bool needSliderMovement = false;
    public bool needSlidersSet = false;
    public bool awaitingPoseSelection = false;
    public bool awaitingNewAnimation = false;
    public bool handOnAttributesTab = false;
    /// <summary>
    /// Threshold that cameraMovementReceived must strictly exceed. For example, with a value of 10,
    /// receiving exactly 10 does not complete the step, but 10.1 does.
    /// </summary>
    public float amountOfCameraMovementRequired;
    /// <summary>
    /// Accumulated by other components. Update sets it back to 0 on each completion, and
    /// ExitAllTutorials also resets it, so movement from one step or tutorial never counts toward
    /// the next.
    /// </summary>
    public float cameraMovementReceived;

    /// <summary>
    /// Disabled when the character tutorial starts, enabled at stage 12, and re-enabled by
    /// ExitTutorial.
    /// </summary>
    public Collider characterAnimationPopupCollider;
    /// <summary>
    /// Disabled when the character tutorial starts, enabled at stage 13, and re-enabled by
    /// ExitTutorial.
    /// </summary>
    public Collider characterPlayPauseCollider;

    //Positions for the "little hand" on each step of the tutorial
    public Transform firstShaperColour;
    /// <summary>
    /// ProgressTutorial adds a UIPanel to this button at shaper stage 23, and ExitTutorial destroys
    /// that panel.
    /// </summary>
    public Transform textInputButton;
    public Transform firstBlockerColour;
    public Transform blockerSliderPos;
    public Transform doodlerModelsPos;
    public Transform doodlerMenuOptions;
    public Transform drawButtonPos;
    public Transform undoButtonPos;

    /// <summary>
    /// The manipulation icon being flashed. Update finds it by name, and it is dropped on
    /// completion and at shaper stage 19.
    /// </summary>
    GameObject currentIcon;
    /// <summary>
    /// The Background sprite of currentIcon, cached so its colour can be flashed and restored.
    /// </summary>
    public UISprite currentSprite;

    /// <summary>
    /// Shared by the icon flash and the control blink, so when both run in the same frame the timer
    /// drops twice as fast.
    /// </summary>
    float flashTimer;
    /// <summary>
    /// Flash phase: true shows flashColour and false shows the original colour.
    /// </summary>
    bool bounce;
    /// <summary>
    /// Captured from currentSprite when it is cached, and written back on completion and on exit.
    /// </summary>
    Color origColour;
    #region Accessors

    /// <summary>
    /// Holds the last TutorialManager to run Awake.
    /// </summary>
    static TutorialManager instance;
    public static TutorialManager Instance
    {
        get { return instance; }
    }

    #endregion

    /// <summary>
    /// Assigns the static instance. A second manager that wakes later replaces the first.
    /// </summary>
    void Awake()
    {
        instance = this;
    }

    #region Utility Functions

    /// <summary>
    /// The name is compared with string.Empty, so a null name also counts as running.
    /// </summary>
    public bool IsATutorialRunning()
    {
        if (currentTutorial != string.Empty)
        {
            // A tutorial counts as running whenever the name is non-empty; ExitTutorial and
            // ExitAllTutorials clear it.
            return true;
        }
        return false;
    }

    /// <summary>
    /// Called only at shaper stage 22. Update counts the time down and calls ShowPrompt when it
    /// expires.
    /// </summary>
    private void StartPromptTimer()
    {
        // The prompt appears after five seconds of no progress.
        promptTimer = 5;
        promptTimerCounting = true;
    }
    #endregion

    #region Set Up

    /// <summary>
    /// Each ExitTutorial call also resets tutorialStage to 0 and hides the bubble. The rest of this
    /// method clears state that ExitTutorial leaves alone.
    /// </summary>
    public void ExitAllTutorials()
    {
        // All four modules are exited regardless of which one is running, so every raised panel
        // and flag is torn down.
        ExitTutorial(EnuDesignType.Normal);
        ExitTutorial(EnuDesignType.Voxel);
        ExitTutorial(EnuDesignType.Avatar);
        ExitTutorial(EnuDesignType.Doodler);
        cancelButtonLeft.SetActive(false);
        cancelButtonRight.SetActive(false);
        // The flashed icon gets its original colour back so it is not left in flashColour.
        if (currentSprite != null)
        {
            currentSprite.color = origColour;
        }
        fireworksOn = false;
        RemoveScaleTweener();

        // Clearing the input tag stops Update from placing the tapping finger or counting a
        // pending input after exit.
        inputNeeded = string.Empty;
        bottomNextArrow.SetActive(false);
        awaitingNewColour = false;
        awaitingColourPicker = false;
        awaitingCustomColourChosen = false;
        awaitingLoweredView = false;
        awaitingText = false;
        awaitingDelete = false;
        awaitingDrawPress = false;
        needCameraMovement = false;
        needCameraZoom = false;
        needCameraPan = false;
        needShapeMovement = false;
        needShapeScale = false;
        needShapeShear = false;
        needShapeRotate = false;
        needShapeExtrude = false;
        needShapeRaise = false;
        needBlocksPlaced = false;
        needBlocksDeleted = false;
        awaitingDrawnShape = false;
        needSliderMovement = false;
        awaitingBlockResize = false;
        awaitingMenuPress = false;
        awaitingCharSpawn = false;
        needSlidersSet = false;
        awaitingPoseSelection = false;
        awaitingNewAnimation = false;
        awaitingCharacterPause = false;
        handOnAttributesTab = false;
        // The movement total is zeroed so leftover movement cannot complete the first step of the
        // next tutorial.
        cameraMovementReceived = 0;
        promptTimerCounting = false;
        arrowTimerCounting = false;
        awaitingDrawnShapeUndo = false;
        awaitingHiddenColourPicker = false;

        // The slogan and its pending coroutine are stopped so ClearSlogan cannot advance a
        // tutorial that starts within its two-second wait.
        encouragementText.text = string.Empty;
        encouragementObj.SetActive(false);
        StopCoroutine("ClearSlogan");

        // Unity's implicit bool check skips icons that are unassigned or destroyed.
        if (oneFingerSwipeGestureIcon)
        {
            oneFingerSwipeGestureIcon.SetActive(false);
        }
        if (pinchGestureIcon)
        {
            pinchGestureIcon.SetActive(false);
        }
        if (twoFingerDragGestureIcon)
        {
            twoFingerDragGestureIcon.SetActive(false);
        }
        if (swipeUpGestureIcon)
        {
            swipeUpGestureIcon.SetActive(false);
        }
        if (lowerCameraGestureIcon)
        {
            lowerCameraGestureIcon.SetActive(false);
        }
        if (tappingFingerIcon)
        {
            tappingFingerIcon.SetActive(false);
        }
        if (pointingHand != null)
        {
            Destroy(pointingHand);
        }

        // The name was already cleared by the ExitTutorial calls; it is set here once more as the
        // final step.
        currentTutorial = string.Empty;
    }

    public bool ColorsAreVisible()
    {
        // The palette shows from shaper stage 9 and blocker stage 13, the stages that raise the
        // colour panels.
        if (currentTutorial == "shaper" && tutorialStage >= 9)
        {
            return true;
        }
        if (currentTutorial == "blocker" && tutorialStage >= 13)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false when no tutorial is running. For example, a running shaper tutorial at stage
    /// 30 gives true and at stage 31 gives false.
    /// </summary>
    public bool IsUndoLocked()
    {
        if (IsATutorialRunning())
        {
            // Undo stays locked for every tutorial except shaper after stage 30, which is when
            // drawn shapes exist.
            if (currentTutorial == "shaper" && tutorialStage > 30)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stage 17 is the menu-press stage, so the manipulation menu opens exactly when the tutorial
    /// asks for it.
    /// </summary>
    public bool IsShaperManipMenuLocked()
    {
        if (currentTutorial == "shaper" && tutorialStage < 17)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Orbiting unlocks at stage 2, the one-finger swipe step. The character check uses &lt; 2,
    /// which for whole numbers matches the &lt;= 1 used for the other modules.
    /// </summary>
    public bool IsCameraMovementLocked()
    {
        if (currentTutorial == "shaper" || currentTutorial == "blocker" || currentTutorial == "doodler")
        {
            if (tutorialStage <= 1)
            {
                return true;
            }
        }
        if (currentTutorial == "character" && tutorialStage < 2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Zoom unlocks at stage 3, the pinch step, in every module.
    /// </summary>
    public bool IsCameraZoomLocked()
    {
        if (currentTutorial == "shaper" || currentTutorial == "blocker" || currentTutorial == "doodler")
        {
            if (tutorialStage <= 2)
            {
                return true;
            }
        }
        if (currentTutorial == "character" && tutorialStage < 3)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Panning unlocks at stage 4, the two-finger drag step, in every module.
    /// </summary>
    public bool IsCameraPanLocked()
    {
        if (currentTutorial == "shaper" || currentTutorial == "blocker" || currentTutorial == "doodler")
        {
            if (tutorialStage <= 3)
            {
                return true;
            }
        }
        if (currentTutorial == "character" && tutorialStage < 4)
        {
            return true;
        }
        return false;
    }

    public bool IsSlidePanelLocked()
    {
        if (currentTutorial == "shaper" || currentTutorial == "blocker" || currentTutorial == "doodler")
        {
            // Stage 0 is excluded, so the panel is free before the first prompt; it unlocks at
            // stage 5, the menu-press stage.
            if (tutorialStage != 0 && tutorialStage < 5)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True only at stage 5 of the three editor tutorials. Blocker and doodler skip stage 5 in
    /// ProgressTutorial, so in practice it can hold only for the shaper.
    /// </summary>
    public bool IsAwaitingSlideMenuPress()
    {
        if (currentTutorial == "shaper" || currentTutorial == "blocker" || currentTutorial == "doodler")
        {
            if (tutorialStage == 5)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This reads ShapeManager's shaper flag instead of currentTutorial, so it follows
    /// shaperTutorialActive, which StartTutorial sets and ExitTutorial clears for the normal
    /// module.
    /// </summary>
    public bool IsAddShapesLocked()
    {
        // Stage 5 is the add-shape step; adding stays locked at other stages until 28.
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage != 5 && tutorialStage < 28)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True at shaper stage 5, or at any time the input tag is "addShape", whichever tutorial is
    /// running.
    /// </summary>
    public bool IsAwaitingAddedShape()
    {
        if ((ShapeManager.Instance.shaperTutorialActive && tutorialStage == 5) || inputNeeded == "addShape")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// ProgressTutorial calls this to decide whether to show the blinking next arrow. For example,
    /// shaper stage 32 waits for an undo and returns false, while stage 33 returns true.
    /// </summary>
    public bool IsClickForProgressAvailable()
    {
        if (currentTutorial == "shaper")
        {
            // These are the stages that advance on a tap of the bubble arrow; the other stages
            // wait for a specific action.
            if (tutorialStage == 1 || tutorialStage == 6 || tutorialStage == 13 || tutorialStage == 18 || tutorialStage == 24 || tutorialStage == 26 || tutorialStage == 27 || tutorialStage == 28 || tutorialStage == 29 || tutorialStage == 31 || tutorialStage > 32)
            {
                return true;
            }
        }
        if (currentTutorial == "blocker")
        {
            // Blocker stages 9, 11 and 14 are left out because they wait for an input tag to be
            // met; stage 15 and every later stage are tap-to-advance.
            if (tutorialStage == 1 || tutorialStage == 6 || tutorialStage == 7 || tutorialStage == 8 || tutorialStage == 10 || tutorialStage == 12 || tutorialStage == 13 || tutorialStage > 14)
            {
                return true;
            }
        }
        if (currentTutorial == "doodler")
        {
            // Doodler stages 7 and 8 wait for model placement and drawing; stage 9 and later
            // advance by tap.
            if (tutorialStage == 1 || tutorialStage == 6 || tutorialStage > 8)
            {
                return true;
            }
        }
        if (currentTutorial == "character")
        {
            //stages 11 and 13 aren't strictly necessary for clicking but the prompt text is helpful so players know when to Pause/Unpause
            if (tutorialStage == 5 || tutorialStage == 7 || tutorialStage == 9 || tutorialStage == 11 || tutorialStage > 12)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shaper gates unlock in order: move at 8, colour picker at 9, custom colour at 10, scale at
    /// 14, shear at 15, rotate at 16, extrude and raise at 19, text at 22 and the draw panel at 24.
    /// Each unlocks at or before the stage that waits for that control, for example scale at 14,
    /// where needShapeScale is set.
    /// </summary>
    public bool IsMoveShapeLocked()
    {
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage < 8)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at stage 9, where the palette is raised and awaitingNewColour is set.
    /// </summary>
    public bool IsColourPickerLocked()
    {
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage < 9)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at stage 10, where colour-picker input is awaited.
    /// </summary>
    public bool IsCustomColourLocked()
    {
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage < 10)
        {
            return true;
        }
        return false;
    }

    public bool IsScaleShapeLocked()
    {
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage < 14)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at stage 15, where needShapeShear is set.
    /// </summary>
    public bool IsShearShapeLocked()
    {
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage < 15)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at stage 16, where needShapeRotate is set.
    /// </summary>
    public bool IsRotateShapeLocked()
    {
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage < 16)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Extrude and raise both unlock at stage 19, the lowered-view step, before stage 20 asks for
    /// extrude and stage 21 asks for raise.
    /// </summary>
    public bool IsExtrudeShapeLocked()
    {
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage < 19)
        {
            return true;
        }
        return false;
    }

    public bool IsRaiseShapeLocked()
    {
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage < 19)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at stage 22, one stage before shaper stage 23 raises the text button and awaits
    /// text.
    /// </summary>
    public bool IsTextLocked()
    {
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage < 22)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at stage 24, one stage before stage 25 raises the draw button.
    /// </summary>
    public bool IsDrawPanelLocked()
    {
        if (ShapeManager.Instance.shaperTutorialActive && tutorialStage < 24)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Placing unlocks at blocker stage 7; the single add and subtract buttons are raised at stage
    /// 8.
    /// </summary>
    public bool IsPlaceBlocksLocked()
    {
        if (currentTutorial == "blocker" && tutorialStage < 7)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Deleting unlocks one stage after placing, at blocker stage 8.
    /// </summary>
    public bool IsDeleteBlocksLocked()
    {
        if (currentTutorial == "blocker" && tutorialStage < 8)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at blocker stage 12, the remove-box step.
    /// </summary>
    public bool IsBlockerSliderLocked()
    {
        if (currentTutorial == "blocker" && tutorialStage < 12)
        {
            return true;
        }
        return false;
    }

    public bool IsDoodlerModelPlacementLocked()
    {
        // Model placement is allowed only during doodler stage 7.
        if (currentTutorial == "doodler" && tutorialStage != 7)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at character stage 8, where needSlidersSet is set.
    /// </summary>
    public bool IsSetSlidersLocked()
    {
        if (currentTutorial == "character" && tutorialStage < 8)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at character stage 6, where needSliderMovement is set.
    /// </summary>
    public bool AreCharacterSlidersLocked()
    {
        if (currentTutorial == "character" && tutorialStage < 6)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at character stage 10, where pose selection is awaited and the hand points at the
    /// pose tab.
    /// </summary>
    public bool IsPoseTabLocked()
    {
        if (currentTutorial == "character" && tutorialStage < 10)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlocks at character stage 12, where the animation popup collider is enabled.
    /// </summary>
    public bool AreCharacterAnimationsLocked()
    {
        if (currentTutorial == "character" && tutorialStage < 12)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets the module's active flag, the tutorial name and the cancel label, but leaves
    /// tutorialStage unchanged and shows no prompt. The first stage appears only when
    /// ProgressTutorial is called.
    /// </summary>
    public void StartTutorial(EnuDesignType module)
    {
        tutorialUIParent.SetActive(true);

        // The avatar tutorial gets no left cancel button; its skip uses the right button from
        // stage 2.
        if (module != EnuDesignType.Avatar)
        {
            cancelButtonLeft.SetActive(true);
        }
        // The block counters are reset here; the paint flags are reset in ExitTutorial instead.
        if (module == EnuDesignType.Voxel)
        {
            Singleton<World>.Instance.blockerTutorialActive = true;

            currentTutorial = "blocker";
            _blocksPlaced = 0;
            _blocksRemoved = 0;

            // Every blocker mode except the camera is deselected so the first steps start in
            // camera mode.
            foreach (UIButtonSelectable item in ReferenceManagerStart.Instance.allBlockerModeButtons)
            {
                if (item.isSelected && item != ReferenceManagerStart.Instance.selectableCamera)
                {
                    item.ChangeSelection(false);
                }
            }

            // The camera button is selected after the others are cleared, so camera mode is the
            // only selection.
            ReferenceManagerStart.Instance.selectableCamera.ChangeSelection(true);

            // The cancel label becomes the EditorScreen2 text, which CancelPressed treats as the
            // skip-camera action.
            UpdateCancelTexts(LanguageManager.Instance.GetTextValue("EditorScreen2") as string);
            // The block size panel stays hidden during the tutorial, and ExitTutorial shows it
            // again.
            ReferenceManagerStart.Instance.blockSizePanel.SetActive(false);
        }
        else if (module == EnuDesignType.Avatar)
        {
            Controller.Instance.characterTutorialActive = true;

            currentTutorial = "character";

            // The avatar label starts as EditorScreen38, so a cancel before stage 2 quits instead
            // of skipping.
            UpdateCancelTexts(LanguageManager.Instance.GetTextValue("EditorScreen38") as string);

            // The finish button and both animation colliders stay off until the stages that
            // introduce them, and ExitTutorial restores all three.
            ReferenceManagerStart.Instance.avatarFinishButton.SetActive(false);
            characterAnimationPopupCollider.enabled = false;
            characterPlayPauseCollider.enabled = false;
        }
        else if (module == EnuDesignType.Doodler)
        {
            Singleton<DoodlerIO>.Instance.doodlerTutorialActive = true;

            currentTutorial = "doodler";

            UpdateCancelTexts(LanguageManager.Instance.GetTextValue("EditorScreen2") as string);
        }
        else
        {
            ShapeManager.Instance.shaperTutorialActive = true;

            currentTutorial = "shaper";

            UpdateCancelTexts(LanguageManager.Instance.GetTextValue("EditorScreen2") as string);
        }

        // The start event uses the friendly module name, while the skip, quit and complete events
        // use the tutorial's internal name.
        SocialManager.Instance.LogAnalyticsEvent("Tutorial", "Started tutorial", ShapeManager.Instance.GetFriendlyModuleName(module));
    }

    /// <summary>
    /// All labels receive the same text, so cancelTexts[0] stands for all of them in CancelPressed.
    /// </summary>
    private void UpdateCancelTexts(string newText)
    {
        // Persian text is reshaped for right-to-left display before it reaches the labels. The
        // same check is repeated for every label set in this class.
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            newText = ArabicFixer.Fix(newText, false, false);
        }

        foreach (UILabel canceltext in cancelTexts)
        {
            canceltext.text = newText;
        }
    }

    /// <summary>
    /// Removes the UIPanels that ProgressTutorial added to lift controls above the shield, and
    /// writes the raised depths back to fixed values, whichever stage was reached.
    /// </summary>
    public void ExitTutorial(EnuDesignType module)
    {
        if (module == EnuDesignType.Voxel)
        {
            //Remove rule breaking Panels
            Destroy(ReferenceManagerStart.Instance.selectableCamera.GetComponent<UIPanel>());
            Destroy(ReferenceManagerStart.Instance.selectableAdd.GetComponent<UIPanel>());
            Destroy(ReferenceManagerStart.Instance.selectableSubtract.GetComponent<UIPanel>());
            Destroy(ReferenceManagerStart.Instance.selectableBoxAdd.GetComponent<UIPanel>());
            Destroy(ReferenceManagerStart.Instance.selectableBoxSubtract.GetComponent<UIPanel>());
            Destroy(ReferenceManagerStart.Instance.selectablePaint.GetComponent<UIPanel>());
            Destroy(ReferenceManagerStart.Instance.selectableBoxPaint.GetComponent<UIPanel>());

            // Depth 10 restores the custom colour picker that blocker stage 13 raised to 16.
            ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.GetComponent<UIPanel>().depth = 10;

            // Unity's implicit bool check skips the voxel panel cleanup when no VoxelPanelManager
            // exists.
            if (VoxelPanelManager.Instance)
            {
                Destroy(VoxelPanelManager.Instance.finishButton.GetComponent<UIPanel>());
                Destroy(VoxelPanelManager.Instance.colorsPanel.GetComponent<UIPanel>());
            }

            // Calling with unlock true and no target re-enables every blocker mode button.
            Singleton<World>.Instance.blockerTutorialActive = false;
            SetLockedStateOfBlockerSelectableButton(true);
            // The paint flags are cleared so BlocksPainted needs both modes again in the next
            // blocker run.
            _singleBlocksPainted = false;
            _boxBlocksPainted = false;
            ReferenceManagerStart.Instance.blockSizePanel.SetActive(true);
        }
        else if (module == EnuDesignType.Avatar)
        {
            Controller.Instance.characterTutorialActive = false;
            ReferenceManagerStart.Instance.avatarFinishButton.SetActive(true);
            characterAnimationPopupCollider.enabled = true;
            characterPlayPauseCollider.enabled = true;
        }
        else if (module == EnuDesignType.Doodler)
        {
            Destroy(ReferenceManagerStart.Instance.doodlerDeleteButton.GetComponent<UIPanel>());
            Destroy(ReferenceManagerStart.Instance.doodlerClearAllButton.GetComponent<UIPanel>());
            // Depth 5 restores the shape grid that doodler stage 6 raised to 14.
            ReferenceManagerStart.Instance.doodlerShapeGridDraggablePanel.GetComponent<UIPanel>().depth = 5;
            Destroy(ReferenceManagerStart.Instance.doodlerModelPanel.GetComponent<UIPanel>());
            Destroy(ReferenceManagerStart.Instance.doodlerFinishButton.GetComponent<UIPanel>());
            Singleton<DoodlerIO>.Instance.doodlerTutorialActive = false;
        }
        else
        {
            // Depth 5 restores the draggable panel raised to 14 at shaper stage 5, and depth 10
            // restores the colour picker raised to 16 at stage 9.
            ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel.GetComponent<UIPanel>().depth = 5;
            Destroy(textInputButton.gameObject.GetComponent<UIPanel>());
            ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.GetComponent<UIPanel>().depth = 10;

            // The depths 4 and 3 below restore the table section and colours panel that stages 5
            // and 9 raised to 13.
            if (ShapePanelManager.Instance)
            {
                Destroy(ShapePanelManager.Instance.drawButton.gameObject.GetComponent<UIPanel>());
                Destroy(ShapePanelManager.Instance.undoButton.GetComponent<UIPanel>());
                Destroy(ShapePanelManager.Instance.finishButton.GetComponent<UIPanel>());
                ShapePanelManager.Instance.tableSection3D.GetComponent<UIPanel>().depth = 4;
                ShapePanelManager.Instance.colorsPanel.depth = 3;
            }
            ShapeManager.Instance.shaperTutorialActive = false;
            // Stages 25–28 can have the mesh creator hidden, so exiting during those stages
            // reactivates it.
            if (tutorialStage > 24 && tutorialStage < 29 && !ReferenceManagerSplash.Instance.meshCreator.activeSelf)
            {
                ReferenceManagerSplash.Instance.meshCreator.SetActive(true);
            }
        }

        // The shield and the tab-button shields come down for every module.
        ReferenceManagerStart.Instance.panelShield.SetActive(false);
        DesignManager.Instance.ToggleShieldOnTabButtons(false);

        bottomSpeechBubbleObj.SetActive(false);

        // The name is cleared so IsATutorialRunning and every lock query report no tutorial.
        currentTutorial = string.Empty;
        // Resetting the stage to 0 means the first ProgressTutorial of the next tutorial shows
        // stage 1.
        tutorialStage = 0;
        cancelButtonLeft.SetActive(false);
        cancelButtonRight.SetActive(false);
        if (pointingHand != null)
        {
            Destroy(pointingHand);
        }
    }

    /// <summary>
    /// Clears inputNeeded so the movement check in Update does not fire again for the same stage,
    /// then swaps the prompt bubble for a slogan.
    /// </summary>
    void EncourageWithSlogan()
    {
        inputNeeded = string.Empty;

        if (bottomSpeechBubbleObj.activeSelf)
        {
            bottomSpeechBubbleObj.SetActive(false);
        }

        if (!encouragementObj.activeSelf)
        {
            encouragementObj.SetActive(true);
        }

        // On Maker3D builds the slogan comes from a localization key; on other builds it is taken
        // straight from the array.
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            // Maker3D builds keys such as "EncouragingSlogan3" from the random index; other builds
            // read the inspector array. Either way the random range uses the array length, so the
            // array must be non-empty.
            encouragementText.text = (LanguageManager.Instance.GetTextValue(encouragingSlogansKeyPrefix + UnityEngine.Random.Range(0, encouragingSlogans.Length)) as string);
        }
        else
        {
            encouragementText.text = encouragingSlogans[UnityEngine.Random.Range(0, encouragingSlogans.Length)];
        }

        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            encouragementText.text = ArabicFixer.Fix(encouragementText.text, false, false);
        }

        // Restarting by name keeps only one pending clear, so rapid encouragements do not each
        // trigger a ProgressTutorial.
        StopCoroutine("ClearSlogan");
        StartCoroutine("ClearSlogan");
    }

    /// <summary>
    /// Started and stopped by name, which is what lets StopCoroutine("ClearSlogan") cancel a
    /// pending run.
    /// </summary>
    IEnumerator ClearSlogan()
    {
        yield return new WaitForSeconds(2);
        encouragementText.text = string.Empty;
        encouragementObj.SetActive(false);
        //send tutorial back to where it was if we're in one
        if (IsATutorialRunning())
        {
            ProgressTutorial();
        }
    }

    /// <summary>
    /// The hand and any pending slogan are removed first so that a slogan coroutine cannot advance
    /// the stage after the skip or quit.
    /// </summary>
    public void CancelPressed()
    {
        if (pointingHand != null)
        {
            Destroy(pointingHand);
        }
        StopCoroutine("ClearSlogan");
        encouragementText.text = string.Empty;
        encouragementObj.SetActive(false);

        // The comparison string is built the same way UpdateCancelTexts builds the label, Persian
        // reshaping included, so the two match when the label was set from EditorScreen2.
        string translatedCancelString = LanguageManager.Instance.GetTextValue("EditorScreen2") as string;
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
        {
            translatedCancelString = ArabicFixer.Fix(translatedCancelString, false, false);
        }

        // The label text decides the action. While it reads the EditorScreen2 string, cancel skips
        // the camera steps by forcing stage 5. Any other label quits the tutorial and logs the
        // stage reached.
        if (cancelTexts[0].text == translatedCancelString)
        {
            SocialManager.Instance.LogAnalyticsEvent("Tutorial", "Skipped camera controls", currentTutorial);
            // A forced stage passes the needCameraMovement guard. For blocker and doodler, stage 5
            // then becomes 6 through the skip rule. For example, cancelling at blocker stage 3
            // goes to stage 5, then 6, and changes the label to EditorScreen38.
            ProgressTutorial(5);
        }
        else
        {
            //Also open the palette, if not hero, doodler or avatar
            EnuDesignType designType = (ShapeManager.Instance.GetDesign() != null) ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.NoModule;

            if (designType != EnuDesignType.Doodler &&
                designType != EnuDesignType.Avatar &&
                designType != EnuDesignType.Hero)
            {
                ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(true);
            }

            // The quit event records the tutorial name and the stage reached, for example "shaper
            // at step 12".
            SocialManager.Instance.LogAnalyticsEvent("Tutorial", "Quit tutorial", currentTutorial + " at step " + tutorialStage);
            ExitAllTutorials();
        }
    }
    #endregion

    #region Driven by user events

    /// <summary>
    /// The stage is not checked here. For example, two placements give counts of 2 and 0 and do not
    /// advance; the first removal makes them 2 and 1 and calls ProgressTutorial.
    /// </summary>
    public void BlockPlacedOrRemoved(bool added)
    {
        if (added)
        {
            _blocksPlaced++;
        }
        else
        {
            _blocksRemoved++;
        }
        // The stage advances once at least one block has been both added and removed. The counters
        // are reset only at tutorial start, so later calls advance again.
        if (_blocksPlaced >= 1 && _blocksRemoved >= 1)
        {
            ProgressTutorial();
        }
    }

    /// <summary>
    /// The stage is not checked here. Painting single blocks twice does not advance, and the first
    /// box paint does.
    /// </summary>
    public void BlocksPainted(bool singleMode)
    {
        if (singleMode)
        {
            _singleBlocksPainted = true;
        }
        else
        {
            _boxBlocksPainted = true;
        }
        // Both paint modes must have been used. These flags are cleared only in ExitTutorial.
        if (_singleBlocksPainted && _boxBlocksPainted)
        {
            ProgressTutorial();
        }
    }

    /// <summary>
    /// Colour is the only value, and the overload below ignores it and advances like the plain
    /// call.
    /// </summary>
    public enum EnuShapeSelectionTutorialProgressType { Colour }

    public void ProgressTutorial(EnuShapeSelectionTutorialProgressType progressType)
    {
        ProgressTutorial();
    }

    /// <summary>
    /// With forceSkip at 0 it moves to the next stage; with a non-zero value it jumps to that
    /// stage, and the skip rules still apply. It then shows the new prompt and sets that stage's
    /// flags, or finishes the tutorial when the prompt array is used up.
    /// </summary>
    public void ProgressTutorial(int forceSkip = 0)
    {
        // Progress is refused while a camera-movement step is still pending, unless the stage is
        // forced. It is also refused during the first quarter second after colour-picker stage 10
        // starts, so the tap that opened that stage cannot also complete it.
        if ((needCameraMovement && forceSkip == 0) || (colourThresholdCounting && colourThresholdTimer < 0.25f))
        {
            return;
        }

        // The previous stage's hand and tapping finger are removed, so only the new stage's hand
        // can exist.
        if (pointingHand != null)
        {
            Destroy(pointingHand);
        }
        if (tappingFingerIcon != null && tappingFingerIcon.activeSelf)
        {
            tappingFingerIcon.SetActive(false);
        }

        HidePrompt();

        // The await flags are cleared so only the flags that the new stage sets below stay on; the
        // need-shape, doodling, slider and block flags are left for Update to clear.
        needCameraMovement = false;
        needCameraZoom = false;
        needCameraPan = false;
        bottomNextArrow.SetActive(false);
        awaitingNewColour = false;
        awaitingColourPicker = false;
        awaitingCustomColourChosen = false;
        awaitingLoweredView = false;
        awaitingText = false;
        awaitingDelete = false;
        awaitingDrawPress = false;
        awaitingBlockResize = false;
        awaitingDoodlerModelPlacement = false;
        awaitingCharSpawn = false;
        awaitingPoseSelection = false;
        awaitingNewAnimation = false;
        awaitingCharacterPause = false;
        handOnAttributesTab = false;
        promptedDelete = false;
        arrowTimerCounting = false;
        awaitingDrawnShape = false;
        awaitingDrawnShapeUndo = false;
        awaitingHiddenColourPicker = false;
        awaitingMenuPress = false;
        colourThresholdCounting = false;

        if (oneFingerSwipeGestureIcon)
        {
            oneFingerSwipeGestureIcon.SetActive(false);
        }
        if (pinchGestureIcon)
        {
            pinchGestureIcon.SetActive(false);
        }
        if (twoFingerDragGestureIcon)
        {
            twoFingerDragGestureIcon.SetActive(false);
        }
        if (swipeUpGestureIcon)
        {
            swipeUpGestureIcon.SetActive(false);
        }

        //else fall through to next tutorial stage
        if (forceSkip != 0)
        {
            // Forced values go through the same skip and end checks as a normal increment.
            tutorialStage = forceSkip;
        }
        else
        {
            tutorialStage += 1;
        }

        // The shaper skips stage 7 (on to 8) and stage 29 (on to 30). They never show a prompt,
        // so prompt arrays still need entries at those indexes.
        if (currentTutorial == "shaper" && tutorialStage == 7)
        {
            tutorialStage = 8;
        }
        else if (currentTutorial == "shaper" && tutorialStage == 29)
        {
            tutorialStage += 1;
        }
        else if (currentTutorial == "blocker" || currentTutorial == "doodler")
        {
            if (tutorialStage == 5)
            {
                UpdateCancelTexts(LanguageManager.Instance.GetTextValue("EditorScreen38") as string);
                tutorialStage += 1;
            }
        }

        // The prompt-array length sets where the tutorial ends; the character tutorial uses Length
        // - 1, so it ends one stage earlier than its array size. For example, 16 avatar prompts
        // end the tutorial when the stage reaches 15.
        int lengthOfPromptArray = currentTutorial == "shaper" ? shaperPrompts.Length : currentTutorial == "blocker" ? blockerPrompts.Length : (currentTutorial == "character" ? avatarPrompts.Length - 1 : doodlerPrompts.Length);
        //the last prompt array element is thanks for playing => turn fireworks on
        if ((currentTutorial == "shaper" && tutorialStage == lengthOfPromptArray - 2) || (currentTutorial != "shaper" && tutorialStage == lengthOfPromptArray - 1))
        {
            fireworksOn = true;
        }

        //but if at the end of the last tutorial array stage then end it
        if (tutorialStage == lengthOfPromptArray)
        {
            SocialManager.Instance.LogAnalyticsEvent("Tutorial", "Completed tutorial", currentTutorial);

            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                SocialManager.Instance.UserCompletedTutorial(currentTutorial, null);
            }
            ExitAllTutorials();
        }
        else
        {
            if (!bottomSpeechBubbleObj.activeSelf)
            {
                bottomSpeechBubbleObj.SetActive(true);
            }

            // The bubble is shrunk to zero here so that Update grows it back toward scale 1 at
            // speechBubbleGrowthRate per frame.
            bottomSpeechBubbleObj.transform.localScale = Vector3.zero;

            // While arrowTimerCounting is on, Update toggles the arrow's visibility every 0.75 s.
            if (IsClickForProgressAvailable())
            {
                bottomNextArrow.SetActive(true);
                arrowTimerCounting = true;
            }

            //message for gestures
            if (tutorialStage == 2)
            {
                oneFingerSwipeGestureIcon.SetActive(true);
            }
            else if (tutorialStage == 3)
            {
                pinchGestureIcon.SetActive(true);
            }
            else if (tutorialStage == 4)
            {
                twoFingerDragGestureIcon.SetActive(true);
            }

            // From stage 5 the cancel label reads EditorScreen38, so CancelPressed quits from then
            // on.
            if (tutorialStage == 5)
            {
                UpdateCancelTexts(LanguageManager.Instance.GetTextValue("EditorScreen38") as string);
            }

            //they do not cross over between tools:
            if (currentTutorial == "shaper")
            {
                // The Maker3D key is the prefix followed by the stage number, for example the
                // shaper prefix followed by 12 at stage 12.
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    bottomSpeechBubbleText.text = (LanguageManager.Instance.GetTextValue(shaperPromptsKeyPrefix + tutorialStage) as string);
                }
                else
                {
                    bottomSpeechBubbleText.text = shaperPrompts[tutorialStage];
                }

                if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                {
                    bottomSpeechBubbleText.text = ArabicFixer.Fix(bottomSpeechBubbleText.text, false, false);
                }

                // Stages 2 to 4 wait for orbit, zoom and pan in turn; ProgressTutorial refuses to
                // advance while needCameraMovement is still set.
                if (tutorialStage == 2)
                {
                    needCameraMovement = true;
                }
                if (tutorialStage == 3)
                {
                    needCameraZoom = true;
                }
                if (tutorialStage == 4)
                {
                    needCameraPan = true;
                }

                // The shape section is raised to depths 13 and 14 so the add-shape list sits above
                // the shield; ExitTutorial puts both back.
                if (tutorialStage == 5)
                {
                    ShapePanelManager.Instance.tableSection3D.GetComponent<UIPanel>().depth = 13;
                    ReferenceManagerStart.Instance.shape3DInShapePanelDraggablePanel.GetComponent<UIPanel>().depth = 14;
                }

                // Stage 8 waits for the shape to be moved, which Update detects through the
                // movement threshold.
                if (tutorialStage == 8)
                {
                    needShapeMovement = true;
                }

                // The palette parent is activated and its panels are raised above the shield for
                // the colour steps at 9 to 12.
                if (tutorialStage == 9)
                {
                    ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(true);
                    ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.GetComponent<UIPanel>().depth = 16;
                    ShapePanelManager.Instance.colorsPanel.depth = 13;
                    awaitingNewColour = true;
                }
                // The 0.25 s window starts here, so the same tap that reached stage 10 cannot also
                // complete it.
                if (tutorialStage == 10)
                {
                    colourThresholdTimer = 0;
                    colourThresholdCounting = true;
                    awaitingColourPicker = true;
                }
                if (tutorialStage == 11)
                {
                    awaitingCustomColourChosen = true;
                }
                if (tutorialStage == 12)
                {
                    awaitingHiddenColourPicker = true;
                }

                if (tutorialStage == 14)
                {
                    needShapeScale = true;
                }

                if (tutorialStage == 15)
                {
                    needShapeShear = true;
                }

                if (tutorialStage == 16)
                {
                    needShapeRotate = true;
                }

                if (tutorialStage == 17)
                {
                    awaitingMenuPress = true;
                }

                // The cached icon and sprite are dropped so Update looks up the next icon by name
                // when the extrude and raise steps begin.
                if (tutorialStage == 19)
                {
                    currentIcon = null;
                    currentSprite = null;
                    swipeUpGestureIcon.SetActive(true);
                    awaitingLoweredView = true;
                }

                if (tutorialStage == 20)
                {
                    needShapeExtrude = true;
                }

                if (tutorialStage == 21)
                {
                    needShapeRaise = true;
                }

                // Stage 22 starts the five-second timer. If the delete step is still pending when
                // it expires, ShowPrompt shows the hint and starts flashing the delete icon.
                if (tutorialStage == 22)
                {
                    awaitingDelete = true;
                    StartPromptTimer();
                }

                if (tutorialStage == 23)
                {
                    // A new UIPanel at depth 13 lifts the button above the shield. Toggling the
                    // object off and on forces NGUI to re-parent its widgets to that panel.
                    // ExitTutorial destroys the panel again.
                    UIPanel textPanel = textInputButton.gameObject.AddComponent<UIPanel>();
                    textPanel.depth = 13;
                    textInputButton.gameObject.SetActive(false);
                    textInputButton.gameObject.SetActive(true);
                    awaitingText = true;
                }

                // The draw button gets the same treatment as the text button at stage 23: a panel
                // at depth 13 and an off-and-on toggle.
                if (tutorialStage == 25)
                {
                    UIPanel drawButtonPanel = ShapePanelManager.Instance.drawButton.gameObject.AddComponent<UIPanel>();
                    drawButtonPanel.depth = 13;
                    ShapePanelManager.Instance.drawButton.gameObject.SetActive(false);
                    ShapePanelManager.Instance.drawButton.gameObject.SetActive(true);
                    awaitingDrawPress = true;
                }

                // The mesh creator is shown for the drawing step; ExitTutorial also shows it if
                // the tutorial exits during stages 25 to 28.
                if (tutorialStage == 30)
                {
                    ReferenceManagerSplash.Instance.meshCreator.SetActive(true);
                    awaitingDrawnShape = true;
                }

                // The undo button is raised so the drawn shape can be undone; IsUndoLocked already
                // unlocks undo after stage 30.
                if (tutorialStage == 32)
                {
                    awaitingDrawnShapeUndo = true;
                    UIPanel undoButtonPanel = ShapePanelManager.Instance.undoButton.AddComponent<UIPanel>();
                    undoButtonPanel.depth = 13;
                    ShapePanelManager.Instance.undoButton.gameObject.SetActive(false);
                    ShapePanelManager.Instance.undoButton.gameObject.SetActive(true);
                }

                else if (tutorialStage == 35) // remove and reapply panel to finsh button
                {
                    UIPanel finishButtonPanel = ShapePanelManager.Instance.finishButton.AddComponent<UIPanel>();
                    finishButtonPanel.depth = 13;
                    ShapePanelManager.Instance.finishButton.gameObject.SetActive(false);
                    ShapePanelManager.Instance.finishButton.gameObject.SetActive(true);
                }

                // Stage 9 and stages 13–22 need a selected shape. Update uses this to place the
                // tapping finger over the first shape whenever nothing is selected.
                if (tutorialStage == 9 ||
                    (tutorialStage >= 13 && tutorialStage <= 22))
                {
                    inputNeeded = "selectedShape";
                }
                else
                {
                    inputNeeded = string.Empty;
                }
            }
            else if (currentTutorial == "blocker")
            {
                // Blocker resets inputNeeded on every stage; only stages 9, 11, 12, 14 and 16 set
                // a check that event handlers compare against.
                inputNeeded = string.Empty;

                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    bottomSpeechBubbleText.text = (LanguageManager.Instance.GetTextValue(blockerPromptsKeyPrefix + tutorialStage) as string);
                }
                else
                {
                    bottomSpeechBubbleText.text = blockerPrompts[tutorialStage];
                }

                if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                {
                    bottomSpeechBubbleText.text = ArabicFixer.Fix(bottomSpeechBubbleText.text, false, false);
                }

                //hide the mode indicators
                ReferenceManagerStart.Instance.blockerModeIndicator1.SetActive(false);
                ReferenceManagerStart.Instance.blockerModeIndicator2.SetActive(false);
                
                //camera manips
                if (tutorialStage == 2)
                {
                    needCameraMovement = true;
                }
                if (tutorialStage == 3)
                {
                    needCameraZoom = true;
                }
                if (tutorialStage == 4)
                {
                    needCameraPan = true;
                }

                //new style pointing hand icons (to highlight next needed move)
                if (tutorialStage == 5)
                {
                    pointingHand = GameObject.Instantiate(pointingHandPrefab, ReferenceManagerStart.Instance.buttonMenuVoxel.transform.position, Quaternion.identity) as GameObject;
                }
                // Stage 6 is the first blocker stage reached after the skip of 5, so the camera
                // mode button is raised here before blocks can be placed at stage 7.
                if (tutorialStage == 6)
                {
                    //Allow camera
                    UIPanel cameraPanel = ReferenceManagerStart.Instance.selectableCamera.gameObject.AddComponent<UIPanel>();
                    cameraPanel.depth = 13;
                    ReferenceManagerStart.Instance.selectableCamera.gameObject.SetActive(false);
                    ReferenceManagerStart.Instance.selectableCamera.gameObject.SetActive(true);
                }

                if (tutorialStage == 8) //add blocks and remove blocks
                {
                    //Allow addition and subtraction of single blocks so they can build
                    UIPanel addPanel = ReferenceManagerStart.Instance.selectableAdd.gameObject.AddComponent<UIPanel>();
                    addPanel.depth = 13;
                    ReferenceManagerStart.Instance.selectableAdd.gameObject.SetActive(false);
                    ReferenceManagerStart.Instance.selectableAdd.gameObject.SetActive(true);

                    UIPanel subtractPanel = ReferenceManagerStart.Instance.selectableSubtract.gameObject.AddComponent<UIPanel>();
                    subtractPanel.depth = 13;
                    ReferenceManagerStart.Instance.selectableSubtract.gameObject.SetActive(false);
                    ReferenceManagerStart.Instance.selectableSubtract.gameObject.SetActive(true);
                }
                else if (tutorialStage == 9) //continue to draw boxes
                {
                    //Confirm that they've added and removed blocks PLUS move to next stage
                    inputNeeded = "singleBlockModes";
                }
                else if (tutorialStage == 10)
                {
                    //show them the box drawing
                    UIPanel addBoxPanel = ReferenceManagerStart.Instance.selectableBoxAdd.gameObject.AddComponent<UIPanel>();
                    addBoxPanel.depth = 13;
                    ReferenceManagerStart.Instance.selectableBoxAdd.gameObject.SetActive(false);
                    ReferenceManagerStart.Instance.selectableBoxAdd.gameObject.SetActive(true);

                    UIPanel subtractBoxPanel = ReferenceManagerStart.Instance.selectableBoxSubtract.gameObject.AddComponent<UIPanel>();
                    subtractBoxPanel.depth = 13;
                    ReferenceManagerStart.Instance.selectableBoxSubtract.gameObject.SetActive(false);
                    ReferenceManagerStart.Instance.selectableBoxSubtract.gameObject.SetActive(true);
                }
                else if (tutorialStage == 11)
                {
                    //Confirm that they've drawn boxes PLUS move to next stage
                    inputNeeded = "drawBox";
                }
                else if (tutorialStage == 12)
                {
                    //Confirm that they've removed boxes PLUS move to next stage
                    inputNeeded = "removeBox";
                }

                else if (tutorialStage == 13) //painting single and box
                {
                    //Make paint toggles pop
                    UIPanel paintPanel = ReferenceManagerStart.Instance.selectablePaint.gameObject.AddComponent<UIPanel>();
                    paintPanel.depth = 13;
                    ReferenceManagerStart.Instance.selectablePaint.gameObject.SetActive(false);
                    ReferenceManagerStart.Instance.selectablePaint.gameObject.SetActive(true);

                    UIPanel boxPaintPanel = ReferenceManagerStart.Instance.selectableBoxPaint.gameObject.AddComponent<UIPanel>();
                    boxPaintPanel.depth = 13;
                    ReferenceManagerStart.Instance.selectableBoxPaint.gameObject.SetActive(false);
                    ReferenceManagerStart.Instance.selectableBoxPaint.gameObject.SetActive(true);

                    //Make palette button rise
                    ReferenceManagerStart.Instance.paletteButtons[0].transform.parent.gameObject.SetActive(true);
                    ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.GetComponent<UIPanel>().depth = 16;
                    UIPanel colorsPanel = VoxelPanelManager.Instance.colorsPanel.AddComponent<UIPanel>();
                    colorsPanel.depth = 13;
                    VoxelPanelManager.Instance.colorsPanel.SetActive(false);
                    VoxelPanelManager.Instance.colorsPanel.SetActive(true);
                }
                else if (tutorialStage == 14) //user has moved on but we are checking they used both
                {
                    //Confirm they have painted in both modes
                    inputNeeded = "singleBoxPaintModes";
                }
                else if (tutorialStage == 16)
                {
                    inputNeeded = "selectedBlockMovement";
                }
                else if (tutorialStage == 17)
                {
                    UIPanel finishButtonPanel = VoxelPanelManager.Instance.finishButton.AddComponent<UIPanel>();
                    finishButtonPanel.depth = 13;
                    VoxelPanelManager.Instance.finishButton.SetActive(false);
                    VoxelPanelManager.Instance.finishButton.SetActive(true);
                }
            }
            else if (currentTutorial == "doodler")
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    bottomSpeechBubbleText.text = (LanguageManager.Instance.GetTextValue(doodlerPromptsKeyPrefix + tutorialStage) as string);
                }
                else
                {
                    bottomSpeechBubbleText.text = doodlerPrompts[tutorialStage];
                }

                if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                {
                    bottomSpeechBubbleText.text = ArabicFixer.Fix(bottomSpeechBubbleText.text, false, false);
                }

                // The doodler camera stages mirror the shaper's stages 2 to 4.
                if (tutorialStage == 2)
                {
                    needCameraMovement = true;
                }
                else if (tutorialStage == 3)
                {
                    needCameraZoom = true;
                }
                else if (tutorialStage == 4)
                {
                    needCameraPan = true;
                }
                else if (tutorialStage == 6)
                {
                    ReferenceManagerStart.Instance.doodlerShapeGridDraggablePanel.GetComponent<UIPanel>().depth = 14;
                    UIPanel modelPanel = ReferenceManagerStart.Instance.doodlerModelPanel.AddComponent<UIPanel>();
                    modelPanel.depth = 13;
                    ReferenceManagerStart.Instance.doodlerModelPanel.SetActive(false);
                    ReferenceManagerStart.Instance.doodlerModelPanel.SetActive(true);
                }
                else if (tutorialStage == 7)
                {
                    awaitingDoodlerModelPlacement = true;
                }

                // Stage 8 completes once the movement threshold is passed while needSomeDoodling
                // is set.
                if (tutorialStage == 8)
                {
                    needSomeDoodling = true;
                }
                else if (tutorialStage == 9)
                {
                    UIPanel deleteButtonPanel = ReferenceManagerStart.Instance.doodlerDeleteButton.AddComponent<UIPanel>();
                    deleteButtonPanel.depth = 13;
                    ReferenceManagerStart.Instance.doodlerDeleteButton.SetActive(false);
                    ReferenceManagerStart.Instance.doodlerDeleteButton.SetActive(true);
                    UIPanel deleteAllPanel = ReferenceManagerStart.Instance.doodlerClearAllButton.AddComponent<UIPanel>();
                    deleteAllPanel.depth = 13;
                    ReferenceManagerStart.Instance.doodlerClearAllButton.SetActive(false);
                    ReferenceManagerStart.Instance.doodlerClearAllButton.SetActive(true);
                }
                else if (tutorialStage == 10) // remove and reapply panel to finsh button
                {
                    UIPanel finishButtonPanel = ReferenceManagerStart.Instance.doodlerFinishButton.AddComponent<UIPanel>();
                    finishButtonPanel.depth = 13;
                    ReferenceManagerStart.Instance.doodlerFinishButton.SetActive(false);
                    ReferenceManagerStart.Instance.doodlerFinishButton.SetActive(true);
                }
            }
            else if (currentTutorial == "character")
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    bottomSpeechBubbleText.text = (LanguageManager.Instance.GetTextValue(avatarPromptsKeyPrefix + tutorialStage) as string);
                }
                else
                {
                    bottomSpeechBubbleText.text = avatarPrompts[tutorialStage];
                }

                if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                {
                    bottomSpeechBubbleText.text = ArabicFixer.Fix(bottomSpeechBubbleText.text, false, false);
                }

                if (tutorialStage == 1)
                {
                    awaitingCharSpawn = true;
                }
                else if (tutorialStage == 2)
                {
                    //my workaround for allowing skipping camera controls non-scripted
                    cancelButtonRight.SetActive(true);

                    if (SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        UpdateCancelTexts(LanguageManager.Instance.GetTextValue("EditorScreen2") as string);
                    }
                    else
                    {
                        UpdateCancelTexts("SKIP CAMERA CONTROLS");
                    }

                    needCameraMovement = true;
                }
                else if (tutorialStage == 3)
                {
                    needCameraZoom = true;
                }
                else if (tutorialStage == 4)
                {
                    needCameraPan = true;
                }

                else if (tutorialStage == 5)
                {
                    Controller.Instance.SetSliders("overview");
                }
                else if (tutorialStage == 6)
                {
                    needSliderMovement = true;
                }

                else if (tutorialStage == 7)
                {
                    ReferenceManagerStart.Instance.UIPanelAvatar.SetActive(true);
                    pointingHand = GameObject.Instantiate(pointingHandPrefab, ReferenceManagerStart.Instance.silhouettePos.position, Quaternion.identity) as GameObject;
                    // The hand sprite is moved onto the Popups layer so it renders with the avatar
                    // popup panel and is not hidden behind it.
                    pointingHand.transform.Find("PointingHandSprite").gameObject.layer = LayerMask.NameToLayer("Popups");
                }
                else if (tutorialStage == 8)
                {
                    needSlidersSet = true;
                }

                else if (tutorialStage == 10)
                {
                    awaitingPoseSelection = true;
                    pointingHand = GameObject.Instantiate(pointingHandPrefab, ReferenceManagerStart.Instance.poseTabPos.position, Quaternion.identity) as GameObject;
                    pointingHand.transform.Find("PointingHandSprite").gameObject.layer = LayerMask.NameToLayer("Popups");
                    // A 270° rotation points the hand sideways at the tab instead of downward.
                    pointingHand.transform.Rotate(0, 0, 270);
                }

                else if (tutorialStage == 12)
                {
                    characterAnimationPopupCollider.enabled = true;
                    awaitingNewAnimation = true;
                }
                else if (tutorialStage == 13)
                {
                    awaitingCharacterPause = true;
                    characterPlayPauseCollider.enabled = true;
                }

                else if (tutorialStage == 14)
                {
                    pointingHand = GameObject.Instantiate(pointingHandPrefab, ReferenceManagerStart.Instance.attributeTabPos.position, Quaternion.identity) as GameObject;
                    pointingHand.transform.Find("PointingHandSprite").gameObject.layer = LayerMask.NameToLayer("Popups");
                    pointingHand.transform.Rotate(0, 0, 270);
                    handOnAttributesTab = true;
                }
            }
        }
    }

    /// <summary>
    /// Works in three modes. Unlock false with no target leaves only the camera enabled. Unlock
    /// true with no target enables every button. With a target, a disabled button is enabled only
    /// if it is the target, and enabled buttons stay enabled. For example, targeting the paint
    /// button while only the camera is enabled leaves both enabled.
    /// </summary>
    void SetLockedStateOfBlockerSelectableButton(bool unlock, UIButtonSelectable buttonToUnlock = null)
    {
        foreach (UIButtonSelectable item in ReferenceManagerStart.Instance.allBlockerModeButtons)
        {
            // The current enabled state is kept when no rule below applies, for example when
            // unlocking a specific button that is already enabled.
            bool newEnabledState = item.enabled;
            // Locking with no target leaves only the camera button usable.
            if (!unlock && buttonToUnlock == null)
            {//As in onlyunlock camera
                newEnabledState = (item == ReferenceManagerStart.Instance.selectableCamera);
            }
            else if (unlock && buttonToUnlock == null)
            {
                //Normal unlock eventually all in tutorial
                newEnabledState = true;
            }
            else if (buttonToUnlock != null && item.enabled == false)
            {//Stage specific unlock
                newEnabledState = (item == buttonToUnlock);
            }
            item.enabled = newEnabledState;
            // The button colour is refreshed to match the new enabled state.
            item.UpdateColor(newEnabledState, true);
        }
    }
    #endregion

    #region Driven by update loop - for animations etc

    /// <summary>
    /// Does nothing when no tweener is attached, so the undo sprite's scale is left as it is.
    /// </summary>
    public void RemoveScaleTweener()
    {
        if (_undoScaleTweener)
        {
            // The tweened undo sprite is reset to unit scale, because destroying the tweener
            // leaves it mid-pulse.
            Destroy(_undoScaleTweener);
            undoButtonSprite.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// An empty type hides the tooltip panel. For a type seen for the first time, the next tick is
    /// shown and the control's colour is restored. For example, using scale, then rotate, then
    /// shear shows ticks 0, 1 and 2 and brings up the lower-camera hint. A repeated type only shows
    /// its tooltip again.
    /// </summary>
    public void ToggleTooltip(string type)
    {
        if (type == string.Empty)
        {
            tooltipPanel.SetActive(false);
        }
        else
        {
            if (!usedManipulationControls.Contains(type))
            {
                usedManipulationControls.Add(type);
                // Ticks are shown in the order of first use, not per control, so manipulationTicks
                // needs at least six entries.
                manipulationTicks[usedManipulationControls.Count - 1].SetActive(true);
                foreach (GameObject thing in manipulationControls)
                {
                    if (thing.name == type)
                    {
                        // Restoring the colour here, together with the used-name check in Update,
                        // stops that control from blinking.
                        thing.transform.Find("Background").GetComponent<UISprite>().color = manipControlOriginalColour;
                    }
                }
                // After all six controls have been used: at stage 8 the next arrow starts pulsing;
                // otherwise the tutorial jumps to stage 9 and the tooltip is hidden.
                if (usedManipulationControls.Count == 6)
                {
                    if (tutorialStage == 8)
                    {
                        bottomNextArrow.GetComponentInChildren<TweenColor>().enabled = true;
                    }
                    else
                    {
                        // Forcing stage 9 skips the tap arrow, and the early return means the
                        // sixth tooltip is never shown.
                        ProgressTutorial(9);
                        tooltipPanel.SetActive(false);
                        HideLowerCameraGestureIcon();
                        return;
                    }
                }
            }
            // The panel is shown again for every non-empty type, including repeats.
            tooltipPanel.SetActive(true);
            for (int t = 0; t < manipulationTooltips.Length; t++)
            {
                manipulationTooltips[t].SetActive(manipulationTooltips[t].name == type ? true : false);
            }

            // Once scale, rotate and shear are the first three used, the lower-camera hint
            // appears, and only in normal manipulation mode.
            if (usedManipulationControls.Count == 3
                && usedManipulationControls.Contains("ScaleIcon")
                && usedManipulationControls.Contains("RotateIcon")
                && usedManipulationControls.Contains("ShearIcon")
                && ShapeManager.Instance.mode == ShapeManager.EnuManipulationMode.Normal
                && !lowerCameraGestureIcon.activeSelf)
            {
                lowerCameraGestureIcon.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Safe to call when the icon is unassigned, thanks to the null check.
    /// </summary>
    public void HideLowerCameraGestureIcon()
    {
        if (lowerCameraGestureIcon != null)
        {
            lowerCameraGestureIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Clears promptTimerCounting first, so the expiry check in Update calls this only once per
    /// timer start.
    /// </summary>
    public void ShowPrompt(string prompt = "")
    {
        promptTimerCounting = false;
        if (!promptObject.activeSelf)
        {
            promptObject.SetActive(true);
        }

        // A non-empty prompt is ignored; text is filled in only for shaper stage 22.
        if (prompt != string.Empty)
        {
        }
        else
        {
            if (currentTutorial == "shaper" && tutorialStage == 22)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    promptLabel.text = (LanguageManager.Instance.GetTextValue("EditorScreen39") as string);
                }
                else
                {
                    promptLabel.text = "Look at the shape from above!";
                }

                // This flag makes Update flash the delete icon.
                promptedDelete = true;
                if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                {
                    promptLabel.text = ArabicFixer.Fix(promptLabel.text, false, false);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing if the prompt is already hidden, so ProgressTutorial can call it on every
    /// stage.
    /// </summary>
    void HidePrompt()
    {
        if (promptObject.activeSelf)
        {
            promptLabel.text = string.Empty;
            promptObject.SetActive(false);
        }
    }

    /// <summary>
    /// Update drives every timer, the bubble growth, completion detection, icon flashing, the
    /// finger placement and the fireworks.
    /// </summary>
    void Update()
    {
        if (promptTimerCounting)
        {
            promptTimer -= Time.deltaTime;
            // Once the prompt timer expires it keeps calling ShowPrompt each frame; ShowPrompt
            // clears promptTimerCounting on its first call.
            if (promptTimer < 0)
            {
                ShowPrompt();
            }
        }

        // The arrow toggles on and off every 0.75 s until ProgressTutorial or ExitAllTutorials
        // stops the blinking.
        if (arrowTimerCounting)
        {
            arrowTimer -= Time.deltaTime;
            if (arrowTimer < 0)
            {
                bottomNextArrow.SetActive(!bottomNextArrow.activeSelf);
                arrowTimer = 0.75f;
            }
        }
        // The timer only counts up here and is compared with 0.25 in ProgressTutorial.
        if (colourThresholdCounting)
        {
            colourThresholdTimer += Time.deltaTime;
        }

        if (bottomSpeechBubbleObj.activeSelf)
        {
            // The bubble grows until it is within 0.01 of 1. If the growth rate is at least 0.02
            // the scale can step past that window and keep growing.
            if (!RoughlyEqual(bottomSpeechBubbleObj.transform.localScale.x, 1f))
            {
                // Only the x scale is read, and all three axes are set from it, so the bubble
                // stays uniform. At a rate of 0.05 it goes from 0 to about 1 in 20 frames.
                float i = bottomSpeechBubbleObj.transform.localScale.x;
                bottomSpeechBubbleObj.transform.localScale = new Vector3(i + speechBubbleGrowthRate, i + speechBubbleGrowthRate, i + speechBubbleGrowthRate);
            }
        }

        // Any pending gesture or input step completes once accumulated camera movement exceeds the
        // inspector threshold. Block and slider steps use a fixed threshold of 3.
        if (((needCameraMovement ||
             needCameraZoom     ||
             needCameraPan      ||
             needShapeMovement  ||
             needShapeScale     ||
             needShapeShear     ||
             needShapeRotate    ||
             needShapeExtrude   ||
             needShapeRaise     ||
             needSomeDoodling   ||
             needSliderMovement ||
             inputNeeded != string.Empty) && 
             cameraMovementReceived > amountOfCameraMovementRequired) ||
            ((needBlocksPlaced || needBlocksDeleted || needSlidersSet) &&
             cameraMovementReceived > 3f))
        {
            // Completion goes through the slogan, whose coroutine advances the stage two seconds
            // later.
            EncourageWithSlogan();
            if (oneFingerSwipeGestureIcon)
            {
                oneFingerSwipeGestureIcon.SetActive(false);
            }
            if (pinchGestureIcon)
            {
                pinchGestureIcon.SetActive(false);
            }
            if (twoFingerDragGestureIcon)
            {
                twoFingerDragGestureIcon.SetActive(false);
            }
            if (swipeUpGestureIcon)
            {
                swipeUpGestureIcon.SetActive(false);
            }

            // Every need flag is cleared at once, because only one step is pending at a time.
            needCameraMovement = false;
            needCameraZoom = false;
            needCameraPan = false;
            needShapeMovement = false;
            needShapeScale = false;
            needShapeShear = false;
            needShapeRotate = false;
            needShapeExtrude = false;
            needShapeRaise = false;
            promptedDelete = false;
            needSomeDoodling = false;
            needSlidersSet = false;
            cameraMovementReceived = 0;

            currentIcon = null;
            // The flashed icon's colour is restored before the reference is dropped, so it is not
            // left in the flash colour.
            if (currentSprite != null)
            {
                currentSprite.color = origColour;
                currentSprite = null;
            }
            // needBlocksPlaced, needBlocksDeleted and needSliderMovement are cleared last, with
            // the other block and slider flags.
            needBlocksPlaced = false;
            needBlocksDeleted = false;
            needSliderMovement = false;
        }

        //check for whether to add flash to extra panel bits - general code only, 
        //still need stage-specific code to detect relevant user input

        if (needShapeScale || needShapeShear || needShapeRotate || needShapeExtrude || needShapeRaise || awaitingMenuPress || promptedDelete)
        {
            // The icon is looked up by name until it appears, because the manipulation menu may
            // not exist yet when the step begins.
            if (currentIcon == null)
            {
                // The checks run in a fixed order (scale, shear, rotate, extrude, raise, menu,
                // delete), so the first pending flag whose icon exists is the one chosen.
                if (needShapeScale && GameObject.Find("ScaleIcon") != null)
                {
                    currentIcon = GameObject.Find("ScaleIcon").gameObject;
                }
                else if (needShapeShear && GameObject.Find("ShearIcon") != null)
                {
                    currentIcon = GameObject.Find("ShearIcon").gameObject;
                }
                else if (needShapeRotate && GameObject.Find("RotateIcon") != null)
                {
                    currentIcon = GameObject.Find("RotateIcon").gameObject;
                }
                else if (needShapeExtrude && GameObject.Find("ExtrudeIcon") != null)
                {
                    currentIcon = GameObject.Find("ExtrudeIcon").gameObject;
                }
                else if (needShapeRaise && GameObject.Find("RaiseIcon") != null)
                {
                    currentIcon = GameObject.Find("RaiseIcon").gameObject;
                }
                else if (awaitingMenuPress && GameObject.Find("MenuIcon") != null)
                {
                    currentIcon = GameObject.Find("MenuIcon").gameObject;
                }
                else if (promptedDelete && GameObject.Find("DeleteIcon") != null)
                {
                    currentIcon = GameObject.Find("DeleteIcon").gameObject;
                }

            }
            else
            {
                // The sprite is cached only while one of the flash flags is still set, so a
                // cleared step does not capture a new original colour.
                if (needShapeScale || needShapeShear || needShapeRotate || awaitingMenuPress || promptedDelete || needShapeExtrude || needShapeRaise)
                {
                    if (currentSprite == null)
                    {
                        // The original colour is captured once per icon so the flash can alternate
                        // back to it.
                        currentSprite = currentIcon.transform.Find("Background").GetComponent<UISprite>();
                        origColour = currentSprite.color;
                    }
                }

                // The flash stays idle until a sprite is cached, because the colour change
                // requires currentSprite.
                flashTimer -= Time.deltaTime;
                if (flashTimer < 0 && currentSprite != null)
                {
                    bounce = !bounce;
                    if (bounce)
                    {
                        currentSprite.color = flashColour;
                    }
                    else
                    {
                        currentSprite.color = origColour;
                    }
                    flashTimer = 0.75f;
                }
            }
        }

        // Any of these four tags makes the tapping finger follow the first shape while nothing is
        // selected.
        if (inputNeeded == "manipulationDescriptions" || inputNeeded == "deleteShape" || inputNeeded == "openMenu" || inputNeeded == "selectedShape")
        {
            // The finger is placed over the first shape by projecting from the editor camera to
            // screen space and then into the popups camera.
            if (ShapeManager.Instance.selectedShapes.Count == 0 && ShapeManager.Instance.shapes.Count > 0)
            {
                // WorldToScreenPoint returns a Vector3; storing it in a Vector2 drops the depth,
                // so ScreenToWorldPoint gets a z of 0 and places the point at the popups camera's
                // own depth.
                Vector2 shapePosWorld = ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(ShapeManager.Instance.shapes[0].transform.position);
                Vector3 handPos = ReferenceManagerSplash.Instance.popupsCamera.ScreenToWorldPoint(shapePosWorld);
                handPos += tappingHandOffset;

                if (!tappingFingerIcon.activeSelf)
                {
                    tappingFingerIcon.SetActive(true);
                }
                tappingFingerIcon.transform.position = handPos;
            }
            else if (tappingFingerIcon.activeSelf)
            {
                tappingFingerIcon.SetActive(false);
            }
        }

        // Controls not yet used blink every 0.75 s. This shares flashTimer and bounce with the
        // icon flash above.
        if (inputNeeded == "manipulationDescriptions" && manipulationControls.Count > 0)
        {
            flashTimer -= Time.deltaTime;
            if (flashTimer < 0)
            {
                bounce = !bounce;
                foreach (GameObject control in manipulationControls)
                {
                    if (!usedManipulationControls.Contains(control.name))
                    {
                        if (bounce)
                        {
                            control.transform.Find("Background").GetComponent<UISprite>().color = flashColour;
                        }
                        else
                        {
                            control.transform.Find("Background").GetComponent<UISprite>().color = manipControlOriginalColour;
                        }
                    }
                }
                flashTimer = 0.75f;
            }
        }

        // Fireworks spawn around the centre of the popups camera's view, one unit in front of it,
        // until ExitAllTutorials clears fireworksOn.
        if (fireworksOn)
        {
            fireworksTimer -= Time.deltaTime;
            if (fireworksTimer < 0)
            {
                Vector3 position = ReferenceManagerSplash.Instance.popupsCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 1));
                // The integer Range(-1, 1) returns only -1 or 0, so horizontal offsets are whole
                // units.
                position.x += UnityEngine.Random.Range(-1, 1);
                position.y += UnityEngine.Random.Range(-0.75f, 0.75f);
                Instantiate(fireworkPrefabs[UnityEngine.Random.Range(0, fireworkPrefabs.Length)], position, Quaternion.identity);
                // The next firework fires after a random delay of 0.5–1.25 s.
                fireworksTimer = UnityEngine.Random.Range(0.5f, 1.25f);
            }
        }
    }
    #endregion

    /// <summary>
    /// Used only to stop the speech bubble from growing once its scale is within the tolerance of
    /// 1.
    /// </summary>
    bool RoughlyEqual(float a, float b)
    {
        float tolerance = 0.01f;

        // The check is strictly less than 0.01, so a difference of exactly 0.01 does not count as
        // equal.
        return Math.Abs(a - b) < tolerance;
    }
}
