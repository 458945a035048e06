/*
 * Drives the real game through the host the way a player would, from boot to the splash screen,
 * settings, world map, almanac, credits and debug panel. Boot starts a run on the test's folder,
 * optionally in a run mode and with debugging. Run sends text commands such as click, slide,
 * select, key and wait, and "screen" returns a text dump with one line per object path and its
 * text or control state. Shows and Label match that dump with regular expressions. Runs in one
 * test share the folder, so settings and progress written by one boot are read by the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start as a player reaches it through the host: boot, splash screen, settings, world map, almanac, credits and debug tools.
public class StartTests : HostTests
{

	/// <summary>
	/// Every boot in this file uses the same folder, so later boots see what earlier ones saved.
	/// </summary>
	HostRunner Boot(string runMode = null, bool debug = false) => Boot(m_dir, runMode, debug);

	static string Scene => SceneManager.GetActiveScene().name;

	// A screen line: the object at that path (or ending with it) showing that text or state.
	static void Shows(string screen, string path, string what) => Assert.Matches("(?m)" + Regex.Escape(path) + " .*" + Regex.Escape(what), screen);

	/// <summary>
	/// Captures the quoted text after the path; if no line matches, the failed match's group value
	/// is an empty string.
	/// </summary>
	static string Label(string screen, string path) => Regex.Match(screen, "(?m)" + Regex.Escape(path) + " \"(.*)\"").Groups[1].Value;

	byte[] Data(string file) => File.ReadAllBytes(Path.Combine(m_dir, file));

	[Fact]
	public void BootReachesTheSplashScreenWithItsVersionAndWritesSettingsProgressAndLeaderboard()
	{
		HostRunner game = Boot();
		Assert.Equal("SplashScreen", Scene);
		Assert.NotEmpty(GameSystem.Get().m_buildID);
		Shows(game.Run("screen"), "SplashScreenPanel/VersionLabel", "\"" + GameSystem.Get().m_buildID + "\"");
		// A first boot alone writes settings, progress and the leaderboard cache, each non-empty.
		Assert.All(new[] { GameConstants.C_SETTINGS_FILE, GameConstants.C_PROGRESS_FILE, GameConstants.C_LEADERBOARD_CACHE_FILE }, f => Assert.NotEmpty(Data(f)));
		NoErrors();
	}

	[Fact]
	public void PlayGoesToTheTutorialAndOnceItIsFinishedToTheWorldMap()
	{
		// With fresh progress, Play starts the tutorial rather than the world map.
		HostRunner game = Boot();
		game.Run("click SplashScreenPanel/PlayButton");
		game.Run("wait 1");
		Assert.Equal("Tutorial02", Scene);

		// A debug run with debugging on gives access to the panel that marks the tutorial
		// finished; the plain boot afterward reads that progress.
		game = Boot("debug", true);
		game.Run("key DebugMenu");
		game.Run("click DebugPanel/FinishTutorialButton");
		game = Boot();
		game.Run("click SplashScreenPanel/PlayButton");
		game.Run("wait 1");
		Assert.Equal("WorldMap", Scene);
		NoErrors();
	}

	[Fact]
	public void SettingsChangeVolumeAndLanguageAndKeepThemAfterARestart()
	{
		HostRunner game = Boot();
		game.Run("click SplashScreenPanel/SettingsButton");
		game.Run("slide SettingsPanel/MusicVolumeSlider 0.5");
		// Changing the language updates the labels on screen at once, including those on the
		// splash screen behind the panel.
		game.Run("select SettingsPanel/LanguageDropdown 1");
		string screen = game.Run("screen");
		Shows(screen, "SplashScreenPanel/PlayButton/Label", "\"[fr] ");
		Shows(screen, "SettingsPanel/CloseButton/Label", "\"[fr] ");
		// The settings file is compared byte for byte, so closing the panel must rewrite it.
		byte[] before = Data(GameConstants.C_SETTINGS_FILE);
		game.Run("click SettingsPanel/CloseButton");
		Assert.NotEqual(before, Data(GameConstants.C_SETTINGS_FILE));

		// A fresh boot reads the saved settings back into the language, slider and dropdown.
		game = Boot();
		game.Run("click SplashScreenPanel/SettingsButton");
		screen = game.Run("screen");
		Shows(screen, "SplashScreenPanel/PlayButton/Label", "\"[fr] ");
		Shows(screen, "SettingsPanel/MusicVolumeSlider", "[Slider 0.5]");
		Shows(screen, "SettingsPanel/LanguageDropdown", "[Dropdown 1/");
		NoErrors();
	}

	[Fact]
	public void WorldMapShowsNodesByProgressAndANodePopupPlaysItsLevel()
	{
		// A debug run skips the splash screen and opens the world map directly.
		HostRunner game = Boot("debug", true);
		Assert.Equal("WorldMap", Scene);
		string screen = game.Run("screen");
		Assert.Contains("World1/Level01 ", screen);
		// With no progress, later nodes such as Level04 are not shown; completing every level
		// shows nodes in all three worlds.
		Assert.DoesNotContain("World1/Level04 ", screen);
		game.Run("key DebugMenu");
		game.Run("click DebugPanel/CompleteAllLevelsButton");
		game.Run("click DebugPanel/CloseButton");
		screen = game.Run("screen");
		Assert.All(new[] { "World1/Level04 ", "World2/Level06 ", "World2/Level07 ", "World3/Level08 " }, node => Assert.Contains(node, screen));

		game.Run("click World1/Level01");
		screen = game.Run("screen");
		// The popup's title must match the label on the clicked node.
		Shows(screen, "MapNodePopupPanel/LevelNameLabel", "\"" + Label(screen, "World1/Level01/Label") + "\"");
		Shows(screen, "MapNodePopupPanel/PlayResumeButton", "[Button]");
		game.Run("click MapNodePopupPanel/PlayResumeButton");
		game.Run("wait 1");
		Assert.Equal("Level01", Scene);
		NoErrors();
	}

	[Fact]
	public void AlmanacShowsTheUnlockedTowerPagesThenTheCreepPagesInOrder()
	{
		HostRunner game = Boot("debug", true);
		game.Run("key DebugMenu");
		game.Run("click DebugPanel/CompleteAllLevelsButton");
		game.Run("click DebugPanel/CloseButton");
		AlmanacPanel almanac = UISystem.Get().m_almanacPanel;
		game.Run("click WorldMapPanel/AlmanacButton");
		Shows(game.Run("screen"), "AlmanacPanel/TowerPanel/TowerImage", "image=" + almanac.m_towerPageOrder[0].m_image.name);
		// The first click moves to the second tower page; the loop then clicks Count - 1 more
		// times, going past the last tower page into the creeps.
		game.Run("click AlmanacPanel/NextPageButton");
		Shows(game.Run("screen"), "AlmanacPanel/TowerPanel/TowerImage", "image=" + almanac.m_towerPageOrder[1].m_image.name);
		for (int i = 1; i < almanac.m_towerPageOrder.Count; i++)
		{
			game.Run("click AlmanacPanel/NextPageButton");
		}
		string screen = game.Run("screen");
		// The creep pages are shown two to a spread, in the panel's creep order.
		Shows(screen, "CreepPanel/CreepPage1/CreepImage", "image=" + almanac.m_creepPageOrder[0].m_image.name);
		Shows(screen, "CreepPanel/CreepPage2/CreepImage", "image=" + almanac.m_creepPageOrder[1].m_image.name);
		Assert.DoesNotContain("AlmanacPanel/TowerPanel ", screen);
		game.Run("click AlmanacPanel/CloseButton");
		// Closing removes every almanac object from the screen dump.
		Assert.DoesNotContain("AlmanacPanel", game.Run("screen"));
		NoErrors();
	}

	[Fact]
	public void TheNewTowerPopupsAlmanacButtonOpensThatTowersPageWhoseCreepsOpenTheirOwn()
	{
		HostRunner game = Boot("debug", true);
		Play(game, "Level07");
		// Level07 brings the cleaver; its first night's preview has unlocked the ants' page, so the cleaver's page lists them.
		game.Run("click NewThingUnlockedPanel/UnlockButton");
		string screen = game.Run("screen");
		Shows(screen, "AlmanacPanel/TowerPanel/TowerImage", "image=CleaverPage");
		Shows(screen, "AlmanacPanel/TowerPanel/SpawnPreviewWave(Clone)", "image=Ant [Button]");
		// The ant entry in the preview is a button leading to the ant's creep page.
		game.Run("click AlmanacPanel/TowerPanel/SpawnPreviewWave(Clone)");
		Shows(game.Run("screen"), "CreepPanel/CreepPage1/CreepImage", "image=AntPage");
		// The creeps' pages all fit on their first spread, so the creeps button leaves no next page to turn to.
		game.Run("click AlmanacPanel/TowersButton");
		game.Run("click AlmanacPanel/CreepsButton");
		screen = game.Run("screen");
		Shows(screen, "CreepPanel/CreepPage1/CreepImage", "image=AntPage");
		Assert.DoesNotContain("AlmanacPanel/NextPageButton ", screen);
		NoErrors();
	}

	[Fact]
	public void CreditsShowAContributorAndItsWebLinkOpens()
	{
		HostRunner game = Boot();
		game.Run("click SplashScreenPanel/SettingsButton");
		game.Run("click SettingsPanel/CreditsButton");
		// The name is read from the Baker entry's label before it is clicked, then compared with
		// the contributor panel's title.
		string name = Label(game.Run("screen"), "CreditsExplorerPanel/Baker/Label");
		Assert.NotEmpty(name);
		game.Run("click CreditsPanel/CreditsExplorerPanel/Baker");
		game.Run("click CreditsPanel/ContributorPanel/WebLink1");
		string screen = game.Run("screen");
		Shows(screen, "ContributorPanel/ContributorNameLabel", "\"" + name + "\"");
		string url = Label(screen, "ExternalLinkPanel/LinkLabel");
		// The link panel shows the address and asks for confirmation; OK hands it to
		// Application.OpenURL, which the host logs to its output.
		Assert.StartsWith("http", url);
		game.Run("click ExternalLinkPanel/OkButton");
		Assert.Contains("Application.OpenURL: " + url, game.Output.ToString());
		NoErrors();
	}

	[Fact]
	public void DebugRunOpensTheDebugPanelWhoseLevelListLoadsALevelOnlyWithDebugging()
	{
		HostRunner game = Boot("debug", true);
		game.Run("key DebugMenu");
		string screen = game.Run("screen");
		Shows(screen, "DebugPanel/CompleteAllLevelsButton", "[Button]");
		List<LevelData> levels = GameSystem.Get().m_levelList;
		for (int i = 0; i < levels.Count; i++)
		{
			// The debug level list has one button per level, in the game's level list order, each
			// labelled with the level id.
			Shows(screen, "LevelSelectList/ContentPanel/ListButton(Clone)[" + i + "]/Label", "\"" + levels[i].m_id + "\"");
		}
		// Picking the splash screen level from the list loads that scene.
		game.Run("click LevelSelectList/ContentPanel/ListButton(Clone)[" + levels.IndexOf(GameSystem.Get().m_splashScreenLevel) + "]");
		game.Run("wait 1");
		Assert.Equal("SplashScreen", Scene);

		// The debug run mode without the debug flag leaves the debug panel closed.
		game = Boot("debug");
		game.Run("key DebugMenu");
		Assert.DoesNotContain("DebugPanel", game.Run("screen"));
		NoErrors();
	}
}
