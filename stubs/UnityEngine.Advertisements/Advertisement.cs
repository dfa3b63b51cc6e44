// Stand-in for UnityEngine.Advertisements (Unity Ads): an advert is always ready and "plays" for
// StandIn.Adverts.PlaySeconds of unscaled time, then reports ShowResult.Finished to its
// resultCallback from the frame loop. StandIn.Adverts lets a test make the next advert Skipped or
// Failed, or make adverts not ready (Show then reports Failed on the next frame).
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool IsReady() => StandIn.Adverts.Ready;

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Action<ShowResult> callback = showOptions?.resultCallback;
			if (!StandIn.Adverts.Ready)
			{
				Debug.Log("Advertisement: " + placementId + " not ready -> Failed");
				StandIn.Deferred.After(0f, () => callback?.Invoke(ShowResult.Failed));
				return;
			}
			ShowResult result = StandIn.Adverts.NextResult ?? ShowResult.Finished;
			StandIn.Adverts.NextResult = null;
			StandIn.Adverts.ShownCount++;
			Debug.Log("Advertisement: showing " + placementId);
			StandIn.Deferred.After(StandIn.Adverts.PlaySeconds, () =>
			{
				Debug.Log("Advertisement: " + placementId + " -> " + result);
				callback?.Invoke(result);
			});
		}
	}
}

namespace StandIn
{
	using UnityEngine.Advertisements;

	/// <summary>Stand-in only: switches for the Unity Ads stand-in.</summary>
	public static class Adverts
	{
		/// <summary>Whether Advertisement.IsReady() answers true (default true).</summary>
		public static bool Ready = true;
		/// <summary>The result of the next advert shown (then back to Finished); null means Finished.</summary>
		public static ShowResult? NextResult;
		/// <summary>How long an advert plays before its result, in unscaled seconds (default 0.5).</summary>
		public static float PlaySeconds = 0.5f;
		/// <summary>How many adverts have been shown since the last reset.</summary>
		public static int ShownCount;

		internal static void Reset()
		{
			Ready = true;
			NextResult = null;
			PlaySeconds = 0.5f;
			ShownCount = 0;
		}
	}
}
