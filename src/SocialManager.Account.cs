/*
 * Builds and sends SocialManager's account, profile, reward, report and competition requests. Each
 * public method fills a WWWForm with its own fields plus a method name, then starts the
 * PerformQuery coroutine on m_sServiceUrl. It hands over the receiver and a query name that
 * usually, though not always, matches the method field. Login and account-creation calls take a
 * new client token from GetToken(true) and raise m_bLoggingInOutInProgress. Most other calls send
 * the stored m_sUsername, m_sSessionToken in the password field, and GetToken(false). Each method
 * returns once its coroutine is started, leaving the reply to PerformQuery.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class SocialManager : MonoBehaviour 
{
	/// <summary>
	/// Does nothing while m_bLoggingInOutInProgress is set; otherwise it sends m_sOauthToken as
	/// request_token and sets the flag just before the query starts.
	/// </summary>
	public void LoginWithSchoology(GameObject pReceiver)
	{
		if (!m_bLoggingInOutInProgress)
		{
	
			// m_sPassword is kept for later, because LoginUser hashes it together with a fresh
			// client token.
			m_sPassword = GetMd5Hash(m_sOauthToken);
			
			WWWForm form = new WWWForm();
			
			m_sClientSessionToken = GetToken(true);
			form.AddField("request_token", m_sOauthToken);
			form.AddField("method", "LoginWithSchoology");
			form.AddField("token", m_sClientSessionToken);
			
			form.AddField("version", appVersion);
			form.AddField("language", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
			form.AddField("deviceType", WWW.EscapeURL(SystemInfo.deviceType.ToString()));
			form.AddField("deviceModel", WWW.EscapeURL(SystemInfo.deviceModel));
			form.AddField("deviceOS", WWW.EscapeURL(SystemInfo.operatingSystem));
			
			// AutoLogin is stored as 1 when the request is made, before any reply arrives.
			PlayerPrefs.SetInt("AutoLogin", 1);
			
			m_bLoggingInOutInProgress = true;
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "LoginWithSchoology", pReceiver, 20.0f, 3));
		}
	}
	
	
	/// <summary>
	/// Same guard and device fields as LoginWithSchoology, but the user is named by m_googleUID in
	/// uid_ref and m_sPassword is left as it was.
	/// </summary>
	public void LoginWithGoogle(GameObject pReceiver)
	{
		if (!m_bLoggingInOutInProgress)
		{
			WWWForm form = new WWWForm();
			
			m_sClientSessionToken = GetToken(true);
			form.AddField("token", m_sClientSessionToken);
			form.AddField("uid_ref", m_googleUID);
			form.AddField("method", "LoginWithGoogle");
			
			form.AddField("version", appVersion);
			form.AddField("language", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
			form.AddField("deviceType", WWW.EscapeURL(SystemInfo.deviceType.ToString()));
			form.AddField("deviceModel", WWW.EscapeURL(SystemInfo.deviceModel));
			form.AddField("deviceOS", WWW.EscapeURL(SystemInfo.operatingSystem));
			
			PlayerPrefs.SetInt("AutoLogin", 1);
			
			m_bLoggingInOutInProgress = true;
			StartCoroutine(PerformQuery(m_sServiceUrl, form, "LoginWithGoogle", pReceiver, 20.0f, 3));
		}
	}
	
	
	/// <summary>
	/// Sends the chosen username with the same request_token data as LoginWithSchoology; it sets
	/// m_bLoggingInOutInProgress without checking it first.
	/// </summary>
	public void SchoologyCreateAccount(string username, GameObject pReceiver)
	{
		m_sPassword = GetMd5Hash(m_sOauthToken);
		
		WWWForm form = new WWWForm();
		m_sClientSessionToken = GetToken(true);
		
		form.AddField("token", m_sClientSessionToken);
		form.AddField("username", username);
		form.AddField("request_token", m_sOauthToken);
		form.AddField("version", appVersion);
		form.AddField("language", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		form.AddField("deviceType", WWW.EscapeURL(SystemInfo.deviceType.ToString()));
		form.AddField("deviceModel", WWW.EscapeURL(SystemInfo.deviceModel));
		form.AddField("deviceOS", WWW.EscapeURL(SystemInfo.operatingSystem));
		
		
		form.AddField("method", "SchoologyCreateAccount");
		m_bLoggingInOutInProgress = true;
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "SchoologyCreateAccount", pReceiver, 20.0f, 3));	
	}
	
	
	/// <summary>
	/// Here m_sPassword comes from GetMd5Hash of m_googleUID, and uid_ref takes the place of
	/// request_token.
	/// </summary>
	public void GoogleCreateAccount(string username, GameObject pReceiver)
	{
		m_sPassword = GetMd5Hash(m_googleUID);
		
		WWWForm form = new WWWForm();
		m_sClientSessionToken = GetToken(true);
		
		form.AddField("token", m_sClientSessionToken);
		form.AddField("username", username);
		form.AddField("uid_ref", m_googleUID);
		form.AddField("version", appVersion);
		form.AddField("language", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		form.AddField("deviceType", WWW.EscapeURL(SystemInfo.deviceType.ToString()));
		form.AddField("deviceModel", WWW.EscapeURL(SystemInfo.deviceModel));
		form.AddField("deviceOS", WWW.EscapeURL(SystemInfo.operatingSystem));
		
		
		form.AddField("method", "GoogleCreateAccount");
		m_bLoggingInOutInProgress = true;
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "GoogleCreateAccount", pReceiver, 20.0f, 3));	
	}
	
	
	
	/// <summary>
	/// Joins method, the escaped url and the escaped list of key=value pairs with ampersands. Pairs
	/// follow the dictionary's enumeration order, and values are not escaped on their own. For
	/// example, method GET, url u and pairs a=1, b=2 give GET&amp;u&amp; followed by the escaped
	/// form of a=1&amp;b=2.
	/// </summary>
	private string MakeBaseString( string url, string method, 
                         Dictionary< string, string > oauth_config ) 
	{
	     string rv = method + "&" + WWW.EscapeURL( url ) + "&";
	     List< string > config = new List< string >();
	
	     foreach ( KeyValuePair< string, string > kv in oauth_config )
	     {
	         config.Add( kv.Key + "=" + kv.Value );
	     }
	
	     rv += WWW.EscapeURL( string.Join( "&", config.ToArray() ) );
	     return rv;
	}
	
	

	/// <summary>
	/// Carries only the username and method, with no token or session fields, so it needs no login
	/// state.
	/// </summary>
	public void SendForgetPasswordLink(string sUsername, GameObject pReceiver)
	{
		WWWForm form = new WWWForm();
			
		form.AddField("username", sUsername);
		
		form.AddField("method", "SendForgetPasswordLink");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "SendForgetPasswordLink", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// m_sSessionToken goes in the password field unchanged, and sNewPassword is sent as given;
	/// user_id is added only while logged in.
	/// </summary>
	public void ChangePassword(string sNewPassword, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		// Except in Maker3D the username is also sent as email; most requests below repeat this
		// rule.
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		form.AddField("newPassword", sNewPassword);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
				
		
		form.AddField("method", "ChangePassword");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "ChangePassword", pReceiver, 20.0f, 3));	
	}
	
	
	
	/// <summary>
	/// Same credential fields as ChangePassword, but it never adds an email field.
	/// </summary>
	public void ChangeUsername(string newUsername, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		form.AddField("newUsername", newUsername);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
				
		
		form.AddField("method", "ChangeUsername");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "ChangeUsername", pReceiver, 20.0f, 3));	
	}
	
	
	/// <summary>
	/// Sends sDeviceToken with the same username, session and token fields the profile requests
	/// use.
	/// </summary>
	public void AddNotificationDeviceToken(string sDeviceToken, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		form.AddField("deviceToken", sDeviceToken);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
				

		
		
		form.AddField("method", "AddNotificationDeviceToken");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddNotificationDeviceToken", pReceiver, 20.0f, 3));	
	}
	
	
	/// <summary>
	/// Sends no credentials; userId goes into user_id, and is_localized is present only when
	/// isLocalized is true rather than being sent as 0.
	/// </summary>
	public void AddNotificationForUser(string notificationType, int userId, string notificationText, string notificationTextArgument, string targetId, string icon_url, string message, string message_argument, bool isLocalized, GameObject pReceiver = null)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("type_of", notificationType);
		form.AddField("user_id", userId);
		form.AddField("text", notificationText);
		form.AddField("text_argument", notificationTextArgument);
		form.AddField("target_id", targetId);
		form.AddField("icon_url", icon_url);
		form.AddField("message", message);
		form.AddField("message_argument", message_argument);
		if (isLocalized)
			form.AddField("is_localized", 1);
		
		
		form.AddField("method", "AddNotificationForUser");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddNotificationForUser", pReceiver, 20.0f, 3));	
	}
	
	
	
	/// <summary>
	/// Stores the username and a new client token, then sends GetMd5Hash of that token followed by
	/// m_sPassword, so the form carries the hash and not m_sPassword itself.
	/// </summary>
	public void LoginUser(string sUserName, GameObject pReceiver, string sGroupLoginUsername = null)
	{
		m_sUsername = sUserName;
	
		m_sClientSessionToken = GetToken(true);
		string sEncryptedPassword = GetMd5Hash(m_sClientSessionToken + m_sPassword);
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", sUserName);
		
		// groupUsername is added only when one is passed.
		if (sGroupLoginUsername != null)
			form.AddField("groupUsername", sGroupLoginUsername);
		
		if (application != EnuApplication.Maker3D)
			form.AddField("email", sUserName);
		
		form.AddField("version", appVersion);
		form.AddField("language", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		form.AddField("deviceType", WWW.EscapeURL(SystemInfo.deviceType.ToString()));
		form.AddField("deviceModel", WWW.EscapeURL(SystemInfo.deviceModel));
		form.AddField("deviceOS", WWW.EscapeURL(SystemInfo.operatingSystem));
		
			
		form.AddField("password", sEncryptedPassword);
		
		
		form.AddField("token", m_sClientSessionToken);
		
		form.AddField("method", "LoginUser");
		
		
		m_bLoggingInOutInProgress = true;
		
		// runInBackground is switched on so the app keeps running while unfocused; nothing in
		// these methods turns it back off.
		Application.runInBackground = true;
		
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "LoginUser", pReceiver, 30.0f, 3));
	}
	
	
	
	public void LogoutUser(GameObject pReceiver = null)
	{
		//Get the token
		string sToken = GetToken(false);
		// Unlike most requests, which send m_sSessionToken unchanged, logout sends GetMd5Hash of
		// the token followed by m_sSessionToken.
		string sEncryptedPassword = GetMd5Hash(sToken + m_sSessionToken);
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		
		
		form.AddField("password", sEncryptedPassword);
		
		
		form.AddField("token", sToken);
		
		form.AddField("method", "LogoutUser");
		
		// Sets the flag without checking it, as the account-creation calls do.
		m_bLoggingInOutInProgress = true;
		Application.runInBackground = true;
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "LogoutUser", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// Reports the log as exception details when exceptionCondition holds text, with exceptionStack
	/// as the trace. Otherwise it sends a crash report marked not encoded. No receiver is passed in
	/// either case.
	/// </summary>
	public void ReceiveLogcat(string log)
	{
		string deviceInfo = "Device type: "+SystemInfo.deviceType+" / name: "+SystemInfo.deviceName +" / model: "+SystemInfo.deviceModel+" / operating system: "+SystemInfo.operatingSystem + " / Application.platform: "+Application.platform;
	    
		if (exceptionCondition != null && exceptionCondition != string.Empty )
			EmailExceptionDetails(exceptionCondition, deviceInfo, exceptionStack, log, null);
		else
			EmailCrashReport(deviceInfo, log , false, null);
	}
	
	/// <summary>
	/// user_id is added only while logged in, and output_log only when the log string is not empty.
	/// </summary>
	public void EmailExceptionDetails(string condition, string deviceInfo, string stackTrace, string encodedLogFile, GameObject pReceiver)
	{
		WWWForm form = new WWWForm();
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("device_info", deviceInfo);
		form.AddField("condition", condition);
		form.AddField("stack_trace", stackTrace);
		
		if (encodedLogFile != string.Empty)
			form.AddField("output_log", encodedLogFile);
				
		
		form.AddField("method", "EmailExceptionDetails");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "EmailExceptionDetails", pReceiver, 20.0f, 3));
	}
	
	/// <summary>
	/// is_encoded is sent as the text True or False from bool.ToString.
	/// </summary>
	public void EmailCrashReport(string deviceInfo, string data, bool isEncoded, GameObject pReceiver)
	{
		WWWForm form = new WWWForm();
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("device_info", deviceInfo);
		form.AddField("output_data", data);
		form.AddField("is_encoded", isEncoded.ToString());
		form.AddField("method", "EmailCrashReport");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "EmailCrashReport", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// The reply address is read through Instance.m_sEmail rather than this object's own field;
	/// feedback is sent as 1 only when isFeedback is true.
	/// </summary>
	public void EmailUserQuestion(string question, string deviceInfo, string encodedLogFile, bool isFeedback = false, GameObject pReceiver = null)
	{
		
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("username", m_sUsername);
		form.AddField("password", sEncryptedPassword);
		
		form.AddField("token", sToken);
	
		form.AddField("question", question);
		form.AddField("email_address", Instance.m_sEmail);
		
		form.AddField("device_info", deviceInfo);
		
		if (isFeedback)
			form.AddField("feedback", 1);
		
		if (encodedLogFile != string.Empty)
			form.AddField("output_log", encodedLogFile);
				
		form.AddField("method", "EmailUserQuestion");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "EmailUserQuestion", pReceiver, 20.0f, 3));
	}
	
	/// <summary>
	/// fileData goes as a binary part named stl_data, with filename as its file name, next to a
	/// plain filename field; this call passes 60.0f to PerformQuery where most pass 20.0f.
	/// </summary>
	public void UploadMeshForValidation(string filename, byte[] fileData, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("username", m_sUsername);
		
		
		form.AddField("password", sEncryptedPassword);
		
		
		form.AddField("token", sToken);
		
		form.AddField("filename", filename);
		form.AddBinaryData("stl_data", fileData, filename);
				
		form.AddField("method", "UploadMeshForValidation");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "UploadMeshForValidation", pReceiver, 60.0f, 3));
	}
	
	/// <summary>
	/// Sends only the method name, with no credentials.
	/// </summary>
	public void GetBuyOptions(GameObject pReceiver)
	{
		WWWForm form = new WWWForm();
		form.AddField("method", "GetBuyOptions");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetBuyOptions", pReceiver, 20.0f, 3));
	}
	
	
	
	/// <summary>
	/// Posts the method AddOrRemoveParentId; an empty parent_id leaves that field out altogether.
	/// </summary>
	public void ChangeParentId(string design_id, string parent_id, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		form.AddField("design_id", design_id);
		if (parent_id != string.Empty)
			form.AddField("parent_id", parent_id);
		
		form.AddField("method", "AddOrRemoveParentId");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "AddOrRemoveParentId", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// Sends DisplayName and Description with the usual credentials and no option field.
	/// </summary>
	public void SetUserInfo(string sDisplayName, string sDescription, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		form.AddField("DisplayName", sDisplayName);
		form.AddField("Description", sDescription);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("method", "SetUserInfo");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetUserInfo", pReceiver, 20.0f, 3));
	}
	
	public void SetUserPicture(string sPictureUrl, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		
		form.AddField("PictureUrl", sPictureUrl);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("method", "SetUserPicture");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetUserPicture", pReceiver, 20.0f, 3));
	}
	
	/// <summary>
	/// Uses method SetUserInfo with option 3 and only a Description, and is reported to
	/// PerformQuery as SetProfileSettings.
	/// </summary>
	public void SetProfileSettings(string sDescription, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		
		form.AddField("option", 3);
		form.AddField("Description", sDescription);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("method", "SetUserInfo");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetProfileSettings", pReceiver, 20.0f, 3));
	}
	
	/// <summary>
	/// Uses method SetUserInfo with option 2 and Email, is reported as SetAccountSettings, and
	/// never adds the username as email.
	/// </summary>
	public void SetEmail(string sEmail, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		
		form.AddField("option", 2);
		form.AddField("Email", sEmail);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("method", "SetUserInfo");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetAccountSettings", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// Sends credentials without user_id, plus the competition and design ids.
	/// </summary>
	public void FetchCompetitionEntryDescription(int cId, string design_id, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		form.AddField("password", sEncryptedPassword);
		
		form.AddField("token", sToken);
		form.AddField("competition_id", cId);
		form.AddField("design_id", design_id);
		
		form.AddField("method", "FetchCompetitionEntryDescription");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "FetchCompetitionEntryDescription", pReceiver, 20.0f, 3));
	}
	
	
	
	
	
	/// <summary>
	/// id_to_replace is always sent, as an empty string unless one is given; user_id is added only
	/// while logged in.
	/// </summary>
	public void SubmitDesignToCompetition(int cId, string design_id, string submission_description, string age_group, GameObject pReceiver, string id_to_replace = "")
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		form.AddField("password", sEncryptedPassword);
		
		form.AddField("token", sToken);
		form.AddField("competition_id", cId);
		form.AddField("design_id", design_id);
		form.AddField("description", submission_description);
		form.AddField("age_group", age_group);
		form.AddField("id_to_replace", id_to_replace);
		
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("method", "SubmitDesignToCompetition");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "SubmitDesignToCompetition", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// num is sent as num_to_return; like the other competition queries it carries no user_id.
	/// </summary>
	public void GetCompetitionEntries(int cId, int num, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		form.AddField("password", sEncryptedPassword);
		
		form.AddField("token", sToken);
		form.AddField("competition_id", cId);
		form.AddField("num_to_return", num);
		
		form.AddField("method", "GetCompetitionEntries");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetCompetitionEntries", pReceiver, 20.0f, 3));
	}
	
	
	
	/// <summary>
	/// Asks by design_id alone, with the same credential fields as the other competition queries.
	/// </summary>
	public void GetDesignCompetitionStatus(string designUID, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		form.AddField("username", m_sUsername);
		form.AddField("password", sEncryptedPassword);
		
		form.AddField("token", sToken);
		form.AddField("design_id", designUID);
		
		form.AddField("method", "GetDesignCompetitionStatus");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetDesignCompetitionStatus", pReceiver, 20.0f, 3));
	}
	
	/// <summary>
	/// Uses method SetUserInfo with option 1, adding newPassword, DisplayName, CategoryUID,
	/// language and version, and is reported as SetStudentInfo.
	/// </summary>
	public void SetStudentInfo(string sNewPassword, string sFullName, int nCategoryID, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		form.AddField("newPassword", sNewPassword);
		form.AddField("option", 1);
		form.AddField("DisplayName", sFullName);
		form.AddField("CategoryUID", nCategoryID);
		form.AddField("language", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		
		form.AddField("version", appVersion);
		form.AddField("method", "SetUserInfo");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetStudentInfo", pReceiver, 20.0f, 3));
	}
	
	/// <summary>
	/// Uses option 2 like SetEmail, but adds newPassword and schoolName and applies the
	/// email-as-username rule; it is reported as SetNonStudentInfo.
	/// </summary>
	public void SetNonStudentInfo(string sNewPassword, string sEmail, string schoolName, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		form.AddField("newPassword", sNewPassword);
		form.AddField("option", 2);
		form.AddField("Email", sEmail);
		form.AddField("schoolName", schoolName);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("method", "SetUserInfo");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetNonStudentInfo", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// Sends only the credential fields, with user_id only while logged in.
	/// </summary>
	public void UserHasLevelledUp(GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("method", "UserHasLevelledUp");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "UserHasLevelledUp", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// user_id is always sent here, even when not logged in; pointsValue is added only when it is
	/// not -1, and silent only when true.
	/// </summary>
	public void AwardPoints(string completionName, GameObject pReceiver = null, bool silent = false, int pointsValue = -1)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		form.AddField("user_id", m_nUserID);
		
		if (pointsValue != -1)
			form.AddField("pointsValue", pointsValue);
		
		if (silent)
			form.AddField("silent", 1);
		
		form.AddField("completionName", completionName);
		
		form.AddField("method", "AwardPoints");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "AwardPoints", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// As in AwardPoints, user_id is always sent; tokens carries the amount.
	/// </summary>
	public void AwardTokens(int tokens, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		form.AddField("user_id", m_nUserID);
		
		
		form.AddField("tokens", tokens);
		
		
		form.AddField("method", "AwardTokens");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "AwardTokens", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// Sends tutorialName with the usual credentials, and user_id only while logged in.
	/// </summary>
	public void UserCompletedTutorial(string tutorialName, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("tutorialName", tutorialName);
		
		form.AddField("method", "UserCompletedTutorial");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "UserCompletedTutorial", pReceiver, 20.0f, 3));
	}
	
	/// <summary>
	/// pReceiver may be left out and then defaults to null.
	/// </summary>
	public void UserCreatedFirstDesign(GameObject pReceiver = null)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		
		
		form.AddField("method", "UserCreatedFirstDesign");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "UserCreatedFirstDesign", pReceiver, 20.0f, 3));
	}
	
	/// <summary>
	/// duplicated is sent as 1 or 0 rather than as text.
	/// </summary>
	public void UserEditingDesign(bool duplicated, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		if (application != EnuApplication.Maker3D)
			form.AddField("email", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		form.AddField("duplicated", duplicated ? 1:0);
		
		
		form.AddField("method", "UserEditingDesign");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "UserEditingDesign", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// Credential fields are added only while logged in; nUserID is sent as UserUID text in both
	/// cases.
	/// </summary>
	public void GetUserInfo(int nUserID, GameObject pReceiver)
	{
		WWWForm form = new WWWForm();
		
		if (m_bIsLoggedIn)
		{
		
			//Get the token
			string sToken = GetToken(false);
			string sEncryptedPassword = m_sSessionToken;
			
			
			form.AddField("username", m_sUsername);
			if (application != EnuApplication.Maker3D)
				form.AddField("email", m_sUsername);
			
			form.AddField("password", sEncryptedPassword);
			form.AddField("token", sToken);
			form.AddField("user_id", m_nUserID);
			
		}
		
		form.AddField("UserUID", nUserID.ToString());
		
		form.AddField("method", "GetUserInfo");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetUserInfo", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// Uses the same login-only credentials as GetUserInfo, plus the user, item id and item type,
	/// all sent as text.
	/// </summary>
	public void GetUserName(int nUserID, string sItemID, int nItemType, GameObject pReceiver)
	{
		WWWForm form = new WWWForm();
		
		
		if (m_bIsLoggedIn)
		{
		
			//Get the token
			string sToken = GetToken(false);
			string sEncryptedPassword = m_sSessionToken;
			
			
			form.AddField("username", m_sUsername);
			if (application != EnuApplication.Maker3D)
				form.AddField("email", m_sUsername);
			
			form.AddField("password", sEncryptedPassword);
			form.AddField("token", sToken);
			form.AddField("user_id", m_nUserID);
		}
		
		form.AddField("UserUID", nUserID.ToString());
		form.AddField("ItemUID", sItemID);
		form.AddField("ItemType", nItemType.ToString());
		
		form.AddField("method", "GetUserName");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "GetUserName", pReceiver, 20.0f, 3));
	}

	/// <summary>
	/// Each true flag adds its CanExport field with the text True; false flags are left out rather
	/// than sent as False. The method field is SetExportFlag.
	/// </summary>
	public void SetExportFlags(bool bExportKeychain,bool bExportDoodler, bool bExportAvatar, bool bExportBlocker, bool bExportToyDesigner, bool   bExportGears, GameObject pReceiver)
	{	
		
		
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		
		form.AddField("username", m_sUsername);
		
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		if (bExportKeychain)
		{
			form.AddField("CanExportKeychain", "True");
		}
		
		if (bExportDoodler)
		{
			form.AddField("CanExportDoodler", "True");
		}
		
		if (bExportAvatar)
		{
			form.AddField("CanExportAvatar", "True");
		}
		
		if (bExportBlocker)
		{
			form.AddField("CanExportBlocker", "True");
		}
		
		if (bExportToyDesigner)
		{
			form.AddField("CanExportToyDesigner", "True");
		}
		
		if (bExportGears)
		{
			form.AddField("CanExportGears", "True");
		}
		
		form.AddField("method", "SetExportFlag");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "SetExportFlag", pReceiver, 20.0f, 3));
	}
	
	
	/// <summary>
	/// Sends sCode as Code with the username and session fields, but never the email-as-username
	/// field.
	/// </summary>
	public void VerifyCode(string sCode, GameObject pReceiver)
	{
		//Get the token
		string sToken = GetToken(false);
		string sEncryptedPassword = m_sSessionToken;
		
		WWWForm form = new WWWForm();
		
		form.AddField("username", m_sUsername);
		
		form.AddField("password", sEncryptedPassword);
		form.AddField("token", sToken);
		form.AddField("Code", sCode);
		
		if (m_bIsLoggedIn)
			form.AddField("user_id", m_nUserID);
		
		
		
		form.AddField("method", "VerifyCode");
		StartCoroutine(PerformQuery(m_sServiceUrl, form, "VerifyCode", pReceiver, 20.0f, 3));
	}
	
}
