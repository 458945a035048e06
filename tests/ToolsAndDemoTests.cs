/*
 * Exercises the designer and debug tools and the demo run modes through the host, with debugging
 * on and the test's data folder. Tests that need the game's written files call Work, which moves
 * the process working folder into the test's folder so relative writes such as spawn XML, balance
 * tests and CSV land there; Dispose puts the folder back. Place, DebugButton and Until wrap the
 * command sequences the tests repeat. The tests cover the wave editor, balance tests, debug panel
 * cheats and overlays, screenshot keys, and the event, stage and free demos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The designer and debug tools and the demo run modes, driven through the host: wave editor, balance tests, debug panel and keys, demos.
public class ToolsAndDemoTests : HostTests
{
	/// <summary>
	/// Captured when the test class is constructed, so it is the working folder from before Work or
	/// the screenshot test changed it.
	/// </summary>
	readonly string m_cwd = Environment.CurrentDirectory;

	string Data => Path.Combine(m_dir, "data");

	public override void Dispose()
	{
		// The working folder is process-wide, so it is restored first; otherwise later tests would
		// run inside this test's folder.
		Environment.CurrentDirectory = m_cwd;
		base.Dispose();
	}

	// A run of the game with debugging on, in that run mode, on the test's data folder.
	HostRunner Boot(string runMode) => Boot(Data, runMode, true);

	// The game's files written relative to the working folder go to the test's folder (after the boot has found the resources).
	string Work()
	{
		string work = Path.Combine(m_dir, "work");
		// The nested SpawnData folder is created ahead of time, so the editor's XML write has
		// somewhere to go.
		Directory.CreateDirectory(Path.Combine(work, "Assets", "Resources", "SpawnData"));
		Environment.CurrentDirectory = work;
		return work;
	}

	static string Scene => SceneManager.GetActiveScene().name;

	static void Shows(string screen, string path, string what) => Assert.Matches("(?m)" + Regex.Escape(path) + " .*" + Regex.Escape(what), screen);

	// Placement by a building key: the mouse leaves the grid first, and validity is checked a frame behind it.
	static void Place(HostRunner game, string key, float x, float y)
	{
		game.Run("mouse 13.5 7.5");
		game.Run("key " + key);
		game.Run(FormattableString.Invariant($"mouse {x} {y}"));
		game.Run(FormattableString.Invariant($"mouse {x} {y}"));
		game.Run(FormattableString.Invariant($"tap {x} {y}"));
		game.Run("mouse 13.5 7.5");
	}

	/// <summary>
	/// The menu key toggles the panel, so pressing it again after the click closes it.
	/// </summary>
	static void DebugButton(HostRunner game, string button)
	{
		game.Run("key DebugMenu");
		game.Run("click DebugPanel/" + button);
		game.Run("key DebugMenu");
	}

	static void Until(HostRunner game, Func<bool> done)
	{
		// At most 240 polls of 0.25 seconds, so 60 seconds of game time, before the test fails.
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < 240, "timed out");
			game.Run("wait 0.25");
		}
	}

	/// <summary>
	/// Flattens every wave to a string of night index, count, pattern and both delays, so two sets
	/// of nights compare by value.
	/// </summary>
	static IEnumerable<string> Waves(List<SpawnNight> nights) =>
		nights.SelectMany((n, i) => n.m_waves.Select(w => $"{i}: {w.m_count} {w.m_swarmPattern} {w.m_spawnDelayLoops} {w.m_waveDelayLoops}"));

	[Fact]
	public void WaveEditorEditsANightOfASpawnPointPushesItToTheLevelAndWritesTheSpawnXml()
	{
		HostRunner game = Boot("debug");
		Play(game, "Level04");
		game.Run("key ToggleEditorMode");
		// The second spawn point (index 1) is the one named Upper, and night 2 is index 1 in its
		// night list.
		game.Run("click SpawnPointsList/ContentPanel/ListButton(Clone)[1]");
		game.Run("type WaveEditorPanel/NightEdit 2");
		game.Run("enter WaveEditorPanel/NightEdit");
		game.Run("type WaveEditorPanel/WaveCountEdit 2");
		game.Run("enter WaveEditorPanel/WaveCountEdit");
		string wave = "WaveConfigContentPanel/WaveConfig(Clone)[1]/";
		// The dropdown is set by the index of "Fly" in the unit system's swarm pattern list.
		game.Run("select " + wave + "SwarmPatternDropdown " + UnitSystem.Get().SwarmPatternList().IndexOf("Fly"));
		foreach ((string box, string value) in new[] { ("CountEditBox", "7"), ("SpawnDelayEditBox", "0.5"), ("WaveDelayEditBox", "2.5") })
		{
			game.Run("type " + wave + box + " " + value);
			game.Run("enter " + wave + box);
		}
		game.Run("click WaveEditorPanel/PushToLevelButton");
		SpawnPoint upper = Level.Get().m_spawnPoints[1];
		SpawnWave edited = upper.m_spawnNights[1].m_waves[1];
		Assert.Equal(("Upper", 2, 7, "Fly"), (upper.name, upper.m_spawnNights[1].m_waves.Count, edited.m_count, edited.m_swarmPattern));
		// Delays are stored as game loops; converted back to time, they must equal the 0.5 and 2.5
		// typed in.
		Assert.Equal(((FixedPoint)0.5f, (FixedPoint)2.5f), (FixedPoint.GameLoopsToTime(edited.m_spawnDelayLoops), FixedPoint.GameLoopsToTime(edited.m_waveDelayLoops)));

		// Work must come before editor mode is toggled off, because toggling off writes the spawn
		// XML relative to the working folder.
		string work = Work();
		game.Run("key ToggleEditorMode");
		SpawnData written = new SpawnData(new TextAsset(File.ReadAllText(Path.Combine(work, "Assets/Resources/SpawnData/Level04.xml"))));
		SpawnData original = new SpawnData(UnityEngine.Resources.Load<TextAsset>("SpawnData/Level04"));
		Assert.Equal(new[] { "Lower", "Upper" }, written.spawnPoints.Select(p => p.name));
		// The Lower spawn point must be written unchanged from the shipped resource, and Upper
		// must match the edited live data.
		Assert.Equal(Waves(original.spawnPoints[0].spawnNights), Waves(written.spawnPoints[0].spawnNights));
		Assert.Equal(Waves(upper.m_spawnNights), Waves(written.spawnPoints[1].spawnNights));
		NoErrors();
	}

	[Fact]
	public void BalanceTestIsSavedProgrammedWithAnAbilityAndRunInTheBalanceTestSceneIntoTheCsv()
	{
		HostRunner game = Boot("debug");
		// Work comes before Play so that saved tests and the CSV land in the test's folder.
		string work = Work();
		Play(game, "BalanceTest");
		Place(game, "PlaceCake", 9, 4);
		Place(game, "Building1", 5.5f, 5.5f);
		Place(game, "Building5", 5.5f, 5.5f);
		game.Run("key ToggleBalanceTestPanel");
		// With no test selected, Run Selected does nothing.
		game.Run("click BalanceTestEditorPanel/RunSelectedButton");
		game.Run("wait 1");
		Assert.False(GameSystem.Get().m_runningBalanceTest);
		game.Run("type BalanceTestEditorPanel/NewTestNameEditBox t1");
		game.Run("click BalanceTestEditorPanel/SaveTestAsNewButton");
		// Saving creates a file named after the test under BalanceTests.
		Assert.True(File.Exists(Path.Combine(work, "BalanceTests", "t1")));
		string screen = game.Run("screen");
		Shows(screen, "BalanceTestEditorPanel/TestList/ContentPanel/ListButton(Clone)/Label", "\"t1\"");
		// A newly saved test has no ability data yet.
		Shows(screen, "BalanceTestEditorPanel/NightIndicatorLabel", "\"Night 1 (no abil data)\"");

		// Programming abilities starts a night, during which the taps below are recorded.
		game.Run("click BalanceTestEditorPanel/ProgramAbilsButton");
		game.Run("wait 1");
		Assert.False(GameSystem.Get().m_isDay);
		AbilCommand cleaver = UnitSystem.Get().m_activeStructureUnits.Find(u => u.m_id == "Cleaver").m_abil;
		// Taps repeat until the cleaver's ability has been used, giving up after 200.
		for (int i = 0; cleaver.m_useCount == 0; i++)
		{
			Assert.True(i < 200, "no cast");
			game.Run("tap 5.5 5.5");
		}
		Until(game, () => GameSystem.Get().m_isDay);
		game.Run("click BalanceTestEditorPanel/TestList/ContentPanel/ListButton(Clone)");
		// Once a night with a cast is recorded, the label drops the "no abil data" note.
		Shows(game.Run("screen"), "BalanceTestEditorPanel/NightIndicatorLabel", "\"Night 1\"");

		game.Run("click BalanceTestEditorPanel/RunSelectedButton");
		Until(game, () => !GameSystem.Get().m_runningBalanceTest);
		string[] csv = File.ReadAllLines(Path.Combine(work, "BalanceTestData1.csv"));
		// The expected header is "Test Name" followed by the first wave's swarm pattern for each
		// night of the first spawn point.
		string header = "Test Name," + string.Join(",", Level.Get().m_spawnPoints[0].m_spawnNights.Select(n => n.m_waves[0].m_swarmPattern));
		foreach (string stat in new[] { "Total Damage", "Ability Damage" })
		{
			// Each stat block is its title line, the header, a line "t1,<positive whole number>"
			// and an empty line.
			int i = Array.IndexOf(csv, stat);
			Assert.Equal((header, ""), (csv[i + 1], csv[i + 3]));
			Assert.Matches("^t1,[1-9][0-9]*$", csv[i + 2]);
		}
		NoErrors();
	}

	[Fact]
	public void DebugPanelCheatsOverlaysLevelEndsAndResetsWorkInALevel()
	{
		HostRunner game = Boot("debug");
		Play(game, "Level01");
		DebugButton(game, "VictoryButton");
		// Victory is refused until the cake is placed, and the refusal is logged.
		Assert.Contains("must place cake first", game.Output.ToString());
		game.Run("key DebugMenu");
		foreach (string box in new[] { "UnlimitedResourcesCheckbox", "CakeInvulnerableCheckbox", "FreeAbilsCheckbox" })
		{
			game.Run("click DebugPanel/" + box);
		}
		game.Run("key DebugMenu");
		Place(game, "PlaceCake", 9, 4);
		int workers = Level.Get().m_workerCount;
		// The loop places one more wall than there are workers, and all of them stay, which the
		// unlimited resources cheat allows.
		for (int x = 3; x <= 3 + workers; x++)
		{
			Place(game, "Building1", x + 0.5f, 0.5f);
		}
		Place(game, "Building2", 3.5f, 0.5f);
		Assert.Equal(workers + 1, UnitSystem.Get().m_activeStructureUnits.Count(u => u.m_id == "Wall"));
		game.Run("key ToggleDebugOverlays");
		game.Run("key ToggleFPSCounter");
		string screen = game.Run("screen");
		// The overlays show each spawn point's path length as a positive number, and the game loop
		// label shows the current loop.
		Assert.Matches("Level01/SpawnPoints/Left/UI/PathLength \"[1-9]", screen);
		Shows(screen, "DebugOverlaysPanel/GameLoopLabel", "\"" + GameSystem.Get().m_gameLoop + "\"");
		Assert.Matches("DebugOverlaysPanel/FpsLabel \"[1-9]", screen);

		game.Run("click ReadyDefendButton");
		game.Run("wait 1");
		AbilCommand berries = UnitSystem.Get().m_activeStructureUnits.Find(u => u.m_id == "StrawberryShooter").m_abil;
		workers = Player.Get().m_resources.workers;
		game.Run("tap 3.5 0.5");
		game.Run("wait 0.5");
		game.Run("tap 3.5 0.5");
		game.Run("wait 0.5");
		// With free abilities on, two casts leave the worker count where it was.
		Assert.Equal((2, workers), (berries.m_useCount, Player.Get().m_resources.workers));
		StructureUnit cake = UnitSystem.Get().m_cakeUnit;
		Until(game, () => UnitSystem.Get().m_activeCakeChunks.Count > 0);
		// Once creeps hold a cake chunk, the cake's HP must still be full because the cake is
		// invulnerable.
		Assert.Equal(cake.m_maxHP, cake.m_currentHP);

		game.Run("key DebugMenu");
		game.Run("click DebugPanel/VictoryButton");
		game.Run("wait 1");
		// Victory now goes through: progress records a victory level above zero and the post-level
		// survey appears.
		Assert.True(PlayerProgress.GetVictoryLevelForLevel("Level01") > 0);
		Shows(game.Run("screen"), "PostLevelSurveyPanel/SkipButton", "[Button]");
		game.Run("click DebugPanel/FinishTutorialButton");
		game.Run("click DebugPanel/ResetProgressButton");
		game.Run("click DebugPanel/ResetTutorialButton");
		// Resetting progress and the tutorial takes both counts back to zero, even straight after
		// the tutorial was marked finished.
		Assert.Equal((0, 0), (PlayerProgress.GetVictoryLevelForLevel("Level01"), PlayerProgress.GetTutorialLevelsCompleted()));
		game.Run("key DebugMenu");

		Play(game, "Level01");
		Place(game, "PlaceCake", 9, 4);
		DebugButton(game, "DefeatButton");
		game.Run("wait 1");
		Shows(game.Run("screen"), "VictoryDefeatPanel/RestartLevelButton", "[Button]");
		NoErrors();
	}

	// From the project's root, the editor's working folder: the level's preview, and a test screenshot per language named by the resolution.
	[Fact]
	public void ScreenshotKeysWriteTheLevelsPreviewAndATestScreenshotPerLanguage()
	{
		HostRunner game = Boot("debug");
		Play(game, "Level01");
		// Two folders above the resources root; the preview and test screenshot paths are relative
		// to it.
		Environment.CurrentDirectory = Path.Combine(Engine.ResourcesRoot, "..", "..");
		string preview = GameConstants.C_LEVEL_PREVIEW_PATH + "Level01Preview.png";
		// Existing screenshots are recorded first, so only new files are checked and deleted.
		string[] before = Directory.GetFiles(GameConstants.C_TEST_SCREENSHOT_PATH);
		try
		{
			game.Run("key PreviewScreenshot");
			game.Run("key TestScreenshot");
			game.Run("wait 1");
			Assert.True(File.Exists(preview));
			string[] shots = Directory.GetFiles(GameConstants.C_TEST_SCREENSHOT_PATH).Except(before).ToArray();
			// Each new file name, minus its fixed-length timestamp suffix, must be "1920x1080 - "
			// plus a supported language, one file per language.
			Assert.Equal(GameStrings.Get().m_supportedLanguages.Select(l => "1920x1080 - " + l).Order(), shots.Select(s => Path.GetFileName(s)[..^" - yyyy-MM-dd_HH-mm-ss.png".Length]).Order());
		}
		finally
		{
			// Cleanup runs even if an assertion fails, so the project folder keeps no test output.
			File.Delete(preview);
			Array.ForEach(Directory.GetFiles(GameConstants.C_TEST_SCREENSHOT_PATH).Except(before).ToArray(), File.Delete);
		}
		NoErrors();
	}

	// A demo level won from the debug panel, the victory panel reached (past the post-level survey, where it is asked).
	static void Win(HostRunner game)
	{
		Place(game, "PlaceCake", 9, 4);
		DebugButton(game, "VictoryButton");
		game.Run("wait 1");
		game.Run("click PostLevelSurveyPanel/SkipButton");
		// The victory panel's label line must be present, quoted text and all.
		Shows(game.Run("screen"), "VictoryDefeatPanel/VictoryDefeatLabel", "\"");
	}

	[Fact]
	public void EventDemoPlaysItsLevelsThenTakesAnEmailAndResetsToTheStart()
	{
		HostRunner game = Boot("eventDemo");
		Assert.Equal("SplashScreen", Scene);
		game.Run("click SplashScreenPanel/PlayButton");
		game.Run("wait 1");
		// The demo levels are played in their listed order, each won and continued to the next.
		foreach (string level in GameSystem.Get().m_demoLevels)
		{
			Assert.Equal(level, Scene);
			Win(game);
			Shows(game.Run("screen"), "VictoryDefeatPanel/ContinueButton", "[Button]");
			game.Run("click VictoryDefeatPanel/ContinueButton");
			game.Run("wait 1");
		}
		// OK stays disabled until an email is typed.
		Shows(game.Run("screen"), "DemoCompletePanel/OkButton", "[Button not interactable]");
		game.Run("type DemoCompletePanel/EmailEditBox player@example.com");
		game.Run("click DemoCompletePanel/OkButton");
		game.Run("click DemoCompletePanel/ResetButton");
		game.Run("wait 1");
		// The email is appended to a text file in the data folder, and the reset returns to the
		// splash screen with demo progress cleared.
		Assert.Equal(new[] { "player@example.com" }, File.ReadAllLines(Path.Combine(Data, "emails.txt")));
		Assert.Equal("SplashScreen", Scene);
		Assert.Equal(0, PlayerProgress.GetVictoryLevelForLevel(GameSystem.Get().m_demoLevels[0]));

		game.Run("click SplashScreenPanel/PlayButton");
		game.Run("wait 1");
		Assert.Equal(GameSystem.Get().m_demoLevels[0], Scene);
		// The control-modified reset key also returns to the splash screen from within a level.
		game.Run("key LeftControl+DemoReset");
		game.Run("wait 1");
		Assert.Equal("SplashScreen", Scene);
		NoErrors();
	}

	[Fact]
	public void StageDemoReturnsToTheSplashScreenAndFreeDemoEndsOnItsCompletePanel()
	{
		HostRunner game = Boot("stageDemo");
		game.Run("click SplashScreenPanel/PlayButton");
		game.Run("wait 1");
		Assert.Equal(GameSystem.Get().m_stageDemoLevel, Scene);
		Win(game);
		game.Run("click VictoryDefeatPanel/ContinueButton");
		game.Run("wait 1");
		// Winning the stage demo level continues to its completion splash scene, not to the next
		// level.
		Assert.Equal(GameSystem.Get().m_stageDemoCompleteSplashScreenLevel.m_id, Scene);

		game = Boot("freeDemo");
		game.Run("click SplashScreenPanel/PlayButton");
		game.Run("wait 1");
		// The free demo starts with the tutorial; finishing it opens the world map.
		Assert.Equal(GameSystem.Get().m_tutorialLevels[0], Scene);
		game.Run("key DebugMenu");
		game.Run("click DebugPanel/FinishTutorialButton");
		game.Run("wait 1");
		Assert.Equal("WorldMap", Scene);
		game.Run("click DebugPanel/CompleteAllLevelsButton");
		game = Boot("freeDemo");
		game.Run("click SplashScreenPanel/PlayButton");
		game.Run("wait 1");
		string screen = game.Run("screen");
		// With every level complete, the free demo shows its completion panel and the map keeps
		// Level06 hidden.
		Shows(screen, "FreeDemoCompletePanel/OkButton", "[Button]");
		Assert.Contains("World1/Level04 ", screen);
		Assert.DoesNotContain("World2/Level06 ", screen);
		NoErrors();
	}
}
