using System;
using System.Collections.Generic;
using System.IO;
using Example;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Each test gets a fresh engine and its own data folder, starts the scene as the host does and
	/// keeps the log.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		protected readonly List<string> Log = new List<string>();

		protected GameTest()
		{
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
			// Downloads go to a closed loopback port unless a test serves them itself.
			Environment.SetEnvironmentVariable("UNITY_WWW_BASE", "http://127.0.0.1:9");
			Engine.Reset();
			Engine.Logged += Record;
		}

		void Record(string message, LogType type) => Log.Add(type == LogType.Log ? message : type + ": " + message);

		/// <summary>Builds the scene and runs its first second, as the host does at start.</summary>
		protected void Start()
		{
			Scene.Build();
			Engine.Run(1f);
		}

		/// <summary>Ends this run of the game and starts it again on the same saved data.</summary>
		protected void Restart()
		{
			Engine.Reset();
			Log.Clear();
			Engine.Logged += Record;
			Start();
		}

		protected string Run(string command) => Host.Execute(command);

		/// <summary>Loads a level as the title's Play does for the first one.</summary>
		protected void Play(int chapter, int level)
		{
			Globals.Instance.ProgressMgr.CurrentChapter = chapter;
			Globals.Instance.ProgressMgr.CurrentLevel = level;
			CanvasGameDriver.Current.Transition(Host.Active("pnlTitle(Clone)"), Resources.Load<GameObject>("Prefabs/PanelPrefabs/Game/pnlGame"), () => Globals.Instance.ProgressMgr.LoadCurrentLevel());
			Run("wait 2");
		}

		/// <summary>Records levels as won, as the game does: every level of the chapters before this one,
		/// then its levels 1 to lastLevel.</summary>
		protected static void Win(int chapter, int lastLevel, int stars)
		{
			ProgressManager progress = Globals.Instance.ProgressMgr;
			for (int c = 1; c <= chapter; ++c)
				for (int l = 1; l <= (c < chapter ? progress.LevelsInChapter(c) : lastLevel); ++l)
				{
					progress.CurrentChapter = c;
					progress.CurrentLevel = l;
					progress.SetCurrentLevelComplete(stars);
				}
		}

		/// <summary>Unlocks the bronze tier and drags its first block into the world, which enables Go.</summary>
		protected void PlaceBlock()
		{
			foreach (string command in new[] { "tap btnLockBronze", "tap btnSlot1", "touch 960 300", "drag 960 300 1000 500", "release", "wait 1" })
				Run(command);
		}

		public void Dispose()
		{
			Engine.Reset();
			if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
		}
	}
}
