// Stand-in for the unity-webview plugin: shows no page; loads it (the sign-in's approval) and lets the host deliver the page's messages.
using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	Action<string> onJS;
	Action<string> onError;
	Action<string> onLoaded;

	public string Url { get; private set; }
	public bool Visible { get; private set; }
	public int MarginLeft { get; private set; }
	public int MarginTop { get; private set; }
	public int MarginRight { get; private set; }
	public int MarginBottom { get; private set; }
	public readonly List<string> EvaluatedScripts = new List<string>();

	static readonly HttpClient client = new HttpClient();
	string pending;

	public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null, Action<string> ld = null, bool enableWKWebView = false, bool separated = false)
	{
		onJS = cb;
		onError = err;
		onLoaded = ld;
	}

	public void LoadURL(string url)
	{
		Url = pending = url;
	}

	// The page loads in the next frame. A provider's sign-in page is out of reach here: its user is taken to approve at once,
	// so it sends the browser on to its oauth_callback. A page of this machine is fetched as a browser would (over http: no
	// TLS here); the load callback then gets its address.
	void Update()
	{
		if (pending == null)
			return;
		string url = pending;
		pending = null;
		string decoded = Uri.UnescapeDataString(url);
		int callback = decoded.IndexOf("oauth_callback=", StringComparison.Ordinal);
		if (callback >= 0)
			url = decoded.Substring(callback + "oauth_callback=".Length);
		if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsLoopback)
		{
			try
			{
				client.GetAsync(new UriBuilder(uri) { Scheme = "http" }.Uri).GetAwaiter().GetResult().EnsureSuccessStatusCode();
			}
			catch (HttpRequestException e)
			{
				PageError(e.Message);
				return;
			}
		}
		PageLoaded(url);
	}

	public void EvaluateJS(string js)
	{
		EvaluatedScripts.Add(js);
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
		MarginLeft = left;
		MarginTop = top;
		MarginRight = right;
		MarginBottom = bottom;
	}

	public void SetVisibility(bool v)
	{
		Visible = v;
	}

	// Host hook: a message from the page (what its script would send), handed to the cb callback.
	public void CallFromJS(string message)
	{
		if (onJS != null)
			onJS(message);
	}

	// Host hook: the page at url (default: the one last loaded) has finished loading; calls the ld callback.
	public void PageLoaded(string url = null)
	{
		if (url != null)
			Url = url;
		if (onLoaded != null)
			onLoaded(Url);
	}

	// Host hook: the page failed to load; calls the err callback.
	public void PageError(string message)
	{
		if (onError != null)
			onError(message);
	}
}
