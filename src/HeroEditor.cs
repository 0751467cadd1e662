/*
 * Builds and edits the player's hero from parts, keeping the spawned Hero model and the user's
 * hero design data in step. Slot buttons call SlotSelected, which fills the part grid. Each grid
 * button calls SelectPart, which blocks locked or conflicting parts with attention tweens;
 * otherwise it clears the slot or starts an asset bundle load, then records undo. displayedParts
 * and loadingParts hold the shared per-slot state, with slot index being the mesh type value minus
 * 100. CreateEditorHero must run before any part or colour changes, and LoadHeroFromData rebuilds
 * the whole hero from saved data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DataModel;

using SmartLocalization;
using AssetBundles;

/// <summary>
/// Hero editor manages the creation of the player hero.
/// It maintains a data model for the hero in the user's hero design.
/// </summary>

public class HeroEditor : MonoBehaviour
{
    // ****************************** PARTS DATA **************************************
    public List<string> costumeParts = new List<string>(); // type 107  - slot 7 in editor
    public List<string> hairParts = new List<string>(); // type 100 - slot 0
    public List<string> eyeParts = new List<string>(); // type 101 - slot 1
    public List<string> earParts = new List<string>(); // type 104 - slot 4
    public List<string> noseParts = new List<string>(); // type 102 - slot 2
    public List<string> beardParts = new List<string>(); // type 105 - slot 5
    public List<string> mouthParts = new List<string>(); // type 103 - slot 3
    public List<string> headParts = new List<string>(); // type 106 - slot 6
    public List<string> backParts = new List<string>(); // type 108
    public List<string> handParts = new List<string>(); // type 109
    public List<string> auraParts = new List<string>(); // type 111
    public List<string> baseParts = new List<string>(); // type 110

    /// <summary>
    /// Assigned in Awake; when more than one instance wakes, the last one to do so is the one
    /// stored here.
    /// </summary>
    public static HeroEditor Instance;

    [HideInInspector]
    public bool goToEditHero;

    public AssetBundleLoader assetBundleLoader;
    public Transform sortButtonParent;
    public GameObject buyButtonObject;
    /// <summary>
    /// Counts finished attention tweens since SelectPart last reset it to 0; FinishedTween restores
    /// the normal button colours once it reaches 2.
    /// </summary>
    public int tweenFinishCount = 0;
    public UIGrid partGrid;
    public GameObject partButtonPrefab;
    public Material heroBackgroundMaterial;

    // Set while waiting for the challenge reward to be granted
    [HideInInspector]
    public bool waitingForHeroReward = false;

    /// <summary>
    /// Sizes displayedParts to 14 entries, one per slot index (mesh type value minus 100),
    /// replacing any array assigned in the Inspector.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        displayedParts = new GameObject[14];
    }

    /// <summary>
    /// Adds one grid button for a mesh. The button is named by the mesh's unique ID so
    /// UnlockItemInPartsGrid can find it. It shows the mesh texture and a lock overlay when the
    /// mesh is locked. For unlocked meshes it also shows an incompatible overlay when some
    /// displayed part excludes the mesh.
    /// </summary>
    private void AddPartToGrid(DataModelMesh mesh)
    {
        GameObject partButton = (GameObject)NGUITools.AddChild(partGrid.gameObject, partButtonPrefab);
        partButton.name = mesh.uniqueID;


        UITexture tex = NGUITools.AddChild<UITexture>(partButton);
        tex.width = 64;
        tex.height = 64;
        tex.depth = 10;
        tex.mainTexture = mesh.GetTexture();

        // Download the texture over the web if we don't have it locally
        if (tex.mainTexture == null)
        {
            // The isTextureRequestRunning flag keeps a regenerated grid from starting a second
            // download for the same mesh while one is in flight; the download is handed tex to
            // fill in.
            if (!string.IsNullOrEmpty(mesh.pictureUrl) && !mesh.isTextureRequestRunning)
            {
                mesh.isTextureRequestRunning = true;
                StartCoroutine(SocialManager.Instance.LoadMeshTextureWWW(mesh.pictureUrl, mesh.uniqueID, tex, false));
            }
        }

        // Check to see if we should show the lock
        partButton.transform.Find("lock").gameObject.SetActive(!mesh.unlocked);

        if (mesh.unlocked)
        {
            // Check to see if we should show the incompatible warning
            bool isIncompatible = (GetExcludingParts(mesh.uniqueID).Count > 0);
            partButton.transform.Find("incompatible").gameObject.SetActive(isIncompatible);
        }

        // The slot is captured as it is now, so this button keeps targeting that slot even if
        // selectedSlot changes later.
        EventDelegate ed = new EventDelegate(this, "SelectPart");
        ed.parameters[0] = new EventDelegate.Parameter(selectedSlot);
        ed.parameters[1] = new EventDelegate.Parameter(mesh.meshName);
        partButton.GetComponent<UIButton>().onClick.Add(ed);
    }

    /// <summary>
    /// Turns a slot button name into a mesh type by prefixing "Hero", e.g. "Hair" gives
    /// MeshType.HeroHair; Enum.Parse throws if no such member exists. The skin slot shows the skin
    /// panel instead of the part grid, so the grid is rebuilt only for part slots.
    /// </summary>
    public void SlotSelected(string slotName)
    {
        if (slotName == selectedSlot.ToString())
            return;

        selectedSlot = (DataModel.MeshType)System.Enum.Parse(typeof(DataModel.MeshType), "Hero" + slotName);
        partPanel.SetActive(selectedSlot != DataModel.MeshType.HeroSkin);
        skinPanel.SetActive(selectedSlot == DataModel.MeshType.HeroSkin);

        if (partPanel.activeSelf)
            RegenItemsInSelectedSlot();
    }

    // regenerate the items in the part selection grid based on the selected editor slot
    public void RegenItemsInSelectedSlot()
    {
        // clear the grid
        foreach (Transform child in partGrid.transform)
        {
            // Unity defers Destroy to the end of the frame, so the old buttons are still children
            // while the new ones are added below.
            Destroy(child.gameObject);
        }

        // add clear button
        GameObject partButton = (GameObject)NGUITools.AddChild(partGrid.gameObject, partButtonPrefab);
        // The first button clears the slot: it passes "clear" as the part name, which SelectPart
        // handles as a removal branch.
        partButton.name = "clear";
        UISprite clear = NGUITools.AddChild<UISprite>(partButton);
        clear.atlas = buyButtonObject.GetComponent<UISprite>().atlas;
        clear.spriteName = "MAK_Clear All";
        clear.width = 27;
        clear.height = 32;

        EventDelegate ed = new EventDelegate(this, "SelectPart");
        ed.parameters[0] = new EventDelegate.Parameter(selectedSlot);
        ed.parameters[1] = new EventDelegate.Parameter("clear");
        partButton.GetComponent<UIButton>().onClick.Add(ed);

		// create new items in this part selection grid

		// Get the meshItems that we own from the back end
		foreach (string meshUid in GetPartsForSlot(selectedSlot))
		{
			// Two passes over the same ID list put every unlocked mesh ahead of every locked one,
			// keeping the list's order within each group.
			DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);
			if (mesh.unlocked)
			{
				AddPartToGrid(mesh);
			}
		}

		// Then show all the locked items.
		foreach (string meshUid in GetPartsForSlot(selectedSlot))
		{
			DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);
			if (!mesh.unlocked)
			{
				AddPartToGrid(mesh);
			}
		}

        // re-assign button colours
        if (selectedSlot == DataModel.MeshType.HeroHair || selectedSlot == DataModel.MeshType.HeroBeard)
        {
            // unlock hair colours
            for (int i = 0; i < 5; i++)
            {
                // hair
                ReferenceManagerStart.Instance.heroColorPresets[i * 2].color = hairColours[i];
                // Both presets of pair i get hairColours[i], so this needs at least 5 hair colours
                // and 10 presets; hair and beard share these, and the preset buttons are
                // re-enabled in the normal teal.
                ReferenceManagerStart.Instance.heroColorPresets[i * 2 + 1].color = hairColours[i];

                ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UISprite>().color = new Color(0, 0.6784314f, 0.65882355f);
                ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UIButton>().enabled = true;
                ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UIButtonScale>().enabled = true;

            }
        }
        else
        {
            // give colour buttons to the existing items colour presets, if the item is not in slot with a hair or beard    
            int buttonSlot = (int)selectedSlot - 100;
            // Other slots take their preset colours from the displayed part. With nothing in the
            // slot, the five preset buttons are greyed out and their UIButton and UIButtonScale
            // disabled so they cannot be pressed.
            if (displayedParts[buttonSlot] == null)
            {
                // lock colour buttons until we have some colours to put on   
                for (int i = 0; i < 5; i++)
                {
                    // hair
                    ReferenceManagerStart.Instance.heroColorPresets[i * 2].color = new Color(0.914f, 0.914f, 0.914f);
                    ReferenceManagerStart.Instance.heroColorPresets[i * 2 + 1].color = new Color(0.914f, 0.914f, 0.914f);

                    ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UISprite>().color = new Color(0.7411765f, 0.8666667f, 0.8627451f);
                    ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UIButton>().enabled = false;
                    ReferenceManagerStart.Instance.heroColorPresets[i * 2].transform.parent.parent.gameObject.GetComponent<UIButtonScale>().enabled = false;
                }
            }
            else
            {
                // With a part shown, that part sets up the preset buttons from its own palette.
                HeroPart part = displayedParts[buttonSlot].GetComponent<HeroPart>();
                part.ShowPartPresetButtons();
            }
        }

        

        // Asks the NGUI grid to lay out its children again on its next update.
        partGrid.repositionNow = true;
    }

    /// <summary>
    /// Restores the sort buttons to their default: the first child is selected and any other
    /// selected child is deselected; unselected ones are left as they are.
    /// </summary>
    public void ResetPanel()
    {
        for (int i = 0; i < sortButtonParent.childCount; i++)
        {
            bool isSelectedFalse = (i == 0);
            if (isSelectedFalse)
            {
                sortButtonParent.GetChild(i).GetComponent<UIButtonSelectable>().ChangeSelection(true);
            }
            else
            {
                UIButtonSelectable sortButton = sortButtonParent.GetChild(i).GetComponent<UIButtonSelectable>();
                bool isSelected = sortButton.isSelected;
                if (isSelected)
                { sortButton.ChangeSelection(false); }
            }
        }
    }

	/// <summary>
	/// Returns every displayed part whose excludesUIDs list names meshUID, i.e. the parts that
	/// block it. An empty ID returns no conflicts. "clear" resolves to an empty ID when no mesh of
	/// that type has that name, so clearing then passes this check. Example: a displayed part whose
	/// excludesUIDs holds a hair mesh's ID makes that hair report one conflict.
	/// </summary>
	private List<HeroPart> GetExcludingParts(string meshUID)
	{
		List<HeroPart> parts = new List<HeroPart>();

		if (meshUID == string.Empty)
		{ return parts; }

		foreach (GameObject excludeCandidate in displayedParts)
		{
			if (excludeCandidate != null)
			{
				HeroPart excludeCandidatePart = excludeCandidate.GetComponent<HeroPart>();
				if (excludeCandidatePart.excludesUIDs.Contains(meshUID))
				{
					parts.Add(excludeCandidatePart);
				}
			}
		}
		return parts;
	}

    /// <summary>
    /// Builds a new mesh record with a freshly generated ID, the given name as both its name and
    /// localised name, and en-GB as its language. It marks the base data loaded and saves the
    /// record.
    /// </summary>
    private void CreateDataModelMesh(DataModel.MeshType meshType, string name)
    {
        DataModelMesh mesh = new DataModelMesh();
        mesh.uniqueID = SocialManager.Instance.GenerateGUID();
        mesh.isBaseDataLoaded = true;
		mesh.meshName = name;
		mesh.localisedName = name;
		mesh.languageCode = "en-GB";
        mesh.meshType = meshType;
        mesh.Save(true, true, false, false);
    }

    // if the asset has just been unlocked then we need to refresh it
    public void UnlockItemInPartsGrid(string meshId)
	{
		// Grid buttons are named by mesh ID, so a match means the mesh is on screen; the whole
		// grid is then rebuilt once, which redraws its lock overlays and re-sorts unlocked items
		// first.
		foreach (Transform child in partGrid.GetChildList())
		{
			if (child.transform.name == meshId)
			{
                RegenItemsInSelectedSlot();
				break;
			}
		}
	}

    /// <summary>
    /// Spawns the editor hero once; while it exists, further calls return early. It must run before
    /// part selection, since SelectPart and the colour methods use editorHero and _heroMat. The
    /// hero starts active only when the profile panel is open, a hero design is open in the shape
    /// editor, or the app is in image-maker mode. When not loading, the background is cleared to
    /// its default dye.
    /// </summary>
    public void CreateEditorHero(bool loading)
    {
	    if (editorHero != null)
		    return;
		
		GameObject heroObject = (GameObject)Instantiate(editorHeroPrefab, ReferenceManagerSplash.Instance.heroSpawnTransform.position, editorHeroPrefab.transform.rotation);
        editorHero = heroObject.GetComponent<Hero>();
        // Reading Renderer.material gives this hero its own material instance, which the
        // background code edits directly.
        _heroMat = editorHero.GetComponentInChildren<Renderer>().material;
		heroObject.SetActive(UserSettings.Instance.profileMasterPanel.activeSelf || ((ShapeManager.Instance != null) && (ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero)) || SocialManager.Instance.isImageMaker);

        skinPanel.SetActive(true);
        partPanel.SetActive(false);

        if (!loading)
        {
            SelectPart(DataModel.MeshType.HeroBackground, "clear");
        }
    }

    public void ClearEditorHero()
    {
        // editorHero itself is not reset here; once Unity finishes destroying the object, Unity's
        // overloaded == makes the reference compare equal to null.
        if (editorHero != null)
            Destroy(editorHero.gameObject);
    }

    #region part selection
    /// <summary>
    /// The slot the part grid and colour presets currently act on; SlotSelected and
    /// LoadHeroFromData change it.
    /// </summary>
    public DataModel.MeshType selectedSlot = DataModel.MeshType.HeroSkin;
    /// <summary>
    /// Indexed by mesh type value minus 100; each entry is the part object shown in that slot, or
    /// null.
    /// </summary>
    public GameObject[] displayedParts;
    public GameObject heroPanel;
    public GameObject skinPanel;
    public GameObject partPanel;



	// Add to data model
	public void AddToDataModel(DataModel.MeshType meshType, string partName)
	{
		// Records a part in the user's hero data by name. When the slot currently shows a part,
		// the saved part of that type is dropped first. A setup holding the looked-up mesh ID is
		// then appended; that ID is empty when no mesh of that type has the name.
		DesignInfo designInfo = DesignManager.Instance.GetUserHero();

		// If there is no hero data, create one.
		if (designInfo.heroData == null)
		{
			designInfo.heroData = new DataModelHero();
		}

		// Remove existing object in part slot.
		int partButtonSlot = (int)meshType - 100;
		if (displayedParts[partButtonSlot] != null)
		{
			RemoveFromDataModel(meshType);
		}

		// Add new part
		string meshUID = GetPartMeshUID(meshType, partName);

		DataHeroPartSetup part = new DataHeroPartSetup();
		part.meshUID = meshUID;

		if (designInfo.heroData.parts == null)
		{
			designInfo.heroData.parts = new List<DataHeroPartSetup>();
		}
		designInfo.heroData.parts.Add(part);

		Debug.Log("added part with uid " + meshUID);
	}

	// Remove from data model
	public void RemoveFromDataModel(DataModel.MeshType meshType)
	{
		// Removes only the first saved part whose mesh has the given type. The break is required:
		// removing from the list inside foreach makes the enumerator throw
		// InvalidOperationException on its next step.
		DesignInfo designInfo = DesignManager.Instance.GetUserHero();
		if (designInfo.heroData == null)
		{
			return;
		}

		// Loop through parts
		foreach (DataHeroPartSetup part in designInfo.heroData.parts)
		{
			DataModelMesh mesh = MeshManager.Instance.GetMeshData(part.meshUID);
			if (mesh.meshType == meshType)
			{
				designInfo.heroData.parts.Remove(part);
				Debug.Log("removing part in " + meshType + " slot from data model");
				break;
			}
		}
	}

	/// <summary>
	/// Copies a live part's colour replacements into every saved part of the same mesh type,
	/// replacing what was stored. Each key/value pair becomes one entry mapping the colour to
	/// replace onto its target, in serializable form. Nothing happens without hero data or when the
	/// part's mesh is unknown, and saved parts whose mesh cannot be found are skipped.
	/// </summary>
	public void UpdateColoursOnDataModelPart(HeroPart heroPart)
    {
		DesignInfo designInfo = DesignManager.Instance.GetUserHero();
		// Returns when there is no hero design or it has no hero data.
		if ((designInfo == null) || (designInfo.heroData == null))
		{
			return;
		}

		DataModelMesh heroMesh = MeshManager.Instance.GetMeshData(heroPart.meshUid);
		if (heroMesh == null)
		{
			return;
		}

		// Loop through parts
		foreach (DataHeroPartSetup part in designInfo.heroData.parts)
		{
		    DataModelMesh mesh = MeshManager.Instance.GetMeshData(part.meshUID);
		    if (mesh == null)
		    {
                Debug.Log("part mesh null for part " + part.meshUID);
		        continue;
		    }

			if (mesh.meshType == heroMesh.meshType)
			{
				// Remove existing colours
                if (part.colorReplacements != null)
			    {
			        part.colorReplacements.Clear();
			    }
			    else
			    {
                    part.colorReplacements = new List<DataColorReplacement>();
			    }

				// Add new colours to match this hero part

				var replacements = heroPart.GetColorReplacements();

				foreach (var replacement in replacements)
				{
					DataColorReplacement newReplacement = new DataColorReplacement();
					newReplacement.colorToReplace = DataModelShape.Color32ToSerializableColor(replacement.Key);
					newReplacement.targetColor = DataModelShape.Color32ToSerializableColor(replacement.Value);

					part.colorReplacements.Add(newReplacement);
				}
			}
		}
	}

    #endregion

    public void FinishButtonPressed()
    {
		// While online with an active challenge not yet "complete", finishing completes it and
		// requests its reward, sets waitingForHeroReward and stays on this screen; otherwise,
		// offline included, it goes back as the back button does.
		if ((ChallengeManager.Instance.activeChallenge != null ) && 
			SocialManager.Instance.m_bIsConnectedToInternet &&
			ChallengeManager.Instance.activeChallenge.status != "complete" )
		{
			ChallengeManager.Instance.CompleteActiveChallenge();
			ChallengeManager.Instance.GrantActiveReward();
			DesignManager.Instance.ShowLoadingIndicator(false);
			waitingForHeroReward = true;
			return;
		}

        LoginRegistationManagerNew.Instance.OnBackButtonClicked(null);
    }

    public Hero editorHero = null;
    public GameObject editorHeroPrefab;
    public Color[] hairColours;

    #region data model
    /// <summary>
    /// Rebuilds the editor hero from saved data. Each found part is selected with its setup and
    /// ignoreUndo, so locked parts still load, incompatibility checks are skipped and no undo is
    /// recorded. Every slot left empty is then cleared. Optionally the data is copied into the
    /// user's hero design and saved, and kept as originalHeroData.
    /// </summary>
    public void LoadHeroFromData(DataModel.DataModelHero dataModelHero, bool storeHeroData = true, bool setEditorHeroData = true)
    {

        // Dropping pending loads first lets every slot accept a new selection, since SelectPart
        // ignores a slot whose load is still listed.
        loadingParts.Clear();

        if (editorHero == null)
            CreateEditorHero(true);

        // Missing colours fall back to white skin and a hair colour of (155, 95, 14) out of 255.
        skinColour = dataModelHero.skinColor != null ? DataModelShape.SerializableColorToColor32(dataModelHero.skinColor) : Color.white;
        hairColour = dataModelHero.hairColor != null ? DataModelShape.SerializableColorToColor32(dataModelHero.hairColor) : new Color(155f / 255f, 95f / 255f, 14f / 255f);

        // One flag per slot index; for example, a saved part of type 101 sets index 1.
        int[] slotsFilled = new int[14];

        // Custom hero is composed of a list of parts
        if (dataModelHero.parts != null)
        {
            foreach (DataHeroPartSetup setup in dataModelHero.parts)
            {
	            DataModelMesh part = MeshManager.Instance.GetMeshData(setup.meshUID );
				if(part != null)
				{ 
					selectedSlot = part.meshType;
					SelectPart(part.meshType, part.meshName, setup, true);
					slotsFilled[(int)part.meshType - 100] = 1;
					Debug.Log("Selected part " + setup.meshUID + " type " + part.meshType.ToString() + " name " + part.meshName); 
				}
				else
				{
					Debug.Log("Selected part " + setup.meshUID + " NOT FOUND IN MeshManager"); 
				}
            }
        }

        // Put default body skin on
        if (slotsFilled[7] == 0)
        {
            // Index 7 is the slot this code pairs with HeroBackground; with no saved background it
            // is cleared to the default dye.
            SelectPart(DataModel.MeshType.HeroBackground, "clear", null, true);
        }

        // clear other slots if we're not selecting something for that slot.
        for (int i = 0; i < slotsFilled.Length; i++)
        {
            if (slotsFilled[i] == 0)
            {
                // Index i maps back to mesh type i + 100, the inverse of the slot formula; this
                // loop also visits index 7 when no background was saved.
                DataModel.MeshType meshType = (DataModel.MeshType)(i + 100);
                selectedSlot = meshType;
                SelectPart(meshType, "clear", null, true);
            }
        }

        if (setEditorHeroData)
        {
			DesignInfo designInfo = DesignManager.Instance.GetUserHero();

	        // Creates the hero data in place when the design has none.
	        DataModelHero heroData = designInfo.heroData ?? (designInfo.heroData = new DataModelHero());

            heroData.animationFrame = dataModelHero.animationFrame;
            heroData.animationName = dataModelHero.animationName;
            heroData.hairColor = dataModelHero.hairColor;
            // The parts list is a new List, so later adds and removes on the design leave
            // dataModelHero.parts unchanged, but the setup objects inside are the same instances.
            heroData.parts = dataModelHero.parts != null ? new List<DataHeroPartSetup>(dataModelHero.parts) : null;
            heroData.skinColor = dataModelHero.skinColor;

			designInfo.SaveMetadata();          
        }

        if (storeHeroData)
        {
            StoreHeroData(dataModelHero);
        }
    }

    /// <summary>
    /// Keeps a snapshot of the loaded hero in originalHeroData, with a new parts list that still
    /// holds the same setup objects.
    /// </summary>
    private void StoreHeroData(DataModel.DataModelHero dataModelHero)
    {
        originalHeroData = new DataModel.DataModelHero();
        originalHeroData.animationFrame = dataModelHero.animationFrame;
        originalHeroData.animationName = dataModelHero.animationName;
        originalHeroData.hairColor = dataModelHero.hairColor;
        originalHeroData.parts = dataModelHero.parts != null ? new List<DataHeroPartSetup>(dataModelHero.parts) : null;
        originalHeroData.skinColor = dataModelHero.skinColor;
    }

    [HideInInspector]
    public DataModelHero originalHeroData;
    #endregion

    /// <summary>
    /// Does a linear search over the meshes of one type for the first whose meshName equals
    /// partName. It returns that mesh's unique ID, or an empty string when none matches, e.g. for
    /// "clear" unless a mesh has that name.
    /// </summary>
    public string GetPartMeshUID(DataModel.MeshType meshType, string partName)
    {
	Debug.Log( "Getting mesh part [" + partName + "] in slot " + meshType + " uid" );
	  
		List<string> any = MeshManager.Instance.GetMeshIdsByType( meshType );

		foreach (string meshUid in any)
		{
			DataModelMesh mesh = MeshManager.Instance.GetMeshData(meshUid);
			if (mesh.meshName == partName)
			{
				return mesh.uniqueID;
			}
		}		

        return string.Empty;
    }

    /// <summary>
    /// oncomplete target of the attention tweens started in SelectPart, which resets the counter to
    /// 0 when they start. On the second completion, all tweens on the finished object and on this
    /// object are stopped. The buy button and every sort button then go back to the normal teal.
    /// </summary>
    public void FinishedTween(GameObject tweener)
    {
        tweenFinishCount++;
        if (tweenFinishCount >= 2) // because two buttons depend on the tween (for now)
        {
            iTween.Stop(tweener);
            iTween.Stop(this.gameObject);
            buyButtonObject.GetComponent<UISprite>().color = new Color(0, 0.6784314f, 0.65882355f);
            foreach (Transform button in sortButtonParent)
            {
                button.gameObject.GetComponent<UISprite>().color = new Color(0, 0.6784314f, 0.65882355f);
            }
        }
    }

    #region UI
    /// <summary>
    /// onupdate callback of the buy button's colour tween in SelectPart; applies each interpolated
    /// colour to its sprite.
    /// </summary>
    public void OnColorUpdated(Color color)
    {
        buyButtonObject.GetComponent<UISprite>().color = color;
    }
    #endregion

    #region instantiating specific parts

    /// <summary>
    /// The hero renderer's material instance taken in CreateEditorHero; a non-null mainTexture
    /// means a background texture is applied.
    /// </summary>
    private Material _heroMat;

    public Color skinColour;
    public Color hairColour;
    /// <summary>
    /// Pending asset loads as "key/name" strings, at most one per slot, because SelectPart refuses
    /// a slot that already has one.
    /// </summary>
    public List<string> loadingParts;

    /// <summary>
    /// Central entry for filling or clearing a slot. A non-null existingPart means saved data is
    /// loading: lock and incompatibility checks are skipped and the setup goes to the loader.
    /// Otherwise a locked mesh only pulses the buy button, and a mesh blocked by displayed parts
    /// pulses their sort buttons; both return without change. "clear" acts at once, while any other
    /// name starts an asynchronous asset bundle load. Interactive calls without ignoreUndo then
    /// stamp the design and record undo.
    /// </summary>
    public void SelectPart(MeshType meshType, string partName, DataHeroPartSetup existingPart = null, bool ignoreUndo = false)
    {
	    string partUID = GetPartMeshUID(meshType, partName);

		DataModelMesh heroMesh = MeshManager.Instance.GetMeshData(partUID);
        // if we don't own the mesh and are not loading a setup, do this stuff
        if ( heroMesh != null && !heroMesh.unlocked && existingPart == null )
        {
            tweenFinishCount = 0;
            // The buy button pulses in scale while this object ping-pongs its colour between teal
            // and red through OnColorUpdated, until FinishedTween stops both.
            iTween.ScaleTo(buyButtonObject, iTween.Hash("scale", new Vector3(1.15f, 1.15f, 1.15f), "time", 0.5f, "easetype", "easeOutBack", "looptype", "pingpong", "oncomplete", "FinishedTween", "oncompleteparams", buyButtonObject, "oncompletetarget", this.gameObject));
            iTween.ValueTo(this.gameObject, iTween.Hash("from", new Color(0, 0.6784314f, 0.65882355f), "to", Color.red, "time", 0.25f, "easetype", "easeOutBack", "looptype", "pingpong", "onupdate", "OnColorUpdated"));
            return;
        }

        //if there's no existing part to load
        if (existingPart == null)
        {
            //deal with unlockable items that are incompatible with current parts but are not owned:
            List<HeroPart> incompatibles = GetExcludingParts(partUID);
            //if there are incompatible parts, do this stuff, and return.

            if (incompatibles.Count > 0)
            {
                foreach (HeroPart incompat in incompatibles)
                {
                    DataModelMesh mesh = MeshManager.Instance.GetMeshData(incompat.meshUid);
                    // Sort buttons are offset by one from slot indexes, so a blocking part of type
                    // 101 (slot 1) pulses child 2; child 0 is the button ResetPanel selects by
                    // default.
                    int slotInButtons = (int)mesh.meshType - 100 + 1;
                    Transform icon = sortButtonParent.GetChild(slotInButtons);
                    tweenFinishCount = 0;
                    iTween.ScaleTo(icon.gameObject, iTween.Hash("scale", new Vector3(1.25f, 1.25f, 1.25f), "time", 0.5f, "easetype", "easeOutBack", "looptype", "pingPong", "oncomplete", "FinishedTween", "oncompleteparams", icon.gameObject, "oncompletetarget", this.gameObject));
                    iTween.ValueTo(icon.gameObject, iTween.Hash("from", new Color(0, 0.6784314f, 0.65882355f), "to", Color.red, "time", 0.25f, "easetype", "easeOutBack", "looptype", "pingpong", "onupdate", "SetColor"));
                }
                return;
            }
		}

	    // The asset key is the enum name without its first four characters, lowercased, e.g.
	    // HeroHair gives "hair" and HeroBackground gives "background"; HeroHand is set to "hand"
	    // directly.
	    string assetKey = meshType == DataModel.MeshType.HeroHand ? "hand" : meshType.ToString().Substring(4).ToLower();

	    // check to see if something is loading already
	    if (LoadingPartInSlot(assetKey))
		    return;

		// A selection for a slot whose load is still pending has already returned above, dropped
		// rather than queued.
		Debug.Log("Create a " + partName + " in the " + meshType + " slot");
	    int slot = (int)meshType - 100;
        // Ends up as the name undo uses for the previous part: the removed object's name, "clear"
        // for an untextured background, or empty when the slot was already empty.
        string partToRemove = string.Empty;
        // The hero's body is looked up with inactive objects included: the hero is built at login,
        // while it is hidden until the profile or its editor shows it.

        if (partName == "clear")
        {
            // The clear path never adds to loadingParts; List.Remove just returns false when the
            // key is absent.
            loadingParts.Remove(assetKey + "/" + partName);

            if (meshType == DataModel.MeshType.HeroBackground)
            {
                // Replace the hero background skin with a blue dye
                if (_heroMat.mainTexture != null)
                {
                    // With a texture applied, the background renderer's object name is kept for
                    // undo and the saved background part is dropped.
                    partToRemove = editorHero.GetComponentInChildren<Renderer>(true).gameObject.name;
                    RemoveFromDataModel(DataModel.MeshType.HeroBackground);
                }
                else
                {
                    partToRemove = "clear";
                }

                _heroMat.mainTexture = null; // just setting it back to a white texture in case we put a mesh there

                // The renderer is found with inactive children included, and a HeroPart is added
                // when missing so the default colour can be applied through it.
                var renderer = editorHero.GetComponentInChildren<Renderer>(true);
                var heroPart = renderer.gameObject.GetComponent<HeroPart>();
                if (heroPart == null)
                {
                    heroPart = renderer.gameObject.AddComponent<HeroPart>();
                }

                var colorsOriginal = new List<Color>();
                colorsOriginal.Add(new Color(0, 0, 250f / 255f));
                // The single colour (0, 0, 250 out of 255), with no presets, is passed as the
                // costume texture colours.
                heroPart.UpdateTexture(colorsOriginal, new List<ColorPreset>(),"costume", null);

            }
            else if (displayedParts[slot] != null)
            {
                // Remove the part
                partToRemove = displayedParts[slot].name;
                RemoveFromDataModel(meshType);
                Destroy(displayedParts[slot]);
            }
        }
        else
        {
            // The entry is the part's asset path, e.g. "hair" + "/" + "spiky" gives "hair/spiky"; it stays
            // in loadingParts until removed elsewhere, and ArePartsLoading reports true while any
            // entry remains.
            loadingParts.Add(assetKey + "/" + partName);
            if (meshType == DataModel.MeshType.HeroBackground)
            {
                if (_heroMat.mainTexture != null)
                {
                    partToRemove = editorHero.GetComponentInChildren<Renderer>(true).gameObject.name;
                    RemoveFromDataModel(DataModel.MeshType.HeroBackground);
                }
                else
                {
                    partToRemove = "clear";
                }

                // hack since going into sub folders
                AssetBundleManager.SetSourceAssetBundleDirectoryBase();
                // The texture is loaded onto the hero's existing renderer, so the background never
                // occupies a displayedParts entry here.
                StartCoroutine(assetBundleLoader.LoadTextureAsync(assetKey, partName, editorHero.GetComponentInChildren<Renderer>(true), existingPart)); 
            }
            else
            {
                if (displayedParts[slot] != null)
                {
                    partToRemove = displayedParts[slot].name;
                    RemoveFromDataModel(meshType);
                    Destroy(displayedParts[slot]);
                }

				// hack since going into sub folders
				AssetBundleManager.SetSourceAssetBundleDirectoryBase();
                // Other parts are spawned under the anchor from GetPartParentTransform, and the
                // slot index is passed along to the loader.
                StartCoroutine(assetBundleLoader.InstantiateGameObjectAsync(assetKey, partName, GetPartParentTransform(meshType), slot, existingPart));
            }
        }

        // Loads and ignoreUndo calls change neither the timestamp nor the undo history.
        if (existingPart == null && !ignoreUndo)
        {
	        DesignInfo designInfo = DesignManager.Instance.GetUserHero();

	        // If the background has already been updated there may not be a value for the partName
	        if (designInfo != null)
	        {
		        // update timestamp
		        designInfo.lastChange = System.DateTime.Now.Ticks;

		        if ( meshType == DataModel.MeshType.HeroBackground )
		        {
			        // Background names have every "_tex" removed before undo, e.g. an object named
			        // "stars_tex" is recorded as "stars".
			        partToRemove = partToRemove.Replace("_tex", string.Empty);
		        }

		        // undo redo for part removal and addition
		        ShapeManager.Instance.AddToUndo(meshType, partName, partToRemove); 
	        }
        }
    }

    /// <summary>
    /// True while loadingParts holds any entry for this slot's asset key.
    /// </summary>
    private bool LoadingPartInSlot(string assetKey)
    {
        foreach (var part in loadingParts)
        {
            // The key is matched with its "/", so "back" does not match a "background/" entry.
            if (part.StartsWith(assetKey + "/"))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Maps a mesh type to the hero transform its part is spawned under. The background uses the
    /// renderer object itself, and any type not listed returns null.
    /// </summary>
    private Transform GetPartParentTransform(DataModel.MeshType meshType)
    {
		if (meshType == DataModel.MeshType.HeroBack) { return editorHero.backTransform; }
		if (meshType == DataModel.MeshType.HeroHand) { return editorHero.rightHandTransform; }
		if (meshType == DataModel.MeshType.HeroAura) { return editorHero.auraTransform; }
		if (meshType == DataModel.MeshType.HeroBase) { return editorHero.baseTransform; }
		if (meshType == DataModel.MeshType.HeroBackground) { return editorHero.GetComponentInChildren<Renderer>(true).transform; }

		if (meshType == DataModel.MeshType.HeroHead) { return editorHero.headTransform; }
		if (meshType == DataModel.MeshType.HeroHair) { return editorHero.hairTransform; }
		if (meshType == DataModel.MeshType.HeroEye) { return editorHero.eyeTransform; }
		if (meshType == DataModel.MeshType.HeroNose) { return editorHero.noseTransform; }
		if (meshType == DataModel.MeshType.HeroMouth) { return editorHero.mouthTransform; }
		if (meshType == DataModel.MeshType.HeroEar) { return editorHero.earTransform; }
		if (meshType == DataModel.MeshType.HeroBeard) { return editorHero.beardTransform; }

        return null;
    }

    private List<string> GetPartsForSlot(DataModel.MeshType meshType)
    {
		return MeshManager.Instance.GetMeshIdsByType(meshType);
    }

    /// <summary>
    /// The background's HeroPart sits on the renderer object. For other slots, the first HeroPart
    /// under the anchor is returned, or null if the slot is empty. Unity's GetComponentInChildren
    /// also checks the anchor itself and skips inactive children by default.
    /// </summary>
    public HeroPart GetPartInSlot(DataModel.MeshType meshType)
    {
        HeroPart part = null;
        Transform child = GetPartParentTransform(meshType);
        if (meshType == DataModel.MeshType.HeroBackground)
        {
            part = child.gameObject.GetComponent<HeroPart>();
        }
        else
        {
            part = child.gameObject.GetComponentInChildren<HeroPart>();
        }
        return part;
    }

    /// <summary>
    /// Applies a colour preset to the selected slot. The index is the one character after the first
    /// "(" in the button name, e.g. "Preset (3)" gives 3; int.Parse throws on a non-digit. Beard
    /// always uses the shared hair colours. Hair does too, unless a shown part's name contains
    /// "medusa", in which case it uses the part's own presets. The timestamp is updated even when
    /// the slot holds no part.
    /// </summary>
    public void SetColourPreset(GameObject button, bool ignoreUndo = false)
    {
        HeroPart part = GetPartInSlot(selectedSlot);
        if ( part != null)
        {
            string indexString = button.name.Substring(button.name.IndexOf('(') + 1, 1);
            int index = int.Parse(indexString);

            bool hasMedusaHair = false;
            foreach (var hero in editorHero.GetComponentsInChildren<HeroPart>())
            {
                if (hero.gameObject.name.Contains("medusa"))
                {
                    hasMedusaHair = true;
                }
            }

            // for medusa hair, and medusa hair only (for now), 
            // the hair and beard selection gets coloured by the referenced parts palette, ensuring that eyes etc remain unchanged.
            if ((selectedSlot == DataModel.MeshType.HeroHair && hasMedusaHair == false) || selectedSlot == DataModel.MeshType.HeroBeard)
            {
                ShapeManager.Instance.AddToUndo(DataModel.MeshType.HeroHair, hairColour);
                hairColour = hairColours[index];

                foreach (var hero in editorHero.GetComponentsInChildren<HeroPart>())
                {
                    hero.SetColourSkinHair(hairColours[index], false);
                }

				DesignInfo designInfo = DesignManager.Instance.GetUserHero();
				if (designInfo != null && designInfo.heroData != null)
				{
					designInfo.heroData.hairColor = DataModelShape.Color32ToSerializableColor(hairColour);
				}
            }
            else
            {
                if (!ignoreUndo)
                {
                    // Undo stores the part's current target colours and hue targets before the
                    // preset overwrites them.
                    Color[] colors = new Color[part.crep.Length];
                    for (int i = 0; i < colors.Length; i++)
                    { colors[i] = part.crep[i].targetColor; }
                    ShapeManager.Instance.AddToUndo(selectedSlot, colors, part.hueTargets);
                }
                part.SetColourPreset(index);
            }
        }

	    DesignInfo timestampDesignInfo = DesignManager.Instance.GetUserHero();
	    if (timestampDesignInfo != null)
	    {
		    timestampDesignInfo.lastChange = System.DateTime.Now.Ticks;
	    }
    }

    /// <summary>
    /// Uses the pressed swatch's colour and records undo.
    /// </summary>
    public void SetSkinColourButtonPressed(UISprite colourSprite)
    {
        SetSkinColour(colourSprite.color, false);
    }

    /// <summary>
    /// Records the previous skin colour for undo unless told not to, then applies the new one as
    /// skin (true) to every HeroPart on the hero and stores it in the hero data when present.
    /// </summary>
    public void SetSkinColour(Color colour, bool ignoreUndo = false)
    {
        if (!ignoreUndo)
        { ShapeManager.Instance.AddToUndo(DataModel.MeshType.HeroSkin, skinColour); }
        skinColour = colour;
        foreach (var hero in editorHero.GetComponentsInChildren<HeroPart>())
        {
            hero.SetColourSkinHair(colour, true);
        }

		DesignInfo designInfo = DesignManager.Instance.GetUserHero();
		if (designInfo != null && designInfo.heroData != null)
		{
			designInfo.heroData.skinColor = DataModelShape.Color32ToSerializableColor(skinColour);
		}
    }

    /// <summary>
    /// colour must equal an entry of hairColours exactly: Array.IndexOf returns -1 otherwise, and
    /// hairColours[-1] throws IndexOutOfRangeException. No undo is recorded here, unlike
    /// SetColourPreset.
    /// </summary>
    public void SetHairColour(Color colour)
    {
        int index = System.Array.IndexOf(hairColours, colour);
        hairColour = hairColours[index];
        foreach (var hero in editorHero.GetComponentsInChildren<HeroPart>())
        {
            hero.SetColourSkinHair(hairColours[index], false);
        }

		DesignInfo designInfo = DesignManager.Instance.GetUserHero();
		if (designInfo != null && designInfo.heroData != null)
		{
			designInfo.heroData.hairColor = DataModelShape.Color32ToSerializableColor(hairColour);
		}
    }
    #endregion

    /// <summary>
    /// Pushes a copy of the current hero data as one undo entry, then clears every slot showing a
    /// part and the background without recording further undo.
    /// </summary>
    public void ResetHero()
    {
        DesignInfo designInfo = DesignManager.Instance.GetUserHero();

        if (designInfo != null && designInfo.heroData != null)
        {
            DataModelHero data = DesignManager.Instance.GetUserHero().heroData;

            DataModelHero undoData = new DataModelHero();
            undoData.animationFrame = data.animationFrame;
            undoData.animationName = data.animationName;
            undoData.hairColor = data.hairColor;
            undoData.parts = data.parts != null ? new List<DataHeroPartSetup>(data.parts) : null;
            undoData.skinColor = data.skinColor;

            ShapeManager.Instance.AddToUndo(undoData);
        }

        for (int i = 0; i < displayedParts.Length; i++)
        {
            if (displayedParts[i] != null)
            {
                // The slot's mesh type is reached by offsetting from HeroHair by the slot index.
                SelectPart(DataModel.MeshType.HeroHair + i, "clear", null, true);
            }
        }
        SelectPart(DataModel.MeshType.HeroBackground, "clear", null, true);
    }

    /// <summary>
    /// True while any asset load is still listed in loadingParts.
    /// </summary>
    public bool ArePartsLoading()
    {
        // check the asset load queue
        if (loadingParts.Count > 0)
            return true;

        return false;
    }
}
