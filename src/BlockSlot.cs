using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BlockDefinition
{
	public string VisibleName;
	public BlockType Type;
	public BlockCategory Category;
	public int Rarity;
	public int MinChapter							= 0;
	public int MinLevel								= 0;
	public int Quantity;
	public string Description;
	public bool HiddenSticker						= false;

	/// <summary>
	/// Unlocked in any later chapter, or in the same chapter once the current level reaches
	/// MinLevel.
	/// </summary>
	public bool IsAvailable()
	{
		return (MinChapter < Globals.Instance.ProgressMgr.CurrentChapter || (MinChapter == Globals.Instance.ProgressMgr.CurrentChapter && MinLevel <= Globals.Instance.ProgressMgr.CurrentLevel));
	}
}

public class BlockSlot
{
	public delegate void StateChangeHandler();
	public delegate void SlotSpinHandler(List<BlockDefinition> pool, BlockType result);

	public event StateChangeHandler OnStateChange;
	public event SlotSpinHandler OnSlotSpin;

	//
	// Configuration
	//
	private int m_ID									= 0;
	private SlotTier m_Tier;
	private BlockCategory m_Category;
	private BlockType m_Type;
	private bool m_IsMutable							= true;
	private SlotMode m_Mode;
	//
	// Dynamic State
	//
	private int m_CurrentBlocks							= 0;
	private bool m_IsHeld								= false;
	private bool m_Unlocked								= false;
	private bool m_Selected								= false;
	//
	// Internal Data
	//
	private List<BlockDefinition> m_Pool				= new List<BlockDefinition>();
	private int m_TotalBlocks							= 0;
	private LevelDefinition m_CurrentLevel				= null;
	//
	// Accessors
	//
	public int ID
	{
		get { return m_ID; }
	}
	public SlotTier Tier
	{
		get { return m_Tier; }
	}
	public BlockCategory Category
	{
		get { return m_Category; }
	}
	public BlockType Type
	{
		get { return m_Type; }
	}
	public bool IsMutable
	{
		get { return m_IsMutable; }
	}
	public SlotMode Mode
	{
		get { return m_Mode; }
		set
		{
			m_Mode = value;
			if (OnStateChange != null) OnStateChange();
		}
	}
	public int CurrentBlocks
	{
		get { return m_CurrentBlocks; }
		set
		{
			m_CurrentBlocks = value;
			// Emptying the selected slot clears the factory shell so no block can be placed from
			// it.
			if (Selected && CurrentBlocks < 1) BlockFactory.Instance.SetShell(null);
			if (OnStateChange != null) OnStateChange();
		}
	}
	public bool IsHeld
	{
		get { return m_IsHeld; }
		set
		{
			m_IsHeld = value;
			if (OnStateChange != null) OnStateChange();
		}
	}
	public bool Unlocked
	{
		get { return m_Unlocked; }
		set
		{
			m_Unlocked = value;
			if (OnStateChange != null) OnStateChange();
		}
	}
	public bool Selected
	{
		get { return m_Selected; }
		set
		{
			// A slot with no blocks left can never be selected.
			m_Selected = (value && CurrentBlocks > 0);
			if (OnStateChange != null) OnStateChange();
		}
	}

	public void InitContent(LevelDefinition levelDef, int id)
	{
		m_ID = id;

		// IDs 0-2 are bronze helpful, 3-4 bronze fun, 5 silver and 6 or above gold; the category
		// picks which definitions join the pool.
		if (m_ID < 3) { m_Category = BlockCategory.HELPFUL; m_Tier = SlotTier.BRONZE; }	 // Three bronze helpful slots
		else if (m_ID < 5) { m_Category = BlockCategory.FUN; m_Tier = SlotTier.BRONZE; } // Two bronze fun slots
		else if (m_ID < 6) { m_Category = BlockCategory.SILVER; m_Tier = SlotTier.SILVER; } // One silver slot
		else { m_Category = BlockCategory.GOLD; m_Tier = SlotTier.GOLD; }				 // One gold slot

		m_IsHeld = false;
		m_Unlocked	= false;

		// Check if slot is predetermined
		BlockType guaranteedType = BlockType.NONE;
		if (levelDef.Guaranteed.TryGetValue(m_ID, out guaranteedType)) 
		{
			GameObject template = null;
			// A guaranteed type with no template leaves type, mutability and counts as they were
			// before this call.
			if(Globals.Instance.BlockMgr.BlockTemplates.TryGetValue(guaranteedType, out template))
			{
				m_Type = guaranteedType;
				m_IsMutable = false;
				// Rounds Quantity times the level multiplier and never goes below 1, e.g. Quantity
				// 3 with multiplier 0.1 still gives 1 block.
				m_TotalBlocks = Mathf.Max(1,Mathf.RoundToInt(Globals.Instance.BlockMgr.Definitions[Type].Quantity * levelDef.Multiplier));
				if(Globals.Instance.TutorialMgr.ActiveTutorial == TutorialType.HOW_TO_PLAY)
				{
					m_TotalBlocks = 2;
				}
				m_CurrentBlocks = m_TotalBlocks;
			}
			Debug.Log("Guaranteed block slot " + m_ID.ToString() + ": " + Type.ToString());
		}
		else 
		{ 
			// Slot content will be randomized
			m_Type = BlockType.NONE; 
			m_IsMutable = true; 
			m_TotalBlocks = 0;
			m_CurrentBlocks = 0;
		}
		// Build the pool of candidates for this slot
		foreach(BlockDefinition def in Globals.Instance.BlockMgr.Definitions.Values)
		{
			if((def.Category == Category || def.Category == BlockCategory.ALL) && def.IsAvailable())
			{
				m_Pool.Add(def);
			}
		}
		m_CurrentLevel = levelDef;
	}

	public void RefreshContent(ref List<BlockType> existingBlocks)
	{
		// Randomize the type
		if(!IsHeld && IsMutable)
		{
			// Build a weighted pool of candidate types
			List<BlockType> subPool = new List<BlockType>();
			
			// Add from the master pool as long as it is available
			foreach(BlockDefinition def in m_Pool)
			{
				// existingBlocks is shared across all slots refreshed in one pass, so a type
				// already taken by an earlier slot, including NONE, is left out here; if every
				// candidate is taken the slot falls to NONE.
				if(!existingBlocks.Contains(def.Type)) // Do not want duplicate block requests
				{
					// Rarity is the number of copies added, so a definition with Rarity 0 or less
					// never gets picked, and a Rarity 3 kind is three times as likely as a Rarity
					// 1 kind.
					for(int r=0; r<def.Rarity; r++)
					{
						subPool.Add(def.Type);  // The more rare, the less likely, because there are less copies of this BlockType in the subpool		
					}
				}
			}

			if(subPool.Count > 0)
			{
				m_Type = subPool[Random.Range(0,subPool.Count)];
				Debug.Log ("New type for slot " + m_ID.ToString() + ": " + m_Type.ToString());
				float baseTotal = Globals.Instance.BlockMgr.Definitions[Type].Quantity;
				// Draws a total within 20% either side of the definition's Quantity, e.g. 10 gives
				// 8 to 12 before the level multiplier, so the rounded result can land one below or
				// above the band's edge values.
				baseTotal = Random.Range(baseTotal - (baseTotal * 0.2f), baseTotal + (baseTotal * 0.2f)); // Add some random flux
				m_TotalBlocks = Mathf.Max(1,Mathf.RoundToInt(baseTotal * m_CurrentLevel.Multiplier));
				if(OnSlotSpin != null) OnSlotSpin(m_Pool, m_Type);
			}
			else 
			{ 
				m_Type = BlockType.NONE; 
				m_TotalBlocks = 0;
				Debug.LogError ("Unable to populate slot " + ID.ToString() + ": pool is empty");
			}
		}
		// Set after the draw so a guaranteed slot stays fixed only until its first refresh; held
		// slots keep their type but are still restocked and still recorded in existingBlocks.
		m_IsMutable = true;  // We've been refreshed, so regardless of the result, we should treat this as a mutation
		RestockContent();

		// Track the block we received
		existingBlocks.Add(m_Type);

		// Fire event
		if(OnStateChange != null) OnStateChange();
	}
	public void RestockContent()
	{
		// Restock to total blocks
		m_CurrentBlocks = m_TotalBlocks;
		// Fire event
		if(OnStateChange != null) OnStateChange();
	}

	public void Nudge()
	{
		// Only a held slot can be nudged; it raises both the total and the current count so later
		// restocks keep the extra block.
		if(!IsHeld) return;

		m_TotalBlocks++;
		m_CurrentBlocks++;
		if(OnStateChange != null) OnStateChange();
	}

	public void SetGoldenTicket()
	{
		// Drop a golden ticket, immediately useable
		m_Type = BlockType.GOLDEN_TICKET;
		m_TotalBlocks = 1;
		m_CurrentBlocks = 1;

		// Fire event
		if(OnStateChange != null) OnStateChange();
	}

	/// <summary>
	/// Only slots 1 to 4 get a fixed single block; other IDs are left untouched and fire no event.
	/// </summary>
	public void TutorialOverride()
	{
		switch(ID)
		{
		case 1:
			m_Type = BlockType.CRATE;
			break;
		case 2:
			m_Type = BlockType.CRATE;
			break;
		case 3:
			m_Type = BlockType.CRATE;
			break;
		case 4:
			m_Type = BlockType.GIRAFFE;
			break;
		default:
			return;
		}
		m_TotalBlocks = 1;
		m_CurrentBlocks = 1;
		// Fire event
		if(OnStateChange != null) OnStateChange();
	}
}
