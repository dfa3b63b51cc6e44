// Stand-in for Google Analytics V4 (GoogleAnalyticsV4 component and EventHitBuilder): each hit is
// logged, nothing is sent.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public void StartSession() => Debug.Log("GoogleAnalytics: StartSession");
	public void StopSession() => Debug.Log("GoogleAnalytics: StopSession");
	/// <summary>
	/// This does nothing here, whereas the real plugin sends its queued hits to Google Analytics.
	/// </summary>
	public void DispatchHits() { }

	public void LogEvent(EventHitBuilder builder)
	{
		Debug.Log("GoogleAnalytics: event " + builder.category + "/" + builder.action + "/" + builder.label + "=" + builder.value);
	}

	public void LogScreen(string title) => Debug.Log("GoogleAnalytics: screen " + title);

	public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
	{
		Debug.Log("GoogleAnalytics: transaction " + transID + " " + affiliation + " " + revenue + " " + currencyCode);
	}

	public void LogException(string exceptionDescription, bool isFatal)
	{
		Debug.Log("GoogleAnalytics: exception " + exceptionDescription + (isFatal ? " (fatal)" : ""));
	}
}

public class EventHitBuilder
{
	internal string category = "", action = "", label = "";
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
