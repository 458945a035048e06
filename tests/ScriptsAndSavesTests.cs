/*
 * Plays the game through a host runner using text commands such as key, click, mouse, tap, wait
 * and screen, and checks state read directly from the game's singletons. The tests cover the
 * Tutorial02 script, level hints, path-preview rock tinting, levels that set debug state, resume
 * saves (including a refused edited one), the time rewinder, and debug saves loaded by day, by
 * night or played back. The helpers build on each other: Run fails the test on any printed
 * "error:", and Runs, Place, BuildDefence, Until and NightToDay all go through it. Each test calls
 * Boot first, then either Load or a world-map click, and ends with NoErrors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ProtoClasses;
using UnityEngine;
using Xunit;

// Level scripts and tutorials, and resume saves, the time rewinder and debug saves with their list, played through the host.
// Maps are 12x8 (Assets/LevelScenes.cs): the cake goes at 9 4; a building button places where the mouse is, so it is clicked with the mouse off the grid.
public class ScriptsAndSavesTests : HostTests
{
	/// <summary>
	/// Replaced on every Boot, so Run and every helper always drive the most recent game run.
	/// </summary>
	HostRunner m_game;

	// A new debug run of the game on this test's data folder (it starts on the world map).
	void Boot() => m_game = Boot(m_dir, "debug", true);

	string Run(string line)
	{
		// Checking the printed output of every command means a failing step stops the test where
		// it happened rather than at a later assertion.
		string printed = m_game.Run(line);
		Assert.DoesNotContain("error:", printed);
		return printed;
	}

	/// <summary>
	/// The lines run in order, and the first failing one ends the sequence.
	/// </summary>
	void Runs(params string[] lines) => Array.ForEach(lines, l => Run(l));

	/// <summary>
	/// Read at each use rather than kept in a field, so it is fetched again after a reboot.
	/// </summary>
	static GameSystem Game => GameSystem.Get();

	// From the debug level list, debug menus closed again.
	void Load(string level)
	{
		// The button's clone index is the level's position in m_levelList, so the list on screen
		// is assumed to follow that order.
		Runs("key DebugMenu", "click LevelSelectList/ContentPanel/ListButton(Clone)[" + Game.m_levelList.FindIndex(l => l.m_id == level) + "]",
			"click DebugPanel/CloseButton", "wait 1");
		// Confirms that the clicked button opened the intended level.
		Assert.Equal(level, Game.m_activeLevelID);
	}

	/// <summary>
	/// The mouse moves onto the target before the tap so that placement happens there; the short
	/// waits let the button and the placement take effect.
	/// </summary>
	void Place(string button, float x, float y) => Runs("mouse 13.5 7.5", "click BuildingPanel/" + button, "wait 0.1", $"mouse {x} {y}", $"tap {x} {y}", "wait 0.2");

	/// <summary>
	/// Building buttons by slot: slot 1 builds a wall and slot 2 a strawberry tower, which is
	/// placed on top of a wall.
	/// </summary>
	const string C_WALL = "BuildingButtonsContainer/BuildingButton1", C_STRAWBERRY = "BuildingButtonsContainer/BuildingButton2";

	// Cake, and a strawberry tower on a wall beside its path, built.
	void BuildDefence(float x, float y)
	{
		Place("CakeButton", 9, 4);
		// The wall must come first, because the strawberry tower in the next step goes onto the
		// same cell.
		Place(C_WALL, x, y);
		Place(C_STRAWBERRY, x, y);
		// Gives the builds time to finish before the caller readies the night.
		Run("wait 3");
	}

	/// <summary>
	/// Polls in 0.25-second game-time steps, so a limit of 40 allows at most 160 waits; the final
	/// check lets a condition that became true on the last step still pass.
	/// </summary>
	void Until(Func<bool> done, float seconds)
	{
		for (float t = 0; t < seconds && !done(); t += 0.25f)
		{
			Run("wait 0.25");
		}
		Assert.True(done());
	}

	void NightToDay(int day)
	{
		// Starts the night and toggles the speed, so that a whole night fits within the 40-second
		// limit.
		Runs("click ReadyDefendButton", "click SpeedToggleButton");
		Until(() => Game.m_isDay && Game.m_currentDay == day, 40);
	}

	// The tutorial panel's text, or null when it is hidden.
	string Hint() => Regex.Match(Run("screen"), "(?m)UI/TutorialPanel/TutorialTextLabel \"(.*)\"").Groups[1].Value is string s && s.Length > 0 ? s : null;

	/// <summary>
	/// The expected text is the localised string for the key, so a hidden panel (null) fails the
	/// comparison.
	/// </summary>
	void Shows(string key) => Assert.Equal(GameStrings.String(key), Hint());

	// The ready button's state on screen: "Button", "Button not interactable", or null when hidden.
	string Ready() => Regex.Match(Run("screen"), "(?m)UI/ReadyDefendButton .*\\[(.*)\\]$").Groups[1].Value is string s && s.Length > 0 ? s : null;

	// A click-to-continue panel takes a tap once it has been up a second.
	void Continue() => Runs("wait 1.1", "tap 2.5 2.5", "wait 0.2");

	// The save list's button for that save file (the list is rebuilt, newest first, at each save).
	string SaveButton(string file)
	{
		// The first list clone has no index suffix while later ones carry [n], which is why the
		// index group is optional; the label must equal the file name exactly.
		string path = Regex.Match(Run("screen"), "(?m)(SaveSelectList/ContentPanel/ListButton\\(Clone\\)(\\[\\d+\\])?)/Label \"" + file + "\"").Groups[1].Value;
		Assert.NotEmpty(path);
		return path;
	}

	/// <summary>
	/// Sorted so that two snapshots compare equal whatever order the unit list keeps.
	/// </summary>
	static List<(string, float, float)> Structures() => UnitSystem.Get().m_activeStructureUnits.Select(s => (s.m_id, (float)s.GetPosition().x, (float)s.GetPosition().y)).OrderBy(s => s).ToList();

	/// <summary>
	/// Positions are compared exactly, so callers pass the same half-cell coordinates they used
	/// when placing.
	/// </summary>
	static bool Has(string id, float x, float y) => Structures().Contains((id, x, y));

	static int Gold => Player.Get().m_resources.gold;

	/// <summary>
	/// Totals strawberryFired across all ability usage records; a count of 1 means exactly one cast
	/// since the data was last reset.
	/// </summary>
	static int StrawberryCasts => DataCollection.Get().abilityUsageData.Sum(a => a.strawberryFired);

	[Fact]
	public void Tutorial02StepsLeadFromTheCakeAndWallsThroughTheFirstNightToTheSecond()
	{
		Boot();
		Load("Tutorial02");
		Shows("Tutorial02/Step0");
		// At step 0 neither the ready button nor the cake button is on screen yet.
		Assert.Null(Ready());
		Assert.DoesNotContain("BuildingPanel/CakeButton ", Run("screen"));
		Continue();
		Shows("Tutorial02/Step1");
		Continue();
		Shows("Tutorial02/Step2");
		Assert.Contains("BuildingPanel/CakeButton ", Run("screen"));
		// Placing the cake moves the script straight on to step 4.
		Place("CakeButton", 9, 4);
		Shows("Tutorial02/Step4");
		Continue();
		Shows("Tutorial02/Step5");
		Continue();
		Shows("Tutorial02/Step6");
		// Step 6 waits for a tap on the map after two seconds, which leads to step 8.
		Runs("wait 2", "tap 5.5 5.5", "wait 0.2");
		Shows("Tutorial02/Step8");
		Continue();
		Shows("Tutorial02/Step9");
		Continue();
		Shows("Tutorial02/Step10");
		// The first wall brings step 11, and the next two walls finish the wall step and bring
		// step 12.
		Place(C_WALL, 6.5f, 4.5f);
		Shows("Tutorial02/Step11");
		Place(C_WALL, 6.5f, 3.5f);
		Place(C_WALL, 6.5f, 2.5f);
		Shows("Tutorial02/Step12");
		Continue();
		Shows("Tutorial02/Step13");
		Continue();
		Shows("Tutorial02/Step15");
		// After step 15 the ready button becomes usable.
		Assert.Equal("Button", Ready());

		Runs("click ReadyDefendButton", "wait 0.5");
		Assert.False(Game.m_isDay);
		Assert.Null(Hint());
		// 7.5 seconds into the night, step 19 appears and the special tutorial pause holds the
		// game.
		Run("wait 7.5");
		Shows("Tutorial02/Step19");
		Assert.True(Game.m_specialTutorialPause);
		// The tap casts the strawberry ability once, which brings step 22.
		Runs("tap 5.5 5.5", "wait 3.5");
		Assert.Equal(1, StrawberryCasts);
		Shows("Tutorial02/Step22");
		Continue();
		Shows("Tutorial02/Step23");
		Continue();
		Shows("Tutorial02/Step24");
		Continue();
		Assert.Null(Hint());
		Until(() => Game.m_isDay, 30);
		Run("wait 0.5");
		Shows("Tutorial02/Step26");
		// On day two the ready button shows but stays disabled until the strawberry tower is
		// placed, after which it becomes a plain button.
		Assert.Equal("Button not interactable", Ready());
		Continue();
		Shows("Tutorial02/Step27");
		Continue();
		Shows("Tutorial02/Step28");
		Place(C_STRAWBERRY, 6.5f, 3.5f);
		Shows("Tutorial02/Step29");
		Assert.Equal("Button", Ready());
		Runs("click ReadyDefendButton", "wait 0.5");
		Assert.False(Game.m_isDay);
		Assert.Null(Hint());
		NoErrors();
	}

	[Fact]
	public void LevelHintsAppearOnceTheCakeIsDownAndClearOnHarvestClickOrChop()
	{
		Boot();
		Load("Level01");
		// Level01 shows no hint until the cake is down.
		Assert.Null(Hint());
		Place("CakeButton", 9, 4);
		Shows("Level01/Step3");
		GameObject wheatArrow = ((Level01)Level.Get().m_optionalLevelSpecificScript).m_wheatArrow;
		Assert.True(wheatArrow.activeSelf);
		// CommandButton1 of the radial menu opened over the wheat assigns a harvest job, which
		// both clears the hint and hides the wheat arrow.
		Runs("mouse 4.5 1.5", "click RadialMenu(Clone)/CommandButton1", "wait 0.3");
		Assert.Contains(Player.Get().m_activeWorkers, w => w && w.m_job == WorkerJob.harvest);
		Assert.Null(Hint());
		Assert.False(wheatArrow.activeSelf);

		// For these levels, the hint after the cake is cleared by a click to continue.
		foreach (string level in new[] { "Level04", "Level07" })
		{
			Load(level);
			Assert.Null(Hint());
			Place("CakeButton", 9, 4);
			Shows(level + "/Step1");
			Continue();
			Assert.Null(Hint());
		}

		Load("Level08");
		Place("CakeButton", 9, 4);
		Shows("Level08/Step1");
		// On Level08 the hint clears once a worker is given a chop job from the radial menu.
		Runs("mouse 4.5 5.5", "click RadialMenu(Clone)/CommandButton1", "wait 0.3");
		Assert.Contains(Player.Get().m_activeWorkers, w => w && w.m_job == WorkerJob.chop);
		Assert.Null(Hint());
		NoErrors();
	}

	[Fact]
	public void RocksFlashOnThePreviewedPathBalanceTestSetsAndRestoresDebugStateAndLevel05DemoHintsOnDayTwo()
	{
		Boot();
		Load("Level06");
		// The cake is held over 9 4 without tapping, so its path preview stays up while frames are
		// sampled.
		Runs("mouse 13.5 7.5", "click BuildingPanel/CakeButton", "mouse 9 4");
		// Rocks are keyed by grid cell, written as "x,y".
		Dictionary<string, BroAntThrowable> rocks = UnitSystem.Get().m_activeUnits.OfType<BroAntThrowable>().ToDictionary(r => r.m_gridPosition.x + "," + r.m_gridPosition.y);
		List<Color> rock1 = new List<Color>(), rock2 = new List<Color>(), offPath = new List<Color>();
		// Ten frames are sampled: rocks on the previewed path must dip below full alpha in at
		// least one of them, while the rock off the path must stay opaque in all of them.
		for (int i = 0; i < 10; i++)
		{
			Run("frames 1");
			rock1.Add(rocks["2,4"].GetTintColor());
			rock2.Add(rocks["5,4"].GetTintColor());
			offPath.Add(rocks["3,1"].GetTintColor());
		}
		Assert.Contains(rock1, c => c.a < 1);
		Assert.Contains(rock2, c => c.a < 1);
		Assert.All(offPath, c => Assert.Equal(1, c.a));
		// Placing the cake ends the preview, and every rock returns to full alpha.
		Runs("tap 9 4", "wait 0.2");
		Assert.All(rocks.Values, r => Assert.Equal(1, r.GetTintColor().a));

		// The same settings object is checked after both loads: BalanceTest turns all three flags
		// on, and Level05Demo turns them all off again.
		DebugSettings debug = Game.m_debugSettings;
		Load("BalanceTest");
		Assert.True(debug.m_cakeInvulnerable && debug.m_unlimitedResources && debug.m_debugOverlaysEnabled);
		Load("Level05Demo");
		Assert.False(debug.m_cakeInvulnerable || debug.m_unlimitedResources || debug.m_debugOverlaysEnabled);

		BuildDefence(7.5f, 2.5f);
		Assert.Null(Hint());
		// Level05Demo shows no hint on day one, then Level01's step 3 hint on day two.
		NightToDay(2);
		Run("wait 0.5");
		Shows("Level01/Step3");
		NoErrors();
	}

	[Fact]
	public void ResumeSaveFromTheDayTransitionRestoresTheLevelAfterQuittingAndATamperedOneIsRefused()
	{
		Boot();
		// Enters through the world map so that the resume save for Level01 is written.
		Runs("click World1/Level01", "click MapNodePopupPanel/PlayResumeButton", "wait 1");
		BuildDefence(6.5f, 4.5f);
		NightToDay(2);
		// The last state in the resume save is the morning of day 2, written at the day
		// transition.
		GameStateProto saved = ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_RESUME_SAVE_DIR, "Level01").m_gameStates.Last();
		Assert.True(saved.m_isDay);
		Assert.Equal(2, saved.m_currentDay);
		// This wall is built after the day-2 save, yet it appears again after the reboot, so
		// leaving through the settings panel writes the resume save once more.
		Place(C_WALL, 6.5f, 5.5f);
		Run("wait 3");
		List<(string, float, float)> structures = Structures();
		int gold = Gold;
		Runs("click UI/SettingsButton", "click SettingsPanel/ExitToDesktopButton");
		// Exit to desktop ends the host run.
		Assert.True(m_game.Done);

		Boot();
		Run("click World1/Level01");
		// After the reboot, the popup's button offers to resume rather than play.
		Assert.Contains("MapNodePopupPanel/PlayResumeButton/Label \"" + GameStrings.String("UI/MapNodePopupPanel/ResumeString") + "\"", Run("screen"));
		Runs("click MapNodePopupPanel/PlayResumeButton", "wait 2");
		Assert.Equal((2, true, gold), (Game.m_currentDay, Game.m_isDay, Gold));
		Assert.Equal(structures, Structures());
		Assert.True(Has("Wall", 6.5f, 5.5f));

		SaveGameProto tampered = ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_RESUME_SAVE_DIR, "Level01");
		// Adds 100 gold to the last saved state and writes the file back, so its contents no
		// longer match what the game wrote.
		tampered.m_gameStates.Last().m_gold += 100;
		ProtoIO.SaveObjectToFile(tampered, GameConstants.C_RESUME_SAVE_DIR, "Level01", true);
		Boot();
		Runs("click World1/Level01", "click MapNodePopupPanel/PlayResumeButton", "wait 2");
		Assert.Equal("Level01", Game.m_activeLevelID);
		// The edited save is refused: Level01 starts fresh on day 1 with the first day's gold and
		// no cake.
		Assert.Equal((1, true, Level.Get().m_goldPerDay[0]), (Game.m_currentDay, Game.m_isDay, Gold));
		Assert.Null(UnitSystem.Get().m_cakeUnit);

		// The game paused twice in a night: each time the resume save is written up to the day before, and the night stays in the game's save.
		BuildDefence(6.5f, 4.5f);
		NightToDay(2);
		Run("click ReadyDefendButton");
		// The night has begun, so the game's own save already holds a night state.
		int states = Game.m_saveGame.m_gameStates.Count;
		Engine.ApplicationPause(true);
		Engine.ApplicationPause(true);
		saved = ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_RESUME_SAVE_DIR, "Level01").m_gameStates.Last();
		// Both pauses leave the resume save at day 2 daytime and add no state to the game's save.
		Assert.Equal((2, true), (saved.m_currentDay, saved.m_isDay));
		Assert.Equal(states, Game.m_saveGame.m_gameStates.Count);
		Assert.False(Game.m_saveGame.m_gameStates.Last().m_isDay);
		NoErrors();
	}

	[Fact]
	public void TimeRewinderGoesBackToTheNightsEveByNightAndToThePreviousDayByDay()
	{
		Boot();
		Load("Level01");
		BuildDefence(6.5f, 4.5f);
		int day1Gold = Gold;
		NightToDay(2);
		Place(C_WALL, 6.5f, 5.5f);
		int day2Gold = Gold;
		Run("click ReadyDefendButton");
		// Waits until enemies exist, so the first rewind happens in the middle of the night.
		Until(() => UnitSystem.Get().m_activeEnemyUnits.Count > 0, 10);

		Runs("click TimeRewinderButton", "wait 1");
		// Rewinding during the night restores day 2 as it stood at the eve, with the wall, day 2's
		// gold and no enemies.
		Assert.Equal((2, true, day2Gold), (Game.m_currentDay, Game.m_isDay, Gold));
		Assert.Empty(UnitSystem.Get().m_activeEnemyUnits);
		Assert.True(Has("Wall", 6.5f, 5.5f));

		// Rewinding again during the day goes back to day 1, before the wall was built.
		Runs("click TimeRewinderButton", "wait 1");
		Assert.Equal((1, true, day1Gold), (Game.m_currentDay, Game.m_isDay, Gold));
		Assert.True(Has("Cake", 9, 4) && Has("StrawberryShooter", 6.5f, 4.5f));
		Assert.False(Has("Wall", 6.5f, 5.5f));
		NoErrors();
	}

	[Fact]
	public void DebugSaveIsListedAndLoadsADayANightWithItsAbilityCastAndPlaysBackAllNights()
	{
		Boot();
		Load("Level01");
		BuildDefence(6.5f, 4.5f);
		// The tap on the tower during the night casts the strawberry ability once, and that cast
		// is recorded.
		Runs("click ReadyDefendButton", "click SpeedToggleButton", "wait 1", "tap 6.5 4.5", "wait 1");
		Assert.Equal(1, StrawberryCasts);
		Until(() => Game.m_isDay, 40);
		int gold = Gold;
		// This wall is built before saving, but loading day 2 below does not show it, because a
		// day loads as it began.
		Place(C_WALL, 6.5f, 5.5f);

		Runs("key DebugMenu", "type DebugPanel/SaveNameEditBox mysave", "click DebugPanel/SaveButton");
		// The debug save is written under the save directory with the typed name.
		Assert.True(File.Exists(Path.Combine(m_dir, GameConstants.C_SAVE_DIR, "mysave")));
		Run("click " + SaveButton("mysave"));
		// The selected save's day counter reads "1/2", meaning two days are recorded.
		Assert.Contains("SaveSelectList/DayCountLabel \"1/2\"", Run("screen"));

		// Slider position 2 selects day 2, which is then loaded as a day.
		Runs("slide SaveSelectList/Slider 2", "click SaveSelectList/LoadDayButton", "wait 1");
		Assert.Equal((2, true, gold), (Game.m_currentDay, Game.m_isDay, Gold));
		Assert.True(Has("Cake", 9, 4) && Has("StrawberryShooter", 6.5f, 4.5f));
		Assert.False(Has("Wall", 6.5f, 5.5f));

		// With ability playback checked, loading night 1 resets the cast count to 0, and the
		// recorded cast happens again within 3 seconds.
		Runs("key DebugMenu", "click SaveSelectList/PlaybackAbilsCheckbox", "slide SaveSelectList/Slider 1", "click SaveSelectList/LoadNightButton", "wait 0.5");
		Assert.Equal((1, false), (Game.m_currentDay, Game.m_isDay));
		Assert.True(Has("StrawberryShooter", 6.5f, 4.5f));
		Assert.Equal(0, StrawberryCasts);
		Until(() => StrawberryCasts == 1, 3);

		Run("key DebugMenu");
		// Playing back every night starts at night 1, replays its cast, and carries on to day 2.
		Runs("click " + SaveButton("mysave"), "click SaveSelectList/PlaybackAllButton", "wait 0.5");
		Assert.Equal((1, false, 0), (Game.m_currentDay, Game.m_isDay, StrawberryCasts));
		Until(() => StrawberryCasts == 1, 3);
		Until(() => Game.m_isDay, 40);
		Assert.Equal(2, Game.m_currentDay);
		NoErrors();
	}
}
