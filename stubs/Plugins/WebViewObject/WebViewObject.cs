// Stand-in for the unity-webview plugin: shows no page; records the URL and lets the host deliver the page's messages.
using System;
using System.Collections.Generic;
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

	public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null, Action<string> ld = null, bool enableWKWebView = false, bool separated = false)
	{
		onJS = cb;
		onError = err;
		onLoaded = ld;
	}

	public void LoadURL(string url)
	{
		Url = url;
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
