/* Game state management */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;

using UnityEngine;

/// <summary>
/// Serializable so that BinaryFormatter can write it inside m_ChapterDefinitions to
/// leveldefinitions.dat. BuildDefinitionsFromFile and ApplyXml fill one instance from each level
/// node of the definitions XML.
/// </summary>
[Serializable]
public class LevelDefinition
{
	public int ID;
	/// <summary>
	/// Set to 1 when the multiplier text does not parse as a float. A missing multiplier node
	/// throws instead, and the caller's catch handles it.
	/// </summary>
	public float Multiplier;
	/// <summary>
	/// Base token reward for the level. GetTokensForLevel scales it by GetMultiplier when asked to.
	/// </summary>
	public int Tokens;
	public int Stars;
	public int BuildTime;
	public int TravelTime;
	/// <summary>
	/// Keyed by slot number 1 to 6. Every slot gets an entry, and it is false when the level has no
	/// locked_N node.
	/// </summary>
	public Dictionary<int, bool> SlotLocks = new Dictionary<int, bool>();
	/// <summary>
	/// Holds only the slots whose guaranteed_N text parses case-insensitively to a BlockType other
	/// than NONE. Unparsable values are dropped without a log.
	/// </summary>
	public Dictionary<int, BlockType> Guaranteed = new Dictionary<int, BlockType>();
}


/// <summary>
/// Keeps the player's progress, which is persisted to progress.dat and PlayerPrefs, and the chapter
/// and level definitions. Definitions come from a bundled XML resource, a cached binary copy or a
/// server download. The component also instantiates and tears down level prefabs. Start runs the
/// three loading steps in a fixed order.
/// </summary>
public class ProgressManager : MonoBehaviour
{
	/// <summary>
	/// Keyed by chapter ID. SetCurrentLevelComplete creates entries lazily, so any chapter or level
	/// without an entry is treated as never played.
	/// </summary>
	public Dictionary<int, ChapterRecord> ProgressRecord = new Dictionary<int, ChapterRecord>();
	/// <summary>
	/// Keyed by chapter ID. Each loading path clears or replaces the whole dictionary rather than
	/// merging into it.
	/// </summary>
	public Dictionary<int, ChapterDefinition> m_ChapterDefinitions = new Dictionary<int, ChapterDefinition>();

	/// <summary>
	/// Returns 2 for every chapter. A level finished with 2 stars is marked Completed in
	/// SetCurrentLevelComplete, and BonusStarAvailable then returns false for it.
	/// </summary>
	public static int StarsPerLevel(int chapter)
	{
		return 2;
	}
	
	int m_CurrentChapter = 0;
	int m_CurrentLevel = 0;
	
	/// <summary>
	/// A running counter mirrored to the PlayerPrefs key "stars", which grows only by newly earned
	/// stars. GetLifetimeStars recomputes a total from ProgressRecord and does not read this field.
	/// </summary>
	public int LifetimeStars;
	public int CurrentStars;
	public int TokensEarnedLastLevel;
	/// <summary>
	/// The raw star count of the latest completion, even if it is below the level's best.
	/// GetMultiplier(true) passes it on.
	/// </summary>
	public int StarsEarnedLastLevel;
	/// <summary>
	/// Stars above the previous best. For example, a previous best of 1 and a new result of 2 give
	/// 1, and a new result of 0 gives 0.
	/// </summary>
	public int NewStarsLastLevel;

	public int CurrentChapter
	{
		get { return m_CurrentChapter; }
		set { m_CurrentChapter = value; }
	}
	public int CurrentLevel
	{
		get { return m_CurrentLevel; }
		set { m_CurrentLevel = value; }
	}
	
	/// <summary>
	/// Set in LoadCurrentLevel. It becomes false only when a LevelRecord already exists for the
	/// level being loaded.
	/// </summary>
	bool m_FirstTimeOnLevel = false;
	public bool FirstTimeOnLevel { get { return m_FirstTimeOnLevel; } }
	
	/// <summary>
	/// Both instances are destroyed by UnloadCurrentLevel before the next level is instantiated.
	/// </summary>
	LevelTemplate m_LoadedLevel;
	GameObject m_chapterEnvironment;
	
	string m_DevURL = "https://levels.example/WonkyTowerLevelsDEV.xml";
	string m_LiveURL = "https://levels.example/WonkyTowerLevels_2_0.xml";
	WWW m_ConfigRequest;
	/// <summary>
	/// True while a download is outstanding. RetrieveData checks it so that a second request is not
	/// started.
	/// </summary>
	bool m_AwaitingData;
	/// <summary>
	/// Set once server data has been applied, or ignored for a legacy build. After that,
	/// RetrieveData and PollResponse do nothing.
	/// </summary>
	bool m_DataReceived;
	/// <summary>
	/// Once set, RetrieveData requests m_DevURL instead of m_LiveURL.
	/// </summary>
	bool m_ForceDev;
	
	void Awake()
	{
	}
	
	/// <summary>
	/// Progress loads first. Definitions then come from the cache or the resource, so lookups work
	/// offline. The server request comes last and can replace those definitions later.
	/// </summary>
	void Start()
	{
	  	LoadProgress();
		BuildDefinitionsFromFile();
	  	RetrieveData();
	}
	
	void Update()
	{
	}
	
	/// <summary>
	/// FileMode.Create truncates progress.dat, so the whole ProgressRecord is rewritten on each
	/// save. A write failure is only logged, and the in-memory record stays unchanged.
	/// </summary>
	void SaveProgress()
	{
		PlayerPrefs.SetInt("stars", LifetimeStars);
		try
		{
			string path = Application.persistentDataPath;
			using (FileStream fs = new FileStream(System.IO.Path.Combine(path, "progress.dat"), FileMode.Create, FileAccess.Write))
			{
				IFormatter formatter = new BinaryFormatter();
				formatter.Serialize(fs, ProgressRecord);
				fs.Close();
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Unable to write progress data: " + ex.Message);
		}
	}
	
	/// <summary>
	/// ProgressRecord is cleared first, so an empty or unreadable file leaves no progress and
	/// IsFirstTime returns true.
	/// </summary>
	void LoadProgress()
	{
		LifetimeStars = PlayerPrefs.GetInt("stars", 0);
		Debug.Log("Lifetime stars: " + GetLifetimeStars().ToString());
	
		ProgressRecord.Clear();
		try
		{
			string path = Application.persistentDataPath;
            // Creating an empty file lets the Open below succeed on first run. The zero-length
            // check then skips deserialising.
            if (!File.Exists(System.IO.Path.Combine(path, "progress.dat")))
                File.Create(System.IO.Path.Combine(path, "progress.dat")).Close();
            using (FileStream fs = new FileStream(System.IO.Path.Combine(path, "progress.dat"), FileMode.Open, FileAccess.Read))
            {
				IFormatter formatter = new BinaryFormatter();
				if (fs.Length != 0)
					ProgressRecord = (Dictionary<int, ChapterRecord>)formatter.Deserialize(fs);
				else
					Debug.Log("Progress file length 0");
				fs.Close();
            }
		}
		catch (Exception ex)
		{
			Debug.LogError("Unable to read progress data: " + ex.Message);
		}
	}

	/// <summary>
	/// The PlayerPrefs flag level_defs_available picks the source. At 0 the bundled XML resource is
	/// parsed and then cached by SaveDefinitions. Otherwise the cached binary copy in
	/// leveldefinitions.dat is read.
	/// </summary>
	void BuildDefinitionsFromFile()
	{
		m_ChapterDefinitions.Clear();
		
		if (PlayerPrefs.GetInt("level_defs_available", 0) == 0)
		{
			Debug.Log("Generating level definitions from local file");
			// If the resource is missing, the definitions stay empty and nothing is saved.
			TextAsset levels = Resources.Load("WonkyTowerLevels_2_0", typeof(TextAsset)) as TextAsset;
			if (levels != null)
			{
		        XmlDocument xmlDoc = new XmlDocument();
				// With a null resolver, external DTDs and entities in the document are not
				// fetched.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(new StringReader(levels.text));
				XmlNodeList chapters = xmlDoc.SelectNodes("//chapters/chapter");
			
				// One try covers every chapter. An exception keeps the chapters added before it,
				// and SaveDefinitions still runs afterwards.
				try
				{
    				foreach(XmlNode chapter in chapters)
    				{
    					ChapterDefinition chapIns = new ChapterDefinition();
    					// int.Parse on a missing node's text throws a NullReferenceException, and
    					// a non-numeric value throws a FormatException. Both reach the catch
    					// below.
    					chapIns.ID = int.Parse(chapter.SelectSingleNode("number").InnerText);
    					chapIns.TotalLevels = int.Parse(chapter.SelectSingleNode("total_levels").InnerText);
    					chapIns.StarsNeeded = int.Parse(chapter.SelectSingleNode("stars_needed").InnerText);
    					chapIns.GoldBonus = int.Parse(chapter.SelectSingleNode("bonus_amount").InnerText);
    					// The scenery name is matched case-insensitively. An unknown name throws,
    					// which ends parsing of the remaining chapters.
    					chapIns.Scenery = (SceneryType)Enum.Parse(typeof(SceneryType), chapter.SelectSingleNode("scenery").InnerText, true);
    					
    					XmlNodeList levelnodes = chapter.SelectNodes("levels/level");
    					foreach (XmlNode lvl in levelnodes)
    					{
    						LevelDefinition lvlIns = new LevelDefinition();
    						lvlIns.ID = int.Parse(lvl.SelectSingleNode("number").InnerText);
    						if (!float.TryParse(lvl.SelectSingleNode("multiplier").InnerText, out lvlIns.Multiplier))
    						    lvlIns.Multiplier = 1;
    						lvlIns.Tokens = int.Parse(lvl.SelectSingleNode("gold").InnerText);
    						lvlIns.BuildTime = int.Parse(lvl.SelectSingleNode("build_time").InnerText);
    						lvlIns.TravelTime = int.Parse(lvl.SelectSingleNode("travel_time").InnerText);
    						
    						for (int i = 1; i <= 6; ++i)
    						{
    							if (lvl.SelectSingleNode("locked_" + i.ToString()) != null)
    								lvlIns.SlotLocks.Add(i, bool.Parse(lvl.SelectSingleNode("locked_" + i.ToString()).InnerText));
    							else
    								lvlIns.SlotLocks.Add(i, false);
    							// The inner try limits a bad guaranteed value to that one slot
    							// instead of aborting the chapter.
    							if (lvl.SelectSingleNode("guaranteed_" + i.ToString()) != null && !String.IsNullOrEmpty(lvl.SelectSingleNode("guaranteed_" + i.ToString()).InnerText))
    							{
    								try
    								{
    									BlockType gType = (BlockType)Enum.Parse(typeof(BlockType), lvl.SelectSingleNode("guaranteed_" + i.ToString()).InnerText, true);
    									if (gType != BlockType.NONE)
    										lvlIns.Guaranteed.Add(i, gType);
    								}
    								catch (Exception)
    								{
    								}
    							}
    						}
    						// Levels are keyed by their number, so a duplicate number makes Add
    						// throw into the outer catch. The chapter is then not added.
    						chapIns.Levels.Add(lvlIns.ID, lvlIns);
    					}
    					m_ChapterDefinitions.Add(chapIns.ID, chapIns);
    				}
				}
				catch(Exception ex)
				{
					Debug.LogError("Unable to read level definitions from local file: " + ex.StackTrace);
				}
				// SaveDefinitions sets level_defs_available to 1, so the next start reads the
				// cached copy instead of reparsing the XML.
				SaveDefinitions();
			}
		}
		else
		{
			try
			{
				string path = Application.persistentDataPath;
				if (!File.Exists(System.IO.Path.Combine(path, "leveldefinitions.dat")))
					File.Create(System.IO.Path.Combine(path, "leveldefinitions.dat")).Close();
				using (FileStream fs = new FileStream(System.IO.Path.Combine(path, "leveldefinitions.dat"), FileMode.Open, FileAccess.Read))
				{
					IFormatter formatter = new BinaryFormatter();
					if (fs.Length != 0)
						m_ChapterDefinitions = (Dictionary<int, ChapterDefinition>)formatter.Deserialize(fs);
					else
						Debug.Log("Definitions file length 0");
					fs.Close();
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Unable to read level definition data: " + ex.Message);
				// a corrupt saved copy falls back to the bundled definitions, which are saved again
				PlayerPrefs.SetInt("level_defs_available", 0);
				// The flag is now 0, so this call takes the resource branch and rewrites the
				// cached copy.
				BuildDefinitionsFromFile();
			}
		}
	}

	/// <summary>
	/// Starts at most one download and checks it once a second through InvokeRepeating, with the
	/// first check after one second.
	/// </summary>
	void RetrieveData()
	{
		if (m_AwaitingData || m_DataReceived)
			return;
			
		m_ConfigRequest = new WWW(m_ForceDev ? m_DevURL : m_LiveURL);
		m_AwaitingData = true;
		
		InvokeRepeating("PollResponse", 1.0f, 1.0f);
	}
	
	/// <summary>
	/// Keeps returning until the request is done. While the game is neither on the menu nor in the
	/// how-to-play tutorial, it also returns, so the finished response waits for a later poll.
	/// </summary>
	void PollResponse()
	{
		if (!m_AwaitingData || !m_ConfigRequest.isDone)
			return;
		
		if (m_DataReceived)
			return;
		
		// Don't parse level data unless we're on the main screen or in the how-to-play tutorial
		if (Globals.Instance.StateMgr.State != PlayState.MENU && Globals.Instance.TutorialMgr.ActiveTutorial != TutorialType.HOW_TO_PLAY)
		    return;
		    
		if (m_ConfigRequest.isDone)
		{
			m_AwaitingData = false;

	        XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			
			try
			{
				// Malformed response text throws, and the catch below rebuilds definitions from
				// local data.
				xmlDoc.LoadXml(m_ConfigRequest.text);
				if (!m_ForceDev)
				{
					// The node name gets ConfigManager.PlatformSuffix appended. Build types other
					// than DEV and LEGACY fall through, and the data is applied.
					XmlNode liveBuildNode = xmlDoc.SelectSingleNode("//live_build" + ConfigManager.PlatformSuffix);
					if (liveBuildNode != null)
					{
						switch (Globals.GetBuildType(liveBuildNode.InnerText))
						{
							case BuildType.DEV:
								// New dev build, dev levels
								m_ForceDev = true;
								// Starts a second request against the dev URL. The method returns
								// before CancelInvoke, so polling continues for the new request.
								RetrieveData();
								return;
							case BuildType.LEGACY:
								// incorrect dev version, don't waste bandwidth by downloading the levels or unlocking things
								m_AwaitingData = false;
								m_DataReceived = true;
								CancelInvoke("PollResponse");
								Debug.LogWarning("Legacy version detected, ignoring level data");
								return;
						}
					}
					else
					{
						// no live build, assume DEV to make things easier
						m_ForceDev = true;
						RetrieveData();
						return;
					}
				}
			
				
				
				m_AwaitingData = false;
				// ApplyXml catches its own parse failures and rebuilds from local data, so the
				// lines after it still run in that case.
				ApplyXml(xmlDoc);
				m_DataReceived = true;
				
				Debug.Log("Level definitions received from server");
				// Caching the downloaded definitions means the next start reads them, even
				// offline.
				SaveDefinitions();
			}
			catch (Exception ex)
			{
				Debug.Log("Unable to read level definitions from server: " + ex.Message + "\n\t" + ex.StackTrace);
				BuildDefinitionsFromFile();
			}
			
			// Reached after either success or failure. The DEV and LEGACY branches return earlier
			// and handle polling themselves.
			CancelInvoke("PollResponse");
		}
	}
	
	/// <summary>
	/// Parses the same chapter and level layout as the bundled file. It also stores version_number
	/// in the PlayerPrefs key "levels_version" and reports it to analytics.
	/// </summary>
	void ApplyXml(XmlDocument xmlDoc)
	{
		try
		{
			// Store file version
			int ldVersion = int.Parse(xmlDoc.SelectSingleNode("//version_number").InnerText);
			PlayerPrefs.SetInt("levels_version", ldVersion);
			Globals.Instance.AnalyticsMgr.XmlReceived("levels", ldVersion);
			
			// Definitions are cleared before parsing. If parsing fails partway, the catch below
			// rebuilds them from the cache or the resource.
			m_ChapterDefinitions.Clear();

			XmlNodeList chapters = xmlDoc.SelectNodes("//chapters/chapter");
			
			foreach(XmlNode chapter in chapters)
			{
				ChapterDefinition chapIns = new ChapterDefinition();
				chapIns.ID = int.Parse(chapter.SelectSingleNode("number").InnerText);
				chapIns.TotalLevels = int.Parse(chapter.SelectSingleNode("total_levels").InnerText);
				chapIns.StarsNeeded = int.Parse(chapter.SelectSingleNode("stars_needed").InnerText);
				chapIns.GoldBonus = int.Parse(chapter.SelectSingleNode("bonus_amount").InnerText);
				chapIns.Scenery = (SceneryType)Enum.Parse(typeof(SceneryType), chapter.SelectSingleNode("scenery").InnerText, true);
				
				XmlNodeList levelnodes = chapter.SelectNodes("levels/level");
				foreach (XmlNode lvl in levelnodes)
				{
					LevelDefinition lvlIns = new LevelDefinition();
					lvlIns.ID = int.Parse(lvl.SelectSingleNode("number").InnerText);
					if (!float.TryParse(lvl.SelectSingleNode("multiplier").InnerText, out lvlIns.Multiplier))
					    lvlIns.Multiplier = 1;
					lvlIns.Tokens = int.Parse(lvl.SelectSingleNode("gold").InnerText);
					lvlIns.BuildTime = int.Parse(lvl.SelectSingleNode("build_time").InnerText);
					lvlIns.TravelTime = int.Parse(lvl.SelectSingleNode("travel_time").InnerText);
					
					for (int i = 1; i <= 6; ++i)
					{
						if (lvl.SelectSingleNode("locked_" + i.ToString()) != null)
							lvlIns.SlotLocks.Add(i, bool.Parse(lvl.SelectSingleNode("locked_" + i.ToString()).InnerText));
						else
							lvlIns.SlotLocks.Add(i, false);
						if (lvl.SelectSingleNode("guaranteed_" + i.ToString()) != null && !String.IsNullOrEmpty(lvl.SelectSingleNode("guaranteed_" + i.ToString()).InnerText))
						{
							try
							{
								BlockType gType = (BlockType)Enum.Parse(typeof(BlockType), lvl.SelectSingleNode("guaranteed_" + i.ToString()).InnerText, true);
								if (gType != BlockType.NONE)
									lvlIns.Guaranteed.Add(i, gType);
							}
							catch (Exception)
							{
							}
						}
					}
					chapIns.Levels.Add(lvlIns.ID, lvlIns);
				}
				m_ChapterDefinitions.Add(chapIns.ID, chapIns);
			}
		}
		catch (Exception ex)
		{
			// bad data, generate from file
			Debug.Log("Unable to parse level definitions: " + ex.Message + "\n\t" + ex.StackTrace);
			// BuildDefinitionsFromFile reads the cached copy while the flag is 1, or the bundled
			// resource otherwise.
			BuildDefinitionsFromFile();
			return;
		}
	}
	
	/// <summary>
	/// The level_defs_available flag is set only after a successful write, so a failed write leaves
	/// the previous flag in place.
	/// </summary>
	void SaveDefinitions()
	{
		try
		{
			string path = Application.persistentDataPath;
			using (FileStream fs = new FileStream(System.IO.Path.Combine(path, "leveldefinitions.dat"), FileMode.Create, FileAccess.Write))
			{
				IFormatter formatter = new BinaryFormatter();
				formatter.Serialize(fs, m_ChapterDefinitions);
				fs.Close();
			}
			PlayerPrefs.SetInt("level_defs_available", 1);
		}
		catch (Exception ex)
		{
			Debug.LogError("Unable to write block definition data: " + ex.Message);
		}
	}
	
	public bool GetChapterDefinition(int chapter, out ChapterDefinition def)
	{
		// def is null when the chapter has no definition.
		return m_ChapterDefinitions.TryGetValue(chapter, out def);
	}
	
	/// <summary>
	/// Fails with def null when the chapter is undefined. When the chapter exists but the level
	/// does not, TryGetValue leaves def at its default.
	/// </summary>
	public bool GetLevelDefinition(int chapter, int level, out LevelDefinition def)
	{
		ChapterDefinition chDef;
		if (GetChapterDefinition(chapter, out chDef))
			return chDef.Levels.TryGetValue(level, out def);
		else
			def = null;

		return false;
	}
	
	public bool GetLevelDefinition(int level, out LevelDefinition def)
	{
		return GetLevelDefinition(CurrentChapter, level, out def);
	}
	
	public bool GetCurrentLevelDefintion(out LevelDefinition Definition)
	{
		return GetLevelDefinition(CurrentChapter, CurrentLevel, out Definition);
	}

	/// <summary>
	/// IsCurrentLastInGame compares this count with the current chapter ID. The last chapter is
	/// therefore the one whose ID equals the count.
	/// </summary>
	public int TotalChapters
	{
		get
		{
			return m_ChapterDefinitions.Count;
		}
	}
	
	/// <summary>
	/// Returns the TotalLevels value from the XML, not the number of parsed level entries.
	/// </summary>
	public int LevelsInChapter(int chapter)
	{
		if (!m_ChapterDefinitions.ContainsKey(chapter))
			return 0;
		else
			return m_ChapterDefinitions[chapter].TotalLevels;
	}
	
	public int LevelsInChapter()
	{
		return LevelsInChapter(m_CurrentChapter);
	}
	
	/// <summary>
	/// Sums the best stars of every recorded level. For example, chapter 1 levels with 2 and 1
	/// stars plus one chapter 2 level with 2 stars give 5.
	/// </summary>
	public int GetLifetimeStars()
	{
		int total = 0;
		foreach (ChapterRecord chapter in ProgressRecord.Values)
		{
			total += GetChapterStarsObtained(chapter.ID);
		}
		return total;
	}
	
	/// <summary>
	/// Returns COMPLETE for a chapter record marked Completed. Otherwise it returns AVAILABLE when
	/// lifetime stars reach StarsNeeded, and LOCKED for an undefined chapter. With StarsNeeded 10,
	/// 9 stars give LOCKED and 10 give AVAILABLE.
	/// </summary>
	public ProgressState GetStateForChapter(int chapter)
	{
		ChapterRecord chapterRec;
		if (ProgressRecord.TryGetValue(chapter, out chapterRec) && chapterRec.Completed)
			return ProgressState.COMPLETE;

		// chapter wasn't in our list (or incomplete), see if they have enough stars to unlock it
		ChapterDefinition chDefinition;
		if (GetChapterDefinition(chapter, out chDefinition))
		{
			if (chDefinition.StarsNeeded <= GetLifetimeStars())
					return ProgressState.AVAILABLE;
		}			

		return ProgressState.LOCKED;
	}
		
	/// <summary>
	/// COMPLETE needs the level's Completed flag, so a level with only 1 star reports AVAILABLE.
	/// When the chapter has no record, TryGetValue leaves chapterRec null, and only level 1 is
	/// available.
	/// </summary>
	public ProgressState GetStateForLevel(int level, int chapter)
	{
		ChapterRecord chapterRec;
		LevelRecord levelRec;
		if (ProgressRecord.TryGetValue(chapter, out chapterRec))
			if (chapterRec.Levels.TryGetValue(level, out levelRec))
				if (levelRec.Completed)
					return ProgressState.COMPLETE;
			
		// level wasn't in our list (or incomplete), check prev level to see whether it is unlocked
		// The first level of a chapter is always unlocked.
		if (level == 1) return ProgressState.AVAILABLE;
				
		// check for previous level in same chapter if not:
		if (chapterRec != null)
			if (chapterRec.Levels.TryGetValue(level - 1, out levelRec) && levelRec.Stars > 0)
				return ProgressState.AVAILABLE;
		return ProgressState.LOCKED;
	}
	
	/// <summary>
	/// Returns the best stars kept for the level, or 0 when it was never completed.
	/// </summary>
	public int GetLevelStarsObtained(int chapter, int level)
	{
		ChapterRecord chapterRec;
		LevelRecord levelRec;
		if (ProgressRecord.TryGetValue(chapter, out chapterRec))
			if (chapterRec.Levels.TryGetValue(level, out levelRec))
				return levelRec.Stars;
		return 0;
	}
	
	public int GetLevelStarsObtained(int level)
	{
		return GetLevelStarsObtained(CurrentChapter, level);
	}
	
	/// <summary>
	/// Returns 0 for a chapter with no record.
	/// </summary>
	public int GetChapterStarsObtained(int chapter)
	{
		int total = 0;
		ChapterRecord chapterRec;
		if (ProgressRecord.TryGetValue(chapter, out chapterRec))
		{
			foreach (LevelRecord levelRec in chapterRec.Levels.Values)
			{
				total += levelRec.Stars;
			}
		}
		return total;
	}

	public int GetChapterStarsObtained()
	{
		return GetChapterStarsObtained(m_CurrentChapter);
	}
	
	public bool BannerActive;
	/// <summary>
	/// Triples GetMultiplier's result while set. LoadCurrentLevel resets it to false.
	/// </summary>
	public bool BannerBonus;
	/// <summary>
	/// Counted by LogAttempt, reset by LoadCurrentLevel, and reported to analytics when the level
	/// is completed.
	/// </summary>
	public int Attempts = 0;

	/// <summary>
	/// With includeStars false, 0 is passed as the star count, so RewardMultiplier is not applied.
	/// </summary>
	public int GetMultiplier(bool includeStars = false)
	{
		return GetMultiplier(CurrentChapter, CurrentLevel, includeStars ? StarsEarnedLastLevel : 0);
	}

	/// <summary>
	/// Multiplies the block manager's current bonus by RewardMultiplier when stars is 2, and by 3
	/// when BannerBonus is set. BannerBonus is read through Globals.Instance.ProgressMgr. Example:
	/// a bonus of 2, RewardMultiplier 2 and the banner on give 12.
	/// </summary>
	public int GetMultiplier(int chapter, int level, int stars)
	{
        return Globals.Instance.BlockMgr.GetCurrentBonus()
		     * (stars == 2 ? Globals.Instance.ConfigMgr.RewardMultiplier : 1)
		     * (Globals.Instance.ProgressMgr.BannerBonus ? 3 : 1);
	}

	/// <summary>
	/// Chapter 1 level 1 and undefined levels yield 0. Example: Tokens 50 with a multiplier of 12
	/// yields 600.
	/// </summary>
	public int GetTokensForLevel(int Chapter, int Level, int Stars, bool IncludeMultiplier)
	{
		if(Chapter == 1 && Level == 1)
		{
			return 0;
		}
		
		LevelDefinition def;
		if (GetLevelDefinition(Chapter, Level, out def))
			return def.Tokens * (IncludeMultiplier ? GetMultiplier(Chapter, Level, Stars) : 1);
		else
			return 0;
	}
	
	public int GetBaseTokensForLevel()
	{
		return GetBaseTokensForLevel(m_CurrentChapter, m_CurrentLevel);
	}
	
	/// <summary>
	/// Same rules as GetTokensForLevel without any multiplier: chapter 1 level 1 and undefined
	/// levels give 0.
	/// </summary>
	public int GetBaseTokensForLevel(int Chapter, int Level)
	{
		if(Chapter == 1 && Level == 1)
		{
			return 0;
		}
		
		LevelDefinition def;
		if (GetLevelDefinition(Chapter, Level, out def))
			return def.Tokens;
		else
			return 0;
	}
	
	public bool IsCurrentLastInChapter()
	{
		// The indexer throws KeyNotFoundException when the current chapter has no definition.
		ChapterDefinition chapter = m_ChapterDefinitions[m_CurrentChapter];
		return (m_CurrentLevel == chapter.TotalLevels);
	}
	
	public bool IsCurrentLastInGame()
	{
		return (m_CurrentChapter == m_ChapterDefinitions.Count) && IsCurrentLastInChapter();
	}
	
	/// <summary>
	/// True when no level has ever been recorded, including after a failed progress load.
	/// </summary>
	public bool IsFirstTime()
	{
		return ProgressRecord.Count == 0;
	}
	
	/// <summary>
	/// Keeps the best star count per level, and LifetimeStars grows only by improvement. A level
	/// becomes Completed at 2 stars and stays so. Example: best 1, new 2 gives NewStarsLastLevel 1,
	/// best 2, Completed. Progress is saved on every call, and the method always returns true.
	/// </summary>
	public bool SetCurrentLevelComplete(int Stars)
	{
		Debug.Log("completed level...");
		Globals.Instance.AnalyticsMgr.CompleteLevel(m_CurrentChapter, m_CurrentLevel);
		Globals.Instance.AnalyticsMgr.RecordNumberOfAttempts(m_CurrentChapter, m_CurrentLevel, Attempts);
		
		ChapterRecord chapterRec;
		if (ProgressRecord.TryGetValue(CurrentChapter, out chapterRec))
		{
			LevelRecord levelRec;
			if (chapterRec.Levels.TryGetValue(CurrentLevel, out levelRec))
			{
				NewStarsLastLevel = Mathf.Max(0, Stars - levelRec.Stars);
				LifetimeStars += Mathf.Max(0, Stars - levelRec.Stars);
				levelRec.Stars = Mathf.Max(levelRec.Stars, Stars);
				levelRec.Completed = levelRec.Completed || (Stars == 2);
			}
			else
			{
				LifetimeStars += Stars;
				levelRec = new LevelRecord(CurrentLevel, Stars, Stars == 2);
				chapterRec.Levels.Add(CurrentLevel, levelRec);
				NewStarsLastLevel = Stars;
			}
			
			ChapterDefinition chapterDef;
			// Chapter completion counts completed level records against TotalLevels. A chapter
			// record created in the branch below starts uncompleted and is first evaluated on a
			// later completion in that chapter.
			if (!chapterRec.Completed && GetChapterDefinition(CurrentChapter, out chapterDef))
			{
				int complete = 0;
				foreach (LevelRecord level in chapterRec.Levels.Values)
					complete += level.Completed ? 1 : 0;
				chapterRec.Completed = (complete >= chapterDef.TotalLevels);
			}
		}
		else
		{
			LifetimeStars += Stars;
			chapterRec = new ChapterRecord(CurrentChapter, false);
			LevelRecord levelRec = new LevelRecord(CurrentLevel, Stars, Stars == 2);
			chapterRec.Levels.Add(CurrentLevel, levelRec);
			ProgressRecord.Add(CurrentChapter, chapterRec);
			NewStarsLastLevel = Stars;
		}
		StarsEarnedLastLevel = Stars;
			
		SaveProgress();
		
		
		Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.COMPLETE_LEVEL);
		
		return true;
	}
	
	/// <summary>
	/// Returns false at the end of the game, and also after loading the next level in the same
	/// chapter. It returns true only at the last level of a chapter that is not the last, and loads
	/// nothing in that case.
	/// </summary>
	public bool LoadNextLevel()
	{
		if (IsCurrentLastInGame())
			return false;
		else if (!IsCurrentLastInChapter())
			LoadLevel(m_CurrentChapter, (m_CurrentLevel + 1));
		else
			return true;
		return false;
	}
	
	/// <summary>
	/// The prefab path comes from the current chapter and level: chapter 2 level 5 gives
	/// "levels/stage2/level2_5". A missing prefab throws after the old level has already been
	/// unloaded.
	/// </summary>
	public void LoadCurrentLevel()
	{	
		UnloadCurrentLevel();

		string filename = "levels/stage" + m_CurrentChapter + "/level" + m_CurrentChapter + "_" + m_CurrentLevel;	

		GameObject levelPrefab = Resources.Load(filename) as GameObject;
		if(levelPrefab == null)
		{
			throw new UnityException("Couldn't load level: '" + filename + "'");
		}
		
		m_LoadedLevel = Instantiate(levelPrefab).GetComponent<LevelTemplate>();
		//Hack to make sure car is at position 0,0
		m_LoadedLevel.transform.position = Vector3.zero;

		switch(GetTypeForChapter(m_CurrentChapter))
		{
			// For these two sceneries, the first active object named "background" is destroyed.
			case SceneryType.CANDY:
			case SceneryType.RETRO:
				GameObject bkg = GameObject.Find("background");
				if(bkg != null)
				{
					Destroy(bkg);
				}
				break;
		}

		// Every path terrain in the scene is rebuilt, but materials are assigned only to those
		// under the loaded level.
		Ferr2DT_PathTerrain[] paths = UnityEngine.Object.FindObjectsOfType<Ferr2DT_PathTerrain>();
		foreach(Ferr2DT_PathTerrain t in paths)
		{
			t.Build(true);
		}

		Ferr2DT_PathTerrain[] levelTerrain = m_LoadedLevel.GetComponentsInChildren<Ferr2DT_PathTerrain>();
		foreach (Ferr2DT_PathTerrain t in levelTerrain)
		{
			t.SetMaterial(GetMaterialForTerrain(m_CurrentChapter, t.gameObject));
		}

		Attempts = 0;
		BannerBonus = false;
		
		Camera.main.transform.position = Vector3.zero;
		
		// Only STANDARD names an environment prefab. Other sceneries leave envName empty and skip
		// this block.
		string envName = string.Empty;
		switch (GetTypeForChapter(m_CurrentChapter))
		{
		case SceneryType.STANDARD: envName = "levels/environmentstandard"; break;
		case SceneryType.FIRE: break;
		case SceneryType.CANDY: break;
		case SceneryType.ICE: break;
		case SceneryType.RETRO: break;
		}
		
		if (!string.IsNullOrEmpty(envName))
		{
			// Requires a CameraExtents child in the level. The environment is placed at its x and
			// y position with its scale.
			Transform cExtent = m_LoadedLevel.transform.FindChild("CameraExtents").transform;

    		GameObject environmentPrefab = Resources.Load(envName) as GameObject;
			m_chapterEnvironment = Instantiate(environmentPrefab);
			m_chapterEnvironment.transform.position = new Vector3(cExtent.position.x, cExtent.position.y, 0.0f);
			m_chapterEnvironment.transform.localScale = cExtent.localScale;
		}

		CameraDriver driver = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraDriver>();
		if (driver != null)
		{
			driver.InitLevel(m_LoadedLevel.gameObject.transform.FindChild("CameraExtents"), m_LoadedLevel.gameObject.transform.FindChild("spawnMarker"));
		}
		
		Globals.Instance.TimeMgr.Init();
		Globals.Instance.StateMgr.SetState(PlayState.BUILDING);
		Globals.Instance.StateMgr.SetPaused(false);
				
		Globals.Instance.BlockMgr.OnLevelLoaded();
		
		Globals.Instance.TutorialMgr.ProcessAction(TutorialAction.START_LEVEL);
		if (Globals.Instance.TutorialMgr.UseBasicTokens())
			Globals.Instance.TutorialMgr.BasicTokens = 10;


		Globals.Instance.AnalyticsMgr.ChangeScreen(this.CurrentChapter + "_" + this.CurrentLevel);
		
		// Is this the first time the player has played this level?
		m_FirstTimeOnLevel = true;
		LevelDefinition def;
		if (GetLevelDefinition(CurrentChapter, CurrentLevel, out def))
		{
			ChapterRecord chapterRec;
			if ( ProgressRecord.TryGetValue(CurrentChapter, out chapterRec) )
			{
				LevelRecord levelRec;
				if (chapterRec.Levels.TryGetValue(CurrentLevel, out levelRec))
				{
					m_FirstTimeOnLevel = false;
				}
			}
		}
		if(CurrentChapter == 2 && CurrentLevel == 1)
		{
			Kochava.FireEvent("LEVEL_LOADED_C2_L1", string.Empty);
		}
		else if(CurrentChapter == 1 && CurrentLevel == 3)
		{
			Kochava.FireEvent("LEVEL_LOADED_C1_L3", string.Empty);
		}
	}
	
	/// <summary>
	/// Destroy is deferred by Unity until the end of the frame. The references are not cleared
	/// here.
	/// </summary>
	public void UnloadCurrentLevel()
	{
		if(m_LoadedLevel != null)
		{
			Debug.Log("Destroying old level");
			Destroy(m_LoadedLevel.gameObject);
		}

		if(m_chapterEnvironment != null)
		{
			Destroy(m_chapterEnvironment.gameObject);
		}
	}
	
	/// <summary>
	/// Sets the chapter and level without checking them. LoadCurrentLevel throws if no prefab
	/// matches.
	/// </summary>
	public void LoadLevel(int chapter, int level)
	{
		m_CurrentLevel = level;
		m_CurrentChapter = chapter;
		LoadCurrentLevel();
	}
	
	/// <summary>
	/// Clears all progress, and resets the flags so that the next BuildDefinitionsFromFile reparses
	/// the bundled resource.
	/// </summary>
	public void ResetProgressDEBUG()
	{
		LifetimeStars = 0;
		ProgressRecord.Clear();
		SaveProgress();

		PlayerPrefs.SetInt("block_defs_available", 0);
		PlayerPrefs.SetInt("level_defs_available", 0);
	}
	
	/// <summary>
	/// Cycles four colours by (chapter + level * 3) % 4. Chapter 1 level 2 gives 7 % 4 = 3, which
	/// is yellow.
	/// </summary>
	public Color StickerColourForLevel(int chapter, int level)
	{
		switch ((chapter + (level * 3)) % 4)
		{
		case 0: return Color.red;
		case 1: return Color.blue;
		case 2: return Color.green;
		case 3: return Color.yellow;
		}
		return Color.white;
	}

	/// <summary>
	/// Objects named foreground or background get the Fgd material for the current chapter's
	/// scenery, and all others get the Lvl material. Unknown scenery falls back to the standard
	/// pair.
	/// </summary>
	Ferr2DT_TerrainMaterial GetMaterialForTerrain(int chapter, GameObject obj)
	{
		switch (GetTypeForChapter(m_CurrentChapter))
		{
		case SceneryType.STANDARD: if (obj.name == "foreground" || obj.name == "background") return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/FgdStandard"); else return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/LvlStandard"); 
		case SceneryType.FIRE:     if (obj.name == "foreground" || obj.name == "background") return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/FgdHell"); else return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/LvlHell"); 
		case SceneryType.CANDY:    if (obj.name == "foreground" || obj.name == "background") return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/FgdCandy"); else return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/LvlCandy"); 
		case SceneryType.ICE:      if (obj.name == "foreground" || obj.name == "background") return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/FgdIce"); else return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/LvlIce"); 
		case SceneryType.RETRO:    if (obj.name == "foreground" || obj.name == "background") return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/FgdRetro"); else return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/LvlRetro"); 
		default:                   if (obj.name == "foreground" || obj.name == "background") return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/FgdStandard"); else return Resources.Load<Ferr2DT_TerrainMaterial>("FerrTerrainMaterials/LvlStandard"); 
		}
	}
	
	public void LogAttempt()
	{
		Attempts++;
	}

	/// <summary>
	/// Undefined chapters report STANDARD.
	/// </summary>
	public SceneryType GetTypeForChapter(int chapter)
	{
		if (m_ChapterDefinitions.ContainsKey(chapter))
			return m_ChapterDefinitions[chapter].Scenery;
		else
			return SceneryType.STANDARD;
	}
	
	/// <summary>
	/// Returns 0 for undefined chapters.
	/// </summary>
	public int GetBonusForChapter(int chapter)
	{
		if (!m_ChapterDefinitions.ContainsKey(chapter))
			return 0;
		else
			return m_ChapterDefinitions[chapter].GoldBonus;
	}
	
	public bool BonusStarAvailable()
	{
		return BonusStarAvailable(CurrentChapter, CurrentLevel);
	}
	
	/// <summary>
	/// True while the level's best stars are below StarsPerLevel. One star gives true, and two give
	/// false.
	/// </summary>
	public bool BonusStarAvailable(int chapter, int level)
	{
		return GetLevelStarsObtained(chapter, level) < StarsPerLevel(chapter);
	}

}
