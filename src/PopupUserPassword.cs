/*
 * Drives a password popup in three modes: ASK hands submission straight to the login manager,
 * while CHANGE and NEW check input locally before asking SocialManager for a password change.
 * Start prepares the inputs and hands them to UserSettings. SubmitPassword checks login state,
 * connectivity, the current password (skipped for NEW) and a minimum length, then swaps the
 * buttons for a loading indicator and calls ChangePassword. HidePasswordInputLoadingIndicator
 * removes that indicator and shows a tick or cross. Each keystroke in the new-password field runs
 * PasswordValidator, which clears that icon and restores the buttons so another attempt can be
 * made.
 */
using UnityEngine;
using System.Collections;

public class PopupUserPassword : MonoBehaviour
{
	/// <summary>
	/// ASK forwards submission without local checks, NEW skips the current-password handling in
	/// Start and SubmitPassword, and CHANGE runs every check.
	/// </summary>
	public enum PopupType
	{
		ASK,
		CHANGE,
		NEW,
	}
	
	public PopupType popupType = PopupType.ASK;		
	
	public GameObject popupRoot;
	
	public UIInput currentPasswordInput;
	public UILabel currentPasswordLabel;
	public UIInput newPasswordInput;
	public UISprite iconPasswordTick;
	public UISprite passwordUIInputBorder;
	
	public GameObject passwordSubmitButton;	
	public GameObject CancelButton;
	
	/// <summary>
	/// Captured from passwordUIInputBorder in Start so OnPasswordChanged can undo the red error
	/// tint.
	/// </summary>
	public Color passwordUIInputBorderColor;
	
	/// <summary>
	/// Assigned by SubmitPassword and cleared by HidePasswordInputLoadingIndicator.
	/// </summary>
	LoadingIndicator passwordInputLoadingIndicator;
	
	// Use this for initialization
	void Start()
	{				
		if(passwordUIInputBorder != null)
		{
			passwordUIInputBorderColor = passwordUIInputBorder.color;
		}

		// Every keystroke in the new-password field runs PasswordValidator, which brings back the
		// buttons that SubmitPassword hides.
		newPasswordInput.onValidate = PasswordValidator;

		if(popupType != PopupType.NEW)
		{
			// If the stored password equals GetMd5Hash of the DefaultUserPassword preference, the
			// current field shows placeholder text and is disabled; otherwise it is cleared and
			// left editable.
			if(SocialManager.Instance.m_sPassword == SocialManager.Instance.GetMd5Hash(PlayerPrefs.GetString("DefaultUserPassword")))
			{
				if(SmartLocalization.LanguageManager.Instance != null)
				{
					// SubmitPassword recognises this same localized text, or "None set", as the
					// placeholder.
					currentPasswordInput.value = SmartLocalization.LanguageManager.Instance.GetTextValue("SettingsPanel22");
				}
				else
				{
					currentPasswordInput.value = "None set";
				}
				
				currentPasswordInput.gameObject.SetActive(true);		
				currentPasswordInput.enabled = false;		
			}
			else if(currentPasswordInput)
			{
				currentPasswordInput.value = string.Empty;
				currentPasswordInput.enabled = true;
				currentPasswordInput.gameObject.SetActive(true);
				currentPasswordLabel.enabled = true;
			}
		}		
		
		// Activate Cancel and Submit Button
		CancelButton.SetActive(true);			
		passwordSubmitButton.SetActive(true);
		
		// Set default input text
		newPasswordInput.value = string.Empty;
		iconPasswordTick.enabled = false;
		
		// Gives the UserSettings singleton references to both fields of this popup.
		UserSettings.Instance.newPasswordInput = newPasswordInput;
		UserSettings.Instance.currentPasswordInput = currentPasswordInput;
	}
	
	public void SubmitPassword()
	{
		// ASK mode hands the whole submission to the login manager and skips every check below.
		if(popupType == PopupType.ASK)
		{
			LoginRegistationManagerNew.Instance.OnSubmitStudentPassword(null);
			return;
		}

		SocialManager.Instance.LogAnalyticsEvent("Account", "Pressed change password", string.Empty);
		
		if(SocialManager.IsLoggedIn == false)
		{				
			if(SocialManager.Instance.application == EnuApplication.Maker3D)
			{
				SmartLocalization.LanguageManager lng = SmartLocalization.LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(lng.GetTextValue("PopupTitle76"), lng.GetTextValue("PopupContent8"), lng.GetTextValue("ButtonOk"), null);
			}
			else
			{
				PopupManager.Instance.ShowInfoPopup("Password Change Error", "Oops! It seems that you are not logged in.", "OK", null);
			}
			return;
		}

		if(!SocialManager.IsConnectedToInternet)
		{	
			if(SocialManager.Instance.application == EnuApplication.Maker3D)
			{
				SmartLocalization.LanguageManager lng = SmartLocalization.LanguageManager.Instance;
				PopupManager.Instance.ShowInfoPopup(lng.GetTextValue("PopupTitle76"), lng.GetTextValue("ConnectionError"), lng.GetTextValue("ButtonOk"), null);
			}
			else
			{
				PopupManager.Instance.ShowInfoPopup("Comment Error", "No network connection available.", "OK", null);
			}
			return;
		}
		
		// Without a current-password field, "None set" is used, so the check below treats it like
		// the disabled placeholder.
		string sCurrentPassword = "None set";
		
		if(currentPasswordInput)
		{
			sCurrentPassword = currentPasswordInput.value;
		}
		
		string sNewPassword = newPasswordInput.value;

		if(popupType != PopupType.NEW) {
		
			// The comparison is skipped only when the entered text equals a placeholder ("None
			// set", or the SettingsPanel22 text when a LanguageManager exists) and ComparePassword
			// accepts the DefaultUserPassword preference. Any other text must pass ComparePassword
			// or the submission stops here.
			if((sCurrentPassword != "None set" &&
			    (SmartLocalization.LanguageManager.Instance == null || sCurrentPassword != SmartLocalization.LanguageManager.Instance.GetTextValue("SettingsPanel22"))) || 
			   SocialManager.Instance.ComparePassword(PlayerPrefs.GetString("DefaultUserPassword")) == false)
			{
				if(SocialManager.Instance.ComparePassword(sCurrentPassword) == false)
				{					
					if(SocialManager.Instance.application == EnuApplication.Maker3D)
					{
						// For group login with a border present, a red border replaces the popup,
						// and OnPasswordChanged later restores the colour.
						if(SocialManager.Instance.m_bGroupLoginChosen == true && passwordUIInputBorder != null)		
						{
							passwordUIInputBorder.color = Color.red;
							return;
						}
						
						SmartLocalization.LanguageManager lng = SmartLocalization.LanguageManager.Instance;
						PopupManager.Instance.ShowInfoPopup(lng.GetTextValue("PopupTitle76"), lng.GetTextValue("PopupContent62"), lng.GetTextValue("ButtonOk"), null);
					}
					else
					{
						PopupManager.Instance.ShowInfoPopup("Password Change Error", "Current password does not match.", "OK", null);
					}
					return;
				}
			}
		}
			
		// An empty string gets its own message, and lengths 1 to 5 get a too-short message. For
		// example, "abc" (length 3) is refused while "abcdef" passes. Only the empty case has the
		// red-border shortcut.
		if(sNewPassword.Length < 6)
		{			
			if(sNewPassword.Length == 0)
			{
				if(SocialManager.Instance.application == EnuApplication.Maker3D)
				{
					if(SocialManager.Instance.m_bGroupLoginChosen == true && passwordUIInputBorder != null)		
					{
						passwordUIInputBorder.color = Color.red;
						return;
					}
					
					SmartLocalization.LanguageManager lng = SmartLocalization.LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(lng.GetTextValue("PopupTitle76"), lng.GetTextValue("PopupContent63"), lng.GetTextValue("ButtonOk"), null);
				}
				else
				{
					PopupManager.Instance.ShowInfoPopup("Password Change Error", "No password entered.", "OK", null);
				}
			}
			else
			{
				if(SocialManager.Instance.application == EnuApplication.Maker3D)
				{
					SmartLocalization.LanguageManager lng = SmartLocalization.LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(lng.GetTextValue("PopupTitle76"), lng.GetTextValue("PopupContent64"), lng.GetTextValue("ButtonOk"), null);
				}
				else
				{
					PopupManager.Instance.ShowInfoPopup("Password Change Error", "Password must be at least 6 characters long.", "OK", null);
				}
			}			
			
			return;
		}
				
		// Indicate that the settings manager should wait for a server reponse		
		UserSettings.Instance.isWaitingForServerResponse = true;
		
		// Show password input loading indicator instead tick/error indicator
		iconPasswordTick.enabled = false;
		
		// De-Activate Submit Button
		passwordSubmitButton.SetActive(false);
		// Hiding both buttons blocks resubmitting or cancelling through them until
		// PasswordValidator shows them again on the next keystroke.
		CancelButton.SetActive(false);
		
		// Create loading indicator
		passwordInputLoadingIndicator = PopupManager.CreateLoadingIndicator(newPasswordInput.gameObject).GetComponent<LoadingIndicator>();			
		// The indicator is created under the new-password field, given the tick icon's scale and
		// position, and offset by -3 on z.
		passwordInputLoadingIndicator.SetSize(iconPasswordTick.transform.localScale);
		passwordInputLoadingIndicator.transform.localPosition = iconPasswordTick.transform.localPosition - new Vector3(0.0f, 0.0f, 3.0f);
		
		// The outcome is not handled here; HidePasswordInputLoadingIndicator is the method that
		// removes the indicator and shows the result.
		SocialManager.Instance.ChangePassword(sNewPassword, HandleSocialEvents.Instance.gameObject);		
	}
	
	/// <summary>
	/// Removes the indicator if one exists, then shows MAK_LicenseTick on success or
	/// MAK_LicenseCross on failure. On success, both fields are emptied and the current field is
	/// made editable again.
	/// </summary>
	public void HidePasswordInputLoadingIndicator(bool hasSucceeded)
	{
		// Destroy loading indicator
		if(passwordInputLoadingIndicator)
		{				
			passwordInputLoadingIndicator.DeleteMe();
			passwordInputLoadingIndicator = null;					
		}
		
		// Show success/fail indicator
		iconPasswordTick.spriteName = (hasSucceeded == true ? "MAK_LicenseTick" : "MAK_LicenseCross");
		iconPasswordTick.enabled = true;
		
		if(hasSucceeded && currentPasswordInput)
		{
			currentPasswordInput.value = string.Empty;
			
			currentPasswordInput.enabled = true;
			currentPasswordInput.gameObject.SetActive(true);
			newPasswordInput.value = string.Empty;		
			currentPasswordLabel.enabled = true;
		}
	}
	
	/// <summary>
	/// Restores the border colour saved in Start, clearing the red set by failed group-login
	/// submissions.
	/// </summary>
	public void OnPasswordChanged()
	{
		passwordUIInputBorder.color = passwordUIInputBorderColor;
	}
	
	/// <summary>
	/// Returns every character unchanged, so input is never filtered; the only effects are hiding
	/// the result icon and re-showing both buttons.
	/// </summary>
	char PasswordValidator(string text, int charIndex, char ch)
	{				
		iconPasswordTick.enabled = false;
		
		// Activate Cancel and Submit Button
		CancelButton.SetActive(true);			
		passwordSubmitButton.SetActive(true);
		
		return ch;
	}
	
	/// <summary>
	/// Must be run through StartCoroutine, and destroys the whole popup object after a 1.5 second
	/// wait.
	/// </summary>
	public IEnumerator DestroyPopup()
	{
		yield return new WaitForSeconds(1.5f);
		
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Flips both fields between Standard and Password. The label reads the upper-cased Hide text
	/// while characters are visible and Show otherwise.
	/// </summary>
	public void ShowHidePasswordButtonPressed(UILabel label)
	{
		// Show/Hide password on the password input field
		if(currentPasswordInput)
		{
			currentPasswordInput.inputType = (currentPasswordInput.inputType == UIInput.InputType.Standard ? UIInput.InputType.Password : UIInput.InputType.Standard);
		}
		newPasswordInput.inputType = (newPasswordInput.inputType == UIInput.InputType.Standard ? UIInput.InputType.Password : UIInput.InputType.Standard);
		
		// Change label text
		label.text = (newPasswordInput.inputType == UIInput.InputType.Standard ? SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonHide").ToUpper() : SmartLocalization.LanguageManager.Instance.GetTextValue("ButtonShow").ToUpper());
		// For the fa-IR culture, the label text is passed through ArabicFixer before display.
		if(SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
		{
			label.text = ArabicSupport.ArabicFixer.Fix(label.text, false, false);
		}

		if(currentPasswordInput)
		{
			// UpdateLabel redraws each field so the new input type shows immediately.
			currentPasswordInput.UpdateLabel();
		}
		
		newPasswordInput.UpdateLabel();
	}
}
