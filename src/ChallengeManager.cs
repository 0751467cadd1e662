/*
 * Runs the challenge screen. Active and completed challenges are held in two lists, filled through
 * AddChallenge, or with four built-in tutorial challenges when offline in English. Entries for the
 * selected tab are built from a prefab under an NGUI grid, and a countdown to the next unlock is
 * shown. Pressing a challenge stores it in activeChallenge and opens the editor through
 * DesignManager. Completing it moves it to the completed list and reports the status. Rewards are
 * granted after a chest tween, by reward type. The HandleSocialEvents flags isWaitingForChallenges
 * and isFetchingCompletedChallenges decide whether CreateChallenges builds entries or shows the
 * loading indicator.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class ChallengeManager : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake; other code reaches the manager through this static reference.
	/// </summary>
	public static ChallengeManager Instance;
	
	/// <summary>
	/// Set to true in ShowChallengeScreen; nothing in this class sets it back to false.
	/// </summary>
	public bool cameThroughChallenge = false;
	
	public GameObject rootObject;
	public Transform challengeParentTransform;
	public GameObject challengePrefab;
	public GameObject loadingIndicator;
	public UILabel noCompletedChallengesLabel;
	public UILabel noActiveChallengesLabel;
	public UIButtonSelectable activeTab;
	public UIButtonSelectable completedTab;
	/// <summary>
	/// The challenge whose action button was last pressed. The reward, description, gallery and
	/// completion methods read it without a null check, so it must be set first. ClearChallenges
	/// resets it to null.
	/// </summary>
	public Challenge activeChallenge;
	/// <summary>
	/// While this is false and the complete tab is selected, CreateChallenges shows the loading
	/// indicator and requests completed challenges instead of building entries. ClearChallenges
	/// resets it to false.
	/// </summary>
	public bool hasSearchedCompletedChallenges = false;

	public GameObject tokenWithTweenPrefab;
	public Transform tokenRewardStartPosition;
	public iTweenPath challengeStarPath;

	public GameObject piggyBank;
	public TextMesh piggyBankTextMesh;

	/// <summary>
	/// True from the shape case of GrantActiveReward until CapsulePathComplete has placed the
	/// shape.
	/// </summary>
	public bool awaitingMeshReward;
	public Transform capsuleSpawnPosition;
	public Transform shapeRewardPositionTransform;
	public ParticleSystem rewardExplosionParticle;

	public Transform maskedMakerOffscreenTransform;
	public Transform maskedMakerOnscreenTransform;
	public float maskedMakerScale = 0.75f;

	public GameObject newlyCompletedIndicatorObject;
	public UILabel newlyCompletedIndicatorLabel;

	public GameObject countdownParentObject;
	public UILabel countdownTimeLabel;

	public GameObject challengeDescriptionObject;
	public UILabel challengeDescriptionLabel;

    public GameObject largeChallengeDescriptionObject;
    public UILabel largeChallengeDescriptionLabel;

	public GameObject galleryRootObject;
	public UILabel galleryTitleLabel;
	public BrowserItemClick[] challengePolaroids;
	/// <summary>
	/// Captured in Start so ShowChallengeGallery can return each polaroid to its starting pose
	/// before it flies in again.
	/// </summary>
	private Vector3[] _initialPolaroidLocalPositions;
	public Transform[] polaroidTargetTransforms;

	public UILabel offlineLabel;

	/// <summary>
	/// _capsule, _meshToAward and _shapeRewardObject are handed from ShowMeshReward to
	/// CapsulePathComplete, and ClearMeshReward destroys the objects.
	/// </summary>
	private GameObject _capsule;
	private DataModelMesh _meshToAward;
	private GameObject _shapeRewardObject;

	public List<Challenge> activeChallenges = new List<Challenge>();
	public List<Challenge> completedChallenges = new List<Challenge>();

	/// <summary>
	/// Holds "active" or "complete". Several methods compare against these exact strings, and
	/// TabSelected sends the value as an analytics label.
	/// </summary>
	private string _currentlySelectedTab = "active";
	public string CurrentTab {
		get {
			return _currentlySelectedTab;
		}
	}

	/// <summary>
	/// Counts challenges completed while the complete tab was not showing, for the badge label. It
	/// is reset when the complete tab is opened and in ClearChallenges.
	/// </summary>
	private int _unseenCompleteChallengesCount;

	void Awake () {
		Instance = this;
	}
	
	void Start () {
		// Passes a copy of the star path's starting node positions to UserSettings.
		UserSettings.Instance.AddTweenPathInitialPositions(challengeStarPath, new List<Vector3>(challengeStarPath.nodes));
		_initialPolaroidLocalPositions = new Vector3[challengePolaroids.Length];
		for (int i = 0; i < challengePolaroids.Length; i++) {
			_initialPolaroidLocalPositions[i] = challengePolaroids[i].transform.localPosition;
		}

		// When offline but already logged in this session, the built-in tutorial challenges are
		// used instead of server data.
		if (!SocialManager.IsConnectedToInternet && LoginRegistationManagerNew.Instance.hasLoggedInThisSession) {
            SetOfflineChallengeData();
		}

		// The matching unsubscribe in OnDestroy runs only when HasInstance reports that a language
		// manager still exists.
		SmartLocalization.LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;
	}

	void OnDestroy() {
		if (SmartLocalization.LanguageManager.HasInstance)
			SmartLocalization.LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
	}
	
	/// <summary>
	/// On a language change, both lists are emptied and refetched. Both wait flags are set, so
	/// CreateChallenges shows the loading indicator until the replies are handled.
	/// </summary>
	private void OnLanguageChanged(SmartLocalization.LanguageManager thisLanguageManager) {
		if (SocialManager.IsLoggedIn) {
			ClearChallenges();
			
			SocialManager.Instance.GetUsersActiveChallenges(HandleSocialEvents.Instance.gameObject);
			SocialManager.Instance.GetUsersCompletedChallenges(HandleSocialEvents.Instance.gameObject);
			HandleSocialEvents.Instance.isWaitingForChallenges = true;
			HandleSocialEvents.Instance.isFetchingCompletedChallenges = true;
		}
	}

    /// <summary>
    /// Only cultures whose language code starts with "en" get the four tutorial challenges (ids 1
    /// to 4, status "assigned", reward value "100"); other languages get none. Either way the wait
    /// flag is cleared, so the active tab stops showing the loading indicator.
    /// </summary>
    public void SetOfflineChallengeData() {
        if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("en")) {
            AddChallenge(1, "Take the Shaper tutorial", "Freeform 3D modelling made easy", string.Empty, 1, 0, "100", string.Empty, "assigned");
            AddChallenge(2, "Take the Blocker tutorial", "Blocky building for both novices and pros", string.Empty, 4, 0, "100", string.Empty, "assigned");
            AddChallenge(3, "Take the Character tutorial", "Easy character creation and posing", string.Empty, 3, 0, "100", string.Empty, "assigned");
            AddChallenge(4, "Take the Doodler tutorial", "Simply doodling on 3D shapes", string.Empty, 2, 0, "100", string.Empty, "assigned");
        }

        HandleSocialEvents.Instance.isWaitingForChallenges = false;
    }
	
	void Update () {
		// The countdown shows only while the screen is visible, fewer than four challenges are
		// active, and the device is online.
		if (rootObject.activeInHierarchy && activeChallenges.Count < 4 && SocialManager.IsConnectedToInternet) {
			if (!countdownParentObject.activeSelf) {
				countdownParentObject.SetActive(true);
			}
			
			// Once the unlock time has passed, active challenges are refetched and the next unlock
			// is moved 24 hours ahead, so the request is not repeated on every frame.
			if (DateTime.UtcNow > SocialManager.Instance.nextChallengeUnlock) {
				SocialManager.Instance.GetUsersActiveChallenges(HandleSocialEvents.Instance.gameObject);
				HandleSocialEvents.Instance.isWaitingForChallenges = true;
				SocialManager.Instance.nextChallengeUnlock = DateTime.UtcNow.AddHours(24);
			} else {
				TimeSpan timer = SocialManager.Instance.nextChallengeUnlock.Subtract(DateTime.UtcNow);
				// TimeSpan.Hours leaves out whole days, so the label runs up to 23:59:59. For
				// example, 5 h 3 min 9 s left shows "05:03:09".
				countdownTimeLabel.text = timer.Hours.ToString("00") + ":" + timer.Minutes.ToString("00") + ":" + timer.Seconds.ToString("00");
			}
		} else if (countdownParentObject.activeSelf) {
			countdownParentObject.SetActive(false);
		}

		offlineLabel.gameObject.SetActive(!SocialManager.IsConnectedToInternet);
	}
	
	public void ShowChallengeScreen () {
		// Ignored while a login or logout is in progress.
		if (SocialManager.Instance.m_bLoggingInOutInProgress)
		{
			return;
		}

		LoginRegistationManagerNew.Instance.backButton.SetActive(true);
		SocialManager.Instance.LogAnalyticsScreen("Challenges");

		ReferenceManagerSplash.Instance.home3DSceneBackground.gradientTop = new Color(129.0f / 255, 199.0f / 255, 197.0f / 255);
		ReferenceManagerSplash.Instance.home3DSceneBackground.gradientBottom = new Color(16.0f / 255, 174.0f / 255, 168.0f / 255);

		activeTab.gameObject.SetActive(true);
		completedTab.gameObject.SetActive(true);
		
		// Turns off both home cameras, their UICamera input and their objects, so the home screen
		// neither draws nor takes touches behind the challenge screen.
		ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = false;
		ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = false;
		ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(false);
		ReferenceManagerStart.Instance.homePageCamera.enabled = false;
		ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = false;
		ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(false);
		
		cameThroughChallenge = true;
		rootObject.SetActive(true);
		rootObject.transform.GetChild(0).gameObject.SetActive(true);

		// While active challenges are still being fetched, no entries are built here.
		if (!HandleSocialEvents.Instance.isWaitingForChallenges) {
			CreateChallenges();
		}
	}
	
	/// <summary>
	/// Entries are destroyed on hide, so each ShowChallengeScreen builds them again from the lists.
	/// </summary>
	public void HideChallengeScreen () {
		DestroyChallengeObjects();
		rootObject.SetActive(false);
	}
	
	/// <summary>
	/// Looks for the id in both lists. AddChallenge uses it to drop duplicates. The overload that
	/// takes a Challenge checks the on-screen entries instead.
	/// </summary>
	private bool ChallengeExists (int challengeId) {
		foreach (Challenge challenge in activeChallenges) {
			if (challenge.id == challengeId) {
				return true;
			}
		}
		
		foreach (Challenge challenge in completedChallenges) {
			if (challenge.id == challengeId) {
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Returns the first match, searching active challenges before completed ones, or null if none
	/// matches. An empty designId matches the first challenge that has no design.
	/// </summary>
	public Challenge GetChallengeByDesignId (string designId) {
		foreach (Challenge challenge in activeChallenges) {
			if (challenge.designId == designId) {
				return challenge;
			}
		}
		
		foreach (Challenge challenge in completedChallenges) {
			if (challenge.designId == designId) {
				return challenge;
			}
		}
		
		return null;
	}

	public Challenge GetChallengeById (int challengeId) {
		foreach (Challenge challenge in activeChallenges) {
			if (challenge.id == challengeId) {
				return challenge;
			}
		}
		
		foreach (Challenge challenge in completedChallenges) {
			if (challenge.id == challengeId) {
				return challenge;
			}
		}
		
		return null;
	}

	/// <summary>
	/// The module and rewardType ints are cast straight to their enums. Any status other than
	/// "complete" puts the challenge in the active list. An id that already exists is ignored even
	/// if its status differs, so adding id 3 as "complete" while it is active keeps it active.
	/// </summary>
	public void AddChallenge (int id, string title, string subtitle, string description, int module, int rewardType, string rewardValue, string designId, string status) {
		if (ChallengeExists(id)) {
			return;
		} else {
			Challenge challenge = new Challenge();
			challenge.id = id;
			challenge.title = title;
			challenge.subtitle = subtitle;
			challenge.description = description;
			challenge.module = (EnuDesignType)module;
			challenge.rewardType = (Challenge.RewardType)rewardType;
			challenge.rewardValue = rewardValue;
			challenge.designId = designId;
			challenge.status = status;

			if (status != "complete") {
				activeChallenges.Add(challenge);
			} else {
				completedChallenges.Add(challenge);
			}
		}
	}

	/// <summary>
	/// Empties both lists and resets every fetch flag and the unseen counter, so the next
	/// CreateChallenges on the complete tab sends a fresh request.
	/// </summary>
	public void ClearChallenges () {
		activeChallenges.Clear();
		completedChallenges.Clear();

		UIGrid challengeGrid = challengeParentTransform.GetComponent<UIGrid>();
		challengeGrid.Reposition();
		if (challengeGrid.GetComponentInParent<UIScrollView>() != null) {
			challengeGrid.GetComponentInParent<UIScrollView>().ResetPosition();
		}

		activeChallenge = null;
		HandleSocialEvents.Instance.isFetchingCompletedChallenges = false;
		hasSearchedCompletedChallenges = false;
		HandleSocialEvents.Instance.isWaitingForChallenges = false;
		_unseenCompleteChallengesCount = 0;
	}
	
	/// <summary>
	/// There are three outcomes. On the complete tab before any search, it shows loading and sends
	/// one request, with isFetchingCompletedChallenges preventing a second. On the active tab while
	/// waiting, it only shows loading. Otherwise it builds entries for the selected list.
	/// </summary>
	public void CreateChallenges () {
		if (_currentlySelectedTab == "complete" && !hasSearchedCompletedChallenges) {
			loadingIndicator.SetActive(true);
			
			if (HandleSocialEvents.Instance.isFetchingCompletedChallenges) {
				return;
			}
			
			SocialManager.Instance.GetUsersCompletedChallenges(HandleSocialEvents.Instance.gameObject);
			HandleSocialEvents.Instance.isFetchingCompletedChallenges = true;
			return;
		} else if (_currentlySelectedTab == "active" && HandleSocialEvents.Instance.isWaitingForChallenges) {
			loadingIndicator.SetActive(true);
			return;
		}

		noActiveChallengesLabel.gameObject.SetActive(false);
		noCompletedChallengesLabel.gameObject.SetActive(false);
		loadingIndicator.SetActive(false);

		// An empty list shows only the "none" label for the current tab.
		List<Challenge> selectedChallenges = _currentlySelectedTab == "active" ? activeChallenges : completedChallenges;
		if (selectedChallenges.Count == 0) {
			noActiveChallengesLabel.gameObject.SetActive(_currentlySelectedTab == "active");
			noCompletedChallengesLabel.gameObject.SetActive(_currentlySelectedTab == "complete");
		} else {
			foreach (Challenge challenge in selectedChallenges) {
				// Challenges that already have an entry are skipped, so calling this again adds
				// only new ones.
				if (ChallengeExists(challenge)) {
					continue;
				}
				
				GameObject newChallenge = NGUITools.AddChild(challengeParentTransform.gameObject, challengePrefab);
				ChallengeObject challengeObject = newChallenge.GetComponent<ChallengeObject>();
				if (challengeObject != null) {
					challengeObject.SetValues(challenge);
				}
			}

			UIGrid challengeGrid = challengeParentTransform.GetComponent<UIGrid>();
			challengeGrid.Reposition();
			
			UIScrollView scrollView = challengeGrid.GetComponentInParent<UIScrollView>();
			if (scrollView != null) {
				scrollView.ResetPosition();
			}
		}
	}

	/// <summary>
	/// Matches by id against the ChallengeObject on every child of the grid, so each child is
	/// expected to carry that component.
	/// </summary>
	private bool ChallengeExists (Challenge challenge) {
		foreach (Transform child in challengeParentTransform) {
			ChallengeObject challengeObject = child.GetComponent<ChallengeObject>();
			if (challengeObject.challenge.id == challenge.id) {
				return true;
			}
		}

		return false;
	}

	public void TabSelected (UIButtonSelectable tab) {
		// Acts only when the pressed tab differs from the current one; pressing the selected tab
		// again does nothing.
		if ((tab == activeTab && _currentlySelectedTab != "active") || (tab == completedTab && _currentlySelectedTab != "complete")) {
			DestroyChallengeObjects();
			_currentlySelectedTab = tab == activeTab ? "active" : "complete";
			CreateChallenges();

			// Opening the complete tab counts as seeing new completions, so the badge is hidden
			// and its count reset.
			if (_currentlySelectedTab == "complete" && newlyCompletedIndicatorObject != null) {
				newlyCompletedIndicatorObject.SetActive(false);
				_unseenCompleteChallengesCount = 0;
			}

			SocialManager.Instance.LogAnalyticsEvent("Challenges", "switched challenge screen tab", _currentlySelectedTab);
		}
	}
	
	/// <summary>
	/// Unity's Destroy takes effect at the end of the frame. Moving each child under the UIRoot
	/// first means a Reposition or ChallengeExists check later in the same frame no longer finds
	/// it. The loop runs backwards because reparenting removes children and shifts the indices.
	/// Nothing is removed if no UIRoot is found above the grid.
	/// </summary>
	private void DestroyChallengeObjects () {
		if (challengeParentTransform != null) {
			UIRoot root = NGUITools.FindInParents<UIRoot>(challengeParentTransform.gameObject);
			if (root != null) {
				for (int i = challengeParentTransform.childCount - 1; i >= 0; --i) {
					Transform childTransform = challengeParentTransform.GetChild(i);
					if (childTransform != null) {
						childTransform.parent = root.transform;
						Destroy(childTransform.gameObject);
					}
				}
			}
		}
	}

	public void ChallengeActionButtonPressed (Challenge challenge) {
		activeChallenge = challenge;
		HideChallengeScreen();

		// Ids 1 to 4, the ids of the built-in tutorial challenges, also start the tutorial for the
		// challenge's module.
		if (challenge.id <= 4) {
			TutorialManager.Instance.StartTutorial(challenge.module);
		}

		DesignManager.Instance.currentModule = challenge.module;
		// A Hero challenge with no design yet takes on the user's existing hero, so that hero is
		// edited rather than a new design created.
		if (DesignManager.Instance.currentModule == EnuDesignType.Hero
		    && activeChallenge.designId == string.Empty
		    && DesignManager.Instance.GetUserHero() != null) {
			activeChallenge.designId = DesignManager.Instance.GetUserHero().globalUID;
		}

		// A challenge with a design opens it in the editor in "Edit" mode; otherwise a new design
		// is created.
		if (activeChallenge.designId != string.Empty) {
			SocialManager.Instance.LogAnalyticsEvent("Challenges", activeChallenge.status == "complete" ? "editing complete challenge" : "continuing existing challenge", activeChallenge.title);

			DesignManager.Instance.selectedDesign = DesignManager.Instance.GetDesign(activeChallenge.designId);
			DesignManager.Instance.StartGoToEditor("Edit", gameObject, false);
		} else {
			SocialManager.Instance.LogAnalyticsEvent("Challenges", "starting new challenge", activeChallenge.title);
			DesignManager.Instance.StartGoToEditor("Create");
		}
	}

	public void ShowChallengeDescription () {
		SocialManager.Instance.LogAnalyticsEvent("Challenges", "looked at challenge description in editor", activeChallenge.title);
	}

	public void HideChallengeDescription () {
		MaskedMakers.Instance.HideMaskedMakersOnCompleteScreen(false);

		challengeDescriptionObject.SetActive(false);
        largeChallengeDescriptionObject.SetActive(false);
	}
	
	public void CompleteActiveChallenge () {
		// Requires a current design in ShapeManager; without one, nothing changes.
		if (ShapeManager.Instance.GetDesign() == null) {
			return;
		}
		
		// Reports the design and the "complete" status to the server, then moves the challenge to
		// the front of the completed list, so the newest completion is listed first.
		SocialManager.Instance.UpdateUserChallenge(ShapeManager.Instance.GetDesign().globalUID, "complete", activeChallenge.id);
		activeChallenge.status = "complete";
		activeChallenge.newlyCompleted = true;
		activeChallenges.Remove(activeChallenge);
		completedChallenges.Insert(0, activeChallenge);

		if (_currentlySelectedTab != "complete") {
			_unseenCompleteChallengesCount++;
			newlyCompletedIndicatorLabel.text = _unseenCompleteChallengesCount.ToString();
			newlyCompletedIndicatorObject.SetActive(true);
		}

		// If the unlock time has already passed, the 24-hour countdown restarts from now.
		if (SocialManager.Instance.nextChallengeUnlock < DateTime.UtcNow) {
			SocialManager.Instance.nextChallengeUnlock = DateTime.UtcNow.AddHours(24);
		}

		SocialManager.Instance.LogAnalyticsEvent("Challenges", "completed challenge", activeChallenge.title);
	}

	public void RewardClicked () {
		SocialManager.Instance.LogAnalyticsEvent("Challenges", "pressed on treasure chest", activeChallenge.title);

		// The chest's collider is turned off, so it cannot be tapped again during the animation.
		CompleteStepsHandler.Instance.standardRewardObject.GetComponent<BoxCollider>().enabled = false;
		CompleteStepsHandler.Instance.tappingFinger.SetActive(false);

		// For non-token rewards the chest turns back over 0.5 s, then ShakeReward runs as the
		// iTween oncomplete, and the grant follows at 1.5 s. Tokens turn over 1 s with no shake
		// and are granted at 1.25 s.
		if (activeChallenge.rewardType != Challenge.RewardType.tokens) {
			iTween.Stop(CompleteStepsHandler.Instance.standardRewardObject);
			iTween.RotateTo(CompleteStepsHandler.Instance.standardRewardObject, iTween.Hash("y", 0f, "islocal", true, "time", 0.5f, "easetype", "easeInOutCubic", "oncomplete", "ShakeReward", "oncompletetarget", gameObject));

			StartCoroutine(GrantRewardInSeconds(1.5f));
		} else {
			iTween.Stop(CompleteStepsHandler.Instance.standardRewardObject);
			iTween.RotateTo(CompleteStepsHandler.Instance.standardRewardObject, iTween.Hash("y", 0f, "islocal", true, "time", 1f, "easetype", "easeInOutCubic"));

			StartCoroutine(GrantRewardInSeconds(1.25f));
		}
	}

	private void ShakeReward () {
		// Moves the chest 2 units along x and back every 0.04 s in a ping-pong loop that does not
		// end by itself.
		iTween.MoveTo(CompleteStepsHandler.Instance.standardRewardObject, iTween.Hash("x", CompleteStepsHandler.Instance.standardRewardObject.transform.localPosition.x + 2f, "islocal", true, "time", 0.04f, "easetype", "linear", "looptype", "pingPong"));
	}

	private IEnumerator GrantRewardInSeconds (float seconds) {
		yield return new WaitForSeconds(seconds);
		GrantActiveReward();
	}

	/// <summary>
	/// Only the token case completes the challenge here. The points and shape cases only start a
	/// request. For points and tokens, rewardValue goes through int.Parse, which throws on text
	/// that is not a number.
	/// </summary>
	public void GrantActiveReward () {
		switch (activeChallenge.rewardType) {
			case Challenge.RewardType.points:
				SocialManager.Instance.AwardPoints("challenge", gameObject, false, int.Parse(activeChallenge.rewardValue));
				break;
			case Challenge.RewardType.tokens:
				CompleteActiveChallenge();
				CompleteStepsHandler.Instance.ExplodeReward();
				SocialManager.Instance.GainedTokens(int.Parse(activeChallenge.rewardValue));
				break;
			case Challenge.RewardType.shape:
				// The shape case passes rewardValue through as a string, along with the type of
				// the current design.
				SocialManager.Instance.GetMeshForLuckyDip(ShapeManager.Instance.GetDesign().designType, HandleSocialEvents.Instance.gameObject, activeChallenge.rewardValue);
				awaitingMeshReward = true;
				break;
		}
	}
	
	/// <summary>
	/// Only a failed AwardPoints reply (result 0) is handled; the challenge is still completed
	/// through RewardResponseReceived. Other request types are ignored. The casts throw if a key is
	/// missing or holds another type.
	/// </summary>
	private void HandleReplies (Dictionary<string, object> aData) {
		string requestType = (string)aData["request_type"];
		if (requestType == "AwardPoints") {
			if ((int)aData["result"] == 0) {
				Debug.Log("Failed AwardPoints call when collecting challenge reward... skipping");
				RewardResponseReceived();
			}
		}
	}

	private void ChestScaleDownComplete () {
	}

	private void FastShakeChest () {
	}

	public void RewardResponseReceived () {
		CompleteActiveChallenge();
		// The reward step advances only if the standard reward panel is currently showing.
		if (CompleteStepsHandler.Instance.standardRewardPanel.activeSelf) {
			CompleteStepsHandler.Instance.RewardReceived();
		}
	}

	/// <summary>
	/// Slides the polaroid off screen and spawns the capsule on the Popups layer; only its direct
	/// children are moved to that layer too. The capsule follows "capsule_reward_path" for 1.5 s,
	/// and then CapsulePathComplete runs and reads the stored mesh.
	/// </summary>
	public void ShowMeshReward (DataModelMesh dataModelMesh) {
		iTween.MoveTo(ReferenceManagerStart.Instance.polaroidObject, iTween.Hash("position", ReferenceManagerStart.Instance.polaroidOffScreen.localPosition,
		                                                                        "islocal", true,
		                                                                        "time", 0.75f,
		                                                                        "easetype", "easeInSine"));
		
		_capsule = (GameObject)Instantiate(LevelUpStinger.Instance.capsulePrefab, capsuleSpawnPosition.position, LevelUpStinger.Instance.capsulePrefab.transform.rotation);
		_capsule.layer = LayerMask.NameToLayer("Popups");
		foreach (Transform child in _capsule.transform) {
			child.gameObject.layer = LayerMask.NameToLayer("Popups");
		}
		
		iTween.MoveTo(_capsule, iTween.Hash("path", iTweenPath.GetPath("capsule_reward_path"), "movetopath", false, "time", 1.5f, "easetype", "easeOutQuad", "oncomplete", "CapsulePathComplete", "oncompletetarget", gameObject));
		_meshToAward = dataModelMesh;
	}

	private IEnumerator CapsulePathComplete () {
		GameObject capsuleTop = _capsule.transform.Find("top").gameObject;
		// Opens the capsule lid, then waits 0.5 s before the shape appears.
		iTween.RotateBy(capsuleTop, iTween.Hash("x", 0.2f, "islocal", true, "time", 1f));
		yield return new WaitForSeconds(0.5f);
		
		bool toydesigner = _meshToAward.ContainsTag("toydesigner");
		
		DataModelShape dataShape = DataModelShape.CreateShape(_meshToAward.uniqueID, "", Vector3.zero, Vector3.one);
		
		_shapeRewardObject = new GameObject(_meshToAward.meshName);
		ViewShape view = _shapeRewardObject.AddComponent<ViewShape>();
		view.SetupView(dataShape, 0, 0, 0, false, true, false);
		_shapeRewardObject.GetComponent<Renderer>().material = LevelUpStinger.Instance.rewardShapeMaterial;
		_shapeRewardObject.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		_shapeRewardObject.GetComponent<Renderer>().reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
		
		Bounds shapeBounds = view.GetBound(true);
		// Scales the shape so its largest extent becomes 0.75 units. For example, bounds of 3 ×
		// 1.5 × 1 give a scale of 0.25.
		float uniformScale = 0.75f / Mathf.Max(shapeBounds.size.x, shapeBounds.size.y, shapeBounds.size.z);
		_shapeRewardObject.transform.localScale = Vector3.one * uniformScale;
		_shapeRewardObject.transform.rotation = Quaternion.Euler(45, 0, 0);
		_shapeRewardObject.transform.position = shapeRewardPositionTransform.position;
		
		iTween.RotateBy(_shapeRewardObject, iTween.Hash("z", 1, "time", 10, "islocal", true, "easetype", "linear", "looptype", "loop"));
		
		// The new mesh id goes to the front of the "_shape_library" category if that category is
		// loaded.
		if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey("_shape_library")) {
			HandleSocialEvents.Instance.meshInCategoriesIds["_shape_library"].Insert(0, _meshToAward.uniqueID);
		}
		
		bool needsCategoryRefresh = false;
		// For each tag owned by the current user, the mesh id goes to the front of that tag's
		// category. Unknown tags create a new category, and any creation triggers one
		// RefreshUserCategories after the loop.
		foreach (DataModel.DataModelTag tag in _meshToAward.tagDatas) {
			if (tag.userID == SocialManager.Instance.m_nUserID) {
				if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey(tag.text)) {
					HandleSocialEvents.Instance.meshInCategoriesIds[tag.text].Insert(0, _meshToAward.uniqueID);
				} else {
					HandleSocialEvents.Instance.meshInCategoriesIds.Add(tag.text, new List<string>() { _meshToAward.uniqueID });
					needsCategoryRefresh = true;
				}
			}
		}
		if (needsCategoryRefresh) {
			ShapePanelManager.Instance.RefreshUserCategories();
		}
		
		ShapeExplorer.Instance.UnlockShapeInGrids(_meshToAward.uniqueID, true);
		
		// Clearing the mesh and the flag marks the shape reward as finished.
		_meshToAward = null;
		awaitingMeshReward = false;
	}

	/// <summary>
	/// Destroys whichever of the shape and the capsule exist.
	/// </summary>
	public void ClearMeshReward () {
		if (_shapeRewardObject != null) {
			Destroy(_shapeRewardObject);
		}

		if (_capsule != null) {
			Destroy(_capsule);
		}
	}

	/// <summary>
	/// Called for each token that reaches the piggy bank. The bank's text must hold an integer,
	/// since it is parsed and incremented. The running tween is stopped first, so a new punch does
	/// not stack on one still playing.
	/// </summary>
	public void ShakePiggyBank (GameObject token) {
		Destroy(token);
		piggyBankTextMesh.text = (int.Parse(piggyBankTextMesh.text) + 1).ToString();
		iTween.Stop(piggyBank);
		iTween.PunchRotation(piggyBank, Vector3.one * 10, 0.5f);
	}

	/// <summary>
	/// Unlinks a deleted design. Active challenges go back to "assigned" with no design. Completed
	/// challenges stay "complete" but lose the design. The server is updated for each match.
	/// </summary>
	public void RemoveDesignFromAnyChallenges (string designId) {
		foreach (Challenge challenge in activeChallenges) {
			if (challenge.designId == designId) {
				challenge.designId = string.Empty;
				challenge.status = "assigned";
				SocialManager.Instance.UpdateUserChallenge(string.Empty, "assigned", challenge.id, HandleSocialEvents.Instance.gameObject);
				SocialManager.Instance.LogAnalyticsEvent("Challenges", "deleted in progress challenge design", challenge.title);
			}
		}

		foreach (Challenge challenge in completedChallenges) {
			if (challenge.designId == designId) {
				challenge.designId = string.Empty;
				SocialManager.Instance.UpdateUserChallenge(string.Empty, "complete", challenge.id, HandleSocialEvents.Instance.gameObject);
				SocialManager.Instance.LogAnalyticsEvent("Challenges", "deleted complete challenge design", challenge.title);
			}
		}
	}

	public void ShowChallengeGallery () {
		// Stops tweens on the gallery root and its children before the polaroids are reset to the
		// poses captured in Start.
		iTween.Stop(galleryRootObject, true);

		galleryTitleLabel.text = activeChallenge.title;

		for (int i = 0; i < challengePolaroids.Length; i++) {
			challengePolaroids[i].transform.localPosition = _initialPolaroidLocalPositions[i];
			challengePolaroids[i].transform.localRotation = Quaternion.identity;
			challengePolaroids[i].Clear(true);
		}

		galleryRootObject.SetActive(true);
		UserSettings.Instance.profileButtonRoot.SetActive(false);

		// Requests up to one design per polaroid matching "_challenge" plus the challenge id,
		// sorted "hot" in descending order. Replies go to HandleSocialEvents.
		SocialManager.Instance.GetMatchingLevels("_challenge" + activeChallenge.id,
		                                         -1,
		                                         -1,
		                                         false,
		                                         challengePolaroids.Length,
		                                         0,
		                                         "hot",
		                                         "desc",
		                                         string.Empty,
		                                         false,
		                                         false,
		                                         HandleSocialEvents.Instance.gameObject,
		                                         "challenge" + activeChallenge.id,
		                                         false);

		// Staggers the fly-in by 0.25 s per polaroid; polaroid 2 moves at 0.5 s and rotates at
		// 0.75 s. polaroidTargetTransforms needs at least as many entries as there are polaroids.
		for (int i = 0; i < challengePolaroids.Length; i++) {
			float delay = i * 0.25f;
			iTween.MoveTo(challengePolaroids[i].gameObject, iTween.Hash("position", polaroidTargetTransforms[i].localPosition,
			                                                    "islocal", true,
			                                                    "time", 0.5f,
			                                                    "delay", delay,
			                                                    "easetype", "easeOutExpo"));
			iTween.RotateTo(challengePolaroids[i].gameObject, iTween.Hash("z", polaroidTargetTransforms[i].localEulerAngles.z,
			                                                      "islocal", true,
			                                                      "time", 0.25f,
			                                                      "delay", delay + 0.25f,
			                                                      "easetype", "easeOutExpo"));
		}
	}

	public void CloseChallengeGallery () {
		foreach (BrowserItemClick polaroid in challengePolaroids) {
			polaroid.Clear(true);
		}

		galleryRootObject.SetActive(false);
	}

	/// <summary>
	/// The first designs.Count polaroids get data and the rest are hidden; 2 designs with 5
	/// polaroids show 0 and 1 and hide 2 to 4. A cached thumbnail is used at once. Otherwise it is
	/// downloaded only when a URL exists and the device is online.
	/// </summary>
	public void FillChallengeGallery (List<DesignInfo> designs) {
		for (int i = 0; i < challengePolaroids.Length; i++) {
			if (designs.Count > i) {
				if (!challengePolaroids[i].gameObject.activeSelf) {
					challengePolaroids[i].gameObject.SetActive(true);
				}

				DesignInfo designInfo = designs[i];

				challengePolaroids[i].SetDesignInfo(designInfo);
				challengePolaroids[i].RefreshDesignInfo(false);

				Texture2D texture = designInfo.GetThumbnailSnapshot();
				if (texture != null) {
					challengePolaroids[i].OnImageReceived();
				} else if (designInfo.GetThumbnailSnapshot() == null && designInfo.thumbnailUrl != string.Empty && SocialManager.IsConnectedToInternet) {
					StartCoroutine(SocialManager.Instance.GetCoverPicture(designInfo, true, true, challengePolaroids[i].gameObject));
				}
			} else {
				challengePolaroids[i].gameObject.SetActive(false);
			}
		}
	}

	public void ContinueOnPolaroidsPressed () {
		DesignManager.Instance.EndCompleteDesignProcess(true);
	}

	public void ShowMeMorePressed () {
		// The id is read before EndCompleteDesignProcess runs. The search then uses the same
		// "_challenge" key as the gallery.
		int challengeId = activeChallenge.id;
		
		DesignManager.Instance.EndCompleteDesignProcess(true, true);
		DesignManager.Instance.createNewDesignInfoPanel.SetActive(false);
		Search.Instance.OnSubmit("_challenge" + challengeId);
		
		HideChallengeScreen();
		
		SocialManager.Instance.LogAnalyticsScreen("Challenge Gallery");
	}
}
