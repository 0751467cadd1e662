/*
 * Routes traffic between the social server layer and the local managers. Request helpers such as
 * AddMesh, EditMesh, SaveChanges and the sync methods call SocialManager and pass this GameObject
 * as the receiver. HandleReplies then switches on each reply's request_type and hands it to a
 * matching handler, which updates DesignManager, MeshManager, ChallengeManager, the gallery, the
 * shape explorer or a popup. OnLoggedIn starts the flow: it resets the drawer lists, sends the
 * owned-design, mesh, challenge and shape-pack requests, and raises wait flags that the replies
 * later clear, while Update runs a login timeout and finishes converted mesh groups. With no
 * connection, FinishLoggingInWhenOffline polls until local assets have loaded and then builds
 * offline categories from cached meshes. Reply dictionaries carry most numbers as strings for
 * int.Parse, plus a boxed int under result where any non-zero value takes the success branch.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using UnityEngine;
using SmartLocalization;
using ArabicSupport;
using OnePF;

/// <summary>
/// Singleton component: Awake stores the instance that every other caller reaches through Instance,
/// so it must wake before anything reads Instance. It also owns the shared drawer and category id
/// lists that reply handlers rebuild and other managers read.
/// </summary>
public class HandleSocialEvents : MonoBehaviour
{
    #region members
    /// <summary>
    /// Queue of downloaded meshes waiting to be deserialized. ProcessMeshes handles every entry
    /// that shares one groupId and marks each one complete. Update then removes the whole group
    /// once none of its entries is still incomplete. Entries from other groups stay queued until a
    /// later pass.
    /// </summary>
    public List<ConvertableDataModelMesh> meshesToConvert = new List<ConvertableDataModelMesh>();
    /// <summary>
    /// Group ids that ProcessMeshes has converted. Update only looks at index 0 each frame, so
    /// groups finish one at a time, in the order ProcessMeshes added them. An id stays at index 0
    /// until all its entries are complete.
    /// </summary>
    private List<string> meshGroupsReadyToProcess = new List<string>();
    [HideInInspector]
    public Dictionary<string, object>[] swatchData;
    /// <summary>
    /// GetBuyOptionsReply fills this and the three arrays below from one successful reply. Each
    /// stays null until such a reply arrives, and a later reply replaces the arrays rather than
    /// merging into them. An open BuyOptions panel reads them when it refreshes its lists.
    /// </summary>
    public Dictionary<string, object>[] wheelPrices;
    public Dictionary<string, object>[] truckPrices;
    public Dictionary<string, object>[] deckPrices;
    public Dictionary<string, object>[] shipmentPrices;
    /// <summary>
    /// Maps a group GUID made in GetMissingMeshesReply to the GameObject that asked for the missing
    /// meshes. Dictionary.Add throws if the same GUID is added twice, so every reply generates a
    /// fresh id.
    /// </summary>
    public Dictionary<string, GameObject> receiversByGroupId = new Dictionary<string, GameObject>();
    /// <summary>
    /// Ids of meshes flagged public locally and not yet confirmed by the server.
    /// MakeShapeElementsPublic appends to it and sends the whole list, MakeMeshesPublicReply
    /// removes each id the server returns, and ClearLists empties it at login. An id is appended
    /// only while its mesh is still private, so one pass never adds the same mesh twice.
    /// </summary>
    private List<string> meshesToShare = new List<string>();
    private List<string> videosToShare = new List<string>();
    /// <summary>
    /// Set when OnLoggedIn requests the owned designs, and cleared at the end of
    /// GetOwnedDesignsReply whatever the result. While it is set, OnConnectionGained asks for the
    /// owned designs again instead of pushing local designs to the server.
    /// </summary>
    public bool isWaitingForOwnedDesigns = false;
    /// <summary>
    /// Raised when the login mesh info request is sent. Only the GetMeshInfoOnLogin branch of
    /// GetBasicMeshInfoReply clears it. IsWaitingForData exposes it to other code.
    /// </summary>
    private bool isWaitingForMeshes = false;
    /// <summary>
    /// Cleared by GetUsersActiveChallengesReply when the active-challenge reply arrives; the
    /// completed list uses the flag below instead.
    /// </summary>
    public bool isWaitingForChallenges = false;
    /// <summary>
    /// Cleared by GetUsersActiveChallengesReply when the reply's request_type is
    /// GetUsersCompletedChallenges. That handler also marks the completed challenges as searched in
    /// ChallengeManager.
    /// </summary>
    public bool isFetchingCompletedChallenges = false;
    /// <summary>
    /// Raised in OnLoggedIn right after the small shape-pack images are requested from
    /// ShapeExplorer.
    /// </summary>
    public bool isFetchingShapePackSmallImages = false;
    /// <summary>
    /// Seconds left before the slow-connection popup. Update subtracts Time.deltaTime while
    /// countingForLoginTimeout is true. OnLoggedIn and the Wait answer of CancelDataRetrieval reset
    /// it to timeoutLengthForLogin.
    /// </summary>
    private float _timeoutTimer = 0;
    /// <summary>
    /// Turned on when the login timeout starts and off on the first Update frame after
    /// _timeoutTimer drops below zero. The Wait answer in CancelDataRetrieval turns it on again.
    /// </summary>
    public bool countingForLoginTimeout = false;
    /// <summary>
    /// Set when the user picks offline mode from the slow-connection popup in CancelDataRetrieval.
    /// </summary>
    private bool _canceledDataRetrieval = false;
    /// <summary>
    /// True when the last GetMissingMeshes reply carried the not_all key. Each such reply
    /// overwrites it.
    /// </summary>
    public bool moreMissingMeshes;
    private List<string> groupsToShare = new List<string>();

    /// <summary>
    /// Local logged-in flag. The end of OnLoggedIn and the offline choice in CancelDataRetrieval
    /// set it. GetBasicMeshInfoReply drops the login finalisation while it is false, and
    /// PreviewDesignReply only loads hero data into the editor when it is true.
    /// </summary>
    [HideInInspector]
    public bool isLoggedIn;

    [HideInInspector]
    public List<string> textureInDrawerIDs = new List<string>();

    [HideInInspector]
    public List<string> videoInDrawerIDs = new List<string>();

    /// <summary>
    /// Ids of shaper meshes in the current category's drawer. Login rebuilds it from cached meshes
    /// and then adds server rows, sorts it with ComparerMeshOrder, and copies it into
    /// meshInCategoriesIds under the category name. SyncLocalToServerMesh also appends local meshes
    /// flagged isInDrawer.
    /// </summary>
    [HideInInspector]
    public List<string> meshInDrawerIDs = new List<string>();

    /// <summary>
    /// Per-category snapshots of shaper drawer ids, keyed by category name. Each category reply
    /// removes the old entry and stores a new copy of meshInDrawerIDs, so later edits to that list
    /// don't reach the snapshot. Offline login adds _offline, _drawn and _imported keys, and a
    /// failed category fetch removes its key.
    /// </summary>
    public Dictionary<string, List<string>> meshInCategoriesIds = new Dictionary<string, List<string>>();
    /// <summary>
    /// Voxel counterpart of meshInCategoriesIds, filled from meshInVoxelDrawerIDs. Offline login
    /// adds _offline, _mine and _community. An empty _mine key is kept even when its fetch fails.
    /// </summary>
    public Dictionary<string, List<string>> meshInVoxelCategoriesIds = new Dictionary<string, List<string>>();
    /// <summary>
    /// Hero meshes per category. GetBasicMeshInfoReply fills it from the hero ids it collects in
    /// the same reply rather than from a shared drawer list.
    /// </summary>
    public Dictionary<string, List<string>> meshInHeroCategoriesIds = new Dictionary<string, List<string>>();

    /// <summary>
    /// ClearLists sets this to the fixed id set below, and SyncLocalToServerMesh appends local
    /// meshes flagged for this drawer. Any mesh whose id is listed gets isInToyDesignerDrawer when
    /// its info or data arrives.
    /// </summary>
    [HideInInspector]
    public List<string> meshInToyDesignerDrawerIDs = new List<string>();

    /// <summary>
    /// Ids of voxel meshes in the current voxel category's drawer. GetBasicMeshInfoReply rebuilds
    /// it, and it is sorted and copied into meshInVoxelCategoriesIds at login.
    /// </summary>
    [HideInInspector]
    public List<string> meshInVoxelDrawerIDs = new List<string>();

    [HideInInspector]
    public List<string> meshInHeroDrawerIDs = new List<string>();

    [HideInInspector]
    public List<string> groupInDrawerIDs = new List<string>();

    [HideInInspector]
    public List<string> groupTemplateIDs = new List<string>();

    [HideInInspector]
    public List<string> swatchTextureIDs = new List<string>();

    [HideInInspector]
    public List<string> swatchVideoIDs = new List<string>();

    [HideInInspector]
    public List<string> designsViewed = new List<string>();


    /// <summary>
    /// Autosave count for the design in _lastSavedDesignId. SaveChanges resets it to 0 when a
    /// different design autosaves, and awards points on the save that makes it exactly 20.
    /// </summary>
    private int _numSavesOnThisDesign = 0;
    /// <summary>
    /// Seconds to wait for login data before offering offline mode. The default is 20, and it can
    /// be changed in the Inspector.
    /// </summary>
    public float timeoutLengthForLogin = 20.0f;
    /// <summary>
    /// Number of AddMesh requests sent but not yet answered. AddMesh adds one before sending and
    /// AddMeshReply takes one away on any result. CheckForUnsyncedMeshes only scans while the count
    /// is zero, so a mesh still waiting for its first upload is not queued again.
    /// </summary>
    private int _addMeshCallsInProgress = 0;
    /// <summary>
    /// Design id the autosave counter belongs to. It starts empty, so the first autosave always
    /// resets the counter.
    /// </summary>
    private string _lastSavedDesignId = string.Empty;


    #endregion

    #region properties
    //------------------------------------------------------------
    static HandleSocialEvents instance = null;
    /// <summary>
    /// Returns whatever Awake last stored; it is null until a HandleSocialEvents component has
    /// woken.
    /// </summary>
    public static HandleSocialEvents Instance
    {
        get
        {
            return instance;
        }
    }

    //------------------------------------------------------------
    public bool IsWaitingForData
    {
        // True only while the login mesh info request is outstanding. Pending owned designs and
        // pending challenges are not part of it.
        get
        {
            return isWaitingForMeshes;
        }
    }
    #endregion

    //-----------------------------------------------------------
    /// Unity messages
    #region Unity Messages

    //-----------------------------------------------------------
    void Awake()
    {
        // The last component to wake wins. A second copy in the scene would replace this reference
        // silently.
        instance = this;
    }

    /// <summary>
    /// Subscribes in Start rather than Awake, so LanguageManager.Instance is read after every Awake
    /// has run.
    /// </summary>
    void Start()
    {
        // The handler asks for mesh info again in the new language. OnDestroy removes the handler
        // so a destroyed object is not called.
        LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
    }

    void OnDestroy()
    {
        // Unsubscribes only while a LanguageManager exists, since the order in which objects are
        // torn down is not fixed.
        if (LanguageManager.HasInstance)
        {
            LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
        }
    }

    /// <summary>
    /// After a language change, asks for basic info on every mesh MeshManager holds. The replies go
    /// to GetBasicMeshInfoReply, which overwrites localised names and descriptions. It returns
    /// early during the language switch that login itself performs, and while logged out.
    /// </summary>
    private void OnLanguageChanged(LanguageManager thisLanguageManager)
    {
        //Once any language swap is complete, we want to try and get meshes again
        //to take the new language into account
        if (SocialManager.Instance.switchingLanguageOnLogin || !SocialManager.IsLoggedIn)
            return;

        // The ids are copied into a new list first, so the request gets a snapshot that later
        // changes to the mesh dictionary cannot alter.
        List<string> meshIds = new List<string>();
        foreach (KeyValuePair<string, DataModelMesh> kvp in MeshManager.Instance.Meshes)
        {
            meshIds.Add(kvp.Key);
        }
        SocialManager.Instance.GetBasicMeshInfo(meshIds, gameObject);
    }

    //------------------------------------------------------------
    public void ClearLists()
    {
        // Resets per-user drawer state at login, before any request for the new user goes out. The
        // category dictionaries are left untouched here; the first replies replace their entries.
        meshesToShare.Clear();
        meshInDrawerIDs.Clear();
        meshInVoxelDrawerIDs.Clear();
        meshInToyDesignerDrawerIDs.Clear();
        designsViewed.Clear();

        // Logged every time the fixed toy designer set below is applied.
        Debug.Log("Hack to set toy designer meshes");
 
        // Fixed set of mesh ids that makes up the toy designer drawer after every ClearLists.
        string[] toyDesignerMeshes = {"99c41a02-1f7f-4d2f-a070-444811d8a279",
                                    "88120f5c-f8e4-4fb9-ac10-b3e28a1c8e2f",
                                    "0a671570-1276-4443-9e13-5da6322b43f9",
                                    "0f6cb31e-5b39-4adb-b070-80e8bf235d9a",
                                    "174432a7-c606-44b4-a995-7e7357d35b40",
                                    "e69fa981-efa9-4b2a-8e56-d0dcf320d932",
                                    "77e3080c-d183-4564-8fae-03e31b2e4a49",
                                    "9b1678dc-0633-4901-b0c2-de6d8591f317",
                                    "9f00a683-5d48-4b4f-9f66-7dbb7b02d3ba",
                                    "ba415917-73ee-4b7c-81ea-1a1aa7bc7a16",
                                    "e9ece05e-15bd-4c10-b1e9-d90441118940",
                                    "03e3d597-05ca-4514-a51b-95971c5cdad7",
                                    "8539e7b0-4c3c-46d5-ac48-c24fc96e0600",
                                    "a9c14d7f-4b76-4b0a-a9b4-d6e9e5475ea6",
                                    "ca6c3ba8-228a-4ace-9e30-3aa16526262c",
                                    "7591eed7-6092-443e-80fd-a0ca170bb22d",
                                    "fe57c399-7b90-45bd-b4b9-7aea2bb5da05",
                                    "03c9b861-9630-49cc-973e-6eb09159e37f",
                                    "015f03c2-3111-41b9-afd9-2420212997f8",
                                    "12cbe9aa-ace2-4f22-ad89-b99157b0cda1",
                                    "57bd8868-22fe-49de-b688-ab2d9c8638e3",
                                    "79c126c8-563b-40a9-9cf2-92b3c58fe070",
                                    "95c05cde-ee7c-4a89-a17e-5ee01d9c7fad",
                                    "64c9c85f-8bb5-456b-8265-e0d4a5b66804",
                                    "4d1bec4b-6db0-41b3-8160-c7b90f0049ab",
                                    "ac7d3f79-fd9e-4688-81bb-60bd033101ed",
                                    "a2bdc1dd-42ac-4434-b94f-df3b1eb7d85f",
                                    "2c248fbd-6fb9-4880-9ac9-3cee936997aa",
                                    "2020389b-fd70-40a2-b5c3-cd3f356a2f19",
                                    "ffbad59e-7ab3-479c-b701-1dc7c72cafd3",
                                    "f47d8c0a-e29d-4900-a5a3-b956a7b9961a",
                                    "f719692f-feb1-4869-b5ac-87774d4886a2",
                                    "5950e132-060b-4694-8bac-13ee737388d0",
                                    "ebe7b059-1201-4522-861c-1e0e9a111b69",
                                    "c0134f07-da26-4690-9643-b8b6567d66f9",
                                    "5490d1a4-10d5-44b4-ad00-23ea407d8bf6",
                                    "0e1244d3-db0f-4a53-9f64-cf6eb69fbfbb",
                                    "c5c2a325-4d86-4f57-93ad-da58d5e87fb2",
                                    "c7094584-da97-478a-a73f-c6e148e78134",
                                    "f5d7ef23-cdb5-4a8f-98f4-f7dda1ad97aa",
                                    "fc753907-5cfc-43f4-9164-ff28ca401ea3",
                                    "afe74341-3df8-48c9-a8da-abb96180cc34",
                                    "0fdf01ed-da14-420f-acd2-999e661ec1b3",
                                    "ca0275ff-9df0-4840-8ee0-417a4ad8d02d",
                                    "60de9e90-2efa-46ad-9665-84512f8fe928",
                                    "575af95a-c3fa-4059-bd62-aa963b80f6c0"
                                    };

        // The drawer list was cleared above, so these ids become its whole content.
        // SyncLocalToServerMesh may append local meshes later.
        meshInToyDesignerDrawerIDs.AddRange(toyDesignerMeshes);

        // Only meshes that are already cached get the flag here. Meshes that arrive later are
        // flagged by the meshInToyDesignerDrawerIDs checks in GetBasicMeshInfoReply and
        // ProcessMeshes.
        foreach (string meshID in toyDesignerMeshes)
        {
            DataModelMesh data = MeshManager.Instance.GetMeshData(meshID);
            if (data != null)
                data.isInToyDesignerDrawer = true;
        }
    }

    //--------------------------------------------------
    public void OnConnectionGained()
    {
        // Runs when connectivity returns. It fetches featured designs if they never arrived, logs
        // in or out, syncs designs and meshes, reloads an empty shape grid in the open editor, and
        // refreshes the profile button and the gallery's online state.
        if (!DesignManager.Instance.featuredDesignsReceived)
            DesignManager.Instance.FetchFeaturedDesigns();

        // The profile button is visible only when the login camera is off, the web view is hidden
        // and no login or logout is in progress. The value is taken before LoginUser runs below,
        // so it reflects the state on entry.
        bool isVisible = !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf && !ReferenceManagerStart.Instance.webView.visible && !SocialManager.Instance.m_bLoggingInOutInProgress;

        // Not logged in: either start a login with the stored username or log out fully, depending
        // on the saved AutoLogin preference.
        if (!SocialManager.IsLoggedIn)
        {
            // A missing AutoLogin key reads as 1, so an install that never saved the preference
            // logs back in automatically.
            bool autologin = PlayerPrefs.GetInt("AutoLogin", 1) == 1;

            if (autologin)
            {
                // Uses the stored username. The login manager's GameObject is passed as receiver,
                // so that reply goes there rather than to this object.
                SocialManager.Instance.LoginUser(SocialManager.Instance.m_sUsername, LoginRegistationManagerNew.Instance.gameObject);
            }
            else
            {
                LoginRegistationManagerNew.Instance.LogOut();
            }
        }
        // A separate check rather than an else branch, so a user who was already logged in when
        // the connection dropped also gets the sync below.
        if (SocialManager.IsLoggedIn)
        {
            // While the owned-designs request from login is still pending, ask for it again
            // instead of pushing local designs that its reply could then overwrite. Otherwise
            // upload unsynced designs and send the deletes queued while offline.
            if (isWaitingForOwnedDesigns)
            {
                SocialManager.Instance.GetOwnedDesigns(gameObject);
            }
            else
            {
                SyncLocalToServerDesign();
                RemoveDeletedDesigns();
            }
            // CheckForUnsyncedMeshes does nothing while any AddMesh call is still waiting for its
            // reply.
            CheckForUnsyncedMeshes();
        }

        // If the editor is open and the current grid has no children, the current category is
        // reloaded so the panel fills now that the server can be reached. Only shaper and voxel
        // designs are checked.
        if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
        {
            if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Shaper && ReferenceManagerStart.Instance.shape3DInShapePanelGrid.transform.childCount == 0)
                ShapePanelManager.Instance.UserCategoryChanged(UserSettings.Instance.currentCategory, true);
            else if (ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel && ReferenceManagerStart.Instance.shape3DInVoxelGrid.transform.childCount == 0)
                VoxelPanelManager.Instance.UserCategoryChanged(UserSettings.Instance.currentCategoryVoxel, true);
        }

        // Both arguments use the same visibility value computed on entry.
        UserSettings.Instance.UpdateProfileButton(isVisible, isVisible);
        DesignManager.Instance.ConfigureGalleryOnlineState();
    }

    //-----------------------------------------------------------
    public void OnLoggedIn(bool showMakersIntro = false, bool createAccount = false)
    {
        // With group login active and no account chosen yet, only the group screen is shown.
        // Nothing else runs, and isLoggedIn is not set on this path.
        if (SocialManager.Instance.m_bGroupLoginActive && !SocialManager.Instance.m_bGroupLoginChosen)
        {
            LoginRegistationManagerNew.Instance.ShowGroupLoginScreen();
        }
        else
        {
            // Drawer lists are reset before any request is sent, so the replies for this user fill
            // empty lists.
            ClearLists();

            if (DesignManager.Instance != null)
            {
                DesignManager.Instance.RecheckOwnedDesigns();
            }

            // Local designs and meshes load before the server requests. GetOwnedDesignsReply and
            // SyncLocalToServerMesh wait on MakerAssets' loading flags until this work is done.
            MakerAssets.Instance.LoadLocalContent();

            // Logs the seconds since app start from a tick difference; for example, 35000000 ticks
            // of 100 ns print as 3.50.
            if (MakerAssets.showTimeStamps)
                Debug.LogWarning("Timestamp: " + (new TimeSpan(DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2")) + " - HandleSocialEvents->OnLoggedIn after loading local content");

            UserSettings.Instance.RefreshShowTips(true);
            if (DesignManager.Instance != null)
            {
                DesignManager.Instance.isPreview = false;
                DesignManager.Instance.SetVisibleGallerySortButtons(SocialManager.Instance.m_eViewingPolicy);
            }

            // Leaves draw mode if it was selected, so the shape panel starts in its default state
            // for the new user.
            if (ShapePanelManager.Instance != null && ShapePanelManager.Instance.drawButton.isSelected)
            {
                ShapePanelManager.Instance.drawButton.ChangeSelection(false);
                ShapePanelManager.Instance.OnDrawButtonClicked(null);
            }

            // Online path. In image-maker mode, or without internet, login finishes through the
            // offline polling below instead.
            if (SocialManager.IsConnectedToInternet && !SocialManager.Instance.isImageMaker)
            {
                if (SocialManager.IsLoggedIn)
                {
                    if (SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        // Starts the countdown that Update turns into the slow-connection popup.
                        // Only the Maker3D application value counts down.
                        _timeoutTimer = timeoutLengthForLogin;
                        countingForLoginTimeout = true;
                    }

                    // A new account has no owned designs to fetch, so only the hero is loaded.
                    // Passing true tells LoadHero the design list is known.
                    if (!createAccount)
                    {
                        SocialManager.Instance.GetOwnedDesigns(gameObject);
                        isWaitingForOwnedDesigns = true;
                    }
                    else
                    {
                        StartCoroutine(UserSettings.Instance.LoadHero(true));
                    }

                    // Runs as a coroutine because it first waits for local meshes to finish
                    // loading, then uploads any that are not on the server.
                    StartCoroutine(SyncLocalToServerMesh());
                    if (ChallengeManager.Instance != null)
                    {
                        // Old challenges are cleared before the active and completed lists are
                        // requested, so both replies fill an empty manager.
                        ChallengeManager.Instance.ClearChallenges();
                    }

                    // Sends server deletes for owned designs flagged deleted while offline.
                    RemoveDeletedDesigns();

                    // The three requests go out before their wait flags are raised. The replies
                    // clear those flags.
                    SocialManager.Instance.GetMeshInfoOnLogin(gameObject);
                    SocialManager.Instance.GetUsersActiveChallenges(gameObject);
                    SocialManager.Instance.GetUsersCompletedChallenges(gameObject);
                    isWaitingForMeshes = true;
                    isWaitingForChallenges = true;
                    isFetchingCompletedChallenges = true;

                    ShapeExplorer.Instance.GetSmallShapePackImages();
                    isFetchingShapePackSmallImages = true;

                }

                // The search and the price lists are fetched only when the application is not
                // Maker3D.
                if (SocialManager.Instance.application != EnuApplication.Maker3D)
                {
                    Search.Instance.OnSubmit(string.Empty);
                    SocialManager.Instance.GetBuyOptions(gameObject); // the order options' price lists (GetBuyOptionsReply)
                }

                if (NotificationsManager.Instance)
                {
                    NotificationsManager.Instance.RegisterForNotifications();
                }

                NotificationsManager.Instance.SwitchPollingStatus(true);

                CheckForPreviousCrashReport();

                // HideLoginScreen runs as a coroutine, and the intro flag from the caller is
                // passed through.
                StartCoroutine(LoginRegistationManagerNew.Instance.HideLoginScreen(showMakersIntro));
                Debug.Log("HandleSocialEvents.. stl upload.. stlToLoadAfterLogin = " + LoginRegistationManagerNew.Instance.stlToLoadAfterLogin);
                // An STL chosen before login is uploaded now. The stored path is then cleared, so
                // the same file is not uploaded again on a later login.
                if (!string.IsNullOrEmpty(LoginRegistationManagerNew.Instance.stlToLoadAfterLogin))
                {
                    MeshImporter.Instance.StartSTLUpload(LoginRegistationManagerNew.Instance.stlToLoadAfterLogin);
                    LoginRegistationManagerNew.Instance.stlToLoadAfterLogin = string.Empty;
                }

            }
            else
            {
                //if we were not connceted to server, double check every half second if we are still waiting for name responses
                InvokeRepeating("FinishLoggingInWhenOffline", 0f, 0.5f);
            }

            // Set on every branch that reaches here, offline polling included, so handlers that
            // check isLoggedIn treat the session as started.
            isLoggedIn = true;
        }
    }
    //-----------------------------------------------------------
    void Update()
    {
        // Login timeout. The timer is tested before it is decreased, so the popup check runs on
        // the first frame after the value goes below zero, about timeoutLengthForLogin seconds
        // after it starts.
        if (countingForLoginTimeout)
        {
            // Counting stops as soon as the timer runs out, whether or not the popup is shown. The
            // popup only appears if the login screen is still up.
            if (_timeoutTimer < 0.0f)
            {
                countingForLoginTimeout = false;
                if (ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf)
                {
                    if (SocialManager.Instance.application == EnuApplication.Maker3D)
                    {
                        LanguageManager lm = LanguageManager.Instance;
                        // The yes button is labelled Go Offline and the no button Wait. This
                        // matches the goOffline argument of CancelDataRetrieval, which the popup
                        // calls by name on this object.
                        PopupManager.Instance.ShowYesNoPopup(lm.GetTextValue("DialogTitle17"), lm.GetTextValue("DialogContent29"), lm.GetTextValue("ButtonGoOffline"), lm.GetTextValue("ButtonWait"), gameObject, "CancelDataRetrieval", PopupType.message, 10, false);
                    }
                    else
                    {
                        PopupManager.Instance.ShowYesNoPopup("Slow Connection", "It is taking a while to retrieve your data. Do you want to keep waiting, or proceed in offline mode?", "Go Offline", "Wait", gameObject, "CancelDataRetrieval", PopupType.message, 10, false);
                    }
                    LoginRegistationManagerNew.Instance.HideLoadingIndicator();
                    // Marks which popup is open. CancelDataRetrieval clears the marker whichever
                    // answer is chosen.
                    PopupManager.Instance.currentPopupData = "SlowConnectionOnLogin";
                }
            }
            // Runs every counting frame, including the frame the timeout fired. That is harmless
            // because counting is already off by then.
            _timeoutTimer -= Time.deltaTime;
        }
        // Finishes at most one converted mesh group per frame, always the oldest.
        if (meshGroupsReadyToProcess.Count > 0)
        {
            string groupId = meshGroupsReadyToProcess[0];
            ConvertableDataModelMesh aMesh = null;
            // A group is complete only when no entry with its id is still incomplete. aMesh keeps
            // the first complete entry so its design id can be passed on.
            bool groupComplete = true;
            foreach (ConvertableDataModelMesh cm in meshesToConvert)
            {
                if (cm.groupId == groupId)
                {
                    if (!cm.complete)
                    {
                        groupComplete = false;
                        break;
                    }
                    else
                    {
                        if (aMesh == null)
                        {
                            aMesh = cm;
                        }
                    }
                }
            }
            if (groupComplete)
            {
                // OnMeshesReceived decides whether the design waiting on these meshes can proceed.
                // Only when it returns true does the design finish loading, in the product creator
                // or in DesignManager.
                if (ShapeManager.Instance != null && ShapeManager.Instance.OnMeshesReceived(aMesh.sDesignID))
                {
                    if (SocialManager.Instance.isImageMaker)
                    {
                        ProductCreator.Instance.FinishLoadingDesign();
                    }
                    else
                    {
                        DesignManager.Instance.FinishLoadingDesign();
                    }
                }
                // Walks backwards so RemoveAt does not shift entries that have not been visited
                // yet.
                for (int i = meshesToConvert.Count - 1; i >= 0; i--)
                {
                    if (meshesToConvert[i].groupId == groupId)
                    {
                        meshesToConvert.RemoveAt(i);
                    }
                }
                // Removing the id lets the next group reach index 0 on a later frame.
                meshGroupsReadyToProcess.Remove(groupId);
            }
        }
    }

    //--------------------------------------------------
    public void GetInfoForNewAccount()
    {
        // Used after account creation. It sends the deletes, the mesh info and the active
        // challenges, but not owned designs or completed challenges, and raises the matching wait
        // flags.
        RemoveDeletedDesigns();
        SocialManager.Instance.GetMeshInfoOnLogin(gameObject);
        isWaitingForMeshes = true;
        SocialManager.Instance.GetUsersActiveChallenges(gameObject);
        isWaitingForChallenges = true;
    }

    //--------------------------------------------------
    private void CheckForPreviousCrashReport()
    {
        if (SocialManager.Instance.isImageMaker)
            return;
    }

    //--------------------------------------------------
    public void CancelDataRetrieval(bool goOffline)
    {
        // Called by name from the slow-connection popup. The popup marker is cleared first on both
        // branches.
        PopupManager.Instance.currentPopupData = String.Empty;
        if (goOffline)
        {
            // Going offline forces SocialManager into offline mode and finishes login from local
            // data, using the same 0.5 s polling as a login without a connection.
            SocialManager.Instance.SetForcedOfflineMode(true);
            _canceledDataRetrieval = true;
            InvokeRepeating("FinishLoggingInWhenOffline", 0f, 0.5f);
            isLoggedIn = true;
        }
        else
        {
            // Waiting restarts the full timeout, so the popup can show again after another
            // timeoutLengthForLogin seconds.
            _timeoutTimer = timeoutLengthForLogin;
            countingForLoginTimeout = true;
            LoginRegistationManagerNew.Instance.ShowLoadingIndicator();
        }

    }

    //--------------------------------------------------
    public void FinishLoggingInWhenOffline()
    {
        // Proceeds only once local designs and meshes have loaded. Until then the repeating invoke
        // calls this method again every 0.5 s.
        if (MakerAssets.Instance != null
        &&  !MakerAssets.Instance.isLoadingLocalDesigns
        &&  !MakerAssets.Instance.isLoadingLocalMeshes)
        {
            // false tells LoadHero that the owned designs were not retrieved from the server.
            StartCoroutine(UserSettings.Instance.LoadHero(false));
            // Internal categories are appended on every pass that gets this far. AddRange does not
            // skip names already in the list.
            UserSettings.Instance.userCategories.AddRange(UserSettings.Instance.internalCategories);
            UserSettings.Instance.userCategoriesVoxel.AddRange(UserSettings.Instance.internalCategoriesVoxel);


            // _offline is added once to each category list and becomes the current category,
            // unless the user is in one of the local-only categories that are kept below.
            if (!UserSettings.Instance.userCategories.Contains("_offline"))
                UserSettings.Instance.userCategories.Add("_offline");

            if (!UserSettings.Instance.userCategoriesVoxel.Contains("_offline"))
                UserSettings.Instance.userCategoriesVoxel.Add("_offline");

            // Shaper keeps _drawn and _imported, and voxel keeps _mine and _community, because the
            // loop below can fill those from local meshes.
            if (UserSettings.Instance.currentCategory != "_drawn" && UserSettings.Instance.currentCategory != "_imported")
                UserSettings.Instance.currentCategory = "_offline";

            if (UserSettings.Instance.currentCategoryVoxel != "_mine" && UserSettings.Instance.currentCategoryVoxel != "_community")
                UserSettings.Instance.currentCategoryVoxel = "_offline";


            // Ensures the _offline keys exist before the loop indexes them directly.
            if (!meshInCategoriesIds.ContainsKey("_offline"))
                meshInCategoriesIds.Add("_offline", new List<string>());

            if (!meshInVoxelCategoriesIds.ContainsKey("_offline"))
                meshInVoxelCategoriesIds.Add("_offline", new List<string>());

            // Sorts each cached mesh into offline buckets. Category _15 goes to the shaper
            // _offline list and _23 to the voxel one. Any other category starting with an
            // underscore is left alone. A missing category, or one without a leading underscore,
            // is bucketed by mesh type and owner.
            foreach (DataModelMesh data in MeshManager.Instance.Meshes.Values)
            {
                if (data == null)
                    continue;

                // Example: a Model mesh with category "fruit" has no leading underscore, so
                // hasKnownCategory turns false and the mesh lands in _imported; a Cube with
                // category "_42" stays known and joins no list.
                bool hasKnownCategory = true;
                if (data.category == "_15")
                {
                    if (!meshInCategoriesIds["_offline"].Contains(data.uniqueID))
                        meshInCategoriesIds["_offline"].Add(data.uniqueID);
                }
                else if (data.category == "_23")
                {
                    if (!meshInVoxelCategoriesIds["_offline"].Contains(data.uniqueID))
                        meshInVoxelCategoriesIds["_offline"].Add(data.uniqueID);
                }
                else if(data.category == null || !data.category.StartsWith("_"))
                {
                    hasKnownCategory = false;
                }

                if(!hasKnownCategory)
                {   
                    if(data.meshType == DataModel.MeshType.Cube)
                    {
                        if (!meshInCategoriesIds.ContainsKey("_drawn"))
                            meshInCategoriesIds.Add("_drawn", new List<string>());

                        if (!meshInCategoriesIds["_drawn"].Contains(data.uniqueID))
                            meshInCategoriesIds["_drawn"].Add(data.uniqueID);
                    }
                    if(data.meshType == DataModel.MeshType.Model)
                    {
                        if (!meshInCategoriesIds.ContainsKey("_imported"))
                            meshInCategoriesIds.Add("_imported", new List<string>());

                        if (!meshInCategoriesIds["_imported"].Contains(data.uniqueID))
                            meshInCategoriesIds["_imported"].Add(data.uniqueID);
                    }
                    if(data.meshType == DataModel.MeshType.VoxelMesh)
                    {
                        // Voxel meshes are split by owner: those owned by the current user go to
                        // _mine and all others to _community.
                        if(data.ownerID == SocialManager.Instance.m_nUserID)
                        {
                            if (!meshInVoxelCategoriesIds.ContainsKey("_mine"))
                                meshInVoxelCategoriesIds.Add("_mine", new List<string>());

                            if (!meshInVoxelCategoriesIds["_mine"].Contains(data.uniqueID))
                                meshInVoxelCategoriesIds["_mine"].Add(data.uniqueID);
                        }
                        else
                        {
                            if (!meshInVoxelCategoriesIds.ContainsKey("_community"))
                                meshInVoxelCategoriesIds.Add("_community", new List<string>());

                            if (!meshInVoxelCategoriesIds["_community"].Contains(data.uniqueID))
                                meshInVoxelCategoriesIds["_community"].Add(data.uniqueID);
                        }
                    }
                }
            }

            // Challenges are switched to the offline data set.
            if (ChallengeManager.Instance != null)
            {
                ChallengeManager.Instance.SetOfflineChallengeData();
            }


            // Runs only on the pass that did the work, so the login screen is hidden once.
            StartCoroutine(LoginRegistationManagerNew.Instance.HideLoginScreen());

            // Stops the repeating call started by OnLoggedIn or CancelDataRetrieval.
            CancelInvoke("FinishLoggingInWhenOffline");
        }

    }
    #endregion

    //-----------------------------------------------------------
    /// <summary>
    /// Social request calls
    /// </summary>
    #region Social request call

    //--------------------------------------------------
    // API Request : AddMesh

    public void AddMesh(DataModelMesh meshData)
    {
        // Uploads only while logged in and online, and never uploads GearCustom meshes. Meshes
        // skipped here keep isOnServer false, so CheckForUnsyncedMeshes or SyncLocalToServerMesh
        // picks them up later.
        if (SocialManager.IsLoggedIn
        &&  SocialManager.IsConnectedToInternet
        &&  meshData.meshType != DataModel.MeshType.GearCustom)
        {
            List<string> tags = new List<string>();
            foreach (DataModel.DataModelTag tag in meshData.tagDatas)
                tags.Add(tag.text);
            
            // Thumbnails are PNG-encoded when present. A missing texture is sent as null instead.
            Texture2D thumbTex = meshData.GetTexture();
            Texture2D largeTex = meshData.GetLargeTexture();
            
            // Counted before the request, so CheckForUnsyncedMeshes treats the mesh as pending
            // until AddMeshReply takes the count back down.
            _addMeshCallsInProgress++;
            
            // Tags go as one comma-joined string, a null description becomes empty, and the
            // geometry comes from DoSerializeBase. The drawer flags are sent as the mesh currently
            // holds them.
            SocialManager.Instance.AddMesh(meshData.uniqueID, meshData.meshName, (meshData.localisedDescription != null ? meshData.localisedDescription : String.Empty), 
                                           meshData.cost, meshData.isPublic, meshData.isInDrawer, meshData.isInToyDesignerDrawer, meshData.isInVoxelDrawer,
                                           meshData.meshType, string.Join(",", tags.ToArray()), 
                                           meshData.DoSerializeBase(), (thumbTex != null) ? thumbTex.EncodeToPNG() : null, (largeTex != null) ? largeTex.EncodeToPNG() : null, 
                                           false, -1, false, -1, gameObject);
        }
    }
    //--------------------------------------------------
    // API Request : EditMesh

    public void EditMesh(DataModelMesh meshData, bool onlyMetadata)
    {
        // Sends the new name and tags. With onlyMetadata the geometry argument is null; otherwise
        // the serialized base data goes too. The description is sent empty and the cost as -1.
        if (SocialManager.IsLoggedIn
        &&  SocialManager.IsConnectedToInternet)
        {
            List<string> tags = new List<string>();
            foreach (DataModel.DataModelTag tag in meshData.tagDatas)
                tags.Add(tag.text);
            SocialManager.Instance.EditMesh(meshData.uniqueID, meshData.meshName, String.Empty, -1, string.Join(",", tags.ToArray()), string.Empty, 
                                                  onlyMetadata ? null : meshData.DoSerializeBase(),  false, gameObject);
        }
    }

    //--------------------------------------------------
    // API Request : AddMeshTags

    public void AddMeshTags(DataModelMesh meshData, string[] newTags)
    {
        // Adds tags to a mesh on the server. The first argument true selects adding, and the new
        // tags are comma-joined.
        if (SocialManager.IsLoggedIn
        &&  SocialManager.IsConnectedToInternet)
        {
            SocialManager.Instance.AddOrRemoveMeshTags(true, meshData.uniqueID, string.Join(",", newTags), gameObject);
        }
    }

    //--------------------------------------------------
    // API Request : AddOrRemoveTags

    public void AddOrRemoveTags(bool adding, DesignInfo designInfo, string[] tagsToAlter)
    {
        // Local metadata is saved first, and only when the design data is loaded. The server call
        // follows only with a session and a connection.
        if (designInfo.isDataLoaded)
        {
            designInfo.SaveMetadata();
        }

        if (SocialManager.IsLoggedIn
        &&  SocialManager.IsConnectedToInternet)
        {
           SocialManager.Instance.AddOrRemoveTags(adding, designInfo.globalUID, string.Join(",", tagsToAlter),
                                                  designInfo.isShared, gameObject);
        }
    }

    #region responses

    //--------------------------------------------------
    private void HandleReplies(Dictionary<string, object> aData)
    {

        // A reply without request_type has every key and value logged for diagnosis before the
        // switch reads it.
        if (!aData.ContainsKey("request_type"))
        {
            Debug.LogError("request_type not in aData - how did this happen? ");

            foreach (KeyValuePair<string, object> entry in aData)
                Debug.Log(entry.Key + " : " + entry.Value);
        }

        // Dispatch on the request name. Several names share a handler: every mesh info variant
        // goes to GetBasicMeshInfoReply, both challenge lists go to GetUsersActiveChallengesReply,
        // and follow, like and favorite pairs pass a bool for the direction. Handlers that must
        // wait for local loading or scene references run as coroutines.
        switch ((string)aData["request_type"])
        {
            // User on the Maker3D server
            case "GetUserInfo"              : GetUserInfoReply(aData);              break;
            case "SetUserInfo"              : SetUserInfoReply(aData);              break;
            case "SetEmail"                 : SetEmailReply(aData);                 break;
            case "SetProfileSettings":      SetProfileSettingsReply(aData);         break;
            case "SetStudentInfo"           : SetStudentInfoReply(aData);           break;
            case "SetNonStudentInfo"        : SetNonStudentInfoReply(aData);        break;
            case "ChangePassword"           : ChangePasswordReply(aData);           break;
            case "FollowUser"               : ChangeFollowUserReply(aData, true);   break;
            case "UnfollowUser"             : ChangeFollowUserReply(aData, false);  break;

            // Managing Designs on the Maker3D server
            case "AddLevel"                 : AddLevelReply(aData);                 break;
            case "SaveDesign"               : SaveDesignReply(aData);               break;
            case "DeleteLevel"              : DeleteLevelReply(aData);              break;
            case "PreviewDesign"            : PreviewDesignReply(aData);            break;
            case "GetDesignData"            : GetDesignDataReply(aData);            break;
            case "GetOwnedDesigns"          : StartCoroutine(GetOwnedDesignsReply(aData));          break;
            case "GetAdditionalDesignInfo"  : GetAdditionalDesignInfoReply(aData);  break;
            // Gallery searches and closest-design lookups share one parser, and isSearchResult is
            // true for both.
            case "GetMatchingLevels"        : StartCoroutine(GetMatchingLevelsReply(aData, true));          break;
            case "GetClosestDesigns"        : StartCoroutine(GetMatchingLevelsReply(aData, true));          break;
            case "ShareDesign"              : ShareDesignReply(aData);              break;
            case "LikeDesign"               : ChangeLikeDesignReply(aData, true);   break;
            case "UnlikeDesign"             : ChangeLikeDesignReply(aData, false);  break;
            case "FavoriteDesign"           : ChangeFavoritedLevelReply(aData, true);   break;
            case "UnfavoriteDesign"         : ChangeFavoritedLevelReply(aData, false);  break;
            
            // Managing Comments on the Maker3D server
            case "AddComment"               : GetCommentsReply(aData, true);        break;
            case "UpdateComment"            : UpdateCommentReply(aData);            break;
            case "DeleteComment"            : DeleteCommentReply(aData);            break;
            // AddComment replies above also carry a comment list, so both names share
            // GetCommentsReply; bAddingNew tells the two apart.
            case "GetComments"              : GetCommentsReply(aData, false);       break;
            case "RateComment"              : RateCommentReply(aData);              break;
            
            // Managing Meshes on the Maker3D server
            case "AddMesh"                  : AddMeshReply(aData);                  break;
            case "EditMesh"                 : EditMeshReply(aData);                 break;
            case "DeleteMeshByName"         : DeleteMeshReply(aData);               break;
            case "GetMeshData"              : GetMeshDataReply(aData);              break;
            case "GetMissingMeshes"         : StartCoroutine(GetMissingMeshesReply(aData));         break;
            case "GetMeshInfoForCategory"   : GetBasicMeshInfoReply(aData); break;
            case "GetMeshInfoForVoxelCategory"   : GetBasicMeshInfoReply(aData); break;
            case "GetMeshInfoForHeroCategory": GetBasicMeshInfoReply(aData); break;
            case "GetMeshInfoOnLogin"       : GetBasicMeshInfoReply(aData); break;
            case "GetBasicMeshInfo"         : GetBasicMeshInfoReply(aData);         break;
            case "GetMeshTopDesignsAndRelated": GetMeshTopDesignsAndRelatedReply(aData); break;
            case "GetShapePacks"            : GetBasicMeshInfoReply(aData); break;
            case "GetMeshForLuckyDip"       : GetBasicMeshInfoReply(aData); break;
            case "GetMeshTags"              : GetMeshTagsReply(aData);              break;
            case "GetMatchingMeshes"        : GetMatchingMeshesReply(aData);        break;
            case "MakeMeshesPublic"         : MakeMeshesPublicReply(aData);         break;
            
            // Misc operations on the Maker3D server
            case "SendForgetPasswordLink"   : SendForgetPasswordLinkReply(aData);   break;
            case "ReportAbuse"              : SendMessageReply(aData);              break;
            case "SendQuestion"             : SendMessageReply(aData);              break;
            case "GetUserName"              : GetUserNameReply(aData);              break;
            case "ExportDesignToSTL"        : ExportDesignToSTLReply(aData);        break;
            case "VerifyCode"               : VerifyCodeReply(aData);               break;
            case "SetCategory"              : SetCategoryReply(aData);              break;
            case "AddDesignPhoto"           : AddDesignPhotoReply(aData);           break;
            case "RemoveDesignPhoto"        : RemoveDesignPhotoReply(aData);        break;
            case "GetMoreDesignPhotos"      : GetMoreDesignPhotosReply(aData);      break;
            case "AcceptDesignPhoto"        : AcceptDesignPhotoReply(aData);        break;
            case "AddOrRemoveParentId"      : AddOrRemoveParentIdReply(aData);      break;
            case "GetTestMeshId"            : GetTestMeshIdReply(aData);            break;
            case "UploadMeshForValidation"  : UploadMeshForValidationReply(aData); break;
            case "SetUserPicture"           : SetUserPicture(aData);                break;

            //user challenge methods
            case "GetUsersActiveChallenges"     : StartCoroutine(GetUsersActiveChallengesReply(aData));     break;
            // Both challenge lists share one coroutine, which reads request_type to see which list
            // arrived.
            case "GetUsersCompletedChallenges": StartCoroutine(GetUsersActiveChallengesReply(aData)); break;
            case "PurchaseDesign"           : PurchaseDesignReply(aData);           break;
            case "GetBuyOptions"            : GetBuyOptionsReply(aData);            break;
            case "GetMeshesToSync": GetMeshesToSyncReply(aData); break;
        }
    }

    //--------------------------------------------------
    private void GetUserInfoReply(Dictionary<string, object> aData)
    {
        // Replies without UserUID are ignored. Otherwise the info goes to the gallery user popup
        // when it shows this user, or else to the open profile panel in UserSettings.
        if (!aData.ContainsKey("UserUID"))
            return;

        int userId = int.Parse((string)aData["UserUID"]);

        // It's info for the profile popup opened in a gallery
        if (UserPopup.Instance != null && UserPopup.Instance.currentUserId == userId)
        {
            // Comments and Downloads are optional, and Views and Likes are read only when the user
            // has at least one design. The other counts arrive as strings and are parsed.
            if ((int)aData["result"] != 0)
            {
                string description  = (string)aData["Description"];
                string location     = (string)aData["Location"];
                string creationDate = (string)aData["AccountCreationDate"];
                string userName     = aData.ContainsKey("UserName") ? (string)aData["UserName"] : UserPopup.Instance.userNameLabel.text;

                // The creation date is treated as UTC, converted to local time and printed with
                // the "d MMM, yyyy" pattern.
                DateTime dt = DateTime.Parse(creationDate);
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToLocalTime();
                creationDate = dt.ToString("d MMM, yyyy");

                string pictureUrl       = (string)aData["PictureUrl"];
                int comments            = aData.ContainsKey("Comments") ? (int)aData["Comments"] : 0;
                int downloads           = aData.ContainsKey("Downloads") ? (int)aData["Downloads"] : 0;
                int totalDesigns        = (int)aData["Designs"];
                int totalViews          = totalDesigns > 0 ? (int)aData["Views"] : 0;
                int totalLikes          = totalDesigns > 0 ? (int)aData["Likes"] : 0;
                int followers           = int.Parse((string)aData["Followers"]);
                // Any value other than the string "0" counts as followed.
                bool isFollowedByMe     = (string)aData["IsFollowedByMe"] != "0";
                string levelName        = (string)aData["LevelName"];
                int levelNum            = int.Parse((string)aData["LevelNum"]);
                int medalCount          = int.Parse((string)aData["MedalCount"]);

                UserPopup.Instance.FillUserData(userName, description, pictureUrl, comments, downloads, totalDesigns, totalViews, totalLikes, followers, isFollowedByMe, medalCount, levelNum, levelName);
            }
            else
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle17"), (string)aData["msg"], lm.GetTextValue("ButtonOk"), null, String.Empty, false, PopupType.message);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("User Info Error", (string)aData["msg"], "OK", null);
                }
            }
        }
        // It's info for the profile popup in UserSettings
        else if (UserSettings.Instance.profileMasterPanel.activeSelf)
        {
            // The profile panel path takes counts only. It does not compare UserUID, so any
            // user-info reply fills it while the popup is not showing that user.
            if ((int)aData["result"] != 0)
            {
                int comments            = aData.ContainsKey("Comments") ? (int)aData["Comments"] : 0;
                int downloads           = aData.ContainsKey("Downloads") ? (int)aData["Downloads"] : 0;
                int views               = (int)aData["Views"];
                int likes               = (int)aData["Likes"];
                int followers           = int.Parse((string)aData["Followers"]);
                UserSettings.Instance.FillUserData(comments, downloads, views, likes, followers);
            }
            else
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle17"), (string)aData["msg"], lm.GetTextValue("ButtonOk"), null, String.Empty, false, PopupType.message);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("User Info Error", (string)aData["msg"], "OK", null);
                }
            }
        }
    }

    //--------------------------------------------------
    private void SetUserInfoReply(Dictionary<string, object> aData)
    {
        // On success, Maker3D returns from the current registration step and other applications
        // get a confirmation popup. On failure the server msg is shown, or a generic text when msg
        // is missing.
        if ((int)aData["result"] != 0)
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LoginRegistationManagerNew.Instance.OnBackButtonClicked(null);
            }
            else if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle18"), lm.GetTextValue("PopupContent10"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Set User Info", "Your settings were updated", "OK", null);
            }
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle19"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Set User Info Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred", "OK", null);
            }
        }

        // Both loading indicators are hidden on every outcome.
        DesignManager.Instance.HideLoadingIndicator();
        LoginRegistationManagerNew.Instance.HideLoadingIndicator();
    }

    //--------------------------------------------------
    private void SetEmailReply(Dictionary<string, object> aData)
    {
        // Same flow as SetUserInfoReply, with the email-specific error title.
        if ((int)aData["result"] != 0)
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LoginRegistationManagerNew.Instance.OnBackButtonClicked(null);
            }
            else if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle18"), lm.GetTextValue("PopupContent10"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Set User Info", "Your settings were updated", "OK", null);
            }
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle20"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Set Email Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred", "OK", null);
            }
        }

        DesignManager.Instance.HideLoadingIndicator();
        LoginRegistationManagerNew.Instance.HideLoadingIndicator();
    }

    //--------------------------------------------------
    private void SetProfileSettingsReply(Dictionary<string, object> aData)
    {
        // On success Maker3D shows nothing and other applications get a confirmation. Both
        // indicators are hidden afterwards in every case.
        if ((int)aData["result"] != 0)
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Set User Info", "Your settings were updated", "OK", null);
            }
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle19"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Set User Info Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred", "OK", null);
            }
        }

        DesignManager.Instance.HideLoadingIndicator();
        LoginRegistationManagerNew.Instance.HideLoadingIndicator();
    }

    //--------------------------------------------------
    private void SetStudentInfoReply(Dictionary<string, object> aData)
    {
        // Success finishes a student registration. It stores the category, both policies, an
        // optional competition and the hashed password, then runs OnLoggedIn with the intro shown.
        if ((int)aData["result"] != 0)
        {
            int catId = int.Parse((string)aData["CategoryUID"]);
            UserSettings.Instance.UpdateUserCategorySettings(catId);

            // Set app type
            int nSharingPolicy = int.Parse((string)aData["SharingPolicy"]);
            // A policy number that passes this range check is cast straight to EnuPolicyScope;
            // anything else falls back to Class, so -1 becomes Class.
            if (nSharingPolicy >= 0 && nSharingPolicy <= Enum.GetNames(typeof(EnuPolicyScope)).Length)
                SocialManager.Instance.m_eSharingPolicy = (EnuPolicyScope)nSharingPolicy;
            else
                SocialManager.Instance.m_eSharingPolicy = EnuPolicyScope.Class;

            int nViewingPolicy = int.Parse((string)aData["ViewingPolicy"]);
            if (nViewingPolicy >= 0 && nViewingPolicy <= Enum.GetNames(typeof(EnuPolicyScope)).Length)
                SocialManager.Instance.m_eViewingPolicy = (EnuPolicyScope)nViewingPolicy;
            else
                SocialManager.Instance.m_eViewingPolicy = EnuPolicyScope.Class;

            // A competition is applied only when the Competition singleton exists and the reply
            // carries ValidCompetition.
            if (Competition.Instance != null
            &&  aData.ContainsKey("ValidCompetition"))
            {
                Dictionary<string, object> competitionInfo = (Dictionary<string, object>)aData["ValidCompetition"];
                Competition.Instance.SetCompetitionFromArray(competitionInfo);
            }

            // The password typed on the registration form is hashed with GetMd5Hash and kept in
            // SocialManager before login continues.
            SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(LoginRegistationManagerNew.Instance.passwordInputText);
            Instance.OnLoggedIn(true);

            bool autologin = false;
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                autologin = LoginRegistationManagerNew.Instance.UpdateAutoLoginFlag();
            }

            // The hash is persisted only when auto-login is on. Otherwise an empty PasswordHash is
            // written, which replaces any hash saved earlier.
            PlayerPrefs.SetString("PasswordHash", autologin ? SocialManager.Instance.m_sPassword : string.Empty);
            PlayerPrefs.Save();
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle19"), (string)aData["msg"], lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Set User Info Error", (string)aData["msg"], "OK", null);
            }

            // Indicators are hidden only on failure; on success OnLoggedIn and the login screen
            // take over.
            DesignManager.Instance.HideLoadingIndicator();
            LoginRegistationManagerNew.Instance.HideLoadingIndicator();
        }
    }

    //--------------------------------------------------
    private void SetNonStudentInfoReply(Dictionary<string, object> aData)
    {
        // Success finishes a non-student registration: it stores the email and hashed password,
        // runs OnLoggedIn with the intro, and saves or clears the auto-login hash. Failure shows
        // the server message and hides the indicators.
        if ((int)aData["result"] != 0)
        {
            // The email is read from the registration form field, not from the reply.
            SocialManager.Instance.m_sEmail = LoginRegistationManagerNew.Instance.inputEmailStep3b2.value;
            SocialManager.Instance.m_sPassword = SocialManager.Instance.GetMd5Hash(LoginRegistationManagerNew.Instance.passwordInputText);
            Instance.OnLoggedIn(true);

            bool autologin = false;
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                autologin = LoginRegistationManagerNew.Instance.UpdateAutoLoginFlag();
            }

            PlayerPrefs.SetString("PasswordHash", autologin ? SocialManager.Instance.m_sPassword : string.Empty);
            PlayerPrefs.Save();
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle19"), (string)aData["msg"], lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Set User Info Error", (string)aData["msg"], "OK", null);
            }

            DesignManager.Instance.HideLoadingIndicator();
            LoginRegistationManagerNew.Instance.HideLoadingIndicator();
        }

    }

    //--------------------------------------------------
    private void SetARUserAdditionalInfoReply(Dictionary<string, object> aData)
    {
        // Success runs OnLoggedIn with default arguments. Both indicators are hidden on every
        // outcome.
        if ((int)aData["result"] != 0)
        {
            OnLoggedIn();
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle19"), (string)aData["msg"], lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Set User Info Error", (string)aData["msg"], "OK", null);
            }
        }

        DesignManager.Instance.HideLoadingIndicator();
        LoginRegistationManagerNew.Instance.HideLoadingIndicator();
    }

    //--------------------------------------------------
    private void ChangePasswordReply(Dictionary<string, object> aData)
    {
        // Clears the current-password field unless the popup is in NEW mode or the field does not
        // exist.
        if(UserSettings.Instance.popupPassword.popupType != PopupUserPassword.PopupType.NEW
        && UserSettings.Instance.popupPassword.currentPasswordInput != null)
            UserSettings.Instance.popupPassword.currentPasswordInput.value = String.Empty;

        UserSettings.Instance.popupPassword.iconPasswordTick.enabled = true;

        DesignManager.Instance.HideLoadingIndicator();
        UserSettings.Instance.isWaitingForServerResponse = false;

        // The popup's loading indicator is told whether the change succeeded, using the reply's
        // result.
        UserSettings.Instance.popupPassword.HidePasswordInputLoadingIndicator((int)aData["result"] != 0);

        // In NEW mode the settings button is relabelled by checking whether the stored password
        // still matches the default one. A match gives the Add label, otherwise the Change label;
        // both are localized and upper-cased.
        if (UserSettings.Instance.popupPassword.popupType == PopupUserPassword.PopupType.NEW)
        {
            SL_NGUILabel change = UserSettings.Instance.addChangePasswordButton.GetComponent<SL_NGUILabel>();
            if (SocialManager.Instance.ComparePassword(PlayerPrefs.GetString("DefaultUserPassword")))
            {
                change.localizedKey = "SettingsPasswordAdd";
                string adjustedString = LanguageManager.Instance.GetTextValue("SettingsPasswordAdd").ToUpper();
                change.GetComponent<UILabel>().text = adjustedString;
            }
            else
            {
                change.localizedKey = "SettingsPasswordChange";
                string adjustedString = LanguageManager.Instance.GetTextValue("SettingsPasswordChange").ToUpper();
                change.GetComponent<UILabel>().text = adjustedString;
            }
        }

        // The password popup is destroyed on every outcome.
        StartCoroutine(UserSettings.Instance.popupPassword.DestroyPopup());

    }

    //--------------------------------------------------
    private void ChangeFollowUserReply(Dictionary<string, object> aData, bool bIsFollowed)
    {
        // Only the user popup is updated, and only when it still shows the same user. The followed
        // state comes from which request this answers.
        if (!aData.ContainsKey("UserUID"))
            return;
        int userId = int.Parse((string)aData["UserUID"]);
        if ((int)aData["result"] != 0 && UserPopup.Instance != null && UserPopup.Instance.currentUserId == userId)
        {
            UserPopup.Instance.isFollowedByMe = bIsFollowed;
        }
    }

    //--------------------------------------------------
    private void PreviewDesignReply(Dictionary<string, object> aData)
    {
        // Builds a new DesignInfo from the reply instead of reusing a cached one. Later, when the
        // gallery already holds this design, the cached copy is used in its place.
        if ((int)aData["result"] != 0)
        {
            string designEncodedData = (string)aData["Data"];
            // The design payload is base64. After decoding, the design type picks the reader:
            // doodle, bone info, hero, or shapes for every other type.
            byte[] designRawData = Convert.FromBase64String(designEncodedData);

            DesignInfo designInfo = new DesignInfo();

            // Type arrives as a numeric string and is cast to EnuDesignType without a range check.
            designInfo.designType = (EnuDesignType)int.Parse((string)aData["Type"]);

            if (designInfo.designType == EnuDesignType.Doodler)
                designInfo.DoodleFromByteArray(designRawData);
            else if (designInfo.designType == EnuDesignType.Avatar)
                designInfo.BoneInfoFromByteArray(designRawData);
            else if(designInfo.designType == EnuDesignType.Hero)
                designInfo.HeroDataFromByteArray(designRawData);
            else
                DesignInfo.ShapesFromByteArray(designRawData, designInfo.shapeList);

            designInfo.isDataLoaded = true;

            designInfo.otherData = (string)aData["OtherData"];

            designInfo.globalUID = (string)aData["DesignUID"];

            // Parent fields are read only when ParentUID is non-empty and is not the all-zero
            // GUID.
            if ((string)aData["ParentUID"] != string.Empty)
            {
                designInfo.parentUID = (string)aData["ParentUID"];
                if (designInfo.parentUID != "00000000-0000-0000-0000-000000000000")
                {
                    designInfo.parentTitle = (string)aData["ParentDisplayName"];
                    designInfo.parentAuthorID = int.Parse((string)aData["ParentOwnerUID"]);
                    designInfo.parentAuthorName = (string)aData["ParentOwnerName"];
                    designInfo.parentLanguageCode = (string)aData["ParentLanguageCode"];
                }
            }

            designInfo.title = (string)aData["DisplayName"];
            designInfo.languageCode = (string)aData["language_code"];
            designInfo.snapshotUrl = (string)aData["PictureUrl"];
            designInfo.thumbnailUrl = (string)aData["ThumbnailUrl"];

            // Both image URLs are rewritten from .png to .jpg, so the JPEG versions are what later
            // loads fetch.
            designInfo.snapshotUrl = designInfo.snapshotUrl.Replace(".png", ".jpg");
            designInfo.thumbnailUrl = designInfo.thumbnailUrl.Replace(".png", ".jpg");

            if (aData.ContainsKey("CameraData"))
                designInfo.SetCameraData(Convert.FromBase64String((string)aData["CameraData"]));

            designInfo.appVersion = aData.ContainsKey("AppVersion") ? (string)aData["AppVersion"] : string.Empty;

            // Image-maker mode loads straight into the product creator and skips all the social
            // fields below.
            if (SocialManager.Instance.isImageMaker)
            {
                DesignManager.Instance.ConfigureEditor(designInfo.designType, false);
                ProductCreator.Instance.LoadDesign(designInfo.GetAnimationLength(), designInfo);
            }
            else
            {
                designInfo.authorID = int.Parse((string)aData["OwnerUID"]);
                designInfo.authorName = (string)aData["OwnerName"];
                designInfo.likes = int.Parse((string)aData["Likes"]);
                designInfo.views = int.Parse((string)aData["ViewCount"]);
                designInfo.comments = int.Parse((string)aData["Comments"]);
                designInfo.description = (string)aData["Description"];

                DateTime cd = DateTime.Parse((string)aData["CreationDate"]);
                designInfo.creationDate = DateTime.SpecifyKind(cd, DateTimeKind.Utc).ToLocalTime();

                designInfo.isLikedByMe = (string)aData["IsLikedByMe"] != "0";

                if (aData.ContainsKey("following"))
                    designInfo.following = (string)aData["following"] != "0";

                if (aData.ContainsKey("follower_count"))
                    designInfo.followers = int.Parse((string)aData["follower_count"]);
                designInfo.isFavorited = (string)aData["IsFavorited"] != "0";

                // Booleans come in two encodings: IsLikedByMe, following and IsFavorited are true
                // unless "0", while IsShared and IsCustomisable are true only for "t".
                designInfo.isShared = (string)aData["IsShared"] == "t";
                designInfo.isCustomisable = (string)aData["IsCustomisable"] == "t";
                // Marked synced because this copy came from the server.
                designInfo.isSynced = true;

                // Only for EnuApplication.Pictodeck replies that carry ColorWheels; the five deck
                // colors arrive as packed ints and are unpacked by ColorPicker.IntToColor.
                if (SocialManager.Instance.application == EnuApplication.Pictodeck && aData.ContainsKey("ColorWheels"))
                {
                    designInfo.colorWheels = ColorPicker.IntToColor((int)aData["ColorWheels"]);
                    designInfo.colorBearings = ColorPicker.IntToColor((int)aData["ColorBearings"]);
                    designInfo.colorTrucks = ColorPicker.IntToColor((int)aData["ColorTrucks"]);
                    designInfo.colorBushings = ColorPicker.IntToColor((int)aData["ColorBushings"]);
                    designInfo.colorBase = ColorPicker.IntToColor((int)aData["ColorBase"]);
                }
                if (aData.ContainsKey("DesignTags") && aData["DesignTags"] != null)
                {
                    Dictionary<string, object>[] aTags = (Dictionary<string, object>[])aData["DesignTags"];
                    ExtractDesignTags(designInfo, aTags);
                }
                if (aData.ContainsKey("DesignPhotos"))
                {
                    Dictionary<string, object>[] aPhotos = (Dictionary<string, object>[])aData["DesignPhotos"];
                    foreach (Dictionary<string, object> aPhotoData in aPhotos)
                    {
                        int photoUID = int.Parse((string)aPhotoData["DesignPhotoUID"]);
                        int userUID = int.Parse((string)aPhotoData["UserUID"]);
                        string photoUrl = (string)aPhotoData["PhotoUrl"];
                        string thumbnailUrl = (string)aPhotoData["ThumbnailUrl"];
                        bool isAccepted = (string)aPhotoData["IsAccepted"] == "t";

                        PhotoInfo photoInfo = new PhotoInfo(photoUID, userUID, photoUrl, thumbnailUrl, isAccepted);
                        designInfo.photoList.Add(photoInfo);

                        if (SelectedGalleryItem.Instance.gameObject.activeSelf
                        &&  DesignManager.Instance.selectedDesign == designInfo)
                        {
                           SelectedGalleryItem.Instance.AddPhotoGalleryItem(photoInfo);
                        }
                    }
                }

                // Routing order: a competition waiting on this id gets the design first. Next,
                // hero designs load into the hero editor when logged in. Otherwise an open gallery
                // item shows it.
                if (Competition.Instance != null
                &&  Competition.Instance.IsWaitingForDesign(designInfo.globalUID))
                {
                    Competition.Instance.PreviewDesignReply(designInfo);
                }
                else if (designInfo.designType == EnuDesignType.Hero)
                {
                    if (isLoggedIn)
                        HeroEditor.Instance.LoadHeroFromData(designInfo.heroData);
                }
                else if (SelectedGalleryItem.Instance.gameObject.activeSelf)
                {
                    SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
                    // Prefers the cached DesignInfo so existing state and references are reused. A
                    // design not yet known is added as a previewed design.
                    DesignInfo designFromManager = DesignManager.Instance.GetDesign(designInfo.globalUID);
                    if (designFromManager != null)
                    {
                        designInfo = designFromManager;
                    }
                    else
                    {
                        DesignManager.Instance.AddPreviewedDesign(designInfo, true);
                    }



                    // Opens the parent when the load was for a parent link, otherwise the design a
                    // notification points to.
                    if (SelectedGalleryItem.Instance.loadReason == SelectedGalleryItem.enuLoadReason.Parent)
                        SelectedGalleryItem.Instance.OnParentTitleClicked(null);
                    else
                        NotificationsManager.Instance.OpenTargetDesign();
                }

            }
        }
        else
        {
            // On failure the gallery indicator is hidden. Outside image-maker mode an error popup
            // follows; in image-maker mode the design is skipped with the server message, or
            // "unknown" when msg is missing.
            SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();

            if (!SocialManager.Instance.isImageMaker)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle22"), (string)aData["msg"], lm.GetTextValue("ButtonOk"), null);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Loading Error", (string)aData["msg"], "OK", null);
                }
            }
            else
            {
                ProductCreator.Instance.SkipCurrentDesign("PreviewDesign", aData.ContainsKey("msg") ? (string)aData["msg"] : "unknown");
            }
        }
    }

    //--------------------------------------------------
    List<DesignInfo> ParseDesigns(Dictionary<string, object>[] aDesigns, bool isOwnedDesigns = false)
    {
        // Turns server design rows into DesignInfo objects. Cached designs are updated in place so
        // existing references stay valid, locally deleted designs are skipped, and each result is
        // saved as metadata. The output keeps the input order minus skipped rows.
        List<DesignInfo> matchingLevels = new List<DesignInfo>();

        foreach (Dictionary<string, object> designData in aDesigns)
        {
            string designUid = (string)designData["DesignUID"];
            bool isNew = false;
            DesignInfo designInfo = DesignManager.Instance.GetDesign(designUid);
            if (designInfo != null)
            {
                // Deleted designs are left out entirely, so a search cannot bring them back.
                if (designInfo.isDeleted)
                        continue;

                // Only loaded designs are checked for stale content; unloaded ones have no content
                // to drop.
                if (designInfo.isDataLoaded)
                {
                    DateTime md = DateTime.Parse((string)designData["ModificationDate"]);
                    md = DateTime.SpecifyKind(md, DateTimeKind.Utc).ToLocalTime();

                    //do a simple check here with a 30 second leeway to catch designs that have been updated on another machine
                    if ((designInfo.shapeList.Count == 0 && designInfo.doodleData == null && designInfo.otherData == String.Empty && designInfo.heroData == null)
                    ||  designInfo.modificationDate.AddSeconds(30) <= md)
                    {
                        // Reached when local content is empty or the server date is at least 30 s
                        // newer. Example: local 10:00:00 and server 10:00:45 gives 10:00:30 <=
                        // 10:00:45, so the content is cleared and fetched again on the next load;
                        // a server date of 10:00:20 keeps it.
                        designInfo.isDataLoaded = false;
                        designInfo.shapeList.Clear();
                        designInfo.doodleData = null;
                        designInfo.otherData = string.Empty;
                        designInfo.heroData = null;
                    }
                }

                // Reset on every parse, so the additional design info is fetched again later.
                designInfo.isAllDataLoaded = false;

            }
            else
            {
                isNew = true;
                designInfo = new DesignInfo();
                designInfo.isDataLoaded = false;
                designInfo.isAllDataLoaded = false;
                designInfo.globalUID = designUid;

                // Owned designs take their author fields from the current session rather than from
                // OwnerUID and OwnerName.
                if (isOwnedDesigns)
                {
                    designInfo.authorID = SocialManager.Instance.m_nUserID;
                    designInfo.authorName = SocialManager.Instance.m_sUsername;
                    designInfo.authorPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
                }
                else
                {
                    designInfo.authorID = int.Parse((string)designData["OwnerUID"]);
                    designInfo.authorName = (string)designData["OwnerName"];

                    if (designData.ContainsKey("OwnerPictureUrl"))
                        designInfo.authorPictureUrl = (string)designData["OwnerPictureUrl"];
                }

                designInfo.designType = (EnuDesignType)int.Parse((string)designData["Type"]);

                DateTime cd = DateTime.Parse((string)designData["CreationDate"]);
                designInfo.creationDate = DateTime.SpecifyKind(cd, DateTimeKind.Utc).ToLocalTime();

                DateTime md = DateTime.Parse((string)designData["ModificationDate"]);
                designInfo.modificationDate = DateTime.SpecifyKind(md, DateTimeKind.Utc).ToLocalTime();

                if ((string)designData["ParentUID"] != string.Empty)
                {
                    designInfo.parentUID = (string)designData["ParentUID"];

                    if (designInfo.parentUID == null)
                        designInfo.parentUID = String.Empty;

                    if (designInfo.parentUID != "00000000-0000-0000-0000-000000000000" && designData.ContainsKey("ParentDisplayName"))
                    {
                        designInfo.parentTitle = (string)designData["ParentDisplayName"];
                        designInfo.parentAuthorID = int.Parse((string)designData["ParentOwnerUID"]);
                        designInfo.parentAuthorName = (string)designData["ParentOwnerName"];
                        designInfo.parentLanguageCode = (string)designData["ParentLanguageCode"];
                    }
                }
                else
                    designInfo.parentUID = String.Empty;
            }

            // skipTitle is false only when the author is not 0, not the current user, and is the
            // default user id. Example: current user 12 and default 1, so an author of 1 gives
            // false and an author of 7 gives true.
            bool skipTitle = false;
            if (designInfo.authorID == 0
            ||  designInfo.authorID == SocialManager.Instance.m_nUserID
            ||  designInfo.authorID != SocialManager.Instance.m_nDefaultUserID)
                skipTitle = true;
            // The server title is applied when skipTitle is false, when the design is new, or when
            // the data isn't loaded and the titles already match. Only this path marks the design
            // synced.
            if (skipTitle == false || isNew == true || (designInfo.isDataLoaded == false && designInfo.title == (string)designData["DisplayName"]))
            {
                designInfo.isSynced = true;
                designInfo.title = (string)designData["DisplayName"];
            }
            // Image URLs are filled only while empty, so a URL already known is kept, and new ones
            // get the .jpg rewrite.
            if (designInfo.snapshotUrl == string.Empty)
            {
                designInfo.snapshotUrl = (string)designData["PictureUrl"];
                designInfo.snapshotUrl = designInfo.snapshotUrl.Replace(".png", ".jpg");
            }
            if (designInfo.thumbnailUrl == string.Empty)
            {
                designInfo.thumbnailUrl = (string)designData["ThumbnailUrl"];
                designInfo.thumbnailUrl = designInfo.thumbnailUrl.Replace(".png", ".jpg");
            }

            // Counts, description, language and cost are overwritten on every parse.
            designInfo.likes = int.Parse((string)designData["Likes"]);
            designInfo.views = int.Parse((string)designData["ViewCount"]);
            designInfo.comments = int.Parse((string)designData["Comments"]);
            designInfo.description = (string)designData["Description"];
            designInfo.languageCode = (string)designData["language_code"];
            designInfo.cost = int.Parse((string)designData["cost"]);

            if (designData.ContainsKey("IsLikedByMe"))
                designInfo.isLikedByMe = (string)designData["IsLikedByMe"] != "0";

            if (designData.ContainsKey("following"))
                designInfo.following = (string)designData["following"] != "0";

            if (designData.ContainsKey("follower_count"))
                designInfo.followers = int.Parse((string)designData["follower_count"]);

            if (designData.ContainsKey("IsFavorited"))
                designInfo.isFavorited = (string)designData["IsFavorited"] != "0";

            // A row without IsShared counts as shared.
            if (designData.ContainsKey("IsShared"))
                designInfo.isShared = (string)designData["IsShared"] == "t";
            else
                designInfo.isShared = true;

            if (designData.ContainsKey("IsCustomisable"))
                designInfo.isCustomisable = (string)designData["IsCustomisable"] == "t";

            if (designData.ContainsKey("winner_status"))
                designInfo.competitionStatus = (string)designData["winner_status"];

            if (designData.ContainsKey("hot_score"))
                designInfo.hotScore = DateTime.Parse((string)designData["hot_score"]);
                
            // Packed deck colors, read as in PreviewDesignReply.
            if (SocialManager.Instance.application == EnuApplication.Pictodeck && designData.ContainsKey("ColorWheels"))
            {
                designInfo.colorWheels = ColorPicker.IntToColor((int)designData["ColorWheels"]);
                designInfo.colorBearings = ColorPicker.IntToColor((int)designData["ColorBearings"]);
                designInfo.colorTrucks = ColorPicker.IntToColor((int)designData["ColorTrucks"]);
                designInfo.colorBushings = ColorPicker.IntToColor((int)designData["ColorBushings"]);
                designInfo.colorBase = ColorPicker.IntToColor((int)designData["ColorBase"]);
            }
            if (designData.ContainsKey("DesignTags") && designData["DesignTags"] != null)
            {
                Dictionary<string, object>[] aTags = (Dictionary<string, object>[])designData["DesignTags"];
                ExtractDesignTags(designInfo, aTags);
            }
            if (designData.ContainsKey("DesignPhotos"))
            {
                Dictionary<string, object>[] aPhotos = (Dictionary<string, object>[])designData["DesignPhotos"];
                foreach (Dictionary<string, object> aPhotoData in aPhotos)
                {
                    int photoUID = int.Parse((string)aPhotoData["DesignPhotoUID"]);
                    int userUID = int.Parse((string)aPhotoData["UserUID"]);
                    string photoUrl = (string)aPhotoData["PhotoUrl"];
                    string thumbnailUrl = (string)aPhotoData["ThumbnailUrl"];
                    bool isAccepted = (string)aPhotoData["IsAccepted"] == "t";

                    PhotoInfo photoInfo = new PhotoInfo(photoUID, userUID, photoUrl, thumbnailUrl, isAccepted);
                    designInfo.photoList.Add(photoInfo);

                    // Photos are added to the open gallery item only for the design currently
                    // selected.
                    if (DesignManager.Instance.selectedDesign == designInfo)
                    {
                        SelectedGalleryItem.Instance.AddPhotoGalleryItem(photoInfo);
                    }
                }
            }

            // Each parsed design is saved as metadata, whether it is new or updated.
            designInfo.SaveMetadata();

            matchingLevels.Add(designInfo);
        }

        return matchingLevels;
    }

    //--------------------------------------------------
    private void GetAdditionalDesignInfoReply(Dictionary<string, object> aData)
    {
        // Adds tags, photos, parent, competition status and social flags to owned designs only.
        // Each is then marked isAllDataLoaded, saved, and refreshed in the browser items and the
        // open detail view.
        if ((int)aData["result"] != 0)
        {
            Dictionary<string, object>[] aDesigns = (Dictionary<string, object>[])aData["designs"];

            foreach (Dictionary<string, object> designData in aDesigns)
            {
                string designUid = (string)designData["DesignUID"];
                // Only designs in ownedDesigns are looked up; rows for other designs are ignored.
                DesignInfo designInfo = DesignManager.Instance.GetDesignInfoFromList(DesignManager.Instance.ownedDesigns, designUid);

                if (designInfo != null)
                {
                    if (designData.ContainsKey("DesignTags") && designData["DesignTags"] != null)
                    {
                        Dictionary<string, object>[] aTags = (Dictionary<string, object>[])designData["DesignTags"];
                        ExtractDesignTags(designInfo, aTags);
                    }

                    if (designData.ContainsKey("DesignPhotos"))
                    {
                        Dictionary<string, object>[] aPhotos = (Dictionary<string, object>[])designData["DesignPhotos"];
                        foreach (Dictionary<string, object> aPhotoData in aPhotos)
                        {
                            int photoUID = int.Parse((string)aPhotoData["DesignPhotoUID"]);
                            int userUID = int.Parse((string)aPhotoData["UserUID"]);
                            string photoUrl = (string)aPhotoData["PhotoUrl"];
                            string thumbnailUrl = (string)aPhotoData["ThumbnailUrl"];
                            bool isAccepted = (string)aPhotoData["IsAccepted"] == "t";

                            PhotoInfo photoInfo = new PhotoInfo(photoUID, userUID, photoUrl, thumbnailUrl, isAccepted);
                            designInfo.photoList.Add(photoInfo);

                            if (DesignManager.Instance.selectedDesign == designInfo)
                            {
                                SelectedGalleryItem.Instance.AddPhotoGalleryItem(photoInfo);
                            }
                        }
                    }

                    if ((string)designData["ParentUID"] != string.Empty)
                    {
                        designInfo.parentUID = (string)designData["ParentUID"];
                        if (designInfo.parentUID != "00000000-0000-0000-0000-000000000000" && designData.ContainsKey("ParentDisplayName"))
                        {
                            designInfo.parentTitle = (string)designData["ParentDisplayName"];
                            designInfo.parentAuthorID = int.Parse((string)designData["ParentOwnerUID"]);
                            designInfo.parentAuthorName = (string)designData["ParentOwnerName"];
                            designInfo.parentLanguageCode = (string)designData["ParentLanguageCode"];
                        }
                    }

                    if (designData.ContainsKey("winner_status"))
                        designInfo.competitionStatus = (string)designData["winner_status"];

                    if (designData.ContainsKey("follower_count"))
                        designInfo.followers = int.Parse((string)designData["follower_count"]);
                    if (designData.ContainsKey("IsLikedByMe"))
                        designInfo.isLikedByMe = (string)designData["IsLikedByMe"] != "0";
                    if (designData.ContainsKey("following"))
                        designInfo.following = (string)designData["following"] != "0";
                    if (designData.ContainsKey("IsFavorited"))
                        designInfo.isFavorited = (string)designData["IsFavorited"] != "0";

                    // Marks the design as fully loaded before the views below are refreshed.
                    designInfo.isAllDataLoaded = true;
                    designInfo.SaveMetadata();

                    //find level info display and update
                    foreach (Transform t in DesignManager.Instance.wrapContent.transform)
                    {
                        // Each wrapped gallery item is checked, and the ones showing this design
                        // redraw their info.
                        BrowserItemClick bi = t.GetComponent<BrowserItemClick>();
                        if (bi.designInfo != null && bi.designInfo.globalUID == designUid)
                        {
                            bi.RefreshDesignInfo(true);
                        }
                    }
                    if (SelectedGalleryItem.Instance.gameObject.activeSelf)
                    {
                        if (DesignManager.Instance.selectedDesign.globalUID == designUid)
                        {
                            SelectedGalleryItem.Instance.UpdateInfo();
                        }
                    }

                }
            }
        }
    }

    //--------------------------------------------------
    IEnumerator GetOwnedDesignsReply(Dictionary<string, object> aData)
    {
        //if we're loading at the same time as the designs are getting synced, wait for the syncing to complete so we don't overwrite with old data.
        while(MakerAssets.Instance.isLoadingLocalDesigns)
        {
            // Waits a frame at a time until local designs finish loading.
            yield return null;
        }
        // Stays false on failure unless the server reports no designs, which counts as retrieved.
        bool ownedDesignsRetrieved = false;
        if ((int)aData["result"] != 0)
        {
            Dictionary<string, object>[] aDesigns = (Dictionary<string, object>[])aData["designs"];

            List<DesignInfo> ownedDesigns = ParseDesigns(aDesigns, true);
            DesignManager.Instance.AddOwnedDesigns(ownedDesigns);
            
            ownedDesignsRetrieved = true;

        }
        else
        {
            // An empty design list is a failed result carrying no_designs, and it still counts as
            // retrieved.
            if(aData.ContainsKey("no_designs"))
            {
                ownedDesignsRetrieved = true;
            }
            // A popup appears only for timeouts; other failures are silent.
            if (aData.ContainsKey("timeout"))
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle23"), lm.GetTextValue("PopupContent14"), lm.GetTextValue("ButtonOk"), null);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Failed getting My Designs", "There was a problem retrieving your designs from the network.", "OK", null);
                }
            }
        }

        // Runs on every outcome: it pushes unsynced local designs, loads the hero, and ends the
        // waiting state that OnConnectionGained checks.
        SyncLocalToServerDesign();
        StartCoroutine(UserSettings.Instance.LoadHero(ownedDesignsRetrieved));
        isWaitingForOwnedDesigns = false;
    }

    //--------------------------------------------------
    IEnumerator GetMatchingLevelsReply(Dictionary<string, object> aData,                                       bool isSearchResult)
    {
        // Replies for galleries no longer shown are dropped. clientData must contain the current
        // gallery name, or start with "challenge" while the challenge gallery is open.
        string currentGalleryName = DesignManager.Instance.currentGallery != null ? DesignManager.Instance.currentGallery.name : String.Empty;
        if(aData.ContainsKey("clientData"))
        {
            string requestInfo = (string)aData["clientData"];
            // Matching uses Contains, so any clientData that includes the gallery name passes this
            // first check; the exact match comes later.
            if ((DesignManager.Instance.currentGallery != null && requestInfo.Contains(DesignManager.Instance.currentGallery.name)) || (requestInfo.StartsWith("challenge") && ChallengeManager.Instance.galleryRootObject.activeSelf))
            {
                List<DesignInfo> aMatchingDesigns = new List<DesignInfo>();
                // On a connection error parsing is skipped, but the search flag is still cleared
                // at the end.
                if (!aData.ContainsKey("connectionError"))
                {
                    while (MakerAssets.Instance.isLoadingLocalDesigns)
                    {
                        yield return null;
                    }
                    if ((int)aData["result"] != 0)
                    {
                        Dictionary<string, object>[] aDesigns = (Dictionary<string, object>[])aData["designs"];

                        aMatchingDesigns = ParseDesigns(aDesigns);
                    }
                    if (requestInfo.StartsWith("challenge"))
                    {
                        ChallengeManager.Instance.FillChallengeGallery(aMatchingDesigns);
                    }
                    else
                    {

                        string currentSearchOptions = Search.Instance.GetCurrentSearchOptions();
                        // Search results are added only when clientData is exactly the gallery
                        // name, a space and the current options, for example "G O" for gallery G
                        // with options O, and the reply has an offset.
                        if (requestInfo == currentGalleryName + " " + currentSearchOptions && aData.ContainsKey("offset"))
                        {
                            // The offset may arrive as a boxed int or as a string.
                            int offset = aData["offset"].GetType() == typeof(int) ? (int)aData["offset"] : int.Parse((string)aData["offset"]);
                            DesignManager.Instance.AddSearchResults(aMatchingDesigns, offset);
                            if (aData.ContainsKey("Date"))
                                Search.Instance.sCurrentSearchDate = DateTime.Parse((string)aData["Date"]);
                        }
                    }
                }
            }
        }

        // Always cleared, even for dropped or failed replies, so the next search can start.
        Search.Instance.isSearchRequestRunning = false;
    }

    //--------------------------------------------------
    private void GetDesignDataReply(Dictionary<string, object> aData)
    {
        // Loads the full design data into the cached DesignInfo and saves it. It then retries the
        // load in the requester when that object is active and no design mesh fetch is running.
        DesignManager.Instance.HideLoadingIndicator();
        
        if ((int)aData["result"] != 0)
        {
            string designUid = (string)aData["DesignUID"];
            DesignInfo designInfo = DesignManager.Instance.GetDesign(designUid);
            if (designInfo != null)
            {
                string encodedData = (string)aData["encode"];
                // Decoded and dispatched by design type, as in PreviewDesignReply.
                byte[] rawData = Convert.FromBase64String(encodedData);
                if (designInfo.designType == EnuDesignType.Doodler)
                    designInfo.DoodleFromByteArray(rawData);
                else if (designInfo.designType == EnuDesignType.Avatar)
                    designInfo.BoneInfoFromByteArray(rawData);
                else if(designInfo.designType == EnuDesignType.Hero)
                    designInfo.HeroDataFromByteArray(rawData);
                else
                    DesignInfo.ShapesFromByteArray(rawData, designInfo.shapeList);
                
                designInfo.isDataLoaded = true;
                designInfo.otherData = (string)aData["OtherData"];

                if (aData.ContainsKey("CameraData") && aData["CameraData"] != null)
                    designInfo.SetCameraData(Convert.FromBase64String((string)aData["CameraData"]));

                designInfo.appVersion = aData.ContainsKey("AppVersion") ? (string)aData["AppVersion"] : string.Empty;

                designInfo.Save();

                // receiver is the object that made the request. Unity's implicit bool check also
                // treats a destroyed object as false.
                GameObject receiver = aData["receiver"] as GameObject;
                if (receiver && receiver.activeSelf && !DesignManager.Instance.gettingMeshesForDesign)
                {
                    DesignManager.Instance.RetryLoadingDesign(receiver);
                }
            }
        }
        else
        {
            // On failure the server message is shown and the full-screen indicator hidden.
            LanguageManager lm = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle25"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();
        }
    }

    //--------------------------------------------------

    private void DeleteLevelReply(Dictionary<string, object> aData)
    {

        // Deletes locally on success and on server errors, but keeps the design after a connection
        // error so the delete can be sent again later.
        if (aData.ContainsKey("LevelUID"))
        {
            string levelUid = (string)aData["LevelUID"];
            DesignInfo designInfo = DesignManager.Instance.GetDesignInfoFromList(DesignManager.Instance.ownedDesigns, levelUid);

            if ((int)aData["result"] != 0)
                DesignManager.Instance.DeleteDesign(designInfo);
            else // If timeout, don't delete it locally
            {
                if (!aData.ContainsKey("connectionError"))
                {
                    DesignManager.Instance.DeleteDesign(designInfo);
                }
            }
        }
    }

    //--------------------------------------------------
    private void AddLevelReply(Dictionary<string, object> aData)
    {
        // On success: blocked designs are removed, other owned designs are marked synced and
        // saved, and the save icon shows.
        if ((int)aData["result"] != 0)
        {

            string designUid = (string)aData["DesignUID"];


            // A design the server reports as blocked is removed from the local owned list.
            if(aData.ContainsKey("blocked"))
            {
                DesignInfo di = DesignManager.Instance.GetDesignInfoFromList(DesignManager.Instance.ownedDesigns, designUid);
                DesignManager.Instance.DeleteDesign(di);
            }
            else if (DesignManager.Instance.ListContainsDesign(DesignManager.Instance.ownedDesigns, designUid))
            {
                DesignInfo designInfo = DesignManager.Instance.GetDesignInfoFromList(DesignManager.Instance.ownedDesigns, designUid);
                designInfo.isSynced = true;
                designInfo.SaveMetadata();

                // Save colors (in only colors were modified)
                if (SocialManager.Instance.application == EnuApplication.Pictodeck)
                {
                    // After a deck save, changed wheel or truck colors are sent in a separate
                    // request. The change flags are cleared first, so the next save does not send
                    // them again.
                    if (ShapeManager.Instance.wheelsColorPicker.hasAnyColorChanged
                        || ShapeManager.Instance.trucksColorPicker.hasAnyColorChanged)
                    {
                        ShapeManager.Instance.wheelsColorPicker.hasAnyColorChanged = false;
                        ShapeManager.Instance.trucksColorPicker.hasAnyColorChanged = false;
                        int colorWheels = ColorPicker.ColorToInt(designInfo.colorWheels);
                        int colorBearings = ColorPicker.ColorToInt(designInfo.colorBearings);
                        int colorTrucks = ColorPicker.ColorToInt(designInfo.colorTrucks);
                        int colorBushings = ColorPicker.ColorToInt(designInfo.colorBushings);
                        int colorBase = ColorPicker.ColorToInt(designInfo.colorBase);
                        SocialManager.Instance.UpdateModelColors(designInfo.globalUID, String.Empty,
                            colorWheels, colorBearings, colorTrucks, colorBushings, colorBase, Instance.gameObject);
                    }
                }
            }

            // The save icon shows for any successful add, blocked or not.
            if (ShapeManager.Instance != null)
                ShapeManager.Instance.ShowSaveIcon();
        }
        else if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            // Connection errors fail silently; other errors show a popup only under Maker3D.
            if (!aData.ContainsKey("connectionError"))
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle26"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            }
        }
    }

    //--------------------------------------------------
    private void SaveDesignReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            // Replies without a design id, or for a design that isn't cached, are ignored.
            if (!aData.ContainsKey("DesignUID"))
                return;

            string designUid = (string)aData["DesignUID"];
            DesignInfo designInfo = DesignManager.Instance.GetDesign(designUid);
            if (designInfo == null)
                return;

            designInfo.isSynced = true;
            designInfo.SaveMetadata();

            // Update title of design in picture competition
            if (Competition.Instance.currentUserSubmission != null && Competition.Instance.currentUserSubmission.designInfo != null
                && Competition.Instance.currentUserSubmission.designInfo.globalUID == designUid
            &&  aData.ContainsKey("title"))
            {
                // Also updates the title label of the user's competition entry when the saved
                // design is that entry and the reply carries a title.
                string title = (string)aData["title"];
                Competition.Instance.currentUserSubmission.labelTitle.text = title;
            }


            if (ShapeManager.Instance != null)
                ShapeManager.Instance.ShowSaveIcon();

            // After a successful save, meshes not yet on the server are queued for upload.
            CheckForUnsyncedMeshes();
        }
        else if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            if (!aData.ContainsKey("connectionError"))
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle27"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            }
        }
    }
    //--------------------------------------------------
    private void CheckForUnsyncedMeshes()
    {
        // Skips the scan while any AddMesh call is pending. Otherwise it uploads every mesh not
        // yet on the server.
        if (_addMeshCallsInProgress == 0)
        {
            // check if there are meshes that have to be synced to the server
            foreach (KeyValuePair<string, DataModelMesh> entry in MeshManager.Instance.Meshes)
            {
                // GearCustom and text meshes are never uploaded.
                if (!entry.Value.isOnServer && entry.Value.meshType != DataModel.MeshType.GearCustom && !entry.Value.isText) // add mesh
                {
                    Debug.Log("Adding unsynced mesh " + entry.Value.uniqueID);
                    AddMesh(entry.Value);
                }
            }
        }
    }

    //--------------------------------------------------
    private void AddDesignPhotoReply(Dictionary<string, object> aData)
    {
        // Works on the selected design, falling back to the id in the reply when nothing is
        // selected.
        DesignInfo data = DesignManager.Instance.selectedDesign;

        if (data == null && aData.ContainsKey("DesignUID"))
        {
            string designUID = (string)aData["DesignUID"];
            data = DesignManager.Instance.GetDesign(designUID);
        }

        if ((int)aData["result"] != 0)
        {

            if (data != null)
            {
                int photoUID = int.Parse((string)aData["DesignPhotoUID"]);
                int userUID = int.Parse((string)aData["UserUID"]);
                string photoUrl = (string)aData["PhotoUrl"];
                string thumbnailUrl = (string)aData["ThumbnailUrl"];
                PhotoInfo photoInfo = new PhotoInfo(photoUID, userUID, photoUrl, thumbnailUrl, false);
                data.photoList.Add(photoInfo);

                // When this is still the selected design, the uploaded texture becomes the
                // high-resolution image and a 128-pixel thumbnail is made from it, so the photo
                // need not be downloaded. The pending texture is then released.
                if (DesignManager.Instance.selectedDesign == data && data.currentPhotoTexture != null)
                {
                    data.CreateThumbnail(ref data.currentPhotoTexture, ref photoInfo.photoThumbnail, 128, false);
                    photoInfo.photoHiRes = data.currentPhotoTexture;
                    data.currentPhotoTexture = null;
                }

                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle28"), lm.GetTextValue("PopupContent15"), lm.GetTextValue("ButtonOk"), null);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Photo Submit", "Thanks for submitting a photo. You'll be able to see it on this design once it's been approved.", "OK", null);
                }
            }
        }
        else 
        {
            if (data != null)
            {
                // On failure the pending texture is dropped.
                data.currentPhotoTexture = null;
            }

            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {

                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle29"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Add Design Photo Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred.", "OK", null);
            }

        }
    }

    //--------------------------------------------------
    private void RemoveDesignPhotoReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            string designUID = (string)aData["DesignUID"];

            // Prefers the selected design and falls back to a lookup when a different design is
            // selected.
            DesignInfo data = DesignManager.Instance.selectedDesign;
            if (data == null || data.globalUID != designUID)
            {
                data = DesignManager.Instance.GetDesign(designUID);
            }

            if (data != null)
            {
                int photoUID = int.Parse((string)aData["DesignPhotoUID"]);

                for (int i = 0; i < data.photoList.Count; i++)
                {
                    if (data.photoList[i].photoUID == photoUID)
                    {
                        // Result 2 is handled as an error: the photo goes back into the open
                        // gallery and a popup shows the message. Any other non-zero result removes
                        // it from the list.
                        if ((int)aData["result"] == 2)
                        {
                            if (DesignManager.Instance.selectedDesign == data)
                            {
                                SelectedGalleryItem.Instance.AddPhotoGalleryItem(data.photoList[i]);
                            }


                            if (SocialManager.Instance.application == EnuApplication.Maker3D)
                            {
                                LanguageManager lm = LanguageManager.Instance;
                                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle30"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
                            }
                            else
                            {
                                PopupManager.Instance.ShowInfoPopup("Remove Design Photo Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred.", "OK", null);
                            }
                        }
                        else
                        {
                            data.photoList.RemoveAt(i);
                        }
                        break;
                    }
                }
            }
        }
        else 
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle30"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Remove Design Photo Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred.", "OK", null);
            }
        }
    }

    //--------------------------------------------------
    private void AcceptDesignPhotoReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            string designUID = (string)aData["DesignUID"];

            DesignInfo data = DesignManager.Instance.selectedDesign;
            if (data == null || data.globalUID != designUID)
            {
                data = DesignManager.Instance.GetDesign(designUID);
            }

            if (data != null)
            {
                int photoUID = int.Parse((string)aData["DesignPhotoUID"]);

                for (int i = 0; i < data.photoList.Count; i++)
                {
                    if (data.photoList[i].photoUID == photoUID)
                    {
                        // Results 2 and 3 are errors. Result 2 also removes the photo from the
                        // gallery and the list, and 3 turns the accept and remove buttons back on.
                        // Any other non-zero result marks the photo accepted.
                        if ((int)aData["result"] == 2 || (int)aData["result"] == 3)
                        {
                            if (DesignManager.Instance.selectedDesign == data)
                            {
                                // Scans gallery items from index 1 to Count - 2, skipping the
                                // first and last entries.
                                for (int k = 1; k < SelectedGalleryItem.Instance.galleryItems.Count - 1; k++)
                                {
                                    if (SelectedGalleryItem.Instance.galleryItems[k].photoInfo != null && SelectedGalleryItem.Instance.galleryItems[k].photoInfo.photoUID == photoUID)
                                    {
                                        if ((int)aData["result"] == 2)
                                        {
                                            SelectedGalleryItem.Instance.RemovePhotoGalleryItem(SelectedGalleryItem.Instance.galleryItems[k]);
                                        }
                                        else
                                        {
                                            SelectedGalleryItem.Instance.galleryItems[k].acceptButton.SetActive(true);
                                            SelectedGalleryItem.Instance.galleryItems[k].removeButton.SetActive(true);
                                        }
                                        break;
                                    }
                                }
                            }

                            if ((int)aData["result"] == 2)
                            {
                                data.photoList.RemoveAt(i);
                            }


                            if (SocialManager.Instance.application == EnuApplication.Maker3D)
                            {
                                LanguageManager lm = LanguageManager.Instance;
                                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle31"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
                            }
                            else
                            {
                                PopupManager.Instance.ShowInfoPopup("Accept Design Photo Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred.", "OK", null);
                            }
                        }
                        else
                        {
                            // Only the local flag changes; the gallery item is left as it is.
                            data.photoList[i].isAccepted = true;
                        }
                        break;
                    }
                }
            }
        }
        else 
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle31"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Accept Design Photo Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred.", "OK", null);
            }
        }
    }

    //--------------------------------------------------
    private void AddOrRemoveParentIdReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            Debug.Log("design succesfully updated parent information");
        }
        else
        {
            Debug.Log("error updating parent id on design");
        }
    }

    //--------------------------------------------------
    private void GetMoreDesignPhotosReply(Dictionary<string, object> aData)
    {
        string designUID = aData.ContainsKey("DesignUID") ? (string)aData["DesignUID"] : String.Empty;
        bool isCurrentDesign = false;

        // Hides the end-of-list indicator only when the reply is for the selected design.
        if (designUID != String.Empty && DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.globalUID == designUID)
        {
            SelectedGalleryItem.Instance.HideEndLoadingIndicator();
            isCurrentDesign = true;
        }

        if ((int)aData["result"] != 0)
        {
            // A success without a design id does nothing further.
            if (designUID == String.Empty)
                return;

            DesignInfo data = DesignManager.Instance.GetDesign(designUID);
            int addCount = 0;
            if (data != null && aData.ContainsKey("DesignPhotos"))
            {
                Dictionary<string, object>[] photos = (Dictionary<string, object>[])aData["DesignPhotos"];
                foreach (Dictionary<string, object> aPhotoData in photos)
                {
                    int photoUID = int.Parse((string)aPhotoData["DesignPhotoUID"]);
                    int userUID = int.Parse((string)aPhotoData["UserUID"]);
                    string photoUrl = (string)aPhotoData["PhotoUrl"];
                    string thumbnailUrl = (string)aPhotoData["ThumbnailUrl"];
                    bool isAccepted = (string)aPhotoData["IsAccepted"] == "t";
                    PhotoInfo photoInfo = new PhotoInfo(photoUID, userUID, photoUrl, thumbnailUrl, isAccepted);
                    data.photoList.Add(photoInfo);

                    if (isCurrentDesign)
                    {
                        SelectedGalleryItem.Instance.AddPhotoGalleryItem(photoInfo);
                        addCount++;
                    }
                }
            }

            if (isCurrentDesign)
            {
                // Reports a full page: with a limit of 10, receiving 10 photos sets true and
                // receiving 7 sets false.
                SelectedGalleryItem.Instance.lastSearchSucceed = (addCount >= SelectedGalleryItem.Instance.loadedPhotosLimit);
            }
        }
        else
        {
            // After a failure the flag is set to true for the selected design.
            if (isCurrentDesign)
                SelectedGalleryItem.Instance.lastSearchSucceed = true;

            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle32"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Get Design Photos Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred.", "OK", null);
            }
        }
    }
    #endregion

    #region design related

    //--------------------------------------------------
    private void SendForgetPasswordLinkReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                // Maker3D shows the message in a character speech bubble instead of a popup.
                MaskedMakers.Instance.SaySomething("boy", lm.GetTextValue("PopupContent16"), true);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Change Password Confirmation", "An email with further instructions has been sent to you.", "OK", null);
            }
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                // The error text prefers a localization key from msgKey, then the raw msg, then a
                // generic message.
                MaskedMakers.Instance.SaySomething("boy", aData.ContainsKey("msgKey") ? lm.GetTextValue((string)aData["msgKey"]) : aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), true);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Change Password Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred.", "OK", null);
            }
        }

        DesignManager.Instance.HideLoadingIndicator();
    }

    //--------------------------------------------------
    private void SendMessageReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle35"), lm.GetTextValue("PopupContent17"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Send Message Confirmation", "Your message has been sent.", "OK", null);
            }
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle36"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Send Message Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred.", "OK", null);
            }
        }
    }

    //--------------------------------------------------
    private void GetUserNameReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            // Only mesh items (type 0) are handled. The owner name is set when the mesh is cached,
            // its owner still matches, and the name is non-empty. A user id of -1 yields an empty
            // name.
            string itemUID = (string)aData["ItemUID"];
            int itemType = int.Parse((string)aData["ItemType"]);
            int userUID = int.Parse((string)aData["UserUID"]);
            // A user id of -1 means no name is read.
            string name = (userUID != -1) ? (string)aData["UserName"] : string.Empty;
            switch (itemType)
            {
                case 0:  // mesh
                {
                    DataModelMesh data = MeshManager.Instance.GetMeshData(itemUID);
                    if (data != null && data.ownerID == userUID && name != String.Empty)
                        data.SetOwnerName(name);
                    break;
                }
                case 1:  // design
                {
                    break;
                }
                default:
                    break;
            }
        }
    }

    //--------------------------------------------------
    private void ExportDesignToSTLReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            // Success consumes the pending in-app purchase through OpenIAB. When the reply names a
            // purchase token, only a matching purchase is consumed; otherwise any pending purchase
            // is.
            if(aData.ContainsKey("PurchaseToken"))
            {
                if (MakerAssets.Instance.lastPurchase.Token == (string)aData["PurchaseToken"])
                {
                    OpenIAB.consumeProduct(MakerAssets.Instance.lastPurchase);
                    MakerAssets.Instance.lastPurchase = null;
                }
            }
            else if(MakerAssets.Instance.lastPurchase != null)
            {
                OpenIAB.consumeProduct(MakerAssets.Instance.lastPurchase);
                MakerAssets.Instance.lastPurchase = null;
            }
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("DialogTitle12"), lm.GetTextValue("PopupContent18"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Export to STL", "The design is being exported. You should receive your STL by email in the next few minutes.", "OK", null);
            }
        }
        else
        {
            if (SocialManager.Instance.application == EnuApplication.Maker3D)
            {
                LanguageManager lm = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle16"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent19"), lm.GetTextValue("ButtonOk"), null);
            }
            else
            {
                PopupManager.Instance.ShowInfoPopup("Export to STL Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "An error occurred while adding the design to export queue.", "OK", null);
            }
        }
    }

    //--------------------------------------------------
    private void VerifyCodeReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            // A valid code enables every export flag, then stores school, categories and policies
            // and refreshes the licence UI.
            SocialManager.Instance.m_bCanExportKeychain = true;
            SocialManager.Instance.m_bCanExportAvatar = true;
            SocialManager.Instance.m_bCanExportDoodler = true;
            SocialManager.Instance.m_bCanExportBlocker = true;
            SocialManager.Instance.m_bCanExportToyDesigner = true;
            SocialManager.Instance.m_bCanExportGears = true;
            int schoolId = int.Parse((string)aData["CodeUID"]);
            string sSchoolName = (string)aData["CodeDescription"];
            int nCategoryId = int.Parse((string)aData["CategoryUID"]);

            // Category ids map to names, and Dictionary.Add throws if a reply repeats an id.
            Dictionary<int, string> categoryInfoDesigns = new Dictionary<int, string>();
            if (aData.ContainsKey("Categories"))
            {
                Dictionary<string, object>[] aCategory = (Dictionary<string, object>[])aData["Categories"];
                foreach (Dictionary<string, object> aCategoryData in aCategory)
                {
                    int nNewCatId = int.Parse((string)aCategoryData["CategoryUID"]);
                    string sNewCategoryName = (string)aCategoryData["CategoryName"];
                    categoryInfoDesigns.Add(nNewCatId, sNewCategoryName);
                }
            }

            // Set app type
            int nSharingPolicy = int.Parse((string)aData["SharingPolicy"]);
            if (nSharingPolicy >= 0 && nSharingPolicy <= Enum.GetNames(typeof(EnuPolicyScope)).Length)
                SocialManager.Instance.m_eSharingPolicy = (EnuPolicyScope)nSharingPolicy;
            else
                SocialManager.Instance.m_eSharingPolicy = EnuPolicyScope.Class;

            int nViewingPolicy = int.Parse((string)aData["ViewingPolicy"]);
            if (nViewingPolicy >= 0 && nViewingPolicy <= Enum.GetNames(typeof(EnuPolicyScope)).Length)
                SocialManager.Instance.m_eViewingPolicy = (EnuPolicyScope)nViewingPolicy;
            else
                SocialManager.Instance.m_eViewingPolicy = EnuPolicyScope.Class;

            // The licence section is refreshed wherever it is visible: in the current popup, on
            // the login screen, or in both.
            if(PopupManager.Instance.CurrentPopup != null && PopupManager.Instance.CurrentPopup.licenseInput != null) 
                PopupManager.Instance.CurrentPopup.UpdateLicenceSection();

            if(ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf) 
                LoginRegistationManagerNew.Instance.UpdateLicenceSection(ref categoryInfoDesigns, sSchoolName);

            UserSettings.Instance.UpdateCategoryList(ref categoryInfoDesigns);
            UserSettings.Instance.UpdateUserCategorySettings(schoolId, sSchoolName, nCategoryId);
            DesignManager.Instance.SetVisibleGallerySortButtons(SocialManager.Instance.m_eViewingPolicy);
        }
        else
        {
            // On failure only one loading indicator is hidden, chosen in order: popup, login
            // screen, then settings.
            if(PopupManager.Instance.CurrentPopup != null && PopupManager.Instance.CurrentPopup.licenseInput != null) 
                PopupManager.Instance.CurrentPopup.HideLicenceInputLoadingIndicator(false);
            else if(ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf) 
                LoginRegistationManagerNew.Instance.HideLicenceInputLoadingIndicator(false);
            else
                UserSettings.Instance.HideLicenceInputLoadingIndicator(false);
        }

           
    }

    //--------------------------------------------------
    private void SetCategoryReply(Dictionary<string, object> aData)
    {
        // Success stores the category and both policies, with the same fallback to Class as
        // SetStudentInfoReply. Failure shows an error, and the indicator is hidden in every case.
        if ((int)aData["result"] != 0)
        {
            int nCategory = int.Parse((string)aData["CategoryUID"]);

            // Set app type
            int nSharingPolicy = int.Parse((string)aData["SharingPolicy"]);
            if (nSharingPolicy >= 0 && nSharingPolicy <= Enum.GetNames(typeof(EnuPolicyScope)).Length)
                SocialManager.Instance.m_eSharingPolicy = (EnuPolicyScope)nSharingPolicy;
            else
                SocialManager.Instance.m_eSharingPolicy = EnuPolicyScope.Class;

            int nViewingPolicy = int.Parse((string)aData["ViewingPolicy"]);
            if (nViewingPolicy >= 0 && nViewingPolicy <= Enum.GetNames(typeof(EnuPolicyScope)).Length)
                SocialManager.Instance.m_eViewingPolicy = (EnuPolicyScope)nViewingPolicy;
            else
                SocialManager.Instance.m_eViewingPolicy = EnuPolicyScope.Class;

            UserSettings.Instance.UpdateUserCategorySettings(nCategory);
        }
        else if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            LanguageManager lm = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle39"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent22"), lm.GetTextValue("ButtonOk"), null);
        }
        else
        {
            PopupManager.Instance.ShowInfoPopup("Set Category Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "An error occurred while trying to change current category.", "OK", null);
        }
        DesignManager.Instance.HideLoadingIndicator();
    }

    //--------------------------------------------------
    private void ShareDesignReply(Dictionary<string, object> aData)
    {
        // Unknown designs are ignored. The shared state is read only on success, from the string
        // "True".
        string designUid = aData.ContainsKey("LevelUID") ? (string)aData["LevelUID"] : String.Empty;

        // Check if it's design in CurrentGallery
        DesignInfo designInfo = DesignManager.Instance.GetDesign(designUid);
        if (designInfo == null)
            return;

        if ((int)aData["result"] != 0)
        {
            // Update shared state
            designInfo.isShared = (string)aData["IsShared"] == "True";
        }

        // The request flag is cleared and change listeners are notified whatever the result.
        designInfo.isSharedRequestRunning = false;
        designInfo.OnDesignChanged();
    }

    //--------------------------------------------------
    private void ChangeLikeDesignReply(Dictionary<string, object> aData, bool bIsLiked)
    {
        // Only notifies listeners of the design; neither the reply nor bIsLiked changes any field
        // here.
        string designUid = aData.ContainsKey("DesignUID") ? (string)aData["DesignUID"] : string.Empty;

        // Check if it's design in CurrentGallery
        DesignInfo designInfo = DesignManager.Instance.GetDesign(designUid);
        if (designInfo == null)
            return;

        // Listeners are told the design changed whatever the result.
        designInfo.OnDesignChanged();
    }

    //--------------------------------------------------
    private void ChangeFavoritedLevelReply(Dictionary<string, object> aData, bool bIsFavorited)
    {
        string designUid = aData.ContainsKey("DesignUID") ? (string)aData["DesignUID"] : String.Empty;

        // Check if it's design in CurrentGallery
        DesignInfo designInfo = DesignManager.Instance.GetDesign(designUid);
        if (designInfo == null)
            return;

        // The favorite flag follows the request direction only on success.
        if ((int)aData["result"] != 0)
        {
            designInfo.isFavorited = bIsFavorited;
        }

        // The running flag clears on every outcome, and an open detail view redraws its buttons.
        designInfo.isFavoritedRequestRunning = false;
        if (SelectedGalleryItem.Instance.gameObject.activeSelf && designInfo == DesignManager.Instance.selectedDesign)
        {
            SelectedGalleryItem.Instance.RefreshSelectableButtons();
        }
    }

    //--------------------------------------------------
    private void DeleteCommentReply(Dictionary<string, object> aData)
    {
        // On success the local count drops and the comment is removed.
        if((int)aData["result"] == 0)
        {
            string commentId = aData.ContainsKey("comment_id") ? (string)aData["comment_id"] : "unknown";
            Debug.Log("There was an error deleting comment '" + commentId + "' from the server");
        }
        else
        {
            Debug.Log("comment successfully deleted... subtracting from local design comment count");
            string designUid = (string)aData["design_uid"];
            string comment_id = (string)aData["comment_id"];
            DesignInfo designInfo = DesignManager.Instance.GetDesign(designUid);
            
            if (designInfo != null)
            {
                // The count drops only when the comment is still in the local list, so a repeated
                // reply does not decrement twice.
                Comment.CommentData cData = designInfo.commentList.Where(s => s.id == int.Parse(comment_id)).SingleOrDefault();
               if(cData != null)
               {
                    designInfo.comments--;
                    designInfo.RemoveComment(int.Parse(comment_id));
                    SelectedGalleryItem.Instance.commentList.UpdateCountLabel();
               }
            }


        }
    }

    //--------------------------------------------------
    private void UpdateCommentReply(Dictionary<string, object> aData)
    {
        // comment_id is read before the result check, so every reply must carry it.
        string commentID = (string)aData["comment_id"];


        if ((int) aData["result"] == 0)
        {
            Debug.Log("There was an error updating comment '" + commentID + "' on the server");
        }
        else
        {
            int comment_id = int.Parse((string)aData["comment_id"]);
            string updated_text = (string)aData["updated_text"];
            string design_id = (string)aData["design_id"];
            DesignInfo designInfo = DesignManager.Instance.GetDesign(design_id);
            
            // The design is saved again for each matching comment.
            foreach (Comment.CommentData cData in designInfo.commentList)
            {
                if (cData.id == comment_id)
                {
                    cData.text = updated_text;
                    
                    designInfo.Save();
                }
            }

            Debug.Log("comment " + comment_id + " has been updated to " + updated_text);
        }
    }

    //--------------------------------------------------
    private void GetCommentsReply(Dictionary<string, object> aData, bool bAddingNew)
    {

        // Merges server comments into the design's list and refreshes the open view.
        if ((int)aData["result"] != 0)
        {
            string designUid = aData.ContainsKey("DesignUID") ? (string)aData["DesignUID"] : String.Empty;

            DesignInfo designInfo = DesignManager.Instance.GetDesign(designUid);

            if (designInfo == null)
                return;

            Dictionary<string, object>[] aComments = (Dictionary<string, object>[])aData["comments"];

            List<Comment.CommentData> newCommentList = new List<Comment.CommentData>();
            // Sorting by likes is the default; a matched local placeholder turns it off.
            bool shouldSortByLikes = true;
            if (designInfo != null)
            {
                foreach (Dictionary<string, object> commentData in aComments)
                {
                    int nCommentID = int.Parse((string)commentData["CommentUID"]);
                    int nUserID = int.Parse((string)commentData["UserUID"]);
                    string sUserName = (string)commentData["UserName"];
                    string sUserPictureUrl = (string)commentData["PictureUrl"];
                    string sText = (string)commentData["Text"];
                    DateTime dCommentDate = DateTime.Parse((string)commentData["Date"]);
                    int nLikes = int.Parse((string)commentData["Likes"]);
                    int nDislikes = int.Parse((string)commentData["Dislikes"]);
                    short nMyRate = short.Parse((string)commentData["MyRate"]);

                    string languageCode = commentData.ContainsKey("language_code") ? (string)commentData["language_code"] : String.Empty;

                    // A missing parent_id gives -1.
                    int parentId = commentData.ContainsKey("parent_id") ? int.Parse((string)commentData["parent_id"]) : -1;
                    // When adding, a local placeholder with id <= 0, from the same user and with
                    // the same text, takes the server's id and fields. Sorting is then skipped so
                    // the new comment keeps its place.
                    if (bAddingNew)
                    {
                        Comment.CommentData existingClientComment = designInfo.commentList.Where(s => s.id <= 0 && s.userId == nUserID && s.text == sText).SingleOrDefault();
                        if (existingClientComment != null)
                        {
                            existingClientComment.id = nCommentID;
                            existingClientComment.userId = nUserID;
                            existingClientComment.userName = sUserName;
                            existingClientComment.userPictureUrl = sUserPictureUrl;
                            existingClientComment.date = dCommentDate;
                            existingClientComment.likes = nLikes;
                            existingClientComment.dislikes = nDislikes;
                            existingClientComment.myRate = nMyRate;
                            existingClientComment.languageCode = languageCode;
                            existingClientComment.parentId = parentId;
                            shouldSortByLikes = false;
                        }
                    }

                    //check if any comments already exist with this currentcommentId. If so, do not add
                    bool already_exists = false;
                    // Comments whose id is already present are skipped, including the placeholder
                    // just updated above.
                    Comment.CommentData existingComment = designInfo.commentList.Where(s => s.id == nCommentID).SingleOrDefault();
                    if (existingComment != null)
                        already_exists = true;

                    if (!already_exists)
                    {
                        Comment.CommentData newComment = new Comment.CommentData(nCommentID, sText, nUserID, sUserName, sUserPictureUrl, dCommentDate, nLikes, nDislikes, nMyRate, languageCode);

                        // parentId is set only when positive.
                        if (parentId > 0)
                            newComment.parentId = parentId;

                        newCommentList.Add(newComment);
                    }
                }

                if (shouldSortByLikes)
                {
                    // New comments are sorted by likes, most first, and then appended after the
                    // existing ones.
                    newCommentList.Sort(delegate(Comment.CommentData a, Comment.CommentData b){ return b.likes.CompareTo(a.likes); });
                }

                // The new ones go after the existing ones, so earlier pages keep their order.
                designInfo.commentList.AddRange(newCommentList);
            }

            // OnCommentListChanged fires only when sorting happened, that is when no placeholder
            // matched.
            if (shouldSortByLikes)
                designInfo.OnCommentListChanged();

            if (SelectedGalleryItem.Instance.gameObject.activeSelf && DesignManager.Instance.selectedDesign.globalUID == designUid)
            {
                SelectedGalleryItem.Instance.ShowTopComment();
            }


        }
        else
        {
            if(SelectedGalleryItem.Instance && SelectedGalleryItem.Instance.commentList)
                SelectedGalleryItem.Instance.commentList.HideLoadingIndicator();
            // A popup appears only for a failed add; a failed fetch just hides the indicator.
            if (bAddingNew)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle41"), lm.GetTextValue("ConnectionErrorTryAgain"), lm.GetTextValue("ButtonOk"), null);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Add Comment Error", "Please check your internet connection and try again.", "OK", null);
                }
            }
        }
    }

    //--------------------------------------------------
    private void RateCommentReply(Dictionary<string, object> aData)
    {
        string designUid = aData.ContainsKey("DesignUID") ? (string)aData["DesignUID"] : string.Empty;

        DesignInfo designInfo = DesignManager.Instance.GetDesign(designUid);
        if (designInfo == null)
            return;

        int nCommentID = int.Parse((string)aData["CommentUID"]);

        Comment.CommentData comment = designInfo.commentList.Find(delegate(Comment.CommentData m) { return m.id == nCommentID; });
        if (comment == null)
            return;
    }

    //--------------------------------------------------
    /// <summary>
    /// The deck variant's order options: the lists of widths, shipments, trucks and wheels, each item a name and a price.
    /// An open order panel shows them.
    /// </summary>
    private void GetBuyOptionsReply(Dictionary<string, object> aData)
    {
        // All four arrays are replaced together, then an open order panel rebuilds its lists.
        if ((int)aData["result"] != 0)
        {
            deckPrices = (Dictionary<string, object>[])aData["deckPrices"];
            shipmentPrices = (Dictionary<string, object>[])aData["shipmentPrices"];
            truckPrices = (Dictionary<string, object>[])aData["truckPrices"];
            wheelPrices = (Dictionary<string, object>[])aData["wheelPrices"];
            if (BuyOptions.Instance != null)
                BuyOptions.Instance.RefreshLists();
        }
    }

    //------------------------------------------------------------------

    private void PurchaseDesignReply(Dictionary<string, object> aData)
    {
        // On success the owned-design list is requested again, so the purchased copy arrives
        // through GetOwnedDesignsReply.
        if ((int)aData["result"] != 0)
        {
            string designUid = (string)aData["newUID"];
            string originalDesignUid = (string)aData["originalUID"];

            //purchase successful, so update the lists
            SocialManager.Instance.GetOwnedDesigns(gameObject);
        }
    }

    //------------------------------------------------------------------
    private IEnumerator GetUsersActiveChallengesReply(Dictionary<string, object> aData)
    {
        // Waits until the start scene's references exist before touching ChallengeManager.
        while(ReferenceManagerStart.Instance == null)
        {
            yield return null;
        }

        string method = (string)aData["request_type"];

        // One handler serves both lists, and the request name decides which wait flag clears.
        if (method == "GetUsersCompletedChallenges")
        {
            Instance.isFetchingCompletedChallenges = false;
            ChallengeManager.Instance.hasSearchedCompletedChallenges = true;
        }
        else
            isWaitingForChallenges = false;

        if ((int)aData["result"] != 0)
        {
            if (aData.ContainsKey("challenges"))
            {
                Dictionary<string, object>[] challenges = (Dictionary<string, object>[])aData["challenges"];
                foreach (Dictionary<string, object> challengedata in challenges)
                {
                    int id = int.Parse((string)challengedata["id"]);
                    string title = (string)challengedata["title"];
                    string description = (string)challengedata["description"];
                    string subTitle = (string)challengedata["sub_title"];
                    int module = int.Parse((string)challengedata["module"]);
                    int reward_type = int.Parse((string)challengedata["reward_type"]);
                    
                    string reward_value = (string)challengedata["reward_value"];
                    string design_id = (string)challengedata["design_id"];
                    string status = (string)challengedata["status"];
                    // Both lists feed AddChallenge, and each challenge's status keeps them apart.
                    ChallengeManager.Instance.AddChallenge(id, title, subTitle, description, module, reward_type, reward_value, design_id, status);
                }
            }
            // Rebuilds the visible challenge list only when its tab matches the list just
            // received.
            if (method == "GetUsersActiveChallenges")
            {
                if (ChallengeManager.Instance.rootObject.activeInHierarchy && ChallengeManager.Instance.CurrentTab == "active")
                    ChallengeManager.Instance.CreateChallenges();
            }
            else if (ChallengeManager.Instance.rootObject.activeInHierarchy && ChallengeManager.Instance.CurrentTab == "complete")
                ChallengeManager.Instance.CreateChallenges();
        }
        else
        {
            // On failure, whatever tab is open is rebuilt.
            if (ChallengeManager.Instance.rootObject.activeInHierarchy)
                ChallengeManager.Instance.CreateChallenges();
        }
    }
    #endregion

    #region mesh handling
    //--------------------------------------------------
    private void AddMeshReply(Dictionary<string, object> aData)
    {
        // On success the mesh is marked as on the server and its metadata saved.
        if ((int)aData["result"] != 0)
        {
            string meshUid = (string)aData["MeshUID"];
            
            DataModelMesh data = MeshManager.Instance.GetMeshData(meshUid);
            data.isOnServer = true;
            data.SaveMetadata(false);
        }
        // The pending count drops on any result, so a failed upload does not keep
        // CheckForUnsyncedMeshes waiting.
        _addMeshCallsInProgress--;
    }

    //--------------------------------------------------
    private void EditMeshReply(Dictionary<string, object> aData)
    {
        // On success the importer is told the mesh was edited.
        if ((int)aData["result"] != 0)
        {
            string meshUid = (string)aData["MeshUID"];
            MeshImporter.Instance.MeshEdited(meshUid);
        }
    }

    //--------------------------------------------------
    private void DeleteMeshReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            // Removes the four local files for the mesh: .msh, .mshmeta, .png and _lrg.png. A file
            // that is already missing is skipped.
            string meshUid = (string)aData["MeshUID"];
            
            FileInfo file = new FileInfo(MakerAssets.PATH_MESHES + meshUid + ".msh");
            if (file.Exists)
                file.Delete();
            
            file = new FileInfo(MakerAssets.PATH_MESHES + meshUid + ".mshmeta");
            if (file.Exists)
                file.Delete();
            
            file = new FileInfo(MakerAssets.PATH_MESHES + meshUid + ".png");
            if (file.Exists)
                file.Delete();
            
            file = new FileInfo(MakerAssets.PATH_MESHES + meshUid + "_lrg.png");
            if (file.Exists)
                file.Delete();
        }
    }

    //--------------------------------------------------
    private void GetMeshDataReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            // If the importer panel is waiting on this mesh, the mesh is built from the reply when
            // unknown, or made current when cached.
            string meshUid = (string)aData["MeshUID"];
            DataModelMesh data = MeshManager.Instance.GetMeshData(meshUid);
            // Only an open importer that waits on this id takes this path.
            if (MeshImporter.Instance.panel.activeSelf && MeshImporter.Instance.IsWaitingOnMesh(meshUid))
            {
                if (data == null)
                {
					data = MeshImporter.Instance.DataModelMeshFromData(meshUid, aData);
                }
                else
                {
                    MeshImporter.Instance.CurrentMesh = data;
                }
            }
            if (data != null)
            {
                // Geometry is decoded from base64 and the modification date converted from UTC to
                // local time. The mesh is then saved and change listeners are told.
                string encodedData = (string)aData["encode"];
                byte[] rawData = Convert.FromBase64String(encodedData);
                data.DoDeserializeBase(rawData);
                DateTime mls = DateTime.Parse((string)aData["ModificationDate"]);
                data.modificationDate = DateTime.SpecifyKind(mls, DateTimeKind.Utc).ToLocalTime();
                data.Save(true, true, false, false);
                data.OnMeshChanged();
                // When the editor was waiting to place this mesh: voxel designs capture it into
                // the world; toy designer replaces the shape at a selected, occupied attachment
                // point; other designs add and select it at the origin. shapeToAdd is then
                // cleared.
                if (ShapeManager.Instance.shapeToAdd == meshUid && ShapeManager.Instance.GetDesign() != null)
                {
                    if(ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel)
                    {
                        StartCoroutine(World.Instance.AddCapture(data));
                    }
                    else
                    {
                        if(ShapeManager.Instance.GetDesign().designType == EnuDesignType.ToyDesigner && ShapeManager.Instance.selectedAttachmentPoint != null && ShapeManager.Instance.ShapeAtPosition(ShapeManager.Instance.selectedAttachmentPoint.transform.position) != null)
                        {
                            ShapeManager.Instance.ReplaceShape(meshUid);
                        }
                        else
                        {
                            ShapeManager.Instance.AddAndSelectShape(Vector3.zero, meshUid, true, ShapeManager.Instance.shouldStackOnOtherShapes);
                        }
                    }
                    ShapeManager.Instance.shapeToAdd = string.Empty;
                }
            }
        }
        else if (SocialManager.Instance.application == EnuApplication.Maker3D)
        {
            LanguageManager lm = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle50"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent11"), lm.GetTextValue("ButtonOk"), null);
        }
        else
        {
            PopupManager.Instance.ShowInfoPopup("Get Shape Data Error", aData.ContainsKey("msg") ? (string)aData["msg"] : "Unknown error has occurred.", "OK", null);
        }

        // The requester receives OnMeshDataReceived on every outcome, success or error, if it is
        // still active.
        GameObject aReceiver = aData["receiver"] as GameObject;
        if (aReceiver && aReceiver.activeSelf)
        {
            aReceiver.SendMessage("OnMeshDataReceived", SendMessageOptions.DontRequireReceiver);
        }
    }
    //--------------------------------------------------

    public void ExtractDesignTags(DesignInfo designInfo, Dictionary<string, object>[] aTags)
    {
        // Adds tags not already present, matched by text and user. A null user_id becomes -1.
        foreach (Dictionary<string, object> aTagData in aTags)
        {
            int tagUserID = -1;
            if (aTagData["user_id"] != null)
            {
                tagUserID = int.Parse((string)aTagData["user_id"]);
            }
            string tagName = (string)aTagData["TagText"];

            bool tagExists = false;

            foreach (DataModel.DataModelTag tag in designInfo.tagDatas)
            {
                if (tag.text == tagName && tagUserID == tag.userID)
                {
                    tagExists = true;
                    break;
                }
            }

            if (!tagExists)
            {
                DataModel.DataModelTag tag = new DataModel.DataModelTag();
                tag.text = tagName;
                tag.userID = tagUserID;
                // Language comes from the culture currently loaded, not from the reply.
                tag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
                designInfo.tagDatas.Add(tag);
            }

           
        }
    }

    //--------------------------------------------------

    public void ExtractMeshTags(DataModelMesh dataModelMesh, Dictionary<string, object>[] aTags)
    {
        // Unlike design tags, user_id and language_code are optional here.
        foreach (Dictionary<string, object> aTagData in aTags)
        {
            int userId = -1;
            if (aTagData.ContainsKey("user_id") && aTagData["user_id"] != null)
            {
                userId = int.Parse((string)aTagData["user_id"]);
            }

            // Language defaults to en-GB, and a tag that already exists gets its language updated.
            string tagLanguageCode = "en-GB";
            if (aTagData.ContainsKey("language_code") && aTagData["language_code"] != null)
            {
                tagLanguageCode = (string)aTagData["language_code"];
            }

            string tagName = (string)aTagData["TagText"];

            bool tagExists = false;

            foreach (DataModel.DataModelTag tag in dataModelMesh.tagDatas)
            {
                if (tag.text == tagName && userId == tag.userID)
                {
                    tagExists = true;
                    tag.languageCode = tagLanguageCode;
                    break;
                }
            }

            if (!tagExists)
            {
                DataModel.DataModelTag tag = new DataModel.DataModelTag();
                tag.text = tagName;
                tag.userID = userId;
                tag.languageCode = tagLanguageCode;
                dataModelMesh.tagDatas.Add(tag);
            }
        }
    }

    /// <summary>
    /// Converts only the group of the first queued entry. Every entry with that groupId is
    /// deserialized, flagged for drawers, saved, registered and marked complete. The group id is
    /// then queued for Update to finish.
    /// </summary>
    void ProcessMeshes()
    {
        string thisGUID = null;
        foreach (ConvertableDataModelMesh cdm in meshesToConvert)
        {
            if (thisGUID == null)
            {
                thisGUID = cdm.groupId;
            }
            if (cdm.groupId != thisGUID)
                continue;
            byte[] rawData = Convert.FromBase64String(cdm.bufferString);
            cdm.dataModelMesh.DoDeserializeBase(rawData);
            // Drawer flags are applied only for entries fetched as missing drawer meshes.
            if (cdm.bMissingMeshesInDrawer)
            {
                if (meshInDrawerIDs.Contains(cdm.dataModelMesh.uniqueID))
                    cdm.dataModelMesh.isInDrawer = true;

                if (meshInToyDesignerDrawerIDs.Contains(cdm.dataModelMesh.uniqueID))
                    cdm.dataModelMesh.isInToyDesignerDrawer = true;

                if (meshInVoxelDrawerIDs.Contains(cdm.dataModelMesh.uniqueID))
                    cdm.dataModelMesh.isInVoxelDrawer = true;
            }
            cdm.dataModelMesh.Save(true, true, false, false);
            if(cdm.dataModelMesh.meshType == DataModel.MeshType.Model && cdm.bMissingMeshesInDrawer)
            {
                // On low-memory devices, imported models drop their base data after saving.
                if (PerfManager.Instance.IsLowMemoryDevice())
                {
                    cdm.dataModelMesh.ClearBaseData();
                }
            }
            MeshManager.Instance.AddMeshData(cdm.dataModelMesh);
            cdm.complete = true;
            
        }
        // Queued once per call, after the whole group has been marked complete.
        meshGroupsReadyToProcess.Add(thisGUID);
    }

    //--------------------------------------------------
    private void GetMeshTopDesignsAndRelatedReply(Dictionary<string, object> aData)
    {
        // On success, fills the top-design slots and the related meshes for the current selection.
        if ((int)aData["result"] != 0)
        {
            bool isCategory = false;
            // Stale replies are dropped: the target mesh, pack or internal category must match
            // what the shape explorer has selected now. Pack and category targets set isCategory.
            if(aData.ContainsKey("targetMeshId"))
            {
                string targetMeshId = (string)aData["targetMeshId"];
                if(targetMeshId != ShapeExplorer.Instance.SelectedMeshId)
                {
                    return;
                }
            }
            else if(aData.ContainsKey("targetPackId"))
            {
                isCategory = true;
                int targetPackId = int.Parse((string)aData["targetPackId"]);
                if(targetPackId != ShapeExplorer.Instance.SelectedPackId)
                {
                    return;
                }
            }
            else if(aData.ContainsKey("targetInternalCategory"))
            {
                isCategory = true;
                string targetInternalCategory = (string)aData["targetInternalCategory"];
                if(targetInternalCategory != ShapeExplorer.Instance.SelectedPackCategory)
                {
                    return;
                }
            }

            int i = 0;
            if (aData.ContainsKey("topDesigns"))
            {
                Dictionary<string, object>[] aDesigns = (Dictionary<string, object>[])aData["topDesigns"];
                List<DesignInfo> topDesigns = ParseDesigns(aDesigns);
                
                foreach (DesignInfo designInfo in topDesigns)
                {
                    ShapeExplorer.Instance.SetTopDesign(i, designInfo, isCategory);
                    i++;
                }
            }
            // Unused top-design slots are cleared; for example, 2 designs with 4 slots sets slots
            // 2 and 3 to null.
            if(i < ShapeExplorer.Instance.shapeInfoTopDesigns.Length)
            {
                for(int j = i; j < ShapeExplorer.Instance.shapeInfoTopDesigns.Length; j++)
                {
                    ShapeExplorer.Instance.SetTopDesign(j, null, isCategory);
                }
            }

            // Related meshes go through the basic mesh info parser. Without them, every related
            // slot shows no results.
            if (aData.ContainsKey("relatedMeshes"))
            {
                GetBasicMeshInfoReply(aData);
            }
            else
            {
                for (int j = 0; j < ShapeExplorer.Instance.onDragShapeRelatedMeshes.Length; j++)
                {
                    ShapeExplorer.Instance.onDragShapeRelatedMeshes[j].noResultObject.SetActive(true);
                }
            }
        }
    }
        
    //--------------------------------------------------
    private void GetBasicMeshInfoReply(Dictionary<string, object> aData)
    {
        // Parses mesh rows for many request types. Each method picks where its rows live and which
        // drawer list it resets.
        string method = (string)aData["request_type"];
        if (method == "GetShapePacks")
        {
            ShapeExplorer.Instance.packsLoading = false;
        }
        if ((int)aData["result"] != 0)
        {
            Dictionary<string, object>[] aMeshes = null;
            Dictionary<string, object>[] aShapePacks = null;
            // Collects hero mesh ids for this reply only.
            List<string> heroMeshIds = new List<string>();

            if (method == "GetMeshInfoForCategory")
            {
                Dictionary<string, object> meshesFound = (Dictionary<string, object>)aData["meshesFound"];
                aMeshes = (Dictionary<string, object>[])meshesFound["meshes"];

                // The drawer list is reset, so only this category's meshes remain in it.
                meshInDrawerIDs.Clear();
            }
            else if (method == "GetMeshInfoForVoxelCategory")
            {
                Dictionary<string, object> meshesFound = (Dictionary<string, object>)aData["meshesFound"];
                aMeshes = (Dictionary<string, object>[])meshesFound["meshes"];
                meshInVoxelDrawerIDs.Clear();
            }
            else if(method == "GetMeshInfoForHeroCategory")
            {
                Dictionary<string, object> meshesFound = (Dictionary<string, object>)aData["meshesFound"];
                aMeshes = (Dictionary<string, object>[])meshesFound["meshes"];
            }
            else if (method == "GetShapePacks")
            {
                aShapePacks = (Dictionary<string, object>[])aData["shapePacks"];
                // The meshes of all shape packs are flattened into one array, in pack order.
                List<Dictionary<string, object>> combinedMeshes = new List<Dictionary<string, object>>();

                foreach (Dictionary<string, object> shapePack in aShapePacks)
                {
                    Dictionary<string, object> meshesFound = (Dictionary<string, object>)shapePack["meshes"];
                    Dictionary<string, object>[] packMeshes = (Dictionary<string, object>[])meshesFound["meshes"];
                    foreach(Dictionary<string, object> pack in packMeshes)
                    {
                        combinedMeshes.Add(pack);
                    }
                }
                aMeshes = combinedMeshes.ToArray();
            }
            else if(method == "GetMeshTopDesignsAndRelated")
            {
                Dictionary<string, object> relatedMeshes = (Dictionary<string, object>)aData["relatedMeshes"];
                if(relatedMeshes.ContainsKey("meshes"))
                    aMeshes = (Dictionary<string, object>[])relatedMeshes["meshes"];
                else
                    aMeshes = new Dictionary<string, object>[0];
            }
            else if (method == "GetMeshInfoOnLogin")
            {
                // The login time is stored as a string. The drawer lists are then rebuilt from
                // cached meshes in the current shaper or voxel category before the server rows are
                // merged in.
                PlayerPrefs.SetString("LastMeshInfoUpdateForCurrentUser", System.DateTime.Now.ToString());
                meshInDrawerIDs.Clear();
                meshInVoxelDrawerIDs.Clear();
                foreach(KeyValuePair<string,DataModelMesh> kvp in MeshManager.Instance.Meshes)
                {
                    DataModelMesh mesh = kvp.Value;
                    if(mesh.category == UserSettings.Instance.currentCategory)
                    {
                        meshInDrawerIDs.Add(mesh.uniqueID);
                    }
                    else if(mesh.category == UserSettings.Instance.currentCategoryVoxel)
                    {
                        meshInVoxelDrawerIDs.Add(mesh.uniqueID);
                    }
                    // Logs the category and drawer id of one particular mesh id.
                    if(mesh.uniqueID == "4c0306b0-5506-407f-bfc0-c8d7451cccf2")
                    {
                        Debug.Log("my mesh category " + mesh.category + " id " + mesh.drawerID);
                    }
                }
                // Login rows are optional; with none, only the cached rebuild above applies.
                if (aData.ContainsKey("meshes"))
                {
                    aMeshes = (Dictionary<string, object>[])aData["meshes"];
                }
            }
            else if (aData.ContainsKey("meshes"))
            {
                aMeshes = (Dictionary<string, object>[])aData["meshes"];
            }

            if (aMeshes != null)
            {
                foreach (Dictionary<string, object> meshData in aMeshes)
                {
                    string meshUid = (string)meshData["MeshUID"];
                    
                    DateTime md = DateTime.Parse((string)meshData["ModificationDate"]);
                    md = DateTime.SpecifyKind(md, DateTimeKind.Utc).ToLocalTime();

                    DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);
                    if (mesh == null)
                    {
                        // Unknown meshes are created and registered before their fields are
                        // filled.
                        mesh = new DataModelMesh();
                        mesh.uniqueID = meshUid;
                        MeshManager.Instance.AddMeshData(mesh);
                    }

                    mesh.meshName = (string)meshData["DisplayName"];
                    // A missing localised_name falls back to DisplayName with underscores as
                    // spaces, so "red_cube" becomes "red cube".
                    if (meshData.ContainsKey("localised_name"))
                      mesh.localisedName = (string)meshData["localised_name"];
                    else
                      mesh.localisedName = mesh.meshName.Replace('_', ' ');
                    if(meshData.ContainsKey("localised_description"))
                        mesh.localisedDescription = (string)meshData["localised_description"];
                    else
                        mesh.localisedDescription = (string)meshData["description"];
                    // type defaults to Cube when the key is missing.
                    mesh.meshType = meshData.ContainsKey("type") ? (DataModel.MeshType)int.Parse((string)meshData["type"]) : DataModel.MeshType.Cube;
                    mesh.pictureUrl = meshData.ContainsKey("picture_url") ? (string)meshData["picture_url"] : string.Empty;
                    mesh.largePictureUrl = meshData.ContainsKey("large_picture_url") ? (string)meshData["large_picture_url"] : string.Empty;
                    mesh.languageCode = meshData.ContainsKey("language_code") ? (string)meshData["language_code"] : string.Empty;
                    mesh.ownerID = int.Parse((string)meshData["OwnerUID"]);
                    mesh.isPublic = (string)meshData["IsPublic"] == "t";
                    mesh.useCount = int.Parse((string)meshData["UseCount"]);
                    mesh.modificationDate = md;
                    mesh.source_link = (string)meshData["source_link"];
					mesh.unlocked = (string)meshData["unlocked"] == "t";
					mesh.cost = int.Parse ((string)meshData["cost"]);
                    if (meshData.ContainsKey("category"))
                    {
                        mesh.category = (string)meshData["category"];
                    }
                    // Lucky-dip rarity comes from the reply itself; for other requests it comes
                    // from the row.
                    if (method == "GetMeshForLuckyDip")
                    {
                        if(aData.ContainsKey("rarity"))
                        {
                            mesh.rarity = (string)aData["rarity"];
                        }
                        
                    }
                    else if(meshData.ContainsKey("rarity"))
                    {
                        mesh.rarity = (string)meshData["rarity"];
                    }
					// Tags are rebuilt from PopularTags and MyTags, and duplicates by text and
					// user are merged.
					mesh.tagDatas.Clear ();

                    if (meshData.ContainsKey("PopularTags"))
                    {
                        Dictionary<string, object>[] aTags = (Dictionary<string, object>[])meshData["PopularTags"];
                        ExtractMeshTags(mesh, aTags);
                    }

                    if (meshData.ContainsKey("MyTags"))
                    {
                        Dictionary<string, object>[] aTags = (Dictionary<string, object>[])meshData["MyTags"];
                        ExtractMeshTags(mesh, aTags);
                    }
                   
                    // The owner name is empty when ownerID is -1, or when the key is missing or
                    // null.
                    mesh.ownerName = mesh.ownerID != -1 && meshData.ContainsKey("OwnerName") ? (string)meshData["OwnerName"] : string.Empty;
                    if (mesh.ownerName == null)
                    {
                        mesh.ownerName = string.Empty;
                    }

                    // Set once a drawer takes the mesh, so the later checks skip it.
                    bool isInKnownDrawer = false;
                    // At login, only meshes in the current voxel category join the voxel drawer;
                    // every other request places any voxel mesh there.
                    if(method != "GetMeshInfoOnLogin" || mesh.category == UserSettings.Instance.currentCategoryVoxel)
                    {
                        if (mesh.meshType == DataModel.MeshType.VoxelMesh)
                        {
                            if (!meshInVoxelDrawerIDs.Contains(meshUid))
                            {
                                meshInVoxelDrawerIDs.Add(meshUid);
                                
                            }
                            mesh.isInVoxelDrawer = true;
                            
                            // The drawer id comes from vmd_id, with 0 when empty.
                            string rd = (string)meshData["vmd_id"];
                            if (rd != null && rd != string.Empty)
                                mesh.drawerID = int.Parse((string)meshData["vmd_id"]);
                            else
                                mesh.drawerID = 0;
                            isInKnownDrawer = true;
                        }
                    }
                    // Model and Cube meshes go to the shaper drawer under the same login rule,
                    // taking their drawer id from md_id.
                    if (!isInKnownDrawer && (method != "GetMeshInfoOnLogin" || mesh.category == UserSettings.Instance.currentCategory))
                    {
                        if (mesh.meshType == DataModel.MeshType.Model || mesh.meshType == DataModel.MeshType.Cube)
                        {
                            mesh.isInDrawer = true;
                            string rd = (string)meshData["md_id"];
                            if (rd != null && rd != string.Empty)
                                mesh.drawerID = int.Parse((string)meshData["md_id"]);
                            else
                                mesh.drawerID = 0;
                            if (!meshInDrawerIDs.Contains(meshUid))
                                meshInDrawerIDs.Add(meshUid);
                            isInKnownDrawer = true;
                        }
                    }

                    // Hero meshes are any type whose enum name contains "Hero". They go to this
                    // reply's hero list, with their drawer id from hmd_id.
                    if(!isInKnownDrawer && mesh.meshType.ToString().Contains("Hero"))
                    {
                        string rd = (string)meshData["hmd_id"];
                        if (rd != null && rd != string.Empty)
                            mesh.drawerID = int.Parse((string)meshData["hmd_id"]);
                        else
                            mesh.drawerID = 0;

                        if (!heroMeshIds.Contains(meshUid))
                            heroMeshIds.Add(meshUid);
                    }

                    // Fixed toy designer membership applies to every request type.
                    if(meshInToyDesignerDrawerIDs.Contains(meshUid))
                    {
                        mesh.isInToyDesignerDrawer = true;
                    }

                    // Metadata is saved before the lucky-dip handling below.
                    mesh.SaveMetadata(false);
                    //only handle the lucky dip case (where the assets were locked)
                    if(method == "GetMeshForLuckyDip")
                    {
                        // Lucky dip unlocks the mesh locally and stamps the current time as its
                        // modification date.
                        if (!mesh.unlocked)
                        {
                            mesh.unlocked = true;
                            DateTime mls = DateTime.UtcNow;
                            mesh.modificationDate = DateTime.SpecifyKind(mls, DateTimeKind.Utc).ToLocalTime();
                            mesh.SaveMetadata(false);
                        }
                        // A pending challenge reward is shown only while the reward panel is open;
                        // otherwise the mesh counts as a lucky-dip award.
                        if(ChallengeManager.Instance.awaitingMeshReward)
                        {
                            if(CompleteStepsHandler.Instance.standardRewardPanel.activeSelf)
                            {
                                ChallengeManager.Instance.RewardResponseReceived();
                                ChallengeManager.Instance.ShowMeshReward(mesh);
                            }
                        }
                        else
                        {
                            ShapeExplorer.Instance.AwardLuckyDip(mesh);
                        }

                        // noUnlocksLeft shows the out-of-order sign, swings it if the lucky-dip
                        // panel is visible, and flags the type that ran out.
                        if(aData.ContainsKey("noUnlocksLeft"))
                        {
                            ShapeExplorer.Instance.outOfOrderSign.SetActive(true);
                            if (ShapeExplorer.Instance.VisibleRightPanel == "luckyDip")
                            {
                                ShapeExplorer.Instance.SwingSign();
                            }
                            if (mesh.meshType == DataModel.MeshType.VoxelMesh)
                            {
                                ShapeExplorer.Instance.userHasNoBlockerUnlocksLeft = true;
                            }
                            else if(mesh.meshType.ToString().Contains("Hero"))
                            {
                                ShapeExplorer.Instance.userHasNoHeroUnlocksLeft = true;
                            }
                            else
                            {
                                ShapeExplorer.Instance.userHasNoShaperUnlocksLeft = true;
                            }
                        }

                    }
                    //if mesh is in edit then load mesh info
					else if(MeshImporter.Instance.IsWaitingOnMesh(meshUid))
					{
						// A mesh the importer waits on is shown there with its metadata.
						MeshImporter.Instance.CurrentMesh = mesh;
						MeshImporter.Instance.ShowMeshMetaData();
					}
                }
            }
            
            
            // Login finalisation is skipped if the user has logged out meanwhile.
            if (method == "GetMeshInfoOnLogin")
            {
                if (!isLoggedIn)
                {
                    // Exception: user already logged out
                    return;
                }
                
                // Sorted by ComparerMeshOrder: higher drawerID first, and by use count when both
                // ids are 0.
                HandleSocialEvents.ComparerMeshOrder comparer = new HandleSocialEvents.ComparerMeshOrder();
                meshInDrawerIDs.Sort(comparer);
                meshInVoxelDrawerIDs.Sort(comparer);
                string category = UserSettings.Instance.currentCategory;
                if (meshInCategoriesIds.ContainsKey(category))
                    meshInCategoriesIds.Remove(category);
                // A copy is stored, so later changes to meshInDrawerIDs don't alter the snapshot.
                meshInCategoriesIds.Add(category, new List<string>(meshInDrawerIDs));
                ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Shaper, category);
                category = UserSettings.Instance.currentCategoryVoxel;
                if (meshInVoxelCategoriesIds.ContainsKey(category))
                    meshInVoxelCategoriesIds.Remove(category);
                meshInVoxelCategoriesIds.Add(category, new List<string>(meshInVoxelDrawerIDs));
                ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Voxel, category);
                if (isWaitingForMeshes)
                {
                    isWaitingForMeshes = false;
                }
                // Drawers are populated once, if the editor is open.
                if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
                {
                    if(!PopulateAssets.Instance.hasPopulatedDrawers)
                        PopulateAssets.Instance.PopulateShapes();
                }

                // The server hash of owned meshes lets MeshManager decide whether a sync is
                // needed.
                if(aData.ContainsKey("OwnedMeshesHash"))
                {
                    string hash = (string)aData["OwnedMeshesHash"];
                    MeshManager.Instance.CheckMeshSyncRequired(hash);
                }
            }
            else if (method == "GetMeshInfoForCategory")
            {
                // The category snapshot is replaced and the pack refilled. Drawers are repopulated
                // only for the current category.
                string cat = (string)aData["category"];
                if (meshInCategoriesIds.ContainsKey(cat))
                    meshInCategoriesIds.Remove(cat);
                meshInCategoriesIds.Add(cat, new List<string>(meshInDrawerIDs));
                ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Shaper, (string)aData["category"]);
                // isFromShapeExplorer tells PopulateShapes where the request came from.
                bool isFromShapeExplorer = aData.ContainsKey("shapeExplorer");
                if (UserSettings.Instance.currentCategory == (string)aData["category"])
                {
                    
                    PopulateAssets.Instance.PopulateShapes(isFromShapeExplorer, EnuDesignType.Shaper);
                }
            }
            else if (method == "GetMeshInfoForVoxelCategory")
            {
                string cat = (string)aData["category"];
                if (meshInVoxelCategoriesIds.ContainsKey(cat))
                    meshInVoxelCategoriesIds.Remove(cat);
                meshInVoxelCategoriesIds.Add(cat, new List<string>(meshInVoxelDrawerIDs));
                ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Voxel, (string)aData["category"]);
                bool isFromShapeExplorer = aData.ContainsKey("shapeExplorer");
                if (UserSettings.Instance.currentCategoryVoxel == (string)aData["category"])
                {

                    PopulateAssets.Instance.PopulateShapes(isFromShapeExplorer, EnuDesignType.Voxel);
                }
            }
            else if (method == "GetMeshInfoForHeroCategory")
            {
                // Hero categories take the ids collected in this reply.
                string cat = (string)aData["category"];
                if (meshInHeroCategoriesIds.ContainsKey(cat))
                    meshInHeroCategoriesIds.Remove(cat);
                meshInHeroCategoriesIds.Add(cat, new List<string>(heroMeshIds));
                ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Hero, (string)aData["category"]);
            }
            else if(method == "GetShapePacks")
            {
                // Packs are regenerated using the sort button currently selected.
                ShapeExplorer.Instance.GenerateShapePacks(ShapeExplorer.Instance._selectedSortButton);
            }
            else if (method == "GetMeshTopDesignsAndRelated")
            {
                // Related-mesh slots are filled in order, and any extra slots show no results.
                for (int j = 0; j < ShapeExplorer.Instance.onDragShapeRelatedMeshes.Length; j++)
                {
                    OnDragShape onDrag = ShapeExplorer.Instance.onDragShapeRelatedMeshes[j];
                    if(j < aMeshes.Length)
                    {
                        string meshId = (string)aMeshes[j]["MeshUID"];
                        DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshId);

                        UITexture iconTexture = onDrag.iconTexture;
                            
                        // Gear meshes use fixed icons chosen by whether their name contains
                        // "involute" or "custom".
                        if (mesh.meshType == DataModel.MeshType.GearCustom)
                        {
                            if (mesh.meshName.Contains("involute"))
                            {
                                iconTexture.mainTexture = PopulateAssets.Instance.involuteGearIcon;
                            }
                            else if (mesh.meshName.Contains("custom"))
                            {
                                iconTexture.mainTexture = PopulateAssets.Instance.customGearIcon;
                            }
                        }
                        else
                        {
                            // Other meshes subscribe to texture changes before the icon is set.
                            mesh.onTextureChangedE += onDrag.OnTextureChanged;
                            iconTexture.mainTexture = mesh.GetTexture();
                            
                            // With no texture loaded, one download starts, with .jpg appended when
                            // missing. The running flag keeps duplicate downloads from starting.
                            if (iconTexture.mainTexture == null && !string.IsNullOrEmpty(mesh.pictureUrl) && !mesh.isTextureRequestRunning)
                            {
                                mesh.isTextureRequestRunning = true;
                                if(!mesh.pictureUrl.EndsWith(".jpg"))
                                {
                                    mesh.pictureUrl = mesh.pictureUrl + ".jpg";
                                }
                                 StartCoroutine(SocialManager.Instance.LoadMeshTextureWWW(mesh.pictureUrl, mesh.uniqueID, iconTexture));
                            }
                        }

                        onDrag.inShapeExplorer = true;
                        onDrag.SetMeshInfo(MeshManager.Instance.GetMeshData(meshId));
                        onDrag.noResultObject.SetActive(false);
                    }
                    else
                    {
                        onDrag.noResultObject.SetActive(true);
                    }
                }
            }
        }
        else
        {
            // A failed category fetch drops the category from the user's list, and the current
            // category falls back to the first internal one.
            if (method == "GetMeshInfoForCategory")
            {
                if (aData.ContainsKey("category"))
                {
                    string cat = (string)aData["category"];
                    if (UserSettings.Instance.currentCategory == cat)
                        UserSettings.Instance.currentCategory = UserSettings.Instance.internalCategories[0];
                    if (UserSettings.Instance.userCategories.Contains(cat))
                        UserSettings.Instance.userCategories.Remove(cat);
                    if (meshInCategoriesIds.ContainsKey(cat))
                        meshInCategoriesIds.Remove(cat);
                    if (ShapePanelManager.Instance != null)
                        ShapePanelManager.Instance.RefreshUserCategories();
                }
            }
            else if (method == "GetMeshInfoForVoxelCategory" && aData.ContainsKey("category"))
            {
                string cat = (string)aData["category"];
                // An empty _mine voxel category is kept and shown as no results instead of being
                // removed.
                if(cat == "_mine")
                {
                    if (!meshInVoxelCategoriesIds.ContainsKey(cat))
                        meshInVoxelCategoriesIds.Add(cat, new List<string>());
                    if(aData.ContainsKey("shapeExplorer"))
                    {
                        ShapeExplorer.Instance.FillPackMeshes(EnuDesignType.Voxel, cat);
                    }
                    else if(UserSettings.Instance.currentCategoryVoxel == cat)
                    {
                        if(VoxelPanelManager.Instance != null)
                        {
                            VoxelPanelManager.Instance.shapesLoadingIndicator.SetActive(false);
                            VoxelPanelManager.Instance.noResultsObject.SetActive(true);
                        }
                    }
                }
                else
                {
                    // Other failed voxel categories fall back to the first internal voxel category
                    // and are removed.
                    if (UserSettings.Instance.currentCategoryVoxel == cat)
                        UserSettings.Instance.currentCategoryVoxel = UserSettings.Instance.internalCategoriesVoxel[0];
                    if (UserSettings.Instance.userCategoriesVoxel.Contains(cat))
                        UserSettings.Instance.userCategoriesVoxel.Remove(cat);
                    if (meshInVoxelCategoriesIds.ContainsKey(cat))
                        meshInVoxelCategoriesIds.Remove(cat);
                    if (VoxelPanelManager.Instance != null)
                        VoxelPanelManager.Instance.RefreshUserCategories();
                }
            }
        }
    }

    /// <summary>
    /// For meshes the server lacks, base data is loaded if needed and the mesh saved with its last
    /// flag set.
    /// </summary>
    private void GetMeshesToSyncReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            if(aData.ContainsKey("MissingMeshesOnServer"))
            {
                string[] missingDrawerMeshes = (string[])aData["MissingMeshesOnServer"];
                foreach (string meshId in missingDrawerMeshes)
                {
                    DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshId);
                    // A mesh whose base data still fails to load is skipped.
                    if (!mesh.isBaseDataLoaded)
                    {
                        mesh.GetBaseData(true);
                    }
                    if(mesh.isBaseDataLoaded)
                    {
                        mesh.Save(false, false, false, true);
                    }
                }
            }
        }
    }

    //--------------------------------------------------
    IEnumerator GetMissingMeshesReply(Dictionary<string, object> aData)
    {
        // Waits for the start scene only under Maker3D.
        while (SocialManager.Instance.application == EnuApplication.Maker3D && ReferenceManagerStart.Instance == null)
        {
            yield return null;
        }
        if ((int)aData["result"] != 0)
        {
            string designUID = (string)aData["DesignUID"];
            // isDesign is true when DesignUID is empty, and only then is the missing-shapes popup
            // suppressed.
            bool isDesign = designUID == string.Empty;
            bool useMultiThreading = false;

            // Set from the not_all key of each reply.
            moreMissingMeshes = aData.ContainsKey("not_all");
            // Each reply gets a new group GUID, mapped to its requester.
            string groupGUID = SocialManager.Instance.GenerateGUID();

            GameObject aReceiver = aData["receiver"] as GameObject;

            // Dictionary.Add would throw on a repeated GUID.
            receiversByGroupId.Add(groupGUID, aReceiver);

            // The rows only update or create mesh metadata. Geometry is fetched per id afterwards
            // through GetMeshFile.
            Dictionary<string, object>[] aMeshes = aData.ContainsKey("meshes") ? (Dictionary<string, object>[])aData["meshes"] : new Dictionary<string, object>[0];
            List<string> packMeshIds = new List<string>();
            
            foreach (Dictionary<string, object> meshData in aMeshes)
            {
                string meshUid = (string)meshData["MeshUID"];
                packMeshIds.Add(meshUid);
                DateTime md = DateTime.Parse((string)meshData["ModificationDate"]);
                md = DateTime.SpecifyKind(md, DateTimeKind.Utc).ToLocalTime();

                DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);
                if(mesh == null)
                {
                    mesh = new DataModelMesh();
                }
                mesh.uniqueID = meshUid;
                mesh.meshName = (string)meshData["DisplayName"];
                if (meshData.ContainsKey("localised_name"))
                    mesh.localisedName = (string)meshData["localised_name"];
                else
                    mesh.localisedName = mesh.meshName.Replace('_', ' ');
                if(meshData.ContainsKey("localised_description"))
                    mesh.localisedDescription = (string)meshData["localised_description"];
                else
                  mesh.localisedDescription = (string)meshData["description"];
                mesh.meshType = meshData.ContainsKey("type") ? (DataModel.MeshType)int.Parse((string)meshData["type"]) : DataModel.MeshType.Cube;
                mesh.pictureUrl = meshData.ContainsKey("picture_url") ? (string)meshData["picture_url"] : string.Empty;
                mesh.largePictureUrl = meshData.ContainsKey("large_picture_url") ? (string)meshData["large_picture_url"] : string.Empty;
                mesh.languageCode = meshData.ContainsKey("language_code") ? (string)meshData["language_code"] : string.Empty;
                mesh.ownerID = int.Parse((string)meshData["OwnerUID"]);
                mesh.isPublic = (string)meshData["IsPublic"] == "t";
                mesh.useCount = int.Parse((string)meshData["UseCount"]);
                mesh.modificationDate = md;
                mesh.source_link = (string)meshData["source_link"];
                MeshManager.Instance.AddMeshData(mesh);
                mesh.ownerName = mesh.ownerID != -1 && meshData.ContainsKey("OwnerName") ? (string)meshData["OwnerName"] : string.Empty;
                if (mesh.ownerName == null)
                {
                    mesh.ownerName = string.Empty;
                }
            }

            // useMultiThreading is a local set to false, so the else branch is the one that runs.
            if (useMultiThreading)
            {
                Thread t = new Thread(new ThreadStart(ProcessMeshes));
                t.Start();
            }
            else
            {
            // The missing-shapes popup shows when the reply lists missingMeshes, the design id is
            // not empty, and the image maker is not running.
            if (!isDesign && aData.ContainsKey("missingMeshes") && !SocialManager.Instance.isImageMaker)
            {
                if (SocialManager.Instance.application == EnuApplication.Maker3D)
                {
                    LanguageManager lm = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle42"), lm.GetTextValue("PopupContent27"), lm.GetTextValue("ButtonOk"), null);
                }
                else
                {
                    PopupManager.Instance.ShowInfoPopup("Getting Data Error", "Unfortunately some shapes were missing and could not be obtained from the server", "OK", null);
                }
            }

            // When OnMeshesReceived lets the design proceed, indicators hide, and each listed
            // geometry file is requested with gettingMeshesForDesign set.
            if (ShapeManager.Instance != null && ShapeManager.Instance.OnMeshesReceived(designUID))
            {
                DesignManager.Instance.HideLoadingIndicator();
                ShapeManager.Instance.HideLoadingIndicator();
                SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();

                // With no ids to fetch, the design finishes loading at once.
                if (packMeshIds.Count > 0)
                {
                    DesignManager.Instance.gettingMeshesForDesign = true;
                    foreach (string mid in packMeshIds)
                    {
                        SocialManager.Instance.GetMeshFile(mid);
                    }
                }
                else
                {
                    if (SocialManager.Instance.isImageMaker)
                    {
                        ProductCreator.Instance.FinishLoadingDesign();
                    }
                    else
                    {
                        DesignManager.Instance.FinishLoadingDesign();
                    }
                }
            }
            }
        }
        else if (SocialManager.Instance.isImageMaker)
        {
            // On failure the image maker skips the design.
            ProductCreator.Instance.SkipCurrentDesign("GetMissingMeshes", aData.ContainsKey("msg") ? (string)aData["msg"] : "unknown");
        }
        else
        {
            // Otherwise an error shows, indicators hide and loading finishes anyway, so the design
            // opens without those meshes.
            LanguageManager lm = LanguageManager.Instance;
            PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle42"), aData.ContainsKey("msg") ? (string)aData["msg"] : lm.GetTextValue("PopupContent30"), lm.GetTextValue("ButtonOk"), null);

            DesignManager.Instance.HideLoadingIndicator();
            ShapeManager.Instance.HideLoadingIndicator();
            SelectedGalleryItem.Instance.HideFullScreenLoadingIndicator();

            if (SocialManager.Instance.isImageMaker)
            {
                ProductCreator.Instance.FinishLoadingDesign();
            }
            else
            {
                DesignManager.Instance.FinishLoadingDesign();
            }
        }
    }

    //--------------------------------------------------
    private void GetMatchingMeshesReply(Dictionary<string, object> aData)
    {
        // Ignored unless the shape explorer is waiting for a search.
        if (ShapeExplorer.Instance != null && ShapeExplorer.Instance.awaitingSearch != string.Empty)
        {
            List<DataModelMesh> matchingMeshes = new List<DataModelMesh>();
            int nResultsCount = 0;
            if ((int)aData["result"] != 0)
            {
                if (aData.ContainsKey("searchTerms"))
                {
                    string searchTerm = (string)aData["searchTerms"];
                    // When searchTerms is present, it must match the pending search and the cards
                    // panel must be visible.
                    if (ShapeExplorer.Instance.awaitingSearch != searchTerm || !ShapeExplorer.Instance.cardsPanel.activeInHierarchy)
                        return;
                }

                Dictionary<string, object>[] aMeshes = (Dictionary<string, object>[])aData["meshes"];
                nResultsCount = aMeshes.Length;
                foreach (Dictionary<string, object> meshData in aMeshes)
                {
                    string meshUid = (string)meshData["MeshUID"];
                    
                    DateTime md = DateTime.Parse((string)meshData["ModificationDate"]);
                    md = DateTime.SpecifyKind(md, DateTimeKind.Utc).ToLocalTime();

                    DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);
                    // New meshes get full metadata; cached ones update only tags, category, unlock
                    // state, public flag, use count and possibly the name.
                    if (mesh == null)
                    {
                        mesh = new DataModelMesh();
                        mesh.uniqueID = meshUid;
                        mesh.meshName = (string)meshData["DisplayName"];
                        if (meshData.ContainsKey("localisedName"))
                          mesh.localisedName = (string)meshData["localisedName"];
                        else
                          mesh.localisedName = mesh.meshName.Replace('_', ' ');
                        mesh.meshType = meshData.ContainsKey("type") ? (DataModel.MeshType)int.Parse((string)meshData["type"]) : DataModel.MeshType.Cube;
                        mesh.pictureUrl = meshData.ContainsKey("picture_url") ? (string)meshData["picture_url"] : string.Empty;
                        mesh.largePictureUrl = meshData.ContainsKey("large_picture_url") ? (string)meshData["large_picture_url"] : string.Empty;
                        mesh.languageCode = meshData.ContainsKey("language_code") ? (string)meshData["language_code"] : string.Empty;
                        mesh.ownerID = int.Parse((string)meshData["OwnerUID"]);
                        mesh.isPublic = (string)meshData["IsPublic"] == "t";
                        mesh.useCount = int.Parse((string)meshData["UseCount"]);
                        mesh.modificationDate = md;
                        mesh.source_link = (string)meshData["source_link"];
                        mesh.cost = int.Parse((string)meshData["cost"]);
                        mesh.localisedDescription = (string)meshData["description"];
						mesh.unlocked = (string)meshData["unlocked"] == "t";
						mesh.category = (string)meshData["category"];
                        if (meshData.ContainsKey("PopularTags"))
                        {
                            Dictionary<string, object>[] tags = (Dictionary<string, object>[])meshData["PopularTags"];
                            ExtractMeshTags(mesh, tags);
                       
                        }

                        if (meshData.ContainsKey("MyTags"))
                        {
                            Dictionary<string, object>[] tags = (Dictionary<string, object>[])meshData["MyTags"];
                            ExtractMeshTags(mesh, tags);
                        }

                        MeshManager.Instance.AddMeshData(mesh);
                    }
                    else//only fully handle this mesh if we have it on the device already
                    {
                        // Tags merge into the existing list, matched by text and user.
                        if (meshData.ContainsKey("PopularTags"))
                        {
                            Dictionary<string, object>[] tags = (Dictionary<string, object>[])meshData["PopularTags"];
                            ExtractMeshTags(mesh, tags);

                        }

                        if (meshData.ContainsKey("MyTags"))
                        {
                            Dictionary<string, object>[] tags = (Dictionary<string, object>[])meshData["MyTags"];
                            ExtractMeshTags(mesh, tags);
                        }
						// Category and unlock state are always overwritten, without counting as a
						// change.
						mesh.category = (string)meshData["category"];
						mesh.unlocked = (string)meshData["unlocked"] == "t";
                        bool modified = false;
                        // The public flag only ever moves from false to true here.
                        if (!mesh.isPublic && (string)meshData["IsPublic"] == "t")
                        {
                            // Mesh became public - flag as modified
                            mesh.isPublic = true;
                            modified = true;
                        }
                        
                        // A different use count marks the mesh modified.
                        int useCount = int.Parse((string)meshData["UseCount"]);
                        if (mesh.useCount != useCount)
                        {
                            // Use count changed
                            mesh.useCount = useCount;
                            modified = true;
                        }
                       
                        // If new modificationDate is different - assume mesh got modified
                        if (Math.Abs(mesh.modificationDate.Ticks - md.Ticks) >= 10000) // Mod date should match to a millisecond
                        {
                            // Reached when the dates differ by at least 10000 ticks of 100 ns, one
                            // millisecond: 0.5 ms apart counts as equal, 2 ms apart as changed.
                            // The name is refreshed only if DisplayName differs.
                            string displayName = (string)meshData["DisplayName"];
                            if (displayName != mesh.meshName)
                            {
                                mesh.meshName = displayName;
                                if (meshData.ContainsKey("localisedName"))
                                  mesh.localisedName = (string)meshData["localisedName"];
                                else
                                  mesh.localisedName = mesh.meshName.Replace('_', ' ');
                                mesh.languageCode = meshData.ContainsKey("language_code") ? (string)meshData["language_code"] : string.Empty;
                                modified = true;
                            }
                        }
                        // Metadata is saved only on a change.
                        if(modified)
                            mesh.SaveMetadata(false);
                    }
                    // The owner name is reset on every row, using the same rule as
                    // GetBasicMeshInfoReply.
                    mesh.ownerName = mesh.ownerID != -1 && meshData.ContainsKey("OwnerName") ? (string)meshData["OwnerName"] : string.Empty;
                    if (mesh.ownerName == null)
                    {
                        mesh.ownerName = string.Empty;
                    }
                    matchingMeshes.Add(mesh);
                }
            }
            // Called on every reply that gets this far, with an empty list after a failure.
            ShapeExplorer.Instance.SearchResultsReceived(matchingMeshes);
        }
    }

    //--------------------------------------------------
    private void GetMeshTagsReply(Dictionary<string, object> aData)
    {
        // Tags merge into the cached mesh only.
        if ((int)aData["result"] != 0)
        {
            string meshUid = (string)aData["mesh_id"];
            DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);

            if (mesh != null)
            {

                Dictionary<string, object>[] aTags = (Dictionary<string, object>[])aData["MeshTags"];

                ExtractMeshTags(mesh, aTags);
            }
        }
    }

    //--------------------------------------------------
    private void MakeMeshesPublicReply(Dictionary<string, object> aData)
    {
        if ((int)aData["result"] != 0)
        {
            // MeshIDs is a comma-joined string, and each returned id leaves meshesToShare.
            string[] aMeshIDs = (aData["MeshIDs"] as String).Split(',');
            foreach (string meshID in aMeshIDs)
            {
                meshesToShare.Remove(meshID);
            }
        }
    }

    

    #endregion

    //-----------------------------------------------------
    #region preview mesh handling

    public void GetTestMeshIdReply(Dictionary<string, object> aData)
    {
        // Builds a single-mesh test design for the product creator. The mesh type comes from
        // ProductCreator.meshTypeForTest.
        if ((int)aData["result"] != 0)
        {
            string meshUid = (string)aData["MeshUID"];
            DesignInfo designInfo = new DesignInfo();
            designInfo.globalUID = meshUid;

            string encodedData = (string)aData["encode"];
            byte[] rawData = Convert.FromBase64String(encodedData);

            DataModelMesh data = new DataModelMesh();
            data.uniqueID = meshUid;
            data.meshName = (string)aData["MeshName"];

            if (aData.ContainsKey("localisedName"))
              data.localisedName = (string)aData["localisedName"];
            else
              data.localisedName = data.meshName.Replace('_', ' ');
            // The type comes from the test setting, not from the reply.
            data.meshType = (DataModel.MeshType)ProductCreator.meshTypeForTest;
            data.largePictureUrl = (string)aData["LargePictureUrl"];
            data.DoDeserializeBase(rawData);
            MeshManager.Instance.AddMeshData(data);

            // Types at or above Hero get a hero with white skin, the first hair color, and one
            // part using this mesh.
            if(ProductCreator.meshTypeForTest >= (int)DataModel.MeshType.Hero)
            {
                designInfo.designType = EnuDesignType.Hero;
                designInfo.heroData = new DataModel.DataModelHero();
                designInfo.heroData.skinColor = DataModelShape.Color32ToSerializableColor(Color.white);
                designInfo.heroData.hairColor = DataModelShape.Color32ToSerializableColor(HeroEditor.Instance.hairColours[0]);
                designInfo.heroData.parts = new List<DataModel.DataHeroPartSetup>();
                DataModel.DataHeroPartSetup newPart = new DataModel.DataHeroPartSetup();
                newPart.meshUID = meshUid;
                designInfo.heroData.parts.Add(newPart);
                ProductCreator.Instance.LoadDesign(designInfo.GetAnimationLength(), designInfo);
            }
            else if(ProductCreator.meshTypeForTest != (int)DataModel.MeshType.VoxelMesh)
            {
                designInfo.designType = EnuDesignType.Shaper;
            
                // Cube meshes rendered as meshes, except for the two product types excluded in
                // this condition, are stretched 10 times on z; all other cases use unit scale.
                Vector3 scaleToUse = ProductCreator.meshRendering && ProductCreator.meshTypeForTest == (int)DataModel.MeshType.Cube && SocialManager.Instance.productCreatorType != EnuProductType.BabylonMesh && SocialManager.Instance.productCreatorType != EnuProductType.BabylonMeshFromDesign ? new Vector3(1.0f, 1.0f, 10.0f) : Vector3.one;

                // Main shape in light grey at the mesh's initial scale.
                DataModelShape shape = DataModelShape.CreateShape(meshUid, String.Empty, Vector3.zero, scaleToUse * data.initialScale, -1);
                shape.SetColor(new Color(0.7137255f, 0.7137255f, 0.7137255f, 1.0f), "_Color");
            
                designInfo.shapeList.Add(shape);
            
                // Light blue copy 8% larger, added second.
                DataModelShape fallback = DataModelShape.CreateShape(meshUid, String.Empty, Vector3.zero, scaleToUse * data.initialScale * 1.08f, -1);
                fallback.SetColor(new Color(0.7490196f, 0.9490196f, 1.0f, 1.0f), "_Color");
            
                designInfo.shapeList.Add(fallback);
            
                // Translucent black copy 8% larger, offset by (0.5, -1, 0), added last.
                DataModelShape shadow = DataModelShape.CreateShape(meshUid, String.Empty, new Vector3(0.5f, -1f, 0f), scaleToUse * data.initialScale * 1.08f, -1);
                shadow.SetColor(new Color(0.0f, 0.0f, 0.0f, 0.39215687f), "_Color");
                
                designInfo.shapeList.Add(shadow);
            
                // Editor ownership compares authorID, which stays at its default on this new
                // DesignInfo.
                DesignManager.Instance.ConfigureEditor(designInfo.designType, designInfo.authorID == SocialManager.Instance.m_nUserID);
                ProductCreator.Instance.LoadDesign(designInfo.GetAnimationLength(),designInfo);

            }
            else
            {
                // Voxel test meshes load an empty voxel design and then capture the mesh into the
                // world.
                designInfo.designType = EnuDesignType.Voxel;
                DesignManager.Instance.ConfigureEditor(designInfo.designType, designInfo.authorID == SocialManager.Instance.m_nUserID);
                ProductCreator.Instance.LoadDesign(designInfo.GetAnimationLength(),designInfo);
                StartCoroutine(World.Instance.AddCapture(data));
            }
            
        }
    }

    private void UploadMeshForValidationReply(Dictionary<string, object> aData)
    {
        
    }

    //--------------------------------------------------
    #endregion

    #region Comment
    public void SetUserPicture(Dictionary<string, object> aData)
    {
        // On success, the picture URL on the current user's comments is updated, both top-level
        // ones and those nested in reply sections.
        if ((int)aData["result"] != 0)
        {
            if(SelectedGalleryItem.Instance != null && SelectedGalleryItem.Instance.commentList != null)
            {
                // Top-level comments written by the current user.
                List<Comment> currentUserComments = SelectedGalleryItem.Instance.commentList.commentList.Where(s => s.commentData.userId == SocialManager.Instance.m_nUserID).ToList();
                // Reply sections of every top-level comment.
                var commentList = SelectedGalleryItem.Instance.commentList.commentList.Select(s => s.replySection).ToList();
                if(commentList != null)
                {
                    foreach (GameObject item in commentList)
                    {
                        // Nested replies by the current user are added to the list.
                        var childComments = item.GetComponentsInChildren<Comment>().Where(s => s.commentData.userId == SocialManager.Instance.m_nUserID).ToList();
                        if (childComments != null && childComments.Count > 0)
                        {
                            currentUserComments.AddRange(childComments);
                        }
                    }
                }
                if(currentUserComments != null)
                {
                    foreach (Comment userComment in currentUserComments)
                    {
                        userComment.commentData.userPictureUrl = SocialManager.Instance.m_sUserPictureUrl;
                    }
                }
            }
        }
    }
    #endregion

    //--------------------------------------------------
    #region public class methods


    //--------------------------------------------------
    public void SaveChanges(DesignInfo canvasInfo, bool bIsAutoSave, float fSnapshotTime = 0)
    {
        // New designs join ownedDesigns first. isSynced stays false until SaveDesignReply sets it.
        if (!DesignManager.Instance.ListContainsDesign(DesignManager.Instance.ownedDesigns, canvasInfo.globalUID))
        {
            DesignManager.Instance.AddNewOwnedDesign(canvasInfo);
        }

        // Cleared before saving, so an offline save stays unsynced.
        canvasInfo.isSynced = false;

        // Autosaves and unloaded designs write metadata only; other saves write everything.
        if (bIsAutoSave || !canvasInfo.isDataLoaded)
        {
            canvasInfo.SaveMetadata();
        }
        else
        {
            canvasInfo.Save();
        }

        // Offline, only the local save happens and the save icon shows.
        if (!SocialManager.IsConnectedToInternet || !SocialManager.IsLoggedIn)
        {
            if (ShapeManager.Instance != null)
                ShapeManager.Instance.ShowSaveIcon();
            return;
        }

        // Shared designs make their meshes public first.
        if(canvasInfo.isShared)
        {
            MakeShapeElementsPublic(canvasInfo.shapeList);
        }

        // Seconds since the last modification, with the date clamped to a fixed lower limit; a
        // design modified 90 s ago sends 90.
        DateTime lUpdateTime = canvasInfo.modificationDate;
        DateTime lServerLimit = DateTime.Parse("2010-01-01");
        if (lUpdateTime < lServerLimit )
            lUpdateTime = lServerLimit;
        int ellapsedSeconds = (int)(DateTime.Now - lUpdateTime).TotalSeconds;
        List<string> tags = new List<string>();
        foreach (DataModel.DataModelTag aTag in canvasInfo.tagDatas)
        {
            tags.Add(aTag.text);
        }
        // An empty id is logged, but the save is still sent.
        if (canvasInfo.globalUID == String.Empty)
        {
            Debug.LogError("UID is empty when saving design");
        }

        // Null when the data isn't loaded; otherwise the encoder matches the design type.
        byte[] binaryData = canvasInfo.isDataLoaded ? (canvasInfo.designType == EnuDesignType.Doodler ? canvasInfo.DoodleToByteArray() : canvasInfo.designType == EnuDesignType.Avatar ? canvasInfo.BoneInfoToByteArray() : canvasInfo.designType == EnuDesignType.Hero ? canvasInfo.HeroDataToByteArray() : DesignInfo.ShapesToByteArray(canvasInfo.shapeList)) : null;
        // Voxel designs also send the meshes used in the world, comma-joined.
        SocialManager.Instance.SaveDesign(canvasInfo.globalUID, canvasInfo.parentUID, canvasInfo.title,
                                          canvasInfo.description, canvasInfo.cost, (int)canvasInfo.designType, canvasInfo.otherData,
            binaryData, canvasInfo.GetCameraData(), ellapsedSeconds, string.Join(",", tags.ToArray()), canvasInfo.isShared, canvasInfo.isCustomisable, canvasInfo.designType == EnuDesignType.Voxel ? string.Join(",", World.Instance.meshesUsed.ToArray()) : string.Empty,
                                          gameObject);
        // An active challenge is linked to this design.
        if(ChallengeManager.Instance.activeChallenge != null)
        {

           // Status becomes "started" unless it is already "complete".
           string status = (ChallengeManager.Instance.activeChallenge.status != "complete") ? "started" : "complete";
          
           // The server is told only when the status or the linked design changes.
           if (status != ChallengeManager.Instance.activeChallenge.status || ChallengeManager.Instance.activeChallenge.designId != canvasInfo.globalUID)
           {
               ChallengeManager.Instance.activeChallenge.designId = canvasInfo.globalUID;
               ChallengeManager.Instance.activeChallenge.status = status;
               SocialManager.Instance.UpdateUserChallenge(canvasInfo.globalUID, status, ChallengeManager.Instance.activeChallenge.id, gameObject);
           }
           
            
        }
        // Only autosaves count toward the points award.
        if (bIsAutoSave)
        {
            if (canvasInfo.globalUID != _lastSavedDesignId)
            {
                _numSavesOnThisDesign = 0;
                _lastSavedDesignId = canvasInfo.globalUID;
            }
            _numSavesOnThisDesign++;
            // Points are awarded once, on the 20th autosave of the same design.
            if (_numSavesOnThisDesign == 20)
            {
                SocialManager.Instance.AwardPoints("ten_minutes_on_a_design", null, false);
            }
        }

        //Show notification if the user's password is the default password.
        if(canvasInfo.designType != EnuDesignType.Hero)
        {
            // When the stored hash matches the hash of the default password, a set-password
            // notification shows at most once every 30 minutes.
            bool passwordIsDefault = SocialManager.Instance.m_sPassword == SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultUserPassword"));
            if (passwordIsDefault)
            {
                // Duration makes the gap absolute. With the last notice at 10:00, a save at 10:20
                // shows nothing and one at 10:31 shows it.
                bool belowStdTimeLimit = System.DateTime.Now.Subtract(NotificationsManager.Instance.lastSetPasswordNotification).Duration() >= TimeSpan.FromMinutes(30);
                if (belowStdTimeLimit)
                {
                    string message = LanguageManager.Instance.GetTextValue("NotificationSetPassword");
                    // fa-IR text is reshaped with ArabicFixer.
                    if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
                    {
                        message = ArabicFixer.Fix(message);
                    }
                    NotificationsManager.Instance.AddInAppNotification(-99, "set_password", string.Empty, message);
                    NotificationsManager.Instance.lastSetPasswordNotification = System.DateTime.Now;
                }
            }
        }
    }

    #region make mesh published calls


    //--------------------------------------------------
    public void MakeShapeElementsPublic(List<DataModelShape> shapeList)
    {
        // Marks each used mesh public locally, then sends the queue.
        foreach (DataModelShape shape in shapeList)
        {
            string meshUid = shape.modelBase.meshUID;

            // Text shapes and shapes without a mesh id are skipped.
            if(!shape.modelBase.isText && meshUid != String.Empty)
            {
                DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);
                if (!mesh.isPublic)
                {
                   mesh.isPublic = true;
                   mesh.SaveMetadata(false);
                   meshesToShare.Add(meshUid);
                }
            }
        }
        // Offline, the queue is kept and sent whole on a later call.
        if (!SocialManager.IsLoggedIn || !SocialManager.IsConnectedToInternet)
            return;

        // Sends every queued id, including ones left from earlier calls.
        if (meshesToShare.Count > 0)
            SocialManager.Instance.MakeMeshesPublic(string.Join(",", meshesToShare.ToArray()), gameObject);
    }

    //--------------------------------------------------
    private void RemoveDeletedDesigns()
    {
        // Iterates a copy, so the owned list can change during the loop.
        List<DesignInfo> designInfoList = new List<DesignInfo>(DesignManager.Instance.ownedDesigns);
        foreach (DesignInfo designInfo in designInfoList)
        {
            // Deletes are sent only while online.
            if (designInfo.isDeleted && SocialManager.IsConnectedToInternet)
            {
                SocialManager.Instance.DeleteLevel(designInfo.globalUID, gameObject);
            }
        }
    }

    //--------------------------------------------------
    public void SyncLocalToServerDesign()
    {
        // Unsynced designs with loaded data are saved to the server.
        List<DesignInfo> unloadedDataDesigns = new List<DesignInfo>();
        foreach (DesignInfo designInfo in DesignManager.Instance.ownedDesigns)
        {
            if (designInfo.isDeleted)
                continue;
            if (!designInfo.isSynced)
            {
                foreach (DataModelShape shape in designInfo.shapeList)
                {
                    // Group shapes created by user 0 or the default user are reassigned to the
                    // current user before saving.
                    if (shape.modelBase.groupUID != string.Empty)
                    {
                        if (shape.modelBase.groupCreatorID == 0 || shape.modelBase.groupCreatorID == SocialManager.Instance.m_nDefaultUserID)
                        {
                            shape.modelBase.groupCreatorID = SocialManager.Instance.m_nUserID;
                        }
                    }
                }
                // Designs without loaded data are collected instead.
                if (designInfo.isDataLoaded)
                {
                    SaveChanges(designInfo, false, designInfo.GetAnimationLength());
                }
                else
                {
                    unloadedDataDesigns.Add(designInfo);
                }
            }
        }
        // Unsynced designs without loaded data are marked deleted and removed from challenges.
        foreach (DesignInfo designInfo in unloadedDataDesigns)
        {
            designInfo.isDeleted = true;
            ChallengeManager.Instance.RemoveDesignFromAnyChallenges(designInfo.globalUID);
        }
    }

    /// <summary>
    /// Uploads local meshes the server lacks, fixing owners and drawer lists first.
    /// </summary>
    public IEnumerator SyncLocalToServerMesh()
    {
        
        // Waits until local meshes have loaded.
        while (MakerAssets.Instance.isLoadingLocalMeshes)
        {
            yield return null;
        }
        // Fills the loading cube now and again after a random 0.25 to 1 s.
        LoginRegistationManagerNew.Instance.FillLoadingCube();
        LoginRegistationManagerNew.Instance.Invoke("FillLoadingCube", UnityEngine.Random.Range(0.25f, 1));
        // Iterates a copy of the mesh values.
        List<DataModelMesh> meshList = new List<DataModelMesh>(MeshManager.Instance.Meshes.Values);
        foreach (DataModelMesh data in meshList)
        {
            // Text meshes are skipped.
            if(data.isText)
            {
                continue;
            }
            // Meshes owned by the default user move to the real user when someone else is logged
            // in.
            if (data.ownerID == SocialManager.Instance.m_nDefaultUserID && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID)
            {
                data.ownerID = SocialManager.Instance.m_nUserID;
                data.SaveMetadata(false);
            }
            // Meshes not on the server also claim owner 0 for the current user.
            if (!data.isOnServer)
            {
                if (data.ownerID == 0 || (data.ownerID == SocialManager.Instance.m_nDefaultUserID && SocialManager.Instance.m_nUserID != SocialManager.Instance.m_nDefaultUserID))
                {
                    data.ownerID = SocialManager.Instance.m_nUserID;
                    data.SaveMetadata(false);
                }
                // They are added to the drawer lists their flags name.
                if (data.isInDrawer && !meshInDrawerIDs.Contains(data.uniqueID))
                {
                    meshInDrawerIDs.Add(data.uniqueID);
                }
                if(data.isInToyDesignerDrawer && !meshInToyDesignerDrawerIDs.Contains(data.uniqueID))
                {
                    meshInToyDesignerDrawerIDs.Add(data.uniqueID);
                }
                if(data.isInVoxelDrawer && !meshInVoxelDrawerIDs.Contains(data.uniqueID))
                {
                    meshInVoxelDrawerIDs.Add(data.uniqueID);
                }
                // Each one is then uploaded.
                AddMesh(data);
            }
        }
    }
    #endregion

    #endregion
    /// <summary>
    /// Orders mesh ids for drawers: higher drawerID first, and when both ids are 0, higher useCount
    /// first.
    /// </summary>
    public class ComparerMeshOrder : IComparer<string>
    {

        /// <summary>
        /// Ids missing from MeshManager compare as equal.
        /// </summary>
        public int Compare(string a, string b)
        {
            DataModelMesh MeshA = MeshManager.Instance.GetMeshData(a), MeshB = MeshManager.Instance.GetMeshData(b);
            if (MeshA == null || MeshB == null)
                return 0;

            // Example: drawerIDs 5 and 2 return -1, so 5 comes first. For 0 against 3, 0 < 3
            // returns 1, so the zero-drawer mesh follows. Both 0 with use counts 8 and 3 return
            // -1.
            if (MeshA.drawerID == 0 && MeshB.drawerID == 0)
                return (MeshA.useCount > MeshB.useCount) ? -1 : (MeshA.useCount < MeshB.useCount ? 1 : 0);
            else if (MeshA.drawerID > MeshB.drawerID)
                return -1;
            return (MeshA.drawerID < MeshB.drawerID) ? 1 : 0;
        }
    }

    #endregion
}
