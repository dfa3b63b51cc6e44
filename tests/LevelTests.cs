/*
 * Checks level loading, block building and the token costs of slot actions through the GameTest
 * base. Each test mixes host commands with direct reads of the managers behind Globals.Instance.
 * Each test calls Start and loads a level, either with the title's Play button or with
 * Play(chapter, level), before any slot command. The slots and costs it checks belong to the level
 * it loaded. The balance is read through Tokens after each action, so each check measures the
 * action just before it.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>J7 to J9: a level loads with its slots, blocks are built from them, slot actions cost tokens.</summary>
	public class LevelTests : GameTest
	{
		static BlockManager Blocks => Globals.Instance.BlockMgr;
		static int Tokens => Globals.Instance.CurrencyMgr.UnlockTokens;

		[Fact]
		public void PlayLoadsTheFirstLevelBuildingWithItsTimerSlotsAndCosts()
		{
			Start();
			Run("tap btnPlay");
			Run("wait 2");
			Assert.Equal(PlayState.BUILDING, Globals.Instance.StateMgr.State);
			Assert.NotNull(Object.FindObjectOfType<LevelTemplate>());
			Assert.Equal(120f, Globals.Instance.TimeMgr.TimeRemaining[PlayState.BUILDING]);
			Assert.Equal(30f, Globals.Instance.TimeMgr.TimeRemaining[PlayState.TRAVELLING]);
			// Chapter 1 level 1 has only slot 1, which the screen shows as disabled with a crate
			// icon, and the bronze unlock costs 5.
			Assert.Equal(new[] { 1 }, Blocks.Slots.Keys);
			string screen = Host.Screen();
			Assert.Contains("txtTimer", screen);
			Assert.Contains("btnSlot1 [disabled] (CrateIcon)", screen);
			Assert.DoesNotContain("btnSlot2", screen);
			Assert.Contains("txtBronzeCost \"5\"", screen);
			// Log lines that contain Xml are dropped before the search for Exception.
			Assert.DoesNotContain("Exception", string.Join("\n", Log.Where(l => !l.Contains("Xml"))));
			// Every level of every chapter definition needs a prefab at levels/stageC/levelC_L,
			// for example levels/stage2/level2_8 for chapter 2 level 8.
			foreach (ChapterDefinition chapter in Globals.Instance.ProgressMgr.m_ChapterDefinitions.Values)
				foreach (int level in chapter.Levels.Keys)
					Assert.NotNull(Resources.Load<GameObject>("levels/stage" + chapter.ID + "/level" + chapter.ID + "_" + level));
		}

		[Fact]
		public void AChosenSlotsBlockIsDraggedIntoTheWorldOrFliesBackWhenItOverlaps()
		{
			Start();
			Run("tap btnPlay");
			Run("wait 2");
			// Before the bronze unlock, choosing slot 1 and touching the world starts no
			// placement.
			Run("tap btnSlot1");
			Run("touch 960 300");
			Assert.False(BlockFactory.Instance.IsPlacing());
			Run("release");

			Run("tap btnLockBronze");
			Run("tap btnSlot1");
			Run("touch 960 300");
			Assert.True(BlockFactory.Instance.IsPlacing());
			Run("drag 960 300 1000 500");
			Run("release");
			Run("wait 0.1");
			Assert.True(Blocks.BlocksPlaced());
			Assert.Equal(1, Blocks.Slots[1].CurrentBlocks);
			Assert.DoesNotContain("btnGo [disabled]", Host.Screen());

			// The second block touches cliffLeft before release, so it flies back: the log records
			// the return, placement ends and the slot count stays 1.
			Run("tap btnSlot1");
			Run("touch 600 300");
			Run("contact Crate(Clone) cliffLeft");
			Run("release");
			Run("wait 1");
			Assert.Contains("returning shell to slot button", Log);
			Assert.False(BlockFactory.Instance.IsPlacing());
			Assert.Equal(1, Blocks.Slots[1].CurrentBlocks);
		}

		[Fact]
		public void SlotActionsSpendTheirCostsAndARefusalSpendsNothing()
		{
			Start();
			// The balance is set to 17 before the level loads, so the costs run 17 - 5 for bronze
			// = 12, - 5 for shuffle = 7 and - 5 for added time = 2.
			PlayerPrefs.SetInt("unlock_tokens_owned", 17);
			Play(2, 1);
			string screen = Host.Screen();
			Assert.Contains("txtShuffleCost \"5\"", screen);
			Assert.DoesNotContain("btnLockSilver", screen);

			Run("tap btnLockBronze");
			Assert.Equal(12, Tokens);
			Assert.Equal(SlotState.OPEN, Blocks.GetSlotState(SlotTier.BRONZE));
			Assert.Contains("txtSilverCost \"10\"", Host.Screen());

			Run("tap btnShuffle");
			Assert.Equal(7, Tokens);
			// Play does not clear Log, so the count of 2 covers every such line since Start.
			Assert.Equal(2, Log.Count(l => l.StartsWith("New type for slot 1:")));

			Run("tap btnSlot1");
			Run("touch 960 300");
			Run("release");
			Run("wait 1");
			Assert.Contains("txtAddTimeCost \"5\"", Host.Screen());
			float before = Globals.Instance.TimeMgr.TimeRemaining[PlayState.BUILDING];
			Run("tap btnAddTime");
			Assert.Equal(2, Tokens);
			Assert.True(Globals.Instance.TimeMgr.TimeRemaining[PlayState.BUILDING] >= before + 9.5f);

			// Silver costs 10 with only 2 left, so the tap is refused: the balance and slot state
			// stay the same, and an analytics line names level 2_1.
			Run("tap btnLockSilver");
			Assert.Equal(2, Tokens);
			Assert.Equal(SlotState.AVAILABLE, Blocks.GetSlotState(SlotTier.SILVER));
			Assert.Contains("Analytics: ran_out_of_tokens {level=2_1}", Log);
		}

		[Fact]
		public void SlotsTakeTheirTierFromTheirNumberAndTheirBlockFromGuaranteesChapterAndRarity()
		{
			Start();
			Play(1, 3);
			// Level 1_3 has slots 1 and 3, both bronze by their number; slot 3 holds 3 giraffes
			// and its button is btnSlot3.
			Assert.Equal(new[] { 1, 3 }, Blocks.Slots.Keys.OrderBy(k => k));
			Assert.Equal((SlotTier.BRONZE, BlockCategory.HELPFUL, BlockType.CRATE), (Blocks.Slots[1].Tier, Blocks.Slots[1].Category, Blocks.Slots[1].Type));
			Assert.Equal((SlotTier.BRONZE, BlockCategory.FUN, BlockType.GIRAFFE, 3), (Blocks.Slots[3].Tier, Blocks.Slots[3].Category, Blocks.Slots[3].Type, Blocks.Slots[3].CurrentBlocks));
			Assert.Equal(new[] { SlotState.AVAILABLE, SlotState.UNAVAILABLE, SlotState.UNAVAILABLE }, new[] { SlotTier.BRONZE, SlotTier.SILVER, SlotTier.GOLD }.Select(Blocks.GetSlotState));
			Assert.Contains("txtName \"Giraffe\"", Host.Screen());
			RectTransform slotButton;
			Assert.True(Object.FindObjectOfType<GamePanelDriver>().GetSlotTransform(BlockType.GIRAFFE, out slotButton));
			Assert.Equal("btnSlot3", slotButton.name);

			LevelDefinition definition;
			Globals.Instance.ProgressMgr.GetCurrentLevelDefintion(out definition);
			// A new slot 4 built from the same definition gets no type once the giraffe is taken.
			var slot = new BlockSlot();
			slot.InitContent(definition, 4);
			var taken = new List<BlockType> { BlockType.GIRAFFE };
			slot.RefreshContent(ref taken);
			Assert.Equal(BlockType.NONE, slot.Type);
			// The level's own slot 3, whose giraffe is taken too, is left with no type and no blocks.
			Blocks.Slots[3].RefreshContent(ref taken);
			Assert.Equal((BlockType.NONE, 0), (Blocks.Slots[3].Type, Blocks.Slots[3].CurrentBlocks));
			// At rarity 0 the slot still gets no type, even though nothing is taken.
			Blocks.Definitions[BlockType.GIRAFFE].Rarity = 0;
			var none = new List<BlockType>();
			slot.RefreshContent(ref none);
			Assert.Equal(BlockType.NONE, slot.Type);

			// The giraffe's availability follows current progress: false in chapter 1 level 2,
			// true once the chapter becomes 2 with the level unchanged.
			Globals.Instance.ProgressMgr.CurrentLevel = 2;
			Assert.False(Blocks.Definitions[BlockType.GIRAFFE].IsAvailable());
			Globals.Instance.ProgressMgr.CurrentChapter = 2;
			Assert.True(Blocks.Definitions[BlockType.GIRAFFE].IsAvailable());
		}

		[Fact]
		public void UnlockCostsRiseByTierAndTheGoldSilverTutorialFreesTheUpperTiers()
		{
			Start();
			SlotTier[] tiers = { SlotTier.BRONZE, SlotTier.SILVER, SlotTier.GOLD };
			Assert.Equal(new[] { 5, 10, 15 }, tiers.Select(t => Globals.Instance.ConfigMgr.CostForAction(ActionType.UNLOCK, t)));

			Play(1, 8);
			// In level 1_8 the silver and gold unlocks fall to 0 and shuffle is off.
			Assert.Equal(new[] { 5, 0, 0 }, tiers.Select(t => Globals.Instance.ConfigMgr.CostForAction(ActionType.UNLOCK, t)));
			Assert.False(Globals.Instance.ConfigMgr.ShuffleAvailable());
			Run("tap btnLockBronze");
			// The newline right after the name means the silver button line carries no disabled
			// mark or icon.
			Assert.Contains("btnLockSilver\n", Host.Screen());
			Run("tap btnLockSilver");
			Assert.Equal(25, Tokens);
			Assert.Equal(SlotState.OPEN, Blocks.GetSlotState(SlotTier.SILVER));
		}
	}
}
