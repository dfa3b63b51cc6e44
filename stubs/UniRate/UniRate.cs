// Stand-in for UniRate (the rate-this-app prompt): a component made on first use that keeps the
// prompt's texts and settings. It never prompts by itself, so its events are not raised.
using System;
using UnityEngine;

public class UniRate : MonoBehaviour
{
	static UniRate s_Instance;

	public string messageTitle = "";
	public string message = "";
	public string rateButtonLabel = "";
	public string remindButtonLabel = "";
	public string cancelButtonLabel = "";
	public bool onlyPromptIfLatestVersion;
	public bool waitingByRemindLater;

	public event Action OnPromptedForRating;
	public event Action OnUserAttemptToRate;
	public event Action OnUserDeclinedToRate;
	public event Action OnUserWantReminderToRate;

	/// <summary>The one UniRate, made on a new object the first time (and again after the stand-in is reset).</summary>
	public static UniRate Instance
	{
		get
		{
			if (s_Instance == null) s_Instance = new GameObject("UniRate").AddComponent<UniRate>();
			return s_Instance;
		}
	}

	/// <summary>Forgets the uses and events counted so far and any remind-later.</summary>
	public void Reset()
	{
		Debug.Log("UniRate: Reset");
		waitingByRemindLater = false;
	}

	/// <summary>Stand-in only: forgets the instance (between tests; called from StandIn.PlugIns.Reset).</summary>
	internal static void StandInReset()
	{
		s_Instance = null;
	}
}
