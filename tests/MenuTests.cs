/*
 * Walks the menus from the title screen with taps and drags, reading the screen text. It then
 * checks what PlayerPrefs and the progress manager hold. Progress is faked with Win before the
 * title's Play is tapped. Restart ends the run but keeps the test's data folder, so saved settings
 * and progress can be checked across runs.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>J3 to J6: title, chapter select, level select, settings and language, from the title screen.</summary>
	public class MenuTests : GameTest
	{
		/// <summary>The screen with its indentation dropped, so a line and its child read as "a\nb".</summary>
		static string Screen() => string.Join("\n", Host.Screen().Split('\n').Select(l => l.Trim()));

		[Fact]
		public void TitlePlaysTheFirstLevelThenOpensChaptersTogglesMusicOpensSettingsAndResets()
		{
			// With no progress, Play goes straight to chapter 1 level 1 and shows imgSilhouette.
			Start();
			Run("tap btnPlay");
			Assert.Equal(1, Globals.Instance.ProgressMgr.CurrentChapter);
			Assert.Equal(1, Globals.Instance.ProgressMgr.CurrentLevel);
			Assert.NotNull(Host.Active("imgSilhouette"));

			Restart();
			Win(1, 1, 2);
			// The music toggle is saved as 0 in musicActive, and Reset clears the stars of level
			// 1_1.
			Run("tap btnMusic");
			Assert.Equal(0, PlayerPrefs.GetInt("musicActive", 1));
			Assert.Contains("btnMusic (SoundOff)", Screen());
			Run("tap btnSettings");
			Assert.NotNull(Host.Active("pnlSettings(Clone)"));
			Run("tap btnClose");
			Run("tap btnReset");
			Assert.Equal(0, Globals.Instance.ProgressMgr.GetLevelStarsObtained(1, 1));

			Restart();
			// After the reset and a restart the record is empty and stars reads 0, not the -1
			// default; with a level won, Play opens the chapter panel instead.
			Assert.Empty(Globals.Instance.ProgressMgr.ProgressRecord);
			Assert.Equal(0, PlayerPrefs.GetInt("stars", -1));
			Win(1, 1, 2);
			Run("tap btnPlay");
			Run("wait 1");
			Assert.NotNull(Host.Active("pnlChapter(Clone)"));
			Assert.Null(Host.Active("pnlTitle(Clone)"));
		}

		[Fact]
		public void ChaptersShowTheirStateOpenTheirLevelsAndGoBack()
		{
			Start();
			Win(1, 1, 1);
			Run("tap btnPlay");
			Run("wait 1");
			// One win with one star gives chapter 1 the requirement 1/16, while locked chapter 2
			// shows 8.
			Assert.Contains("imgState (ChapterInProgress)\ntxtHeader \"Chapter 1\"\nimgStar (Star)\ntxtRequirement \"1/16\"", Screen());
			Assert.Contains("imgState (ChapterLocked)\ntxtHeader \"Chapter 2\"\nimgStar (Star)\ntxtRequirement \"8\"", Screen());

			// Tapping the locked chapter opens nothing; chapter 1 opens its levels, and two Backs
			// return to the title.
			Run("tap btnChapter(Clone) 2");
			Assert.Null(Host.Active("pnlLevel(Clone)"));
			Run("tap btnChapter(Clone) 1");
			Assert.NotNull(Host.Active("pnlLevel(Clone)"));
			Assert.Equal(1, Globals.Instance.ProgressMgr.CurrentChapter);
			Run("tap btnBack");
			Run("tap btnBack");
			Assert.NotNull(Host.Active("pnlTitle(Clone)"));

			// Winning levels 1 to 8 with 2 stars marks chapter 1 completed, with an empty
			// requirement, and opens chapter 2 at 0/16.
			Win(1, 8, 2);
			Run("tap btnPlay");
			Run("wait 1");
			Assert.Contains("imgState (ChapterCompleted)\ntxtHeader \"Chapter 1\"\ntxtRequirement \"\"", Screen());
			Assert.Contains("imgState (ChapterInProgress)\ntxtHeader \"Chapter 2\"\nimgStar (Star)\ntxtRequirement \"0/16\"", Screen());
		}

		[Fact]
		public void LevelsShowStarsAndLocksSwipeBetweenChaptersAndNeedALife()
		{
			Start();
			Win(1, 4, 2);
			Run("tap btnPlay");
			Run("wait 1");
			Run("tap btnChapter(Clone) 1");
			// Won level 4 shows two complete stars, level 5 is open but unstarred, and level 6 is
			// disabled.
			Assert.Contains("btnLevel(Clone)\ntxtHeader \"Level 4\"\nimgStar1 (StarComplete)\nimgStar2 (StarComplete)", Screen());
			Assert.Contains("btnLevel(Clone)\ntxtHeader \"Level 5\"\nimgStar1 (StarIncomplete)", Screen());
			Assert.Contains("btnLevel(Clone) [disabled]\ntxtHeader \"Level 6\"", Screen());

			// A right-to-left drag moves to chapter 2, and the opposite drag returns to chapter 1.
			Run("drag 1500 540 300 540");
			Run("release");
			Run("wait 1");
			Assert.Equal(2, Globals.Instance.ProgressMgr.CurrentChapter);
			Assert.Contains("txtHeader \"Chapter 2\"", Screen());
			Run("drag 300 540 1500 540");
			Run("release");
			Run("wait 1");
			Assert.Equal(1, Globals.Instance.ProgressMgr.CurrentChapter);

			// After three ConsumeLives calls, level 5 opens the life shop and CurrentLevel stays
			// 0; once lives are replenished it loads.
			for (int i = 0; i < 3; ++i) Globals.Instance.CurrencyMgr.ConsumeLives();
			Run("tap btnLevel(Clone) 5");
			Assert.NotNull(Host.Active("pnlLifeShop(Clone)"));
			Assert.Equal(0, Globals.Instance.ProgressMgr.CurrentLevel);

			Run("tap btnClose");
			Globals.Instance.CurrencyMgr.ReplenishLives();
			Run("tap btnLevel(Clone) 5");
			Run("wait 0.5");
			Assert.Equal(5, Globals.Instance.ProgressMgr.CurrentLevel);
		}

		[Fact]
		public void SettingsSaveMusicSoundAndLanguageAndTextsFollowTheLanguage()
		{
			Start();
			Run("tap btnSettings");
			// Sound and music are switched off and French is chosen; a chosen language turns
			// Automatic_Language off.
			Run("tap btnSFX");
			Run("tap btnMusic 2");
			Run("tap btnLanguage");
			Run("tap btnFrench");
			Assert.Contains("btnAutomatic (LanguageUnselected)", Screen());
			Assert.Contains("btnFrench (LanguageSelected)", Screen());
			Assert.Equal(0, PlayerPrefs.GetInt("Automatic_Language", 1));
			Assert.Equal("French", PlayerPrefs.GetString("Current_Language"));

			Restart();
			// Both toggles survive the restart as 0, and the chapter headers now read in French.
			Assert.Equal(0, PlayerPrefs.GetInt("sfx_enabled", 1));
			Assert.Equal(0, PlayerPrefs.GetInt("musicActive", 1));
			Run("tap btnSettings");
			Assert.Contains("btnMusic (ToggleOff)\nbtnSFX (ToggleOff)", Screen());
			Run("tap btnClose");
			Win(1, 4, 2);
			Run("tap btnPlay");
			Run("wait 1");
			Run("tap btnChapter(Clone) 2");
			Assert.Contains("txtHeader \"Chapitre 2\"", Screen());

			Run("tap btnBack");
			Run("tap btnBack");
			Run("tap btnSettings");
			Run("tap btnLanguage");
			// Choosing Automatic marks only that button selected, sets Automatic_Language to 1 and
			// makes English current.
			Run("tap btnAutomatic");
			Assert.Contains("btnAutomatic (LanguageSelected)\nbtnEnglish (LanguageUnselected)\nbtnFrench (LanguageUnselected)", Screen());
			Assert.Equal(1, PlayerPrefs.GetInt("Automatic_Language", 0));
			Assert.Equal("English", I2.Loc.LocalizationManager.CurrentLanguage);
		}
	}
}
