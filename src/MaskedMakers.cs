/*
 * Spawns, places, animates and removes two masked maker characters (male and female prefabs loaded
 * from Resources), and drives their speech bubbles. Creation builds the pair at off-screen
 * positions, ComeOnDown calls it only when the boy is absent and then snaps both on-screen, and
 * Leave destroys them, which AreVisible reflects through the boy reference. SaySomething sets
 * bubble text, restarts its typewriter and plays the talk animation, and PauseAndSaySomething
 * delays it as a coroutine. A third, randomly chosen maker is tweened with iTween onto and off the
 * completion popup, and its hide tween calls back DestroyMakerFromComplete on this object.
 */
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ArabicSupport;
using SmartLocalization;

public class MaskedMakers : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so other scripts reach the component through MaskedMakers.Instance.
	/// </summary>
	public static MaskedMakers Instance;
	
	public Transform maskedMakerParent;
	public GameObject maskedMakerLight;
	
	public float constantZValue;
	
	//actual on-screen and off-screen transform points
	public Transform boyOnScreenPosition;
	public Transform boyOffScreenPosition;
	
	public Transform girlOnScreenPosition;
	public Transform girlOffScreenPosition;
	
	// For animating approach animation square panel
	public Transform approachCameraTransform;
	
	public GameObject boySpeechBubble;
	public GameObject girlSpeechBubble;
	
	public UILabel boySpeechLabel;
	public UILabel girlSpeechLabel;
	
	// Used during approach animation playback
	public GameObject boySpeechBubble_approached;
	public UILabel boySpeechLabel_approached;
	
	
	public UIButton skipButton;
	
	
	public GameObject tappingFingerObject;
	public Vector3 tappingHandSignalLocalPosition;
	/// <summary>
	/// Captured in Start so ShowTappingFinger can return the finger to where the scene placed it.
	/// </summary>
	Vector3 _origTappingFingerLocalPosition;
	
	public GameObject maskedMakersTitleObject;
	
	public Light homeSceneLight;
	public Color homeSceneLightColor;
	
	Animator _boyAnimator;
	Animator _girlAnimator;
	
	
	TweenPosition _boyTweenPosition;
	TweenPosition _girlTweenPosition;
	
	
	bool _lightIsColoured;
	/// <summary>
	/// Starts at -1 and is what CurrentIntroIndex returns.
	/// </summary>
	int _newUserTutorialStepIndex = -1;
	
	
	bool _awaitingLastStep;
	
	bool tutorialStarted;
	
	
	
	public Color activeProgressDotColour;
	
	public GameObject newUserProgressDotSpritesRoot;
	public UISprite[] newUserProgressDotSprites;
	
	GameObject _boyObject;
	GameObject _girlObject;
	
	void Awake()
	{
		Instance = this;	
	}
	
	void Start()
	{
		_origTappingFingerLocalPosition = tappingFingerObject.transform.localPosition;
	}
	
	
	
	public bool AreVisible
	{
		get { return _boyObject != null; }
	}
	
	// For the tutorial
	//
	public int CurrentIntroIndex
	{
		get { return _newUserTutorialStepIndex; }
	}
	
	
	/// <summary>
	/// Separate from the boy and girl pair; it belongs to the completion popup and is reused while
	/// it still exists.
	/// </summary>
	GameObject _completeMaker = null;

	
	public void Creation()
	{
		//boy offscreen
		_boyObject = (GameObject)(Instantiate(Resources.Load("masked_makers/masked_maker_male")) as GameObject);
		
		_boyObject.transform.position = boyOffScreenPosition.position;
		// Rotation comes from the on-screen marker, so the characters already face the right way
		// when moved on.
		_boyObject.transform.rotation = boyOnScreenPosition.rotation;
		
		// Assigning the parent after the world position keeps that world position, and later
		// localPosition values are relative to maskedMakerParent.
		_boyObject.transform.parent = maskedMakerParent;
		
		_boyAnimator = _boyObject.GetComponentInChildren<Animator>();

		
		//girl offscreen
		_girlObject = (GameObject)(Instantiate(Resources.Load("masked_makers/masked_maker_female")) as GameObject);
		
		_girlObject.transform.position = girlOffScreenPosition.position;
		_girlObject.transform.rotation = girlOnScreenPosition.rotation;
		
		_girlObject.transform.parent = maskedMakerParent;
		
		_girlAnimator = _girlObject.GetComponentInChildren<Animator>();

	}
	
	
	public void ComeOnDown()
	{
		
		// Guard so repeated calls do not spawn a second pair.
		if(_boyObject == null)
		{
			Creation();
			maskedMakerLight.SetActive(true);

			// Assigns the marker's localPosition, read relative to maskedMakerParent, replacing
			// the off-screen world position set in Creation.
			if(_boyObject)
				_boyObject.transform.localPosition = boyOnScreenPosition.localPosition;
			
			if(_girlObject)
				_girlObject.transform.localPosition = girlOnScreenPosition.localPosition;
		}
	}
	
	public void Leave()
	{
		if (_boyObject) {
			Destroy (_boyObject);
			// Destroy takes effect later in the frame, so the field is cleared now to make
			// AreVisible false at once and let ComeOnDown build a new pair.
			_boyObject = null;
		}

		if (_girlObject) {
			Destroy (_girlObject);
			_girlObject = null;
		}
	}
	
	
	void HasResumedPositionOnScreen()
	{
		_girlAnimator.Play("Relax");
		_boyAnimator.Play("Relax");
	}
	
	public void FinishedWalk(GameObject spriteObject)
	{
		// Compares against the stored instances to pick who reacts; any other object is ignored.
		if(spriteObject == _boyObject && _boyAnimator != null)
		{
			_boyAnimator.Play("Nod Head");
		}
		else 
			if(spriteObject == _girlObject && _girlAnimator != null)
		{
			_girlAnimator.Play("Wave Hand");
		}
	}
	

	
	//Helper method for delayed speech
	public IEnumerator PauseAndSaySomething(float seconds, string character, string text, bool clearExisting)
	{
		// Being a coroutine, it must be run with StartCoroutine or neither the wait nor the speech
		// happens.
		yield return new WaitForSeconds(seconds);
		
		SaySomething(character, text, clearExisting);
	}
	
	
	public void SaySomething(string character, string text, bool clearExisting = true)
	{
		// Set default speech bubble info 
		//
		GameObject speechBubbleRelative = boySpeechBubble;
		UILabel speechBubbleLabelRelative = boySpeechLabel;

		GameObject girlSpeechBubbleRelative = girlSpeechBubble;
		UILabel girlSpeechBubbleLabelRelative = girlSpeechLabel;

		
		// Hide any speech bubbles that are currently showing
		//
		if(clearExisting)
		{
			// Hides both boy bubbles and the girl bubble; with clearExisting false, the other
			// character's bubble stays up so both can show at once.
			boySpeechBubble_approached.SetActive(false);
			boySpeechBubble.SetActive(false);

			girlSpeechBubble.SetActive(false);
		}
		
		
		// If we are in Persian, the text needs to be fixed with ArabicFixer.Fix (from the ArabicSupport plugin)
		//
		if(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			text = ArabicFixer.Fix(text, false, false);

					
		
		// Any other character value only hides bubbles, when clearExisting is true, and nothing
		// else.
		if (character == "boy")
		{
			speechBubbleLabelRelative.text = text;
			// Text is set first, then the bubble shown and its TypewriterEffect reset so the new
			// string types out from the beginning.
			speechBubbleRelative.SetActive(true);
			
			// Restart the typewriter effect
			//
			if(speechBubbleRelative.activeSelf)
				speechBubbleLabelRelative.GetComponent<TypewriterEffect>().ResetToBeginning();
			
			
			if(_boyAnimator != null)
			{
				_boyAnimator.Play("talk");
			}
		}
		
		else if (character == "girl")
		{
			girlSpeechBubbleLabelRelative.text = text;
			girlSpeechBubbleRelative.SetActive(true);

			
			if(girlSpeechBubbleRelative.activeSelf)
				girlSpeechBubbleLabelRelative.GetComponent<TypewriterEffect>().ResetToBeginning();
			
			if(_girlAnimator != null)
			{
				_girlAnimator.Play("talk");
			}
		}		
	}
	

	//Helper method for tapping-finger object appearance
	private IEnumerator ShowTappingFinger()
	{
		// Fixed 3.5 second delay before the finger reappears at its original spot.
		yield return new WaitForSeconds(3.5f);
		
		tappingFingerObject.transform.localPosition = _origTappingFingerLocalPosition;
		tappingFingerObject.SetActive(true);
	}
	
	public void ShowMaskedMakersOnCompleteScreen()
	{
		// On a repeat call the existing maker is kept and its tween stopped, so the new move
		// starts from wherever it currently is.
		if(_completeMaker == null)
		{
			// The integer Range excludes the upper bound, so it returns 0 or 1: an even choice
			// between the two prefabs.
			string url = ((UnityEngine.Random.Range(0, 2) == 0) ? "masked_makers/masked_maker_male" : "masked_makers/masked_maker_female");
			
			_completeMaker = (GameObject)(Instantiate(Resources.Load(url)) as GameObject);
			
			// Start the masked maker at its offscreen position
			//
			_completeMaker.transform.position = ChallengeManager.Instance.maskedMakerOffscreenTransform.transform.position;
			_completeMaker.transform.rotation = ChallengeManager.Instance.maskedMakerOffscreenTransform.rotation;
		}
		else
			iTween.Stop(_completeMaker);

		// Do this here, since it's not automatically setup using scene creation
		//
		_completeMaker.transform.localScale = Vector3.one * ChallengeManager.Instance.maskedMakerScale;
		// Applies the Popups layer to the maker and all of its children.
		DesignManager.Instance.SetLayerRecursively(_completeMaker, LayerMask.NameToLayer("Popups"));

		
		
		// Moves to the on-screen marker over 0.75 seconds with easeOutQuad.
		iTween.MoveTo(_completeMaker, iTween.Hash("position", ChallengeManager.Instance.maskedMakerOnscreenTransform.position, "time", .75f, "easetype", "easeOutQuad") );
	}
	
	public void HideMaskedMakersOnCompleteScreen(bool instant)
	{
		if(_completeMaker == null)
			return;
		
		// Instant destroys at once; otherwise a 0.5 second linear slide off-screen ends in
		// DestroyMakerFromComplete, invoked on this component's GameObject through
		// oncompletetarget.
		if(instant)
			Destroy(_completeMaker);
		
		else
			iTween.MoveTo(_completeMaker, iTween.Hash("position", ChallengeManager.Instance.maskedMakerOffscreenTransform.transform.position, "time", .5f, "easetype", "linear", "oncomplete", "DestroyMakerFromComplete", "oncompletetarget", gameObject) );
	}
	
	void DestroyMakerFromComplete()
	{
		// Once Unity destroys it the field compares equal to null, so the next
		// ShowMaskedMakersOnCompleteScreen creates a fresh maker.
		Destroy(_completeMaker);	
	}
}
