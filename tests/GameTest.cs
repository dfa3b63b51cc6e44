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
			Engine.Logged += (message, type) => Log.Add(type == LogType.Log ? message : type + ": " + message);
		}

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
			Engine.Logged += (message, type) => Log.Add(type == LogType.Log ? message : type + ": " + message);
			Start();
		}

		protected string Run(string command) => Host.Execute(command);

		public void Dispose()
		{
			Engine.Reset();
			if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
		}
	}
}
