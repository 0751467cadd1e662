/*
 * Turns one server reply into client state and then forwards it. HandleReply takes a reply id
 * (with fallback method, receiver and client data), looks up the queued ReplyToProcess and makes
 * sure its data dictionary has an int "result" (non-zero means success). It then runs the branch
 * for the request's method name, which updates login, group-roster, export, policy, level and
 * category state on SocialManager and several other singletons. Next it applies any points award
 * that came with the reply. It sends the dictionary to the receiver's HandleReplies, logs the user
 * out if the token had expired, and finally removes the reply from _repliesPending.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Security.Cryptography;
using JsonFx.Json;
using QRCode;
using JsonFx;
using DataModel;
using SmartLocalization;

public partial class SocialManager : MonoBehaviour {

	public static string TIMESTAMP_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";
	public static float FLOAT_PRECISION = 10000f;
	public static float FLOAT_BETTER_PRECISION = 1000000f;

	/// <summary>
	/// Parameters are used only when no queued reply matches linkedReplyId; otherwise the queued
	/// reply's method, receiver, client data and data dictionary take their place.
	/// </summary>
	void HandleReply(string linkedReplyId, string fMethod = "", GameObject fReceiver = null, string fClientData = "") {
       
		// Stays null outside Maker3D. Later checks on _languageManager use Unity's object-to-bool
		// conversion to choose fixed English texts in that case.
		LanguageManager _languageManager =  null;
		if (Instance.application == EnuApplication.Maker3D)
			_languageManager = LanguageManager.Instance;

		// A null result means no queued reply matched the id, so a bare failure reply is built
		// below from the parameters.
		ReplyToProcess replyData = GetReplyById (linkedReplyId);

		GameObject fReceiver2 = replyData == null? fReceiver : replyData.pReceiver;
		string fMethod2 = replyData == null? fMethod : replyData.sMethod;
		string fClientData2 = replyData == null? fClientData : replyData.clientData;
		Dictionary<string,object> outputDict = replyData == null? null : replyData.aData;

		// Mesh replies that arrive after logout are dropped unless this is the image maker; this
		// return also skips the removal from _repliesPending at the end of the method.
		if (fMethod2 == "GetMissingMeshes" && !m_bIsLoggedIn && !isImageMaker) {
			Debug.Log ("Ignore GetMissingMeshes due to logout");
			return;
		}

		// Without queued data the receiver still gets a dictionary, with result 0 (failure) and
		// request_type naming the method.
		if (outputDict == null) {
			outputDict = new Dictionary<string,object>();
			outputDict.Add("result", 0);
			outputDict.Add("request_type", fMethod2);
		}
		else if (!outputDict.ContainsKey("result"))
        {
			outputDict.Add("result", 0);
			Debug.LogError("This shouldn't even happen - result added in PrepareReply");
		}

		// Any reply flagged with connectionError puts the client in offline state, whatever the
		// method.
		if(outputDict.ContainsKey("connectionError")){
			SetOfflineState();
        }
		// Dictionary.Add throws if the data already holds a clientData key.
		if (fClientData2 != null)   
			outputDict.Add("clientData", fClientData2);
		bool tokenExpired = false;
		// The unboxing cast requires "result" to be a boxed int. -1 marks an expired token: it is
		// recorded and turned into 0 so the branches below treat it as a failure, and the logout
		// runs only after the receiver has been sent the reply.
		if ((int)outputDict["result"] == -1) {
			tokenExpired = true;
			outputDict["result"] = 0;
		}

		string msg = string.Empty;
		// msg is filled only when both "msg" and "msgKey" exist. With a language manager the
		// localized text for msgKey is used; otherwise the raw msg text is used, and it stays
		// empty in every other case.
		if (outputDict.ContainsKey ("msg")) {
			if (_languageManager && outputDict.ContainsKey("msgKey")) {
				msg = _languageManager.GetTextValue ((string)outputDict["msgKey"]);
			}
			else if (outputDict.ContainsKey("msgKey")) {
				msg = (string)outputDict["msg"];
			}
		}
     
		// Because && binds tighter than ||, the UserUID check applies only to LoginWithGoogle;
		// every other listed method enters this branch on the method name alone.
		if ((fMethod2 == "LoginUser" || 
   	         fMethod2 == "CreateAccountWithUsername" ||
             fMethod2 == "LoginOrCreateUserWithUsername" ||
		     fMethod2 == "LoginOrCreateUser" ||
		     fMethod2 == "SchoologyCreateAccount" ||
		     fMethod2 == "SchoologyCreateAccount" ||
		     fMethod2 == "LoginWithSchoology" ||
		     fMethod2 == "GoogleCreateAccount" ||
		     fMethod2 == "LoginWithGoogle" && outputDict.ContainsKey ("UserUID"))) {
			if ((int)outputDict["result"] != 0) {
                // While group login is active a successful reply is still processed, so a student
                // can be signed in under the teacher's group and a teacher can create students.
                if(m_bIsLoggedIn && !m_bGroupLoginActive){
                    Debug.Log("Ignoring login result as already logged in");
                    return;
                }

                // Maker3D identifies the user by UserName; other applications reuse the e-mail as
                // the username.
                m_sEmail = outputDict.ContainsKey("Email")? outputDict["Email"] as String : string.Empty;
                if (this.application == EnuApplication.Maker3D) {
                    m_sUsername = outputDict["UserName"] as String;
                } else {
                    m_sUsername = m_sEmail;
                }

                // The password from the reply is kept only when group login was not chosen, so the
                // user's own password is not replaced by a group one.
                if(outputDict.ContainsKey("Password") && !m_bGroupLoginChosen){
                    m_sPassword = outputDict["Password"] as String;
                }

                m_sSessionToken = outputDict["SessionToken"] as String;
                // int.Parse throws if UserUID is missing from a string or is not numeric; the
                // login fields above are already set by then.
                m_nUserID = int.Parse(outputDict["UserUID"] as String);
                m_sUserPictureUrl = outputDict.ContainsKey("PictureUrl") ? (string)outputDict["PictureUrl"] : string.Empty;

                //User Detail Info
                if(!m_bGroupLoginActive && outputDict.ContainsKey("UserInfos")){
                    // The cast requires the roster to arrive as an array of dictionaries, each
                    // with string UserUID, UserName, PictureUrl, Level and NumDesigns;
                    // CategoryName is optional.
                    Dictionary<string,object>[] studentsDetailsData = (Dictionary<string,object>[])outputDict["UserInfos"];

                    // A non-empty roster means this account owns a group: group mode is switched
                    // on and the account's current username and password are kept as the group
                    // credentials.
                    if(studentsDetailsData.Length > 0)
                    {
                        studentDetailsList = new List<StudentDetails>();

                        m_bGroupLoginActive = true;
                        m_sGroupUsername = m_sUsername;
                        m_sGroupPassword = m_sPassword;
                    }
                    else
                    {
                        m_bGroupLoginActive = false;
                    }

					LoginRegistationManagerNew.Instance.classNamesList = new List<string>();

                    foreach (Dictionary<string,object> jsonObj in studentsDetailsData)
                    {
                        string userUID = (string)jsonObj ["UserUID"];
                        string userName = (string)jsonObj ["UserName"];
                        string pictureUrl = (string)jsonObj ["PictureUrl"];
                        string level = (string)jsonObj ["Level"];
                        string numDesigns = (string)jsonObj ["NumDesigns"];
						// A member without CategoryName takes the class of the first member
						// already added, or an empty string if it is the first. Example: entries A
						// (class "7b"), B (none), C (none) give "7b" for all three.
						string className = jsonObj.ContainsKey("CategoryName")? (string)jsonObj["CategoryName"] : (studentDetailsList.Count > 0 ? studentDetailsList[0].className : string.Empty);

                        StudentDetails data = new StudentDetails 
                        (
                            userUID,
                            userName,
                            pictureUrl,
                            level,
                            numDesigns,
							className
                        );
                        studentDetailsList.Add(data);
						// classNamesList collects each non-empty class name once; both lists are
						// then sorted by name for display.
						if (!string.IsNullOrEmpty(className) && !LoginRegistationManagerNew.Instance.classNamesList.Contains(className))
							LoginRegistationManagerNew.Instance.classNamesList.Add(className);
                    }
                    studentDetailsList = studentDetailsList.OrderBy(s => s.userName).ToList();
					LoginRegistationManagerNew.Instance.classNamesList = LoginRegistationManagerNew.Instance.classNamesList.OrderBy (s => s).ToList();
                }
		
			// A missing hasCreatedDesign counts as true; when present it must be a boxed int,
			// where 1 means true.
			if (outputDict.ContainsKey("hasCreatedDesign"))
			    userHasCreatedFirstDesign = (int)outputDict["hasCreatedDesign"] == 1 ? true : false;
			else
			    userHasCreatedFirstDesign = true;

            // Only the presence of the key matters, not its value.
            userHasUsedFinishProcess = outputDict.ContainsKey("HasUsedFinishProcess");
				
				string userLanguageCode = outputDict.ContainsKey("language_code") ? outputDict["language_code"] as String : string.Empty;
                // The switch happens only when a culture is already loaded, the user's code
                // differs from it and is supported. switchingLanguageOnLogin stays true only for
                // the ChangeLanguage call, so code run by that call can tell it apart from a
                // user-chosen switch.
                if(LanguageManager.Instance.CurrentlyLoadedCulture != null && userLanguageCode != LanguageManager.Instance.CurrentlyLoadedCulture.languageCode && LanguageManager.Instance.IsLanguageSupported(userLanguageCode))
                {
                    switchingLanguageOnLogin = true;
                    LanguageManager.Instance.ChangeLanguage(userLanguageCode);
                    switchingLanguageOnLogin = false;
                }

				m_bIsLoggedIn = true;
				// The censor setting is fetched when it was never stored, or when it is stored as
				// 0 and the user's language is fa-IR. The GetShouldCensor branch below stores the
				// answer.
				if (!PlayerPrefs.HasKey ("ShouldCensor") || (PlayerPrefs.GetInt ("ShouldCensor") == 0 && userLanguageCode == "fa-IR")) {
                    GetShouldCensor();
				}

				if (outputDict.ContainsKey ("CanExportKeychain")) {
					// Flags are the strings "t" or anything else. Once CanExportKeychain is
					// present the next three keys are required; ToyDesigner and Gears default to
					// false when absent.
					this.m_bCanExportKeychain = (string)outputDict["CanExportKeychain"] == "t" ? true : false;
					this.m_bCanExportDoodler = (string)outputDict["CanExportDoodler"] == "t" ? true : false;
					this.m_bCanExportAvatar = (string)outputDict["CanExportAvatar"] == "t" ? true : false;
					this.m_bCanExportBlocker = (string)outputDict["CanExportBlocker"] == "t" ? true : false;
                    this.m_bCanExportToyDesigner = outputDict.ContainsKey("CanExportToyDesigner") && (string)outputDict["CanExportToyDesigner"] == "t";
                    this.m_bCanExportGears = outputDict.ContainsKey("CanExportGears") && (string)outputDict["CanExportGears"] == "t";
				}

				if (outputDict.ContainsKey("SharingPolicy")) {
					// A number outside the enum's range, for example -1, becomes Class when the
					// reply carries an UnlockCode key and Worldwide otherwise.
					int iPolicyNum = int.Parse((string)outputDict["SharingPolicy"]);
					if (iPolicyNum >= 0 && iPolicyNum < Enum.GetNames(typeof(EnuPolicyScope)).Length)
						m_eSharingPolicy = (EnuPolicyScope)iPolicyNum;
					else if (outputDict.ContainsKey("UnlockCode"))
						m_eSharingPolicy = EnuPolicyScope.Class;
					else
						m_eSharingPolicy = EnuPolicyScope.Worldwide;
					// ViewingPolicy is read only when SharingPolicy is sent, and int.Parse fails
					// if it is then missing.
					iPolicyNum = int.Parse((string)outputDict["ViewingPolicy"]);
					if (iPolicyNum >= 0 && iPolicyNum < Enum.GetNames(typeof(EnuPolicyScope)).Length)
						m_eViewingPolicy = (EnuPolicyScope)iPolicyNum;
					else if (outputDict.ContainsKey("UnlockCode"))
						m_eViewingPolicy = EnuPolicyScope.Class;
					else
						m_eViewingPolicy = EnuPolicyScope.Worldwide;
				}

				// Teacher status depends only on the key being present; the dashboard button
				// follows it.
				isTeacher = outputDict.ContainsKey("isTeacher");
				UserSettings.Instance.dashboardButton.SetActive(isTeacher);

				Dictionary<string, object> levelInfo;
				if (outputDict.ContainsKey("level_info")) {
					levelInfo = (Dictionary<string, object>)outputDict["level_info"];
					// Every level_info value is a string to be parsed. tokens, current_points and
					// medals default to 0 when absent; level, level_end, points_required and title
					// are required.
					tokens = levelInfo.ContainsKey("tokens") ? int.Parse((string)levelInfo["tokens"]) : 0;
					int currentLevel = int.Parse((string)levelInfo["level"]);
					int userPoints = levelInfo.ContainsKey("current_points") ? int.Parse((string)levelInfo["current_points"]) : 0;
					int levelEndValue = int.Parse((string)levelInfo["level_end"]);
					// level_end minus points_required is passed to UpdateProfilePoints together
					// with level_end; for example level_end 500 and points_required 200 give 300
					// and 500.
					int pointsRequiredForLevel = int.Parse((string)levelInfo["points_required"]);
					string title = (string)levelInfo["title"];
					int medals = levelInfo.ContainsKey("medals") ? int.Parse((string)levelInfo["medals"]) : 0;

					// Update UI
					UserSettings.Instance.UpdateProfilePoints(userPoints, levelEndValue - pointsRequiredForLevel, levelEndValue, true);
					UserSettings.Instance.UpdateLevel(currentLevel, title, tokens);
					// Each label shows the count followed by its localized word chosen for that
					// count.
					UserSettings.Instance.profileSettingsTokenCountLabel.text = tokens + Instance.tokenLocalisation(tokens);
					UserSettings.Instance.profileSettingsMedalCount.text = medals + Instance.medalsLocalisation(medals);

					// Any value other than "f" counts as seen; a missing key counts as not seen.
					userHasLevelledUpBefore = outputDict.ContainsKey("has_seen_level_up")? ((string)outputDict["has_seen_level_up"]!="f") : false;

					if (outputDict.ContainsKey("tokensForPreviousUse")) {
						// Unlike the other level values this one must be a boxed int. The level-up
						// is shown by a coroutine once login completes.
						int pointsAdded = (int)outputDict["tokensForPreviousUse"];
						StartCoroutine(UserSettings.Instance.LevelUpWhenLoginComplete(currentLevel, title, pointsAdded));
					}
				}

				// if there are no more unlocks
				if (outputDict.ContainsKey("noUnlocksLeft")) {
					// These flags are only ever set to true here.
					ShapeExplorer.Instance.userHasNoShaperUnlocksLeft = true;
				}
				if (outputDict.ContainsKey("noVoxelUnlocksLeft")) {
					ShapeExplorer.Instance.userHasNoBlockerUnlocksLeft = true;
				}
				if (outputDict.ContainsKey("noHeroUnlocksLeft")) {
					ShapeExplorer.Instance.userHasNoHeroUnlocksLeft = true;
				}

				// update last viewed category
				if (outputDict.ContainsKey("current_drawer")) {
					UserSettings.Instance.currentCategory = (string)outputDict["current_drawer"];
				}
				else {
					// Without a saved drawer the first internal category is used, so
					// internalCategories must not be empty; the same holds for the voxel list
					// below.
					UserSettings.Instance.currentCategory = UserSettings.Instance.internalCategories[0];
				}
				if (outputDict.ContainsKey("current_drawer_voxel")) {
					UserSettings.Instance.currentCategoryVoxel = (string)outputDict["current_drawer_voxel"];
				}
				else {
					UserSettings.Instance.currentCategoryVoxel = UserSettings.Instance.internalCategoriesVoxel[0];
				}

				// Categories made while offline are discarded on login, and the open editor is
				// refreshed so it does not keep showing them.
				if (UserSettings.Instance.userCategories.Contains ("_offline")) {
					UserSettings.Instance.userCategories.Clear ();
					HandleSocialEvents.Instance.meshInCategoriesIds.Remove ("_offline");

					if (ShapeManager.Instance.isEditorEnabled) {
						ShapePanelManager.Instance.RefreshUserCategories ();
						ShapePanelManager.Instance.UserCategoryChanged (UserSettings.Instance.currentCategory, true);
					}
				}

				// Internal categories go first, then the user's own tags from myShapeTags;
				// featured packs are handed to ShapeExplorer for each design type.
				UserSettings.Instance.userCategories.AddRange (UserSettings.Instance.internalCategories);
				if (outputDict.ContainsKey("currentShapeCategories")) {
					Dictionary<string, object>[] featuredCategories = (Dictionary<string, object>[])outputDict["currentShapeCategories"];
					ShapeExplorer.Instance.AddFeaturedPacks (featuredCategories, EnuDesignType.Shaper);
				}

				UserSettings.Instance.userCategoriesVoxel.AddRange (UserSettings.Instance.internalCategoriesVoxel);
				if (outputDict.ContainsKey("currentVoxelCategories")) {
					Dictionary<string, object>[] featuredCategories = (Dictionary<string, object>[])outputDict["currentVoxelCategories"];
					ShapeExplorer.Instance.AddFeaturedPacks (featuredCategories, EnuDesignType.Voxel);
				}

				UserSettings.Instance.userCategoriesHero.AddRange(UserSettings.Instance.internalCategoriesHero);
				if (outputDict.ContainsKey("currentHeroCategories")) {
					Dictionary<string, object>[] featuredCategories = (Dictionary<string, object>[])outputDict["currentHeroCategories"];
					ShapeExplorer.Instance.AddFeaturedPacks (featuredCategories, EnuDesignType.Hero);
				}

				if (outputDict.ContainsKey("myShapeTags")) {
					string[] unreservedCategories = (string[])outputDict["myShapeTags"];
					UserSettings.Instance.userCategories.AddRange (unreservedCategories);
				}

				if (ShapePanelManager.Instance != null) {
					ShapePanelManager.Instance.RefreshUserCategories ();
				}

                if (outputDict.ContainsKey("next_challenge_unlock") && outputDict["next_challenge_unlock"]!=null)
                {
                    // DateTime.Parse uses the current culture and throws on an unreadable string;
                    // a null value is skipped.
                    nextChallengeUnlock = DateTime.Parse((string)outputDict["next_challenge_unlock"]);
                }

				// In group mode a successful CreateAccountWithUsername is a teacher adding a
				// student. The popup is closed and the student is added to the list and grid with
				// level "1", zero designs and the selected class, where "All Classes" becomes
				// "General".
				if (m_bGroupLoginActive) {
					if (fMethod2 == "CreateAccountWithUsername") {
						DesignManager.Instance.HideLoadingIndicator ();
						Destroy (LoginRegistationManagerNew.Instance.popupCreateStudent);
						string newUserUID = (string)outputDict ["UserUID"];
						string newUserName = (string)outputDict ["UserName"];
						string className = LoginRegistationManagerNew.Instance.classesPopup.value;
						if (className == "All Classes")
							className = "General";
							
						StudentDetails newStudent = new StudentDetails (
							                            newUserUID,
							                            newUserName,
							                            string.Empty,
							                            "1",
							                            "0",
							                            className
						                            );
						Instance.studentDetailsList.Add (newStudent);
						LoginRegistationManagerNew.Instance.AddStudentToGrid (newStudent);
					}


				} else {
                	// The user id is stored for later sessions only outside group mode.
                	PlayerPrefs.SetInt("UserID", m_nUserID);
				}
                PlayerPrefs.Save();

                Debug.Log("User " + m_sUsername + " has completed " + fMethod2);
            }
            else if(outputDict.ContainsKey("connectionError"))
            {
                ShowConnectionErrorInfoDuringLogin();
            }
			else if(m_bGroupLoginActive && fMethod2 == "CreateAccountWithUsername")
			{
				DesignManager.Instance.HideLoadingIndicator ();
                LoginRegistationManagerNew.Instance.ShowInfoPopup(LanguageManager.Instance.GetTextValue ("PopupTitle3"), msg);
			}
			// Reached after success and failure alike, but not after the early return for an
			// already logged-in user.
			m_bLoggingInOutInProgress = false;
        } 
		else if(fMethod2 == "LoginWithQR")
		{
			// A QR login reply only loads a group roster here, with the same rules as in the login
			// branch above; session fields are not set in this branch.
			if ((int)outputDict["result"] != 0) {

				if (!m_bGroupLoginActive && outputDict.ContainsKey("UserInfos")) {
					Dictionary<string,object>[] studentsDetailsData = (Dictionary<string,object>[])outputDict["UserInfos"];

					if(studentsDetailsData.Length > 0)
					{
						studentDetailsList = new List<StudentDetails>();

						m_bGroupLoginActive = true;
						m_sGroupUsername = m_sUsername;
						m_sGroupPassword = m_sPassword;
					}
					else
					{
						m_bGroupLoginActive = false;
					}
					
					LoginRegistationManagerNew.Instance.classNamesList = new List<string>();
					
					foreach (Dictionary<string,object> jsonObj in studentsDetailsData)
					{
						string userUID = (string)jsonObj ["UserUID"];
						string userName = (string)jsonObj ["UserName"];
						string pictureUrl = (string)jsonObj ["PictureUrl"];
						string level = (string)jsonObj ["Level"];
						string numDesigns = (string)jsonObj ["NumDesigns"];
						string className = jsonObj.ContainsKey("CategoryName")? (string)jsonObj["CategoryName"] : (studentDetailsList.Count > 0 ? studentDetailsList[0].className : string.Empty);
						
						StudentDetails data = new StudentDetails 
							(
							 userUID,
							 userName,
							 pictureUrl,
							 level,
							 numDesigns,
							 className
							 );
						studentDetailsList.Add(data);
						if (!string.IsNullOrEmpty(className) && !LoginRegistationManagerNew.Instance.classNamesList.Contains(className))
							LoginRegistationManagerNew.Instance.classNamesList.Add(className);
					}
					studentDetailsList = studentDetailsList.OrderBy(s => s.userName).ToList();
					LoginRegistationManagerNew.Instance.classNamesList = LoginRegistationManagerNew.Instance.classNamesList.OrderBy (s => s).ToList();

				}

			}
		}
		else if (fMethod2 == "ChangePassword" || fMethod2 == "SetAccountSettings")
		{
			// A non-zero result means the server accepted the change. SetAccountSettings copies
			// the e-mail from its input field; ChangePassword rehashes the new password from its
			// input.
			if ((int)outputDict["result"] != 0) {
				if (fMethod2 == "SetAccountSettings") {
					if (UserSettings.Instance.emailInput != null)
						m_sEmail = UserSettings.Instance.emailInput.value;
					DesignManager.Instance.HideLoadingIndicator ();
				}
				else {
					// The password must be longer than one character. Its hash is written to
					// PlayerPrefs only when AutoLogin is on, which it is when the setting was
					// never stored (default 1).
					if (UserSettings.Instance.newPasswordInput && UserSettings.Instance.newPasswordInput.value.Length > 1) {
						m_sPassword = GetMd5Hash (UserSettings.Instance.newPasswordInput.value);
                                
						bool bSaveAutoLoginCredentials = PlayerPrefs.GetInt ("AutoLogin", 1) == 1;
						if (bSaveAutoLoginCredentials) {
							PlayerPrefs.SetString ("PasswordHash", m_sPassword);
                                    PlayerPrefs.Save ();
						}
					}
				}
			}
		}
		else if(fMethod2 == "GetMissingMeshes" || fMethod2 == "GetDesignData" || fMethod2 == "GetMeshData")
		{
			// The reply is redirected to the HandleSocialEvents object, and the original receiver
			// travels inside the dictionary under "receiver".
			outputDict.Add ("receiver", fReceiver2);	
			fReceiver2 = HandleSocialEvents.Instance.gameObject;
		}
		else if(fMethod2 == "AddMesh")
		{
			if (isImageMaker) {
                // Clears ProductCreator's wait for this add so the image maker can go on.
                if (ProductCreator.waitingOnAddMesh)
                    ProductCreator.waitingOnAddMesh = false;
			}
		}
		else if (fMethod2 == "SetExportFlag") 
		{
			// Success refreshes the export flags with the same rules as at login; failure shows a
			// popup, localized when a language manager exists, that falls back to a generic error
			// when msg is empty.
			if((int)outputDict["result"] != 0)
			{
				if (outputDict.ContainsKey("CanExportKeychain")) {
					this.m_bCanExportKeychain = (string)outputDict["CanExportKeychain"] == "t" ? true : false;
					this.m_bCanExportDoodler = (string)outputDict["CanExportDoodler"] == "t" ? true : false;
					this.m_bCanExportAvatar = (string)outputDict["CanExportAvatar"] == "t" ? true : false;
					this.m_bCanExportBlocker = (string)outputDict["CanExportBlocker"] == "t" ? true : false;
                    this.m_bCanExportToyDesigner = outputDict.ContainsKey("CanExportToyDesigner") && (string)outputDict["CanExportToyDesigner"] == "t";
                    this.m_bCanExportGears = outputDict.ContainsKey("CanExportGears") && (string)outputDict["CanExportGears"] == "t";
				}
			} else {
				if (_languageManager) {
					PopupManager.Instance.ShowInfoPopup ( _languageManager.GetTextValue ("PopupTitle56"), 
					                                      (msg != string.Empty ? msg : _languageManager.GetTextValue ("PopupContent11")) + "\n" +
																_languageManager.GetTextValue ("PopupContent44"),
                                                          _languageManager.GetTextValue ("ButtonOk"), null, string.Empty, false, PopupType.message);
				} else {
					PopupManager.Instance.ShowInfoPopup ("Buy Export Addon Error", (msg != string.Empty ? msg : "Unknown error has occurred.") + "\nPlease contact our support team.", "OK", null, string.Empty, false, PopupType.message);
				}
			}
        }
        else if (fMethod2 == "GetShouldCensor" && (int)outputDict["result"] != 0)
        {
            // The "censor" value must be a boxed bool; it is stored as 1 or 0, which the login
            // branch checks.
            m_bShouldCensorGirlCharacter = (bool)outputDict["censor"];
            PlayerPrefs.SetInt("ShouldCensor", (m_bShouldCensorGirlCharacter? 1 : 0));
		}

		// A points award can come with any method. points_added, current_points and tokens must be
		// boxed ints, while level_end, points_required and level are strings to parse.
		if (outputDict.ContainsKey("new_points_info")) {
			Dictionary<string, object> newPointsDictionary = (Dictionary<string, object>)outputDict["new_points_info"];
			int pointsAdded = (int)newPointsDictionary["points_added"];
			int userPoints = (int)newPointsDictionary["current_points"];
			int levelEndValue = int.Parse((string)newPointsDictionary["level_end"]);
			int pointsRequiredForLevel = int.Parse((string)newPointsDictionary["points_required"]);
			int currentLevel = int.Parse((string)newPointsDictionary["level"]);
			string title = (string)newPointsDictionary["title"];

			int tokens = 0;
			if(newPointsDictionary.ContainsKey("tokens"))
			{
				tokens = (int)newPointsDictionary["tokens"];
			}

			// An award counts as a challenge reward only when challengeReward is present, no hero
			// reward is pending and the editor is enabled; the reward animation also needs a
			// positive pointsAdded.
			bool awardedFromCompletingChallenge = outputDict.ContainsKey("challengeReward") && !(HeroEditor.Instance!=null && HeroEditor.Instance.waitingForHeroReward) && ShapeManager.Instance.isEditorEnabled;

            if(awardedFromCompletingChallenge && pointsAdded > 0)
            {
                CompleteStepsHandler.Instance.ExplodeReward();
            }
			UserSettings.Instance.AwardPoints(pointsAdded, userPoints, levelEndValue - pointsRequiredForLevel, levelEndValue, currentLevel, title, tokens, awardedFromCompletingChallenge);

			// A pending hero reward is settled here: the flag is cleared, the loading indicator is
			// hidden and the login screen's back action is run.
			if(HeroEditor.Instance!=null && HeroEditor.Instance.waitingForHeroReward && ShapeManager.Instance.isEditorEnabled)
			{
				HeroEditor.Instance.waitingForHeroReward = false;
				DesignManager.Instance.HideLoadingIndicator ();
				LoginRegistationManagerNew.Instance.OnBackButtonClicked(null);
			}
		}
		// Only a receiver that is active in the hierarchy gets HandleReplies; otherwise the reply
		// is not delivered, though the state changes above still apply.
		if (fReceiver2 != null && fReceiver2.activeInHierarchy)
			fReceiver2.SendMessage ("HandleReplies", outputDict);

		// The logout runs after the receiver has seen the reply, and never for LogoutUser itself.
		// The session popup is shown only when online, localized in Maker3D; the image maker only
		// logs the event.
		if (!isImageMaker && tokenExpired && fMethod2 != "LogoutUser") {
			LogAnalyticsEvent ("Account", "Logout (token)", m_sEmail + " : " + m_sUsername + " : " + m_nUserID);
			OnLoggedOut ();
			if (Instance.m_bIsConnectedToInternet) {
				if (Instance.application == EnuApplication.Maker3D) {
					LoginRegistationManagerNew.Instance.ShowInfoPopup (LanguageManager.Instance.GetTextValue ("PopupTitle79"), LanguageManager.Instance.GetTextValue ("PopupContent73"));
				}
			
				else
					LoginRegistationManagerNew.Instance.ShowInfoPopup ("Session Error", "Your session has expired. Please log in again.");
			
			}
		}
		else if (isImageMaker && tokenExpired)
			Debug.Log ("token outdated for method " + fMethod2);


		// Scans from the end and removes only the first match. The lock covers just the RemoveAt,
		// not the scan.
		for (int i=_repliesPending.Count -1; i>=0; i--)
		{
			if (_repliesPending[i].id == linkedReplyId)
			{
                lock (_repliesPending) _repliesPending.RemoveAt(i);
                break;
			}
		}
    }
}
