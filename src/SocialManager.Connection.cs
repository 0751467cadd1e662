using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

using Pathfinding.Serialization.JsonFx;


using SmartLocalization;
using System.Threading;
using System.Runtime.InteropServices;



#if UNITY_EDITOR
using UnityEditor;
#endif

public partial class SocialManager : MonoBehaviour {

      IEnumerator TestConnection(string url) {

        Debug.Log("connection test starting to " + url + " - currently " + (m_bIsConnectedToInternet ? "Online" : "Offline")
            + ". Now using " + (_useWWW ? "Unity WWW" : "Best HTTP" + (PlayerPrefs.GetInt("proxyEnabled") == 1 ? " through proxy" : " with no proxy")));
		
		LanguageManager languageManager = LanguageManager.Instance;

		connectionTestURLs.Add(url);

		if (_useWWW) {
            WWW www = new WWW(url + "?t=" + System.DateTime.UtcNow.Ticks);
			
			// Wait for download to complete
			float timer = 0;
			bool timedOut = false;
			while (!www.isDone && !m_bAbortConnectionTest) {

				if (timer > 10) {
					timedOut = true;
					break;
				}
				timer += Time.deltaTime;
				yield return null;
			}
			
			if (m_bAbortConnectionTest) {
				m_fLastQueryTime = Time.time;
				Debug.Log("Connection test aborted");
			} else if (timedOut || www.error != null) {
				
				m_fLastQueryTime = Time.time;
				Debug.Log("Connection test to " + url + (timedOut ? " timed out" : " error - " + www.error));
				
				if (connectionTestURLs.Count == 1) {
					if (!m_bIsConnectedToInternet) {
						initialConnectionTestInProgress = false;
						SetOfflineState();
						if (m_bShowConnectionFeedback) {
							
							PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("ConnectionErrorTitle"), languageManager.GetTextValue("ConnectionErrorTryAgain"), "OK", null, string.Empty, false, PopupType.message);
						}
					}
				}
				
			} else {
				Debug.Log("Connection test successful! To " + url);
				if (url != m_sApplicationServerAddress) {
					yield return new WaitForSeconds(1f);
				}

				if (!url.Contains("https") && PlayerPrefs.GetInt("https_opt_out", 0) != 1) {
					if (connectionTestURLs.Count > 1) {
						yield return new WaitForSeconds(0.5f);
					}
				}

				if (!m_bIsConnectedToInternet) {

					if (url != m_sApplicationServerAddress) {
						Debug.Log("Using fallback url " + url);
						m_sApplicationServerAddress = url;
						m_sApplicationServerAddressHttp = url.Replace("https://", "http://");
						m_sServiceUrl = m_sApplicationServerAddress + serviceUrl;
						activeWebServerAddress = webServerAddressFallback;
					}

					m_bIsConnectedToInternet = true;
					if (!initialConnectionTestInProgress) {
						HandleSocialEvents.Instance.OnConnectionGained();
					}
					initialConnectionTestInProgress = false;
					if (m_bShowConnectionFeedback) {
						PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("ConnectionSuccessTitle"), languageManager.GetTextValue("ConnectionSuccess"), "OK", null, string.Empty, false, PopupType.message);
					}
					UserSettings.Instance.connectionIndicatorLabel.color = new Color(0, 170.0f / 255.0f, 12.0f / 255.0f);
					UserSettings.Instance.connectionIndicatorLabel.GetComponent<TweenColor>().enabled = false;
					UserSettings.Instance.connectionIndicatorLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusConnected");
					if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR") {
						UserSettings.Instance.connectionIndicatorLabel.text = ArabicSupport.ArabicFixer.Fix(UserSettings.Instance.connectionIndicatorLabel.text);
					}

				}
			}
		}

		if (!m_bAbortConnectionTest || m_fLastQueryTime != 0) {
			if (m_bShowConnectionFeedback || m_bRetryingProxyConnection) {
				
				LoginRegistationManagerNew.Instance.HideLoadingIndicator();
				if (DesignManager.Instance != null) {
					DesignManager.Instance.HideLoadingIndicator();
				}
			}

			
			m_bShowConnectionFeedback = false;
			m_bRetryingProxyConnection = false;
		}

		connectionTestURLs.Remove(url);
        Debug.Log("connection test completed - " + (m_bIsConnectedToInternet ? "Online" : "Offline") + " using " + (_useWWW ? "Unity WWW" : "Best HTTP" + (PlayerPrefs.GetInt("proxyEnabled") == 1 ? " through proxy" : " with no proxy")));
	}

    public void SetForcedOfflineMode(bool forcedOffline) {
        SetForcedOfflineMode(forcedOffline, false);
    }

    public void SetForcedOfflineMode(bool forcedOffline, bool showFeedback) {
        Color orange = new Color(1, 0.6f, 0);

        if (forcedOffline) {
            forcedOfflineMode = true;
            m_bIsConnectedToInternet = false;
            m_bAbortConnectionTest = true;

            if (UserSettings.Instance.connectionIndicatorLabel) {
                UserSettings.Instance.connectionIndicatorLabel.color = showFeedback ? orange : Color.red;
            }
            UserSettings.Instance.connectionIndicatorLabel.text = LanguageManager.Instance.GetTextValue(showFeedback ? "ConnectionStatusFailed" : "ConnectionStatusNotConnected");
            UserSettings.Instance.connectionIndicatorLabel.GetComponent<TweenColor>().enabled = false;
            LoginRegistationManagerNew.Instance.userButtonLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusNotConnected");
            if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR") {
                UserSettings.Instance.connectionIndicatorLabel.text = ArabicSupport.ArabicFixer.Fix(UserSettings.Instance.connectionIndicatorLabel.text);
                LoginRegistationManagerNew.Instance.userButtonLabel.text = ArabicSupport.ArabicFixer.Fix(LoginRegistationManagerNew.Instance.userButtonLabel.text);

            }
            UserSettings.Instance.UpdateProfileButton(true, true, false);
        } else {
            forcedOfflineMode = false;
            UserSettings.Instance.connectionIndicatorLabel.GetComponent<TweenColor>().enabled = true;
            UserSettings.Instance.connectionIndicatorLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusReconnecting");
            if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR") {
                UserSettings.Instance.connectionIndicatorLabel.text = ArabicSupport.ArabicFixer.Fix(UserSettings.Instance.connectionIndicatorLabel.text);

            }
            m_bAbortConnectionTest = true;
            m_fLastQueryTime = 0f;
            m_bShowConnectionFeedback = showFeedback;
        }
        if (UserSettings.Instance.onlineToggle) {
            UserSettings.Instance.onlineToggle.value = !forcedOffline;
        }
    }

    public void SetOfflineState() {
        Debug.Log("Setting offline state");
        Instance.m_bIsConnectedToInternet = false;

        if (m_bUserInitiatedConnectionTest) {
            UserSettings.Instance.connectionIndicatorLabel.color = new Color(1, 0.6f, 0);
            UserSettings.Instance.connectionIndicatorLabel.GetComponent<TweenColor>().enabled = false;
            UserSettings.Instance.connectionIndicatorLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusFailed");
        } else {
            UserSettings.Instance.connectionIndicatorLabel.GetComponent<TweenColor>().enabled = true;
            UserSettings.Instance.connectionIndicatorLabel.text = LanguageManager.Instance.GetTextValue("ConnectionStatusReconnecting");
        }
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "fa-IR") {
            UserSettings.Instance.connectionIndicatorLabel.text = ArabicSupport.ArabicFixer.Fix(UserSettings.Instance.connectionIndicatorLabel.text);

        }
        UserSettings.Instance.UpdateProfileOnlineStatus();
    }

    public void ShowConnectionErrorInfoDuringLogin() {
        Debug.Log("ShowConnectionErrorInfoDuringLogin");
        LanguageManager languageManager = LanguageManager.Instance;
        if (PlayerPrefs.GetInt("proxyEnabled", 0) == 1) {
        } else {

            if (PlayerPrefs.GetInt("https_opt_out", 0) == 0) {
                PopupManager.Instance.ShowYesNoPopup(languageManager.GetTextValue("PopupTitle3"), languageManager.GetTextValue("PopupContent82"), languageManager.GetTextValue("ButtonGoOffline"), languageManager.GetTextValue("ButtonTryAgain"), gameObject, "GoOfflineOrTryHTTP");
            } else {
                PopupManager.Instance.ShowYesNoPopup(languageManager.GetTextValue("PopupTitle3"), languageManager.GetTextValue("PopupContent82b"), languageManager.GetTextValue("ButtonGoOffline"), languageManager.GetTextValue("ButtonTryAgain"), gameObject, "GoOfflineOrTryHTTP");
            }

            PopupManager.Instance.currentPopupData = "ConnectionErrorInfoDuringLogin";
        }
    }

    public void GoOfflineOrTryHTTP(bool goOffline) {
        if (goOffline) {
			LoginRegistationManagerNew.Instance.HideLoadingCubes();
			
            SetForcedOfflineMode(true);
			
			LoginRegistationManagerNew.Instance.HideLoadingIndicator();
            LoginRegistationManagerNew.Instance.LoginDefaultUser();
        } else {
            PlayerPrefs.SetInt("https_opt_out", 1);
            SetServerUrls();
            StopCoroutine(InternetConnectionManager());
            StartCoroutine(InternetConnectionManager());

        }
    }

    public void SetProxyInfo(bool enabled, string host, string port, string username, string password, bool checkForNewConnection = true, bool showFeedback = true)
	{
		_useWWW = !enabled;
		PlayerPrefs.SetInt("proxyEnabled", enabled ? 1 : 0);

		if (enabled) {

			string domain = string.Empty;
			string user = username;
			string[] parts = username.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length > 1) {
				domain = parts[0];
				user = parts[1];
			}
			PlayerPrefs.SetString("proxyUsername", user);
			PlayerPrefs.SetString("proxyPassword", password);
			PlayerPrefs.SetString("proxyDomain", domain);

			PlayerPrefs.SetString("proxyHost", host);
			PlayerPrefs.SetString("proxyPort", port);


			PlayerPrefs.SetInt("proxyDetailsEnteredManually", 1);
		}

        if (checkForNewConnection) {
            m_bIsConnectedToInternet = false;
            m_bRetryingProxyConnection = true;
            
			LoginRegistationManagerNew.Instance.ShowLoadingIndicator();

            SetForcedOfflineMode(false, showFeedback);
        }
	}
	
	void Update() {
		if (_repliesPending.Count > 0 && ReferenceManagerStart.Instance != null) {
			foreach (ReplyToProcess reply in _repliesPending) {
				if (reply.complete && !reply.processing) {
					reply.processing = true;
					HandleReply(reply.id);
					break;
				}
			}
		}
	}

	void LateUpdate() {
		if (progressBar != null) {
			if (numberOfRunningUploads > 0) {
				float value = 2;
				foreach (WWW www in uploadRequests) {
					if (www != null && www.error == null && www.uploadProgress > 0 && www.uploadProgress < value) {
						value = www.progress;
					}
				}

				if (value < 2 && value != progressBar.sliderValue) {
                    progressBar.sliderValue = value;
				}
			} else {
				progressBar.DeleteMe();
				progressBar = null;
				numberOfRunningUploads = 0;
				uploadRequests.Clear();
            }
        }
    }

	IEnumerator PerformQuery(string sUrl, WWWForm sQuery, string sMethod, GameObject pReceiver = null, float wwwTimeout = 20, int retries = 3, string clientData = null, Dictionary<string, string> headers = null) {

        if (sUrl.Contains("cynera.com")) {
            sUrl += "?" + appVersion + "-" + m_nUserID + "-" + sMethod;
        }

		int connectionAttempts = 0;
		bool connected = false;
		bool aborted = false;
		
		while (!connected && !aborted) {
			
			if (!isImageMaker && !m_bIsLoggedIn && !sMethod.StartsWith("Login") && !sMethod.StartsWith("CreateAccount") && !sMethod.StartsWith("SchoologyCreateAccount")
                && !sMethod.StartsWith("SchoologyAuthPreLogin")
                && !sMethod.StartsWith("GoogleAuthPreLogin")
                && !sMethod.StartsWith("GoogleCreateAccount")
			    && !sMethod.StartsWith("SendForgetPasswordLink")) {

                Debug.Log("Ignoring request " + sMethod + " - not logged in");
                break;
            }

            while (singleRequestMode && requestInProgress) {
                yield return null;
            }

            requestInProgress = true;
            
			connectionAttempts++;
			if (connectionAttempts > 1) {
				Debug.Log(DateTime.Now.ToString("HH:mm:ss") + " - Retry " + (connectionAttempts - 1) + " - PerformQuery method " + sMethod);
			}

			m_fLastQueryTime = Time.time;
			string id = string.Empty;
			
			WWW www = null;
			if (headers == null) {
				www = new WWW(sUrl, sQuery);
			} else {
				www = new WWW(sUrl, sQuery == null? null: sQuery.data, headers);
			}
	
			if (sMethod == "AddLevelWithSnapshot" || sMethod == "AddTexture" || sMethod == "AddVideo" || sMethod == "AddDesignPhoto") {
				StartCoroutine(HandleWWWProgress(www, sMethod));
			}else if (sMethod == "UploadMeshForValidation") {
				MeshImporter.Instance.StartUploadProgress(www);
			}


			// Wait for download to complete
			float timer = 0;
	        bool timedOut = false;
	        while (!www.isDone) {

	            if (cancelSTLUpload && sMethod == "UploadMeshForValidation") {
	                www.Dispose();
	                cancelSTLUpload = false;
	                requestInProgress = false;
	                yield break;
	            }

	            if (timer > wwwTimeout) {
	                timedOut = true;
	                break;
	            }
	            timer += Time.deltaTime;
	            yield return null;
	        }
			
			if (sMethod == "AddLevelWithSnapshot") {
				sMethod = "AddLevel";
			}		

			if (timedOut) {
                www.Dispose();
                if (connectionAttempts <= retries) {
                    yield return null;
                } else {
                    aborted = true;
                }
			} else {

				string responseData = (www.error == null ? " " + Encoding.UTF8.GetString(www.bytes): " ERROR: " + www.error);
                if (responseData.Contains("you have to let us know which method you want to call")) {
                    singleRequestMode = true;
                    if (connectionAttempts < 5 || connectionAttempts <= retries) {
                        yield return null;
                        yield return null;
                    } else {
                        aborted = true;
                    }
                
                } else if (www.error != null) {
					if (connectionAttempts <= retries) {
						yield return null;
					} else {
					    aborted = true;
				        id = GenerateGUID();
						ReplyToProcess reply = new ReplyToProcess(id, sMethod, responseData, pReceiver, clientData, www == null, www.error != null);
						lock (_repliesPending) _repliesPending.Add(reply);
					}
					
				} else {
					connected = true;
					
					id = GenerateGUID();
					ReplyToProcess reply = new ReplyToProcess(id, sMethod, responseData, pReceiver, clientData, www == null, www.error != null);
					lock (_repliesPending) _repliesPending.Add(reply);

					Thread response 
						= new Thread(new ThreadStart(() => {	PrepareReply(id);	}));
					response.Start();
				}
			}
			
			if (aborted) {
				if (id == string.Empty) {
					id = GenerateGUID();
					ReplyToProcess reply = new ReplyToProcess(id, sMethod, null, pReceiver, clientData, true, true);
					lock (_repliesPending) _repliesPending.Add(reply);
				}
				PrepareReply(id);
			} 
            requestInProgress = false;
        }
	}
	
	void PrepareReply(string id) {
		Dictionary<string, object> aData = new Dictionary<string, object>();
		ReplyToProcess reply = null;
		
		// Runs on a worker thread while the main thread adds and removes replies.
		lock (_repliesPending) foreach (ReplyToProcess rtp in _repliesPending) {
			if (rtp != null && rtp.id == id) {
				reply = rtp;
				break;
			}
		}
		
		if (reply == null) {
			
			Debug.LogError("Reply null in PrepareReply for id " + id);
			return;
		}

        reply.threadStarted = true;

		if (_useWWW && reply.wwwIsNull) {
			aData = new Dictionary<string, object>();
			aData.Add("request_type", reply.sMethod);
			aData.Add("timeout", true);
			aData.Add("msg", "Request timed out");
			aData.Add("msgKey", "ServerMessage104");
			aData.Add("connectionError", true);
			aData.Add("result", 0);
		
		} else {
			if (!_useWWW && (reply.responseData == string.Empty || reply.responseData == null)) {
                aData = new Dictionary<string, object>();
                aData.Add("request_type", reply.sMethod);
                aData.Add("timeout", true);
                aData.Add("msg", "No network connection available.");
                aData.Add("msgKey", "ConnectionError");
                aData.Add("connectionError", true);
                aData.Add("result", 0);
            } else {
                if (!_useWWW || (_useWWW && !reply.wwwHasError)) {
                    try {
                        string sanitisedData = CleanUnicode(reply.responseData);
						aData = JsonReader.Deserialize(sanitisedData) as Dictionary<string, object>;
                    } catch (Exception e) {
                        // Not a Dictionary / not sane data
                        reply.exception = e;
                        aData = null;
                    }
                    if (aData == null) {
                        try {
                            Dictionary<string, object> dict = new Dictionary<string, object>();

                            if (reply.responseData != null) {
                                string[] keyValuePairs = reply.responseData.Trim().Split('&');
                                foreach (string keyValuePair in keyValuePairs) {
                                    string[] split = keyValuePair.Split('=');
                                    if (split.Length == 2) {
                                        dict.Add(split[0], split[1]);
                                    }
                                }
                            }
                            aData = dict;
                        } catch (Exception e) {
                            reply.exception = e;
                            Debug.Log("Exception (url encoding attempt) " + e.Message);
                        }
                    }

                    if (aData == null) {
                        aData = new Dictionary<string, object>();
                        aData.Add("request_type", reply.sMethod);
                        string message = "Null result from json decode - raw text: " + (reply.responseData != null ? reply.responseData : "null");
                        aData.Add("msg", message);
                        aData.Add("result", 0);
                    } else {
                        aData.Add("request_type", reply.sMethod);
                        if (!aData.ContainsKey("result")) {
                            aData.Add("result", 0);
                        } else {
                        }
                    }
                } else {

                    // wwwHasError

                    aData = new Dictionary<string, object>();
                    aData.Add("request_type", reply.sMethod);

                    if (reply.responseData != null) {
                        string errorLower = reply.responseData.ToLower();
                        if (errorLower.Contains("resolve host") || errorLower.Contains("offline") || errorLower.Contains("timed out") || errorLower.Contains("no network connection") || errorLower.Contains("connect to host")) {
                            aData.Add("msg", "No network connection available.");
                            aData.Add("msgKey", "ConnectionError");
                            aData.Add("connectionError", true);
                        }else{
                            string message = "WWW error has occurred - ";
                            aData.Add("msg", message + errorLower);
                        } 
                    } else {
                        aData.Add("msg", "Server response was empty");
                    }
                    aData.Add("result", 0);
                
                }
            }
		}
		
		reply.aData = aData;
		reply.complete = true;
	}
	
	IEnumerator HandleWWWProgress(WWW www, string method) {
		
		if (!progressBar) {

			ShowUploadProgressBar();
		}
		
		++numberOfRunningUploads;
		
		int index = uploadRequests.Count;
		uploadRequests.Add(www);
		while (www != null && (www.error == null && www.uploadProgress < 1)) {
			yield return new WaitForSeconds(0.1f);
		}
		
		uploadRequests[index] = null;
		--numberOfRunningUploads;
		
		yield return null;
	}

	public void ShowUploadProgressBar() {

        if (!progressBar) {
            progressBar = PopupManager.CreateUploadProgressBar(ReferenceManagerSplash.Instance.popupsCamera.gameObject, LanguageManager.Instance.GetTextValue("PopupContent3"), null, null).GetComponent<UploadProgressBar>();
            progressBar.sliderValue = 0;
        }
    }

    string GetToken(bool newToken = false) {
        if (newToken) {
            byte[] randomNumber = new byte[24];
            randGenerator.GetBytes(randomNumber);
            return GetMd5Hash(randomNumber);
        } else {
            return m_sClientSessionToken;
        }
    }

    public string GetMd5Hash(string input) {
        if (input == null) {
            Debug.LogError("GetMd5Hash input is null");
            input = string.Empty;
        }        
        return GetMd5Hash(UTF8Encoding.UTF8.GetBytes(input));
    }

    private string GetMd5Hash(byte[] input) {
        byte[] hash = md5Hash.ComputeHash(input);
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < hash.Length; i++) {
            sBuilder.Append(hash[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

    public string GenerateGUID() {
        return Guid.NewGuid().ToString();
    }

    public bool ComparePassword(string sPassword) {
        sPassword = GetMd5Hash(sPassword);
        return sPassword == m_sPassword;
    }

	public void CreateAccount(string sEmail, string sPassword, string sDisplayName, GameObject pReceiver) {
		m_sPassword = GetMd5Hash(sPassword);
        WWWForm query = new WWWForm();
        query.AddField("password", sPassword);
		query.AddField("email", sEmail);
		query.AddField("displayname", sDisplayName);
		query.AddField("method", "CreateAccount");


        m_bLoggingInOutInProgress = true;
        Application.runInBackground = true;
		StartCoroutine(PerformQuery(m_sServiceUrl, query, "CreateAccount", pReceiver, 30f, 3, null));
    }

    public void CreateAccountWithUsername(string sUsername, string sPassword, GameObject pReceiver, string sGroupLoginUsername = null, string sNickname = "", string sCategoryName = "", string sNewPassword = "") {

        WWWForm query = new WWWForm();

        query.AddField("username", sUsername);
        query.AddField("method", "CreateAccountWithUsername");
        query.AddField("version", appVersion);

        query.AddField("deviceType", WWW.EscapeURL(UnityEngine.SystemInfo.deviceType.ToString()));
        query.AddField("deviceModel", WWW.EscapeURL(UnityEngine.SystemInfo.deviceModel));
        query.AddField("deviceOS", WWW.EscapeURL(UnityEngine.SystemInfo.operatingSystem));
        
        query.AddField("language_code", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);

        if (sGroupLoginUsername == null) {
            m_sPassword = GetMd5Hash(sPassword);
            query.AddField("password", sPassword);

            m_sClientSessionToken = GetToken(true);
            query.AddField("token", m_sClientSessionToken);

        } else {
            string token = GetToken();

            sPassword = GetMd5Hash(token + m_sGroupPassword);
            query.AddField("password", sPassword);

            query.AddField("token", token);
            query.AddField("groupUsername", sGroupLoginUsername);
            query.AddField("nickname", sNickname);
            query.AddField("categoryName", sCategoryName);

            string newPasswordMD5 = GetMd5Hash(sNewPassword);
            query.AddField("newPasswordMd5", newPasswordMD5);
        
        }


        m_bLoggingInOutInProgress = true;
        Application.runInBackground = true;
        StartCoroutine(PerformQuery(m_sServiceUrl, query, "CreateAccountWithUsername", pReceiver, 30f, 3, null));
    }

    public void LoginOrCreateUserWithEmail(string sEmail, string sPassword, GameObject pReceiver) {
		string passwordRaw = sPassword;
		
		m_sPassword = GetMd5Hash(sPassword);
		m_sClientSessionToken = GetToken(true);
		sPassword = GetMd5Hash(m_sClientSessionToken + m_sPassword);

		WWWForm query = new WWWForm();
		
		query.AddField("email", sEmail);
		query.AddField("password", passwordRaw);
		query.AddField("passwordToLogin", sPassword);
		query.AddField("displayname", sEmail);
		
		query.AddField("token", m_sClientSessionToken);

		query.AddField("method", "LoginOrCreateUser");


        m_bLoggingInOutInProgress = true;
        Application.runInBackground = true;
		
		StartCoroutine(PerformQuery(m_sServiceUrl, query, "LoginOrCreateUser", pReceiver, 20f, 3, null));
	}

    public void LoginOrCreateUserWithUsername(string sUsername, string sPassword, GameObject pReceiver) {
        string passwordRaw = sPassword;

        m_sPassword = GetMd5Hash(sPassword);
        m_sClientSessionToken = GetToken(true);
        sPassword = GetMd5Hash(m_sClientSessionToken + m_sPassword);

        WWWForm query = new WWWForm();

        query.AddField("username", sUsername);
        query.AddField("password", passwordRaw);
        query.AddField("passwordToLogin", sPassword);

        query.AddField("token", m_sClientSessionToken);
        query.AddField("version", appVersion);

        query.AddField("deviceType", WWW.EscapeURL(UnityEngine.SystemInfo.deviceType.ToString()));
        query.AddField("deviceModel", WWW.EscapeURL(UnityEngine.SystemInfo.deviceModel));
        query.AddField("deviceOS", WWW.EscapeURL(UnityEngine.SystemInfo.operatingSystem));

        query.AddField("method", "LoginOrCreateUserWithUsername");


        m_bLoggingInOutInProgress = true;
        Application.runInBackground = true;

        StartCoroutine(PerformQuery(m_sServiceUrl, query, "LoginOrCreateUserWithUsername", pReceiver, 20f, 3, null));
    }

    public void LoginWithQR(string qrString, GameObject pReceiver) {
        string token = GetToken();
        string pass = m_sSessionToken;

        WWWForm query = new WWWForm();

        query.AddField("password", pass);
        query.AddField("token", token);
        query.AddField("qrString", qrString);

        query.AddField("method", "LoginWithQR");

        StartCoroutine(PerformQuery(m_sServiceUrl, query, "LoginWithQR", pReceiver, 20f, 3, null));
    }

    public void LogInWithOAuth(string integration, string step, GameObject pReceiver) {
    

		if (integration != "schoology") {
			Debug.Log("Not implemented");
			return;
		} 
		string consumerKey = "YOUR_SCHOOLOGY_CONSUMER_KEY";
		string consumerKeySecret = "YOUR_SCHOOLOGY_CONSUMER_SECRET";
		string url = "http://api.schoology.com/v1/oauth/request_token";
		if (step == "GetAccessToken") {
			url = "https://api.schoology.com/v1/oauth/access_token";
		}

		string method = "LoginWithOAuth" + step;

        System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        int timestamp = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;

        Dictionary<string, string> authDict = new Dictionary<string, string>();
        authDict.Add("oauth_consumer_key", consumerKey);
		authDict.Add("oauth_nonce", GenerateGUID().Substring(0, 8));
        authDict.Add("oauth_signature_method", "PLAINTEXT");
        authDict.Add("oauth_timestamp", timestamp.ToString());
        authDict.Add("oauth_token", m_sOauthToken);
        authDict.Add("oauth_version", "1.0");

        string signature = WWW.EscapeURL(consumerKeySecret) + "&" +
                           WWW.EscapeURL(m_sOauthTokenSecret);

        authDict.Add("oauth_signature", signature);


        List<string> headerParts = new List<string>();
        foreach(KeyValuePair<string, string> kv in authDict) {
            headerParts.Add(kv.Key + "=\"" + kv.Value + "\"");
        }


        Dictionary<string,string> headers = new Dictionary<string, string>();

        headers.Add("Accept", "application/json");
        headers.Add("Content-Type", "application/json");
        headers.Add("Content-Length", "0");
        headers.Add("Authorization", "OAuth realm=\"\", " + string.Join(", ", headerParts.ToArray()));

		StartCoroutine(PerformQuery(url, null, method, pReceiver, float.MaxValue, 0, null, headers));
    }

    public void GoogleAuthPreLogin(GameObject pReceiver) {
        WWWForm query = new WWWForm();

        query.AddField("method", "GoogleAuthPreLogin");

        StartCoroutine(PerformQuery(m_sServiceUrl, query, "GoogleAuthPreLogin", pReceiver, 20f, 3, null));
    }

    public void SchoologyAuthPreLogin(GameObject pReceiver) {
        WWWForm query = new WWWForm();

        query.AddField("method", "SchoologyAuthPreLogin");

        StartCoroutine(PerformQuery(m_sServiceUrl, query, "SchoologyAuthPreLogin", pReceiver, 20f, 3, null));
    }
}
