// Stand-in for the Google Analytics V3 plugin: the tracker only logs each hit.
using UnityEngine;

/// <summary>
/// Logs hits only; the real plugin sends them to Google Analytics.
/// </summary>
public class GoogleAnalyticsV3
{
	public static readonly GoogleAnalyticsV3 instance = new GoogleAnalyticsV3();

	public void LogScreen(string title)
	{
		Debug.Log("Analytics screen: " + title);
	}

	public void LogScreen(AppViewHitBuilder builder)
	{
		Debug.Log("Analytics screen: " + builder.screenName + builder.Dimensions());
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Debug.Log("Analytics event: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
	}

	public void LogEvent(EventHitBuilder builder)
	{
		Debug.Log("Analytics event: " + builder.category + " / " + builder.action + " / " + builder.label + " / " + builder.value + builder.Dimensions());
	}
}
