/*
 * Sets up per-server local storage folders, loads the bundled default meshes and designs, and
 * drives importing of images, STL and SVG files into the editor's mesh and design data. Awake
 * builds the shared static PATH_ strings, which Start then uses to create the folders before any
 * load runs. A file or gallery pick starts in ShowFileInput, which records currentInputType and
 * shows a loading indicator. The chosen path then comes back through FileSelectedCallback or
 * ReceiveImagePath and branches on that type to texture loading, STL or SVG conversion, or moving
 * a file. The store event handlers turn a completed purchase into export flags. Most failures end
 * in a localized popup for Maker3D and a fixed English popup otherwise.
 */
using OnePF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class MakerAssets : MonoBehaviour
  {
    /// <summary>
    /// Bundled designs read from Resources by LoadDefaultAssets. This list is only filled when the
    /// application is Maker3D.
    /// </summary>
    public List<DesignInfo> defaultDesigns = new List<DesignInfo>();
    /// <summary>
    /// Set in Awake to the last MakerAssets that woke. Other code reaches the single component
    /// through it.
    /// </summary>
    public static MakerAssets Instance;
    /// <summary>
    /// The one loading indicator this component tracks. ShowFileInput and ShowLoadingIndicator
    /// overwrite it, and HideLoadingIndicator destroys whichever object it holds last.
    /// </summary>
    private GameObject loadItemInfoPopup;
    /// <summary>
    /// Recorded by ShowFileInput and read later by FileSelectedCallback and the texture error
    /// paths, which pick their handling and popup titles from it. It must be set before a picker
    /// result arrives.
    /// </summary>
    private FileInputType currentInputType;
    [HideInInspector]
    private string fileName;
    [HideInInspector]
    public bool isLoadingLocalDesigns;
    [HideInInspector]
    public bool isLoadingLocalMeshes;
    public bool imageShared;
    public string currentPurchaseId = string.Empty;
    /// <summary>
    /// The PATH_ fields are all filled in Awake with a trailing slash. Callers append a file name
    /// directly, as in PATH_DESIGNS + uid + ".psv".
    /// </summary>
    public static string PATH_MESHES;
    public static string PATH_VIDEOS;
    public static string PATH_TEXTURES;
    public static string PATH_DESIGNS;
    public static string PATH_EXPORT;
    public static string PATH_IMPORT;
    public static string PATH_TEMP_IMAGES;
    public static string PATH_UI_TEXTURES;
    public static string PATH_CARDS;
    /// <summary>
    /// DateTime ticks taken in Awake. The timestamp logs subtract it from the current ticks to show
    /// seconds since start.
    /// </summary>
    public static long ticksAtStart;
    public static bool showTimeStamps;
    public static int hiResMinSize = 2048;
    /// <summary>
    /// Set true by the branches that finish writing or moving a file or accept an image.
    /// PickerCancelled sets it false, so callers can check the outcome after a picker closes.
    /// </summary>
    public bool lastFileBrowserWasSuccessful;
    public Purchase lastPurchase;
    /// <summary>
    /// Cached Android activity handle, filled lazily by the Activity property.
    /// </summary>
    private static AndroidJavaObject _activity;
    private const string MediaStoreImagesMediaClass = "android.provider.MediaStore$Images$Media";

    public delegate void TextureDelegate(Texture2D texture);

    public delegate void TextureFailedDelegate(string error);

    /// <summary>
    /// Runs before Start, so the static paths and Instance are ready before Start creates the
    /// folders. It reads SocialManager.Instance, so that singleton must already exist at this
    /// point.
    /// </summary>
    private void Awake()
    {
      MakerAssets.ticksAtStart = DateTime.Now.Ticks;
      MakerAssets.showTimeStamps = false;
      MakerAssets.Instance = this;
      string[] serverAddressParts = SocialManager.Instance.m_sApplicationServerAddress.Split('.');
      string[] separator = new string[1]{ ":/" };
      MakerAssets.PATH_MESHES = Application.persistentDataPath + serverAddressParts[0].Split(separator, StringSplitOptions.RemoveEmptyEntries)[1] + "/Meshes/";
      MakerAssets.PATH_VIDEOS = Application.persistentDataPath + serverAddressParts[0].Split(separator, StringSplitOptions.RemoveEmptyEntries)[1] + "/Videos/";
      MakerAssets.PATH_TEXTURES = Application.persistentDataPath + serverAddressParts[0].Split(separator, StringSplitOptions.RemoveEmptyEntries)[1] + "/Textures/";
      MakerAssets.PATH_DESIGNS = Application.persistentDataPath + serverAddressParts[0].Split(separator, StringSplitOptions.RemoveEmptyEntries)[1] + "/Designs/";
      MakerAssets.PATH_EXPORT = Application.persistentDataPath + serverAddressParts[0].Split(separator, StringSplitOptions.RemoveEmptyEntries)[1] + "/Export/";
      MakerAssets.PATH_IMPORT = Application.persistentDataPath + serverAddressParts[0].Split(separator, StringSplitOptions.RemoveEmptyEntries)[1] + "/Import/";
      MakerAssets.PATH_TEMP_IMAGES = Application.persistentDataPath + serverAddressParts[0].Split(separator, StringSplitOptions.RemoveEmptyEntries)[1] + "/TempImages/";
      MakerAssets.PATH_UI_TEXTURES = Application.persistentDataPath + serverAddressParts[0].Split(separator, StringSplitOptions.RemoveEmptyEntries)[1] + "/UITextures/";
      MakerAssets.PATH_CARDS = Application.persistentDataPath + serverAddressParts[0].Split(separator, StringSplitOptions.RemoveEmptyEntries)[1] + "/Cards/";
      Debug.Log("Local asset path (designs): " + MakerAssets.PATH_DESIGNS + " Screen resolution " + Screen.width + "," + Screen.height);
    }

    /// <summary>
    /// Creates every storage folder if it is missing, then sets up the stored preferences and loads
    /// the defaults. The folders must exist before LoadLocalDesigns or LoadLocalMeshes enumerate
    /// them, and before any save writes into them.
    /// </summary>
    private void Start()
    {
      DirectoryInfo tempImagesDirectory = new DirectoryInfo(MakerAssets.PATH_TEMP_IMAGES);
      if (!tempImagesDirectory.Exists)
        tempImagesDirectory.Create();
      DirectoryInfo uiTexturesDirectory = new DirectoryInfo(MakerAssets.PATH_UI_TEXTURES);
      if (!uiTexturesDirectory.Exists)
        uiTexturesDirectory.Create();
      DirectoryInfo meshesDirectory = new DirectoryInfo(MakerAssets.PATH_MESHES);
      if (!meshesDirectory.Exists)
        meshesDirectory.Create();
      DirectoryInfo videosDirectory = new DirectoryInfo(MakerAssets.PATH_VIDEOS);
      if (!videosDirectory.Exists)
        videosDirectory.Create();
      DirectoryInfo texturesDirectory = new DirectoryInfo(MakerAssets.PATH_TEXTURES);
      if (!texturesDirectory.Exists)
        texturesDirectory.Create();
      DirectoryInfo designsDirectory = new DirectoryInfo(MakerAssets.PATH_DESIGNS);
      if (!designsDirectory.Exists)
        designsDirectory.Create();
      DirectoryInfo exportDirectory = new DirectoryInfo(MakerAssets.PATH_EXPORT);
      if (!exportDirectory.Exists)
        exportDirectory.Create();
      DirectoryInfo importDirectory = new DirectoryInfo(MakerAssets.PATH_IMPORT);
      if (!importDirectory.Exists)
        importDirectory.Create();
      DirectoryInfo cardsDirectory = new DirectoryInfo(MakerAssets.PATH_CARDS);
      if (!cardsDirectory.Exists)
        cardsDirectory.Create();
      // Runs after the folders exist and before defaults load, so the preference keys are present
      // for the rest of startup.
      MakerAssets.SetRunSettings();
      this.LoadDefaultAssets();
    }

    /// <summary>
    /// Fills the default mesh lists in MeshManager and, for Maker3D, this component's
    /// defaultDesigns list from Resources. RemoveNonDefaultMeshes is called only after all defaults
    /// have been added.
    /// </summary>
    public void LoadDefaultAssets()
    {
      TextAsset[] meshAssets = Resources.LoadAll<TextAsset>("DefaultAssets/Meshes");
      // The two gear meshes are built in code rather than read from files. They carry fixed unique
      // IDs so saved shapes can refer to them, are marked unlocked and public, and have ownerID
      // -1.
      if (SocialManager.Instance.application == EnuApplication.Maker3D)
      {
        DataModelMesh involuteGearMesh = new DataModelMesh();
        involuteGearMesh.isOnServer = false;
        involuteGearMesh.uniqueID = "103e94ee-75aa-464b-9b7e-d8bf9ea92ce1";
        involuteGearMesh.meshName = "involutegear";
        involuteGearMesh.isPublic = true;
        involuteGearMesh.meshType = DataModel.MeshType.Gear;
        involuteGearMesh.unlocked = true;
        DataModel.DataModelTag involuteGearTag = new DataModel.DataModelTag();
        involuteGearTag.text = "gears";
        involuteGearTag.userID = SocialManager.Instance.m_nUserID;
        involuteGearTag.languageCode = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
        involuteGearMesh.tagDatas.Add(involuteGearTag);
        involuteGearMesh.isInDrawer = false;
        involuteGearMesh.isInToyDesignerDrawer = false;
        involuteGearMesh.isBaseDataLoaded = true;
        involuteGearMesh.ownerID = -1;
        MeshManager.Instance.defaultGearMeshes.Add(involuteGearMesh);
        DataModelMesh customGearMesh = new DataModelMesh();
        customGearMesh.isOnServer = false;
        customGearMesh.uniqueID = "37d5f3a3-35ff-4368-a723-e77ac90311d3";
        customGearMesh.meshName = "customgear";
        customGearMesh.isPublic = true;
        customGearMesh.meshType = DataModel.MeshType.Gear;
        customGearMesh.unlocked = true;
        DataModel.DataModelTag customGearTag = new DataModel.DataModelTag();
        customGearTag.text = "gears";
        customGearTag.userID = SocialManager.Instance.m_nUserID;
        customGearTag.languageCode = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
        customGearMesh.tagDatas.Add(customGearTag);
        customGearMesh.isInDrawer = false;
        customGearMesh.isInToyDesignerDrawer = false;
        customGearMesh.isBaseDataLoaded = true;
        customGearMesh.ownerID = -1;
        MeshManager.Instance.defaultGearMeshes.Add(customGearMesh);
      }
      long ticks = DateTime.Now.Ticks;
      // A mesh that fails to deserialize is logged but still added in whatever state it was left.
      // The list therefore always holds one entry per text asset.
      for (int index = 0; index < meshAssets.Length; ++index)
      {
        DataModelMesh defaultMesh = new DataModelMesh();
        try
        {
          defaultMesh.DoDeserializeMetadata(meshAssets[index].bytes);
        }
        catch (Exception ex)
        {
          Debug.Log("Mesh failed to load: " + meshAssets[index].name + " ex " + ex.Message);
        }
        MeshManager.Instance.defaultMeshes.Add(defaultMesh);
      }
      // Converts elapsed ticks (100 ns each) to seconds with two decimals for the log.
      Debug.Log("Deserialising default meshes took " + new TimeSpan(DateTime.Now.Ticks - ticks).TotalSeconds.ToString("N2"));
      MeshManager.Instance.RemoveNonDefaultMeshes();
      if (SocialManager.Instance.application == EnuApplication.Maker3D)
      {
        foreach (TextAsset designAsset in Resources.LoadAll<TextAsset>("DefaultAssets/Designs"))
        {
          DesignInfo designInfo = new DesignInfo();
          designInfo.Deserialize(designAsset.bytes);
          if (!(SocialManager.Instance.application != EnuApplication.Maker3D && designInfo.designType != EnuDesignType.Shaper && designInfo.designType != default(EnuDesignType)))
            this.defaultDesigns.Add(designInfo);
        }
      }
      // Releases the TextAssets loaded above once their bytes have been deserialized.
      Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Starts both local-load coroutines on this component, so they stop if this object is disabled
    /// or destroyed. The loading flags are set true here and are not cleared by this method.
    /// Nothing is started when ReferenceManagerStart.Instance is null.
    /// </summary>
    public void LoadLocalContent()
    {
      this.isLoadingLocalDesigns = true;
      this.isLoadingLocalMeshes = true;
      if (ReferenceManagerStart.Instance != null)
      {
        if (MakerAssets.showTimeStamps)
          Debug.LogWarning("Timestamp: " + new TimeSpan(DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") + " - MakerAssets->LoadLocalContent load local designs");
        this.StartCoroutine(DesignManager.Instance.LoadLocalDesigns());
        if (MakerAssets.showTimeStamps)
          Debug.LogWarning("Timestamp: " + new TimeSpan(DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") + " - MakerAssets->LoadLocalContent load local meshes");
        this.StartCoroutine(MeshManager.Instance.LoadLocalMeshes());
      }
    }

    /// <summary>
    /// Writes default preferences only when the keys are absent, so existing values survive
    /// restarts. The default password is derived once from the device identifier and then stays
    /// stored.
    /// </summary>
    public static void SetRunSettings()
    {
      if (!PlayerPrefs.HasKey("AutoLogin"))
        PlayerPrefs.SetInt("AutoLogin", 1);
      if (!PlayerPrefs.HasKey("DefaultUserPassword"))
      {
        MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();
        string deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
        // Walks backwards from the end in steps of 3 and inserts each index as text. For an
        // identifier abcde, inserting 5 at 5 gives abcde5, then inserting 2 at 2 gives ab2cde5,
        // and the loop stops at -1. Going backwards keeps the lower insert positions unaffected by
        // earlier inserts.
        for (int startIndex = deviceUniqueIdentifier.Length; startIndex >= 0; startIndex -= 3)
          deviceUniqueIdentifier = deviceUniqueIdentifier.Insert(startIndex, startIndex.ToString());
        byte[] bytes = Encoding.ASCII.GetBytes(deviceUniqueIdentifier);
        byte[] hash = (md5CryptoServiceProvider.ComputeHash(bytes));
        StringBuilder stringBuilder = new StringBuilder();
        // Turns the 16-byte MD5 hash into 32 lowercase hex characters, two per byte.
        for (int index = 0; index < hash.Length; ++index)
          stringBuilder.Append(hash[index].ToString("x2"));
        PlayerPrefs.SetString("DefaultUserPassword", stringBuilder.ToString());
      }
      PlayerPrefs.Save();
    }

    public void OpenBrowserWindow(string sURL)
    {
      Application.OpenURL(sURL);
    }

    /// <summary>
    /// Coroutine that starts a file pick for the given input type. It stores the type and a
    /// starting file name, and shows the loading indicator. Mesh opens the in-app file browser for
    /// STL files, Video opens nothing, and every other type opens the Android gallery.
    /// </summary>
    public IEnumerator ShowFileInput(FileInputType inputType, int objectType = 0)
    {
      this.currentInputType = inputType;
      // For Screenshot the name comes from the snapshot texture, and for Stl from the title of the
      // design the current notification targets. All other types start with an empty name.
      this.fileName = inputType == FileInputType.Screenshot ? GetSnapShot.Instance.snapShotTexture.name : (inputType == FileInputType.Stl ? DesignManager.Instance.GetDesign(NotificationsManager.Instance.currentlyDisplayedInAppNotification.target_uid).title : string.Empty);
      this.loadItemInfoPopup = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject);
      this.loadItemInfoPopup.GetComponent<LoadingIndicator>().SetSize(new Vector3(Screen.width, Screen.height, 1f));
      // Waits two frame ends before opening a picker, so the indicator created above has been
      // through rendering first.
      yield return new WaitForEndOfFrame();
      yield return new WaitForEndOfFrame();
      if (this.currentInputType == FileInputType.Mesh)
      {
        string[] extensions = new string[2]{ "stl", "STL" };
        UniFileBrowser.use.SetFileExtensions(extensions);
        // Registers the cancel handler before opening the window, so closing the browser hides the
        // indicator and marks the pick unsuccessful.
        UniFileBrowser.use.SendWindowCloseMessage(this.FileCanceledCallback);
        UniFileBrowser.use.OpenFileWindow(this.FileSelectedCallback, SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitleOpenFile"), SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonOpen"));
      }
      else if (this.currentInputType != FileInputType.Video)
        this.OpenGallery();
      yield return null;
    }

    /// <summary>
    /// Handles a path from the file browser according to currentInputType. Paths shorter than 4
    /// characters count as a cancel. Each branch either finishes its import or export, or calls
    /// PickerCancelled, which also hides the indicator.
    /// </summary>
    private void FileSelectedCallback(string path)
    {
      if (path.Length < 4)
        this.PickerCancelled();
      else if (this.currentInputType == FileInputType.Video)
      {
        if (path.ToUpper().EndsWith(".MP4"))
          return;
        this.PickerCancelled();
        SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
        PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle46"), instance.GetTextValue("PopupContent33"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
      }
      else if (this.currentInputType == FileInputType.Mesh)
      {
        // The extension test is case-insensitive through ToUpper. STL goes to MeshImporter, while
        // SVG is read here and converted in place.
        if (path.ToUpper().EndsWith(".SVG") || path.ToUpper().EndsWith(".STL"))
        {
          SocialManager.Instance.LogAnalyticsEvent("Shapes manager", "Chose mesh to import", Path.GetExtension(path));
          if (path.ToUpper().EndsWith(".STL"))
          {
            MeshImporter.Instance.StartSTLUpload(path);
          }
          else
          {
            FileInfo fileInfo = new FileInfo(path);
            if (fileInfo.Exists)
            {
              // SVG files above 20,000,000 bytes are refused with a popup before they are read
              // into memory.
              if (fileInfo.Length > 20000000L)
              {
                SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle45"), instance.GetTextValue("PopupContentFileSizeError"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
                return;
              }
              FileStream fileStream = fileInfo.OpenRead();
              byte[] data = new byte[fileInfo.Length];
              _ = fileStream.Read(data, 0, data.Length);
              fileStream.Close();
              this.fileName = Path.GetFileNameWithoutExtension(path);
              // Falls back to the current short time string when the path has no base name, so the
              // mesh still gets a name.
              if (string.IsNullOrEmpty(this.fileName))
                this.fileName = DateTime.Now.ToShortTimeString();
              this.SvgToMesh(ref data, new string[1]{ "shaper" }, true);
            }
          }
        }
        else
        {
          this.PickerCancelled();
          if (SocialManager.Instance.application == EnuApplication.Maker3D)
          {
            SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle50"), instance.GetTextValue("PopupContent35"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
            return;
          }
          PopupManager.Instance.ShowInfoPopup("Load Shape Error", "File is not a valid shape.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
        }
      }
      else if (this.currentInputType == FileInputType.Pattern || this.currentInputType == FileInputType.Photo)
      {
        // Only PNG, JPG and JPEG are accepted for patterns and photos. Anything else cancels and
        // shows a popup titled for the current type.
        string upper = Path.GetExtension(path).ToUpper();
        if (upper != ".PNG" && upper != ".JPG" && upper != ".JPEG")
        {
          this.PickerCancelled();
          if (SocialManager.Instance.application == EnuApplication.Maker3D)
          {
            SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(this.currentInputType == FileInputType.Pattern ? instance.GetTextValue("PopupTitle47") : instance.GetTextValue("PopupTitle49"), instance.GetTextValue("PopupContent34"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
          }
          else
            PopupManager.Instance.ShowInfoPopup(this.currentInputType == FileInputType.Pattern ? "Load Pattern Error" : "Load Photo Error", "File is not a valid texture.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
        }
        else
          this.ImagePickerChoseImage(path);
      }
      else if (this.currentInputType == FileInputType.Screenshot)
      {
        string extension = Path.GetExtension(path);
        // A save path without an extension gets .png appended. The path and the extension then
        // stay consistent for the check below.
        if (extension == null || extension == string.Empty)
        {
          extension = ".png";
          path += extension;
        }
        string upper = extension.ToUpper();
        if (upper != ".PNG" && upper != ".JPG" && upper != ".JPEG")
        {
          this.PickerCancelled();
        }
        else
        {
          FileInfo fileInfo = new FileInfo(path);
          FileStream fileStream = fileInfo.OpenWrite();
          byte[] bytes = GetSnapShot.Instance.snapShotTexture.EncodeToPNG();
          // Truncates any existing file before writing, so a shorter new image leaves none of the
          // old file's bytes behind.
          fileStream.SetLength(0L);
          fileStream.Flush();
          fileStream.Write(bytes, 0, bytes.Length);
          fileStream.Close();
          this.lastFileBrowserWasSuccessful = true;
        }
      }
      else if (this.currentInputType == FileInputType.Stl)
      {
        string extension = Path.GetExtension(path);
        if (extension == null || extension == string.Empty)
        {
          extension = ".stl";
          path += extension;
        }
        if (extension.ToUpper() != ".STL")
        {
          this.PickerCancelled();
        }
        else
        {
          // File.Move does not overwrite, so an existing file at the chosen path is deleted first.
          // The file named by the current notification's location is then moved to the path.
          if (File.Exists(path))
            File.Delete(path);
          File.Move(NotificationsManager.Instance.currentlyDisplayedInAppNotification.location, path);
          this.lastFileBrowserWasSuccessful = true;
        }
      }
      else
      {
        // Any input type not handled above, other than MovieCapture, returns without changing any
        // state.
        if (this.currentInputType != FileInputType.MovieCapture)
          return;
        if (Path.GetExtension(path).ToUpper() != ".MP4")
        {
          this.PickerCancelled();
        }
        else
        {
          if (File.Exists(path))
            File.Delete(path);
          // Moves the recorded movie and updates its stored path to the new place, so later use of
          // the movie finds it.
          File.Move(HelpManager.Instance._currentMovie.path, path);
          HelpManager.Instance._currentMovie.path = path;
          CompleteStepsHandler.Instance.ResetToStandardPanel(false);
          this.lastFileBrowserWasSuccessful = true;
        }
      }
    }

    /// <summary>
    /// Cancel handler for the file browser. It hides the indicator and clears the success flag.
    /// </summary>
    private void FileCanceledCallback()
    {
      this.HideLoadingIndicator();
      this.PickerCancelled();
    }

    /// <summary>
    /// Creates a full-screen indicator on the popups camera. Passing false hides its spinner and
    /// keeps the overlay.
    /// </summary>
    public void ShowLoadingIndicator(bool showSpinner = true)
    {
      this.loadItemInfoPopup = PopupManager.CreateLoadingIndicator(ReferenceManagerSplash.Instance.popupsCamera.gameObject);
      this.loadItemInfoPopup.GetComponent<LoadingIndicator>().SetSize(new Vector3(Screen.width, Screen.height, 1f));
      if (showSpinner)
        return;
      this.loadItemInfoPopup.GetComponent<LoadingIndicator>().spinner.gameObject.SetActive(false);
    }

    /// <summary>
    /// Safe to call repeatedly. The null check and the reset afterwards make a second call do
    /// nothing.
    /// </summary>
    public void HideLoadingIndicator()
    {
      if (this.loadItemInfoPopup == null)
        return;
      UnityEngine.Object.Destroy(this.loadItemInfoPopup);
      this.loadItemInfoPopup = null;
    }

    public void HideFileInput()
    {
    }

    private void PickerCancelled()
    {
      this.lastFileBrowserWasSuccessful = false;
      this.HideLoadingIndicator();
    }

    private void ImagePickerChoseImage(string imagePath)
    {
      this.lastFileBrowserWasSuccessful = true;
      this.fileName = Path.GetFileNameWithoutExtension(imagePath);
      if (string.IsNullOrEmpty(this.fileName))
        this.fileName = DateTime.Now.ToShortTimeString();
      this.StartCoroutine(this.TextureFromFileAtPath("file://" + imagePath, new MakerAssets.TextureDelegate(this.TextureLoaded), new MakerAssets.TextureFailedDelegate(this.TextureLoadFailed)));
    }

    /// <summary>
    /// Reads a local STL or SVG into memory and converts it, choosing the converter by the path
    /// ending. A missing file shows the shape error popup with the text "File does not exist".
    /// </summary>
    public void MeshPickerChoseMesh(string shapePath, bool placeOnZPlane, string[] aTags, bool bIsInDrawer, bool bIsInToyDesignerDrawer)
    {
      this.fileName = Path.GetFileNameWithoutExtension(shapePath);
      if (string.IsNullOrEmpty(this.fileName))
        this.fileName = DateTime.Now.ToShortTimeString();
      FileInfo fileInfo = new FileInfo(shapePath);
      if (!fileInfo.Exists)
      {
        this.LoadMeshFromFile(string.Empty, "File does not exist");
      }
      else
      {
        this.HideLoadingIndicator();
        FileStream fileStream = fileInfo.OpenRead();
        byte[] data = new byte[fileStream.Length];
        _ = fileStream.Read(data, 0, data.Length);
        fileStream.Close();
        if (shapePath.ToUpper().EndsWith("SVG"))
          this.SvgToMesh(ref data, aTags, bIsInDrawer);
        else
          this.StlToMesh(shapePath, ref data, placeOnZPlane, aTags, bIsInDrawer, bIsInToyDesignerDrawer, -1, -1, false);
      }
    }

    private IEnumerator TextureFromFileAtPath(string filePath, MakerAssets.TextureDelegate del, MakerAssets.TextureFailedDelegate errorDel)
    {
      using (WWW www = new WWW(filePath))
      {
        yield return www;
        if (www.error != null)
        {
          if (errorDel != null)
            errorDel(www.error);
        }
        else
        {
          Texture2D texture = www.texture;
          if (texture != null)
          {
            texture.name = filePath;
            del(texture);
          }
          else
            errorDel("null texture");
        }
      }
    }

    /// <summary>
    /// Coroutine that takes a snapshot with the logo shown, writes it as PNG into PATH_TEXTURES,
    /// and then moves it into a subfolder of the public DCIM directory. A media scan broadcast
    /// follows so the gallery lists the new file.
    /// </summary>
    public IEnumerator SaveImageForSharing(string title)
    {
      ShapeManager.Instance.showLogo = true;
      // Waits for the snapshot coroutine to finish, so snapShotTexture holds the new image before
      // it is encoded. The logo flag is switched off again afterwards.
      yield return this.StartCoroutine(ShapeManager.Instance.GetSnapshotAndSave(false, false, true, true));
      ShapeManager.Instance.showLogo = false;
      if (title == string.Empty)
        title = string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now);
      string imageFileName = title + ".png";
      string imagePath = MakerAssets.PATH_TEXTURES + imageFileName;
      FileInfo fi = new FileInfo(imagePath);
      FileStream fs = fi.OpenWrite();
      byte[] bytes = GetSnapShot.Instance.snapShotTexture.EncodeToPNG();
      fs.SetLength(0L);
      fs.Flush();
      fs.Write(bytes, 0, bytes.Length);
      fs.Close();
      Debug.Log("Saved file to " + imagePath);
      yield return null;
      using (AndroidJavaObject dcimDirectory = new AndroidJavaClass("android.os.Environment").CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", new object[1]{ "DCIM" }))
      {
        string path = dcimDirectory.Call<string>("getPath");
        // The move and broadcast run only when the PNG was written and the public directory
        // exists. Otherwise the image stays in PATH_TEXTURES and the complete step is not
        // advanced.
        if (File.Exists(imagePath) && Directory.Exists(path))
        {
          path += "/CyneRa";
          Directory.CreateDirectory(path);
          string destFileName = path + "/" + imageFileName;
          if (File.Exists(destFileName))
            File.Delete(destFileName);
          File.Move(imagePath, destFileName);
          Debug.Log("Image moved to " + path);
          AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
          AndroidJavaObject scanIntent = new AndroidJavaObject("android.content.Intent", new object[0]);
          // The intent is built step by step as a media scanner request for the file's Uri and
          // sent through the current activity.
          scanIntent.Call<AndroidJavaObject>("setAction", new object[1]{ intentClass.GetStatic<string>("ACTION_MEDIA_SCANNER_SCAN_FILE") });
          AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", new object[1]{ destFileName });
          AndroidJavaObject fileUri = new AndroidJavaClass("android.net.Uri").CallStatic<AndroidJavaObject>("fromFile", new object[1]{ fileObject });
          scanIntent.Call<AndroidJavaObject>("setData", new object[1]{ fileUri });
          MakerAssets.Activity.Call("sendBroadcast", scanIntent);
          CompleteStepsHandler.Instance.AdvanceCompleteStep();
        }
      }
    }

    /// <summary>
    /// Success handler for loaded images. In Maker3D, while a voxel design is open and the World
    /// singleton exists, the texture goes to that world. Every other case goes to
    /// FinishLoadingTexture, which only acts for photos.
    /// </summary>
    public void TextureLoaded(Texture2D texture)
    {
      this.HideLoadingIndicator();
      DesignInfo design = ShapeManager.Instance.GetDesign();
      if (SocialManager.Instance.application == EnuApplication.Maker3D && design != null && (design.designType == EnuDesignType.Voxel && Singleton<World>.Instance != null))
        Singleton<World>.Instance.CreateBlockerImage(texture);
      else
        this.FinishLoadingTexture(texture);
    }

    /// <summary>
    /// Routes a load error to the text-based loader with empty data, which shows the error popup.
    /// </summary>
    public void TextureLoadFailed(string error)
    {
      this.LoadTextureFromFile(string.Empty, error);
    }

    private void LoadTextureFromFile(string stringData)
    {
      this.LoadTextureFromFile(stringData, string.Empty);
    }

    /// <summary>
    /// Empty stringData means failure: it shows an error popup, and outside Maker3D it uses the
    /// error text when one is given. Otherwise the data has the form name, the separator literal,
    /// and then a data URI. With a data part, the base64 after the first comma is decoded and
    /// passed to LoadTextureFromByteArray. Without one, the name is treated as a file path to read.
    /// </summary>
    private void LoadTextureFromFile(string stringData, string error = "")
    {
      this.HideLoadingIndicator();
      if (stringData == string.Empty)
      {
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
          SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
          PopupManager.Instance.ShowInfoPopup(this.currentInputType == FileInputType.Pattern ? instance.GetTextValue("PopupTitle47") : instance.GetTextValue("PopupTitle49"), instance.GetTextValue("PopupContent34"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
        }
        else
          PopupManager.Instance.ShowInfoPopup(this.currentInputType == FileInputType.Pattern ? "Load Pattern Error" : "Load Photo Error", string.IsNullOrEmpty(error) ? "File is not a valid texture." : error, "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
      }
      else
      {
        string[] nameAndData = stringData.Split(new string[1]{ "?<picto>?" }, StringSplitOptions.None);
        this.fileName = nameAndData[0];
        if (nameAndData.Length > 1)
        {
          if (string.IsNullOrEmpty(this.fileName))
          {
            this.fileName = DateTime.Now.ToShortTimeString();
          }
          else
          {
            // Keeps a dot at index 0 so a name like .png is not cut down to nothing. With
            // image.jpg the name becomes image.
            int dotIndex = this.fileName.LastIndexOf('.');
            if (dotIndex > 0)
              this.fileName = this.fileName.Substring(0, dotIndex);
          }
          // Takes the text after the first comma of a data URI, where the base64 payload begins.
          string[] dataUriParts = nameAndData[1].Split(',');
          char[] charArray = dataUriParts[1].ToCharArray();
          byte[] bytes = Convert.FromBase64CharArray(charArray, 0, charArray.Length);
          this.LoadTextureFromByteArray(bytes);
        }
        else
        {
          Texture2D texture = new Texture2D(0, 0);
          if (File.Exists(this.fileName))
            texture.LoadImage(File.ReadAllBytes(this.fileName));
          // Images of 8 pixels or less in either dimension are treated as invalid. The smallest
          // accepted size is 9 by 9.
          if (texture && texture.width > 8 && texture.height > 8)
          {
            texture.name = "LoadTextureFromFile " + this.fileName + " size: " + texture.width + "x" + texture.height;
            if (this.currentInputType == FileInputType.Photo)
            {
              DesignInfo selectedDesign = DesignManager.Instance.selectedDesign;
              if (selectedDesign != null)
              {
                // Crops a centered square. For 640 by 480, size is 480 and the crop starts at x
                // 80, y 0, so 80 columns are dropped on each side.
                int size = Math.Min(texture.width, texture.height);
                Color[] pixels = texture.GetPixels((int) ((texture.width - size) * 0.5f), (int) ((texture.height - size) * 0.5f), size, size);
                // The uncropped texture is destroyed once its pixels are copied, and the square
                // RGB24 texture without mipmaps takes its place. That square texture becomes the
                // design's photo and is uploaded as JPEG.
                UnityEngine.Object.Destroy(texture);
                texture = new Texture2D(size, size, TextureFormat.RGB24, false);
                texture.SetPixels(pixels);
                selectedDesign.currentPhotoTexture = texture;
                SocialManager.Instance.AddDesignPhoto(selectedDesign.globalUID, texture.EncodeToJPG(), null, HandleSocialEvents.Instance.gameObject);
              }
            }
          }
          else if (SocialManager.Instance.application == EnuApplication.Maker3D)
          {
            SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(this.currentInputType == FileInputType.Pattern ? instance.GetTextValue("PopupTitle47") : instance.GetTextValue("PopupTitle49"), instance.GetTextValue("PopupContent11"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
          }
          else
            PopupManager.Instance.ShowInfoPopup(this.currentInputType == FileInputType.Pattern ? "Load Pattern Error" : "Load Photo Error", "Unknown error has occurred.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
        }
      }
    }

    /// <summary>
    /// Decodes bytes into a texture. It accepts only a successful decode larger than 8 by 8, and
    /// turns both a rejected image and any exception into a popup.
    /// </summary>
    private void LoadTextureFromByteArray(byte[] bytes)
    {
      try
      {
        Texture2D texture = new Texture2D(0, 0);
        if (texture.LoadImage(bytes) && texture.width > 8 && texture.height > 8)
        {
          this.FinishLoadingTexture(texture);
        }
        else if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
          SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
          PopupManager.Instance.ShowInfoPopup(this.currentInputType == FileInputType.Pattern ? instance.GetTextValue("PopupTitle47") : instance.GetTextValue("PopupTitle49"), instance.GetTextValue("PopupContent34"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
        }
        else
          PopupManager.Instance.ShowInfoPopup(this.currentInputType == FileInputType.Pattern ? "Load Pattern Error" : "Load Photo Error", "File is not a valid texture.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
      }
      catch (Exception)
      {
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
          SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
          PopupManager.Instance.ShowInfoPopup(this.currentInputType == FileInputType.Pattern ? instance.GetTextValue("PopupTitle47") : instance.GetTextValue("PopupTitle49"), instance.GetTextValue("PopupContent11"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
        }
        else
          PopupManager.Instance.ShowInfoPopup(this.currentInputType == FileInputType.Pattern ? "Load Pattern Error" : "Load Photo Error", "Unknown error has occurred.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
      }
    }

    /// <summary>
    /// Only Photo imports continue: the image editor opens and receives the texture. The texture's
    /// name is set for identification after it is handed over.
    /// </summary>
    private void FinishLoadingTexture(Texture2D tex)
    {
      if (this.currentInputType != FileInputType.Photo)
        return;
      PopupManager.Instance.ShowImageEditor();
      if (ImageEditor.Instance != null)
        ImageEditor.Instance.SetTexture(tex);
      tex.name = "DesignPhoto " + this.fileName + " size: " + tex.width + "x" + tex.height;
    }

    private void LoadMeshFromFile(string stringData)
    {
      this.LoadMeshFromFile(stringData, string.Empty);
    }

    /// <summary>
    /// The mesh version of the data-URI loader. An empty stringData shows the shape error popup.
    /// Otherwise it expects name, separator and data URI, and decodes the base64 as SVG text.
    /// Unlike the texture version, data without the separator has no fallback here.
    /// </summary>
    private void LoadMeshFromFile(string stringData, string error = "")
    {
      this.HideLoadingIndicator();
      if (stringData == string.Empty)
      {
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
          SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
          PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle50"), string.IsNullOrEmpty(error) ? instance.GetTextValue("PopupContent35") : error, instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
        }
        else
          PopupManager.Instance.ShowInfoPopup("Load Shape Error", string.IsNullOrEmpty(error) ? "File is not a valid shape." : error, "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
      }
      else
      {
        string[] nameAndData = stringData.Split(new string[1]{ "?<picto>?" }, StringSplitOptions.None);
        this.fileName = nameAndData[0];
        if (string.IsNullOrEmpty(this.fileName))
        {
          this.fileName = DateTime.Now.ToShortTimeString();
        }
        else
        {
          int dotIndex = this.fileName.LastIndexOf('.');
          if (dotIndex > 0)
            this.fileName = this.fileName.Substring(0, dotIndex);
        }
        string[] dataUriParts = nameAndData[1].Split(',');
        char[] charArray = dataUriParts[1].ToCharArray();
        byte[] bytes = Convert.FromBase64CharArray(charArray, 0, charArray.Length);
        this.SvgToMesh(ref bytes, null, true);
      }
    }

    /// <summary>
    /// Parses STL bytes and uses only the first mesh they produce. When no mesh results, a batch
    /// import (meshesToImportId other than -1) skips the current design instead of showing a popup.
    /// </summary>
    public void StlToMesh(string path, ref byte[] data, bool placeOnZPlane, string[] aTags, bool bIsInDrawer, bool bIsInToyDesignerDrawer, int userId = -1, int meshesToImportId = -1, bool beenScaled = false)
    {
      this.fileName = Path.GetFileNameWithoutExtension(path);
      Mesh[] meshArray = STL.ImportMeshesFromData(data);
      Mesh mesh = null;
      foreach (Mesh importedMesh in meshArray)
      {
        if (mesh == null)
        {
          mesh = importedMesh;
          break;
        }
      }
      if (mesh == null)
      {
        if (meshesToImportId != -1)
          ProductCreator.Instance.SkipCurrentDesign("StlToMesh", string.Empty);
        else
          this.LoadMeshFromFile(string.Empty, string.Empty);
        return;
      }
      this.MeshToMesh(path, mesh, placeOnZPlane, aTags, bIsInDrawer, bIsInToyDesignerDrawer, userId, meshesToImportId, beenScaled);
    }

    /// <summary>
    /// Builds a new public STL mesh record with a fresh GUID and the current fileName, tags it, and
    /// sends it to the server through SocialManager.AddMesh. The batch path also opens it in the
    /// editor, while the normal path looks for thumbnails beside the source file. aTags must not be
    /// null here.
    /// </summary>
    private void MeshToMesh(string path, Mesh mesh, bool placeOnZPlane, string[] aTags, bool bIsInDrawer, bool bIsInToyDesignerDrawer, int userId = -1, int meshesToImportId = -1, bool beenScaled = false)
    {
      DataModelMesh dataModelMesh = new DataModelMesh();
      dataModelMesh.isOnServer = false;
      dataModelMesh.uniqueID = SocialManager.Instance.GenerateGUID();
      dataModelMesh.meshName = this.fileName;
      dataModelMesh.localisedName = this.fileName;
      dataModelMesh.isPublic = true;
      dataModelMesh.meshType = DataModel.MeshType.STL;
      foreach (string aTag in aTags)
      {
        DataModel.DataModelTag dataModelTag = new DataModel.DataModelTag();
        dataModelTag.text = aTag;
        dataModelTag.userID = SocialManager.Instance.m_nUserID;
        dataModelTag.languageCode = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
        dataModelMesh.tagDatas.Add(dataModelTag);
      }
      dataModelMesh.isInDrawer = bIsInDrawer;
      dataModelMesh.isInToyDesignerDrawer = bIsInToyDesignerDrawer;
      dataModelMesh.attachmentPoints = new Vector3[0];
      dataModelMesh.attachmentRotations = new Vector3[0];
      dataModelMesh.uv = mesh.uv;
      dataModelMesh.triangles = mesh.triangles;
      dataModelMesh.vertices = mesh.vertices;
      dataModelMesh.isBaseDataLoaded = true;
      // Takes everything from the last dot, so for /dir/gear.stl the extension is .stl.
      string extension = path.Substring(path.LastIndexOf("."));
      Texture2D smallImage = null;
      Texture2D largeImage = null;
      if (meshesToImportId != -1)
      {
        // Batch import wraps the mesh in a new Shaper design with one shape at the origin and a
        // fixed color. It registers the mesh before the design loads, so the shape can resolve its
        // mesh ID.
        ProductCreator.waitingOnAddMesh = true;
        DesignInfo canvasInfo = new DesignInfo();
        canvasInfo.globalUID = dataModelMesh.uniqueID;
        canvasInfo.designType = EnuDesignType.Shaper;
        DataModelShape dataModelShape = DataModelShape.CreateShape(dataModelMesh.uniqueID, string.Empty, Vector3.zero, Vector3.one, -1);
        dataModelShape.SetColor(new Color(0.4196079f, 0.3725490f, 0.3254902f, 1f), "_Color", 0.0f);
        canvasInfo.shapeList.Add(dataModelShape);
        MeshManager.Instance.AddMeshData(dataModelMesh);
        DesignManager.Instance.ConfigureEditor(canvasInfo.designType, false);
        ProductCreator.Instance.LoadDesign(canvasInfo.GetAnimationLength(), canvasInfo);
      }
      else
      {
        // For /dir/gear.stl the small thumbnail is looked for at /dir/gear_smll.png, and the large
        // one below at /dir/gear_lrg.png. Missing files just leave the image null.
        string smallImagePath = path.Replace(extension, "_smll.png");
        FileInfo smallImageFile = new FileInfo(smallImagePath);
        if (smallImageFile.Exists)
        {
          FileStream fileStream = smallImageFile.OpenRead();
          byte[] data = new byte[fileStream.Length];
          _ = fileStream.Read(data, 0, data.Length);
          fileStream.Close();
          smallImage = new Texture2D(2, 2);
          smallImage.LoadImage(data);
        }
        string largeImagePath = path.Replace(extension, "_lrg.png");
        FileInfo largeImageFile = new FileInfo(largeImagePath);
        if (largeImageFile.Exists)
        {
          FileStream fileStream = largeImageFile.OpenRead();
          byte[] data = new byte[fileStream.Length];
          _ = fileStream.Read(data, 0, data.Length);
          fileStream.Close();
          largeImage = new Texture2D(2, 2);
          largeImage.LoadImage(data);
        }
      }
      List<string> tagTexts = new List<string>();
      using (List<DataModel.DataModelTag>.Enumerator enumerator = dataModelMesh.tagDatas.GetEnumerator())
      {
        while (enumerator.MoveNext())
          tagTexts.Add(enumerator.Current.text);
      }
      // Thumbnails are re-encoded as JPEG and sent as null when absent. Tag texts are joined with
      // commas into one string.
      SocialManager.Instance.AddMesh(dataModelMesh.uniqueID, dataModelMesh.meshName, dataModelMesh.localisedDescription, dataModelMesh.cost, dataModelMesh.isPublic, dataModelMesh.isInDrawer, dataModelMesh.isInToyDesignerDrawer, dataModelMesh.isInVoxelDrawer, dataModelMesh.meshType, string.Join(",", tagTexts.ToArray()), dataModelMesh.DoSerializeBase(), smallImage != null ? smallImage.EncodeToJPG() : null, largeImage != null ? largeImage.EncodeToJPG() : null, false, userId, beenScaled, meshesToImportId, SocialManager.Instance.gameObject);
    }

    /// <summary>
    /// Imports SVG text into a temporary GameObject and turns its splines into mesh records. One
    /// spline becomes a single shape at the origin. Several become one shape each, colored from the
    /// spline fills and laid out to keep their relative positions. The temporary object is
    /// destroyed at the end in every outcome. A successful import with no splines shows no popup.
    /// </summary>
    private void SvgToMesh(ref byte[] data, string[] aTags, bool bIsInDrawer)
    {
      GameObject GO = new GameObject(this.fileName);
      GO.transform.localScale = Vector3.one;
      RageSvgIn rageSvgIn = GO.AddComponent<RageSvgIn>();
      rageSvgIn.AntialiasWidth = 0.0f;
      // Decodes the bytes with the platform default encoding before they are handed to the SVG
      // importer.
      string svgText = Encoding.Default.GetString(data);
      if (rageSvgIn.ImportData(ref svgText))
      {
        PopupManager.SetLayer(GO, 1);
        RageSpline[] splines = GO.GetComponentsInChildren<RageSpline>();
        if (splines.Length > 0)
        {
          if (splines.Length == 1)
          {
            DataModelMesh dataModelMesh = new DataModelMesh();
            dataModelMesh.isOnServer = false;
            dataModelMesh.isInDrawer = bIsInDrawer;
            dataModelMesh.uniqueID = SocialManager.Instance.GenerateGUID();
            dataModelMesh.meshName = this.fileName;
            dataModelMesh.localisedName = this.fileName;
            dataModelMesh.isBaseDataLoaded = true;
            dataModelMesh.modificationDate = DateTime.Now;
            foreach (string aTag in aTags ?? new string[0])
            {
              DataModel.DataModelTag dataModelTag = new DataModel.DataModelTag();
              dataModelTag.text = aTag;
              dataModelTag.userID = SocialManager.Instance.m_nUserID;
              dataModelTag.languageCode = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
              dataModelMesh.tagDatas.Add(dataModelTag);
            }
            // The mesh is registered before its geometry is filled in. The record already belongs
            // to MeshManager when Save and AddAndSelectShape look it up by uniqueID.
            MeshManager.Instance.AddMeshData(dataModelMesh);
            RageSpline rageSpline = splines[0];
            dataModelMesh.isFilled = rageSpline.GetFill() != RageSpline.Fill.none;
            dataModelMesh.vertexCount = rageSpline.GetVertexCount();
            dataModelMesh.vertices = new Vector3[rageSpline.rageMeshVerts.Length];
            for (int index = 0; index < rageSpline.rageMeshVerts.Length; ++index)
              dataModelMesh.vertices[index] = rageSpline.transform.TransformPoint(rageSpline.rageMeshVerts[index]);
            dataModelMesh.uv = new Vector2[dataModelMesh.vertices.Length];
            dataModelMesh.triangles = new int[rageSpline.rageMeshTris.Length];
            for (int index = 0; index < rageSpline.rageMeshTris.Length; ++index)
              dataModelMesh.triangles[index] = rageSpline.rageMeshTris[index];
            RageSplinePoint[] splinePoints = rageSpline.spline.points;
            dataModelMesh.points = new Vector3[splinePoints.Length];
            dataModelMesh.controls = new Vector3[splinePoints.Length * 2];
            dataModelMesh.natural = new bool[splinePoints.Length];
            for (int index = 0; index < splinePoints.Length; ++index)
            {
              RageSplinePoint rageSplinePoint = splinePoints[index];
              dataModelMesh.points[index] = rageSplinePoint.point;
              // Control handles are stored two per point, in then out. Point 3 uses controls[6]
              // and controls[7].
              dataModelMesh.controls[index * 2] = rageSplinePoint.inCtrl;
              dataModelMesh.controls[index * 2 + 1] = rageSplinePoint.outCtrl;
              dataModelMesh.natural[index] = rageSplinePoint.natural;
            }
            // Fills the UVs (allocated empty above) and adjusts the vertices in place. The extrude
            // flag follows whether the spline has extrude depth.
            RuntimeEditor.UVGeneratingAndMeshShrink(ref dataModelMesh.vertices, ref dataModelMesh.uv, rageSpline.extrudeDepth > 0f, false);
            dataModelMesh.ExtractOutlinePoints();
            dataModelMesh.Save(true, true, false, false);
            if (bIsInDrawer)
              PopulateAssets.Instance.AddNewShape(dataModelMesh.uniqueID, string.Empty);
            ShapeManager.Instance.AddAndSelectShape(Vector3.zero, dataModelMesh.uniqueID, true, false);
            ShapeExplorer.Instance.Close();
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
              SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
              PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle52"), instance.GetTextValue("PopupContent37"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
            }
            else
              PopupManager.Instance.ShowInfoPopup("Import New Shape", "New shape has been added to your drawer.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
          }
          else
          {
            List<RageSpline> sortedSplines = new List<RageSpline>(splines);
            // Sorts by z, highest first, so splines farther back are created and selected first.
            sortedSplines.Sort((g1, g2) => g2.transform.position.z.CompareTo(g1.transform.position.z));
            ShapeManager.Instance.selectedShapes.Clear();
            List<GameObject> shapeObjects = new List<GameObject>();
            Bounds[] bounds = new Bounds[splines.Length];
            // Every shape is first placed at this temporary point. The layout loop below scales
            // about it and moves each shape out from it.
            Vector3 defaultPos = new Vector3(100f, 100f, 0.0f);
            for (int index = 0; index < sortedSplines.Count; ++index)
            {
              DataModelMesh dataModelMesh = new DataModelMesh();
              dataModelMesh.isOnServer = false;
              dataModelMesh.uniqueID = SocialManager.Instance.GenerateGUID();
              dataModelMesh.meshName = this.fileName + index;
              dataModelMesh.localisedName = dataModelMesh.meshName;
              dataModelMesh.isBaseDataLoaded = true;
              dataModelMesh.modificationDate = DateTime.Now;
              MeshManager.Instance.AddMeshData(dataModelMesh);
              RageSpline rageSpline = sortedSplines[index];
              dataModelMesh.isFilled = rageSpline.GetFill() != RageSpline.Fill.none;
              dataModelMesh.vertexCount = rageSpline.GetVertexCount();
              dataModelMesh.vertices = new Vector3[rageSpline.rageMeshVerts.Length];
              for (int vertexIndex = 0; vertexIndex < rageSpline.rageMeshVerts.Length; ++vertexIndex)
                dataModelMesh.vertices[vertexIndex] = rageSpline.transform.TransformPoint(rageSpline.rageMeshVerts[vertexIndex]);
              dataModelMesh.uv = new Vector2[dataModelMesh.vertices.Length];
              dataModelMesh.triangles = new int[rageSpline.rageMeshTris.Length];
              for (int triangleIndex = 0; triangleIndex < rageSpline.rageMeshTris.Length; ++triangleIndex)
                dataModelMesh.triangles[triangleIndex] = rageSpline.rageMeshTris[triangleIndex];
              RageSplinePoint[] splinePoints = rageSpline.spline.points;
              dataModelMesh.points = new Vector3[splinePoints.Length];
              dataModelMesh.controls = new Vector3[splinePoints.Length * 2];
              dataModelMesh.natural = new bool[splinePoints.Length];
              for (int pointIndex = 0; pointIndex < splinePoints.Length; ++pointIndex)
              {
                RageSplinePoint rageSplinePoint = splinePoints[pointIndex];
                dataModelMesh.points[pointIndex] = rageSplinePoint.point;
                dataModelMesh.controls[pointIndex * 2] = rageSplinePoint.inCtrl;
                dataModelMesh.controls[pointIndex * 2 + 1] = rageSplinePoint.outCtrl;
                dataModelMesh.natural[pointIndex] = rageSplinePoint.natural;
              }
              bounds[index] = RuntimeEditor.UVGeneratingAndMeshShrink(ref dataModelMesh.vertices, ref dataModelMesh.uv, rageSpline.extrudeDepth > 0f, true);
              dataModelMesh.ExtractOutlinePoints();
              dataModelMesh.Save(true, true, false, false);
              PopulateAssets.Instance.AddNewShape(dataModelMesh.uniqueID, string.Empty);
              // AddAndSelectShape leaves the new shape as selectedShapes[0], so it is read from
              // there right after.
              ShapeManager.Instance.AddAndSelectShape(defaultPos, dataModelMesh.uniqueID, true, false);
              GameObject shapeObject = ShapeManager.Instance.selectedShapes[0];
              shapeObjects.Add(shapeObject);
              // A filled solid spline sets _Color only, and other fills also set _Color2. An
              // unfilled spline takes its outline color.
              if (dataModelMesh.isFilled)
              {
                if (rageSpline.GetFill() == RageSpline.Fill.solid)
                  shapeObject.GetComponent<ViewShape>().SetColor("_Color", rageSpline.GetFillColor1(), 0.0f, true);
                else
                {
                  shapeObject.GetComponent<ViewShape>().SetColor("_Color", rageSpline.GetFillColor1(), 0.0f, true);
                  shapeObject.GetComponent<ViewShape>().SetColor("_Color2", rageSpline.GetFillColor2(), 0.0f, true);
                }
              }
              else
                shapeObject.GetComponent<ViewShape>().SetColor("_Color", rageSpline.GetOutlineColor1(), 0.0f, true);
              // Shapes are added to the selection as they are made, so the whole imported group
              // stays selected.
              ShapeManager.Instance.selectedShapes.Add(shapeObject);
            }
            // Joins all per-shape bounds, and the larger of its width and height becomes the
            // reference size.
            Bounds totalBounds = bounds[0];
            for (int index = 1; index < bounds.Length; ++index)
              totalBounds.Encapsulate(bounds[index]);
            float totalSize = Mathf.Max(totalBounds.size.x, totalBounds.size.y);
            for (int index = 0; index < shapeObjects.Count; ++index)
            {
              Bounds shapeBounds = bounds[index];
              float shapeSize = Mathf.Max(shapeBounds.size.x, shapeBounds.size.y);
              // Scales each shape by its share of the reference size and puts its center into a
              // 20-unit span. With a reference size of 200, a shape 50 wide centered 50 right of
              // the group center gets scale 0.25 and x = 20 * 50 / 200 = 5.
              float scale = shapeSize / totalSize;
              float x = 20f * ((shapeBounds.center.x - totalBounds.center.x) / totalSize);
              float y = 20f * (shapeBounds.center.y - totalBounds.center.y) / totalSize;
              ViewShape viewShape = shapeObjects[index].GetComponent<ViewShape>();
              // A NaN ratio, as when all bounds have zero size, skips scaling and moving and
              // leaves the shape at the temporary point.
              if (!float.IsNaN(scale))
              {
                viewShape.Scale(defaultPos, new Vector3(scale, scale, 1f), true, ShapeManager.Instance.CurrentTime);
                viewShape.Move(new Vector3(x, y, 0.0f) - defaultPos, ShapeManager.Instance.CurrentTime, true, true);
              }
              // Each shape is selected alone so ResetRaise applies to that shape only.
              ShapeManager.Instance.selectedShapes.Clear();
              ShapeManager.Instance.selectedShapes.Add(shapeObjects[index]);
              ShapeManager.Instance.ResetRaise(true);
            }
            ShapeExplorer.Instance.Close();
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
              SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
              PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle52"), instance.GetTextValue("PopupContent37"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
            }
            else
              PopupManager.Instance.ShowInfoPopup("Import New Shape", "New shape has been added to your drawer.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
          }
        }
      }
      else if (SocialManager.Instance.application == EnuApplication.Maker3D)
      {
        SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
        PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle50"), instance.GetTextValue("PopupContent39"), instance.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
      }
      else
        PopupManager.Instance.ShowInfoPopup("Load Shape Error", "Could not load the shape data.", "OK", null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
      UnityEngine.Object.Destroy(GO);
    }

    /// <summary>
    /// Coroutine that reads every .psv file in PATH_DESIGNS into DesignInfo records. When it
    /// finishes, it replaces DesignManager's local list in one assignment. A file that cannot be
    /// read is logged and skipped.
    /// </summary>
    public IEnumerator LoadLocalDesigns()
    {
      List<DesignInfo> canvasSaveInfo = new List<DesignInfo>();
      DirectoryInfo dirInfo = new DirectoryInfo(MakerAssets.PATH_DESIGNS);
      FileInfo[] files = dirInfo.GetFiles("*.psv");
      long startTime = DateTime.Now.Ticks;
      foreach (FileInfo fileInfo in files)
      {
        byte[] data = null;
        try
        {
          FileStream fileStream = fileInfo.OpenRead();
          data = new byte[fileInfo.Length];
          _ = fileStream.Read(data, 0, data.Length);
          fileStream.Close();
        }
        catch (Exception ex)
        {
          Debug.Log("Error reading file " + fileInfo.FullName + " exception " + ex.ToString());
        }
        if (data != null)
        {
          DesignInfo designInfo = new DesignInfo();
          designInfo.Deserialize(data);
          designInfo.fileName = fileInfo.FullName;
          // A design flagged as loaded but holding no shapes, doodle, other or hero data is marked
          // not loaded.
          if (designInfo.isDataLoaded && designInfo.shapeList.Count == 0 && (designInfo.doodleData == null && designInfo.otherData == string.Empty) && designInfo.heroData == null)
            designInfo.isDataLoaded = false;
          // Keeps designs whose author is the current user, the default user, 0 or -1. Other
          // designs are deleted from disk, but only while a real user other than the default one
          // is logged in. Otherwise they are left alone and not listed.
          if (designInfo.authorID == SocialManager.Instance.m_nUserID || designInfo.authorID == 0 || (designInfo.authorID == SocialManager.Instance.m_nDefaultUserID || designInfo.authorID == -1))
            canvasSaveInfo.Add(designInfo);
          else if (SocialManager.Instance.m_nUserID > 0 && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID)
            this.DeleteCanvas(designInfo);
          // Ticks are 100 ns, so 200,000 ticks is 20 ms. After that long the coroutine yields a
          // frame and resets the timer.
          if (DateTime.Now.Ticks - startTime > 200000L)
          {
            yield return null;
            startTime = DateTime.Now.Ticks;
          }
        }
      }
      DesignManager.Instance.localDesignList = canvasSaveInfo;
    }

    /// <summary>
    /// Lists only file names, not full paths, from the root persistent data folder rather than a
    /// per-server folder. SVG files are listed for the SVG type and STL files for any other type.
    /// </summary>
    public void GetListOfLocalMeshesToImport(DataModel.MeshType meshType, out string[] fileNames)
    {
      DirectoryInfo directoryInfo = new DirectoryInfo(Application.persistentDataPath);
      FileInfo[] fileInfoArray = meshType != DataModel.MeshType.SVG ? directoryInfo.GetFiles("*.stl") : directoryInfo.GetFiles("*.svg");
      fileNames = new string[fileInfoArray.Length];
      for (int index = 0; index < fileInfoArray.Length; ++index)
        fileNames[index] = fileInfoArray[index].Name;
    }

    /// <summary>
    /// Coroutine that reads every .mshmeta file in PATH_MESHES as mesh metadata and replaces
    /// MeshManager's local list once all are read. It uses the same 20 ms time slicing as
    /// LoadLocalDesigns.
    /// </summary>
    public IEnumerator LoadLocalMeshes()
    {
      List<DataModelMesh> savedMeshList = new List<DataModelMesh>();
      FileInfo[] metadataFiles = new DirectoryInfo(MakerAssets.PATH_MESHES).GetFiles("*.mshmeta");
      // With no metadata files on disk, the stored mesh update marker is set to an empty string.
      if (metadataFiles.Length == 0)
        PlayerPrefs.SetString("LastMeshInfoUpdateForCurrentUser", string.Empty);
      long startTime = DateTime.Now.Ticks;
      foreach (FileInfo f in metadataFiles)
      {
        FileStream reader = f.OpenRead();
        DataModelMesh mesh = new DataModelMesh();
        byte[] data = new byte[f.Length];
        _ = reader.Read(data, 0, data.Length);
        reader.Close();
        mesh.DoDeserializeMetadata(data);
        savedMeshList.Add(mesh);
        if (DateTime.Now.Ticks - startTime > 200000L)
        {
          yield return null;
          startTime = DateTime.Now.Ticks;
        }
      }
      MeshManager.Instance.localMeshList = savedMeshList;
    }

    /// <summary>
    /// Deletes a design's thumbnail and image files by globalUID, then the design file itself. It
    /// does nothing at all when isImageMaker is set. The design file is the recorded fileName when
    /// present, otherwise PATH_DESIGNS + uid + .psv.
    /// </summary>
    public void DeleteCanvas(DesignInfo canvasInfo)
    {
      if (SocialManager.Instance.isImageMaker)
        return;
      FileInfo thumbPngFile = new FileInfo(MakerAssets.PATH_DESIGNS + canvasInfo.globalUID + "_thumb.png");
      if (thumbPngFile.Exists)
        thumbPngFile.Delete();
      FileInfo thumbJpgFile = new FileInfo(MakerAssets.PATH_DESIGNS + canvasInfo.globalUID + "_thumb.jpg");
      if (thumbJpgFile.Exists)
        thumbJpgFile.Delete();
      FileInfo pngFile = new FileInfo(MakerAssets.PATH_DESIGNS + canvasInfo.globalUID + ".png");
      if (pngFile.Exists)
        pngFile.Delete();
      FileInfo jpgFile = new FileInfo(MakerAssets.PATH_DESIGNS + canvasInfo.globalUID + ".jpg");
      if (jpgFile.Exists)
        jpgFile.Delete();
      FileInfo designFile = new FileInfo(!string.IsNullOrEmpty(canvasInfo.fileName) ? canvasInfo.fileName : MakerAssets.PATH_DESIGNS + canvasInfo.globalUID + ".psv");
      if (!designFile.Exists)
        return;
      designFile.Delete();
    }

    /// <summary>
    /// Looks up the current Unity activity on first use and caches it. A failed lookup is logged
    /// and returns the cached value, which is null if the lookup has never succeeded.
    /// </summary>
    public static AndroidJavaObject Activity
    {
      get
      {
        try
        {
          if (MakerAssets._activity == null)
            MakerAssets._activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        }
        catch (Exception ex)
        {
          Debug.LogWarning(ex.Message);
        }
        return MakerAssets._activity;
      }
    }

    private void OpenGallery()
    {
      MakerAssets.CallActivityFunction("Launch");
    }

    /// <summary>
    /// Reads a static string field through raw JNI. fieldSignature must be the JNI type signature
    /// of the field.
    /// </summary>
    public static string GetStaticFieldFromAndroid(string fieldName, string fieldSignature)
    {
      IntPtr activityClass = AndroidJNI.FindClass("com.cynera.cynera.CyneRaActivity");
      IntPtr fieldId = AndroidJNI.GetStaticFieldID(activityClass, fieldName, fieldSignature);
      string staticStringField = AndroidJNI.GetStaticStringField(activityClass, fieldId);
      Debug.Log("class " + activityClass + " field id =" + fieldId + " uriData" + staticStringField);
      return staticStringField;
    }

    /// <summary>
    /// Does nothing off Android or without an activity. Otherwise it calls the named Java method
    /// with args on the activity's UI thread, through a runnable that captures both values.
    /// </summary>
    public static void CallActivityFunction(string methodName, params object[] args)
    {
      if (Application.platform != RuntimePlatform.Android || MakerAssets.Activity == null)
        return;
      MakerAssets.Activity.Call("runOnUiThread", new AndroidJavaRunnable((() => MakerAssets.Activity.Call(methodName, args))));
    }

    /// <summary>
    /// Goes through PNG bytes, which BitmapFactory decodes into an Android Bitmap object.
    /// </summary>
    public static AndroidJavaObject Texture2DToAndroidBitmap(Texture2D texture2D)
    {
      byte[] bytes = texture2D.EncodeToPNG();
      using (AndroidJavaClass bitmapFactory = new AndroidJavaClass("android.graphics.BitmapFactory"))
        return bitmapFactory.CallStatic<AndroidJavaObject>("decodeByteArray", (object) bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Receives the gallery result. An empty path means the user cancelled.
    /// </summary>
    public void ReceiveImagePath(string path)
    {
      if (path == string.Empty)
        this.PickerCancelled();
      else
        this.ImagePickerChoseImage(path);
    }

    /// <summary>
    /// Handles the purchase popup buttons: center queries the inventory and left buys the product
    /// whose ID is in the popup data. Before registering, each handler is removed and then added
    /// again, so repeated presses never attach it twice. Any other button value does nothing.
    /// </summary>
    public void ConfirmSTLPurchasePopup(string sButton)
    {
      if (sButton == "center")
      {
        if (InAppPurchaseManager.Instance.initialized)
        {
          OpenIABEventManager.queryInventorySucceededEvent -= new Action<OnePF.Inventory>(this.OnQueryInventorySucceeded);
          OpenIABEventManager.queryInventoryFailedEvent -= new Action<string>(this.OnQueryInventoryFailed);
          OpenIABEventManager.purchaseSucceededEvent -= new Action<Purchase>(this.OnPurchaseSucceded);
          OpenIABEventManager.purchaseFailedEvent -= new Action<int, string>(this.OnPurchaseFailed);
          OpenIABEventManager.queryInventorySucceededEvent += new Action<OnePF.Inventory>(this.OnQueryInventorySucceeded);
          OpenIABEventManager.queryInventoryFailedEvent += new Action<string>(this.OnQueryInventoryFailed);
          OpenIABEventManager.purchaseSucceededEvent += new Action<Purchase>(this.OnPurchaseSucceded);
          OpenIABEventManager.purchaseFailedEvent += new Action<int, string>(this.OnPurchaseFailed);
          OpenIAB.queryInventory();
        }
        else
          PopupManager.Instance.ShowInfoPopup("Not found", "Sorry, but there was a problem with your purchase. Please email info@support.example for help.", "OK", (GameObject) null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
      }
      else
      {
        if (!(sButton == "left"))
          return;
        if (InAppPurchaseManager.Instance.initialized)
        {
          OpenIABEventManager.queryInventorySucceededEvent -= new Action<OnePF.Inventory>(this.OnQueryInventorySucceeded);
          OpenIABEventManager.queryInventoryFailedEvent -= new Action<string>(this.OnQueryInventoryFailed);
          OpenIABEventManager.purchaseSucceededEvent -= new Action<Purchase>(this.OnPurchaseSucceded);
          OpenIABEventManager.purchaseFailedEvent -= new Action<int, string>(this.OnPurchaseFailed);
          OpenIABEventManager.queryInventorySucceededEvent += new Action<OnePF.Inventory>(this.OnQueryInventorySucceeded);
          OpenIABEventManager.queryInventoryFailedEvent += new Action<string>(this.OnQueryInventoryFailed);
          OpenIABEventManager.purchaseSucceededEvent += new Action<Purchase>(this.OnPurchaseSucceded);
          OpenIABEventManager.purchaseFailedEvent += new Action<int, string>(this.OnPurchaseFailed);
          // The popup data doubles as the product ID for the purchase request.
          OpenIAB.purchaseProduct(PopupManager.Instance.currentPopupData, "Payload");
        }
        else
          PopupManager.Instance.ShowInfoPopup("Not found", "Sorry, but there was a problem with your purchase. Please email info@support.example for help.", "OK", (GameObject) null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
      }
    }

    /// <summary>
    /// Shows the purchase-not-found popup whenever the current popup data is not empty.
    /// </summary>
    private void OnQueryInventorySucceeded(OnePF.Inventory inventory)
    {
      if (PopupManager.Instance.currentPopupData != string.Empty)
      {
        if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
          SmartLocalization.LanguageManager instance = SmartLocalization.LanguageManager.Instance;
          PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle55"), instance.GetTextValue("PopupContent41"), instance.GetTextValue("ButtonOk"), (GameObject) null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
        }
        else
          PopupManager.Instance.ShowInfoPopup("Not found", "Sorry, but your purchase for this module wasn't found. Please email info@support.example for help if there has been an error.", "OK", (GameObject) null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
      }
    }

    private void OnQueryInventoryFailed(string error)
    {
    }

    private void OnPurchaseSucceded(Purchase purchase)
    {
      this.SetSTLExportFlags(purchase.Sku);
    }

    private void OnPurchaseFailed(int num, string error)
    {
    }

    /// <summary>
    /// Maps store product IDs, in both naming forms, to the matching export permission. It then
    /// sends the full set of flags to SocialManager, including flags already set. An unknown ID
    /// changes no flag but still sends the set.
    /// </summary>
    public void SetSTLExportFlags(string productID)
    {
      if (productID == "STLKeychain" || productID == "stl.keychain" || productID == "stl.shaper")
        SocialManager.Instance.m_bCanExportKeychain = true;
      else if (productID == "STLAvatar" || productID == "stl.avatar")
        SocialManager.Instance.m_bCanExportAvatar = true;
      else if (productID == "STLDoodler" || productID == "stl.doodler")
        SocialManager.Instance.m_bCanExportDoodler = true;
      else if (productID == "STLVoxel" || productID == "stl.voxel")
        SocialManager.Instance.m_bCanExportBlocker = true;
      else if (productID == "STLToyDesigner" || productID == "stl.toydesigner")
        SocialManager.Instance.m_bCanExportToyDesigner = true;
      else if (productID == "STLGears" || productID == "stl.gears")
        SocialManager.Instance.m_bCanExportGears = true;
      SocialManager.Instance.SetExportFlags(SocialManager.Instance.m_bCanExportKeychain, SocialManager.Instance.m_bCanExportDoodler, SocialManager.Instance.m_bCanExportAvatar, SocialManager.Instance.m_bCanExportBlocker, SocialManager.Instance.m_bCanExportToyDesigner, SocialManager.Instance.m_bCanExportGears, HandleSocialEvents.Instance.gameObject);
      // The email prompt appears only when the current popup data names this product. The popup
      // data is cleared afterwards, so the same purchase does not prompt twice.
      if (PopupManager.Instance.currentPopupData == null || !PopupManager.Instance.currentPopupData.Contains(productID))
        return;
      PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.SendSTLEmail, PopupType.enter_email);
      PopupManager.Instance.currentPopupData = string.Empty;
    }
  }
