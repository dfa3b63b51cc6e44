/*
 * Supplies game tuning values such as starting currency, timers, action costs, advert and rating
 * settings, each read from PlayerPrefs with a built-in fallback for absent keys. Awake seeds
 * PlayerPrefs from a bundled XML resource on first run, then starts a web download that
 * PollResponse checks once per second. The downloaded XML is parsed only while the play state is
 * BUILDING or the HOW_TO_PLAY tutorial is active, and a platform build tag in it can redirect the
 * fetch to the dev URL or cause the data to be ignored. PlayerPrefs is the only state shared
 * between loading and the getters.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;
using TMPro;

public class ConfigManager : MonoBehaviour
{
    /// <summary>
    /// Kept so PollResponse can read isDone and text on later polls.
    /// </summary>
    private WWW       m_ConfigRequest;
	/// <summary>
	/// True from the start of a request until PollResponse handles its result.
	/// </summary>
	private bool      m_AwaitingData;
	/// <summary>
	/// Set after a successful parse or a legacy build tag, and blocks any further request.
	/// </summary>
	private bool      m_DataReceived;
	/// <summary>
	/// When true, RetrieveData fetches the dev URL and PollResponse skips the build-tag check.
	/// </summary>
	private bool      m_ForceDev = false;
	
	private string    m_DevURL = "https://config-cdn.example/WonkyTowerConfigDEV.xml";
	private string    m_LiveURL = "https://config-cdn.example/WonkyTowerConfig_2_0.xml";
    private List<string> m_PogosPicks = new List<string>();

    /// <summary>
    /// Selects the build tag PollResponse reads, for example //live_build_android on Android and
    /// plain //live_build on other platforms.
    /// </summary>
    public static string PlatformSuffix
    {
        get
        {
            switch( Application.platform )
            {
            case RuntimePlatform.IPhonePlayer:
                return "_ios";
            case RuntimePlatform.Android:
                return "_android";
            default:
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Each getter returns the stored value, or its fallback while no value has been written; for
    /// example FreeKeyInterval yields 600 until free_key_seconds is stored.
    /// </summary>
    public int DefaultKeys
	{
		get { return PlayerPrefs.GetInt( "default_keys", 10 ); }
	}

	public int DefaultCoins
	{
		get { return PlayerPrefs.GetInt( "default_coins", 20000 ); }
	}

	public int FreeKeyInterval
	{
		get{ return PlayerPrefs.GetInt( "free_key_seconds", 10 * 60 ); }
	}

	public int MaxFreeKeys
	{
		get{ return PlayerPrefs.GetInt( "max_free_keys", 10 ); }
	}

	public int TokenCost
	{
		get{ return PlayerPrefs.GetInt( "key_cost", 10 ); }
	}

    public int GoldTicketChance
    {
        get { return PlayerPrefs.GetInt( "ticket_chance", 8 ); }
    }

	public int TokenAdvertInterval
	{
		get{ return PlayerPrefs.GetInt( "advert_interval", 60 * 10 ); }
	}

	public int TokenAdvertCountdown
	{
		get{ return PlayerPrefs.GetInt( "advert_countdown", 2 * 60 ); }
	}

    public int LifeAdvertInterval
    {
        get { return PlayerPrefs.GetInt( "life_advert_interval", 60 * 60 ); }
    }

    public int LifeAdvertCountdown
    {
        get { return PlayerPrefs.GetInt( "life_advert_countdown", 10 * 60 ); }
    }

	public int CostForAction( ActionType type )
	{
		return CostForAction( type, SlotTier.ALL );
	}

	/// <summary>
	/// Keys are built from the lowercased enum names, for example UNLOCK with GOLD reads
	/// unlock_gold_cost with fallback 30, and ADD_TIME with ALL reads add_time_cost with fallback
	/// 10.
	/// </summary>
	public int CostForAction( ActionType type, SlotTier tier )
	{
		// Tutorial overrides come first, so during them these actions cost 0 whatever the stored
		// price.
		if( type == ActionType.RESET &&
		    Globals.Instance.TutorialMgr.UseBasicTokens() )
		{
			return 0;
		}

		if( Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.GOLD_SILVER_SLOTS &&
		    type == ActionType.UNLOCK &&
		    (tier == SlotTier.SILVER || tier == SlotTier.GOLD) )
		{
			return 0;
		}

		return ( tier == SlotTier.ALL ) ? PlayerPrefs.GetInt( type.ToString().ToLower() + "_cost", GetDefaultActionCost( type ) )
										: PlayerPrefs.GetInt( type.ToString().ToLower() + "_" + tier.ToString().ToLower() + "_cost", GetDefaultActionCost( type, tier ) );
	}

    public bool IsPogoPick( int id )
    {
        return false;
    }

	void Awake()
	{
		// The -1 fallback marks a first run; ParseXmlDocument writes default_lives, so later
		// launches skip the bundled file.
		if( PlayerPrefs.GetInt( "default_lives", -1 ) == -1 )
		{
			XmlDocument xmlDoc = new XmlDocument();
			TextAsset configFile = (TextAsset)Resources.Load( "WonkyTowerConfig_2_0", typeof( TextAsset ) );
			xmlDoc.LoadXml( configFile.text );
			ParseXmlDocument( xmlDoc );
		}

		// The download is started even after seeding, so server values can replace the bundled
		// ones.
		RetrieveData();
	}

	private void RetrieveData()
	{
		// Stops a second request while one is pending or after data has been accepted.
		if( m_AwaitingData || m_DataReceived )
		{
			return;
		}

		m_ConfigRequest = new WWW( m_ForceDev ? m_DevURL : m_LiveURL );
		m_AwaitingData = true;
		// The first poll happens one second after the request starts.
		InvokeRepeating( "PollResponse", 1f, 1f );
	}

	private void PollResponse()
	{
		// Parsing waits until the game is in BUILDING or the HOW_TO_PLAY tutorial is active, so a
		// finished download can sit unparsed over several polls; the later isDone check repeats
		// one already made here.
		if( m_AwaitingData && m_ConfigRequest.isDone && !m_DataReceived &&
		    ( Globals.Instance.StateMgr.State == PlayState.BUILDING || ( Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY ) ) )
		{
			if( m_ConfigRequest.isDone )
			{
				// Clearing this before the build check lets RetrieveData pass its guard when a dev
				// refetch is needed.
				m_AwaitingData = false;
                
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                
                Debug.Log( "Data received: config" );

                try
				{
					xmlDoc.LoadXml( m_ConfigRequest.text );
					// Check we're the right build first
					if( !m_ForceDev )
					{
						XmlNode buildNode = xmlDoc.SelectSingleNode( "//live_build" + PlatformSuffix );
						if( buildNode != null )
						{
							// Build types other than DEV and LEGACY fall through to parsing this
							// document.
							switch( Globals.GetBuildType( buildNode.InnerText ) )
							{
							case BuildType.DEV:
								m_ForceDev = true;
								RetrieveData();
								return;

							// Marking the data received stops both polling and any later request,
							// so the bundled or earlier values stay in use.
							case BuildType.LEGACY:
								m_AwaitingData = false;
								m_DataReceived = true;
								CancelInvoke( "PollResponse" );
								Debug.LogWarning( "Legacy version detected, ignoring config data" );
								return;
							}
						}
						else
						{
							// A missing build tag is handled like a DEV tag and refetches from the
							// dev URL.
							m_ForceDev = true;
							RetrieveData();
							return;
						}
					}

					// Written only here, so config_version exists only once a downloaded file
					// reaches this step.
					int configVersion = int.Parse( xmlDoc.SelectSingleNode( "//version_number" ).InnerText );
					PlayerPrefs.SetInt( "config_version", configVersion );
					Globals.Instance.AnalyticsMgr.XmlReceived( "config", configVersion );
                
					// ParseXmlDocument catches its own errors, so m_DataReceived is set even if a
					// value inside it failed.
					ParseXmlDocument( xmlDoc );
					m_DataReceived = true;
				}
				catch( Exception ex )
				{
                    Debug.LogError( "Unable to parse config file: " + ex.Message );
				}
                
                CancelInvoke( "PollResponse" );
            }
        }
    }

    /// <summary>
    /// Each //name query finds the first element of that name anywhere in the document. A missing
    /// element makes InnerText throw, and bad text makes int.Parse throw; either way parsing stops
    /// there, keys written before it keep their new values and the rest keep their old ones.
    /// </summary>
    void ParseXmlDocument( XmlDocument xmlDoc )
    {
        try
        {
		    PlayerPrefs.SetInt( "default_keys", int.Parse( xmlDoc.SelectSingleNode( "//default_keys" ).InnerText ) );
		    PlayerPrefs.SetInt( "default_coins", int.Parse( xmlDoc.SelectSingleNode( "//default_coins" ).InnerText ) );
		    PlayerPrefs.SetInt( "free_key_seconds", int.Parse( xmlDoc.SelectSingleNode( "//free_key_seconds" ).InnerText ) );
		    PlayerPrefs.SetInt( "max_free_keys", int.Parse( xmlDoc.SelectSingleNode( "//max_free_keys" ).InnerText ) );
		    PlayerPrefs.SetInt( "key_cost", int.Parse( xmlDoc.SelectSingleNode( "//key_cost" ).InnerText ) );
		    PlayerPrefs.SetInt( "shuffle_cost", int.Parse( xmlDoc.SelectSingleNode( "//shuffle_cost" ).InnerText ) );
		    PlayerPrefs.SetInt( "reset_cost", int.Parse( xmlDoc.SelectSingleNode( "//reset_cost" ).InnerText ) );
		    PlayerPrefs.SetInt( "unlock_bronze_cost", int.Parse( xmlDoc.SelectSingleNode( "//unlock_bronze_cost" ).InnerText ) );
		    PlayerPrefs.SetInt( "unlock_silver_cost", int.Parse( xmlDoc.SelectSingleNode( "//unlock_silver_cost" ).InnerText ) );
		    PlayerPrefs.SetInt( "unlock_gold_cost", int.Parse( xmlDoc.SelectSingleNode( "//unlock_gold_cost" ).InnerText ) );
		    PlayerPrefs.SetInt( "nudge_bronze_cost", int.Parse( xmlDoc.SelectSingleNode( "//nudge_bronze_cost" ).InnerText ) );
		    PlayerPrefs.SetInt( "nudge_silver_cost", int.Parse( xmlDoc.SelectSingleNode( "//nudge_silver_cost" ).InnerText ) );
		    PlayerPrefs.SetInt( "nudge_gold_cost", int.Parse( xmlDoc.SelectSingleNode( "//nudge_gold_cost" ).InnerText ) );
		    PlayerPrefs.SetInt( "ticket_chance", int.Parse( xmlDoc.SelectSingleNode( "//ticket_chance" ).InnerText ) );
		    PlayerPrefs.SetInt( "advert_interval", int.Parse( xmlDoc.SelectSingleNode( "//advert_interval" ).InnerText ) );
		    PlayerPrefs.SetInt( "advert_countdown", int.Parse( xmlDoc.SelectSingleNode( "//advert_countdown" ).InnerText ) );
		    // The text is uppercased before Enum.Parse, so it must match an AdvertLocation member
		    // name apart from case; the member is stored as its integer.
		    PlayerPrefs.SetInt( "advert_location", (int)Enum.Parse( typeof( AdvertLocation ), xmlDoc.SelectSingleNode( "//advert_location" ).InnerText.ToUpper() ) );
		    PlayerPrefs.SetInt( "default_unlock_tokens", int.Parse( xmlDoc.SelectSingleNode( "//default_unlock_tokens" ).InnerText ) );
		    PlayerPrefs.SetInt( "unlock_token_interval", int.Parse( xmlDoc.SelectSingleNode( "//unlock_token_interval" ).InnerText ) );
		    PlayerPrefs.SetInt( "max_free_unlock_tokens", int.Parse( xmlDoc.SelectSingleNode( "//max_free_unlock_tokens" ).InnerText ) );
		    PlayerPrefs.SetInt( "default_lives", int.Parse( xmlDoc.SelectSingleNode( "//default_lives" ).InnerText ) );
		    PlayerPrefs.SetInt( "lives_interval", int.Parse( xmlDoc.SelectSingleNode( "//lives_interval" ).InnerText ) );
		    PlayerPrefs.SetInt( "default_max_lives", int.Parse( xmlDoc.SelectSingleNode( "//default_max_lives" ).InnerText ) );
		    PlayerPrefs.SetInt( "reward_multiplier", int.Parse( xmlDoc.SelectSingleNode( "//reward_multiplier" ).InnerText ) );
		    PlayerPrefs.SetInt( "advert_multiplier", int.Parse( xmlDoc.SelectSingleNode( "//advert_multiplier" ).InnerText ) );
		    PlayerPrefs.SetInt( "add_time_cost", int.Parse( xmlDoc.SelectSingleNode( "//add_time_cost" ).InnerText ) );
		    PlayerPrefs.SetInt( "add_time_amount", int.Parse( xmlDoc.SelectSingleNode( "//add_time_amount" ).InnerText ) );
		    PlayerPrefs.SetInt( "min_shuffle_chapter", int.Parse( xmlDoc.SelectSingleNode( "//min_shuffle_chapter" ).InnerText ) );
		    PlayerPrefs.SetInt( "min_shuffle_level", int.Parse( xmlDoc.SelectSingleNode( "//min_shuffle_level" ).InnerText ) );
			PlayerPrefs.SetInt( "spawn_zoom_delay", int.Parse( xmlDoc.SelectSingleNode( "//spawn_zoom_delay" ).InnerText ) );
			PlayerPrefs.SetInt( "zoom_duration", int.Parse( xmlDoc.SelectSingleNode( "//zoom_duration" ).InnerText ) );
            PlayerPrefs.SetInt( "life_advert_interval", int.Parse( xmlDoc.SelectSingleNode( "//life_advert_interval" ).InnerText ) );
            PlayerPrefs.SetInt( "life_advert_countdown", int.Parse( xmlDoc.SelectSingleNode( "//life_advert_countdown" ).InnerText ) );
			
			// Nested so that these two optional values can be absent without ending the outer
			// parse.
			try
			{
                PlayerPrefs.SetInt("rate_prompt_chapter",  int.Parse(xmlDoc.SelectSingleNode("//rate_prompt_chapter").InnerText));
                PlayerPrefs.SetInt("rate_prompt_level", int.Parse(xmlDoc.SelectSingleNode("//rate_prompt_level").InnerText));
            }
			catch { /* Default values of -1 will never trigger the popup */ }
        }
		catch( Exception ex )
		{
            Debug.LogError( "Unable to parse config file: " + ex.Message );
		}
        
        Debug.Log( "Config file successfully parsed" );
    }

    public bool HasDownloadedConfig()
    {
        // True only once a downloaded config has been parsed as far as its version, in this run or
        // an earlier one, since PlayerPrefs persists.
        return PlayerPrefs.GetInt( "config_version", -1 ) > -1;
    }

   	/// <summary>
   	/// Fallbacks for the ALL tier, used when CostForAction is given no specific tier.
   	/// </summary>
   	private int GetDefaultActionCost( ActionType type )
	{
		switch( type )
		{
			case ActionType.RESET:	 return 0;
			case ActionType.SHUFFLE: return 10;
			case ActionType.UNLOCK:	 return 10;
			case ActionType.NUDGE:	 return 20;
			case ActionType.ADD_TIME: return 10;
		}

		return 0;
	}

   	/// <summary>
   	/// Tiered fallbacks; an UNLOCK or NUDGE with a tier other than BRONZE, SILVER or GOLD breaks
   	/// out and returns 0.
   	/// </summary>
   	private int GetDefaultActionCost( ActionType type, SlotTier tier )
	{
		switch( type )
		{
			case ActionType.RESET:	 return 0;
			case ActionType.SHUFFLE: return 10;
			case ActionType.ADD_TIME: return 10;
			case ActionType.UNLOCK:	
				switch( tier )
				{
					case SlotTier.BRONZE:	return 10;
					case SlotTier.SILVER:	return 20;
					case SlotTier.GOLD:		return 30;
				}
				break;
				
			case ActionType.NUDGE:	
				switch( tier )
				{
					case SlotTier.BRONZE:	return 1;
					case SlotTier.SILVER:	return 3;
					case SlotTier.GOLD:		return 5;
				}
				break;
		}

		return 0;
	}
   	
   	public int DefaultUnlockTokens
   	{
   		get { return PlayerPrefs.GetInt( "default_unlock_tokens", 10 ); }
   	}
   	
	public int FreeUnlockTokenInterval
	{
		get{ return PlayerPrefs.GetInt( "unlock_token_interval", 60 ); }
	}
	
	public int MaxFreeUnlockTokens
	{
		get{ return PlayerPrefs.GetInt( "max_free_unlock_tokens", 50 ); }
	}
	
	public int DefaultLives
	{
		get{ return PlayerPrefs.GetInt( "default_lives", 3 ); }
	}
	
	public int LifeRegenerateInterval
	{
		get{ return PlayerPrefs.GetInt( "lives_interval", 10 * 60 ); }
	}
	
	public int DefaultLifeCap
	{
		get{ return PlayerPrefs.GetInt( "default_max_lives", 3 ); }
	}

	public int RewardMultiplier
	{
		get{ return PlayerPrefs.GetInt( "reward_multiplier", 2 ); }
	}

	public int AdvertMultiplier
	{
		get{ return PlayerPrefs.GetInt( "advert_multiplier", 2 ); }
	}

	public int AddTimeAmount
	{
		get{ return PlayerPrefs.GetInt( "add_time_amount", 10 ); }
	}

	public bool ShuffleAvailable()
	{
		// With both minimums at their fallback of 10: chapter 11 at any level is true, chapter 10
		// level 9 is false, and chapter 10 level 10 is true.
		return Globals.Instance.ProgressMgr.CurrentChapter > PlayerPrefs.GetInt( "min_shuffle_chapter", 10 ) ||
			  (Globals.Instance.ProgressMgr.CurrentChapter == PlayerPrefs.GetInt( "min_shuffle_chapter", 10 ) &&
			   Globals.Instance.ProgressMgr.CurrentLevel >= PlayerPrefs.GetInt( "min_shuffle_level", 10 ));
	}
	
	/// <summary>
	/// With these keys gone the getters fall back to enabled and not postponed, so RatingAvailable
	/// becomes true again.
	/// </summary>
	public void ResetRating()
	{
		PlayerPrefs.DeleteKey( "rating_enabled" );
        PlayerPrefs.DeleteKey("rating_postponed");
        PlayerPrefs.DeleteKey("next_rating_available");
    }
	
	public bool RatingEnabled
	{
		get{ return PlayerPrefs.GetInt("rating_enabled", 1) == 1; }
		set { PlayerPrefs.SetInt( "rating_enabled", value ? 1 : 0 ); }
	}
	
	public bool RatingPostponed
	{
		get{ return PlayerPrefs.GetInt("rating_postponed", 0) == 1; }
		set { PlayerPrefs.SetInt( "rating_postponed", value ? 1 : 0 ); }
	}
	
	/// <summary>
	/// A postponed rating becomes available again once the stored time is at or before now.
	/// </summary>
	public bool RatingAvailable
	{
        get
        {
            if (!RatingEnabled) { return false; }
            
            if (RatingPostponed)
            {
                // The stored text and its fallback are read in the invariant culture, as they are written.
                string date = PlayerPrefs.GetString("next_rating_available", "07/17/1984");
		        DateTime returnDate = Convert.ToDateTime( date, System.Globalization.CultureInfo.InvariantCulture );
                return returnDate <= System.DateTime.Now;
            }

            return true;
        }
    }
	
	public TimeSpan RatingReminderInterval
	{
		// Whole days only; 3 days when no value is stored.
		get { return new TimeSpan( PlayerPrefs.GetInt( "rating_interval_days", 3 ), 0, 0, 0 ); }
	}
	
	/// <summary>
	/// A postponed prompt depends only on the stored time; otherwise it shows only at the exact
	/// chapter and level from the config.
	/// </summary>
	public bool ShouldPromptRating()
    {
		if( !RatingAvailable ) { return false; }

        if (RatingPostponed)
        {
            // Parsed the same way as in RatingAvailable, but compared strictly earlier than now.
            string date = PlayerPrefs.GetString("next_rating_available", "07/17/1984");
            DateTime returnDate = Convert.ToDateTime(date, System.Globalization.CultureInfo.InvariantCulture);
            return returnDate < System.DateTime.Now;
        }

        return Globals.Instance.ProgressMgr.CurrentChapter == PlayerPrefs.GetInt( "rate_prompt_chapter", -1 ) &&
			   Globals.Instance.ProgressMgr.CurrentLevel == PlayerPrefs.GetInt( "rate_prompt_level", -1 );
	}
}
