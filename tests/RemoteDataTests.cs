/*
 * Tests that the game's remote config, level and block files are fetched from a loopback HTTP
 * server, checked by build and version, and applied only when the game reaches the how-to-play
 * level. Each test builds a LocalServer from a path-to-body map before calling Start, so that
 * UNITY_WWW_BASE already points at the server when the game starts. RunUntil then advances game
 * time while the real network requests complete. Config, Levels and Blocks produce the XML bodies,
 * with Head supplying the build and version nodes. The assertions read stored versions from
 * PlayerPrefs, lines from the log, and the definitions held by the managers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// J2: the three managers download config, levels and blocks from a server on this machine, check
	/// live_build_android against Version, and apply the data once the game is in the state they wait for.
	/// </summary>
	public class RemoteDataTests : GameTest
	{
		/// <summary>
		/// Serve matches these paths against the request's AbsolutePath, so each must start with
		/// "/" and match exactly. The DEV paths are served only in the newer-build test.
		/// </summary>
		const string ConfigLive = "/WonkyTowerConfig_2_0.xml", ConfigDev = "/WonkyTowerConfigDEV.xml";
		const string LevelsLive = "/WonkyTowerLevels_2_0.xml", BlocksLive = "/WonkyTowerBlocks_2_0.xml", BlocksDev = "/WonkyTowerBlocksDEV.xml";

		/// <summary>
		/// A null build leaves out the live_build_android node, which is different from an empty
		/// node. For example, Head("2.0.0", 7) gives
		/// "&lt;live_build_android&gt;2.0.0&lt;/live_build_android&gt;&lt;version_number&gt;7&lt;/version_number&gt;".
		/// </summary>
		static string Head(string build, int version) =>
			(build == null ? "" : "<live_build_android>" + build + "</live_build_android>") + "<version_number>" + version + "</version_number>";

		/// <summary>The bundled config with its build, version and shuffle cost replaced (a null version drops the node).</summary>
		static string Config(string build, int? version) =>
			File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "WonkyTowerConfig_2_0.xml"))
				.Replace("<live_build>2.0.0", "<live_build>9.9.9").Replace("<live_build_android>2.0.0", "<live_build_android>" + build)
				.Replace("<version_number>1</version_number>", version == null ? "" : "<version_number>" + version + "</version_number>")
				.Replace("<shuffle_cost>5<", "<shuffle_cost>25<");

		/// <summary>
		/// Builds one chapter with one level. The odd values are deliberate: multiplier "x",
		/// guaranteed_3 "UNKNOWN" and no locked_3. The first test expects Multiplier 1,
		/// SlotLocks[3] false and only slot 1 guaranteed, so these values must fall back without
		/// rejecting the file. A scenery of "moon" must reject it.
		/// </summary>
		static string Levels(string head, string scenery = "ice") => "<wonkytower>" + head + "<chapters><chapter><number>1</number>"
			+ "<total_levels>1</total_levels><stars_needed>0</stars_needed><bonus_amount>5</bonus_amount><scenery>" + scenery + "</scenery>"
			+ "<levels><level><number>1</number><multiplier>x</multiplier><gold>9</gold><build_time>50</build_time><travel_time>20</travel_time>"
			+ "<locked_2>true</locked_2><guaranteed_1>giraffe</guaranteed_1><guaranteed_3>UNKNOWN</guaranteed_3></level></levels></chapter></chapters></wonkytower>";

		/// <summary>
		/// Builds a single block. With type "ROCK" the broken-files test expects the whole file to
		/// be refused. With "giraffe" the dev-file test expects that block to replace the bundled
		/// set.
		/// </summary>
		static string Blocks(string head, string type = "crate") => "<wonkytower>" + head + "<blocks><block><type>" + type + "</type>"
			+ "<category>fun</category><rarity>5</rarity><min_chapter>1</min_chapter><min_level>2</min_level><quantity>6</quantity>"
			+ "<hidden>true</hidden></block></blocks></wonkytower>";

		/// <summary>Runs game seconds while the downloads finish in real time, until done holds (at most 10 s of real time).</summary>
		void RunUntil(Func<bool> done)
		{
			// Each pass advances the game one second and then sleeps 20 ms, so the listener task
			// and the download callbacks can progress. After 10 s of real time the method returns
			// without failing, and the assertions that follow report the failure.
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.Elapsed.TotalSeconds < 10) { Run("wait 1"); Thread.Sleep(20); }
		}

		[Fact]
		public void DownloadedDataIsAppliedOnlyOncePlayStartsTheHowToPlayLevel()
		{
			using var server = new LocalServer(new Dictionary<string, string> {
				[ConfigLive] = Config("2.0.0", 7), [LevelsLive] = Levels(Head("2.0.0", 7)), [BlocksLive] = Blocks(Head("2.0.0", 7)) });
			Start();
			// Served counts finished responses, 404s included. The 200 ms sleep and the extra two
			// game seconds give the data time to be parsed. The next asserts check that nothing is
			// applied yet: no config_version is stored and the bundled 2 chapters remain.
			RunUntil(() => server.Served == 3);
			Thread.Sleep(200);
			Run("wait 2");
			Assert.Equal(-1, PlayerPrefs.GetInt("config_version", -1));
			Assert.Equal(2, Globals.Instance.ProgressMgr.TotalChapters);

			Run("tap btnPlay");
			// Only blocks_version is awaited, so the asserts that follow expect config and levels
			// to have been applied no later than blocks.
			RunUntil(() => PlayerPrefs.GetInt("blocks_version", -1) == 7);
			Assert.Equal(7, PlayerPrefs.GetInt("config_version", -1));
			Assert.Equal(7, PlayerPrefs.GetInt("levels_version", -1));
			// The value 25 comes from the shuffle_cost replacement in Config, which shows the
			// downloaded config replaced the bundled value of 5.
			Assert.Equal(25, PlayerPrefs.GetInt("shuffle_cost"));
			Assert.Contains("GoogleAnalytics: event loadedXml/levels/7=1", Log);
			Assert.True(Globals.Instance.ProgressMgr.GetLevelDefinition(1, 1, out LevelDefinition level));
			Assert.Equal(1, Globals.Instance.ProgressMgr.TotalChapters);
			Assert.Equal(SceneryType.ICE, Globals.Instance.ProgressMgr.GetTypeForChapter(1));
			// The gold value 9 becomes Tokens, and the unparseable multiplier "x" becomes 1.
			Assert.Equal((1f, 9, true, false), (level.Multiplier, level.Tokens, level.SlotLocks[2], level.SlotLocks[3]));
			Assert.Equal(new[] { 1 }, level.Guaranteed.Keys);
			Assert.Equal(BlockType.GIRAFFE, level.Guaranteed[1]);
			// Single expects the downloaded blocks to replace the bundled definitions rather than
			// add to them.
			BlockDefinition crate = Assert.Single(Globals.Instance.BlockMgr.Definitions.Values);
			Assert.Equal((BlockType.CRATE, BlockCategory.FUN, 6, true), (crate.Type, crate.Category, crate.Quantity, crate.HiddenSticker));
		}

		[Fact]
		public void ANewerBuildFetchesTheDevFileAndAnOlderOneIgnoresTheData()
		{
			// The live config carries build 1.9.9, below the 2.0.0 the first test treats as
			// current, so the dev config with version 8 is expected. The levels carry the higher
			// build 2.0.1 and are expected to be ignored. The live blocks have no build node, yet
			// the dev blocks with version 9 are expected to be applied.
			using var server = new LocalServer(new Dictionary<string, string> {
				[ConfigLive] = Config("1.9.9", 7), [ConfigDev] = Config("", 8),
				[LevelsLive] = Levels(Head("2.0.1", 7)),
				[BlocksLive] = Blocks(Head(null, 7)), [BlocksDev] = Blocks(Head(null, 9), "giraffe") });
			Start();
			Run("tap btnPlay");
			RunUntil(() => PlayerPrefs.GetInt("blocks_version", -1) == 9 && PlayerPrefs.GetInt("config_version", -1) == 8);
			Assert.Equal(25, PlayerPrefs.GetInt("shuffle_cost"));
			Assert.Contains("Warning: Legacy version detected, ignoring level data", Log);
			Assert.Equal(-1, PlayerPrefs.GetInt("levels_version", -1));
			Assert.Equal(2, Globals.Instance.ProgressMgr.TotalChapters);
			Assert.Equal(BlockType.GIRAFFE, Assert.Single(Globals.Instance.BlockMgr.Definitions.Keys));
		}

		[Fact]
		public void BrokenFilesFallBackToTheStoredData()
		{
			// A config without version_number is expected to fail parsing. The test expects no
			// config_version to be stored and the bundled shuffle cost of 5 to remain.
			using var server = new LocalServer(new Dictionary<string, string> {
				[ConfigLive] = Config("2.0.0", null), [LevelsLive] = Levels(Head("2.0.0", 7), "moon"), [BlocksLive] = Blocks(Head("2.0.0", 7), "ROCK") });
			Start();
			Run("tap btnPlay");
			// Failures store no version, so the wait is on log lines instead. The levels log
			// "received" before their parse fails.
			RunUntil(() => Log.Contains("Unable to read block definitions from server") && Log.Contains("Level definitions received from server")
				&& Log.Exists(l => l.StartsWith("Error: Unable to parse config file")));
			Assert.Equal(-1, PlayerPrefs.GetInt("config_version", -1));
			Assert.Equal(5, PlayerPrefs.GetInt("shuffle_cost"));
			Assert.Contains(Log, l => l.StartsWith("Unable to parse level definitions: Requested value 'moon' was not found."));
			Assert.Equal(2, Globals.Instance.ProgressMgr.TotalChapters);
			// The bundled set has 3 block definitions, and the test expects it to be kept.
			Assert.Equal(3, Globals.Instance.BlockMgr.Definitions.Count);
		}

		[Fact]
		public void AConfigMissingAKeyKeepsTheKeysAboveItAndTheOldValuesBelow()
		{
			using var server = new LocalServer(new Dictionary<string, string> {
				[ConfigLive] = Config("2.0.0", 7).Replace("<key_cost>10</key_cost>", "").Replace("<default_keys>10<", "<default_keys>12<") });
			Start();
			Run("tap btnPlay");
			RunUntil(() => PlayerPrefs.GetInt("config_version", -1) == 7);
			Assert.Equal(12, PlayerPrefs.GetInt("default_keys"));
			Assert.Equal(5, PlayerPrefs.GetInt("shuffle_cost"));
			// The success log must come after the parse error, so a partial parse still ends by
			// storing version 7.
			int error = Log.IndexOf("Error: Unable to parse config file: Object reference not set to an instance of an object.");
			Assert.True(error >= 0 && Log.LastIndexOf("Config file successfully parsed") > error);
		}
	}

	/// <summary>
	/// Serves the given files on a free loopback port for one test and points UNITY_WWW_BASE at it; disposing
	/// stops it and restores the setting. Any other path answers 404.
	/// </summary>
	sealed class LocalServer : IDisposable
	{
		readonly HttpListener m_Listener = new HttpListener();
		readonly Dictionary<string, string> m_Files;
		/// <summary>
		/// Captured before the constructor overwrites the variable, so that Dispose can put it
		/// back. A null value restores the variable's absence, because SetEnvironmentVariable with
		/// null deletes it.
		/// </summary>
		readonly string m_OldBase = Environment.GetEnvironmentVariable("UNITY_WWW_BASE");
		int m_Served;
		/// <summary>
		/// Serve increments the counter on a pool thread with Interlocked, and the volatile read
		/// lets the test thread see each increment.
		/// </summary>
		public int Served => Volatile.Read(ref m_Served);

		public LocalServer(Dictionary<string, string> files)
		{
			m_Files = files;
			// Binding to port 0 lets the OS pick a free loopback port. The probe is stopped so
			// that HttpListener can bind that port through its prefix, which must end in "/".
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			m_Listener.Prefixes.Add(baseUrl);
			m_Listener.Start();
			// The variable is set only after the listener has started. If Start throws, the
			// variable is left unchanged.
			Environment.SetEnvironmentVariable("UNITY_WWW_BASE", baseUrl);
			// Requests are served on the thread pool, so the constructor returns at once.
			Task.Run(Serve);
		}

		async Task Serve()
		{
			while (m_Listener.IsListening)
			{
				HttpListenerContext context;
				// When Dispose closes the listener, the pending GetContextAsync fails and the
				// catch ends the loop.
				try { context = await m_Listener.GetContextAsync(); }
				catch (Exception) { return; }
				// The query string is ignored. An unknown path leaves body null, which gives a 404
				// response with the body "not found".
				m_Files.TryGetValue(context.Request.Url.AbsolutePath, out string body);
				context.Response.StatusCode = body == null ? 404 : 200;
				byte[] data = Encoding.UTF8.GetBytes(body ?? "not found");
				context.Response.OutputStream.Write(data, 0, data.Length);
				context.Response.Close();
				// The counter is incremented after Close, so Served reaching a count means that
				// many responses were fully written.
				Interlocked.Increment(ref m_Served);
			}
		}

		public void Dispose()
		{
			m_Listener.Close();
			Environment.SetEnvironmentVariable("UNITY_WWW_BASE", m_OldBase);
		}
	}
}
