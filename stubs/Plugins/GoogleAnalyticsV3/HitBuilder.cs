// Stand-in for the Google Analytics V3 plugin: base of the hit builders, keeping custom dimensions.
using System.Collections.Generic;
using System.Text;

public abstract class HitBuilder<T> where T : HitBuilder<T>
{
	readonly SortedDictionary<int, string> customDimensions = new SortedDictionary<int, string>();

	public T SetCustomDimension(int dimensionNumber, string value)
	{
		customDimensions[dimensionNumber] = value;
		return (T)this;
	}

	internal string Dimensions()
	{
		StringBuilder text = new StringBuilder();
		foreach (KeyValuePair<int, string> dimension in customDimensions)
			text.Append(" [cd" + dimension.Key + "=" + dimension.Value + "]");
		return text.ToString();
	}
}

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
	internal string screenName;

	public AppViewHitBuilder SetScreenName(string screenName)
	{
		this.screenName = screenName;
		return this;
	}
}

/// <summary>
/// No Validate here: the plugin's EventHitBuilder.Validate logs an error and gives null when
/// category or action is missing.
/// </summary>
public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
	internal string category;
	internal string action;
	internal string label;
	internal long value;

	public EventHitBuilder SetEventCategory(string eventCategory)
	{
		category = eventCategory;
		return this;
	}

	public EventHitBuilder SetEventAction(string eventAction)
	{
		action = eventAction;
		return this;
	}

	public EventHitBuilder SetEventLabel(string eventLabel)
	{
		label = eventLabel;
		return this;
	}

	public EventHitBuilder SetEventValue(long eventValue)
	{
		value = eventValue;
		return this;
	}
}
