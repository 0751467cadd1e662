using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// A Google Analytics Multiplatform Utility
/// Version 3
/// </summary>
public class GoogleAnalytics : MonoBehaviour {
    
    public string propertyID; // The Google Analytics Assigned Tracking ID.
    public static GoogleAnalytics instance; //The Static instance of the Analytics System.

    //Detect the Version Information from Build Input
    public string bundleID;
    public string appName;
    public string appVersion;

    //Some Variables for use behin the scenes.
    string screenRes;
    string clientID;
    string lang;
    private string url; 
    private string agent;
    private Dictionary<string, string> headers;

    /// <summary>
    /// Enables Or Disables the Auto Logging of Device Information
    /// </summary>
    public bool AutoLogDeviceInfo = true;

    /// <summary>
    /// Ensure the GoogleAnaltyics game object is not destroyed.
    /// </summary>
    void Awake() {

        // Keeps a single tracker across scene loads; a later copy destroys itself before it can
        // register or send anything.
        if (instance) {

            DestroyImmediate(gameObject);
            return;
            
        }

        DontDestroyOnLoad(gameObject);
        instance = this;

    }

    /// <summary>
    /// Init the Google Analytics System, Start a Session, and optionally send device information.
    /// </summary>
    void Start() {

        // The Measurement Protocol collect endpoint takes all hits as a POST body of form-style
        // key=value pairs.
        url = "https://www.google-analytics.com/collect";
        screenRes = Screen.width + "x" + Screen.height;

        //Fetch ClientID
        clientID = SystemInfo.deviceUniqueIdentifier;

        //Fetch Language
        lang = Application.systemLanguage.ToString();

        //Set this for future if we ever go bindless
        agent = String.Empty;

        string OSVersion = SystemInfo.operatingSystem;
        
        // Drops everything before the first digit so only the version part remains; IndexOfAny
        // returns -1 when there is no digit, and Substring then throws.
        OSVersion = OSVersion.Substring(OSVersion.IndexOfAny( new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9','0' } ));


        // Session start is sent before the device events so they fall inside the session.
        doStartSession();


        if (AutoLogDeviceInfo) {

            doLogEvent("DeviceType", "Stats", SystemInfo.deviceType.ToString());
            doLogEvent("DeviceModel", "Stats", SystemInfo.deviceModel);
            // Keeps the text before the last space; a name without any space gives -1 and
            // Substring throws.
            doLogEvent("OS", "Stats", SystemInfo.operatingSystem.Substring(0, SystemInfo.operatingSystem.LastIndexOf(' ')));
            doLogEvent("OSVersion", "Stats", OSVersion);
            doLogEvent("Memory", "Stats", SystemInfo.systemMemorySize.ToString());
            doLogEvent("CPU", "Stats", SystemInfo.processorType);
            doLogEvent("CPUCores", "Stats", SystemInfo.processorCount.ToString());
            doLogEvent("GPU", "Stats", SystemInfo.graphicsDeviceName);
            doLogEvent("GPUMemory", "Stats", SystemInfo.graphicsMemorySize.ToString());

        }
        
        // Headers are built after the Start hits above, so those requests go out with a null
        // header dictionary.
        headers = new Dictionary<string, string>();
        headers.Add("User-Agent", agent);

    }

    /// <summary>
    /// Automatically Ends & Starts a session based on Android/iOS App lifecycle.
    /// This could be useful if implementing across desktop platforms or PC where this function isn't automatically called.
    /// </summary>
    /// <param name="paused">Indicates Pause or Unpause</param>
    void OnApplicationPause(bool paused) {

        //Fires on Pause State
        if (paused) {
            doEndSession();
        } else {
            doStartSession();
        }

    }
    /// <summary>
    /// Ends a session when QUIT
    /// </summary>
    void OnApplicationQuit() {
        doEndSession();
    }

    /// <summary>
    /// Method to Start the Session.  May not work after the game has initialized.
    /// </summary>
    public static void StartSession() {
        if (instance) {
            instance.doStartSession();
        }
    }
    /// <summary>
    /// Method to Start the Session.  May not work after the game has initialized.
    /// </summary>
    private void doStartSession() {

        //Build our string
        string urlString = "v=1" +
        "&ul=" + lang +
        "&t=event" +
        "&sr=" + screenRes +
        "&an=" + WWW.EscapeURL(appName) +
        "&tid=" + propertyID +
        "&aid=" + bundleID +
        "&cid=" + WWW.EscapeURL(clientID) +
        "&av=" + appVersion +
        "&ec=Session&ea=SessionStart&sc=start&qt=2500" +
        agent +
        "&z=" + (int)(UnityEngine.Random.value * 10000000);

        //Send also with our headers
        WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(urlString), headers);

    }

    /// <summary>
    /// Method to End the Session
    /// </summary>
    public static void EndSession() {
        if (instance) {
            instance.doEndSession();
        }
    }
    /// <summary>
    /// Method to End the Session
    /// </summary>
    private void doEndSession() {

        string urlString = "v=1" +
        "&ul=" + lang +
        "&t=event" +
        "&sr=" + screenRes +
        "&an=" + WWW.EscapeURL(appName) +
        "&tid=" + propertyID +
        "&aid=" + bundleID +
        "&cid=" + WWW.EscapeURL(clientID) +
        "&av=" + appVersion +
        "&ec=Session&ea=SessionEnd&sc=end&qt=2500" +
        agent +
        "&z=" + (int)(UnityEngine.Random.value * 10000000);

        //Send also with our headers
        WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(urlString), headers);

    }

    /// <summary>
    /// Log a Screen Event
    /// </summary>
    /// <param name="title">Title/Section of the Screen Name</param>
    public static void LogScreen(string title) {
        if (instance) {
            instance.doLogScreen(title);
        }
    }
    /// <summary>
    /// Screen Server Space Protocol
    /// </summary>
    /// <param name="title">Title/Section of the Screen Name</param>
    private void doLogScreen(string title) {
        
        // Only caller text is escaped; lang, screenRes, propertyID, bundleID and appVersion are
        // inserted as they are.
        title = WWW.EscapeURL(title);

        //Build our string
        string urlString = "v=1" +
        "&ul=" + lang +
        "&t=screenview" +
        "&sr=" + screenRes +
        "&an=" + WWW.EscapeURL(appName) +
        "&tid=" + propertyID +
        "&aid=" + bundleID +
        "&cid=" + WWW.EscapeURL(clientID) +
        "&av=" + appVersion +
        "&cd=" + title +
        "&qt=2500" + agent +
        "&z=" + (int)(UnityEngine.Random.value * 10000000);

        //Send also with our headers
        WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(urlString), headers);

    }

    /// <summary>
    /// Event Server Space Protocol
    /// Sends a Event Request
    /// http://www.google-analytics.com/collect?v=1&ul=en-us&t=event&sr=1920x1080&an=appName&tid=UA-####-#&aid=com.bundle&cid=38CC09EF-F136-5289-BE8A-4D4E687E8281&av=appVersion&ec=Session&ea=SessionStart&sc=start&qt=2500&z=3589605'
    /// http://www.google-analytics.com/collect?v=1&ul=en-us&t=event&sr=1920x1080&an=appName&tid=UA-####-#&aid=com.bundle&cid=38CC09EF-F136-5289-BE8A-4D4E687E8281&av=appVersion&ea=Play%20Intro&ec=Story&el=001&qt=2500&z=8801104
    /// </summary>
    /// <param name="action"></param>
    /// <param name="category"> </param>
    /// <param name="label"></param>
    public static void LogEvent(string action, string category = "", string label = "") {
        if (instance) {
            instance.doLogEvent(action, category, label);
        }
    }
    private void doLogEvent(string action, string category, string label) {

        action = WWW.EscapeURL(action);

        //Make sure certain params are filled  
        if (category.Length > 0) {
            category = "&ec=" + WWW.EscapeURL(category);
        }
        if (label.Length > 0) {
            label = "&el=" + WWW.EscapeURL(label);
        }

        //Build our string
        string urlString = "v=1" +
        "&ul=" + lang +
        "&t=event" +
        "&sr=" + screenRes +
        "&an=" + WWW.EscapeURL(appName) +
        "&tid=" + propertyID +
        "&aid=" + bundleID +
        "&cid=" + WWW.EscapeURL(clientID) +
        "&av=" + appVersion +
        "&ea=" + action + category + label +
        "&qt=2500" + agent +
        "&z=" + (int)(UnityEngine.Random.value * 10000000);

        //Send also with our headers
        WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(urlString), headers);

    }

    /// <summary>
    /// Transaction Server Space Protocol
    /// Transaction Sending Code.
    /// </summary>
    /// <param name="id">Transaction ID - Used to see products/sales.  SKU User Defined Should be Unique and Reliable.</param>
    /// <param name="revenue">Total Transaction Revenue {x.xx format}</param>
    /// <param name="currency">ISO 4217 Currency Code</param>
    /// <param name="affiliation">Optional Affiliation/Store Attribution</param>
    /// <param name="item"> Product Name.</param>
    /// <param name="quantity"> Item Quantity.</param>
    /// <example>
    /// http://www.google-analytics.com/collect?v=1&ul=en-us&t=transaction&sr=1920x1080&an=appName&tid=UA-####-#&aid=com.bundle&cid=38CC09EF-F136-5289-BE8A-4D4E687E8281&av=appVersion&ti=T12345&tr=3.00&cu=USD&ta=WholesaleOutlet&qt=2500&z=8483250
    /// http://www.google-analytics.com/collect?v=1&ul=en-us&t=item&sr=1920x1080&an=appName&tid=UA-####-#&aid=com.bundle&cid=38CC09EF-F136-5289-BE8A-4D4E687E8281&av=appVersion&ti=T12345&in=PromoGumballs&qt=2500&z=3794246
    /// </example>
    public static void LogTransaction(string id, float revenue = -1, string currency = "", string affiliation = "", string item = "", int quantity = 0) {
        if (instance) {
            instance.doLogTransaction(id, revenue, currency, affiliation, item, quantity);
        }
    }
    /// <summary>
    /// Transaction Server Space Protocol
    /// Transaction Sending Code.  
    /// </summary>
    /// <param name="id">Transaction ID - Used to see products/sales.  SKU User Defined Should be Unique and Reliable.</param>
    /// <param name="revenue">Total Transaction Revenue {x.xx format}</param>
    /// <param name="currency">ISO 4217 Currency Code</param>
    /// <param name="affiliation">Optional Affiliation/Store Attribution</param>
    /// <param name="item"> Product Name.</param>
    /// <param name="quantity"> Item Quantity.</param>
    /// <example>
    /// http://www.google-analytics.com/collect?v=1&ul=en-us&t=transaction&sr=1920x1080&an=appName&tid=UA-####-#&aid=com.bundle&cid=38CC09EF-F136-5289-BE8A-4D4E687E8281&av=appVersion&ti=T12345&tr=3.00&cu=USD&ta=WholesaleOutlet&qt=2500&z=8483250
    /// http://www.google-analytics.com/collect?v=1&ul=en-us&t=item&sr=1920x1080&an=appName&tid=UA-####-#&aid=com.bundle&cid=38CC09EF-F136-5289-BE8A-4D4E687E8281&av=appVersion&ti=T12345&in=PromoGumballs&qt=2500&z=3794246
    /// </example>
    private void doLogTransaction(string id, float revenue, string currency, string affiliation, string item, int quantity) {

        string revenueLine = string.Empty;
        id = WWW.EscapeURL(id);

        // The default of -1 omits tr; zero revenue is still sent.
        if (revenue >= 0) {
            revenueLine = "&tr=" + revenue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        if (currency.Length > 0) {
            currency = "&cu=" + WWW.EscapeURL(currency);
        }

        if (affiliation.Length > 0) {
            affiliation = "&ta=" + WWW.EscapeURL(affiliation);
        }

        //Build our string
        string urlString = "v=1" +
        "&ul=" + lang +
        "&t=transaction" +
        "&sr=" + screenRes +
        "&an=" + WWW.EscapeURL(appName) +
        "&tid=" + propertyID +
        "&aid=" + bundleID +
        "&cid=" + WWW.EscapeURL(clientID) +
        "&av=" + appVersion +
        "&ti=" + id + revenueLine + currency + affiliation +
        "&qt=2500" + agent +
        "&z=" + (int)(UnityEngine.Random.value * 10000000);

        //Send also with our headers
        WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(urlString), headers);

        //Send Item
        if (item.Length > 0) {


            string quantityLine = string.Empty;

            //Make sure it has an item name
            item = WWW.EscapeURL(item);

            // The default quantity of 0 passes this check, so iq=0 is sent unless a negative value
            // is given.
            if (quantity >= 0) {
                quantityLine = "&iq=" + quantity;
            }
            //Build our string
            urlString = "v=1" +
            "&ul=" + lang +
            "&t=item" +
            "&sr=" + screenRes +
            "&an=" + WWW.EscapeURL(appName) +
            "&tid=" + propertyID +
            "&aid=" + bundleID +
            "&cid=" + WWW.EscapeURL(clientID) +
            "&av=" + appVersion +
            "&ti=" + id +
            "&in=" + item + quantityLine +
            "&qt=2500" + agent +
            "&z=" + (int)(UnityEngine.Random.value * 10000000);

            //Send also with our headers
            www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(urlString), headers);

        }


    }

    /// <summary>
    /// Social Server Space Protocol
    /// Social Logging Protocol
    /// Logs the Who, What, and Target of a Social Action
    /// </summary>
    /// <param name="network">w/ FB, contributed Facebook</param>
    /// <param name="action">Like, Unlike, CheckIn, Enter, Exit, Submit, Create, Try</param>
    /// <param name="target">Target of Social Action</param>
    /// <example>
    /// http://www.google-analytics.com/collect?v=1&ul=en-us&t=social&sr=1920x1080&an=appName&tid=UA-####-#&aid=com.bundle&cid=38CC09EF-F136-5289-BE8A-4D4E687E8281&av=appVersion&sn=FB,&sa=LIKE&st=page1&qt=2500&z=2564759
    /// </example>
    public static void LogSocial(string network, string action, string target) {

        if (instance) {
            instance.doLogSocial(network, action, target);
        }

    }
    private void doLogSocial(string network, string action, string target) {

        // All three social fields are escaped because they come from callers and may contain
        // spaces or separators.
        network = WWW.EscapeURL(network);
        action = WWW.EscapeURL(action);
        target = WWW.EscapeURL(target);

        //Build our string
        string urlString = "v=1" +
        "&ul=" + lang +
        "&t=social" +
        "&sr=" + screenRes +
        "&an=" + WWW.EscapeURL(appName) +
        "&tid=" + propertyID +
        "&aid=" + bundleID +
        "&cid=" + WWW.EscapeURL(clientID) +
        "&av=" + appVersion +
        "&sn=" + network +
        "&sa=" + action +
        "&st=" + target +
        "&qt=2500" + agent +
        "&z=" + (int)(UnityEngine.Random.value * 10000000);

        //Send also with our headers
        WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(urlString), headers);

    }

}
