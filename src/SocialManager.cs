/*
 * Part of a scene-wide MonoBehaviour singleton that keeps session, server-address, language and
 * connectivity state, and exposes localisation, analytics and crash-report helpers. Awake builds
 * the server URLs, picks a language from the system language, trims the version string and starts
 * the InternetConnectionManager coroutine. That coroutine runs the first connection test, then
 * auto-logs-in or shows the login screen, and then retests the connection in an endless loop. The
 * fields m_sApplicationServerAddress, m_bIsConnectedToInternet and initialConnectionTestInProgress
 * link these steps, so SetServerUrls has to run before any test starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System;
using JsonFx;
using VacuumShaders.TextureAdjustments;
using UnityEngine.UI;
using SmartLocalization;
using ArabicSupport;
using BabylonExport.Entities;
using Ionic.Zip;
using DataModel;
using static DataModelSerializer;
using ICSharpCode.SharpZipLib.Zip;
using Ionic.Zlib;

public partial class SocialManager : MonoBehaviour
{
	private static UploadProgressBar progressBar;
	private UploadProgressBar downloadProgressBar;
	/// <summary>
	/// Static, so the count is shared by every SocialManager instance rather than kept per object.
	/// </summary>
	private static int numberOfRunningUploads;
	private List<WWW> uploadRequests = new List<WWW>();

	public EnuApplication application;
	public bool isImageMaker;
	public EnuProductType productCreatorType;
	public string serviceUrl = "gateway.php";

	// only used as default app server is now fully hosted
	public bool useDev;
	public string appServerAddressLive = "3d.app-server.example";
	public string appServerAddressDebug = "203.0.113.10";
	public string appServerAddressFallback = "3d.fallback-server.example";

	public string webServerAddress = "https://www.web-server.example";
	public string webServerAddressFallback = "http://203.0.113.20";

	public string protocol = "https://"; // change this to http:// to debug application server

	public string m_sApplicationServerAddress = string.Empty;
	/// <summary>
	/// Plain-http form of m_sApplicationServerAddress, made in SetServerUrls by swapping the
	/// scheme.
	/// </summary>
	private string m_sApplicationServerAddressHttp = string.Empty;
	public string m_sServiceUrl = string.Empty;
	public string activeWebServerAddress = string.Empty;

	public UILabel versionLabel;
	public string appVersion = string.Empty;
	private static SocialManager m_pInstance = null;

	private MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();
	private RNGCryptoServiceProvider randGenerator = new RNGCryptoServiceProvider();
	[HideInInspector]
	public string m_sEmail = string.Empty;
	[HideInInspector]
	public string m_sUsername = string.Empty;
	[HideInInspector]
	public string m_sUserPictureUrl = string.Empty;
	[HideInInspector]
	public string m_sPassword = string.Empty;
	[HideInInspector]
	public string m_sSessionToken = string.Empty;
	[HideInInspector]
	public string m_sClientSessionToken = string.Empty;
	[HideInInspector]
	public string m_sOauthToken = string.Empty;
	[HideInInspector]
	public string m_sOauthTokenSecret = string.Empty;
	[HideInInspector]
	public string m_sOauthUserID = string.Empty;
	[HideInInspector]
	public bool m_bOauthGotAccessToken = true;
	[HideInInspector]
	public string m_googleUID = string.Empty;
	
	[HideInInspector]
	public int m_nUserID = 0;

	[HideInInspector]
	public int m_nDefaultUserID;
	[HideInInspector]
	public bool m_bLoggingInOutInProgress = false;
	[HideInInspector]
	public int tokens;
	[HideInInspector]
	public bool isTeacher;

	[HideInInspector]
	public bool m_bGroupLoginActive;
	[HideInInspector]
	public string m_sGroupUsername = string.Empty;
	[HideInInspector]
	public string m_sGroupPassword = string.Empty;
	[HideInInspector]
	public bool m_bGroupLoginChosen;
	[HideInInspector]
	public List<StudentDetails> studentDetailsList;

	// Application Info			
	[HideInInspector]
	public string m_sApplicationName;
	public bool userHasCreatedFirstDesign;
	public bool userHasLevelledUpBefore;
	public bool userHasUsedFinishProcess;
	public DateTime nextChallengeUnlock;

	[HideInInspector]
	public bool m_bCanExportKeychain;
	[HideInInspector]
	public bool m_bCanExportDoodler;
	[HideInInspector]
	public bool m_bCanExportAvatar;
	[HideInInspector]
	public bool m_bCanExportBlocker;
	[HideInInspector]
	public bool m_bCanExportToyDesigner;
	[HideInInspector]
	public bool m_bCanExportGears;

	[HideInInspector]
	public EnuPolicyScope m_eSharingPolicy = EnuPolicyScope.Worldwide;
	[HideInInspector]
	public EnuPolicyScope m_eViewingPolicy = EnuPolicyScope.Worldwide;

	public bool m_bShouldCensorGirlCharacter = true;
	private bool m_bIsLoggedIn = false;
	/// <summary>
	/// Stays zero until Awake sets it from the length of one generated GUID.
	/// </summary>
	public static int GUID_LENGTH;

	[HideInInspector]
	public bool _useWWW = true;

	[HideInInspector]
	public bool m_bIsConnectedToInternet = false;

	[HideInInspector]
	public bool forcedOfflineMode;

	public bool proxySetByRegistry;
	public bool proxySetByConfigFile;
	public bool proxyWorkaroundTried;

	public float m_fLastQueryTime = 0.0f;
	public bool m_bShowConnectionFeedback = false;
	public bool m_bRetryingProxyConnection = false;
	public bool m_bUserInitiatedConnectionTest = false;
	public bool m_bAbortConnectionTest = false;
	/// <summary>
	/// Both intervals are in seconds, because the polling loop compares them with differences of
	/// Time.time.
	/// </summary>
	public int m_nTestExistingInternetConnectionInterval = 30;
	public int m_nTestMissingInternetConnectionInterval = 5;
	/// <summary>
	/// Set to true when InternetConnectionManager starts; that coroutine does not go on to
	/// auto-login until the flag becomes false.
	/// </summary>
	public bool initialConnectionTestInProgress;
	public List<string> connectionTestURLs;
	public List<RequestWithImage> tempImages = new List<RequestWithImage>();
	public bool singleRequestMode = false;
	public bool requestInProgress = false;
	public Dictionary<string,Texture2D> m_dRequestedTextures=new Dictionary<string, Texture2D>();

	private List<ReplyToProcess> _repliesPending = new List<ReplyToProcess>();

	[HideInInspector]
	public bool switchingLanguageOnLogin;

	[HideInInspector]
	public bool cancelSTLUpload;


	private string exceptionCondition;
	private string exceptionStack;

	private List<string> _fetchingPictureUrls = new List<string>();

	private bool _abortMesh;
	private List<WWW> _activeMeshDownloads = new List<WWW>();
	/// <summary>
	/// True while at least one mesh download is in the list.
	/// </summary>
	public bool HasActiveMeshDownloads { get { return _activeMeshDownloads.Count > 0; } }

	private List<WWW> _activeSTLDownloads = new List<WWW>();


	/// <summary>
	/// Returns the token word with a leading space, so it can follow a number. Only exactly 1 gets
	/// the singular key; 0, negative values and anything above 1 get the plural key.
	/// </summary>
	public string tokenLocalisation( int tokens )
	{
		if( tokens == 1 )
		{
			// Under the fa-IR culture the text goes through ArabicFixer.Fix first; the helpers
			// below follow the same pattern.
			string mySentence = SmartLocalization.LanguageManager.Instance.GetTextValue( "UserSettingsToken" ); 
			
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				mySentence = ArabicFixer.Fix(mySentence, false, false); 
			}
			
			return " " + mySentence;
		}
		else
		{
			string mySentence = SmartLocalization.LanguageManager.Instance.GetTextValue( "UserSettingsTokens" ); 
			
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				mySentence = ArabicFixer.Fix(mySentence, false, false); 
			}
			
			return " " + mySentence;
		}
	}

	/// <summary>
	/// Same rule as tokenLocalisation: only 1 is singular, for example 0 gives " " plus the
	/// UserSettingsMedals text.
	/// </summary>
	public string medalsLocalisation( int medals )
	{
		if( medals == 1 )
		{
			string mySentence = SmartLocalization.LanguageManager.Instance.GetTextValue( "UserSettingsMedal" ); 
			
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				mySentence = ArabicFixer.Fix(mySentence, false, false); 
			}
			
			return " " + mySentence;
		}
		else
		{
			string mySentence = SmartLocalization.LanguageManager.Instance.GetTextValue( "UserSettingsMedals" ); 
			
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				mySentence = ArabicFixer.Fix(mySentence, false, false); 
			}
			
			return " " + mySentence;
		}
	}

	public string insertTokenLocalisation
	{
		get
		{
			string mySentence = SmartLocalization.LanguageManager.Instance.GetTextValue( "ShapeExplorerInsertToken" ); 
			
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				mySentence = ArabicFixer.Fix(mySentence, false, false); 
			}
			
			return mySentence;
		}
	}

	public string collectLocalisation
	{
		get
		{
			string mySentence = SmartLocalization.LanguageManager.Instance.GetTextValue( "ShapeExplorerCollect" ); 
			
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				mySentence = ArabicFixer.Fix( mySentence, false, false ); 
			}
			
			return mySentence;
		}
	}

	public string logoutLocalisation
	{
		get
		{
			string mySentence = SmartLocalization.LanguageManager.Instance.GetTextValue( "ButtonLogOut" ); 
			
			if( SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR" )
			{
				mySentence = ArabicFixer.Fix( mySentence, false, false ); 
			}
			
			return mySentence;
		}
	}

	public string loginLocalisation
	{
		get
		{
			string mySentence = SmartLocalization.LanguageManager.Instance.GetTextValue( "ButtonLogIn" ); 
			
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				mySentence = ArabicFixer.Fix(mySentence, false, false); 
			}
			
			return mySentence;
		}
	}
	
	public string creatorSinceLocalisation
	{
		get
		{
			string mySentence = SmartLocalization.LanguageManager.Instance.GetTextValue( "UserSettingsCreatorSince" ); 
			
			if (SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR")
			{
				mySentence = ArabicFixer.Fix(mySentence, false, false); 
			}
			
			// The trailing space lets a date or value be added straight after the label.
			return mySentence + " ";
		}
	}
	
	/// <summary>
	/// General form of the culture check used by the localisation properties above; under any
	/// culture other than fa-IR the text comes back unchanged.
	/// </summary>
	public string CheckIfArabicAndFix( string text )
	{
		if( SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR" )
		{
			text = ArabicFixer.Fix( text, false, false );
		}
		
		return text;
	}

	/// <summary>
	/// Hooked to Application.logMessageReceived in OnEnable. It acts only on exceptions while
	/// online, and limits reports with a counter kept in PlayerPrefs.
	/// </summary>
	void HandleException(string condition, string stackTrace, UnityEngine.LogType type)
	{
		if( type == LogType.Exception && m_bIsConnectedToInternet )
		{
			string lastExceptionDate = PlayerPrefs.GetString( "LastExceptionDate" );
			DateTime lastExceptionDateTime = DateTime.Now;
			int numberOfExceptionsOnLastExceptionDate = PlayerPrefs.GetInt( "NumExceptionsOnDay", 0 );

			bool lastExceptionWasToday = false;
			if( DateTime.TryParse( lastExceptionDate, out lastExceptionDateTime ) )
			{
				// TimeSpan.Days truncates, so "today" means less than 24 hours since the stored
				// time, not the same calendar date. If the stored string does not parse, the
				// exception counts as not today and the counter starts again.
				if( ( DateTime.Now - lastExceptionDateTime ).Days == 0 )
				{
					lastExceptionWasToday = true;
				}
			}

			// Trace: the first exception stores 1 and reports, and each later one stores n+1 and
			// reports while n is 5 or less. That gives six reports in one 24-hour window, and the
			// window is measured from the exception that reset the counter.
			if( lastExceptionWasToday && numberOfExceptionsOnLastExceptionDate > 5 )
			{
				return;
			}
			else
			{
				if( !lastExceptionWasToday )
				{
					PlayerPrefs.SetString( "LastExceptionDate", DateTime.Now.ToString() );
					PlayerPrefs.SetInt( "NumExceptionsOnDay", 1 );
				}
				else
				{
					PlayerPrefs.SetInt( "NumExceptionsOnDay", numberOfExceptionsOnLastExceptionDate + 1 );
				}

				// The condition and stack are saved in fields before the activity call is made.
				exceptionCondition = condition;
				exceptionStack = stackTrace;

				MakerAssets.CallActivityFunction( "ReadLogcat" );
			}
		}
	}
	
	public string GetOutputLogData()
	{
		string outputLogPath = string.Empty;
		string base64LogData = string.Empty;
		
		if( outputLogPath != string.Empty )
		{
			FileInfo fileInfo = new FileInfo( outputLogPath );
			
			if( fileInfo.Exists )
			{
				FileStream fileStream = null;
				int numTries = 0;
				while( numTries++ < 3 )
				{
					try
					{
						fileStream = fileInfo.OpenRead();
						
						byte[] data = new byte[fileInfo.Length];
						fileStream.Read( data, 0, data.Length );
						fileStream.Close();
						
						base64LogData = Convert.ToBase64String( data );
						break;
					}
					catch( Exception ex )
					{
						Debug.Log( "Exception " + ex.Message );
						System.Threading.Thread.Sleep( 10 );
						continue;
					}
					finally
					{
						if( fileStream != null )
						{
							fileStream.Close();
						}
					}
				}
			}
		}
		
		return base64LogData;
	}

	/// <summary>
	/// Unlike LogAnalyticsEvent, this does not check the internet flag; it only skips in
	/// image-maker mode.
	/// </summary>
	public void LogAnalyticsScreen( string appScreen )
	{
		if( isImageMaker )
		{
			return;
		}

		if( UserSettings.Instance.GetCodeID() == 0 )
		{
			GoogleAnalyticsV3.instance.LogScreen( appScreen );
		}
		else
		{
			// Custom dimension 1 holds "codeID, categoryID", for example code 12 and category 3
			// give "12, 3". Code ID 0 logs the screen without the dimension.
			string lCodeIDAndCategoryID = UserSettings.Instance.GetCodeID().ToString() + ", " + UserSettings.Instance.GetCategoryID();
			GoogleAnalyticsV3.instance.LogScreen( new AppViewHitBuilder().SetScreenName( appScreen ).SetCustomDimension( 1, lCodeIDAndCategoryID ) );
		}
	}
	
	public void LogAnalyticsEvent( string category, string action, string label = "" )
	{
		// Events are dropped in image-maker mode and while offline. Each event is sent with value
		// 0.
		if( isImageMaker || !m_bIsConnectedToInternet )
		{
			return;
		}

		if( UserSettings.Instance.GetCodeID() == 0 )
		{
			GoogleAnalyticsV3.instance.LogEvent( category, action, label, 0 );
		}
		else
		{
			string lCodeIDAndCategoryID = UserSettings.Instance.GetCodeID().ToString() + ", " + UserSettings.Instance.GetCategoryID();
			GoogleAnalyticsV3.instance.LogEvent(( new EventHitBuilder().SetEventCategory( category ).SetEventAction( action ).SetEventLabel( label ).SetEventValue( 0 ) ).SetCustomDimension( 1, lCodeIDAndCategoryID ) );
		}
	}
	
	public static SocialManager Instance
	{
		get
		{
			// Found once with FindObjectOfType and then cached. While no SocialManager exists the
			// search runs again on every access, and the result is null, so IsLoggedIn and
			// IsConnectedToInternet would throw then.
			if( m_pInstance == null )
			{
				m_pInstance = FindObjectOfType( typeof( SocialManager ) ) as SocialManager;
			}

			return m_pInstance;
		}
	}
	
	public static bool IsLoggedIn
	{
		get { return Instance.m_bIsLoggedIn; }
	}

	public static bool IsDefaultUser
	{
		get { return false; }
	}

	public static bool IsConnectedToInternet
	{
		get { return Instance.m_bIsConnectedToInternet; }
	}

	private const string EN_US = "en-US";
	private const string EN_UK = "en-UK";
	private const string EN_GB = "en-GB";
	private const string EN_AU = "en-AU";
	private const string EN_NZ = "en-NZ";
	public void SetServerUrls()
	{
		if( useDev)
		{
			m_sApplicationServerAddress = protocol + appServerAddressDebug + "/";
		}

		else
		{
			m_sApplicationServerAddress = protocol + appServerAddressLive + "/";
		}

		m_sApplicationServerAddressHttp = m_sApplicationServerAddress.Replace( "https://", "http://" );

		if( PlayerPrefs.GetInt( "https_opt_out", 0 ) == 1 )
		{
			m_sApplicationServerAddress = m_sApplicationServerAddressHttp;
		}

		m_sServiceUrl = m_sApplicationServerAddress + serviceUrl;

		activeWebServerAddress = webServerAddress;
	}

	public List<UILabel> lblWords;
	public bool showPrinterTab;
	
	public void SetLanguageByName( string languageName )
	{
		// default to English (GB)
		string languageCode = EN_GB;
		
		// Any name not listed here keeps the en-GB default.
		switch( languageName )
		{
			case "English (GB)":
				languageCode = EN_GB;
				break;

			case "English (US)":
				languageCode = EN_US;
				break;

			case "Chinese (Simplified) (中文)":
				languageCode = "zh-CHS";
				break;

			case "Chinese (Traditional) (中文)":
				languageCode = "zh-HK";
				break;

			case "Japanese (日本人)":
				languageCode = "ja-JP";
				break;

			case "Korean (한국인)":
				languageCode = "ko-KR";
				break;

			case "Persian (ف)":
				languageCode = "fa-IR";
				break;
		}

		// Nothing happens when the chosen code is already loaded. Otherwise the client switches
		// language, and the server is told through SetLanguage only while a user is logged in.
		if( languageCode != LanguageManager.Instance.CurrentlyLoadedCulture.languageCode )
		{
			LanguageManager.Instance.ChangeLanguage( languageCode );
	
			if( IsLoggedIn )
			{
				Instance.SetLanguage( languageCode, HandleSocialEvents.Instance.gameObject );
			}
		}
	}
	
	/// <summary>
	/// Reverse of SetLanguageByName. Codes with no case here, for example en-AU, give an empty
	/// string.
	/// </summary>
	public string GetCurrentLanguageName()
	{
		switch( LanguageManager.Instance.CurrentlyLoadedCulture.languageCode )
		{
			case EN_GB:
				return "English (GB)";

			case EN_US:
				return "English (US)";

			case "zh-CHS":
				return "Chinese (Simplified) (中文)";

			case "zh-HK":
				return "Chinese (Traditional) (中文)";

			case "ja-JP":
				return "Japanese (日本人)";

			case "ko-KR":
				return "Korean (한국인)";

			case "fa-IR":
				return "Persian (ف)";
		}

		return string.Empty;
	}

	/// <summary>
	/// Each inner list pairs a spelling fragment that uses the US form with the one that uses the
	/// UK form.
	/// </summary>
	private List<List<string>> enWords = new List<List<string>>()
	{
		new List<string>() { "color", "colour" },
		new List<string>() { "customis", "customiz" },
		new List<string>() { "favorite", "favourite" }
	};

	private void Awake()
	{
		// Must run before InternetConnectionManager starts below, since its first test uses the
		// application server address.
		SetServerUrls();
		
		GUID_LENGTH = GenerateGUID().Length;
		// The default user ID is read from PlayerPrefs, and 0 is used when the key is missing.
		m_nDefaultUserID = PlayerPrefs.GetInt( "DefaultUserID_3DPrinting", 0 );

		// Ensure application name is set
		m_sApplicationName = "Creator Studio";
		
		// Censoring stays on unless PlayerPrefs holds ShouldCensor with a value other than 1.
		m_bShouldCensorGirlCharacter = PlayerPrefs.GetInt( "ShouldCensor", 1 ) == 1;
		
		string desiredSystemLanguage = EN_GB;
		bool preferGB = true;
		
		if( preferGB )
		{
			switch( Application.systemLanguage )
			{
				case SystemLanguage.Japanese:
					desiredSystemLanguage = "ja-JP";
					break;
				case SystemLanguage.Korean:
					desiredSystemLanguage = "ko-KR";
					break;
				case SystemLanguage.ChineseSimplified:
				case SystemLanguage.Chinese:
					desiredSystemLanguage = "zh-CHS";
					break;
				case SystemLanguage.ChineseTraditional:
					desiredSystemLanguage = "zh-HK";
					break;
				case SystemLanguage.Faroese:
					desiredSystemLanguage = "fa-IR";
					break;
			}
			
			Debug.Log( "Changing language to " + desiredSystemLanguage + " based on system language " + Application.systemLanguage + " SmartLocalization currently loaded culture: " + LanguageManager.Instance.CurrentlyLoadedCulture.languageCode );
		}
		else
		{
			SmartCultureInfo systemLanguage = LanguageManager.Instance.GetSupportedSystemLanguage();

			if( systemLanguage != null )
			{
				Debug.Log( "SupportedSystemLanguage: " + systemLanguage + " code " + systemLanguage.languageCode );

				if( LanguageManager.Instance.IsLanguageSupported( systemLanguage ) )
				{
					Debug.Log( "Is supported" );
					desiredSystemLanguage = systemLanguage.languageCode;
				}
			}
			
			Debug.Log( "Changing language to " + desiredSystemLanguage + " based on SmartLocalization currently loaded culture " + LanguageManager.Instance.CurrentlyLoadedCulture.languageCode + " - unity system language " + Application.systemLanguage );
		}
			
		// The language is set before the login dropdown is filled, so GetCurrentLanguageName
		// returns the new language's name.
		LanguageManager.Instance.ChangeLanguage( desiredSystemLanguage );
		LoginRegistationManagerNew.Instance.languageListLogin.value = GetCurrentLanguageName();

		StartCoroutine( InternetConnectionManager() );

		appVersion = versionLabel.text;
		int indexOfFirstDot = appVersion.IndexOf(".");
		int indexOfSecondDot = -1;
		if(indexOfFirstDot >= 0)
		{
			indexOfSecondDot = appVersion.IndexOf(".", indexOfFirstDot + 1);
		}
		
		// Keeps the first dot and removes every later one. Trace: "1.2.3" has dots at 1 and 3, so
		// it becomes "1." + "23" = "1.23"; "1.2" and "12" stay unchanged.
		if(indexOfSecondDot >= 0)
		{
			appVersion = appVersion.Substring(0, indexOfFirstDot+1) + appVersion.Substring(indexOfFirstDot + 1).Replace(".", string.Empty);
		}
		
		Debug.Log("AppVersion " + appVersion);
		
		Debug.Log( "Time UTC: " + DateTime.UtcNow.ToString(TIMESTAMP_FORMAT) );
	}

	private void OnEnable()
	{
		// Subscribing here and unsubscribing in OnDisable keeps one handler while the object is
		// enabled, and no callbacks arrive after it is disabled.
		Application.logMessageReceived += HandleException;
	}
	
	private void OnDisable()
	{
		Application.logMessageReceived -= HandleException;
	}

	/// <summary>
	/// Reads the first 2048 bytes of the calling assembly's file and follows the PE format. The
	/// 32-bit value at offset 60 gives the PE header position, and the linker timestamp sits 8
	/// bytes after it. That timestamp counts seconds since 1970 UTC and is returned in local time.
	/// </summary>
	private DateTime RetrieveLinkerTimestamp() {
		string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
		const int c_PeHeaderOffset = 60;
		const int c_LinkerTimestampOffset = 8;
		byte[] b = new byte[2048];
		Stream s = null;
		
		try
		{
			s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
			s.Read(b, 0, 2048);
		}
		finally
		{
			if (s != null)
			{
				s.Close();
			}
		}
			
		int i = System.BitConverter.ToInt32(b, c_PeHeaderOffset);
		int secondsSince1970 = System.BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
		DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		dt = dt.AddSeconds(secondsSince1970);
		dt = dt.ToLocalTime();
		Debug.Log("secondsSince1970 " + secondsSince1970);
		return dt;
	}

	private IEnumerator InternetConnectionManager()
	{
		initialConnectionTestInProgress = true;
		m_bAbortConnectionTest = false;

		// A missing proxyEnabled key reads as 0, so _useWWW defaults to true.
		bool proxyEnabled = PlayerPrefs.GetInt("proxyEnabled") == 1;

		_useWWW = !proxyEnabled;
		StartCoroutine(TestConnection(m_sApplicationServerAddress));

		// the prc server removed their IP address so if we are using the cn server, we need to test both
		// if the ip address works, then we can try to fall back to the regular server.
		if(! isImageMaker && !useDev && SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode.StartsWith("zh"))
		{
			string fallbackServerAddress = protocol + appServerAddressFallback + "/"; 
			string fallbackHTTPServerAddress = fallbackServerAddress.Replace( "https://", "http://" );
			// Under a culture whose code starts with "zh", the fallback host is also tested over
			// https and over http. The coroutine waits until connectionTestURLs has at least one
			// entry, and then until it is empty or the connection flag is set.
			StartCoroutine(TestConnection(fallbackServerAddress));
			StartCoroutine(TestConnection(fallbackHTTPServerAddress));
			while(connectionTestURLs.Count == 0)
			{
				yield return null;
			}

			while(connectionTestURLs.Count > 0 && !m_bIsConnectedToInternet)
			{
				yield return null;
			}
		}

		// Auto-login waits both for the first connection test to finish and for the login manager
		// to report that it has started.
		while(initialConnectionTestInProgress || !LoginRegistationManagerNew.Instance.hasStarted)
		{
			yield return null;
		}

		// A missing AutoLogin key counts as enabled.
		bool bAutoLogIn = PlayerPrefs.GetInt("AutoLogin", 1) == 1;

		if(isImageMaker)
		{
			LoginRegistationManagerNew.Instance.LoginDefaultUser();
		}
		else if(bAutoLogIn)
		{
			LoginRegistationManagerNew.Instance.autoLoginCubeLoadingParent.SetActive(true);
			// The loading cube is filled only when its index is below 2.
			if(LoginRegistationManagerNew.Instance._loadingCubeIndex < 2)
			{
				LoginRegistationManagerNew.Instance.FillLoadingCube();
			}

			LogAnalyticsEvent( "Login", "Auto log in", LoginRegistationManagerNew.Instance.usernameInputText );
			
			if( m_bIsConnectedToInternet )
			{
				if( MakerAssets.showTimeStamps )
				{
					Debug.LogWarning( "Timestamp: " + ( new TimeSpan( DateTime.Now.Ticks - MakerAssets.ticksAtStart ).TotalSeconds ).ToString( "N2" ) + " - login user request" );
				}

				// A stored username is tried first, then a stored OAuth token through Schoology.
				// If neither is present, the only result is an error log.
				if( LoginRegistationManagerNew.Instance.usernameInputText != string.Empty )
				{
					LoginUser( LoginRegistationManagerNew.Instance.usernameInputText, LoginRegistationManagerNew.Instance.gameObject, null );
				}
				else if( Instance.m_sOauthToken != string.Empty )
				{
					LoginWithSchoology( LoginRegistationManagerNew.Instance.gameObject );
				}
				else
				{
					Debug.LogError( "username input shouldn't be empty during auto login" );
				}
			}
			else
			{
				ShowConnectionErrorInfoDuringLogin();
			}
		}

		// Loading the start scene is awaited, so the login screen code below runs after it
		// finishes.
		if(ReferenceManagerStart.Instance == null)
		{
			yield return StartCoroutine(LoginRegistationManagerNew.Instance.LoadStartScene());
		}

		if( !bAutoLogIn && !isImageMaker ) // don't show login screen when we are trying to auto log in
		{
			if( LoginRegistationManagerNew.Instance.makersLogoTweener != null && 
			   LoginRegistationManagerNew.Instance.mainPanelTweener != null )
			{
				// time delay login tweens so that if we start quickly they are slowed down
				float testStart = Time.time;
				float deltaTime = 1.0f;
				// Exponential moving average of frame time, starting at 1 second. Trace at a
				// steady 1/60 s per frame: the average falls below 0.15 after about 9 frames
				// (0.8^9 ≈ 0.134). The wait also ends after 5 seconds whatever the frame rate.
				float smoothingCoeff = 0.8f;
				do
				{
					yield return null;
					deltaTime = smoothingCoeff * deltaTime + (1.0f - smoothingCoeff) * Time.deltaTime;
				}
				while( deltaTime > 0.15f && ( Time.time - testStart ) < 5.0f );

				// delay logo tween if we are running at slow framerate
				LoginRegistationManagerNew.Instance.makersLogoTweener.enabled = true;
				LoginRegistationManagerNew.Instance.mainPanelTweener.enabled = true;
			}

			// A first run is one where PlayerPrefs has no UserID key yet.
			bool firstRun = !PlayerPrefs.HasKey( "UserID" );
			LoginRegistationManagerNew.Instance.ShowLoginScreen( firstRun );
		}

		// Keeps running for the life of this object. A new test waits 30 seconds after the last
		// one while online and 5 seconds while offline, and forcedOfflineMode holds off tests
		// completely.
		while( true )
		{
			while( forcedOfflineMode || Time.time - m_fLastQueryTime < ( m_bIsConnectedToInternet ? m_nTestExistingInternetConnectionInterval : m_nTestMissingInternetConnectionInterval ) )
			{
				yield return null;
			}

			// The timestamp is set before the test starts, so the interval counts from the start
			// of each test. Each test is awaited, so no two of these loop tests overlap.
			m_fLastQueryTime = Time.time;
			m_bAbortConnectionTest = false;
			yield return StartCoroutine( TestConnection( m_sApplicationServerAddress ) );
		}
	}
}
