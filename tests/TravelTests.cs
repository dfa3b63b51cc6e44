/*
 * Tests the travel phase and what follows it: the player spawning, walking and jumping, victory
 * through the celebration animation, defeat, the reset panel, pause, the camera, the two phase
 * clocks, star progress and token rewards. Each test starts a fresh game through the GameTest
 * helpers and drives it with scripted Run commands. The static shortcuts below read the Globals
 * managers. StartTravelling and StartLevel3 bring the game to the travel phase, or to a level
 * whose camera can pan.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>J10 to J14: go and travel, victory, defeat and the reset panel, pause, camera.</summary>
	public class TravelTests : GameTest
	{
		static PlayState State => Globals.Instance.StateMgr.State;
		static ProgressManager Progress => Globals.Instance.ProgressMgr;
		static CurrencyManager Currency => Globals.Instance.CurrencyMgr;
		/// <summary>
		/// Each shortcut is looked up again on every access, so it follows a restarted game. Player
		/// is null once nothing carries the tag, and the pause test relies on that after quitting.
		/// </summary>
		static GameObject Player => GameObject.FindGameObjectWithTag("Player");
		static Rigidbody2D Body => Player.GetComponent<Rigidbody2D>();
		static float TravelTime => Globals.Instance.TimeMgr.TimeRemaining[PlayState.TRAVELLING];

		/// <summary>From a fresh start: the first level, a block placed and the how-to-play crate landed, Go.</summary>
		void StartTravelling()
		{
			Start();
			Run("tap btnPlay");
			Run("wait 2");
			// Go is tapped only after a block is placed and has had 5 s to land.
			PlaceBlock();
			Run("wait 5");
			Run("tap btnGo");
		}

		/// <summary>From a fresh start: chapter 1 level 3, whose new-block popup is closed, which lets the camera pan.</summary>
		void StartLevel3(bool restart = false)
		{
			// The restart option lets the camera test open level 3 after it has already started
			// one game.
			if (restart) Restart(); else Start();
			Play(1, 3);
			Run("wait 1");
			Run("tap pnlNewBlock(Clone)");
			Run("wait 1.5");
		}

		[Fact]
		public void GoSpawnsThePlayerWhoWalksAfterWavingJumpsOnATapAndRunsOutOfTime()
		{
			StartTravelling();
			Assert.Equal(PlayState.TRAVELLING, State);
			Assert.Equal(GameObject.FindWithTag("Spawn").transform.position, Player.transform.position);
			Run("wait 1");
			// The player waves first, so after one second its horizontal velocity is still 0.
			Assert.Equal(0f, Body.velocity.x);

			// Ending the Wave state starts the walk. Half a second later the test expects full
			// speed, to two decimals.
			Run("animate Player(Clone) exit Wave");
			Run("wait 0.5");
			Assert.Equal(PlayerDriver.MAX_PLAYER_SPEED, Body.velocity.x, 2);
			// A touch followed by a release is a tap. Touching high on the screen is expected to
			// make the player jump.
			Run("touch 960 1000");
			Run("release");
			Run("wait 0.1");
			Assert.True(Body.velocity.y > 10f);
			// About 1.6 s of waits have passed since Go, so the 30 s travel clock should read near
			// 28.4.
			Assert.InRange(TravelTime, 27f, 29f);
			// Resetting the level during travel clears the blocks and starts travel again.
			Object.FindObjectOfType<GamePanelDriver>().OnResetLevel();
			Run("wait 0.1");
			Assert.Equal((PlayState.TRAVELLING, 30f, true, false), (State, TravelTime, Globals.Instance.TimeMgr.TimerRunning, Globals.Instance.BlockMgr.BlocksPlaced()));
			Assert.Equal(GameObject.FindWithTag("Spawn").transform.position, Player.transform.position);

			// Waiting 31 s exceeds the 30 s clock and ends in DEFEAT. On this first level the test
			// expects no life to be taken.
			int lives = Currency.Lives;
			Run("wait 31");
			Assert.Equal(PlayState.DEFEAT, State);
			Assert.Equal(lives, Currency.Lives);
		}

		[Fact]
		public void TheGoalLeadsThroughTheCelebrationToARecordedVictoryAndItsRewardThenTheNextLevel()
		{
			StartLevel3();
			PlaceBlock();
			Run("tap btnGo");
			Run("animate Player(Clone) exit Wave");
			Run("contact Player(Clone) Star(Clone)");
			Run("contact Player(Clone) Goal(Clone)");
			// Touching the goal stops the clock, sets Won and disables the Go button before any
			// state change.
			Assert.False(Globals.Instance.TimeMgr.TimerRunning);
			Assert.True(Player.GetComponent<Animator>().GetBool("Won"));
			Assert.False(Object.FindObjectOfType<GamePanelDriver>().TravelButton.interactable);
			Run("animate Player(Clone) enter Celebration");
			// The state is expected to stay TRAVELLING through the celebration and to become
			// COMPLETION only when the celebration exits.
			Assert.Equal(PlayState.TRAVELLING, State);
			Run("animate Player(Clone) exit Celebration");
			Assert.Equal(PlayState.COMPLETION, State);
			Assert.Equal((2, 2), (Progress.GetLevelStarsObtained(1, 3), Progress.LifetimeStars));

			// The starting balance and the base reward are read before the reward screen so that
			// the later sums can be checked.
			int tokens = Currency.UnlockTokens, baseTokens = Progress.GetBaseTokensForLevel();
			Run("wait 9");
			Assert.Contains("txtReward \"" + baseTokens * 2 + "\"", Host.Screen());
			// The test expects the advert to double the reward shown (baseTokens × 2), so Collect
			// adds baseTokens × 4.
			Run("tap btnAdvert");
			Run("wait 2.5");
			Run("tap btnCollect");
			Assert.Equal(tokens + baseTokens * 4, Currency.UnlockTokens);
			Run("wait 4");
			Assert.Contains("txtMultiplier \"x4\"", Host.Screen());
			Run("tap btnContinue");
			Run("wait 2");
			Run("tap btnLevel(Clone) 4");
			Run("wait 2");
			Assert.Equal((PlayState.BUILDING, 4), (State, Progress.CurrentLevel));

			// After Restart the stars, the level state and the saved unlock_tokens_owned must
			// persist. GetStateForLevel is called with the level first and then the chapter.
			Restart();
			Assert.Equal(2, Progress.GetLevelStarsObtained(1, 3));
			Assert.Equal(ProgressState.COMPLETE, Progress.GetStateForLevel(3, 1));
			Assert.Equal(tokens + baseTokens * 4, PlayerPrefs.GetInt("unlock_tokens_owned"));
		}

		[Fact]
		public void TheResetPanelRewindsRebuildsAbandonsAndQuits()
		{
			StartLevel3();
			PlaceBlock();
			Run("tap btnGo");
			int lives = Currency.Lives;
			// 37 s is more than the 30 s travel clock, which leaves time for the reset panel to
			// appear.
			Run("wait 37");
			Assert.Contains("btnRewind", Host.Screen());
			// Rewind goes back to building with the blocks kept and a life held in reserve.
			Run("tap btnRewind");
			Assert.Equal(PlayState.BUILDING, State);
			Assert.True(Globals.Instance.BlockMgr.BlocksPlaced());
			Assert.True(Currency.LifeReserved);

			Run("wait 3");
			Run("tap btnGo");
			Run("wait 37");
			// The second timeout takes one life and clears the reservation.
			Assert.Equal((lives - 1, false), (Currency.Lives, Currency.LifeReserved));
			// Rebuild clears the blocks and refills the build clock to its limit.
			Run("tap btnRebuild");
			Assert.Equal(PlayState.BUILDING, State);
			Assert.False(Globals.Instance.BlockMgr.BlocksPlaced());
			Assert.Equal(Globals.Instance.TimeMgr.TimeLimit[PlayState.BUILDING], Globals.Instance.TimeMgr.TimeRemaining[PlayState.BUILDING]);

			Run("wait 3");
			Run("tap btnReset");
			Assert.True(Globals.Instance.StateMgr.Paused);
			Assert.Contains("txtAbandonWarning", Host.Screen());
			// Abandon from the pause warning costs a further life, for two in all.
			Run("tap btnAbandon");
			Assert.Equal(lives - 2, Currency.Lives);
			Run("tap btnQuit");
			Run("wait 2");
			Assert.Equal(PlayState.MENU, State);
			Assert.Contains("pnlLevel(Clone)", Host.Screen());
			Assert.False(Currency.LifeReserved);
		}

		[Fact]
		public void PauseFreezesTheClockAndThePlayerAndQuitAsksFirst()
		{
			StartTravelling();
			Run("animate Player(Clone) exit Wave");
			Run("tap btnPause");
			// The remaining time is captured right after pausing. The next asserts expect physics
			// and animation to be frozen and the clock not to move over 5 s.
			float left = TravelTime;
			Assert.True(Body.isKinematic);
			Assert.Equal(0f, Player.GetComponent<Animator>().speed);
			Run("wait 5");
			Assert.Equal(left, TravelTime);

			Run("tap btnSettings");
			Assert.Contains("pnlSettings(Clone)", Host.Screen());
			Run("tap btnClose");
			// Resuming restores the body's dynamics and the slot panel, and the clock then runs
			// again.
			Run("tap btnPause");
			Run("tap btnResume");
			Assert.False(Body.isKinematic);
			Assert.NotNull(Host.Active("pnlSlots"));
			Run("wait 2");
			Assert.True(TravelTime < left);

			Run("tap btnPause");
			// Quit asks for confirmation. No dismisses the prompt, and Yes leaves to the menu,
			// where the player object is gone.
			Run("tap btnQuit");
			Assert.Contains("btnYes", Host.Screen());
			Run("tap btnNo");
			Assert.DoesNotContain("btnYes", Host.Screen());
			Run("tap btnQuit");
			Run("tap btnYes");
			Run("wait 2");
			Assert.Equal(PlayState.MENU, State);
			Assert.Null(Player);
		}

		[Fact]
		public void TheCameraFitsTheLevelPansZoomsOntoABlockBeingPlacedFollowsThePlayerAndShakes()
		{
			// The first level of a run, straight from the title's Play: it pans and has its skybox.
			Start();
			Run("tap btnPlay");
			Run("wait 3");
			Camera camera = Camera.main;
			float x = camera.transform.position.x;
			// Dragging right moves the camera left, so the level follows the finger.
			Run("drag 960 540 1160 540");
			Run("release");
			Assert.True(camera.transform.position.x < x);
			Assert.NotNull(Host.Active("CanvasSkybox(Clone)"));

			StartLevel3(restart: true);
			camera = Camera.main;
			// Level 3 opens at orthographic size 10.
			Assert.Equal(10f, camera.orthographicSize);
			x = camera.transform.position.x;
			Run("touch 960 540");
			Run("drag 960 540 1160 540");
			Run("release");
			Assert.True(camera.transform.position.x < x);
			// Two fingers start 120 px apart and the second moves until they are 300 px apart.
			// Spreading them is expected to zoom in from 10 to 8.2.
			Input.Press(0, new Vector2(900, 540));
			Input.Press(1, new Vector2(1020, 540));
			Run("wait 0.1");
			Input.Move(1, new Vector2(1200, 540));
			Run("wait 0.1");
			Input.Lift(0);
			Input.Lift(1);
			Run("wait 0.1");
			float size = camera.orthographicSize;
			Assert.Equal(8.2f, size, 2);

			// Holding a block from slot 1 in a drag for 6 s is expected to zoom the camera to size
			// 5. Releasing it returns to the pinched size within 1.5 s.
			Run("tap btnLockBronze");
			Run("tap btnSlot1");
			Run("touch 960 300");
			Run("drag 960 300 1000 500");
			Run("wait 6");
			Assert.Equal(5f, camera.orthographicSize, 2);
			Run("release");
			Run("wait 1.5");
			Assert.Equal(size, camera.orthographicSize, 2);
			// After zooming to the block and back, a pan moves the camera by the drag once, and a shake
			// whose duration is no multiple of its 0.05 s step ends.
			x = camera.transform.position.x;
			Run("touch 960 540");
			Run("drag 960 540 860 540");
			Run("release");
			// An orthographic camera shows 2 × size world units over Screen.height pixels. A 100
			// px drag left therefore moves it right by 100 × 2 × 8.2 / height, which is about 1.52
			// units for a 1080-pixel screen.
			Assert.Equal(x + 100 * 2 * size / Screen.height, camera.transform.position.x, 1);
			float y = camera.transform.position.y;
			// After one second the shake is expected to be over and y restored to two decimals.
			camera.GetComponent<CameraDriver>().Shake(1f, 0.32f);
			Run("wait 1");
			Assert.Equal(y, camera.transform.position.y, 2);

			Run("tap btnGo");
			// The player is moved to the right, and the camera is expected to follow it along x. A
			// falling velocity then moves the camera off y = 0.
			Player.transform.position = new Vector3(15, -5, 0);
			x = camera.transform.position.x;
			Run("wait 1");
			Assert.True(camera.transform.position.x > x);
			Body.velocity = new Vector2(0, -10);
			Run("wait 0.1");
			Assert.NotEqual(0f, camera.transform.position.y, 2);
		}

		[Fact]
		public void TheBuildClockRunsFromTheFirstBlockAndItsEndStartsTheTravelClock()
		{
			Start();
			Play(1, 2);
			GameTimeManager time = Globals.Instance.TimeMgr;
			Run("wait 5");
			// The build clock is expected to stay at its limit until the first block is placed,
			// and to run from then on.
			Assert.False(time.TimerRunning);
			Assert.Equal(time.TimeLimit[PlayState.BUILDING], time.TimeRemaining[PlayState.BUILDING]);
			PlaceBlock();
			Assert.True(time.TimerRunning);
			// Letting the build clock run out, with 2 s to spare, starts travel automatically. The
			// player spawns and the travel clock is already below its limit.
			Run("wait " + (time.TimeLimit[PlayState.BUILDING] + 2));
			Assert.Equal(PlayState.TRAVELLING, State);
			Assert.NotNull(Player);
			Assert.True(time.TimerRunning);
			Assert.True(TravelTime < time.TimeLimit[PlayState.TRAVELLING]);

			// The expected 4 and 7 fit each phase being rounded up: the travelling phase's 3.5
			// gives 4, and 3 + 4 gives 7 in total.
			time.TimeRemaining[PlayState.BUILDING] = 2.5f;
			time.TimeRemaining[PlayState.TRAVELLING] = 3.5f;
			Assert.Equal((4, 7), (time.ActiveTimeRemaining, time.TotalTimeRemaining));
			// Seconds are zero-padded: 65 gives "1:05". For 3725, which is 62 minutes and 5
			// seconds, the expected "2:05" drops the whole hour.
			Assert.Equal(new[] { "1:15", "1:05", "2:05" }, new[] { 75, 65, 3725 }.Select(time.GetTimeString));
		}

		[Fact]
		public void ALevelKeepsItsBestStarsCompletesOnTwoAndOpensTheNextOnOne()
		{
			Start();
			Progress.CurrentChapter = 1;
			Progress.CurrentLevel = 1;
			// One star is expected to open level 2 and leave the bonus star available, but not to
			// mark level 1 complete.
			Progress.SetCurrentLevelComplete(1);
			Assert.Equal((1, 1, false), (Progress.LifetimeStars, Progress.NewStarsLastLevel, Progress.GetStateForLevel(1, 1) == ProgressState.COMPLETE));
			Assert.Equal(ProgressState.AVAILABLE, Progress.GetStateForLevel(2, 1));
			Assert.True(Progress.BonusStarAvailable());

			// Only the best result counts. Going from 1 to 2 stars adds one, and the later 1 adds
			// nothing, so NewStarsLastLevel is 0.
			Progress.SetCurrentLevelComplete(2);
			Progress.SetCurrentLevelComplete(1);
			Assert.Equal((2, 0, 2), (Progress.LifetimeStars, Progress.NewStarsLastLevel, Progress.GetLevelStarsObtained(1)));
			Assert.Equal(ProgressState.COMPLETE, Progress.GetStateForLevel(1, 1));
			Assert.False(Progress.BonusStarAvailable());
			// Level 3 stays locked while level 2 is unfinished.
			Assert.Equal(ProgressState.LOCKED, Progress.GetStateForLevel(3, 1));

			// Completing every remaining level of chapter 1 with two stars marks the chapter
			// complete.
			for (Progress.CurrentLevel = 2; Progress.CurrentLevel <= Progress.LevelsInChapter(1); ++Progress.CurrentLevel)
				Progress.SetCurrentLevelComplete(2);
			Assert.Equal(ProgressState.COMPLETE, Progress.GetStateForChapter(1));
		}

		[Fact]
		public void TheTokenRewardIsTheLevelsGoldTimesTicketStarsAndBannerMultipliers()
		{
			Start();
			LevelDefinition level;
			Progress.GetLevelDefinition(1, 3, out level);
			// Level 1 of chapter 1 is expected to give no tokens. Elsewhere one star gives the
			// level's gold and two stars double it.
			Assert.Equal(0, Progress.GetTokensForLevel(1, 1, 2, true));
			Assert.Equal(level.Tokens, Progress.GetTokensForLevel(1, 3, 1, true));
			Assert.Equal(level.Tokens * 2, Progress.GetTokensForLevel(1, 3, 2, true));
			Progress.BannerBonus = true;
			// The banner bonus is expected to triple the two-star reward. It is then turned off so
			// that the calls that follow are unaffected.
			Assert.Equal(level.Tokens * 6, Progress.GetTokensForLevel(1, 3, 2, true));
			Progress.BannerBonus = false;

			Play(1, 8);
			// The test expects the golden ticket in level 8's silver slot to give a multiplier of
			// 3, doubled for two stars.
			Assert.Equal(SlotTier.SILVER, Globals.Instance.BlockMgr.Slots.Values.Single(slot => slot.Type == BlockType.GOLDEN_TICKET).Tier);
			Assert.Equal(3 * 2, Progress.GetMultiplier(1, 8, 2));
		}
	}
}
