using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Manage the settings for performance in the scene (anti-aliasing, image effects)
/// </summary>
public class PerfManager : MonoBehaviour
{
    public static PerfManager Instance;

    public UILabel fps;

    public int maxCachedDesigns = 100;

    private int numberOfFpsDataPoints = 0;
    private float currentAverageFps = 0;

    private bool qualityWentUpLastCheck = false;
    private bool qualityWentUpThenDown = false;

    private bool inEditor = false;
    private bool manualQualitySettings;

    private int _currentQualityNum;

    private int numChecksAtSameLevel;

    //Materials and shaders to preload as the switch
    //from unlit to lit assets takes a while
    public Material[] materialsToLoad;
    public Shader[] shadersToLoad;

    public Material manipulationDeselectedMaterial;
    public Material manipulationSelectedMaterial;
    public Texture2D normalTexture;

    public bool imageEffectsOn = true;
    public bool highQualityShadersOn = true;

    //Time between checks to see if FPS is OK
    public float checkFrequency = 5f;

    //Below FPS for quality adjustment
    public float fpsThresholdLow = 20f;

    //Above FPS to increase quality
    public float fpsThresholdHigh = 45f;

    int currentScreenWidth;
    int currentScreenHeight;
    bool currentFullScreen;

    public bool IsVeryLowMemoryDevice()
    {
        return false;
    }

    public bool IsLowMemoryDevice()
    {
        return false;
    }

    /// <summary>
    /// The default threshold is 15728640 bytes, which is 15 * 1024 * 1024.
    /// </summary>
    public bool IsInLowMemoryState(long threshold = 15728640 /* 15MB */)
    {
        return false;
    }

    /// <summary>
    /// This maps a level number to the names in Unity's quality list, where 2 and 3 share "Good"
    /// and 4 and 5 share "Beautiful". The popup list has seven distinct names instead. Out-of-range
    /// numbers fall back to "Simple".
    /// </summary>
    private string GetQualityLevelNameFromNum(int level)
    {
        if (level == 0)
        {
            return "Fastest";
        }
        else if (level == 1)
        {
            return "Simple";
        }
        else if (level == 2 || level == 3)
        {
            return "Good";
        }
        else if (level == 4 || level == 5)
        {
            return "Beautiful";
        }
        else if (level == 6)
        {
            return "Fantastic";
        }

        return "Simple";
    }

    
    //Translate popup list name to native quality settings name
    private int GetQualityLevelNumFromPopupName(string name)
    {
        if (name == "Fastest")
        {
            return 0;
        }
        else if (name == "Simple")
        {
            return 1;
        }
        else if (name == "Good")
        {
            return 2;
        }
        else if (name == "Great")
        {
            return 3;
        }
        else if (name == "Beautiful")
        {
            return 4;
        }
        else if (name == "Fantastic")
        {
            return 5;
        }
        else if (name == "Perfection")
        {
            return 6;
        }

        Debug.LogWarning("Invalid quality popup name " + name);

        // An unknown name logs a warning and falls back to level 1 rather than throwing.
        return 1;
    }

    //Translate native quality name to popup list name
    private string GetQualityPopupNameFromNum(int level)
    {
        if (level == 0)
        {
            return "Fastest";
        }
        else if (level == 1)
        {
            return "Simple";
        }
        else if (level == 2)
        {
            return "Good";
        }
        else if (level == 3)
        {
            return "Great";
        }
        else if (level == 4)
        {
            return "Beautiful";
        }
        else if (level == 5)
        {
            return "Fantastic";
        }
        else if (level == 6)
        {
            return "Perfection";
        }

        return "Simple";
    }

    private void Awake()
    {
        Instance = this;

        currentScreenWidth = Screen.width;
        currentScreenHeight = Screen.height;
    }

    // Use this for initialization
    void Start()
    {
        Debug.Log("Screen " + Screen.width + "x" + Screen.height);
        Debug.Log("Graphics device " + SystemInfo.graphicsDeviceType);


        //If in image exporter and only a helix or an import, use highest quality, it's only one image, so fine to take the hit
        if (SocialManager.Instance.isImageMaker)
        {
            if (SocialManager.Instance.productCreatorType == EnuProductType.Voxels
                || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh
                || ProductCreator.meshRendering)
            {
                // The image maker renders one image, so voxel, imported or mesh-rendered products
                // use the top level 6 and everything else uses 1.
                _currentQualityNum = 6;
            }
            else
            {
                _currentQualityNum = 1;
            }

            //Use low resolution
            //Have to use resolution instead of RenderTexture friendly resolution because of shaders
            if (SocialManager.Instance.productCreatorType != EnuProductType.Voxels)
            {
                // Voxel products keep the screen resolution and everything else renders at 256x192
                // windowed.
                Screen.SetResolution(256, 192, false);
            }

            SetQualityByCurrentNum(false);
        }
        else
        {
            

            //Use automatic quality control
            manualQualitySettings = (PlayerPrefs.GetInt("ManualQuality", 1) == 1);

            int defaultLevel = 0;

            defaultLevel = 0;

            UserSettings.Instance.qualityToggle.value = !manualQualitySettings;
            _currentQualityNum = PlayerPrefs.GetInt("QualityLevel", defaultLevel);
            SetQualityByCurrentNum(false);


            //Initialise performance manager
            StartCoroutine("FPSMonitor");
        }

        StartCoroutine(ConfigureLaterScenes());
    }

    public void QualityManuallyChanged()
    {
        //Determine which Unity index we're on from popup list
        int newIndex = UserSettings.Instance.qualityPopupList.items.IndexOf(UserSettings.Instance.qualityPopupList.value);
        if (newIndex != _currentQualityNum)
        {
            _currentQualityNum = newIndex;

            SetQualityByCurrentNum(false);
        }
    }

    private void SetQualityByCurrentNum(bool showNotification)
    {
        //Set native quality level
        string desiredQualityName = GetQualityLevelNameFromNum(_currentQualityNum);
        // If the native level already matches, SetQualityLevel is skipped and so is anti-aliasing,
        // leaving whatever antiAliasing value is already set.
        if (QualitySettings.names[QualitySettings.GetQualityLevel()] != desiredQualityName)
        {
            int levelIndex = System.Array.IndexOf(QualitySettings.names, desiredQualityName);
            if (levelIndex != -1)
            {
                QualitySettings.SetQualityLevel(levelIndex);

                Debug.Log("Quality setting has been changed to " + GetQualityPopupNameFromNum(_currentQualityNum)
                    + " which is Unity level " + QualitySettings.GetQualityLevel()
                    + " " + QualitySettings.names[QualitySettings.GetQualityLevel()]);


                ConfigureAntiAliasing(true);
            }
        }
        else
        {
            Debug.Log("Quality setting started at " + GetQualityPopupNameFromNum(_currentQualityNum)
                + " which is Unity level " + QualitySettings.GetQualityLevel()
                + " " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
        }

        //Turn on MSAA and image effects
        if (_currentQualityNum >= 5)
        {
            imageEffectsOn = true;
        }
        else
        {
            imageEffectsOn = false;
        }
        ConfigureImageEffects(imageEffectsOn);

        //Turn on specular shaders
        if (ReferenceManagerEditor.Instance != null)
        {
            //Expensive shaders
            if (_currentQualityNum >= 3)
            {
                highQualityShadersOn = true;
            }
            else
            {
                highQualityShadersOn = false;
            }
            ConfigureShaders(highQualityShadersOn);
        }

        //Cache to re-load when exiting out
        PlayerPrefs.SetInt("QualityLevel", _currentQualityNum);

        //Set popup list to current saved state
        UserSettings.Instance.qualityPopupList.SetValueSilently(
            UserSettings.Instance.qualityPopupList.items[_currentQualityNum]);

        if (showNotification)
        {
            //Don't notify while the settings screen is showing
            if (!UserSettings.Instance.settingsSettings.activeInHierarchy)
            {

                string language =
                    SmartLocalization.LanguageManager.Instance.GetTextValue("NotificationQualityChanged");

                // Persian text goes through ArabicFixer so the letters join and read in the right
                // order.
                if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                {
                    language = ArabicSupport.ArabicFixer.Fix(language, false, false);
                }

                NotificationsManager.Instance.AddInAppNotification(-99,
                    "graphics_change",
                    string.Empty,
                    language,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    0,
                    false,
                    string.Empty);
            }
        }
    }

    /// <summary>
    /// This waits one frame at a time until the editor scene's reference manager appears, then
    /// applies quality again so the shaders that were skipped earlier are set.
    /// </summary>
    private IEnumerator ConfigureLaterScenes()
    {
        //Wait until later scenes have loaded
        while (ReferenceManagerEditor.Instance == null)
        {
            yield return null;
        }

        SetQualityByCurrentNum(false);
    }

    /// <summary>
    /// Enable or disable anti-alliasing
    /// </summary>
    public void ConfigureAntiAliasing(bool on)
    {
        // On Metal, MSAA is always forced to 0, whatever the level.
        if (on && SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Metal)
        {
            //Set anti-aliasing level based on quality selection (affects other quality things too)
            string qualityName = QualitySettings.names[QualitySettings.GetQualityLevel()];

            // This reads the native level name, so levels 2 and 3 both give 4x, 4 and 5 give 8x,
            // and "Fastest" gets none.
            if (qualityName == "Beautiful" || qualityName == "Fantastic")
            {
                QualitySettings.antiAliasing = 8;
            }
            else if (qualityName == "Good")
            {
                QualitySettings.antiAliasing = 4;
            }
            else if (qualityName == "Simple")
            {
                QualitySettings.antiAliasing = 4;
            }
            else
            {
                QualitySettings.antiAliasing = 0;
            }
        }
        else
        {
            QualitySettings.antiAliasing = 0;
        }

        Debug.Log("Setting AntiAliasing to " + QualitySettings.antiAliasing);
    }

    /// <summary>
    /// Enable or disable image effects (bloom, vignette, SSAO)
    /// </summary>
    private void ConfigureImageEffects(bool on)
    {
        // On Metal the effects are always disabled, and imageEffectsOn records the value actually
        // applied.
        on = on && SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Metal; //do not support image effects

        // This assumes editorShapesCamera and all three effect components are present, because
        // GetComponent results are used without null checks.
        UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration vignetteEffect =
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
        vignetteEffect.enabled = on;


        UnityStandardAssets.ImageEffects.BloomOptimized bloomEffect =
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UnityStandardAssets.ImageEffects.BloomOptimized>();
        bloomEffect.enabled = on;


        UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion ssaoEffect =
        ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion>();
        ssaoEffect.enabled = on;

        imageEffectsOn = on;


        Debug.Log("Turning image effects " + (on ? "on" : "off"));
    }

    /// <summary>
    /// Enable or disable specular shaders
    /// </summary>

    //NOTE: these materials get swapped to lit as they don't show until loaded first time so use emissive as unlit
    private void ConfigureShaders(bool on)
    {
        //Latch textures
        if (normalTexture == null)
        {
            normalTexture = Resources.Load<Texture2D>("PlatformSpecificTextures/Plastic02_N_20_percent");
            ShapeManager.Instance.materialMaker3DObject.SetTexture("_BumpMap", normalTexture);
            ShapeManager.Instance.materialMaker3DObject.EnableKeyword("_NORMALMAP");
        }


        if (on)
        {
            Shader specularShader = Shader.Find("Standard");


            ShapeManager.Instance.materialMaker3DObject.shader = specularShader;


            ReferenceManagerEditor.Instance.platformBaseRenderer.material.shader = specularShader;
            ReferenceManagerEditor.Instance.platformBaseRenderer.material.color = Color.white;


            ReferenceManagerStart.Instance.materialPropertiesPanel.SetActive(true);
        }
        else
        {
            Shader emissiveShader = Shader.Find("Unlit/UnlitColourOnly");
            Shader diffuseShader = Shader.Find("Legacy Shaders/Diffuse");


            ShapeManager.Instance.materialMaker3DObject.shader = diffuseShader;


            ReferenceManagerEditor.Instance.platformBaseRenderer.material.shader = diffuseShader;
            ReferenceManagerEditor.Instance.platformBaseRenderer.material.color = new Color(0.85f, 0.85f, 0.85f);


            //They don't use vertex colours so use normal emissive shader
            foreach (GameObject cube in LoginRegistationManagerNew.Instance.autoLoginLoadingCubes)
            {
                cube.GetComponent<Renderer>().material.shader = emissiveShader;
            }

            foreach (GameObject cube in LoginRegistationManagerNew.Instance.autoLoadingCubeEmptyBoxes)
            {
                cube.GetComponent<Renderer>().material.shader = emissiveShader;
            }


            ReferenceManagerStart.Instance.materialPropertiesPanel.SetActive(false);
        }

        highQualityShadersOn = on;


        Debug.Log("Turning high quality shaders " + (on ? "on" : "off"));
    }

    public void SetQualityStatus(bool automatic)
    {
        manualQualitySettings = !automatic;
    }

    /// <summary>
    /// Every checkFrequency seconds this compares the average FPS to the thresholds and steps
    /// quality down or up by one. It then resets the average so each check only covers the last
    /// interval.
    /// </summary>
    private IEnumerator FPSMonitor()
    {
        while (true)
        {
            yield return new WaitForSeconds(checkFrequency);

            if (!manualQualitySettings && ReferenceManagerEditor.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {
                //Ignore if the numbers are rubbish (retina iPad now seems to give 0.00003 and small times even when running at full speed)
                if (numberOfFpsDataPoints > 20 || currentAverageFps < 10)
                {
                    if (currentAverageFps < fpsThresholdLow)
                    {
                        // After more than 5 consecutive checks at the same level, a single low
                        // reading only resets the counter and does not lower quality.
                        if (numChecksAtSameLevel > 5)
                        {
                            numChecksAtSameLevel = 0;

                            //Since it seems to be able to run at our current quality settings, let's leave it there
                            //however check back later in case we switch from orbit (empty scene) to creating a voxel
                            //which can often trigger some low FPS (as apparently are voxel voids)
                        }
                        else
                        {
                            numChecksAtSameLevel = 0;

                            if (_currentQualityNum > 0)
                            {
                                _currentQualityNum--;
                                SetQualityByCurrentNum(true);
                            }
                        }

                        if (qualityWentUpLastCheck)
                        {
                            // Once quality has gone up and then down, the high-FPS branch stays
                            // disabled, which stops the level bouncing between two levels.
                            qualityWentUpThenDown = true;
                        }
                    }
                    else if (currentAverageFps > fpsThresholdHigh && !qualityWentUpThenDown)
                    {
                        //Can't do 60 fps so stop checking after a while
                        //We check here because we'll stay in editor for longer periods usually
                        if (numChecksAtSameLevel > 5)
                        {
                            numChecksAtSameLevel = 0;
                        }
                        else if (_currentQualityNum < 6)
                        {
                            _currentQualityNum++;
                            numChecksAtSameLevel = 0;
                            qualityWentUpLastCheck = true;

                            SetQualityByCurrentNum(true);
                        }
                        else
                        {
                            numChecksAtSameLevel++;
                        }
                    }
                    else
                    {
                        //This quality seems to be acceptable, don't bump up the quality next time
                        //to avoid oscillation (e.g. sometimes createing a large void which is slow then puts it
                        //back into high quality but then that's slow and the cycle continues)
                        qualityWentUpLastCheck = false;

                        numChecksAtSameLevel++;
                    }

                    //Cache to re-load when exiting out
                    PlayerPrefs.SetString("GraphicsQualitySetting",
                        QualitySettings.names[QualitySettings.GetQualityLevel()]);
                }
            }

            if (fps != null)
            {
                fps.text = "fps: " + currentAverageFps.ToString("0.0");
            }

            numberOfFpsDataPoints = 0;
            currentAverageFps = 0;
        }
    }

    protected void Update()
    {
        // On the first frame in the editor the samples are discarded, so frame times taken during
        // scene loading are not counted.
        if (!inEditor && ReferenceManagerEditor.Instance != null && ShapeManager.Instance.isEditorEnabled)
        {
            //Reset
            numberOfFpsDataPoints = 0;
            currentAverageFps = 0;

            inEditor = true;
        }
        else
        {
            //Track FPS
            float deltaTime = Time.deltaTime;
            // A zero deltaTime gives an infinite frame rate, which the running average then
            // absorbs.
            float currentFps = 1f / deltaTime;

            //Running average, see http://en.wikipedia.org/wiki/Moving_average#Cumulative_moving_average
            //n * average' = (n - 1) * average + newValue
            //average' = (1 - 1/n) * average + (1/n) * newValue
            numberOfFpsDataPoints++;
            // This is the cumulative mean. With n = 3, a prior average of 30 and a new frame at
            // 60, the result is 30 + (60 - 30) / 3 = 40.
            currentAverageFps += (currentFps - currentAverageFps) / numberOfFpsDataPoints;
        }

        if (ReferenceManagerEditor.Instance == null || !ShapeManager.Instance.isEditorEnabled)
        {
            inEditor = false;
        }


        if (currentScreenWidth != Screen.width || currentScreenHeight != Screen.height || currentFullScreen != Screen.fullScreen)
        {

            if (Screen.fullScreen)
            {
                // In fullscreen this forces the native resolution, which overrides a smaller size
                // such as the image maker's 256x192.
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
            }

            Debug.Log("Screen size changed to " + Screen.width + "," + Screen.height + " fullscreen " + Screen.fullScreen);
            currentScreenWidth = Screen.width;
            currentScreenHeight = Screen.height;
            currentFullScreen = Screen.fullScreen;
        }
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        if (DesignManager.Instance != null)
        {
            //On leaving app, clear image cache to prevent app eventually being deleted
            if (pauseStatus)
            {
                // IsLowMemoryDevice always returns false, so neither the clearing nor the
                // reloading below ever runs.
                if (IsLowMemoryDevice())
                {
                    DesignManager.Instance.ClearGalleryItems();
                }
            }
            //Workaround for render textures being deleted by OS - 
            //when we return to the app, will have to re-fetch all our images
            //first thing they look at 
            else
            {
                if (IsLowMemoryDevice())
                {
                    if (SocialManager.Instance.m_bIsConnectedToInternet)
                    {
                        DesignManager.Instance.FetchFeaturedDesigns();
                    }


                    //If we're currently showing a gallery then re-show to get the images reloading
                    if (ReferenceManagerStart.Instance.homePageCamera.enabled)
                    {
                        if (DesignManager.Instance.previousGallery != null)
                        {
                            UIButtonSelectable gallery = DesignManager.Instance.previousGallery;
                            // previousGallery is set to null before ChangeGallery, so the call
                            // re-opens the same gallery rather than treating it as the one already
                            // shown.
                            DesignManager.Instance.previousGallery = null;

                            DesignManager.Instance.ChangeGallery(gallery, false, false);
                        }
                    }


                }
            }
        }
    }
}
