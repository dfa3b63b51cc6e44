using UnityEngine;
using System;
using System.Xml;
using System.Collections.Generic;

public class BlockManager : MonoBehaviour
{
	public delegate void RefreshHandler();
	public event RefreshHandler OnRefresh;
	public event RefreshHandler OnRebuild;

	public Dictionary<BlockType, GameObject> BlockTemplates = new Dictionary<BlockType, GameObject>();
	public Dictionary<BlockType, BlockDefinition> Definitions = new Dictionary<BlockType, BlockDefinition>();
	public Dictionary<int, BlockSlot> Slots = new Dictionary<int, BlockSlot>();
	public GameObject ExplosionPrefab;
	private SlotTier CurrentTier;

	private WWW m_ConfigRequest;
	private bool m_AwaitingData = false;
	private bool m_DataReceived = false;
	private bool m_ForceDev = false;

    private string m_DevURL = "https://blocks.example/WonkyTowerBlocksDEV.xml";
    private string m_LiveURL = "https://blocks.example/WonkyTowerBlocks_2_0.xml"; // increment version when xml changes necessitate app update

    private List<GameObject> m_CurrentBlocks = new List<GameObject>();

	void Start()
	{
		BuildDefinitionsFromFile();
		LoadPrefabs();
		RetrieveData();

		Globals.Instance.StateMgr.OnStateChange += OnStateChange;
	}

	void OnDestroy()
	{
		Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
	}

	void BuildDefinitionsFromFile()
	{
		Definitions.Clear();

		if ( PlayerPrefs.GetInt("block_defs_available", 0) != 0 )
		{
			try 
			{
				string path = Application.persistentDataPath;

				if ( !System.IO.File.Exists( System.IO.Path.Combine(path, "blockdefinitions.dat" ) ) )
				{
					System.IO.File.Create(System.IO.Path.Combine(path, "blockdefinitions.dat" )).Close();
				}
				
				using (System.IO.FileStream fs = new System.IO.FileStream( System.IO.Path.Combine(path, "blockdefinitions.dat" ), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Read))
				{
					if ( fs.Length == 0 )
					{
						Debug.Log("Definitions file length 0");
						return;
					}


					Definitions = ReadDefinitions( fs );
					fs.Close();
				}
			}
			catch(Exception e)
			{
				Debug.LogError("Unable to read block definition data: " + e.Message );
				// a corrupt saved copy falls back to the bundled definitions, which are saved again
				PlayerPrefs.SetInt("block_defs_available", 0);
				BuildDefinitionsFromFile();
			}
		}
		else
		{
			TextAsset xml = (TextAsset)Resources.Load("WonkyTowerBlocksDEV", typeof(TextAsset));
			if ( xml != null )
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(new System.IO.StringReader(xml.text));
				XmlNodeList blocks = doc.SelectNodes("//blocks/block");

				foreach( XmlNode block in blocks )
				{
					BlockDefinition def = new BlockDefinition();
					try 
					{
						def.Type		= (BlockType)System.Enum.Parse(typeof(BlockType), block.SelectSingleNode("type").InnerText, true);
						def.Category	= (BlockCategory)System.Enum.Parse(typeof(BlockCategory), block.SelectSingleNode("category").InnerText, true);
						def.Rarity		= int.Parse(block.SelectSingleNode("rarity").InnerText);
						def.MinChapter	= int.Parse(block.SelectSingleNode("min_chapter").InnerText);
						def.MinLevel	= int.Parse(block.SelectSingleNode("min_level").InnerText);
						def.Quantity	= int.Parse(block.SelectSingleNode("quantity").InnerText);
						if ( block.SelectSingleNode("hidden") != null )
						{
							def.HiddenSticker = bool.Parse(block.SelectSingleNode("hidden").InnerText);
						}

						def.VisibleName = def.Type.ToString() + "_name";
						def.Description = def.Type.ToString() + "_description";

					}
					catch (Exception e)
					{
						Debug.LogError("Block definition error: " + e.Message );
						continue;
					}

					Definitions.Add(def.Type,def);
				}//foreach

				SaveDefinitions();
			}//if
		}//else
	}

	private void RetrieveData()
	{
		if ( m_AwaitingData || m_DataReceived )
		{
			return;
		}

		#if DEVELOPMENT_BUILD
		m_ForceDev = true;
		#endif

		m_ConfigRequest = new WWW( m_ForceDev ? m_DevURL : m_LiveURL);
		m_AwaitingData = true;
		InvokeRepeating("PollResponse", 1f, 1f );
	}

	private void PollResponse()
	{		
		if ( m_AwaitingData && m_ConfigRequest.isDone 
			&& !m_DataReceived 
			&& ( Globals.Instance.StateMgr.State == PlayState.MENU 
				|| Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY ) )
		{
			if ( m_ConfigRequest.isDone )
			{
				m_AwaitingData = false;

				//load up the doc
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;

				try
				{						
					doc.LoadXml( m_ConfigRequest.text );
					if ( !m_ForceDev ) // if ForceDev is true then we don't perform this check
					{
						XmlNode buildTypeNode = doc.SelectSingleNode("//live_build" + ConfigManager.PlatformSuffix);

						if ( buildTypeNode != null )
						{
							switch( Globals.GetBuildType( buildTypeNode.InnerText ))
							{
							case BuildType.DEV:
								m_ForceDev = true;
								RetrieveData();
								return;
							case BuildType.LEGACY:
								m_AwaitingData = false;
								m_DataReceived = true;
								CancelInvoke("PollResponse");
								Debug.LogWarning("Legacy version detected, ignoring block data");
								return;
							}
						}
						else
						{
							m_ForceDev = true;
							RetrieveData();
							return;
						}
					}
	
					m_AwaitingData = false;

					int version = int.Parse( doc.SelectSingleNode("//version_number").InnerText );
					PlayerPrefs.SetInt("blocks_version", version );

					Globals.Instance.AnalyticsMgr.XmlReceived("blocks",version);

					Definitions.Clear();

					XmlNodeList blocks = doc.SelectNodes("//blocks/block");
					foreach( XmlNode block in blocks )
					{
						BlockDefinition def = new BlockDefinition();
						def.Type = (BlockType)System.Enum.Parse(typeof(BlockType), block.SelectSingleNode("type").InnerText, true);
						def.Category = (BlockCategory)System.Enum.Parse(typeof(BlockCategory), block.SelectSingleNode("category").InnerText, true);
						def.Rarity = int.Parse(block.SelectSingleNode("rarity").InnerText);
						def.MinChapter = int.Parse(block.SelectSingleNode("min_chapter").InnerText);
						def.MinLevel = int.Parse(block.SelectSingleNode("min_level").InnerText);
						def.Quantity = int.Parse(block.SelectSingleNode("quantity").InnerText);
						if ( block.SelectSingleNode("hidden") != null )
						{
							def.HiddenSticker = bool.Parse(block.SelectSingleNode("hidden").InnerText);
						}
						def.VisibleName = def.Type.ToString() + "_name";
						def.Description = def.Type.ToString() + "_description";

						Definitions.Add(def.Type,def);
					}

					m_DataReceived = true;

					SaveDefinitions();

				}
				catch( Exception )
				{
					Debug.Log("Unable to read block definitions from server");
					BuildDefinitionsFromFile();
				}

				CancelInvoke( "PollResponse" );
			}
		}
	}

	void SaveDefinitions()
	{
		try
		{
			string path = Application.persistentDataPath;

			System.IO.FileStream fs = new System.IO.FileStream( System.IO.Path.Combine(path, "blockdefinitions.dat" ), System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);

			WriteDefinitions( fs );

			fs.Close();

			PlayerPrefs.SetInt("block_defs_available", 1);
		}
		catch(Exception e)
		{
			Debug.LogError("Unable to write block definition data: " + e.Message );
		}
	}

	private Dictionary<BlockType, BlockDefinition> ReadDefinitions( System.IO.Stream stream )
	{
		Dictionary<BlockType, BlockDefinition> definitions = new Dictionary<BlockType, BlockDefinition>();

		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.Load( stream );

		XmlNodeList blocks = doc.SelectNodes("//blocks/block");
		foreach( XmlNode block in blocks )
		{
			BlockDefinition def = new BlockDefinition();
			def.Type = (BlockType)System.Enum.Parse(typeof(BlockType), block.SelectSingleNode("type").InnerText, true);
			def.Category = (BlockCategory)System.Enum.Parse(typeof(BlockCategory), block.SelectSingleNode("category").InnerText, true);
			def.Rarity = int.Parse(block.SelectSingleNode("rarity").InnerText);
			def.MinChapter = int.Parse(block.SelectSingleNode("min_chapter").InnerText);
			def.MinLevel = int.Parse(block.SelectSingleNode("min_level").InnerText);
			def.Quantity = int.Parse(block.SelectSingleNode("quantity").InnerText);
			if ( block.SelectSingleNode("hidden") != null )
			{
				def.HiddenSticker = bool.Parse(block.SelectSingleNode("hidden").InnerText);
			}
			def.VisibleName = def.Type.ToString() + "_name";
			def.Description = def.Type.ToString() + "_description";

			definitions[def.Type] = def;
		}

		return definitions;
	}

	private void WriteDefinitions( System.IO.Stream stream )
	{
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement("blocks");
		doc.AppendChild( root );

		foreach( BlockDefinition def in Definitions.Values )
		{
			XmlElement block = doc.CreateElement("block");
			AddValue( block, "type", def.Type.ToString() );
			AddValue( block, "category", def.Category.ToString() );
			AddValue( block, "rarity", def.Rarity.ToString() );
			AddValue( block, "min_chapter", def.MinChapter.ToString() );
			AddValue( block, "min_level", def.MinLevel.ToString() );
			AddValue( block, "quantity", def.Quantity.ToString() );
			AddValue( block, "hidden", def.HiddenSticker.ToString() );
			root.AppendChild( block );
		}

		stream.SetLength( 0 );
		doc.Save( stream );
	}

	private static void AddValue( XmlElement parent, string name, string value )
	{
		XmlElement element = parent.OwnerDocument.CreateElement( name );
		element.InnerText = value;
		parent.AppendChild( element );
	}

	void LoadPrefabs()
	{
		BlockTemplates.Clear();

		GameObject[] prefabs = Resources.LoadAll<GameObject>("Prefabs/Block Prefabs" );

		foreach( GameObject prefab in prefabs )
		{
			BlockDriver driver = prefab.GetComponent<BlockDriver>();
			if ( driver != null )
			{
				try 
				{
					BlockTemplates.Add( driver.Type, prefab );
				}
				catch 
				{
					Debug.LogWarning ("Trying to add multiple blocks with the same type: " + driver.Type.ToString());
					Debug.LogWarning(prefab.name );
				}

			}
		}
	}

	private void OnStateChange( PlayState prevState, PlayState nextState )
	{
		if ( nextState == PlayState.BUILDING )
		{
			BlockFactory.Instance.SetShell( null );
		}
		else if ( nextState == PlayState.COMPLETION || nextState == PlayState.DEFEAT )
		{
			int quantity = Mathf.CeilToInt( m_CurrentBlocks.Count * 0.33f );

			for( int i = 0; i < quantity; ++i )
			{
				int index = i*3;

				GameObject objExplosion = Instantiate(ExplosionPrefab, m_CurrentBlocks[index].transform.position, Quaternion.identity);
				LeanTween.delayedCall(2f,()=>{Destroy(objExplosion);});
			}
		}
		else if ( nextState == PlayState.MENU )
		{
			Reset();
		}
	}

	public void ResetBlocks()
	{
		DestroyBlocks();

		foreach( BlockSlot slot in Slots.Values )
		{
			slot.RestockContent();
		}

		if ( OnRefresh != null )
		{
			OnRefresh();
		}
	}

	public void ReturnBlock( GameObject block )
	{
		if ( block == null )
		{
			return;
		}

		if ( m_CurrentBlocks.Contains( block ))
		{
			m_CurrentBlocks.Remove( block );
		}

		BlockDriver driver = block.GetComponentInChildren<BlockDriver>();
		if ( driver != null )
		{
			foreach( BlockSlot slot in Slots.Values )
			{
				if ( slot.Type == driver.Type )
				{
					slot.CurrentBlocks++;
					if ( OnRefresh != null )
					{
						OnRefresh();
					}
					return;
				}
			}
		}
	}

	public void OnLevelLoaded()
	{
		Slots.Clear();

		LevelDefinition level;

		if ( !Globals.Instance.ProgressMgr.GetCurrentLevelDefintion(out level))
		{
			return;
		}

		for( int n=1; n<=6; ++n )
		{
			if ( level.SlotLocks[n] )
			{
				continue;
			}

			BlockSlot slot = new BlockSlot();
			slot.InitContent(level,n);
			Slots.Add(n,slot );
		}

		CurrentTier = SlotTier.BRONZE;
		RefreshSlots();

		if ( OnRefresh != null )
		{
			OnRefresh();
		}
	}

	public void RefreshSlots()
	{
		BlockFactory.Instance.SetShell(null);
		DestroyBlocks();

		List<BlockType> inUse = new List<BlockType>();
		foreach( BlockSlot slot in Slots.Values )
		{
			if ( slot.IsHeld )
			{
				inUse.Add( slot.Type );
			}

			if ( slot.Selected )
			{
				slot.Selected = false;
			}
		}

		foreach( BlockSlot slot in Slots.Values )
		{
			slot.RefreshContent( ref inUse );
		}

		if ( OnRefresh != null )
		{
			OnRefresh();
		}
	}

	public void UnlockSlots( SlotTier tier )
	{
		foreach( BlockSlot slot in Slots.Values )
		{
			if ((slot.Tier != tier && tier != SlotTier.ALL) || slot.Unlocked )
			{
				continue;
			}
			
			slot.Unlocked = true;
		}

		if ( CurrentTier == tier )
		{
			CurrentTier++;
		}

		if ( OnRefresh != null )
		{
			OnRefresh();
		}
	}

	public void InitSlots( SlotTier tier )
	{
		List<BlockType> keepList = new List<BlockType>();
		foreach( BlockSlot slot in Slots.Values )
		{
			if ( !slot.IsMutable )
			{
				keepList.Add(slot.Type);
			}
		}

		foreach( BlockSlot slot in Slots.Values )
		{
			if ((slot.Tier != tier && tier != SlotTier.ALL) || slot.Unlocked )
			{
				continue;
			}
			
			slot.RefreshContent( ref keepList );
		}

		if ( OnRefresh != null )
		{
			OnRefresh();
		}
	}

	public SlotState GetSlotState( SlotTier tier )
	{
		if ( tier == SlotTier.ALL )
		{
			return SlotState.AVAILABLE;
		}
		bool present = false;
		SlotState state = SlotState.AVAILABLE;

		foreach( BlockSlot slot in Slots.Values )
		{
			if ( slot.Tier == tier )
			{
				present = true;
				break;
			}
		}

		if ( !present )
		{
			state = SlotState.UNAVAILABLE;
		}
		else if ( tier < CurrentTier )
		{
			state = SlotState.OPEN;
		}
		else if ( tier == CurrentTier )
		{
			state = SlotState.AVAILABLE;
		}
		else
		{
			state = SlotState.LOCKED;
		}

		return state;
	}

	public void SetSlotMode( SlotMode mode )
	{
		foreach( BlockSlot slot in Slots.Values )
		{
			slot.Mode = mode;
		}
	}

	public bool BlocksPlaced()
	{
		return m_CurrentBlocks.Count > 0;
	}

	public void RegisterBlock( GameObject block )
	{
		m_CurrentBlocks.Add(block);
	}

	public void Reset()
	{
		DestroyBlocks();
		
		if ( OnRefresh != null )
		{
			OnRefresh();
		}
	}

	public void DestroyBlocks()
	{
		foreach( GameObject block in m_CurrentBlocks )
		{
			Destroy(block);
		}
		
		m_CurrentBlocks.Clear();
	}

	public int GetCostForUnlock( SlotTier tier )
	{
		switch( tier )
		{
		case SlotTier.BRONZE: return 1;
		case SlotTier.SILVER: return Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.GOLD_SILVER_SLOTS ? 0 : 2;
		case SlotTier.GOLD: return Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.GOLD_SILVER_SLOTS ? 0 : 3;
		}
		return 0;
	}

	public int GetCostForNudge( SlotTier tier )
	{
		switch( tier )
		{
		case SlotTier.BRONZE: return 1;
		case SlotTier.SILVER: return 3;
		case SlotTier.GOLD: return 5;
		}
		return 0;
	}

	public int GetTicketBonus( SlotTier tier )
	{
		switch( tier )
		{
		case SlotTier.BRONZE: return 2;
		case SlotTier.SILVER: return 3;
		case SlotTier.GOLD: return 5;
		}
		return 1;
	}

	public int GetTicketChance( SlotTier tier )
	{
		switch( tier )
		{
		case SlotTier.BRONZE: return 33;
		case SlotTier.SILVER: return 33;
		case SlotTier.GOLD: return 33;
		}
		return 0;
	}

	public SlotTier GetCurrentTicketTier()
	{
		foreach( BlockSlot slot in Slots.Values )
		{
			if ( slot.Type == BlockType.GOLDEN_TICKET )
			{
				return slot.Tier;
			}
		}

		return SlotTier.ALL;
	}

	public int GetCurrentBonus()
	{
		foreach( BlockSlot slot in Slots.Values )
		{
			if ( slot.Type == BlockType.GOLDEN_TICKET )
			{
				return GetTicketBonus(slot.Tier);
			}
		}

		return 1;
	}

	public Color GetTierColourForBlock( BlockType type )
	{
		switch( Globals.Instance.BlockMgr.Definitions[type].Category )
		{
		case BlockCategory.GOLD:	return new Color(1f,0.85f,0f);
		case BlockCategory.SILVER:	return new Color(0.93f,0.93f,0.93f);
		default:					return new Color(0.63f,0.27f,0f);
		}
	}
}
