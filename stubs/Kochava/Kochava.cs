// Stand-in for Kochava (the attribution service): an event is logged, nothing is sent.
using UnityEngine;

public static class Kochava
{
	public static void FireEvent(string eventName, string eventData)
	{
		Debug.Log("Kochava: " + eventName + (string.IsNullOrEmpty(eventData) ? "" : " " + eventData));
	}
}
