/*
 * Decides when rewarded adverts may be offered, shows them through Unity Ads and records what
 * happened afterwards. GetState builds on TimeToNextAdvert, which compares the configured interval
 * for each advert type with a last-shown time kept in PlayerPrefs. ShowAdvert stores the advert
 * type and the caller's callback in fields. Unity Ads then calls OnAdvertComplete, which reports
 * the result to analytics, sets the banner bonus, stamps the new last-shown time and only then
 * hands the result to the stored callback.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;
using System.Globalization;
using MiniJSON;
using System.Collections.Generic;

public class AdvertBehaviour : MonoBehaviour {

	/// <summary>
	/// Set by ShowAdvert and read by OnAdvertComplete, so only one advert can be pending; a second
	/// ShowAdvert before completion overwrites both fields.
	/// </summary>
	private AdvertType m_LastTypeShown;
	private Action<ShowResult> m_ExternalCallback;

	public AdvertLocation Location
	{
		get
		{
			// An unset key reads as 0, which casts to the enum's first member.
			return (AdvertLocation)PlayerPrefs.GetInt("advert_location");
		}
	}

	/// <summary>
	/// Checks run in a fixed order: not ready always wins, then the bonus tutorial forces TOKEN
	/// open, then an elapsed interval opens any type. E.g. TokenAdvertInterval 600 with the last
	/// token advert 500 s ago leaves 100 s; with TokenAdvertCountdown 120 that gives COUNTDOWN, and
	/// a LIFE advert in the same position gives UNAVAILABLE.
	/// </summary>
	public AdvertState GetState(AdvertType type)
	{
		if(!Advertisement.IsReady())
		{
			return AdvertState.UNAVAILABLE;
		}

		if( Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.BONUS && type == AdvertType.TOKEN)
		{
			return AdvertState.AVAILABLE;
		}

		if( TimeToNextAdvert(type).TotalSeconds <= 0)
		{
			return AdvertState.AVAILABLE;
		}

		if( type == AdvertType.TOKEN)
		{
			if(TimeToNextAdvert(type).TotalSeconds <= Globals.Instance.ConfigMgr.TokenAdvertCountdown)
			{
				return AdvertState.COUNTDOWN;
			}
		}

		return AdvertState.UNAVAILABLE;
	}

	public TimeSpan TimeToNextAdvert(AdvertType type)
	{
		TimeSpan sinceLast = TimeSinceLastAdvert(type);

		switch(type)
		{
			case AdvertType.LIFE:
				return TimeSpan.FromSeconds(Globals.Instance.ConfigMgr.LifeAdvertInterval) - sinceLast;
			case AdvertType.TOKEN:
				return TimeSpan.FromSeconds(Globals.Instance.ConfigMgr.TokenAdvertInterval) - sinceLast;
			default:
				// Types with no interval always get zero, so they count as available whenever
				// Unity Ads is ready.
				return TimeSpan.Zero;
		}
	}

	public TimeSpan TimeSinceLastAdvert(AdvertType type)
	{	
		return  System.DateTime.Now - GetLastAdvertTime(type);
	}

	public DateTime GetLastAdvertTime(AdvertType type)
	{
		// The fallback is a fixed past date, so an advert type never shown counts as long overdue.
		string timeString = PlayerPrefs.GetString("lastAdvert"+type.ToString(), "06/15/1984");
		// The stored string is written and read back in the invariant culture, as the fallback is,
		// so a device's own date order cannot break or swap it.
		return Convert.ToDateTime(timeString, CultureInfo.InvariantCulture);
	}

	public void SetLastAdvertTime(AdvertType type, DateTime newTime)
	{
		PlayerPrefs.SetString("lastAdvert"+type.ToString(), newTime.ToString(CultureInfo.InvariantCulture));
	}

	public bool IsEnabled()
	{
		// Adverts stay off for the first two levels of chapter 1.
		if( Globals.Instance.ProgressMgr.CurrentChapter == 1 && Globals.Instance.ProgressMgr.CurrentLevel < 3)return false;

		return true;
	}

	public bool IsTutorialAvailable()
	{
		if( Globals.Instance.ProgressMgr.CurrentChapter == 1 
			&& Globals.Instance.ProgressMgr.CurrentLevel == 5
			&& PlayerPrefs.GetInt("advertWatched", 0) == 0) return true;

		return false;
	}

	public void ShowAdvert (string zone, Action<ShowResult> callback, AdvertType type)
	{
		m_LastTypeShown = type;
		ShowOptions showOptions = new ShowOptions();
		// The result is sent to OnAdvertComplete first, so the bookkeeping there happens before
		// the caller's callback runs.
		showOptions.resultCallback = new Action<ShowResult>(OnAdvertComplete);
		m_ExternalCallback = callback;
		Advertisement.Show(zone, showOptions);
	}

	public void OnAdvertComplete (ShowResult result)
	{
		switch(result)
		{
			case ShowResult.Failed:
				Globals.Instance.AnalyticsMgr.RecordAdWatched ("failed");
				break;
			case ShowResult.Skipped:
				Globals.Instance.AnalyticsMgr.RecordAdWatched ("skipped");
				break;
			case ShowResult.Finished:
				Globals.Instance.AnalyticsMgr.RecordAdWatched ("watched");
				var eventValues = new Dictionary<string,object>
				(){
					{"Level",Globals.Instance.ProgressMgr.CurrentLevel},
					{"Chapter",Globals.Instance.ProgressMgr.CurrentChapter},
					{"Type",m_LastTypeShown.ToString()}};
					
				Kochava.FireEvent("ADVERT_COMPLETED",Json.Serialize(eventValues));
				break;
		}

		if(Globals.Instance.AdvertMgr.Location == AdvertLocation.LEVEL)
		{
			// Only a finished advert grants the bonus; a skipped or failed advert at this location
			// clears it.
			Globals.Instance.ProgressMgr.BannerBonus = result == ShowResult.Finished ? true : false;
		}
		else if(Globals.Instance.AdvertMgr.Location == AdvertLocation.COMPLETION)
		{
		}

		// The cooldown restarts for every result, including Skipped and Failed.
		SetLastAdvertTime(m_LastTypeShown, System.DateTime.Now);

		if(m_ExternalCallback != null)
		{
			m_ExternalCallback(result);
		}
	}
}
