/*
 * Creates a native web view at Start and wires its callbacks to a status label, the web loading
 * indicator and sign-in approval, then places it using the margin and visibility fields. SetUrl
 * and SetVisibility forward to the view when it exists and always store the value in the public
 * fields. Update applies the margin fields once each time updateMargins is set. AddJavascriptHooks
 * injects page scripts, chosen by platform, that let the loaded page send messages back to Unity.
 */
using UnityEngine;
using System;

public class SampleWebView : MonoBehaviour
{
    public string Url;

    public string SameDomainUrl;
    public GUIText status;
    public bool updateMargins;
    public bool visible;
    public int marginLeft = 5;
    public int marginRight = 5;
    public int marginTop = 5;
    public int marginBottom = 40;

    public WebViewObject webViewObject;

    public GUISkin webSkin;

    void Start()
    {
        CreateWebView();
    }

    private void CreateWebView()
    {
        // The view lives on its own new GameObject, and webViewObject is the handle every other
        // method uses; SetUrl and SetVisibility skip the native call while it is still null.
        webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();

        webViewObject.Init(
        cb: (msg) =>
        {
            // The status label is optional, but when it is assigned it needs an Animation
            // component, or GetComponent returns null and Play throws.
            if (status)
            {
                status.text = msg;
                status.GetComponent<Animation>().Play();
            }            
               
            // The indicator is shown on every page message and hidden again only by the ld
            // callback.
            UserSettings.Instance.ShowWebLoadingIndicator();
        },
        err: (msg) =>
        {
            
            Debug.Log(string.Format("Webview error: [{0}]", msg));
        },
        ld: (msg) =>
        {
            // The indicator is hidden on every finished load, before the URL is checked for a
            // sign-in result.
            UserSettings.Instance.HideWebLoadingIndicator();
            // This is a substring test on the loaded URL, so any loaded page whose URL contains
            // one of these paths and token queries (on whichever app server is in use) counts as an approved sign-in.
            if (msg.Contains("/soauth.php?oauth_token="))
            {
                LoginRegistationManagerNew.Instance.SchoologyTokenApproved();
            }
            else if (msg.Contains("/oauth/google?uid_ref="))
            {
                LoginRegistationManagerNew.Instance.GoogleTokenApproved();
            }

        },
        separated: false);

        // The top margin doubles on screens taller than 768 pixels: with marginTop 5, a
        // 1080-pixel-high screen gets a top margin of 10 and a 768-pixel-high screen gets 5.
        int m_bottom = 1;
        if (Screen.height > 768) m_bottom = 2;
        webViewObject.SetMargins(marginLeft, m_bottom * marginTop, marginRight, marginBottom);
        webViewObject.SetVisibility(visible);
    }

    public void AddJavascriptHooks()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.Android:
                // Android matches the case list but is excluded here, so nothing is injected on
                // Android and the hooks run only on the macOS editor and player and on iPhone.
                if (Application.platform != RuntimePlatform.Android)
                {
                    // Defines window.Unity.call, which passes a message as the src "unity:" plus
                    // the message on an iframe that is appended and removed at once; this listener
                    // is added before the next one, so Unity exists when that one runs on load.
                    webViewObject.EvaluateJS("window.addEventListener('load', function() {" +
                        "\twindow.Unity = {" +
                        "\t\tcall:function(msg) {" +
                        "\t\t\tvar iframe = document.createElement('IFRAME');" +
                        "\t\t\tiframe.setAttribute('src', 'unity:' + msg);" +
                        "\t\t\tdocument.documentElement.appendChild(iframe);" +
                        "\t\t\tiframe.parentNode.removeChild(iframe);" +
                        "\t\t\tiframe = null;" +
                        "\t\t}" +
                        "\t}" +
                        "}, false);");
                    // On load, reports 'loaded' once, then 'clicked' on every click, through the
                    // Unity.call hook defined above.
                    webViewObject.EvaluateJS("window.addEventListener('load', function() {" +
                        "\twindow.addEventListener('click', function() {" +
                        "\t\tUnity.call('clicked');" +
                        "\t}, false);" +
                        "\tUnity.call('loaded');" +
                        "}, false);");
                }
                break;
            case RuntimePlatform.OSXWebPlayer:
            case RuntimePlatform.WindowsWebPlayer:
                // Web player builds route the call through the parent page's
                // unityWebView.sendMessage, targeting 'WebViewObject', the GameObject name given
                // in CreateWebView.
                webViewObject.EvaluateJS("parent.$(function() {" +
                    "\twindow.Unity = {" +
                    "\t\tcall:function(msg) {" +
                    "\t\t\tparent.unityWebView.sendMessage('WebViewObject', msg)" +
                    "\t\t}" +
                    "\t};" +
                    "});");
                break;
            default:
                break;
        }
    }

	public static void onLogOut()
	{
		
	}

    public void SetUrl(string url)
    {
        if (webViewObject != null)
        {
            webViewObject.LoadURL(url);
        }
        // Url records the last requested address even when no view exists yet.
        Url = url;
    }

    public void SetVisibility(bool v)
    {
        if (webViewObject != null)
        {
            webViewObject.SetVisibility(v);
        }
        visible = v;
    }

    /// <summary>
    /// updateMargins works as a one-shot flag, applied on the next frame and then cleared; unlike
    /// CreateWebView, the top margin is not doubled on tall screens.
    /// </summary>
    public void Update()
    {
        if (updateMargins)
        {
            updateMargins = false;
            if (webViewObject) webViewObject.SetMargins(marginLeft, marginTop, marginRight, marginBottom);
        }
    }
}
