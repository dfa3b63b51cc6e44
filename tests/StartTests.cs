/*
 * Checks that a first start parses the bundled config and level files and shows the title with
 * Play, and that a restart on the same saved data skips both parses yet keeps the definitions and
 * settings.
 */
using Example;
using Xunit;

namespace Tests
{
	/// <summary>J1: the scene roots wake, read the bundled data on a first run and their saved copies later.</summary>
	public class StartTests : GameTest
	{
		[Fact]
		public void FirstStartReadsTheBundledDataAndALaterStartItsSavedCopy()
		{
			Start();
			Assert.Equal(2, Globals.MAJOR_VERSION);
			Assert.Contains("Config file successfully parsed", Log);
			Assert.Contains("Generating level definitions from local file", Log);
			Assert.Equal(3, Globals.Instance.BlockMgr.Definitions.Count);
			Assert.NotNull(Host.Active("pnlTitle(Clone)"));
			Assert.Contains("btnPlay", Host.Screen());

			// Restart keeps DataPath but clears the log, so these checks see only the second
			// start's messages.
			Restart();
			Assert.DoesNotContain("Config file successfully parsed", Log);
			Assert.DoesNotContain("Generating level definitions from local file", Log);
			Assert.Equal(2, Globals.Instance.ProgressMgr.m_ChapterDefinitions.Count);
			Assert.Equal(3, Globals.Instance.BlockMgr.Definitions.Count);
			Assert.Equal(5, UnityEngine.PlayerPrefs.GetInt("unlock_bronze_cost"));
		}
	}
}
