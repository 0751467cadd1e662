/*
 * Turns UI clicks into app actions: each EventManager carries a click type and an optional target
 * object, set in the scene or added at runtime, and OnClick switches on the type. Many branches
 * pick their behaviour from the name of the button, its parent or its target, so scene object
 * names are part of the contract. State lives in singleton managers, and social actions send
 * requests through SocialManager with HandleSocialEvents as the reply object. Static helpers
 * switch editor and home screen cameras by design type, and SaveToDisk writes design meshes as STL
 * files, for some types merged by an external process.
 */
#define DEBUG_RECYCLING
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using BooleanRTLib;
using CsgUnityMaster;
using UnityEngine;
using System.Diagnostics;

using Path = System.IO.Path;

using rnd = UnityEngine.Random;
using SmartLocalization;
using Debug = UnityEngine.Debug;
using File = System.IO.File;
using Math3d = CsgUnityMaster.Math3d;

/// <summary>
/// OnClick is the entry point for each configured button. It is reached through the NGUI event
/// system, and also when HidePanel sends an "OnClick" message to its target. The two public fields
/// below decide which action a given button performs.
/// </summary>
public class EventManager : MonoBehaviour
{
    /// <summary>
    /// Unity stores serialized enum fields as their integer values, so the explicit numbers keep
    /// existing buttons mapped to the same action when members are added or removed. The gaps are
    /// unassigned values: CancelMeshCreation is 24 and ChangeGallery is pinned at 27, so 25 and 26
    /// have no member.
    /// </summary>
    public enum enuClickType
    {
        #region Custom Tabs Actions

        InstantiateObject,
        RateOrUnrateComment,
        Undo,
        Redo,
        Delete,
        SelectTextInput,
        ShareDesign,
        HideDesignDetailsPanel,
        /// <summary>
        /// DuplicateLayer is pinned at 9, so 8 has no member, and the members after it continue
        /// from 9, with ShowPopup at 10.
        /// </summary>
        DuplicateLayer = 9,
        ShowPopup,
        HidePanel,
        IncrementCurveCount,
        DecrementCurveCount,
        ShowPopupScreen,
        DeleteDesign,
        AddNewTag,
        LikeOrUnlikeDesign,
        Submit,
        LeaveEditor,
        FavoriteOrUnfavoriteDesign,
        LogOut,
        FinishMeshCreation,
        CreateOrEditMesh,
        CancelMeshCreation,
        ChangeGallery = 27,
        ClosePopup,
        SwitchToEditor,
        PanelSlider,
        MoveUp,
        MoveDown,
        MoveTop,
        MoveBottom,
        MultiSelectOn,
        MultiSelectOff,
        FontChange = 42,
        FollowOrUnfollowUser,
        SetUserInfo,
        ShowUserPopup,

        SubtractShape = 48,
        EnableMode,
        ClearAll,
        DeleteDoodle,
        UndoDoodle,
        SwapDoodlerModels,
        DrawShape,
        ToggleRotateMode,
        ToggleScaleMode,

        GradientLinear = 100,
        GradientRadial,
        GradientColor1,
        GradientColor2,
        GradientReverse,
        TextureColorClick,
        GradientClick,
        IncrementOutlineWidth,
        DecrementOutlineWidth,
        FillColor,
        OutlineColor,
        SearchDesigns = 112,
        EyeDropper,
        ExpandMusic = 117,
        ExpandTimeLine,
        ShowImageFileBrowser,
        ShapeTypeChange,
        PointTypeChange,
        PointDelete,
        EnableOrDisableObject,
        ShowTextInputPopup,
        MakeGradientHorizontal = 126,
        MakeGradientVertical,
        ZoomToNormal,
        ZoomIn,

        Buy = 200,
        Show3DView,
        SkipLogin,
        LogInWithFacebook = 204,
        ShareOnFacebook,
        GradientFlat,
        ShowHideBtnCustomise,
        LogOutFromFacebook,
        SaveToDisk,
        ResetPassword,
        Maker3DChangeBG,
        Maker3DChangeColor,
        AddToStickers,
        ProgressTutorial = 215,
        SetAvatarSliders,
        OpenWebsite,
        SetAvatarMode,
        AddComment = 220,
        CancelComment,
        AddToCart = 226,
        OpenShoppingCart,
        RemoveFromCart,
        SetBlockerMode,
        ToggleDimensions,
        ShowModulePurchase,
        ProgressOllieTutorial,
        CancelTutorial,
        ExitApplication,
        ChangeLanguage,
        ToggleGearMachine,
        ShowSaveMessage,
        MinMaxWindow,
        ShowUserPasswordPopup = 240,
        ShowUserSettings,

        #endregion
    }

    /// <summary>
    /// Defaults to 0, which is InstantiateObject, so a button left on the default type clones
    /// objectToUse when clicked, or does nothing if no target is set.
    /// </summary>
    public enuClickType              clicktype = 0;
    /// <summary>
    /// The action's target, whose meaning depends on clicktype. It can be a prefab to clone or open
    /// as a popup, a panel to toggle or slide, a popup to message, or a colour swatch. ClosePopup
    /// returns early when it is null, but many other actions read it without a null check.
    /// </summary>
    public GameObject                objectToUse = null;

    public static GameObject _3DUIPanel;
    public static GameObject _DoodlerUIPanel;
    /// <summary>
    /// When this is set and enabled, ZoomToNormal and ZoomIn clicks go to SkateboardTouchActions
    /// instead of the 2D canvas zoom.
    /// </summary>
    public static Camera skateboard3DCamera;

    public static string moduleChosen;

    /// <summary>
    /// Switches the editor camera set, module panels and slide-menu buttons for the current design,
    /// then applies a shared tail in both directions. Each camera has both its Camera and its
    /// UICamera toggled, so rendering and NGUI input go on and off together. It reads ShapeManager,
    /// DesignManager and both reference managers through their Instance properties, so those must
    /// already exist.
    /// </summary>
    public static void EnableEditorCameras(bool enable)
    {
        // Avatar, Doodler and Voxel designs each get their own camera and panel set. Everything
        // else, including a null design or a disable call, goes to the default 3D branch, which is
        // the only path that turns cameras off.
        if (enable && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Avatar)
        {
            if (ReferenceManagerSplash.Instance.editorShapesCamera != null)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.enabled = enable;
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UICamera>().enabled = enable;

                // In image-maker mode the canvas zoom is reset as soon as the shapes camera comes
                // on.
                if (SocialManager.Instance.isImageMaker)
                {
                    ShapeManager.Instance.ZoomCanvasToNormal();
                }
            }
            if (ReferenceManagerSplash.Instance.manipulationControlsCamera != null)
            {
                ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = enable;
                ReferenceManagerSplash.Instance.manipulationControlsCamera.GetComponent<UICamera>().enabled = enable;
            }
            if (ReferenceManagerStart.Instance.otherUICamera != null)
            {
                ReferenceManagerStart.Instance.otherUICamera.enabled = enable;
                ReferenceManagerStart.Instance.otherUICamera.GetComponent<UICamera>().enabled = enable;
            }
            if (ReferenceManagerStart.Instance.uiBarsEditorScreenCamera != null)
            {
                ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.enabled = enable;
                ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.GetComponent<UICamera>().enabled = enable;
            }

            // The viewport rect has to be set before the viewport is re-enabled, so the first
            // frame draws with the right bounds.
            if (enable) ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.normalBottomRight;
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().enabled = enable;


            // Avatar designs use none of the three module panels, so all three are hidden. The
            // tool tabs are also hidden in the shared tail below.
            if (DesignManager.Instance.UIPanel3D != null) DesignManager.Instance.UIPanel3D.SetActive(false);
            if (DesignManager.Instance.UIPanelDoodler != null) DesignManager.Instance.UIPanelDoodler.SetActive(false);
            if (DesignManager.Instance.UIPanelVoxel != null) DesignManager.Instance.UIPanelVoxel.SetActive(false);

            #region Tutorial related code

            // If tutorial is running, check if the user has constructed the avatar. If so, progress the tutorial
            if (Controller.Instance.characterTutorialActive && TutorialManager.Instance.tutorialStage == 0)
            {
                TutorialManager.Instance.ProgressTutorial();
            }

            #endregion
        }
        else if (enable && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Doodler)
        {
            // Doodler mode turns on the shapes, UI bars and other UI cameras but leaves
            // manipulationControlsCamera as it is. It recenters the design as soon as the shapes
            // camera is on.
            if (ReferenceManagerSplash.Instance.editorShapesCamera != null)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.enabled = enable;
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UICamera>().enabled = enable;
                ShapeManager.Instance.ReCenterDesignToCamera();
            }
            if (ReferenceManagerStart.Instance.uiBarsEditorScreenCamera != null)
            {
                ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.enabled = enable;
                ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.GetComponent<UICamera>().enabled = enable;
            }
            if (ReferenceManagerStart.Instance.otherUICamera != null)
            {
                ReferenceManagerStart.Instance.otherUICamera.enabled = enable;
                ReferenceManagerStart.Instance.otherUICamera.GetComponent<UICamera>().enabled = enable;
            }

            if (enable) ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.normalBottomRight;
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().enabled = enable;


            if (DesignManager.Instance.UIPanel3D != null) DesignManager.Instance.UIPanel3D.SetActive(false);
            // Only the Doodler panel stays visible here. The Voxel branch below does the same with
            // its own panel and slide menu.
            if (DesignManager.Instance.UIPanelDoodler != null) DesignManager.Instance.UIPanelDoodler.SetActive(true);
            if (DesignManager.Instance.UIPanelVoxel != null) DesignManager.Instance.UIPanelVoxel.SetActive(false);

            // The other modules' menu buttons are hidden only if they pass Unity's object truth
            // test, which is false for null or destroyed objects.
            if (ReferenceManagerStart.Instance.buttonMenu3D) ReferenceManagerStart.Instance.buttonMenu3D.SetActive(false);
            if (ReferenceManagerStart.Instance.buttonMenuVoxel) ReferenceManagerStart.Instance.buttonMenuVoxel.SetActive(false);
            // The slide-menu button is shown only while its panel is neither slid in nor sliding,
            // and never in Competition.
            ReferenceManagerStart.Instance.buttonMenuDoodler.SetActive(enable && !ReferenceManagerStart.Instance.slidePanelDoodler.isSlideIn && !ReferenceManagerStart.Instance.slidePanelDoodler.currentlySliding && DesignManager.Instance.currentModule != EnuDesignType.Competition);

            #region Tutorial related code

            // Stage 0 is the point where the tutorial waits for the editor to open, so the
            // tutorial only moves forward on the first entry.
            if (Singleton<DoodlerIO>.Instance.doodlerTutorialActive && TutorialManager.Instance.tutorialStage == 0)
            {
                TutorialManager.Instance.ProgressTutorial();
            }

            #endregion

            if (ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.activeSelf && enable)
            {
                ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.SetActive(false);
            }

            // doodlerIsActive is set on entry to a Doodler design. This branch is never reached
            // when disabling, because it requires enable.
            Singleton<DoodlerIO>.Instance.doodlerIsActive = true;
        }
        else if (enable && ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
        {
            // Voxel mode turns on the same cameras as Avatar plus the fold-out category camera. It
            // recenters the design and shows only the Voxel panel and menu button.
            if (ReferenceManagerSplash.Instance.editorShapesCamera != null)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.enabled = enable;
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UICamera>().enabled = enable;
                ShapeManager.Instance.ReCenterDesignToCamera();
            }
            if (ReferenceManagerSplash.Instance.manipulationControlsCamera != null)
            {
                ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = enable;
                ReferenceManagerSplash.Instance.manipulationControlsCamera.GetComponent<UICamera>().enabled = enable;
            }
            if (ReferenceManagerStart.Instance.uiBarsEditorScreenCamera != null)
            {
                ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.enabled = enable;
                ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.GetComponent<UICamera>().enabled = enable;
            }
            if (ReferenceManagerStart.Instance.otherUICamera != null)
            {
                ReferenceManagerStart.Instance.otherUICamera.enabled = enable;
                ReferenceManagerStart.Instance.otherUICamera.GetComponent<UICamera>().enabled = enable;
            }

            if (enable) ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.normalBottomRight;
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().enabled = enable;
            
            // Only the Voxel branch and the default branch drive FoldOutCategoryCamera. Avatar and
            // Doodler entries leave it in whatever state it had.
            ReferenceManagerStart.Instance.FoldOutCategoryCamera.enabled = enable;
            ReferenceManagerStart.Instance.FoldOutCategoryCamera.GetComponent<UICamera>().enabled = enable;

            if (DesignManager.Instance.UIPanel3D != null) DesignManager.Instance.UIPanel3D.SetActive(false);
            if (DesignManager.Instance.UIPanelDoodler != null) DesignManager.Instance.UIPanelDoodler.SetActive(false);
            if (DesignManager.Instance.UIPanelVoxel != null) DesignManager.Instance.UIPanelVoxel.SetActive(true);

            if (ReferenceManagerStart.Instance.buttonMenu3D) ReferenceManagerStart.Instance.buttonMenu3D.SetActive(false);
            if (ReferenceManagerStart.Instance.buttonMenuDoodler) ReferenceManagerStart.Instance.buttonMenuDoodler.SetActive(false);
            ReferenceManagerStart.Instance.buttonMenuVoxel.SetActive(enable && !ReferenceManagerStart.Instance.slidePanelVoxel.isSlideIn && !ReferenceManagerStart.Instance.slidePanelVoxel.currentlySliding && DesignManager.Instance.currentModule != EnuDesignType.Competition);

            // Every Voxel entry marks the voxel world active and resets the terrain modifier's
            // counting flag to false.
            Singleton<World>.Instance.isActive = true;
            Singleton<World>.Instance.modifyTerrain.counting = false;

            #region Tutorial related code

            if (Singleton<World>.Instance.blockerTutorialActive && TutorialManager.Instance.tutorialStage == 0)
            {
                TutorialManager.Instance.ProgressTutorial();
            }

            #endregion

            if (ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.activeSelf && enable)
            {
                ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.SetActive(false);
            }
        }
        else
        {
            // The panel and button assignments in this branch also run for disable calls.
            // Disabling for any design type therefore leaves UIPanel3D active, hides the Doodler
            // and Voxel panels, and hides all three menu buttons.
            if (ReferenceManagerSplash.Instance.editorShapesCamera != null)
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.enabled = enable;
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UICamera>().enabled = enable;

                if (enable)
                {
                    // A missing design counts as NoModule and gets the normal viewport corner.
                    // Only Hero switches to heroBottomRight.
                    var enuDesignType = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.NoModule;
                    if (enuDesignType == EnuDesignType.Hero)
                    {
                        // Hero designs use a different viewport corner from every other type.
                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.heroBottomRight;
                    }
                    else
                    {
                        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.normalBottomRight;
                    }
                }
                ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().enabled = enable;

                if (SocialManager.Instance.isImageMaker)
                {
                    ShapeManager.Instance.ZoomCanvasToNormal();
                }
            }
            if (ReferenceManagerStart.Instance.uiBarsEditorScreenCamera != null)
            {
                ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.enabled = enable;
                ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.GetComponent<UICamera>().enabled = enable;
            }
            if (ReferenceManagerSplash.Instance.manipulationControlsCamera != null)
            {
                ReferenceManagerSplash.Instance.manipulationControlsCamera.enabled = enable;
                ReferenceManagerSplash.Instance.manipulationControlsCamera.GetComponent<UICamera>().enabled = enable;
            }
            if (ReferenceManagerStart.Instance.otherUICamera != null)
            {
                ReferenceManagerStart.Instance.otherUICamera.enabled = enable;
                ReferenceManagerStart.Instance.otherUICamera.GetComponent<UICamera>().enabled = enable;
            }

            ReferenceManagerStart.Instance.FoldOutCategoryCamera.enabled = enable;
            ReferenceManagerStart.Instance.FoldOutCategoryCamera.GetComponent<UICamera>().enabled = enable;

            if (DesignManager.Instance.UIPanel3D != null) DesignManager.Instance.UIPanel3D.SetActive(true);
            if (DesignManager.Instance.UIPanelDoodler != null) DesignManager.Instance.UIPanelDoodler.SetActive(false);
            if (DesignManager.Instance.UIPanelVoxel != null) DesignManager.Instance.UIPanelVoxel.SetActive(false);

            if (ReferenceManagerStart.Instance.buttonMenuDoodler) ReferenceManagerStart.Instance.buttonMenuDoodler.SetActive(false);
            if (ReferenceManagerStart.Instance.buttonMenuVoxel) ReferenceManagerStart.Instance.buttonMenuVoxel.SetActive(false);
            ReferenceManagerStart.Instance.buttonMenu3D.SetActive(enable && !ReferenceManagerStart.Instance.slidePanel3D.isSlideIn && !ReferenceManagerStart.Instance.slidePanel3D.currentlySliding && DesignManager.Instance.currentModule != EnuDesignType.Competition);

            #region Tutorial related code

            if (ShapeManager.Instance.shaperTutorialActive && TutorialManager.Instance.tutorialStage == 0)
            {
                TutorialManager.Instance.ProgressTutorial();
            }

            #endregion

            if (ReferenceManagerStart.Instance.shaperCustomColorPickerPanel && ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.activeSelf && enable)
            {
                DesignManager.Instance.HideColourPicker();
            }
        }

        if (enable)
        {
            // The type is read again because every branch shares this tail. With no design it is
            // NoModule, which does not hide the tabs by itself; ownership and module still decide.
            EnuDesignType designType = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetDesign().designType : EnuDesignType.NoModule;
            // The tool tabs are for owners only, and never shown in Competition or for Avatar,
            // Doodler or Hero designs.
            ReferenceManagerStart.Instance.tabButtonParent.SetActive(DesignManager.Instance.ownerOfCurrentDesign && DesignManager.Instance.currentModule != EnuDesignType.Competition && designType != EnuDesignType.Avatar && designType != EnuDesignType.Doodler && designType != EnuDesignType.Hero);
            // Every editor entry reopens the tools tab, whichever tab was visible before.
            DesignManager.Instance.SetVisibleTab(ReferenceManagerStart.Instance.toolsTabButton);

            if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().bgColor != null)
            {
                DesignManager.Instance.UpdateSelectedBgColorButton(ShapeManager.Instance.GetDesign().bgColor);
            }

            LoginRegistationManagerNew.Instance.backButton.SetActive(true);

            // The friendly module name becomes part of the screen name. With no design loaded the
            // name is "none", so a plain visit logs "none editor".
            string analyticsModuleName = ShapeManager.Instance.GetDesign() != null ? ShapeManager.Instance.GetFriendlyModuleName(ShapeManager.Instance.GetDesign().designType) : "none";
            // A running tutorial takes priority over Competition, so a tutorial inside Competition
            // still logs "<name> tutorial". Competition logs which of its two tabs is selected.
            if (TutorialManager.Instance.IsATutorialRunning())
            {
                SocialManager.Instance.LogAnalyticsScreen(analyticsModuleName + " tutorial");
            }
            else if (DesignManager.Instance.currentModule == EnuDesignType.Competition)
            {
                SocialManager.Instance.LogAnalyticsScreen(DesignManager.Instance.buttonHallOfFame.isSelected ? "View hall of fame design" : "View current entry");
            }
            else
            {
                SocialManager.Instance.LogAnalyticsScreen(analyticsModuleName + " editor");
            }

            // Pictodeck recenters on entry except in image-maker mode, which already zoomed to
            // normal above.
            if (SocialManager.Instance.application == EnuApplication.Pictodeck && !SocialManager.Instance.isImageMaker) ShapeManager.Instance.ReCenterDesignToCamera();

            // WarningManager may be absent, so it is checked first. When present, its warnings are
            // tied to the editor shapes camera.
            if (WarningManager.Instance != null)
            {
                WarningManager.Instance.currentCamera = ReferenceManagerSplash.Instance.editorShapesCamera;
            }
        }
        else
        {
            // On disable this tail only hides the tool tabs. The back button, analytics and zoom
            // are left alone.
            ReferenceManagerStart.Instance.tabButtonParent.SetActive(false);
        }
    }

    /// <summary>
    /// Enables or disables home screen cameras that render 3D content. So basically the camera of the toaster.
    /// Do not disable the NGUI camera because it is shared by other screens.
    /// </summary>
    /// <param name="enable">True to enable, false to disable. When true, the correct camera will be re-enabled.</param>
    /// <param name="showMyDesigns">States if the iso-view is switched with the my-designs iso-view.</param>
    /// <param name="fromSelectedGalleryItem">States if a single gallery item has been shown preceeding this call.</param>
    public static void EnableHomeScreenCameras(bool enable, bool showMyDesigns = false, bool fromSelectedGalleryItem = false)
    {
        // The UI bars are reset to the gallery only when leaving My Designs. Otherwise they are
        // left as they are.
        if (!showMyDesigns && DesignManager.Instance.inMyDesignsView)
        {
            DesignManager.Instance.SetUIBarsToGallery();
        }
        else if (showMyDesigns)
        {
            DesignManager.Instance.SetUIBarsToMyDesigns();
        }

        // The home UI bars camera is on only for the gallery view, so enable with showMyDesigns
        // true turns it off. The Camera, its UICamera and its GameObject are all set, so nothing
        // keeps rendering or taking input.
        if (ReferenceManagerStart.Instance.uiBarsHomeScreenCamera != null)
        {
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = enable && !showMyDesigns;
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = enable && !showMyDesigns;
            ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(enable && !showMyDesigns);
        }

        var camera = DesignManager.Instance.playbackCamera;
        // The playback camera is not toggled when it is the home 3D scene camera, because that
        // camera is shared.
        if (camera != null && ReferenceManagerSplash.Instance != null && camera != ReferenceManagerSplash.Instance.home3DSceneCamera)  
        {
            camera.enabled = enable;
            camera.GetComponent<UICamera>().enabled = enable;
            camera.gameObject.SetActive(enable);
        }

        // The home page camera follows enable alone, so it also stays on in the My Designs view.
        if (ReferenceManagerStart.Instance.homePageCamera != null)
        {
            ReferenceManagerStart.Instance.homePageCamera.enabled = enable;
            ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = enable;
            ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(enable);
        }

        // The iso gallery scene is shown only for the gallery, never for My Designs, and it is
        // hidden on disable.
        ReferenceManagerStart.Instance.isoGalleryScene.SetActive(enable && !showMyDesigns);

        // The analytics screen is "Gallery" outside Competition. Inside Competition it is "Hall of
        // Fame" when that button is selected, and "Current entries" otherwise.
        if (enable)
        {
            if (DesignManager.Instance.currentModule != EnuDesignType.Competition)
            {
                SocialManager.Instance.LogAnalyticsScreen("Gallery");
            }
            else if (DesignManager.Instance.buttonHallOfFame.isSelected)
            {
                SocialManager.Instance.LogAnalyticsScreen("Hall of Fame");
            }
            else
            {
                SocialManager.Instance.LogAnalyticsScreen("Current entries");
            }

            // An empty key makes the curator stay silent after returning from a single gallery
            // item.
            DesignManager.Instance.curatorSpeechBubble.SaySomething(fromSelectedGalleryItem ? string.Empty : (DesignManager.Instance.currentModule == EnuDesignType.Competition ? "EnterCompetitionGallery" : "EnterGallery"), string.Empty);
        }
        else
        {
            DesignManager.Instance.curatorSpeechBubble.Hide();
        }
    }

    /// <summary>
    /// Dispatches on clicktype. Several cases also read this object's name or its parent's name. A
    /// few cases return early when a tutorial locks the action; since no code follows the switch, a
    /// return ends the call just as break does.
    /// </summary>
    public void OnClick()
    {
        switch (clicktype)
        {
            #region Custom Tabs Actions

            case enuClickType.Undo:
                Undo();
                break;
            case enuClickType.Redo:
                Redo();
                break;
            case enuClickType.Delete:
                DeleteShape();
                break;
            case enuClickType.ShareDesign:
                ShareDesign();
                break;
            // Layer duplication is refused while any tutorial runs. When no TutorialManager exists
            // at all, the first test passes and duplication runs.
            case enuClickType.DuplicateLayer:

                #region Tutorial related code

                if (!TutorialManager.Instance || !TutorialManager.Instance.IsATutorialRunning())
                {
                    ShapeManager.Instance.DuplicateLayers();
                }

                #endregion

                break;
            case enuClickType.ShowPopup:
                ShowPopup();
                break;
            case enuClickType.SearchDesigns:
                // The search submits whatever text the shared search input holds at click time.
                Search.Instance.OnSubmit(Search.Instance.input.value);
                break;
            case enuClickType.ShowPopupScreen:
                ShowPopupScreen();
                break;
            case enuClickType.ShowTextInputPopup:
                ShowTextInputPopup();
                break;
            case enuClickType.ShowUserPopup:
                ShowUserPopup();
                break;
            case enuClickType.ShowUserPasswordPopup:
                ShowUserPasswordPopup();
                break;
            case enuClickType.AddNewTag:
                AddNewTag();
                break;
            case enuClickType.Submit:
                Submit();
                break;
            case enuClickType.LikeOrUnlikeDesign:
                LikeOrUnlikeDesign();
                break;
            case enuClickType.RateOrUnrateComment:
                RateOrUnrateComment();
                break;
            case enuClickType.FavoriteOrUnfavoriteDesign:
                FavoriteOrUnfavoriteDesign();
                break;
            case enuClickType.DeleteDesign:
                DesignManager.Instance.DeleteDesignByUserRequest();
                break;
            case enuClickType.FollowOrUnfollowUser:
                FollowOrUnfollowUser();
                break;
            case enuClickType.SetUserInfo:
                SetUserInfo();
                break;
            case enuClickType.LogOut:
                LogOut();
                break;
            case enuClickType.HidePanel:
                HidePanel();
                break;
            case enuClickType.ClosePopup:
                // The create-screen close button destroys its target directly instead of routing
                // through ClosePopup.
                if (name == "ButtonCloseCreateScreen")
                {
                    Destroy(objectToUse);
                }
                else
                {
                    ClosePopup();
                }
                break;
            case enuClickType.InstantiateObject:
                // Unity names a clone after its source with a "(Clone)" suffix. The name is copied
                // back so the name-based checks in this class still match the instance.
                if (objectToUse)
                {
                    var instance = (GameObject)Instantiate(objectToUse);
                    instance.name = objectToUse.name;
                }
                break;
            case enuClickType.ChangeGallery:
                ChangeGallery();
                break;
            case enuClickType.SwitchToEditor:
                // A pending new-design action is cleared, with the location set to infinity as an
                // unset marker, so it does not carry into this editor visit.
                if (DesignManager.Instance.actionForNewDesign != string.Empty)
                {
                    DesignManager.Instance.locationForNewDesign = new Vector2(Mathf.Infinity, Mathf.Infinity);
                    DesignManager.Instance.actionForNewDesign = string.Empty;
                }

                // The editor action is picked from the button's GameObject name, so renaming
                // buttons in the scene changes behaviour.
                if (gameObject.name == "Button (Continue)")
                {
                    DesignManager.Instance.StartGoToEditor("Resume", gameObject);
                }
                else if (gameObject.name.Contains("Edit"))
                {
                    // The name tests run in order, so a button whose name holds both "Edit" and
                    // "Customise" takes this Edit path. Edit and Customise set designFromGallery,
                    // while Resume and Create leave it unchanged.
                    DesignManager.Instance.designFromGallery = true;
                    DesignManager.Instance.StartGoToEditor("Edit", gameObject);
                }
                else if (gameObject.name.Contains("Customise"))
                {
                    // Customise also hides the user settings master panel before the editor
                    // starts.
                    DesignManager.Instance.designFromGallery = true;
                    UserSettings.Instance.HideMasterPanel();

                    DesignManager.Instance.StartGoToEditor("Customise", gameObject);
                }
                else
                {
                    // Any other button name creates a new design, with currentModule set to Shaper
                    // before StartGoToEditor is called.
                    DesignManager.Instance.currentModule = EnuDesignType.Shaper;
                    DesignManager.Instance.StartGoToEditor("Create", gameObject);
                }
                break;
            case enuClickType.PanelSlider:
                SlidePanel();
                break;
            case enuClickType.MoveUp:
                ShapeManager.Instance.LayerUp();
                break;
            case enuClickType.MoveDown:
                ShapeManager.Instance.LayerDown();
                break;
            case enuClickType.MoveTop:
                ShapeManager.Instance.LayerTop();
                break;
            case enuClickType.MoveBottom:
                ShapeManager.Instance.LayerBottom();
                break;
            // Multi-selection is switched through the static EventDelegatemanager call rather than
            // directly on ShapeManager.
            case enuClickType.MultiSelectOn:
                EventDelegatemanager.toggleMultiSelection(true);
                break;
            case enuClickType.MultiSelectOff:
                EventDelegatemanager.toggleMultiSelection(false);
                break;
            case enuClickType.SubtractShape:
                ShapeManager.Instance.SubtractShape();
                break;
            case enuClickType.FontChange:
                FontChange();
                break;
            // Both panel buttons share ExpandOrCollapsePanel. The timeline passes true and the
            // music panel passes false.
            case enuClickType.ExpandTimeLine:
                ExpandOrCollapsePanel(true);
                break;
            case enuClickType.ExpandMusic:
                ExpandOrCollapsePanel(false);
                break;
            case enuClickType.ShapeTypeChange:
                ShapeEditor.Instance.ChangeShapeType();
                break;
            case enuClickType.PointTypeChange:
                ShapeEditor.Instance.ChangePointType();
                break;
            case enuClickType.PointDelete:
                RuntimeEditor.Instance.DeleteActiveControl();
                break;
            // Both the selected gallery item and the selected design are cleared before the
            // details panel is hidden.
            case enuClickType.HideDesignDetailsPanel:
                DesignManager.Instance.selectedGalleryItem = null;
                DesignManager.Instance.selectedDesign = null;
                DesignManager.Instance.HideSelectedGalleryItem(false);
                break;
            // The sub-branches are tried in order: Maker3D tag buttons by this button's name,
            // Maker3D slide-menu buttons by the target's name, the Maker3D colour-picker close
            // button, the Pictodeck wheel and truck pickers, the title textbox, and finally a
            // plain toggle. Every path past the first branch reads objectToUse.name, so the target
            // must be set for any button other than the Maker3D tag buttons.
            case enuClickType.EnableOrDisableObject:

                if (SocialManager.Instance.application == EnuApplication.Maker3D && (name == "Button (Tags)" || name == "Button (CancelTags)" || name == "Button (OKTags)"))
                {
                    // For Maker3D tag buttons with no target, the home camera root is used. Tags
                    // hides the menu buttons, and the other two show them again.
                    if (objectToUse == null)
                    {
                        // The fallback is written into the field, so it applies only on the first
                        // click. Later clicks find a target already set and toggle the home camera
                        // root without touching menuButtons.
                        objectToUse = ReferenceManagerStart.Instance.homePageCameraRoot;
                        if (name == "Button (Tags)")
                        {
                            ReferenceManagerSplash.Instance.menuButtons.SetActive(false);
                        }
                        else
                        {
                            ReferenceManagerSplash.Instance.menuButtons.SetActive(true);
                        }
                    }
                    objectToUse.SetActive(!objectToUse.activeSelf);
                }
                else if (SocialManager.Instance.application == EnuApplication.Maker3D && (objectToUse.name == "ButtonMenu" || objectToUse.name == "ButtonMenuVoxel" || objectToUse.name == "ButtonMenuDoodler"))
                {
                    #region Tutorial related code

                    // A locked tutorial blocks the slide menu entirely, and it returns before any
                    // state changes.
                    if (TutorialManager.Instance.IsSlidePanelLocked())
                    {
                        return;
                    }

                    if (TutorialManager.Instance.IsAwaitingSlideMenuPress())
                    {
                        TutorialManager.Instance.ProgressTutorial();
                    }

                    #endregion

                    // Colour colliders are switched off before any slide starts. Each menu button
                    // starts its own panel sliding and flips its own active state, so a visible
                    // button hides while its panel slides.
                    ReferenceManagerStart.Instance.SetColourColliderState(false);
                    if (objectToUse.name == "ButtonMenu")
                    {
                        if (ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.activeSelf)
                        {
                            DesignManager.Instance.HideColourPicker();
                        }
                        ReferenceManagerStart.Instance.slidePanel3D.StartSliding();
                        ReferenceManagerStart.Instance.buttonMenu3D.SetActive(!ReferenceManagerStart.Instance.buttonMenu3D.activeSelf);
                    }
                    else if (objectToUse.name == "ButtonMenuVoxel")
                    {
                        if (ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.activeSelf)
                        {
                            DesignManager.Instance.HideColourPicker();
                        }
                        ReferenceManagerStart.Instance.slidePanelVoxel.StartSliding();
                        ReferenceManagerStart.Instance.buttonMenuVoxel.SetActive(!ReferenceManagerStart.Instance.buttonMenuVoxel.activeSelf);
                    }
                    else if (objectToUse.name == "ButtonMenuDoodler")
                    {
                        ReferenceManagerStart.Instance.slidePanelDoodler.StartSliding();
                        ReferenceManagerStart.Instance.buttonMenuDoodler.SetActive(!ReferenceManagerStart.Instance.buttonMenuDoodler.activeSelf);
                    }
                }
                else if (SocialManager.Instance.application == EnuApplication.Maker3D && name == "CloseColourPicker")
                {
                    #region Tutorial related code

                    if (TutorialManager.Instance != null && TutorialManager.Instance.awaitingHiddenColourPicker)
                    {
                        TutorialManager.Instance.ProgressTutorial();
                    }

                    #endregion

                    DesignManager.Instance.HideColourPicker();
                }
                else if (SocialManager.Instance.application == EnuApplication.Pictodeck && (objectToUse == ShapeManager.Instance.wheelsColorPicker.gameObject || objectToUse == ShapeManager.Instance.trucksColorPicker.gameObject))
                {
                    // The picker's visibility follows this button's selected state instead of
                    // flipping, and MinMaxPanel is refreshed to match.
                    objectToUse.SetActive(gameObject.GetComponent<UIButtonSelectable>().isSelected);
                    MinMaxPanel.Instance.Refresh();
                }
                else if (objectToUse.name == "TitleTextbox")
                {
                    // Only the author, or an unowned or default-user design, may edit the title.
                    if (DesignManager.Instance.selectedDesign.authorID == 0 || DesignManager.Instance.selectedDesign.authorID == SocialManager.Instance.m_nDefaultUserID || DesignManager.Instance.selectedDesign.authorID == SocialManager.Instance.m_nUserID)
                    {
                        // This label hides itself and shows the textbox in its place, focused. An
                        // empty stored title gives an empty input; otherwise the label's current
                        // text is copied in.
                        gameObject.SetActive(false);
                        objectToUse.SetActive(true);
                        if (DesignManager.Instance.selectedDesign.title != string.Empty)
                        {
                            objectToUse.GetComponent<UIInput>().value = gameObject.GetComponent<UILabel>().text;
                        }
                        else
                        {
                            objectToUse.GetComponent<UIInput>().value = string.Empty;
                        }
                        objectToUse.GetComponent<UIInput>().isSelected = true;
                    }
                }
                else
                {
                    #region Tutorial related code

                    // TutorialManager may be missing on this path, so it is null-checked before
                    // the same lock and progress tests the slide-menu branch uses.
                    if (TutorialManager.Instance != null)
                    {
                        if (TutorialManager.Instance.IsSlidePanelLocked())
                        {
                            return;
                        }

                        if (TutorialManager.Instance.IsAwaitingSlideMenuPress())
                        {
                            TutorialManager.Instance.ProgressTutorial();
                        }
                    }

                    #endregion

                    objectToUse.SetActive(!objectToUse.activeSelf);
                }
                break;
            case enuClickType.EnableMode:
                UIButtonSelectable uiButtonSelectable = objectToUse.GetComponent<UIButtonSelectable>();
                // The mode is picked from the target's name. "1_Move" sets Normal, "2_3D" sets
                // ThirdDimension, and any other name leaves the mode unchanged.
                switch (objectToUse.name)
                {
                    case "1_Move":
                        ShapeManager.Instance.mode = ShapeManager.EnuManipulationMode.Normal;
                        break;
                    case "2_3D":
                        ShapeManager.Instance.mode = ShapeManager.EnuManipulationMode.ThirdDimension;
                        break;
                    default:
                        break;
                }
                break;
            case enuClickType.ClearAll:
                // With the shape editor open, this click only asks to save. The break inside the
                // if leaves the switch, so no shapes are cleared on this click.
                if(ShapeEditor.IsShapeEditorEnabled)
                {
                    ShapeEditor.Instance.ShowSaveDialog();
                    break;
                }
                // GetDesign is read without a null check, so a design must be loaded. Shaper,
                // ToyDesigner and Gears designs pass true to DeleteAllShapes, and types not named
                // in these checks are left untouched.
                var design = ShapeManager.Instance.GetDesign();
                // Shape-based types are cleared at once, Doodler asks for confirmation and clears
                // through the "ClearCurves" message, and Voxel clears immediately.
                if (design.designType == EnuDesignType.Shaper || design.designType == EnuDesignType.ToyDesigner ||design.designType == EnuDesignType.Gears)
                {
                    ShapeManager.Instance.DeleteAllShapes(true);
                }
                if (design.designType == EnuDesignType.Doodler) {
                    if(SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        // The Maker3D title and body are localised strings in which "<arg>" is
                        // replaced by the localised DialogContent14 text.
                        LanguageManager lm = LanguageManager.Instance;
                        PopupManager.Instance.ShowYesNoPopup(
                            lm.GetTextValue("DialogTitle9").Replace("<arg>",lm.GetTextValue("DialogContent14")),
                            lm.GetTextValue("DialogContent11").Replace("<arg>", lm.GetTextValue("DialogContent14")),
                            lm.GetTextValue("ButtonYes"),lm.GetTextValue("ButtonNo"),
                            Singleton<DoodlerIO>.Instance.painter.gameObject, "ClearCurves",
                            PopupType.clear_doodles);
                    }
                    else
                    {
                        PopupManager.Instance.ShowYesNoPopup("Clear all doodles", "Are you sure you want to delete all doodles? All unsaved changes will be lost.",
                        "YES", "NO", Singleton<DoodlerIO>.Instance.painter.gameObject, "ClearCurves", PopupType.clear_doodles);
                    }
                }
                if (design.designType == EnuDesignType.Voxel) { Singleton<World>.Instance.ClearAll(); }
                break;
            // Deletion runs only while a curve is selected, and raiseEvent is passed as true.
            case enuClickType.DeleteDoodle:
                if (Singleton<DoodlerIO>.Instance.painter.IsCurveSelected)
                {
                    Singleton<DoodlerIO>.Instance.painter.DeleteSelection(raiseEvent: true);
                }
                break;
            case enuClickType.UndoDoodle:
                #region Tutorial related code

                // Doodle undo is skipped while the tutorial reports undo as locked.
                if (!TutorialManager.Instance.IsUndoLocked())
                {
                    Singleton<DoodlerIO>.Instance.painter.Undo();
                }

                #endregion
                break;
            case enuClickType.SwapDoodlerModels:
                #region Tutorial related code

                // A locked model placement in the Doodler tutorial ends the click before any popup
                // or swap.
                if (Singleton<DoodlerIO>.Instance.doodlerTutorialActive && TutorialManager.Instance.IsDoodlerModelPlacementLocked())
                {
                    return;
                }

                #endregion
                // In the Doodler tutorial up to stage 7 the swap happens with no confirmation.
                // Later, or outside the tutorial, a Yes answer sends "SwapDoodlerMainObject" back
                // to this object.
                if(!Singleton<DoodlerIO>.Instance.doodlerTutorialActive || (Singleton<DoodlerIO>.Instance.doodlerTutorialActive && TutorialManager.Instance.tutorialStage > 7))
                {
                    if (SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        LanguageManager lm = LanguageManager.Instance;
                        PopupManager.Instance.ShowYesNoPopup(
                            lm.GetTextValue("DialogTitle6"), lm.GetTextValue("DialogContent7"),
                            lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonNo"),
                            gameObject, "SwapDoodlerMainObject", PopupType.clear_doodles);
                    }
                    else
                    {
                        PopupManager.Instance.ShowYesNoPopup("Change object", "Are you sure you want to change the object? All unsaved changes will be lost.",
                        "YES", "NO", gameObject, "SwapDoodlerMainObject", PopupType.clear_doodles);
                    }
                }
                else
                {
                    SwapDoodlerMainObject(true);
                }
                break;
            case enuClickType.DrawShape:
                ShapePanelManager.Instance.OnDrawButtonClicked();
                break;
            case enuClickType.SelectTextInput:
                UIInput input = objectToUse.GetComponent<UIInput>();
                // The input is focused only when it is visible in the hierarchy and not already
                // selected, so a repeat tap leaves an already focused input alone.
                if (objectToUse.activeInHierarchy && !input.isSelected)
                {
                    input.isSelected = true;
                }
                break;
            case enuClickType.CreateOrEditMesh:
                // An open shape editor first asks to save. A new shape is only started when that
                // leaves the editor closed.
                if (ShapeEditor.IsShapeEditorEnabled)
                {
                    ShapeEditor.Instance.ShowSaveDialog();
                }
                if (!ShapeEditor.IsShapeEditorEnabled)
                {
                    ShapeEditor.Instance.ClearShapeId();
                    ShapeEditor.Instance.CreateOrEditShape();
                }
                break;
            case enuClickType.FinishMeshCreation:
                // SaveChanges is a coroutine started on ShapeEditor. It keeps running on that
                // object after this handler returns and depends on ShapeEditor's lifetime, not
                // this button's.
                ShapeEditor.Instance.StartCoroutine(ShapeEditor.Instance.SaveChanges());
                break;
            case enuClickType.CancelMeshCreation:
                ShapeEditor.Instance.ShowSaveDialog();
                break;

            case enuClickType.ShowImageFileBrowser:
                // The texture file picker opens only in Maker3D outside the Blocker tutorial, as a
                // coroutine on MakerAssets. ClosePopup runs in every case and picks its message
                // from this button's name.
                if (SocialManager.Instance.application == EnuApplication.Maker3D && !Singleton<World>.Instance.blockerTutorialActive) MakerAssets.Instance.StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Texture, 0));
                ClosePopup();
                break;

            #endregion

            case enuClickType.ShowHideBtnCustomise:

                ShowHideBtnCustomise();
                break;
            case enuClickType.ResetPassword:
                // "empty" is the analytics label unless a username is sent, and the event is
                // logged on every path. Online with the name "user1", the link is requested and
                // "user1" is logged; an empty field or no connection logs "empty".
                string logString = "empty";
                if (SocialManager.IsConnectedToInternet)
                {
                    string username = LoginRegistationManagerNew.Instance.existingUsernameInputStep1.value;
                    if (username != string.Empty)
                    {
                        DesignManager.Instance.ShowLoadingIndicator();
                        SocialManager.Instance.SendForgetPasswordLink(username, HandleSocialEvents.Instance.gameObject);
                        logString = username;
                    }
                    else
                    {
                        if (SocialManager.Instance.application == EnuApplication.Maker3D)
                        {
                            LanguageManager lm = LanguageManager.Instance;
                            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle5"), lm.GetTextValue("PopupContent6"), lm.GetTextValue("ButtonOk"));
                        }
                        else
                        {
                            PopupManager.Instance.ShowInfoPopup("Password Reset Error", "You need to specify your username before proceeding.", "OK");
                        }
                    }
                }
                else
                {
                    if (SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        MaskedMakers.Instance.SaySomething("girl", LanguageManager.Instance.GetTextValue("ConnectionError"), true);
                    }
                    else
                    {
                        PopupManager.Instance.ShowInfoPopup("Password Reset Error", "No network connection available.", "OK");
                    }
                }
                SocialManager.Instance.LogAnalyticsEvent("Login", "pressed forgot password button", logString);
                break;
            case enuClickType.SaveToDisk:
                // The analytics label joins the design's global id and title with a colon, so
                // selectedDesign must be set. Nothing is written to disk here, because
                // ShowExportPopup only opens the export or purchase popup.
                SocialManager.Instance.LogAnalyticsEvent("Gallery", "pressed export STL button",
                                                         DesignManager.Instance.selectedDesign.globalUID + ":" +
                                                         DesignManager.Instance.selectedDesign.title);
                ShowExportPopup();
                break;
            case enuClickType.ShowUserSettings:
                UserSettings.Instance.OnShowProfileSettingsClicked();
                break;
            case enuClickType.ZoomToNormal:
                // The skateboard camera takes priority when it is set and enabled. Otherwise a
                // visible bottom panel recenters the design, and the plain editor resets the
                // canvas zoom.
                if (skateboard3DCamera && skateboard3DCamera.enabled)
                {
                    SkateboardTouchActions.Instance.ZoomToNormal();
                }
                else if (PanelSlider.bottomPanelVisible)
                {
                    ShapeManager.Instance.ReCenterDesignToCamera();
                }
                else
                {
                    ShapeManager.Instance.ZoomCanvasToNormal();
                }
                break;
            case enuClickType.ZoomIn:
                if (skateboard3DCamera && skateboard3DCamera.enabled)
                {
                    SkateboardTouchActions.Instance.ZoomIn();
                }
                else
                {
                    ShapeManager.Instance.ZoomIn();
                }
                break;
            case enuClickType.IncrementCurveCount:
                ShapeEditor.Instance.IncrementOrDecrementCurveCount(true);
                break;
            case enuClickType.DecrementCurveCount:
                ShapeEditor.Instance.IncrementOrDecrementCurveCount(false);
                break;
            case enuClickType.EyeDropper:
                // The eye dropper is set to the opposite of its current static state.
                ColorPicker.EnableOrDisableDropper(!ColorPicker.isEyeDropperEnabled);
                break;
            case enuClickType.Maker3DChangeBG:
                // The target takes this button's sprite name, so each background button carries
                // its own image.
                objectToUse.GetComponent<UISprite>().spriteName = gameObject.GetComponent<UISprite>().spriteName;
                break;
            case enuClickType.Maker3DChangeColor:
                PaletteColor paletteColor = objectToUse.GetComponent<PaletteColor>();
                bool colorAlreadyApplied = false;
                // When the selection already has exactly this colour and material, a second tap
                // toggles the colour picker instead of reapplying the colour.
                if(ShapeManager.Instance.selectedShapes.Count >0 && 
                    ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().material.color == paletteColor.GetComponent<Renderer>().material.color &&
                    ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().material.GetFloat("_Metallic") == paletteColor.metallic &&
                    ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().material.GetFloat("_Glossiness") == paletteColor.smoothness &&
                    ShapeManager.Instance.selectedShapes[0].GetComponent<Renderer>().material.GetFloat("_BumpScale") == paletteColor.normalStrength)
                {
                    colorAlreadyApplied = true;
                }
                // Traced for one selected shape tapped on red three times. The first tap applies
                // red, since red is not the current colour. The second finds red current and
                // applied and, with the picker closed, opens the picker. The third finds the
                // picker open, closes it and skips the slider update. With no shapes selected, a
                // new colour is still made current and applied.
                bool showColorSelector = true;
                // Change the color of the selected shapes
                if (ReferenceManagerStart.Instance.currentColor != objectToUse.transform || (!colorAlreadyApplied && ShapeManager.Instance.selectedShapes.Count > 0))
                {
                    ReferenceManagerStart.Instance.SetCurrentColor(objectToUse.transform);
                    Color colour = objectToUse.GetComponent<Renderer>().material.color;
                    // Voxel designs send the colour to the terrain modifier's palette selection.
                    // Other types pass the material colour and the PaletteColor settings to
                    // ShapeManager.
                    if(ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                    {
                        Singleton<World>.Instance.modifyTerrain.SelectColour(objectToUse.transform, true);
                    }
                    else
                    {
                        ShapeManager.Instance.SetMaker3DColor(colour, paletteColor);
                    }
                }
                else if (ReferenceManagerStart.Instance.shaperCustomColorPickerPanel.gameObject.activeSelf)
                {
                    DesignManager.Instance.HideColourPicker();
                    showColorSelector = false;
                }
                else
                {
                    ShapeManager.Instance.ShowColourPicker();
                }
                // The metallic, smoothness and normal strength sliders show the palette's values
                // after a colour is applied or the picker opened, but not after the picker is
                // closed.
                if (showColorSelector)
                {
                    (ReferenceManagerStart.Instance.sliderMetallic as UIProgressBar).value = paletteColor.metallic;
                    (ReferenceManagerStart.Instance.sliderSmoothness as UIProgressBar).value = paletteColor.smoothness;
                    (ReferenceManagerStart.Instance.sliderNormalStrength as UIProgressBar).value = paletteColor.normalStrength;
                }
                break;
            case enuClickType.ProgressTutorial:
                // A name containing "Cancel" cancels the tutorial. Otherwise the tutorial
                // progresses when it allows a click, or always for the exact name "Button(Yes)",
                // written without a space.
                if (name.Contains("Cancel"))
                {
                    TutorialManager.Instance.CancelPressed();
                }
                else if (TutorialManager.Instance.IsClickForProgressAvailable() || name == "Button(Yes)")
                {
                    TutorialManager.Instance.ProgressTutorial();
                }
                break;
            case enuClickType.SetAvatarSliders:
                #region Tutorial related code

                if (TutorialManager.Instance.IsSetSlidersLocked())
                {
                    return;
                }

                // Each slider press counts toward the tutorial while needSlidersSet is true.
                if (TutorialManager.Instance.needSlidersSet)
                {
                    TutorialManager.Instance.cameraMovementReceived++;
                }

                #endregion

                // Controller may not exist, and then the slider change is skipped. The target's
                // name tells Controller which sliders to set.
                if (Controller.Instance != null)
                {
                    Controller.Instance.SetSliders(objectToUse.name);
                }
                break;
            case enuClickType.OpenWebsite:
                // The "MEStoreLink" target opens a fixed store page. Any other target, or none,
                // opens the active web server address.
                if (objectToUse != null && objectToUse.name == "MEStoreLink")
                {
                    UnityEngine.Application.OpenURL("https://itunes.apple.com/app/example-app/id000000000");
                }
                else
                {
                    UnityEngine.Application.OpenURL(SocialManager.Instance.activeWebServerAddress);
                }
                break;
            case enuClickType.SetAvatarMode:
                Controller.Instance.UIButtonPress(objectToUse);
                break;
            case enuClickType.ChangeLanguage:
                // The button's GameObject name is the language code, for example a button named
                // "fa-IR". The language is reloaded only when the button is selected and the code
                // differs from the loaded culture.
                if (gameObject.GetComponent<UIButtonSelectable>().isSelected)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    if (lm.CurrentlyLoadedCulture.languageCode != gameObject.name)
                    {
                        lm.ChangeLanguage(gameObject.name);
                    }
                }
                break;
            case enuClickType.AddComment:
                // The target's Comment component is passed in, or null when the button has no
                // target.
                if (objectToUse)
                {
                    SelectedGalleryItem.Instance.AddComment(objectToUse.GetComponent<Comment>());
                }
                else
                {
                    SelectedGalleryItem.Instance.AddComment(null);
                }
                break;
            case enuClickType.CancelComment:
                SelectedGalleryItem.Instance.CancelComment();
                break;
            case enuClickType.SetBlockerMode:
                // The flag looks inverted, but this is how the code behaves: ButtonPlace sets
                // destroyMode to true and ButtonDestroy sets it to false.
                if (name == "ButtonPlace")
                {
                    Singleton<World>.Instance.modifyTerrain.destroyMode = true;
                }
                else if (name == "ButtonDestroy")
                {
                    Singleton<World>.Instance.modifyTerrain.destroyMode = false;
                }
                break;
            case enuClickType.ToggleDimensions:
                if (HelpManager.Instance.helping)
                {
                    HelpManager.Instance.PlayMovie("Measurements");
                    // In help mode the button only plays the movie and keeps its visual toggle.
                    // Dimensions themselves are not changed.
                    ReferenceManagerStart.Instance.dimensionsButton.ChangeSelection(!ReferenceManagerStart.Instance.dimensionsButton.isSelected);
                }
                else if(gameObject.GetComponent<UIButtonSelectable>().enabled)
                {
                    // The toggle runs only when the button's UIButtonSelectable component is
                    // enabled.
                    DimensionsManager.Instance._enabled = !DimensionsManager.Instance._enabled;
                    // The choice is stored in PlayerPrefs as 1 or 0 so it survives restarts.
                    PlayerPrefs.SetInt("dimensionsEnabled", DimensionsManager.Instance._enabled ? 1 : 0);
                    DimensionsManager.Instance.UpdateNow();
                    // The top message is skipped for Voxel designs and when no design is loaded.
                    // The stored setting and the dimensions still update in those cases.
                    if (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType != EnuDesignType.Voxel)
                    {
                        if (DimensionsManager.Instance._enabled)
                        {
                            ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenMeasurementsOn"));
                        }
                        else
                        {
                            ShapeManager.Instance.ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenMeasurementsOff"));
                        }
                    }
                }
                break;
            case enuClickType.ShowModulePurchase:
                // The module comes from the parent's name, tested in order, so the first match
                // wins. A parent named "Toy Designer Gears" maps to ToyDesigner before Gears is
                // tested. With no parent or no match, nothing opens.
                if (transform.parent != null)
                {
                    if (transform.parent.name.Contains("Shaper"))
                    {
                        ShowModulePurchasePopup(EnuDesignType.Shaper);
                    }
                    else if (transform.parent.name.Contains("Character"))
                    {
                        ShowModulePurchasePopup(EnuDesignType.Avatar);
                    }
                    else if (transform.parent.name.Contains("Blocker"))
                    {
                        ShowModulePurchasePopup(EnuDesignType.Voxel);
                    }
                    else if (transform.parent.name.Contains("Doodler"))
                    {
                        ShowModulePurchasePopup(EnuDesignType.Doodler);
                    }
                    else if (transform.parent.name.Contains("Toy Designer"))
                    {
                        ShowModulePurchasePopup(EnuDesignType.ToyDesigner);
                    }
                    else if (transform.parent.name.Contains("Gears"))
                    {
                        ShowModulePurchasePopup(EnuDesignType.Gears);
                    }
                }
                break;
            case enuClickType.CancelTutorial:
                TutorialManager.Instance.ExitAllTutorials();
                break;
            case enuClickType.ExitApplication:
                UnityEngine.Application.Quit();
                break;
            case enuClickType.ToggleGearMachine:
                // Only the name "ButtonStart" powers the machine on; any other button of this type
                // powers it off. The slider is updated in both cases.
                GearsManager.Instance.ToggleMachinePower(name == "ButtonStart", updateSlider: true);
                break;
            case enuClickType.ShowSaveMessage:
                // Nothing is shown unless the editor is enabled. The cloud message needs both a
                // login and a connection, and Maker3D replaces either English text with its
                // localised string.
                if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
                {
                    string message = "Saved to My Designs on this device";
                    if (SocialManager.IsLoggedIn && SocialManager.IsConnectedToInternet)
                    {
                        message = "Saved to My Designs in the cloud";
                        if (SocialManager.Instance.application == EnuApplication.Maker3D)
                        {
                            message = LanguageManager.Instance.GetTextValue("EditorScreen28");
                        }
                    }
                    else
                    {
                        if (SocialManager.Instance.application == EnuApplication.Maker3D)
                        {
                            message = LanguageManager.Instance.GetTextValue("EditorScreen29");
                        }
                    }

                    ShapeManager.Instance.ShowMessageAtTop(message);
                }
                break;
            case enuClickType.MinMaxWindow:
                // A fullscreen window drops to a fixed 1024 by 768 window.
                if (Screen.fullScreen)
                {
                    Screen.SetResolution(1024, 768, false);
                }
                else
                {
                    // The last entry in Screen.resolutions is used for fullscreen.
                    Screen.SetResolution(Screen.resolutions[Screen.resolutions.Length - 1].width, Screen.resolutions[Screen.resolutions.Length - 1].height, true);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// This is a coroutine, so it does nothing unless started with StartCoroutine. The loading
    /// indicator covers the whole wait. Image-maker mode finishes through ProductCreator, and other
    /// modes through DesignManager.
    /// </summary>
    IEnumerator PickUpAvatarAndSave()
    {
        DesignManager.Instance.ShowLoadingIndicator();
        // This waits frame by frame until the avatar controller finishes loading, then finishes
        // with the manager that matches the mode.
        while (Controller.Instance.loading)
        {
            yield return null;
        }
        DesignManager.Instance.HideLoadingIndicator();
        if (SocialManager.Instance.isImageMaker)
        {
            ProductCreator.Instance.FinishLoadingDesign();
        }
        else
        {
            DesignManager.Instance.FinishLoadingDesign();
        }
    }

    private void Undo()
    {
        #region Tutorial related code

        // A missing TutorialManager counts as unlocked.
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsUndoLocked())
        {
            return;
        }

        #endregion

        // GetDesign must return a design here. Voxel undo goes to the terrain modifier with true
        // as its argument; every other type uses ShapeManager.Undo.
        if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
        {
            Singleton<World>.Instance.modifyTerrain.Undo(true);
        }
        else
        {
            ShapeManager.Instance.Undo();
        }
    }

    private void DeleteShape()
    {
        ShapeManager.Instance.DeleteShape();
    }

    private void Redo()
    {
        // Redo uses the same Voxel split as Undo, and it also needs a loaded design.
        if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel) { Singleton<World>.Instance.modifyTerrain.Redo(); }
        else { ShapeManager.Instance.Redo(); }
    }

    private void FontChange()
    {
        // Only a selected font button applies its font. The font name is the target label's text,
        // sent through EventDelegatemanager.
        if (GetComponent<UIButtonSelectable>().isSelected)
        {
            string fontName = objectToUse.GetComponent<UILabel>().text;
            EventDelegatemanager.FontChange(fontName);
        }
    }

    private void ExpandOrCollapsePanel(bool bIsTimeLine)
    {
        UIButtonSelectable button = GetComponent<UIButtonSelectable>();
        bool currentState = button.isSelected;

        // When the shape editor is open and the button is selected, the selection is reverted and
        // the save dialog is shown.
        if (ShapeEditor.IsShapeEditorEnabled && currentState)
        {
            button.ChangeSelection(false);
            ShapeEditor.Instance.ShowSaveDialog();
            return;
        }
    }

    private void ShowHideBtnCustomise()
    {
        // Only a target named "Button (Customisable)" is affected. Its isEnabled copies whether
        // this button is selected.
        if (objectToUse.name == "Button (Customisable)")
        {
            bool active = gameObject.GetComponent<UIButtonSelectable>().isSelected;

            objectToUse.GetComponent<UIButtonSelectable>().isEnabled = active;
        }
    }

    private void SlidePanel()
    {
        // The target must carry a PanelSlider, and StartSliding is called with no direction.
        PanelSlider panel = objectToUse.GetComponent<PanelSlider>();
        panel.StartSliding();
    }

    private void ShareDesign()
    {
        DesignInfo designInfo = DesignManager.Instance.selectedDesign;
        // A running share request blocks repeat taps until it finishes.
        if (designInfo == null || designInfo.isSharedRequestRunning) { return; }

        if (SocialManager.IsConnectedToInternet)
        {
            // The request asks for the opposite of the current share state. isShared itself is not
            // changed here; only the running flag is raised once the request has been sent.
            if (designInfo.isShared)
                SocialManager.Instance.ShareDesign(designInfo.globalUID, false, HandleSocialEvents.Instance.gameObject);
            else
                SocialManager.Instance.ShareDesign(designInfo.globalUID, true, HandleSocialEvents.Instance.gameObject);
            designInfo.isSharedRequestRunning = true;
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(designInfo.isShared ? lm.GetTextValue("PopupTitle6") : lm.GetTextValue("PopupContent7"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
            }
            else
            {
                // Outside Maker3D the title reads "Un-Share Design Error" when the design is
                // shared, and "Share Design Error" otherwise.
                PopupManager.Instance.ShowInfoPopup((designInfo.isShared ? "Un-" : string.Empty) + "Share Design Error", "No network connection available.", "OK");
            }
        }
        if (SelectedGalleryItem.Instance.gameObject.activeSelf)
        {
            SelectedGalleryItem.Instance.RefreshSelectableButtons();
        }
    }

    private void ShowPopup()
    {
        // The popup takes the source object's name. ClosePopup, for example, relies on that name
        // to recognise "PopupPlayback".
        GameObject popup = PopupManager.CreatePopup(objectToUse);
        popup.name = objectToUse.name;
    }

    private void ShowPopupScreen()
    {
        #region Show "buy" popup screen

        // Only the "Button (Buy)" button is gated. An open shape editor turns the tap into a save
        // prompt and deselects the button, and a missing connection shows an error. Both cases
        // return before any popup is created.
        if (gameObject.name == "Button (Buy)")
        {
            if (ShapeEditor.IsShapeEditorEnabled)
            {
                UIButtonSelectable uiButtonSelectable = GetComponent<UIButtonSelectable>();
                if (uiButtonSelectable.isSelected)
                {
                    uiButtonSelectable.ChangeSelection(false);
                }
                ShapeEditor.Instance.ShowSaveDialog();
                return;
            }
            else
            {
                if (!SocialManager.IsConnectedToInternet)
                {
                    if (SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        LanguageManager lm = LanguageManager.Instance;
                        PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle4"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
                    }
                    else
                    {
                        PopupManager.Instance.ShowInfoPopup("Buy Error", "No network connection available.", "OK");
                    }
                    
                    return;
                }
            }
        }

        #endregion
        
        // The popup is named after the source object, as in ShowPopup.
        GameObject popup = PopupManager.CreatePopup(objectToUse);
        popup.name = objectToUse.name;

        #region If current popup screen includes comments, populate it top

        // A popup with a CommentList is treated as a comment screen. Any other popup goes to the
        // tag handling in the else.
        CommentList commentList = popup.GetComponent<CommentList>();
        if (commentList)
        {
            DesignInfo designInfo = DesignManager.Instance.selectedDesign;
            commentList.SetDesignInfo(designInfo);
            // Comments are fetched only when none are cached (first 10, from offset 0). Offline
            // with none cached, the list stays empty.
            if (designInfo.commentList.Count == 0)
            {
                if (SocialManager.IsConnectedToInternet)
                {
                    SocialManager.Instance.GetComments(
                            designInfo.globalUID,
                            0, string.Empty, 10,HandleSocialEvents.Instance.gameObject);
                    commentList.ShowMainLoadingIndicator();
                }
            }
            else
            {
                commentList.PopulateWithComments();
            }
        }

        #endregion
        #region If current popup screen is the tag input screen, populate it with tags

        else
        {
            // Tags come from the selected design, so selectedDesign must be set when a tag screen
            // opens.
            TagsFlow tagsFlow = popup.GetComponentInChildren<TagsFlow>();
            if (tagsFlow)
            {
                tagsFlow.PopulateWithTags(DesignManager.Instance.selectedDesign.tagDatas, EnuItemType.Design);
            }
            if (objectToUse.name == "ScreenTagsNew")
            {
                // The tag screen buttons get handlers at runtime that toggle the parent
                // SelectedGalleryItem.
                EventManager tagCancelEvent = popup.transform.Find("Button (CancelTags)").gameObject.AddComponent<EventManager>();
                tagCancelEvent.clicktype = EventManager.enuClickType.EnableOrDisableObject;
                tagCancelEvent.objectToUse = GetComponentInParent<SelectedGalleryItem>().gameObject;

                EventManager tagOkEvent = popup.transform.Find("Button (OKTags)").gameObject.AddComponent<EventManager>();
                tagOkEvent.clicktype = EventManager.enuClickType.EnableOrDisableObject;
                tagOkEvent.objectToUse = GetComponentInParent<SelectedGalleryItem>().gameObject;
            }
        }

        #endregion
    }

    private void ShowTextInputPopup()
    {
        #region Report design

        // Only "Button (ReportDesign)" is handled. The report is logged before the connection
        // test, so offline taps are counted too.
        if (gameObject.name == "Button (ReportDesign)")
        {
            SocialManager.Instance.LogAnalyticsEvent("Gallery", "Report design pressed", DesignManager.Instance.selectedDesign.globalUID);
            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"), LanguageManager.Instance.GetTextValue("ConnectionError"), "OK");
            }
            else
            {
                PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.ReportDesign, PopupType.message);
            }
        }

        #endregion
    }

    public void ShowUserPopup()
    {
        GameObject parentPopup = gameObject;
        int userId = 0;
        string userName = string.Empty;
        // A parent whose name starts with "Comment" supplies the commenter. Otherwise the selected
        // design's author is shown.
        if (transform.parent.name.StartsWith("Comment"))
        {
            Comment comment = transform.parent.GetComponent<Comment>();
            userId = comment.commentData.userId;
            userName = comment.commentData.userName;
            parentPopup = transform.parent.gameObject;
        }
        else
        {
            userId = DesignManager.Instance.selectedDesign.authorID;
            userName = DesignManager.Instance.selectedDesign.authorName;
            parentPopup = SelectedGalleryItem.Instance.gameObject;
        }
        // An author id of 0 means there is no user to show, so no popup opens.
        if (userId == 0)
        {
            return;
        }

        GameObject popup = PopupManager.CreatePopup(objectToUse);
        // The popup is moved 5 units back on z so it draws in front of the popup that opened it.
        popup.transform.localPosition -= new Vector3(0f, 0f, 5f);
        popup.name = objectToUse.name;

        UserPopup userPopup = popup.GetComponent<UserPopup>();
        userPopup.SetUser(userId, userName);

        #region Analytics

        SocialManager.Instance.LogAnalyticsScreen("User profile");
        SocialManager.Instance.LogAnalyticsEvent("Gallery", "Pressed user profile button", userName + ", " + userId);

        #endregion
    }

    public void ShowUserPasswordPopup()
    {
        // The password popup is moved back 5 units on z, like the user popup, and UserSettings
        // keeps a reference to its PopupUserPassword.
        GameObject popup = PopupManager.CreatePopup(objectToUse);
        popup.transform.localPosition -= new Vector3(0f, 0f, 5f);
        popup.name = objectToUse.name;

        UserSettings.Instance.popupPassword = popup.GetComponent<PopupUserPassword>();
    }

    private void AddNewTag()
    {
        // With default options, Unity's SendMessage logs an error if nothing on the target handles
        // "OnSubmit".
        objectToUse.SendMessage("OnSubmit");
    }

    private void Submit()
    {
        GameObject ancestor;
        // Buttons under an anchor are one level deeper, so the screen is the grandparent.
        if (transform.parent.name.ToLower().Contains("anchor"))
        {
            ancestor = transform.parent.parent.gameObject;
        }
        else
        {
            ancestor = transform.parent.gameObject;
        }

        // Only the comments screen is handled. The login check comes before the connection check,
        // and each failure shows a popup and returns.
        if (ancestor.name == "ScreenComments")
        {
            if (!SocialManager.IsLoggedIn)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle7"), lm.GetTextValue("PopupContent8"), lm.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Comment Error", "Oops! It seems that you are not logged in.", "OK");
                }
                return;
            }
            if (!SocialManager.IsConnectedToInternet)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle7"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Comment Error", "No network connection available.", "OK");
                }
                return;
            }
            var input = objectToUse.GetComponent<UIInput>();
            // The text is trimmed first, so "   " counts as empty: the input is cleared and an
            // error popup is shown.
            var text = input.value.Trim();
            if (text != string.Empty)
            {
                DesignInfo designInfo = DesignManager.Instance.selectedDesign;
                // The posted date is taken in UTC and formatted with SocialManager's
                // TIMESTAMP_FORMAT.
                string postedDate = DateTime.UtcNow.ToString(SocialManager.TIMESTAMP_FORMAT);
                // The reply-to id is the first cached comment, or 0 when none are cached. Only the
                // screen is destroyed after posting; it does not wait for the server.
                SocialManager.Instance.AddComment(designInfo.globalUID, postedDate, text, designInfo.commentList.Count > 0 ? designInfo.commentList[0].id : 0, HandleSocialEvents.Instance.gameObject);

                Destroy(ancestor);
            }
            else
            {
                input.value = string.Empty;

                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle7"), lm.GetTextValue("PopupContent9"), lm.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Comment Error", "The comment cannot be empty", "OK");
                }
            }
        }
    }

    private void ClosePopup()
    {
        // The button's name picks the message sent to the target, and the plain and Top variants
        // share a message. For example, "Button (TopLeft)" sends OnLeftButtonClicked.
        if (gameObject.name == "Button (Left)" || gameObject.name == "Button (TopLeft)")
        {
            objectToUse.SendMessage("OnLeftButtonClicked");
        }
        else if (gameObject.name == "Button (Right)" || gameObject.name == "Button (TopRight)")
        {
            objectToUse.SendMessage("OnRightButtonClicked");
        }
        else if (gameObject.name == "Button (Center)" || gameObject.name == "Button (TopCenter)")
        {
            objectToUse.SendMessage("OnCenterButtonClicked");
        }
        else if (gameObject.name == "Button (BottomLeft)")
        {
            objectToUse.SendMessage("OnBottomLeftButtonClicked");
        }
        else if (gameObject.name == "Button (BottomCenter)")
        {
            objectToUse.SendMessage("OnBottomCenterButtonClicked");
        }
        else if (gameObject.name == "Button (BottomRight)")
        {
            objectToUse.SendMessage("OnBottomRightButtonClicked");
        }
        else if (gameObject.name == "Background (Overlay)")
        {
            // Tapping the overlay background acts like the right button.
            objectToUse.SendMessage("OnRightButtonClicked");
        }
        else
        {
            // Buttons with any other name fall through to here. A null target ends the call,
            // "PopupPlayback" is kept while the current gallery item is cleared, and any other
            // target is destroyed.
            if (objectToUse == null) { return; }
            if (objectToUse.name == "PopupPlayback")
            {
                DesignManager.Instance.SetCurrentGalleryItem(null);
            }
            else
            {
                Destroy(objectToUse);
            }
        }
    }

    private void HidePanel()
    {
        if(objectToUse)
        {
            // The target's UIPlaySound, if it has one, is switched off only for the duration of
            // the forwarded OnClick and switched back on afterwards.
            var uiPlaySound = objectToUse.GetComponent<UIPlaySound>();
            if(uiPlaySound)
            {
                uiPlaySound.enabled = false;
            }
            objectToUse.SendMessage("OnClick");
            if(uiPlaySound)
            {
                uiPlaySound.enabled = true;
            }
        }
        // MinMaxPanel is refreshed only in Pictodeck and Maker3D, and only when it exists.
        if (SocialManager.Instance.application == EnuApplication.Pictodeck || SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            if (MinMaxPanel.Instance)
            {
                MinMaxPanel.Instance.Refresh();
            }
        }
    }

    private void ChangeGallery()
    {
        // When the target has a UIButtonSelectable, it is the gallery button itself: it is
        // selected if needed and isAnOptionButton becomes false. Otherwise this button counts as
        // an option button.
        bool isAnOptionButton = true;
        UIButtonSelectable uiButtonSelectable = GetComponent<UIButtonSelectable>();
        if (objectToUse != null && objectToUse.GetComponent<UIButtonSelectable>() != null)
        {
            isAnOptionButton = false;
            uiButtonSelectable = objectToUse.GetComponent<UIButtonSelectable>();
            if (!uiButtonSelectable.isSelected)
            {
                uiButtonSelectable.ChangeSelection(true);
            }
        }
        // The gallery only changes when the button is selected and is not already the current
        // gallery.
        if (uiButtonSelectable.isSelected && uiButtonSelectable != DesignManager.Instance.currentGallery)
        {
            DesignManager.Instance.ChangeGallery(uiButtonSelectable, isAnOptionButton);
        }
    }

    public static void LikeOrUnlikeDesign(DesignInfo _designInfo = null)
    {
        // The method is static so other code can pass a specific design. With none passed, the
        // selected design is used.
        DesignInfo designInfo;
        if (_designInfo != null)
        {
            designInfo = _designInfo;
        }
        else
        {
            designInfo = DesignManager.Instance.selectedDesign;
        }

        string category = Competition.Instance.browsingCompetitionEntries ? "Competition" : "Gallery";

        string label = "Like design button pressed";
        if (Competition.Instance.browsingCompetitionEntries) label += " while browsing competition entries";
        // The label is taken before the change, so a design not yet liked logs "LIKE".
        SocialManager.Instance.LogAnalyticsEvent(category, label, designInfo.isLikedByMe ? "UNLIKE" : "LIKE");

        if (SocialManager.IsConnectedToInternet)
        {
            // Likes are updated locally before the server replies, with the count moved by ±1, and
            // a parent design's count moved the same way.
            bool like = !designInfo.isLikedByMe;
            if (like)
                SocialManager.Instance.LikeDesign(designInfo.globalUID, HandleSocialEvents.Instance.gameObject);
            else
                SocialManager.Instance.UnlikeDesign(designInfo.globalUID, HandleSocialEvents.Instance.gameObject);
            // Example: a design with 4 likes, not liked by me, sends LikeDesign, becomes liked
            // with 5 likes and is saved. A parent at 10 likes becomes 11. Offline, nothing
            // changes, and the popup title follows the unchanged state.
            designInfo.isLikedByMe = !designInfo.isLikedByMe;
            designInfo.likes += (designInfo.isLikedByMe ? 1 : -1);
            designInfo.SaveMetadata();

            // The parent is looked up through DesignManager.GetDesign. When it cannot be found,
            // only the child is updated.
            if (designInfo.parentUID != string.Empty)
            {
                DesignInfo parent = DesignManager.Instance.GetDesign(designInfo.parentUID);
                if (parent != null)
                {
                    parent.likes = like ? parent.likes + 1 : parent.likes - 1;
                    parent.SaveMetadata();
                }
            }
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(designInfo.isLikedByMe ? lm.GetTextValue("PopupTitle9") : lm.GetTextValue("PopupTitle8"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup((designInfo.isLikedByMe ? "Un-" : string.Empty) + "Like Design Error", "No network connection available.", "OK");
            }
        }
        // When the details panel is open, it redraws its buttons with the new state. Otherwise,
        // while competition entries are being browsed, the description panel's heart sprite,
        // button and label are updated directly.
        if (SelectedGalleryItem.Instance.gameObject.activeSelf)
        {
            SelectedGalleryItem.Instance.RefreshSelectableButtons(designInfo.isLikedByMe);
        }
        else if(Competition.Instance.browsingCompetitionEntries)
        {
            LanguageManager lm = LanguageManager.Instance;
            string desiredText = designInfo.isLikedByMe ? lm.GetTextValue("DetailsPanel10") : lm.GetTextValue("DetailsPanel9");
            // Persian text is reshaped for display.
            if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                desiredText = ArabicSupport.ArabicFixer.Fix(desiredText, false, false);
            }
            Competition.Instance.descriptionPanel_heartSprite.spriteName = designInfo.isLikedByMe ? "galleryRedHeart" : "galleryWhiteHeart";
            Competition.Instance.descriptionPanel_likeButton.ChangeSelection(designInfo.isLikedByMe);
            Competition.Instance.descriptionPanel_likeButton.GetComponentInChildren<UILabel>().text = desiredText;
            if(designInfo.isLikedByMe)
            {
                // A heart particle is added only on a like, as a child of the heart sprite, and is
                // given the UILayer layer through SetLayerRecursively.
                GameObject heartParticle = NGUITools.AddChild(Competition.Instance.descriptionPanel_heartSprite.gameObject, DesignManager.Instance.heartParticlePrefab);
                DesignManager.Instance.SetLayerRecursively(heartParticle, LayerMask.NameToLayer("UILayer"));
            }
        }
    }

    private void RateOrUnrateComment()
    {
        // GetComponentInParent starts at this object, so the Comment may sit on the button itself
        // or on any ancestor.
        Comment c = transform.GetComponentInParent<Comment>();
        Comment.CommentData commentData = c.commentData;

        #region Analytics

        SocialManager.Instance.LogAnalyticsEvent("Gallery", "Like comment button pressed", string.Empty);

        #endregion

        // Logged-out or offline users only get the comment redrawn, so the nested logged-in and
        // offline branches below are never reached.
        if (!SocialManager.IsLoggedIn || !SocialManager.IsConnectedToInternet)
        {
            c.OnCommentDataChanged();
        }
        else
        {
        if (SocialManager.IsLoggedIn)
        {
            if (SocialManager.IsConnectedToInternet)
            {
                DesignInfo designInfo = DesignManager.Instance.selectedDesign;
                int likeState;
                if (this.name == "Button (Like)")
                {
                    // Pressing the active rating again clears it to 0; otherwise it sets +1 for
                    // like or -1 for dislike.
                    likeState = (commentData.myRate > 0) ? 0 : 1;
                }
                else
                {
                    likeState = (commentData.myRate < 0) ? 0 : -1;
                }
                SocialManager.Instance.RateComment(designInfo.globalUID, commentData.id, likeState, HandleSocialEvents.Instance.gameObject);

                // The counters are adjusted locally. Switching from dislike to like moves one
                // count from dislikes to likes.
                if (likeState != commentData.myRate)
                {
                    // Example: with myRate -1, pressing Like gives likeState 1, so dislikes drop
                    // by 1, likes rise by 1 and myRate becomes 1. Pressing Like again gives
                    // likeState 0, so likes drop by 1 and myRate returns to 0.
                    if (likeState == 0)
                    {
                        if (commentData.myRate > 0)
                        {
                            commentData.likes -= 1;   
                        }
                        else
                        {
                            commentData.dislikes -= 1;
                        }
                    }
                    else if(likeState > 0)
                    {
                        if (commentData.myRate < 0)
                        {
                            commentData.dislikes -= 1;
                        }
                        commentData.likes += 1;
                    }
                    else
                    {
                        if (commentData.myRate > 0)
                        {
                            commentData.likes -= 1;
                        }
                        commentData.dislikes += 1;
                    }
                    commentData.myRate = (short)likeState;
                    commentData.OnCommentDataChanged();
                }
            }
            else
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle10"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Rate Comment Error", "No network connection available.", "OK");
                }
            }
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle10"), lm.GetTextValue("PopupContent8"), lm.GetTextValue("ButtonOk"));
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Rate Comment Error", "Oops! It seems that you are not logged in.", "OK");
            }
        }
            c.RefreshSelectableButtons();
        }
    }

    private void FavoriteOrUnfavoriteDesign()
    {
        DesignInfo designInfo = DesignManager.Instance.selectedDesign;
        // An unfinished favourite request blocks repeat taps.
        if(designInfo.isFavoritedRequestRunning) { return; }

        // Offline and logged-out taps show a popup only in Maker3D; other applications get no
        // message. The popup title follows the current favourite state.
        if (SocialManager.IsLoggedIn)
        {
            if (SocialManager.IsConnectedToInternet)
            {
                if (designInfo.isFavorited)
                {
                    SocialManager.Instance.UnfavoriteDesign(designInfo.globalUID, HandleSocialEvents.Instance.gameObject);
                }
                else
                {
                    SocialManager.Instance.FavoriteDesign(designInfo.globalUID, HandleSocialEvents.Instance.gameObject);
                }
                // The running flag is raised after the request is sent, and isFavorited itself is
                // not changed here.
                designInfo.isFavoritedRequestRunning = true;
            }
            else
            {
                if(SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(designInfo.isFavorited ? lm.GetTextValue("PopupTitle12") : lm.GetTextValue("PopupTitle11"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
                }
        }
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(designInfo.isFavorited ? lm.GetTextValue("PopupTitle12") : lm.GetTextValue("PopupTitle11"), lm.GetTextValue("PopupContent8"), lm.GetTextValue("ButtonOk"));
            }
        }
        if (SelectedGalleryItem.Instance.gameObject.activeSelf)
        {
            SelectedGalleryItem.Instance.RefreshSelectableButtons();
        }
    }

    private void FollowOrUnfollowUser()
    {
        if (SocialManager.IsLoggedIn)
        {
            if (SocialManager.IsConnectedToInternet)
            {
                // The follow state and user id are read from the shared UserPopup instance, so one
                // must exist. Nothing is changed locally before the reply.
                if (UserPopup.Instance.isFollowedByMe)
                {
                    SocialManager.Instance.UnfollowUser(UserPopup.Instance.currentUserId, HandleSocialEvents.Instance.gameObject);
                }
                else
                {
                    SocialManager.Instance.FollowUser(UserPopup.Instance.currentUserId, HandleSocialEvents.Instance.gameObject);
                }
            }
            else
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(UserPopup.Instance.isFollowedByMe ? lm.GetTextValue("PopupTitle14") : lm.GetTextValue("PopupTitle13"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup((UserPopup.Instance.isFollowedByMe ? "Un-" : string.Empty) + "Follow User Error", "No network connection available.", "OK");
                }
                return;
            }
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(UserPopup.Instance.isFollowedByMe ? lm.GetTextValue("PopupTitle14") : lm.GetTextValue("PopupTitle13"), lm.GetTextValue("PopupContent8"), lm.GetTextValue("ButtonOk"));
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup((UserPopup.Instance.isFollowedByMe ? "Un-" : string.Empty) + "Follow User Error", "Oops! It seems that you are not logged in.", "OK");
            }
            return;
        }
    }

    private void SetUserInfo()
    {
        // The panel is hidden before the settings are saved.
        HidePanel();
        UserSettings.Instance.SaveInfo();
    }

    private void LogOut()
    {
        // Logout runs before the panel is hidden, using the same HidePanel as SetUserInfo.
        LoginRegistationManagerNew.Instance.LogOut();
        HidePanel();
    }

    /// <summary>
    /// Returns the text object's transform after its MeshFilter receives the merged mesh and the
    /// object is activated. Each CombineInstance uses localToWorldMatrix, so the merged vertices
    /// are in world coordinates. CombineMeshes merges submeshes by default, so the result has one
    /// submesh.
    /// </summary>
    private Transform CombineTextMeshes(GameObject text)
    {
        // The meshes are gathered from this component's children, not from the text object. They
        // are hidden once their geometry is copied.
        MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
        CombineInstance[] combine = new CombineInstance[filters.Length];

        for (int i = 0; i < filters.Length; i++)
        {
            combine[i].mesh = filters[i].sharedMesh;
            combine[i].transform = filters[i].transform.localToWorldMatrix;
            filters[i].gameObject.SetActive(false);
        }

        // Setting mesh to null makes the next read of .mesh hand back a fresh empty mesh, which
        // then receives the combined geometry.
        text.transform.GetComponent<MeshFilter>().mesh = null;
        text.transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);

        text.transform.gameObject.SetActive(true);

        return text.transform;
    }

    public static void ShowModulePurchasePopup(EnuDesignType type)
    {
        // A yes/no licence question is shown, with the PopupManager object and
        // "OnBuyAreYouInSchool" given as the reply target and message.
        SocialManager.Instance.LogAnalyticsScreen("Buy - are you in school popup");
        LanguageManager lm = LanguageManager.Instance;
        PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("DialogTitleSchoolSpecial"), lm.GetTextValue("PopupContentDoYouHaveLicense"),
            lm.GetTextValue("ButtonYes"), lm.GetTextValue("ButtonNo"), PopupManager.Instance.gameObject, "OnBuyAreYouInSchool", PopupType.message);
    }

    public static void ShowExportPopup()
    {
        var designInfo = DesignManager.Instance.selectedDesign;
        // Export needs a real logged-in account. A missing module licence for the design type
        // leads to the purchase popup.
        if(SocialManager.IsLoggedIn && !SocialManager.IsDefaultUser)
        {
            // Example: a Voxel design with m_bCanExportBlocker false opens the purchase popup for
            // Voxel. Types not listed, such as Hero, go straight to the email popup.
            if((designInfo.designType == EnuDesignType.Avatar && !SocialManager.Instance.m_bCanExportAvatar) || 
                (designInfo.designType == EnuDesignType.Doodler && !SocialManager.Instance.m_bCanExportDoodler) ||
                (designInfo.designType == EnuDesignType.Shaper && !SocialManager.Instance.m_bCanExportKeychain) ||
                (designInfo.designType == EnuDesignType.Voxel && !SocialManager.Instance.m_bCanExportBlocker) ||
                ((designInfo.designType == EnuDesignType.ToyDesigner) && !SocialManager.Instance.m_bCanExportToyDesigner) ||
                (designInfo.designType == EnuDesignType.Gears && !SocialManager.Instance.m_bCanExportGears))
            {
                EnuDesignType type = designInfo.designType;
                ShowModulePurchasePopup(type);
            }
            else
            {
                LanguageManager lm = LanguageManager.Instance;
                SocialManager.Instance.LogAnalyticsScreen("Export STL to email popup");
                // Gears designs get their own export type, and every other type uses ExportStl.
                // Both ask for an email address.
                PopupManager.Instance.ShowTextInputPopup(
                    designInfo.designType == EnuDesignType.Gears ? EnuTextInputPopupType.ExportGears : EnuTextInputPopupType.ExportStl, PopupType.enter_email);
            }
        }
        else
        {
            // Logged-out users and the default user see the connection-required popup.
            PopupManager.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue("ConnectionRequiredTitle"),
                LanguageManager.Instance.GetTextValue("ConnectionError"), "OK");
        }
    }

    /// <summary>
    /// Writes the design's meshes under the export folder and returns the path of the result: the
    /// design folder for Gears, otherwise the STL file path. STL files already in the folders it
    /// uses are deleted first. Outside image-maker mode one info popup is shown per pass, so a
    /// Gears design with 2 base parts, 3 gears and 1 joining rod shows 7.
    /// </summary>
    public static string SaveToDisk(string designUID, string filenamePrefix, EnuDesignType designType, int gearsGroup = 0)
    {
        string folder = string.Empty;
        // PATH_EXPORT and the UID are joined with no separator, so PATH_EXPORT must end with one.
        string designFolder = MakerAssets.PATH_EXPORT + designUID;
        DirectoryInfo di = new DirectoryInfo(designFolder);
        if (!di.Exists)
        {
            di.Create();
        }
        else
        {
            // Re-exporting the same design first empties the top-level folder, so stale STLs are
            // not picked up by the merge. Subfolders are emptied one at a time further down.
            foreach (var file in di.GetFiles())
            {
                file.Delete();
            }
        }

        // Other types make a single pass with an empty folderName and write straight into the
        // design folder.
        int subFolders = 1;
        if(designType == EnuDesignType.Gears)
        {
            // The count has to match the ranges tested below: one pins folder plus one folder per
            // base part, gear and joining rod. If a new part list is added here, the index ranges
            // in the loop must change with it.
            subFolders = 1 + GearsManager.Instance.gears_export.Count + GearsManager.Instance.baseRodParts_export.Count + GearsManager.Instance.joiningRods_export.Count;
        }

        // Gears export walks one folder per part in a fixed order: index 0 is "pins", then every
        // base rod part, then every gear, then every joining rod. With 2 base parts, 3 gears and 1
        // joining rod, j runs 0..6: 0 pins, 1-2 base1-base2, 3-5 gears1-gears3, 6 joiningRods1.
        for (int j = 0; j < subFolders; j++)
        {
            string folderName = string.Empty;

            // partIndex stays 0 outside Gears, and it reaches file names only when folderName is
            // set.
            int partIndex = 0;
            if (designType == EnuDesignType.Gears)
            {
                int gearsCount = GearsManager.Instance.gears_export.Count;
                int baseRodPartsCount = GearsManager.Instance.baseRodParts_export.Count;
                int joiningRodsCount = GearsManager.Instance.joiningRods_export.Count;
                if (j == 0)
                {
                    folderName = "pins";
                }
                else if (j < baseRodPartsCount + 1)
                {
                    partIndex = j - 1;
                    folderName = "base";
                }
                else if (j < gearsCount + baseRodPartsCount+1)
                {
                    // partIndex is zero-based within its own group, so the folder suffix
                    // (partIndex+1) restarts at 1 for each group.
                    partIndex = j - baseRodPartsCount - 1;
                    folderName = "gears";
                }
                else
                {
                    partIndex = j - baseRodPartsCount - gearsCount - 1;
                    folderName = "joiningRods";
                }
            }

            List<MeshFilter> csgFilter = new List<MeshFilter>();
            List<MeshFilter> subtractFilter = new List<MeshFilter>();
            List<MeshFilter> intersectFilter = new List<MeshFilter>();
            // For Hero, the animated body is baked in its current pose into a new mesh. Each
            // HeroPart then adds its own MeshFilter or, if it has none, the first one found among
            // its children.
            if (designType == EnuDesignType.Hero)
            {
                Animator anim = HeroEditor.Instance.editorHero.GetComponentInChildren<Animator>();

                SkinnedMeshRenderer s = anim.gameObject.GetComponentInChildren<SkinnedMeshRenderer>() as SkinnedMeshRenderer;

                Mesh m = new Mesh();
                s.BakeMesh(m);

                GameObject filterObject = new GameObject();
                filterObject.AddComponent<MeshFilter>();
                filterObject.GetComponent<MeshFilter>().mesh = m;

                // The baked hero mesh is flipped 180° about X and Z before export. filterObject is
                // left in the scene.
                filterObject.transform.localRotation = Quaternion.Euler(180, 0, 180);

                csgFilter.Add(filterObject.GetComponent<MeshFilter>());
                HeroPart[] parts = HeroEditor.Instance.editorHero.GetComponentsInChildren<HeroPart>();
                foreach (var item in parts)
                {

                     Debug.Log("item " + item.name);
                     MeshFilter mesh = item.gameObject.GetComponent<MeshFilter>();
                     if (!mesh)
                     {
                         mesh = item.gameObject.GetComponentInChildren<MeshFilter>();
                     }
                     if (mesh)
                     {
                         Debug.Log("Added mesh for " + item.name);
                         csgFilter.Add(mesh);
                     }
                    
                }
            }
            else if (designType == EnuDesignType.Avatar)
            {
                // The avatar's Animator is found through FirstAncestorOfType from the "Global"
                // object, and its skinned mesh is baked in the current pose.
                Animator animator = GameObject.Find("Global").FirstAncestorOfType<Animator>();
                SkinnedMeshRenderer skinnedMesh = animator.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
                Mesh bakedMesh = new Mesh();
                skinnedMesh.BakeMesh(bakedMesh);
                GameObject filterObject = new GameObject();
                // The avatar bake gets a fixed offset and is flipped 180° about X. filterObject is
                // destroyed at once, but Destroy only takes effect at the end of the frame, so its
                // MeshFilter is still usable for the export in this call.
                filterObject.transform.position = new Vector3(1.67f, 1.56f, 0);
                filterObject.AddComponent<MeshFilter>();
                filterObject.GetComponent<MeshFilter>().mesh = bakedMesh;
                filterObject.transform.localScale = new Vector3(1f, 1f, 1f);
                filterObject.transform.localRotation = Quaternion.AngleAxis(180, Vector3.right);

                csgFilter.Add(filterObject.GetComponent<MeshFilter>());
                Destroy(filterObject);
            }
            else if (designType == EnuDesignType.Voxel)
            {
                GameObject chunks = GameObject.Find("Chunks");
                if (chunks != null)
                {
                    // GetComponentsInChildren includes the root and skips inactive objects, so a
                    // MeshFilter on "Chunks" itself is exported along with every active chunk
                    // below it. A missing "Chunks" object leaves the list empty.
                    Transform[] gs = chunks.GetComponentsInChildren<Transform>();
                    foreach (Transform g in gs)
                    {
                        if (g.GetComponent<MeshFilter>())
                        {
                            csgFilter.Add(g.GetComponent<MeshFilter>());
                        }
                    }
                }
            }
            else if (designType == EnuDesignType.Doodler)
            {
                List<GameObject> tempHolder = new List<GameObject>();
                // Doodler export gathers the active meshes under "Curves" and under "MainObject",
                // both found by scene name.
                GameObject curves = GameObject.Find("Curves");
                if (curves != null)
                {
                    Transform[] gs = curves.GetComponentsInChildren<Transform>();
                    foreach (Transform g in gs)
                    {
                        if (g.GetComponent<MeshFilter>())
                        {
                            csgFilter.Add(g.GetComponent<MeshFilter>());
                        }
                    }
                }
                
                GameObject mainObject = GameObject.Find("MainObject");
                if (mainObject != null)
                {
                    Transform[] gs = mainObject.GetComponentsInChildren<Transform>();
                    foreach (Transform g in gs)
                    {
                        if (g.GetComponent<MeshFilter>())
                        {
                            csgFilter.Add(g.GetComponent<MeshFilter>());
                        }
                    }
                }
            }
            else if (designType == EnuDesignType.Gears)
            {
                // Each Gears pass exports only its own part list, chosen by folderName and
                // partIndex.
                if(folderName == "pins")
                {
                    csgFilter.AddRange(GearsManager.Instance.pins_export);
                }
                else if (folderName == "base")
                {
                    // Base parts also collect their subtractor pins at the same index, so
                    // baseSubtractorPins_export must line up with baseRodParts_export.
                    csgFilter.AddRange(GearsManager.Instance.baseRodParts_export[partIndex]);
                    subtractFilter.AddRange(GearsManager.Instance.baseSubtractorPins_export[partIndex]);
                }
                else if (folderName == "gears")
                {
                    csgFilter.AddRange(GearsManager.Instance.gears_export[partIndex]);
                }
                else if (folderName == "joiningRods")
                {
                    csgFilter.AddRange(GearsManager.Instance.joiningRods_export[partIndex]);
                }
            }
            else
            {
                // The remaining types export every shape in ShapeManager.shapes. Each shape needs
                // a ViewShape, and its CSG type decides which list it joins.
                foreach (GameObject go in ShapeManager.Instance.shapes)
                {
                    ViewShape vs = go.GetComponent<ViewShape>();
                    Debug.Log("Adding shape " + go.name);
                    // Each shape is sorted by CSG type, and anything that is neither additive nor
                    // subtractive is treated as intersect.
                    if (vs.dataModelShape.GetCSGType() == DataModel.ModifierType.Additive)
                    {
                        csgFilter.Add(go.GetComponent<MeshFilter>());
                    }
                    else if (vs.dataModelShape.GetCSGType() == DataModel.ModifierType.Subtractive)
                    {
                        subtractFilter.Add(go.GetComponent<MeshFilter>());
                    }
                    else
                    {
                        intersectFilter.Add(go.GetComponent<MeshFilter>());
                    }
                }
            }

            string path = designFolder ;
            if (folderName != string.Empty)
            {
                // Example: with 2 base parts, j=2 gives partIndex 1 and the folder "base2". An
                // existing folder of that name is emptied of files first.
                path = designFolder + Path.DirectorySeparatorChar + folderName + (partIndex+1);
                DirectoryInfo folderInfo = new DirectoryInfo(path);
                if (!folderInfo.Exists)
                {
                    folderInfo.Create();
                }
                else
                {
                    foreach (var file in folderInfo.GetFiles())
                    {
                        file.Delete();
                    }
                }
            }
            // For Gears the merged file name climbs one level out of the part folder into a
            // sibling "zip" folder, so every part's STL ends up side by side, e.g. "gears2.stl"
            // for the second gear; other types get a timestamp name inside the design folder.
            string name = designType == EnuDesignType.Gears ? ".." + Path.DirectorySeparatorChar + "zip" + Path.DirectorySeparatorChar + folderName + (partIndex+1) + ".stl" : System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".stl";

            string mergedExport = string.Empty;
            // These types are written as one STL per mesh, prefixed add_, subtract_ or intersect_,
            // and merged by the external mesh tool. The remaining types skip the tool, and all
            // their meshes are written straight into one file.
            if (designType == EnuDesignType.Shaper || designType == EnuDesignType.EnuAction || designType == EnuDesignType.ToyDesigner || (designType == EnuDesignType.Gears &&  folderName!="gears") || designType == EnuDesignType.Hero)
            {
                for (int i = 0; i < csgFilter.Count; i++)
                {
                    MeshFilter[] filter = new MeshFilter[] { csgFilter[i] };
                    // With keepFiles set, part of the mesh name is added to the file name.
                    string meshName = ProductCreator.keepFiles ? MeshNamePart(filter[0].name) : string.Empty;
                    // With keepFiles off, the first additive mesh is named "add_0_" followed by
                    // the second-resolution timestamp. The index keeps files written in the same
                    // second apart, and each list restarts at 0 under its own prefix.
                    string outputFile = path + Path.DirectorySeparatorChar + "add_" + i + "_" + meshName + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".stl";
                    STL.ExportBinary(filter, outputFile);
                }
                for (int i = 0; i < subtractFilter.Count; i++)
                {
                    MeshFilter[] filter = new MeshFilter[] { subtractFilter[i] };
                    string meshName = ProductCreator.keepFiles ? MeshNamePart(filter[0].name) : string.Empty;
                    string outputFile = path + Path.DirectorySeparatorChar + "subtract_" + i + "_" + meshName + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".stl";
                    STL.ExportBinary(filter, outputFile);
                }
                for (int i = 0; i < intersectFilter.Count; i++)
                {
                    MeshFilter[] filter = new MeshFilter[] { intersectFilter[i] };
                    string meshName = ProductCreator.keepFiles ? MeshNamePart(filter[0].name) : string.Empty;
                    string outputFile = path + Path.DirectorySeparatorChar + "intersect_" + i + "_" + meshName + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".stl";
                    STL.ExportBinary(filter, outputFile);
                }
                // The folder is quoted so that a path containing spaces reaches the tool as one
                // argument.
                string p = "\"" + path + "\"";
                try
                {
                    Process myProcess = new Process();
                    myProcess.StartInfo.WindowStyle =
                        ProcessWindowStyle.Normal;
                    myProcess.StartInfo.UseShellExecute = false;
                    // The executable and working directory come from the BlenderExe and
                    // BlenderScripts environment variables. The script receives the folder and the
                    // output name after "--", and meshTester swaps MergeSTLs.py for MeshTest.py.
                    myProcess.StartInfo.FileName = Environment.GetEnvironmentVariable("BlenderExe");
                    if (ProductCreator.meshTester)
                    {
                        myProcess.StartInfo.Arguments = "--background --python MeshTest.py -- " + p + " " + name;
                    }
                    else
                    {
                        myProcess.StartInfo.Arguments = "--background --python MergeSTLs.py -- " + p + " " + name;
                    }
                    myProcess.StartInfo.WorkingDirectory = Environment.GetEnvironmentVariable("BlenderScripts");
                    Debug.Log("Start process: " + myProcess.StartInfo.FileName + " " + myProcess.StartInfo.Arguments);
                    myProcess.EnableRaisingEvents = true;
                    myProcess.Start();
                    // The wait is in milliseconds: 180 minutes when attemptFailures is set,
                    // otherwise 60 minutes. On timeout the handle is closed before ExitCode is
                    // read, so that read can throw; the catch below logs it and the export still
                    // returns its path.
                    if (!myProcess.WaitForExit(ProductCreator.attemptFailures ? 180 * 60000 : 60 * 60000))
                    {
                        myProcess.Close();
                    }
                    int exitCode = myProcess.ExitCode;
                    Debug.Log("Process exit code " + exitCode);
                }
                catch (System.Exception e)
                {
                    Debug.Log(e);
                }

                // The path is built whether or not the tool ran or produced the file; nothing here
                // checks that the file exists.
                mergedExport = path + Path.DirectorySeparatorChar + name;
            }
            else
            {
                // The other types write every collected mesh into one file, named by name, with no
                // external tool.
                mergedExport = path + Path.DirectorySeparatorChar + name;
                STL.ExportBinary(csgFilter.ToArray(), mergedExport);
            }
            

            if (!SocialManager.Instance.isImageMaker && mergedExport != string.Empty)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle2"), lm.GetTextValue("PopupContent81") + " " + mergedExport, lm.GetTextValue("ButtonOk"));
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Design saved", "Design was saved to " + mergedExport, "OK");
                }
            }
            // Only the last loop pass sets the result. For Gears it is the design folder that
            // holds every part; otherwise there is one pass, and the result is that pass's STL
            // path.
            folder = designType == EnuDesignType.Gears ? designFolder : mergedExport;
        }
        return folder;
    }

    /// <summary>
    /// Up to the first 10 characters of a mesh name once special characters and spaces are
    /// removed, and an underscore.
    /// </summary>
    private static string MeshNamePart(string meshName)
    {
        // Example: "Big Blue Gear Wheel" loses its spaces to become "BigBlueGearWheel" and is cut
        // to "BigBlueGea_". A short name such as "Cube" becomes "Cube_".
        string cleanName = meshName.RemoveSpecialCharacters().Replace(" ", string.Empty);
        return cleanName.Substring(0, Math.Min(10, cleanName.Length)) + "_";
    }

    private static List<MeshFilter> CSGMeshFilterList(List<GameObject> gol)
    {
        List<MeshFilter> filterArray = new List<MeshFilter>();

        // Every object in gol gets a CSGObject component before the union, and gol[0] supplies the
        // one that performs it.
        foreach (GameObject go in gol)
        {
            go.AddComponent<CSGObject>();
        }
        // The union is applied onto the first object. Other shapes that picked up a CSGObject are
        // then destroyed, so gol must hold at least one object, and the first stays as the result.
        CSGObject csg = gol[0].GetComponent<CSGObject>();
        // A failing CSG call is caught and only logged as a warning, and gol[0]'s MeshFilter is
        // still returned.
        try
        {
            csg.PerformCSG(CsgOperation.ECsgOperation.E_CSG_UNION, gol.ToArray(), null);
        }
        catch
        {
            Debug.LogWarning("Error performing CSG");
        }

        // The cleanup walks ShapeManager.shapes rather than gol, so it destroys any shape carrying
        // a CSGObject other than gol[0]. DestroyImmediate removes them at once rather than at the
        // end of the frame.
        foreach (GameObject g in ShapeManager.Instance.shapes)
        {
            if (gol[0] != g && g.GetComponent<CSGObject>())
            {
                DestroyImmediate(g);
            }
        }
        filterArray.Add(gol[0].GetComponent<MeshFilter>());
        return filterArray;
    }

    private List<MeshFilter> BRTMeshFilterList(List<GameObject> gol)
    {
        List<MeshFilter> filterArray = new List<MeshFilter>();
        // gol must hold at least one object. With only one, nothing is executed and main's own
        // mesh is returned.
        GameObject main = gol[0];
        BooleanRT boolean = main.AddComponent<BooleanRT>();
        boolean.type = BooleanType.Union;
        boolean.obj1 = main.transform;
        // BooleanRT merges into main one object at a time, and obj1 stays main throughout, so the
        // result builds up on main.
        foreach (GameObject g in gol)
        {
            if (g != main)
            {
                boolean.obj2 = g.transform;
                boolean.ExecuteNow();
            }
        }
        filterArray.Add(main.GetComponent<MeshFilter>());
        return filterArray;
    }

    /// <summary>
    /// Nothing happens when bSwap is false. When it is true, the tutorial may progress, then the
    /// curves are cleared, the old model is cleared and the new one is loaded.
    /// </summary>
    private void SwapDoodlerMainObject(bool bSwap)
    {
        if(bSwap)
        {
            #region Tutorial related code

            if (TutorialManager.Instance.awaitingDoodlerModelPlacement)
            {
                TutorialManager.Instance.ProgressTutorial();
            }

            #endregion

            PaintCurveMeshComponent doodleDraw = Singleton<DoodlerIO>.Instance.painter;
            doodleDraw.ClearCurves(true);
            doodleDraw.ClearModel();
            // LoadModel receives the sprite name of the target's "Icon" child.
            doodleDraw.LoadModel( objectToUse.GetChildByName("Icon").GetComponent<UISprite>().spriteName );
        }
    }
}
