/*
 * Tests that each tutorial is tied to its level, starts at the right moment, advances on the
 * player's actions and stays finished across restarts. Each test starts a fresh game.
 * PlayFromTheMenus opens a level through the chapter and level panels. The checks read instruction
 * text from the screen and state from the TutorialManager.
 */
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>J23: each tutorial starts on its level, follows the actions it waits for, and is kept once done.</summary>
	public class TutorialTests : GameTest
	{
		static TutorialManager Tutorials => Globals.Instance.TutorialMgr;

		/// <summary>Records the levels before this one as won, then opens it through the chapter and level panels.</summary>
		void PlayFromTheMenus(int chapter, int level)
		{
			// For level 1 this records level 0, so the shuffle test marks chapter 2 level 1 as won
			// itself.
			Win(chapter, level - 1, 3);
			Run("tap btnPlay");
			Run("wait 1");
			// The buttons are picked by the chapter and level numbers they show.
			Run("tap btnChapter(Clone) " + chapter);
			Run("tap btnLevel(Clone) " + level);
			Run("wait 2");
		}

		[Fact]
		public void PlayRunsTheHowToPlayTutorialToTheEndOfTheFirstLevel()
		{
			Start();
			// The reset cost is set to 3, but during this tutorial the test expects resets to cost
			// 0 and ConsumeLives to leave the lives unchanged.
			PlayerPrefs.SetInt("reset_cost", 3);
			Run("tap btnPlay");
			Run("wait 2");
			Assert.Contains("txtInstruction \"Welcome! Build a tower so our hero can reach the goal.\"", Host.Screen());
			Assert.Equal(0, Globals.Instance.ConfigMgr.CostForAction(ActionType.RESET));
			int lives = Globals.Instance.CurrencyMgr.Lives;
			Globals.Instance.CurrencyMgr.ConsumeLives();
			Assert.Equal(lives, Globals.Instance.CurrencyMgr.Lives);
			Run("wait 8");
			Assert.Contains("txtInstruction \"Tap the lock to open your block slots.\"", Host.Screen());
			Run("tap btnLockBronze");
			Assert.Contains("txtInstruction \"Drag a block from its slot into the level.\"", Host.Screen());
			// The test issues no drag here, yet expects a block to be placed after 5.5 s.
			Run("wait 5.5");
			Assert.True(Globals.Instance.BlockMgr.BlocksPlaced());
			Assert.Contains("txtInstruction \"Great! Now press Go.\"", Host.Screen());
			Run("tap btnGo");
			Assert.Contains("txtInstruction \"Tap the screen to jump!\"", Host.Screen());
			Run("animate Player(Clone) exit Wave");
			Run("wait 0.5");
			Run("touch 960 1000");
			Run("release");
			Run("wait 0.1");
			Assert.Contains("txtInstruction \"Well done! Now reach the goal.\"", Host.Screen());
			Run("contact Player(Clone) Goal(Clone)");
			Run("animate Player(Clone) enter Celebration");
			Run("animate Player(Clone) exit Celebration");
			// The tutorial panel is gone after the celebration, but the tutorial canvas closes
			// only after Continue returns to the menus.
			Assert.Null(Host.Active("pnlBasicTutorial(Clone)"));
			Run("wait 9");
			Run("tap btnContinue");
			Run("wait 2");
			Assert.Null(Host.Active("CanvasTutorial(Clone)"));
			// Log lines containing "Xml" are left out before checking that no exception was
			// logged.
			Assert.DoesNotContain("Exception", string.Join("\n", Log.Where(l => !l.Contains("Xml"))));
		}

		[Fact]
		public void EachLevelGetsItsTutorialAfterTheNewBlockPopup()
		{
			Start();
			// The expected table maps chapter 1 levels 1 to 8 and chapter 2 levels 1 to 3 to their
			// tutorials.
			Assert.Equal(new[] { TutorialType.HOW_TO_PLAY, TutorialType.FREE_TOKENS, TutorialType.NONE, TutorialType.NONE, TutorialType.NONE, TutorialType.NONE, TutorialType.NONE, TutorialType.GOLD_SILVER_SLOTS },
				Enumerable.Range(1, 8).Select(l => Tutorials.GetTutorialForLevel(1, l)));
			Assert.Equal(new[] { TutorialType.SHUFFLE, TutorialType.MULTI_TOUCH, TutorialType.NONE },
				Enumerable.Range(1, 3).Select(l => Tutorials.GetTutorialForLevel(2, l)));

			PlayFromTheMenus(1, 2);
			Assert.Contains("txtInstruction \"Free bananas are waiting for you in the store!\"", Host.Screen());
			// Tapping the store's free-keys button completes the free-tokens tutorial and closes
			// its panel.
			Run("tap btnStore");
			Run("tap btnFreeKeys");
			Assert.True(Tutorials.IsTutorialComplete(TutorialType.FREE_TOKENS));
			Assert.Null(Host.Active("pnlCurrencyTutorial(Clone)"));

			Restart();
			PlayFromTheMenus(1, 8);
			// On level 8 the gold and silver tutorial waits until the new-block popup is closed.
			Assert.NotNull(Host.Active("pnlNewBlock(Clone)"));
			Assert.Null(Host.Active("pnlGoldSilverTutorial(Clone)"));
			Run("wait 2");
			Run("tap pnlNewBlock(Clone)");
			Run("wait 1");
			Assert.True(Tutorials.IsBlockUnlocked(BlockType.GOLDEN_TICKET));
			Assert.NotNull(Host.Active("pnlGoldSilverTutorial(Clone)"));
			int tokens = Globals.Instance.CurrencyMgr.UnlockTokens;
			// Opening the bronze lock costs 5 tokens and also opens the silver slot.
			Run("tap btnLockBronze");
			Run("wait 2");
			Assert.Equal(tokens - 5, Globals.Instance.CurrencyMgr.UnlockTokens);
			Assert.Equal(SlotState.OPEN, Globals.Instance.BlockMgr.GetSlotState(SlotTier.SILVER));
			Assert.Contains("txtInstruction \"Silver and gold slots hold special blocks.\"", Host.Screen());
			Run("wait 8");
			Assert.True(Tutorials.IsTutorialComplete(TutorialType.GOLD_SILVER_SLOTS));
			Assert.Contains("txtPrompt \"Build!\"", Host.Screen());
		}

		[Fact]
		public void AShuffleEndsTheShuffleTutorialAndLeavingTheLevelClearsIt()
		{
			Start();
			// 20 tokens cover opening the lock and the shuffle.
			PlayerPrefs.SetInt("unlock_tokens_owned", 20);
			Win(2, 1, 3);
			PlayFromTheMenus(2, 1);
			Run("tap btnLockBronze");
			Run("tap btnShuffle");
			Assert.True(Tutorials.IsTutorialComplete(TutorialType.SHUFFLE));
			Assert.Null(Host.Active("pnlShuffleTutorial(Clone)"));
			// Leaving the level removes the tutorial canvas. Level 2 then shows the multi-touch
			// panel, which does not finish by waiting alone.
			Run("tap btnPause");
			Run("tap btnQuit");
			Run("tap btnYes");
			Run("wait 1");
			Assert.Null(Host.Active("CanvasTutorial(Clone)"));
			Run("tap btnLevel(Clone) 2");
			Run("wait 1.5");
			Assert.NotNull(Host.Active("pnlMultitouchTutorial(Clone)"));
			Run("wait 3");
			Assert.False(Tutorials.IsTutorialComplete(TutorialType.MULTI_TOUCH));
		}

		[Fact]
		public void TheMultitouchTutorialEndsAfterASecondFingerAndIsSkippedAfterARestart()
		{
			Start();
			PlayerPrefs.SetInt("unlock_tokens_owned", 20);
			PlayFromTheMenus(2, 2);
			Assert.Contains("txtInstruction \"Hold a block with one finger and touch with a second one.\"", Host.Screen());
			Run("tap btnLockBronze");
			Run("tap btnSlot1");
			Run("touch 960 300");
			// The second finger goes down before the first finger's drag, and lifting it leads to
			// the final step.
			Input.Press(1, new Vector2(1200, 300));
			Run("drag 960 300 1000 400");
			Assert.Contains("Great! Now remove the second finger", Host.Screen());
			Input.Lift(1);
			Run("drag 1000 400 1000 500");
			Assert.Contains("Remember, you can use this any time", Host.Screen());
			Run("release");
			Run("wait 0.5");
			Assert.True(Tutorials.IsTutorialComplete(TutorialType.MULTI_TOUCH));

			// Completion is saved in tutorial.dat, so after Restart level 2 starts no tutorial,
			// while the shuffle tutorial stays unfinished.
			Restart();
			Assert.True(File.Exists(Path.Combine(DataPath, "tutorial.dat")));
			Assert.True(Tutorials.IsTutorialComplete(TutorialType.MULTI_TOUCH));
			Assert.False(Tutorials.IsTutorialComplete(TutorialType.SHUFFLE));
			PlayFromTheMenus(2, 2);
			Assert.Equal(TutorialType.NONE, Tutorials.ActiveTutorial);
			Assert.Null(Host.Active("CanvasTutorial(Clone)"));
		}
	}
}
