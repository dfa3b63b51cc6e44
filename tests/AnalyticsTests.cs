/*
 * Drives the game through the test host and checks analytics and replay recording by the lines
 * they log and what the screen shows. The first test posts two on-screen log messages and ages
 * them one at a time by reflection. It checks that the box drops each message in turn and, once it
 * is empty, hides its image and stops its repeated update. The second test starts a level with Go
 * and follows the recording: its indicator, a thumbnail taken about a second in, pause and resume
 * with the game, and its end at defeat or on quitting to the menu.
 */
using System;
using System.Collections;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>J21 (analytics and the on-screen log) and J22 (replay recording through Everyplay).</summary>
	public class AnalyticsTests : GameTest
	{
		/// <summary>
		/// Reads a private instance field by name, so the test can reach the driver's message list
		/// and date its entries back.
		/// </summary>
		static object Field(object target, string name) =>
			target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

		[Fact]
		public void EventsReachTheAnalyticsStandInsAndTheLogShowsEachMessageUntilItIs20SecondsOld()
		{
			Start();
			Assert.Contains("GoogleAnalytics: screen title_screen", Log);
			Globals.Instance.StateMgr.SetState(PlayState.MENU);
			Assert.Contains("Analytics: switch_state {prevState=NONE, nextState=MENU}", Log);
			Assert.Contains("GoogleAnalytics: event 0_0/switch_state/NONE->MENU=1", Log);

			CanvasGameDriver canvas = CanvasGameDriver.Current;
			IList messages = (IList)Field(canvas, "m_Log");
			CanvasGameDriver.WonkyLog("first");
			Run("wait 25");
			CanvasGameDriver.WonkyLog("second");
			Run("wait 1");
			Assert.NotNull(Host.Active("imgLog"));
			Assert.Contains("GUI box \"- first / - second\"", Host.Screen());

			// UpdateWonkyLog reads the wall clock, which game time does not move: each message is dated back
			// past 20 seconds in turn, as if that real time had passed.
			void Age(int i) => messages[i].GetType().GetField("TimeStamp").SetValue(messages[i], DateTime.Now.AddSeconds(-21));
			Age(0);
			Run("wait 1");
			Assert.Contains("GUI box \"- second\"", Host.Screen());
			Age(0);
			Run("wait 1");
			Assert.Null(Host.Active("imgLog"));
			Assert.DoesNotContain("GUI box", Host.Screen());
			Assert.False(canvas.IsInvoking("UpdateWonkyLog"));
		}

		[Fact]
		public void RecordingRunsFromGoToDefeatOrMenuWithItsIndicatorPausesWithTheGameAndFeedsTheThumbnail()
		{
			Start();
			Run("tap btnPlay");
			Run("wait 2");
			PlaceBlock();
			Assert.Null(Host.Active("imgRecording"));
			SpriteRenderer thumbnail = UnityEngine.Object.FindObjectOfType<LastThumbnailSprite>().GetComponent<SpriteRenderer>();

			Run("tap btnGo");
			Assert.True(Everyplay.IsRecording());
			Assert.NotNull(Host.Active("imgRecording"));
			Assert.Contains("Analytics: attempt_made {chapter=1, level=1}", Log);
			// The thumbnail comes between 0.9 and 1.1 seconds after Go.
			Run("wait 0.9");
			Assert.DoesNotContain("Everyplay: TakeThumbnail", Log);
			Run("wait 0.2");
			Assert.Contains("Everyplay: TakeThumbnail", Log);
			Run("tap btnPause");
			Run("tap btnResume");
			Assert.Contains("Everyplay: PauseRecording", Log);
			Assert.Contains("Everyplay: ResumeRecording", Log);
			// The thumbnail sprite stays empty while the recording runs and is filled once defeat
			// ends it.
			Assert.Null(thumbnail.sprite);
			Run("wait 30");
			Assert.Equal(PlayState.DEFEAT, Globals.Instance.StateMgr.State);
			Assert.False(Everyplay.IsRecording());
			Assert.Null(Host.Active("imgRecording"));
			Assert.NotNull(thumbnail.sprite);
			StandIn.EveryplayUser.Upload(1);
			Assert.Contains("Analytics: upload_replay {chapter=1, level=1}", Log);

			Run("wait 7");
			Run("tap btnRewind");
			Run("wait 3");
			Run("tap btnGo");
			Assert.NotNull(Host.Active("imgRecording"));
			Run("tap btnPause");
			// Quitting through the pause panel's confirmation also ends the recording.
			Run("tap btnQuit");
			Run("tap btnYes");
			Run("wait 2");
			Assert.Equal(PlayState.MENU, Globals.Instance.StateMgr.State);
			Assert.False(Everyplay.IsRecording());
		}
	}
}
