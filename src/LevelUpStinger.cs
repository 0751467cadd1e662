/*
 * Plays the level-up presentation and the lucky-dip card reveal. ShowLevelUpStinger credits the
 * tokens, fills in the level number, name and icon, blocks the other UI and starts iTween
 * animations. The completion callbacks of those animations, named by string and sent to this
 * object, drive the rest: a punch, the name reveal, then one falling token per award, each adding
 * one to the money box. A second call while the stinger is visible only raises the level shown. On
 * the lucky-dip path, a mesh is stored and its large image is cached. GiveReward then waits for
 * the mesh, swaps in a flipping card, records the mesh in the user's tag categories and unlocks
 * it. Close and ResetLuckyDip restore the UI, and language changes swap the 3D title text.
 */
using UnityEngine;
using SmartLocalization;
using System;
using ArabicSupport;
using System.Collections;
using System.Collections.Generic;
using System.IO;


public class LevelUpStinger : MonoBehaviour
{
    // Properties
    public bool IsVisible
	{
		// Reflects the root's active state in the hierarchy, so an inactive parent also counts as
		// hidden.
		get { return rootObject.activeInHierarchy; }
	}

    // Public Vars
    public static LevelUpStinger Instance;
    //
    public Transform text3dParent;
    //
    public GameObject cardPrefab;
    /// <summary>
    /// Placeholder card dropped into view before the awarded mesh is known.
    /// </summary>
    public GameObject cardDummyPrefab;
    //
    public Transform cardDummyStartTransform;
    /// <summary>
    /// Destination of the dummy card drop.
    /// </summary>
    public Transform cardDummyEndTransform;
    //
    public GameObject rootObject;
    public GameObject levelUpStingerParentObject;
    public GameObject gumballMachine;
    public GameObject uiPanel;
    public TextMesh levelNumberTextMesh;
    public TextMesh levelNameTextMesh;
    public Light levelUpLight;
    public GameObject levelIcon;
    public Renderer levelIconRenderer;
    public GameObject maskedMakerBoy;
    public GameObject maskedMakerGirl;
    // Tweening properties
    public float levelNameTweenTime = 2.5f;
    public float levelUpLightMoveTime = 3f;
    public float levelUpScaleTime = 2f;
    public float levelIconRotateTime = 3f;
    public float makersTweenTime = 2f;
    public float punchRotationTime = 0.85f;
    public float starTweenTime = 3f;
    // Tokens
    public GameObject tokenPrefab;
    public Transform tokenstartTransform;
    public Transform tokenEndTransform;
    // Money box
    public GameObject moneyBoxObject;
    public TextMesh moneyBoxText;
    public GameObject pigObject;
    public Color pigPulseColour;
    //
    public bool luckyDipInProgress;
    public Vector3 punchRotationAmount;
    public GameObject leftStar;
    public GameObject rightStar;
    // Existing progress
    public GameObject existingProgressLevelUpObject;
    public UILabel existingProgressLabel;
    // More tokens
    public GameObject rewardsButton;
    public GameObject rewardsButtonCenter;
    public GameObject rewardsButtonOuter;
    public Material rewardShapeMaterial;
    public GameObject rewardTextBar;
    public TextMesh shapeNameTextMesh;
    public Transform rewardsCoinTurnPosition;
    public GameObject rewardsHandleObject;
    public GameObject capsulePrefab;
    public Transform shapePositionTransform;
    public ParticleSystem smokeExplosionParticle;
    public Transform newCoinTransform;
    public GameObject rewardsLeftArrow;
    public GameObject rewardsRightArrow;
    public GameObject boySpeechBubble;
    public UILabel boySpeechLabel;
    public GameObject tappingFinger;
    public Transform genericTappingTransform;
    public Transform signalTapTransform;
    public Transform pigTapTransform;

    // Private Vars
    private Vector3 _rootObjectInitialPosition;
    private Vector3 _rewardsCoinInitialLocalPosition;
    private Vector3 _initialRewardsCoinScale;
    private Quaternion _handleInitialLocalRotation;
    private float _rewardsButtonCenterInitialLocalYPosition;
    private Quaternion _pigInitialLocalRotation;
    private GameObject _shapeRewardObject;
    private GameObject _dummyCard;
    private DataModelMesh _meshToAward;
    /// <summary>
    /// Guards SwitchToRewards so it runs once per showing; ShowLevelUpStinger resets it.
    /// </summary>
    private bool _showingRewards;
    /// <summary>
    /// Number of tokens dropped; also identifies the last token in TokenDropComplete.
    /// </summary>
    private int _tokensToAward;
    private bool _pressedSignal;
    private Vector3 _initialSignalScale;

    // Multiple levels and rewards vars
    private GameObject _card;

 
    // Use this for initialization
    void Awake()
    {
        // The last instance to wake becomes the shared one.
        Instance = this;
        // Restored on every showing, because SwitchToRewards slides the root to x = -3.5.
        _rootObjectInitialPosition = rootObject.transform.position;
        _rewardsButtonCenterInitialLocalYPosition = rewardsButtonCenter.transform.localPosition.y;
        _pigInitialLocalRotation = moneyBoxObject.transform.localRotation;
        _handleInitialLocalRotation = rewardsHandleObject.transform.localRotation;
        LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
        // Called once directly so the 3D title matches the current language from the start.
        OnLanguageChanged(LanguageManager.Instance);
    }

    void OnDestroy()
    {
        // Skips the unsubscribe when no LanguageManager exists during teardown.
        if (LanguageManager.HasInstance)
        {
            LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
        }
    }

    void OnLanguageChanged(LanguageManager thisLanguageManager)
    {
        if (thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-CHS" ||
            thisLanguageManager.CurrentlyLoadedCulture.languageCode == "zh-HK")
        {
            // Both Chinese codes share one text; a replacement is made only when the current
            // child's name lacks the wanted word, so repeated events for the same text do nothing.
            if (text3dParent.childCount == 0 || !text3dParent.GetChild(0).name.Contains("chinese"))
            {
                if (text3dParent.childCount > 0)
                {
                    Destroy(text3dParent.GetChild(0).gameObject);
                }
                GameObject text3d = GameObject.Instantiate(Resources.Load("3d_text/chinese"), text3dParent.transform.position, Quaternion.identity) as GameObject;
                text3d.transform.parent = text3dParent;
                text3d.transform.localScale = Vector3.one;
                text3d.transform.localPosition = Vector3.zero;
            }
        }
        else {
            // Every other language uses the English 3D text.
            if (text3dParent.childCount == 0 || !text3dParent.GetChild(0).name.Contains("english"))
            {
                if (text3dParent.childCount > 0)
                {
                    Destroy(text3dParent.GetChild(0).gameObject);
                }
                GameObject text3d = GameObject.Instantiate(Resources.Load("3d_text/english"), text3dParent.transform.position, Quaternion.identity) as GameObject;
                text3d.transform.parent = text3dParent;
                text3d.transform.localScale = Vector3.one;
                text3d.transform.localPosition = Vector3.zero;
            }
        }
    }

    public void SetMeshToAward(DataModelMesh dataModelMesh)
    {
        // The mesh is held for the reveal only while the explorer is open on its "luckyDip" panel
        // and a dip is running; otherwise the shape is unlocked silently straight away.
        if (ShapeExplorer.Instance.rootObject.activeSelf && ShapeExplorer.Instance.VisibleRightPanel=="luckyDip" && luckyDipInProgress)
        {
            _meshToAward = dataModelMesh;
            FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + _meshToAward.uniqueID + "_lrg.png");
            // The image is downloaded only when no cached PNG exists for this mesh.
            if (!fileInfo.Exists)
            {
                StartCoroutine("GetLuckyDipCardImage");
            }
        }
        else
        {
            ShapeExplorer.Instance.SilentlyUnlockShape(dataModelMesh);
        }
    }

    private IEnumerator GetLuckyDipCardImage()
    {
        // Captured before the yield, because GiveReward or ResetLuckyDip may clear _meshToAward
        // while the download runs.
        string meshId = _meshToAward.uniqueID;
        // URL
		string location = "http://3d.shapes.example/img/mesh/" + meshId + "_lrg.jpg";

        // Request texture from server
		yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, "", 2, true));
        Texture2D tex = SocialManager.Instance.m_dRequestedTextures[location];
        // Takes the texture out of the shared dictionary once it has been read.
        SocialManager.Instance.m_dRequestedTextures.Remove(location);

        // Create texture and merge with overlay
        if (tex != null)
        {
            // Save to disk
            FileInfo fileInfo = new FileInfo(MakerAssets.PATH_MESHES + meshId + "_lrg.png");
            FileStream fs = fileInfo.OpenWrite();
            // The downloaded texture is re-encoded as PNG for the local cache.
            byte[] finalImageBytes = tex.EncodeToPNG();
            // Overwrite existing local images
            fs.SetLength(0);
            fs.Flush();
            fs.Write(finalImageBytes, 0, finalImageBytes.Length);
            fs.Close();

            // Set the image on the card
            if (_card != null && _card.GetComponent<Card>().dataModelMesh.uniqueID == meshId)
            {
                // Show this image
                _card.GetComponent<Card>().ShowImage(false);
            }
        }
    }

    public void ShowLevelUpStinger(int level, string levelName, int tokensToAward, bool containsExistingProgress = false)
    {
        // Full setup happens only when the stinger is hidden; otherwise only the level data is
        // refreshed.
        if (!rootObject.activeSelf)
        {
            if (ShapeManager.Instance.isEditorEnabled)
            {
                ShapeManager.Instance.ShowLoadingIndicator(true);
            }
            else
            {
                foreach (GameObject uiBlocker in DesignManager.Instance.uiBlockers)
                {
                    if (uiBlocker != null)
                    {
                        uiBlocker.SetActive(true);
                    }
                }
            }

            _pressedSignal = false;
            _tokensToAward = tokensToAward;
            luckyDipInProgress = false;
            _showingRewards = false;

            uiPanel.SetActive(false);

            // Increment the user's token total and set the tokens in the UI
            SocialManager.Instance.tokens += tokensToAward;
            UserSettings.Instance.buttonProfileTokensLabel.text = SocialManager.Instance.tokens.ToString();

            rootObject.transform.position = _rootObjectInitialPosition;
            // Starts at zero scale, grows to 1.4 and then calls LevelStingerTweenComplete.
            levelUpStingerParentObject.transform.localScale = Vector3.zero;
            levelUpStingerParentObject.transform.rotation = Quaternion.identity;

            moneyBoxText.text = (SocialManager.Instance.tokens - tokensToAward).ToString();
            boySpeechBubble.SetActive(false);

            // Level numbers and level icons
            levelNumberTextMesh.text = level.ToString();
            levelNameTextMesh.text = levelName;
            levelNameTextMesh.gameObject.SetActive(false);

            foreach (Material material in levelIconRenderer.materials)
            {
                // The icon is loaded by level number, so level 5 uses "level_icons/lvl_5" as both
                // the main and emission texture.
                material.mainTexture = Resources.Load("level_icons/lvl_" + level) as Texture2D;
                material.SetTexture("_EmissionMap", Resources.Load("level_icons/lvl_" + level) as Texture2D);
            }

            // Fly token pig into view
            moneyBoxObject.SetActive(true);

            // Show the rewards button
            rewardsButton.SetActive(true);

            // Show the stinger
            rootObject.SetActive(true);

            // Stop Pig from spinning
            StopPigRotations();

            // Scale up
            iTween.ScaleTo(levelUpStingerParentObject, iTween.Hash("scale", Vector3.one * 1.4f, 
                                                                    "time", levelUpScaleTime, 
                                                                    "easetype", "easeInExpo", 
                                                                    "oncomplete", "LevelStingerTweenComplete", 
                                                                    "oncompletetarget", this.gameObject));

            // Start level icon rotation
            iTween.RotateBy(levelIcon, iTween.Hash("y", -1, 
                "islocal", true, 
                "time", levelIconRotateTime, 
                "easetype", "linear", 
                "looptype", "loop"));

            // Makers bobbing up and down
            iTween.ScaleTo(maskedMakerBoy, iTween.Hash("scale", maskedMakerBoy.transform.localScale * 0.95f, 
                "time", makersTweenTime, 
                "islocal", true,
                "easetype", "easeInOutQuad", 
                "looptype", "pingPong"));
            iTween.ScaleTo(maskedMakerGirl, iTween.Hash("scale", maskedMakerGirl.transform.localScale * 0.95f, 
                "time", makersTweenTime, 
                "islocal", true,
                "easetype", "easeInOutQuad", 
                "looptype", "pingPong"));

            // Start Star turns
            iTween.RotateBy(leftStar, iTween.Hash("z", -1, 
                "islocal", true, 
                "time", starTweenTime, 
                "easetype", "linear", 
                "looptype", "loop"));
            iTween.RotateBy(rightStar, iTween.Hash("z", 1, 
                "islocal", true, 
                "time", starTweenTime, 
                "easetype", "linear", 
                "looptype", "loop"));

            // Flash the signal buttons
            iTween.ColorTo(rewardsButtonCenter, iTween.Hash("color", Color.red,
                "time", 0.5f,
                "easetype", "easeInOutCubic", 
                "looptype", "pingPong"));
            iTween.ColorTo(rewardsButtonOuter, iTween.Hash("color", Color.red,
                "time", 0.5f,
                "easetype", "easeInOutCubic",
                "looptype", "pingPong"));
            iTween.ColorTo(pigObject, iTween.Hash("color", pigPulseColour,
                                                    "time", 0.5f,
                                                    "easetype", "easeInOutCubic",
                                                    "looptype", "pingPong"));

            // Sweep the spot light across the boys
            iTween.MoveTo(levelUpLight.gameObject, iTween.Hash("x", -levelUpLight.transform.localPosition.x,
                                                            "delay", levelUpScaleTime - 0.5f,
                                                            "time", levelUpLightMoveTime,
                                                            "islocal", true,
                                                            "easetype", "easeInOutCubic"));
            if (ShapeManager.Instance.isEditorEnabled)
            {
                ShapeManager.Instance.ShowLoadingIndicator(true);
            }
            else
            {
                DesignManager.Instance.ShowLoadingIndicator(true);
            }
        }
        else
		{
			// Only a higher level replaces the one shown: showing 4, a call with 6 shows 6 and a
			// call with 3 is ignored. This branch credits no tokens and drops none.
			if(level>int.Parse(levelNumberTextMesh.text))
			{
				// Set  new data
				levelNumberTextMesh.text = level.ToString();
				levelNameTextMesh.text = levelName;
				
				// Level icons
				foreach (Material material in levelIconRenderer.materials)
				{
					material.mainTexture = Resources.Load("level_icons/lvl_" + level) as Texture2D;
					material.SetTexture("_EmissionMap", Resources.Load("level_icons/lvl_" + level) as Texture2D);
				}
			}
		}

        // See if this level up contains existing progress
        if (containsExistingProgress)
        {
            // Applies in both branches; the label pops in with a bounce from zero scale.
            existingProgressLevelUpObject.transform.localScale = Vector3.zero;
            existingProgressLevelUpObject.SetActive(true);
            iTween.ScaleTo(existingProgressLevelUpObject, iTween.Hash("scale", Vector3.one, "time", 0.75f, "easetype", "easeOutBounce"));
            String labelText = LanguageManager.Instance.GetTextValue("LevelUpExistingProgress")
                .Replace("<arg_level>", level.ToString())
                .Replace("<arg_level_name>", levelName);
            if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            {
                // Persian text is passed through ArabicFixer.Fix before it is shown.
                labelText = ArabicFixer.Fix(labelText);
            }
            existingProgressLabel.text = labelText;
        }

        // Reported after every call, including calls that only refresh the level.
        SocialManager.Instance.UserHasSeenLevelUp(HandleSocialEvents.Instance.gameObject);
    }



    public void Close(bool forcedClose = false)
    {

        SocialManager.Instance.userHasLevelledUpBefore = true;

        if (ShapeManager.Instance.isEditorEnabled)
        {
            ShapeManager.Instance.HideLoadingIndicator();
        }
        else
        {
            foreach (GameObject uiBlocker in DesignManager.Instance.uiBlockers)
            {
                // Null entries are skipped, as in the loop that turns the blockers on.
                if (uiBlocker != null)
                {
                    uiBlocker.SetActive(false);
                }
            }
        }

        StopCoroutine("ShowTappingFinger");

        tappingFinger.SetActive(false);

        // Hide UI
        existingProgressLevelUpObject.SetActive(false);

        // Reset everything
        uiPanel.SetActive(false);
        // Destroys the dummy card and shape reward; the real card is left for ResetLuckyDip.
        ClearReward();
        rootObject.SetActive(false);
        if (ShapeManager.Instance.isEditorEnabled)
        {
            ShapeManager.Instance.HideLoadingIndicator();
        }
        else
        {
            DesignManager.Instance.HideLoadingIndicator();
        }
    }

    void LevelStingerTweenComplete()
    {
        // Punches the stinger, reveals the name after 1 s and starts dropping tokens after 2.5 s.
        iTween.PunchRotation(levelUpStingerParentObject, iTween.Hash("amount", punchRotationAmount, "time", punchRotationTime, "oncomplete", "PunchRotationComplete", "oncompletetarget", this.gameObject));
        StartCoroutine("RevealLevelName");
        StartCoroutine("CreateLevelTokensToDrop");
    }

    void PunchRotationComplete()
    {
        // Eases the stinger back to zero rotation after the punch.
        iTween.RotateTo(levelUpStingerParentObject, Vector3.zero, 1f);
    }


    IEnumerator RevealLevelName()
    {
        yield return new WaitForSeconds(1f);
        levelNameTextMesh.gameObject.SetActive(true);
        iTween.PunchRotation(levelNameTextMesh.gameObject, iTween.Hash("z", 8.5f, "islocal", true, "time", 1.5f));
    }

    IEnumerator CreateLevelTokensToDrop()
    {
        yield return new WaitForSeconds(2.5f);
        for (int i = 0; i < _tokensToAward; i++)
        {
            // Show the coin and tween along start path
            var token = GameObject.Instantiate(tokenPrefab, tokenstartTransform.position, tokenPrefab.transform.rotation) as GameObject;
            // Named by index so TokenDropComplete can tell which token landed.
            token.name = i.ToString();
            iTween.MoveTo(token, iTween.Hash("position", tokenEndTransform.transform.position, 
                "time", 1f, 
                "easetype", "easeInQuart", 
                "oncomplete", "TokenDropComplete",
                "oncompletetarget", this.gameObject,
                "oncompleteparams", token));
            // Tokens start 0.35 s apart and fall for 1 s each, so 3 tokens land at 1, 1.35 and 1.7
            // s; with 0 tokens nothing drops and the pig never starts punching.
            yield return new WaitForSeconds(.35f);
        }
    }

    void TokenDropComplete(GameObject token)
    {
        int tokenNumber = int.Parse(token.name);
        Destroy(token);
        
        // Equal fall times keep the landings in index order, so index n - 1 is the last; only its
        // punch goes on to StartPigRotations.
        if (tokenNumber == _tokensToAward - 1)
        {
            iTween.PunchRotation(moneyBoxObject, iTween.Hash("amount", Vector3.one * 10f, 
                                                            "time", 0.5f,
                                                            "oncomplete", "StartPigRotations", "oncompletetarget", this.gameObject));
        }
        else
        {
            iTween.PunchRotation(moneyBoxObject, Vector3.one * 10f, 0.5f);
        }

        // Add the token
        moneyBoxText.text = (int.Parse(moneyBoxText.text) + 1).ToString();
    }

    void StartPigRotations()
    {
        // First punch after 2 s, then one every 3 s until StopPigRotations.
        InvokeRepeating("PunchPigRotation", 2f, 3f);
    }

    void PunchPigRotation()
    {
        iTween.PunchRotation(moneyBoxObject, iTween.Hash("z", 15f, "time", 1f));
    }

    void StopPigRotations()
    {
        CancelInvoke("PunchPigRotation");
        moneyBoxObject.transform.localRotation = _pigInitialLocalRotation;
    }


    // *************************************	Multiple levels and rewards methods ******************************************

    public void SwitchToRewards()
    {
        if (_showingRewards)
        {
            return;
        }
        _showingRewards = true;

        // Presses the button center down to y 0 over 0.5 s; the second tween lifts it back just
        // after.
        iTween.MoveTo(rewardsButtonCenter, iTween.Hash("y", 0f,
                                                "islocal", true,
                                                "time", 0.5f));
        iTween.MoveTo(rewardsButtonCenter, iTween.Hash("y", _rewardsButtonCenterInitialLocalYPosition,
                                                "islocal", true,
                                                "time", 0.5f,
                                                "delay", 0.51f));

        // Get stinger off the stage
        iTween.MoveTo(rootObject, iTween.Hash("delay", 0.25f,
                                                    "x", -3.5f,
                                                    "time", 1f,
                                                    "easetype", "easeInOutBack"));
        iTween.RotateTo(levelUpStingerParentObject, iTween.Hash("delay", 0.25f,
                                                               "y", -45f,
                                                               "time", 1f,
                                                                "easetype", "linear"));
    }

    private void DropCapsule()
    {
        // Show the dummy card and tween it to its end position
        _dummyCard = GameObject.Instantiate(cardDummyPrefab, cardDummyStartTransform.position, cardDummyPrefab.transform.rotation) as GameObject;

        // Set card appearance to the correct type
		string type = (ShapeManager.Instance.GetDesign()!=null && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Voxel) ? "blocker" : "shaper";
        _dummyCard.GetComponent<Renderer>().material.SetTexture("_MainTex", Resources.Load("cards/card_" + type + "_base") as Texture2D);

        // On landing, DummyCardDropped starts GiveReward.
        iTween.MoveTo(_dummyCard, iTween.Hash("position", cardDummyEndTransform.transform.position, 
            "time", 0.75f, 
            "easetype", "easeOutCubic", 
            "oncomplete", "DummyCardDropped",
            "oncompletetarget", this.gameObject));
    }

    void DummyCardDropped()
    {
        StartCoroutine("GiveReward");
    }

    public IEnumerator GiveReward()
    {
        // Checks once per frame until a mesh to award has been set.
        while (_meshToAward == null)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1f);

        // Instantiate the card
        _card = GameObject.Instantiate(cardPrefab, shapePositionTransform.position, Quaternion.identity) as GameObject;

        // Destroy the dummy card
        Destroy(_dummyCard);

        // Reveal the image
        var card = _card.GetComponent<Card>();
            card.luckyDip = true;
            card.SetMesh(_meshToAward);
        // Turns the card slightly, then FlipCard turns it to -180 and CardRotation starts the idle
        // spin.
        iTween.RotateTo(_card, iTween.Hash("y", 10, "time", 0.75f, "easetype", "easeOutSine", "oncomplete", "FlipCard", "oncompletetarget", this.gameObject));

		bool needsCategoryRefresh = false;
		foreach(DataModel.DataModelTag tag in _meshToAward.tagDatas)
		{
			// Only tags owned by the current user are recorded: the mesh id goes to the front of
			// an existing category, or into a new category.
			if(tag.userID==SocialManager.Instance.m_nUserID)
			{
				if(HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(tag.text))
				{
					HandleSocialEvents.Instance.meshInCategoriesIds[tag.text].Insert(0,_meshToAward.uniqueID);
				}
				else
				{
					HandleSocialEvents.Instance.meshInCategoriesIds.Add(tag.text, new List<string>(){_meshToAward.uniqueID});	
					needsCategoryRefresh = true;
				}
			}
		}
		// One refresh covers all categories created above.
		if(needsCategoryRefresh)
		{
			ShapePanelManager.Instance.RefreshUserCategories();
		}
		
		// Unlock this shape
        ShapeExplorer.Instance.UnlockShapeInGrids(_meshToAward.uniqueID, true);

        // Cleared so the next dip waits for a new mesh and ResetLuckyDip does not unlock this one
        // again.
        _meshToAward = null;
        luckyDipInProgress = false;
    }

    void FlipCard()
    {
        iTween.RotateTo(_card, iTween.Hash("y", -180, "time", 0.75f, "easetype", "easeInOutQuad", "oncomplete", "CardRotation", "oncompletetarget", this.gameObject));
    }

    void CardRotation()
    {
        // Rainbow rarity also plays the explorer's unlock particle.
        if (_card.GetComponent<Card>().dataModelMesh.rarity == "Rainbow")
        {
            ShapeExplorer.Instance.rainbowUnlockParticle.gameObject.SetActive(true);
            ShapeExplorer.Instance.rainbowUnlockParticle.Play();
        }
        // One full turn per 10 s, repeated.
        iTween.RotateBy(_card, iTween.Hash("y", 1f, "time", 10f, "easetype", "easeInOutBack", "looptype", "loop"));
    }

    public void ResetLuckyDip()
    {
        // Passing true also stops tweens on the machine's children.
        iTween.Stop(gumballMachine, true);

        if (_card != null)
        {
            Destroy(_card);
        }
        ShapeExplorer.Instance.rainbowUnlockParticle.Stop();
        ShapeExplorer.Instance.rainbowUnlockParticle.gameObject.SetActive(false);
        rewardsHandleObject.transform.localRotation = _handleInitialLocalRotation;
        rewardTextBar.SetActive(false);
        rewardTextBar.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        gumballMachine.SetActive(true);
        ClearReward();

        // release their lucky dip before they revealed the shape
        if (luckyDipInProgress)
        {
            // A dip reset after the mesh arrived but before GiveReward finished still unlocks the
            // shape, silently.
            if (_meshToAward != null)
            {
                ShapeExplorer.Instance.SilentlyUnlockShape(_meshToAward);
            }
        }
        luckyDipInProgress = false;
    }

    public void ClearReward()
    {
        // Unity's null check also skips objects that are already destroyed.
        if (_dummyCard != null)
        {
            Destroy(_dummyCard);
        }
        if (_shapeRewardObject != null)
        {
            Destroy(_shapeRewardObject);
        }
    }
}
