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
		public void RecordingRunsFromTravelToDefeatOrMenuPausesWithTheGameAndFeedsTheThumbnail()
		{
			Start();
			Globals.Instance.PlayerPrefab = new GameObject("Player");
			var thumbnail = new GameObject("Thumbnail");
			SpriteRenderer sprite = thumbnail.AddComponent<SpriteRenderer>();
			thumbnail.AddComponent<LastThumbnailSprite>();
			GameStateManager states = Globals.Instance.StateMgr;

			states.SetState(PlayState.TRAVELLING);
			Assert.True(Everyplay.IsRecording());
			Assert.Contains("Analytics: attempt_made {chapter=0, level=0}", Log);
			Run("wait 1.1");
			Assert.Contains("Everyplay: TakeThumbnail", Log);
			states.SetPaused(true);
			states.SetPaused(false);
			Assert.Contains("Everyplay: PauseRecording", Log);
			Assert.Contains("Everyplay: ResumeRecording", Log);
			Assert.Null(sprite.sprite);
			states.SetState(PlayState.DEFEAT);
			Assert.False(Everyplay.IsRecording());
			Assert.NotNull(sprite.sprite);

			states.SetState(PlayState.TRAVELLING);
			states.SetState(PlayState.MENU);
			Assert.False(Everyplay.IsRecording());
			StandIn.EveryplayUser.Upload(1);
			Assert.Contains("Analytics: upload_replay {chapter=0, level=0}", Log);
		}
	}
}
