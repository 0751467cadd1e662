/*
 * Runs the screen shown after a design is completed. It shows a spinning reward card that bursts
 * into particles when tapped, then a standard panel whose share buttons sit under shields. In the
 * mini tutorial those shields are lifted one at a time, and each uncovered button jiggles while
 * the speech bubble gives a hint. It also opens the broadcast and record sub-panels. Other code
 * reaches the handler through the static Instance set in Awake. currentButtonIndex is shared by
 * ResetToStandardPanel, IconUsed and AdvanceCompleteStep, and _currentCompleteStep tracks where
 * PreviousCompleteStep should go back to.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class CompleteStepsHandler : MonoBehaviour {

    /// <summary>
    /// Set in Awake to the most recently awakened handler; callers elsewhere reach this screen
    /// through it.
    /// </summary>
    public static CompleteStepsHandler Instance;
    public GameObject completeMasterPanel;

    public GameObject[] buttonShields;
    public GameObject standardMasterPanel, standardRewardObject, standardRewardPanel, standardBottomPanel, inputTutorialObject, strikethroughPublic;
    public Mesh tokenRewardMesh, pointsRewardMesh;
    public GameObject tappingFinger;
    public GameObject broadcastPanel, recordMasterPanel, recordInProgressPanel, recordDisplayPanel;
    public SpeechBubble speechBubble;
    public GameObject skipButton, finishButton, overlay;
    public Renderer authorRenderer;
    public GameObject rewardExplosionParticlePrefab, pointsRewardParticlePrefab, tokensRewardParticlePrefab;
    public UILabel authorPhoneLabel;
    public UITexture authorPhoneTexture;
    public UIInput broadcastInput;
    public UILabel broadcastUsernameLabel;
    public UIToggle broadcastTermsToggle;
    public GameObject broadcastErrorTerms, broadcastErrorTokens, descriptionError;
    public GameObject recordButton;
    public UILabel broadcastUserTokenCountLabel;
    public GameObject deleteVideoWarningObject;

    public bool tutorial;
    /// <summary>
    /// Index into buttonShields of the button the tutorial is pointing at; StartMiniTutorial sets
    /// it to 0 and IconUsed moves it forward.
    /// </summary>
    int currentButtonIndex = 0;
    public bool hasDoneLastStep;
    /// <summary>
    /// ResetToStandardPanel sets it to 1, AdvanceCompleteStep raises it, and PreviousCompleteStep
    /// lowers it, leaving the complete flow when it is already 1.
    /// </summary>
    int _currentCompleteStep = 1;
    
    float timeRewardPanelOpened = 0;
    bool _tapShown = false;

    //Saving current complete step so if you press back we can go back to the right place
    public int CurrentCompleteStep
    {
        get { return _currentCompleteStep; }
        set { _currentCompleteStep = value; }
    }

    void Awake()
    {
        Instance = this;
        // The record button starts hidden; whether it is active decides if the tutorial has three
        // or four buttons in IconUsed.
        recordButton.SetActive(false);
    }

    void Update()
    {
        // The finger shows at most once per opening of the card: ResetToStandardPanel clears
        // _tapShown and ExplodeReward sets it, so tapping early suppresses the hint.
        if (standardRewardPanel.activeInHierarchy && !_tapShown)
        {
            //Show tapping finger after a few seconds of the card appearning, as a hint to tap it
            if (Time.time > timeRewardPanelOpened + 5)
            {
                tappingFinger.SetActive(true);
                _tapShown = true;
            }
        }
    }

    /// <summary>
    /// An active shield covers its button, so passing true locks every button.
    /// </summary>
    public void SetShieldVisibility(bool show)
    {
        foreach (GameObject shield in buttonShields)
        {
            shield.SetActive(show);
        }
    }

    public void ResetToStandardPanel(bool showReward)
    {
        broadcastPanel.SetActive(false);
        recordMasterPanel.SetActive(false);
		overlay.SetActive (true);

        standardMasterPanel.SetActive(true);

        // The reward panel and the bottom panel are mutually exclusive, so only one of them is
        // visible after this call.
        standardRewardPanel.SetActive(showReward);
        standardBottomPanel.SetActive(!showReward);
        
        if (showReward)
        {
            // Update compares against this stamp, so the tapping finger appears 5 seconds after
            // it.
            timeRewardPanelOpened = Time.time;

            _tapShown = false;
            tappingFinger.SetActive(false);

            // The points reward type gets the points mesh; every other reward type gets the token
            // mesh.
            standardRewardObject.GetComponent<MeshFilter>().mesh = ChallengeManager.Instance.activeChallenge.rewardType == Challenge.RewardType.points ? pointsRewardMesh : tokenRewardMesh;

            standardRewardObject.SetActive(true);
            standardRewardObject.GetComponent<BoxCollider>().enabled = true;

            // Stopping earlier tweens first keeps repeated calls from stacking looping rotations;
            // RotateBy with y = -1 is one full turn every 10 seconds, looped.
            iTween.Stop(standardRewardObject);
            iTween.RotateBy(standardRewardObject, iTween.Hash("y", -1f, "time", 10f, "easetype", "easeInOutQuad", "looptype", "loop"));

            
        }
        else
        {
            // In the tutorial, skip is offered instead of finish until IconUsed reaches the last
            // button.
            skipButton.SetActive(tutorial);
            finishButton.SetActive(!tutorial);
        }

        MaskedMakers.Instance.ShowMaskedMakersOnCompleteScreen();

        // Once the tutorial has uncovered at least one button, the hint for the current button is
        // repeated instead of the general text.
        if (tutorial && !AllShieldsActive())
        {
            string didYouKnowText;
            // Maps the tutorial index to a hint key; index 0 gives an empty key, and any index of
            // 3 or more gives the record hint.
            switch (currentButtonIndex)
            {
                case 0:
                    didYouKnowText = "";
                    break;
                case 1:
                    didYouKnowText = "SaveImage";
                    break;
                case 2:
                    didYouKnowText = "BroadcastDesign";
                    break;
                default:
                    didYouKnowText = "RecordVideo";
                    break;
            }

            speechBubble.SaySomething(didYouKnowText, "");
            
            // Check if button isn't already jiggling
            if (buttonShields[currentButtonIndex].transform.parent.GetComponent<iTween>() == null)
            {
                JiggleButton(buttonShields[currentButtonIndex].transform.parent.gameObject);
            }
        }
        else
        {
            string didYouKnowText;

            if (showReward == true)
                didYouKnowText = "ClaimReward";
            else
                didYouKnowText = tutorial ? "TutorialInputs" : "Standard";

            speechBubble.SaySomething(didYouKnowText, "");
        }

        // Coming back to this panel always counts as the first step for back navigation.
        _currentCompleteStep = 1;
    }

    /// <summary>
    /// Any inactive shield makes this false; an empty shield array returns true.
    /// </summary>
    public bool AllShieldsActive()
    {
        bool allShieldsActive = true;

        foreach (GameObject shield in buttonShields)
        {
            if (!shield.activeSelf)
            {
                allShieldsActive = false;
            }
        }

        return allShieldsActive;
    }

    /// <summary>
    /// Every shield goes up and the index goes to 0; the first button is uncovered later by
    /// AdvanceCompleteStep, once it finds all shields still active.
    /// </summary>
    public void StartMiniTutorial()
    {
        SetShieldVisibility(true);
        tutorial = true;
        currentButtonIndex = 0;
        inputTutorialObject.SetActive(true);
    }

    public void RewardReceived()
    {
        ResetToStandardPanel(false);
    }

    public void IconUsed(int index)
    {
        // The jiggle on the button just used stops before the index moves on.
        StopJiggleButton(buttonShields[currentButtonIndex].transform.parent.gameObject);
        
        // && binds tighter than ||, so the next index must be below 4 when the record button is
        // shown and below 3 otherwise. Without it, index 1 gives 2 and advances, while index 2
        // gives 3 and leaves the index unchanged.
        if (recordButton.activeSelf && index + 1 < 4 || !recordButton.activeSelf && index + 1 < 3)
        {
            currentButtonIndex = index + 1;

            // Only a still-shielded button is uncovered, so using an icon a second time does not
            // repeat its jiggle or hint.
            if (buttonShields[currentButtonIndex].activeSelf)
            {
                buttonShields[currentButtonIndex].SetActive(false);

                JiggleButton(buttonShields[currentButtonIndex].transform.parent.gameObject);

                string didYouKnowText;
                switch (currentButtonIndex)
                {
                    case 1:
                        didYouKnowText = "SaveImage";
                        break;
                    case 2:
                        didYouKnowText = "BroadcastDesign";
                        break;
                    default:
                        didYouKnowText = "RecordVideo";
                        break;
                }

                speechBubble.SaySomething(didYouKnowText, "");
            }

            
        }

        // This runs even when the index did not advance; reaching the last index (3 with the
        // record button, 2 without) swaps skip for finish.
        if (recordButton.activeSelf && currentButtonIndex == 3 || !recordButton.activeSelf && currentButtonIndex == 2)
        {
            skipButton.SetActive(false);
            finishButton.SetActive(true);
            
            // The closing hint is spoken only in the tutorial and only when hasDoneLastStep is
            // true.
            if(tutorial && hasDoneLastStep)
                speechBubble.SaySomething("AllDone", string.Empty);
        }
    }

    void JiggleButton(GameObject button)
    {
        // The button starts at +45 degrees and ping-pongs to -45 over one second each way, with an
        // overshooting ease.
        button.transform.localEulerAngles = new Vector3(0, 0, 45);
        iTween.RotateTo(button, iTween.Hash("z", -45f, "time", 1f, "easetype", "easeInOutBack", "looptype", "pingPong"));
    }

    void StopJiggleButton(GameObject button)
    {
        iTween.Stop(button);
        // This clears the tween and sets an identity world rotation, undoing the jiggle angle.
        button.transform.rotation = Quaternion.identity;
    }

    public void StopButtonJiggling()
    {
        foreach (GameObject shield in buttonShields)
        {
            StopJiggleButton(shield.transform.parent.gameObject);
        }
    }

	public void ExplodeReward()
	{
        // Only if there is an active challenge
        // Only tap once
	    if (ChallengeManager.Instance.activeChallenge == null || standardRewardPanel.activeInHierarchy == false)
		    return;

        // Stops Update from showing the tapping finger after the card has been tapped.
        _tapShown = true;

		// The card is hidden and the explosion is spawned where it stood.
		standardRewardObject.SetActive (false);
		Instantiate (rewardExplosionParticlePrefab, standardRewardObject.transform.position, pointsRewardParticlePrefab.transform.rotation);

		// Shakes the panel 10 units along its local x axis for one second.
		iTween.ShakePosition (standardMasterPanel, iTween.Hash ("x", 10f, "islocal", true, "time", 1f));

		if(ChallengeManager.Instance.activeChallenge.rewardType == Challenge.RewardType.points)
		{
			Instantiate (pointsRewardParticlePrefab, standardRewardObject.transform.position, pointsRewardParticlePrefab.transform.rotation);
		}
        else if (ChallengeManager.Instance.activeChallenge.rewardType == Challenge.RewardType.tokens)
		{
			Instantiate (tokensRewardParticlePrefab, standardRewardObject.transform.position, pointsRewardParticlePrefab.transform.rotation);
		    StartCoroutine(TokensReceived());
		}
	}

    IEnumerator TokensReceived()
    {
        // The two-second wait lets the particles play before the panel switches.
        yield return new WaitForSeconds(2f);
        RewardReceived();
    }

    public void PublicButtonPressed()
    {
        DesignInfo design = ShapeManager.Instance.GetDesign();
        // The strikethrough shows the private state: visible means not public, so the new public
        // state is read back after toggling.
        strikethroughPublic.SetActive(!strikethroughPublic.activeSelf);
        
        var currentlyPublic = !strikethroughPublic.activeSelf;
        SocialManager.Instance.ShareDesign(design.globalUID, currentlyPublic, HandleSocialEvents.Instance.gameObject);

        string didYouKnowText = currentlyPublic ? "PublicOn" : "PublicOff";

        if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
            didYouKnowText = ArabicSupport.ArabicFixer.Fix(didYouKnowText, false, false);

        speechBubble.SaySomething(didYouKnowText, "");
    }

    public void BroadcastButtonPressed()
    {
        // Error markers from an earlier attempt are cleared each time the panel opens.
        broadcastErrorTerms.SetActive(false);
        broadcastErrorTokens.SetActive(false);
        descriptionError.SetActive(false);

        MaskedMakers.Instance.HideMaskedMakersOnCompleteScreen(false);

        authorPhoneTexture.mainTexture = ReferenceManagerStart.Instance.polaroidUITexture.mainTexture;
        authorPhoneLabel.text = SocialManager.Instance.m_sUsername;
        // The limit leaves room for the fixed 29-character suffix and the username; with an
        // 8-character username it is 140 - 29 - 8 = 103.
        broadcastInput.characterLimit = 140 - " - made with Studio Quokka 3D".Length - SocialManager.Instance.m_sUsername.Length;
        
        DesignInfo design = ShapeManager.Instance.GetDesign();
        if(design.description != string.Empty)
        {
            broadcastInput.value = design.description;
        }
        else
        {
            broadcastInput.value = string.Empty;
        }

        // The terms toggle starts unticked every time the panel opens.
        broadcastTermsToggle.value = false;

        broadcastUserTokenCountLabel.text = SocialManager.Instance.tokens.ToString();

        standardMasterPanel.SetActive(false);
        broadcastPanel.SetActive(true);
    }

    public void SaveShareButtonPressed()
    {
        StartCoroutine(MakerAssets.Instance.SaveImageForSharing(ShapeManager.Instance.GetDesign().title));
    }

    /// <summary>
    /// Shows the record panel with both of its sub-panels hidden and the overlay off.
    /// </summary>
    public void ClearForRecord()
    {
        MaskedMakers.Instance.HideMaskedMakersOnCompleteScreen(false);
        standardMasterPanel.SetActive(false);
        broadcastPanel.SetActive(false);
        recordMasterPanel.SetActive(true);
        recordInProgressPanel.SetActive(false);
        recordDisplayPanel.SetActive(false);
        overlay.SetActive(false);
    }

    public void StartRecording()
    {
        recordInProgressPanel.SetActive(true);
        recordDisplayPanel.SetActive(false);
    }

    public void FinishRecording()
    {
        // The in-progress and display sub-panels are mutually exclusive, and the overlay comes
        // back once recording ends.
        recordInProgressPanel.SetActive(false);
        recordDisplayPanel.SetActive(true);
        overlay.SetActive(true);
    }

    #region Walk Through Methods

    public void AdvanceCompleteStep()
    {
        // The step counts up before the branch, whichever branch then runs.
        _currentCompleteStep++;

        // If the reward card is still open, moving forward goes to the standard panel, which
        // resets the step to 1.
        if (standardRewardPanel.activeSelf)
        {
            ResetToStandardPanel(false);
        }
            

        else if (tutorial)
        {
            //For Tutorial - check if only last shield is left
            if (AllShieldsActive())
            {
                // When all shields are still up, no button has been uncovered yet, so the first
                // one is revealed and the public hint is shown.
                inputTutorialObject.SetActive(false);
                buttonShields[0].SetActive(false);

                JiggleButton(buttonShields[0].transform.parent.gameObject);
                speechBubble.SaySomething("Public", "");
            }
            else
            {
                // Otherwise the current button counts as used, which moves the tutorial on.
                IconUsed(currentButtonIndex);
            }
        }
    }

    public void PreviousCompleteStep()
    {
        if (_currentCompleteStep == 1)
        {
            // At step 1, going back leaves the complete flow.
            DesignManager.Instance.CancelCompleteSpin(true);
        }
        else
        {
            if (broadcastPanel.activeSelf)
            {
                broadcastErrorTerms.SetActive(false);
                broadcastErrorTokens.SetActive(false);
                descriptionError.SetActive(false);
                // The author photo is cleared when the broadcast panel is left.
                authorPhoneTexture.mainTexture = null;
            }
            if (recordMasterPanel.activeSelf)
            {
                recordMasterPanel.SetActive(false);
            }
            // After stepping back, landing on 2 resubmits the description and landing on 1
            // resubmits the title; for example, 3 goes to 2 and calls
            // SubmitDesignDescription(true).
            _currentCompleteStep--;
            if(_currentCompleteStep==2)
            {
                DesignManager.Instance.SubmitDesignDescription(true);
            }
            else if (_currentCompleteStep == 1)
            {
                SubmitDesignTitle();
            }
        }
    }

    #endregion

    public void EnablePolaroidButton(int index)
    {
        // An index at or beyond the array length is ignored.
        if (buttonShields.Length <= index) //Something went wrong - end call
            return;

        buttonShields[index].SetActive(false);
    }

    /// <summary>
    /// Called every time a change is made to the title input
    /// </summary>
    public void SubmitDesignTitle()
    {
        string submittedText = string.Empty;

        //Submitting the input field from the title screen
        if (UIInput.current != null)
        {
            submittedText = UIInput.current.value;
            UIInput.current.RemoveFocus();
        }
        //Title complete panel changed, so need to check it manually
        else
        {
            submittedText = ReferenceManagerStart.Instance.polaroidTitleInput.value;
        }

        //Save data here
        DesignInfo currentDesignInfo = ShapeManager.Instance.GetDesign();

        //Only save/send new value if it exists and it doesn't match the previous title
        if (submittedText != string.Empty && currentDesignInfo.title != submittedText)
        {
            // Title and modification time are changed only when the text is non-empty and differs,
            // so unchanged titles are not saved again.
            currentDesignInfo.title = submittedText;
            currentDesignInfo.modificationDate = DateTime.Now;

            // lastChangeSaveTime is copied from the design's lastChange before the save is
            // requested.
            ShapeManager.Instance.lastChangeSaveTime = currentDesignInfo.lastChange;
            HandleSocialEvents.Instance.SaveChanges(currentDesignInfo, false, 0);
        }

        // In the tutorial, with a description filled in and no button uncovered yet, submitting
        // the title moves straight to the next step.
        if (tutorial && ReferenceManagerStart.Instance.polaroidDescriptionInput.value != string.Empty && AllShieldsActive())
        {
            AdvanceCompleteStep();
        }
    }

    public void PressedDeleteVideoButton()
    {
        // The warning grows from zero to full scale over 0.5 seconds with an overshoot; earlier
        // tweens are stopped so it always starts from zero.
        deleteVideoWarningObject.transform.localScale = Vector3.zero;
        deleteVideoWarningObject.SetActive(true);
        iTween.Stop(deleteVideoWarningObject);
        iTween.ScaleTo(deleteVideoWarningObject, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBack"));
    }
}
