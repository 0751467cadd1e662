/*
 * Shows one challenge from a Challenge record and wires up its buttons. SetValues must run first:
 * it stores the challenge, whose id GalleryButtonPressed later searches for. It also fills the
 * localized labels and the module picture, and shows the action button that matches the status.
 */
using UnityEngine;
using SmartLocalization;
using ArabicSupport;

public class ChallengeObject : MonoBehaviour 
{
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public UILabel rewardLabel;
	public UITexture moduleTexture;
	public UIButton startButton;
	public UIButton continueButton;
	public UIButton editButton;

	public UILabel deletedLabel;
	public TweenAlpha newIndicatorTweenAlpha;

	public GameObject galleryButton;
	public Challenge challenge;

	public void SetValues(Challenge challenge)
	{
		if (challenge == null) 
		{
			Debug.Log("Challenge object null in SetValues");
			return;
		}

		this.challenge = challenge;

		titleLabel.text = challenge.title;
		subtitleLabel.text = challenge.subtitle;

		// Points and tokens show the value, a space and the upper-cased localized unit; any other
		// reward type shows only the upper-cased new-shape text.
		if (challenge.rewardType == Challenge.RewardType.points)
		{
			rewardLabel.text = challenge.rewardValue + " " + LanguageManager.Instance.GetTextValue("ChallengePoints").ToUpper();
		}
		else if (challenge.rewardType == Challenge.RewardType.tokens)
		{
			rewardLabel.text = challenge.rewardValue + " " + LanguageManager.Instance.GetTextValue("UserSettingsTokens").ToUpper();
		}
		else
		{
			rewardLabel.text = LanguageManager.Instance.GetTextValue("ChallengeNewShape").ToUpper();
		}

		// Persian text is reshaped by ArabicFixer after every branch above has set the final
		// label.
		if(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
		{
			rewardLabel.text = ArabicFixer.Fix(rewardLabel.text,false,false);
		}		

		// Hero uses one fixed picture; other modules load ModuleTextures/<friendly name>_texture.
		if (challenge.module == EnuDesignType.Hero)
		{
			moduleTexture.mainTexture = Resources.Load("default_hero_pics/full") as Texture2D;
		}
		else
		{
			string moduleTextureName = ShapeManager.Instance.GetFriendlyModuleName(challenge.module) + "_texture";
			moduleTexture.mainTexture = Resources.Load("ModuleTextures/" + moduleTextureName) as Texture2D;
		}

		galleryButton.SetActive(challenge.module != EnuDesignType.Hero);
		// assigned shows start, started shows continue, complete shows edit; any other status
		// string shows none of them.
		startButton.gameObject.SetActive(challenge.status == "assigned");
		continueButton.gameObject.SetActive(challenge.status == "started");
		editButton.gameObject.SetActive(challenge.status == "complete");

		// One delegate, bound by method name, passes this challenge as its first parameter to
		// ChallengeManager and is shared by all three buttons.
		EventDelegate buttonPressedDelegate = new EventDelegate ();
		buttonPressedDelegate.Set(ChallengeManager.Instance, "ChallengeActionButtonPressed");
		buttonPressedDelegate.parameters [0].value = challenge;

		startButton.onClick.Add(buttonPressedDelegate);
		continueButton.onClick.Add(buttonPressedDelegate);
		editButton.onClick.Add(buttonPressedDelegate);

		// Clearing the flag means the new indicator appears only on the first fill after
		// completion.
		if (challenge.newlyCompleted) 
		{
			newIndicatorTweenAlpha.gameObject.SetActive(true);
			challenge.newlyCompleted = false;
		}
	}

	public void GalleryButtonPressed() 
	{
		// When offline, only an error popup appears and nothing else changes.
		if (SocialManager.Instance.m_bIsConnectedToInternet == false)
		{
			LanguageManager languageManager = LanguageManager.Instance;
			PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("ConnectionErrorTitle"), languageManager.GetTextValue("PopupContent8"), 
			 languageManager.GetTextValue("ButtonOk"), null, string.Empty, false, PopupType.message, string.Empty, string.Empty);
			return;
		}

		SocialManager.Instance.LogAnalyticsScreen("Challenge Gallery");

		if(DesignManager.Instance.currentGallery != DesignManager.Instance.buttonGallery)
		{
			DesignManager.Instance.currentGallery = DesignManager.Instance.buttonGallery;
		}
		 
		DesignManager.Instance.createNewDesignInfoPanel.SetActive(false);
		 
		EventManager.EnableHomeScreenCameras(true, false, false);

		// The gallery opens as a search for _challenge followed by the challenge id.
		Search.Instance.OnSubmit("_challenge" + challenge.id);
		ChallengeManager.Instance.HideChallengeScreen();
	}
}
