/*
 * Holds the scene references shared by the splash and editor scenes: popups, tool pickers, info
 * panels, cameras, home-scene placement transforms and capture components. It exposes itself
 * through the static Instance. Other managers copy from these fields, so Instance must be set in
 * Awake before they read it. On Start it sets the listed objects spinning forever.
 */
using RollerAsset;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ReferenceManagerSplash : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; no check guards against a second instance.
    /// </summary>
    public static ReferenceManagerSplash Instance;

    public Transform popupHighRoot;

    public GameObject[] objectsToTweenOnStart;

    public UIToggle trucksCheckbox;
    public MaterialColorPicker wheelsColorPicker;
    public MaterialColorPicker trucksColorPicker;
    public UIButtonSelectable wheelsColorButton;
    public UIButtonSelectable trucksColorButton;

    public GameObject poweredBySprite;
    public GameObject infoPanel;
    public GameObject cyneraInfoPanel;
    public GameObject ollieInfoPanel;
    public GameObject curatorObjects;

    public UILabel debugLabel;
    public GameObject menuButtons;

    public Camera home3DSceneCamera;
    public Camera loginScreenCamera;
    public Camera editorShapesCamera;
    public Camera designBoundsCamera;
    public Camera manipulationControlsCamera;
    public Camera popupsCamera;

    public Transform heroBottomRight;
    public Transform normalBottomRight;

    public UISprite home3DSceneBackground;
    public Transform home3DSceneTransformDefault;
    public Transform home3DSceneTransformMyDesigns;
    public Transform home3DSceneTransformSettings;
    public Transform home3DSceneTransformHelp;
    public Transform home3DSceneTransformApproached;

    public GameObject meshCreator;

    public UIFont font;

    public GameObject reflectionProbe;

    public MicrophoneInput micInput;

    public iVidCapPro iOSVidCap;

    public GameObject logoPlane;

    public Transform heroSpawnTransform;

    public List<Camera> sceneCameras = new List<Camera>();

    void Awake ()
    {
        Instance = this;
    }

    void Start ()
    {
        for (int i = 0; i < objectsToTweenOnStart.Length; i++)
        {
            // An iTween RotateBy amount is in full turns, so each object makes one complete turn
            // about z every 7 seconds at constant speed, repeating without end.
            iTween.RotateBy(objectsToTweenOnStart[i], iTween.Hash("z", -1f, "time", 7f, "easetype", "linear", "looptype", "loop"));
        }
    }

    /// <summary>
    /// Only when the game is fullscreen and the last reported resolution is wider than 2048 pixels
    /// does it leave fullscreen for one frame and then return, waiting a frame after each change.
    /// </summary>
    IEnumerator FixMacbookProRetina ()
    {
        if (Screen.fullScreen == true && Screen.resolutions.Length > 0 && Screen.resolutions[Screen.resolutions.Length - 1].width > 2048)
        {
            Screen.fullScreen = false;
            yield return null;
            Screen.fullScreen = true;
            yield return null;
        }
    }

    public void AddDebugText (string message)
    {
    }
}
