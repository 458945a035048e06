using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// A level played through the host in a debug run: building by day, the towers' abilities at night, and the HUD.
public class DayTests : IDisposable
{
	readonly string m_data = Path.Combine(Path.GetTempPath(), "DayTests", Guid.NewGuid().ToString("N"));
	HostRunner m_game;

	public void Dispose()
	{
		m_game?.Dispose();
		Engine.Reset();
		if (Directory.Exists(m_data))
		{
			Directory.Delete(m_data, true);
		}
	}

	string Run(string command) => m_game.Run(command);

	// The units list without the game loop count.
	string Units() => Regex.Replace(Run("units"), " loop \\d+", "");

	// A debug run that loads a level from the debug level list, the given debug checkboxes ticked on the way.
	void Play(string level, params string[] checkboxes)
	{
		if (m_game == null)
		{
			m_game = new HostRunner(m_data, null, "debug", true);
			m_game.Start();
			Run("wait 3");
		}
		Run("key DebugMenu");
		foreach (string box in checkboxes)
		{
			Run("click DebugPanel/" + box);
		}
		Run("click LevelSelectList/ContentPanel/ListButton(Clone)[" + GameSystem.Get().m_levelList.FindIndex(l => l.m_id == level) + "]");
		Run("wait 2");
		Run("click DebugPanel/CloseButton");
	}

	// The cursor onto world point x, y, then a tap there (placement is checked a frame behind the cursor).
	void Tap(float x, float y)
	{
		string at = string.Format(CultureInfo.InvariantCulture, "{0} {1}", x, y);
		Run("mouse " + at);
		Run("tap " + at);
	}

	void Place(string start, float x, float y)
	{
		Run(start);
		Tap(x, y);
	}

	// The radial menu's button showing that command's icon is clicked.
	void Command(string icon)
	{
		Match button = Regex.Match(Run("screen"), "(?m)^(RadialMenu\\(Clone\\)/CommandButton\\d+)/CommandImage image=" + Regex.Escape(icon) + "$");
		Assert.True(button.Success, "no command " + icon);
		Run("click " + button.Groups[1].Value);
	}

	// Runs the command every quarter second of game time until its output matches.
	string Until(string command, string pattern, float seconds = 60)
	{
		for (float t = 0; t < seconds; t += 0.25f)
		{
			string output = Run(command);
			if (Regex.IsMatch(output, pattern))
			{
				return output;
			}
			Run("wait 0.25");
		}
		throw new Xunit.Sdk.XunitException("no " + pattern + " after " + seconds + " s of " + command);
	}

	static StructureUnit Structure(string id) => UnitSystem.Get().m_activeStructureUnits.Single(s => s.m_id == id && s.m_isAlive);

	static string Resources(string units) => Regex.Match(units, "(?m)^resources: .*$").Value;

	static void Has(string units, string id, string at, string state) => Assert.Matches("(?m)^" + id + " #\\d+ \\(" + Regex.Escape(at) + "\\) .* " + state + "$", units);

	static string Label(string screen, string path) => Regex.Match(screen, "(?m)" + Regex.Escape(path) + " \"(.*)\"").Groups[1].Value;

	[Fact]
	public void ByDayTheCakeWallsAndTowersGoDownAndWorkersHarvestChopSellUpgradeAndTurnThem()
	{
		Play("Level01");
		Run("click BuildingPanel/CakeButton");
		Tap(9, 4);
		Run("mouse 4.5 1.5");
		Command("Commands/Harvest");
		string units = Units();
		Has(units, "Cake", "9, 4", "underConstruction");
		Has(units, "Wheat", "4.5, 1.5", "workerAssigned");
		Assert.Equal("resources: workers 3 gold 30 upgradium 0", Resources(units));

		Play("Level08", "CakeInvulnerableCheckbox", "UnlimitedResourcesCheckbox");
		Run("click NewThingUnlockedPanel/ContinueButton");
		Place("key PlaceCake", 9, 4);
		// A wall on the spawn point's only way out would block the creeps' path: refused, and placement goes on.
		string before = Units();
		Place("click BuildingPanel/BuildingButtonsContainer/BuildingButton1", 0.5f, 4.5f);
		Assert.Equal(before, Units());
		Assert.Equal(PlacementMode.grid, Player.Get().m_placementMode);
		Run("key Cancel");
		Place("click BuildingPanel/BuildingButtonsContainer/BuildingButton1", 3.5f, 5.5f);
		Place("click BuildingPanel/BuildingButtonsContainer/BuildingButton2", 3.5f, 5.5f);
		Place("click BuildingPanel/BuildingButtonsContainer/BuildingButton1", 5.5f, 5.5f);
		Place("click BuildingPanel/BuildingButtonsContainer/BuildingButton7", 5.5f, 4.5f);
		Run("mouse 4.5 5.5");
		Command("Commands/Chop");
		units = Units();
		Has(units, "Cake", "9, 4", "underConstruction");
		Has(units, "StrawberryShooter", "3.5, 5.5", "underConstruction");
		Has(units, "RollingPin", "5.5, 4.5", "underConstruction");
		Has(units, "Carrot", "4.5, 5.5", "workerAssigned");
		Assert.Equal(4, Regex.Matches(units, "(?m)^Worker .* build$").Count);
		Assert.Equal("resources: workers 1 gold 28 upgradium 0", Resources(units));
		StructureUnit berry = Structure("StrawberryShooter"), pin = Structure("RollingPin");
		Assert.Same(berry, UnitSystem.Get().m_activeStructureUnits.Single(s => s.m_id == "Wall" && s.m_gridPosition == new GridCoords(3, 5)).m_unitMountedOnThisStructure);
		Assert.Equal(FVector2.down, pin.m_facing);

		Run("click ReadyDefendButton");
		// Day 2 starts with egg-birds bringing the dropped slices home; the ready button waits for them.
		Until("screen", "(?m)^GameSystem/UI/ReadyDefendButton image=\\S+ \\[Button\\]$");
		units = Units();
		Assert.Contains("\nday 2", units);
		Assert.DoesNotContain("CakeChunk", units);
		Has(units, "StrawberryShooter", "3.5, 5.5", "active");
		Assert.Equal("resources: workers 6 gold 58 upgradium 0", Resources(units));
		// The chopped carrot now takes a tower.
		Place("click BuildingPanel/BuildingButtonsContainer/BuildingButton3", 4.5f, 5.5f);
		Has(Units(), "Frosting", "4.5, 5.5", "underConstruction");

		Run("mouse 3.5 5.5");
		Command("Commands/Sell");
		Assert.Equal("resources: workers 4 gold 56 upgradium 0", Resources(Units()));
		Assert.Equal(StructureStates.underDeconstruction, berry.m_state);
		Run("mouse 7.5 1.5");
		Run("mouse 3.5 5.5");
		Command("Commands/Cancel");
		Assert.Equal("resources: workers 5 gold 48 upgradium 0", Resources(Units()));
		Assert.Equal(StructureStates.active, berry.m_state);
		Run("mouse 7.5 1.5");
		Run("mouse 3.5 5.5");
		Command("Upgrades/BiggerBerries/Description");
		Assert.Equal("resources: workers 4 gold 48 upgradium -1", Resources(Units()));
		Assert.Equal(StructureStates.upgrading, berry.m_state);
		Assert.Equal("BiggerBerries", Assert.Single(berry.m_upgrades).m_id);

		Run("mouse 5.5 4.5");
		Command("Commands/FaceLeft");
		Assert.Equal(FVector2.left, pin.m_facing);
		Assert.Empty(m_game.Errors);
	}

	[Fact]
	public void AtNightEachTowersAbilitySpendsAnEggStartsItsCooldownAndIsRecordedForReplay()
	{
		Play("BalanceTest");
		Place("key PlaceCake", 9, 4);
		for (int x = 1; x <= 5; x++)
		{
			Place("key Building1", x + 0.5f, 5.5f);
		}
		// Walls above the creeps' row with a tower each (hotkeys: 2 strawberry, 3 frosting, 4 watermelon, 5 cleaver, 6 carrot), and
		// the rolling pin on the frosting's wall, facing up.
		string[] towers = { "Frosting", "Cleaver", "CarrotTower", "WatermelonCatapult", "StrawberryShooter", "RollingPin" };
		Place("key Building3", 2.5f, 5.5f);
		Place("key Building5", 1.5f, 5.5f);
		Place("key Building6", 5.5f, 5.5f);
		Place("key Building4", 4.5f, 5.5f);
		Place("key Building2", 3.5f, 5.5f);
		Place("key Building7", 2.5f, 6.5f);
		AbilCommand[] abils = towers.Select(id => Structure(id).m_abil).ToArray();
		Run("click ReadyDefendButton");
		Until("units", "(?m)^night 1 ");
		Assert.Equal("resources: workers 6 gold 20 upgradium 0", Resources(Units()));
		for (int i = 0; abils[1].m_caster.m_towerComponent.EnemiesInRange().Count == 0; i++)
		{
			Assert.True(i < 600, "no creep came by the cleaver");
			Run("frames 1");
		}

		// Frosting, cleaver, strawberry and rolling pin cast when selected; the carrot volley aims along a line, the watermelon at a point.
		Tap(2.5f, 5.5f);
		Tap(1.5f, 5.5f);
		Tap(5.5f, 5.5f);
		Tap(0.5f, 4.5f);
		Tap(4.5f, 5.5f);
		Tap(3.5f, 4.5f);
		Tap(3.5f, 5.5f);
		Tap(2.5f, 6.5f);
		Run("wait 0.5");
		Assert.Equal("resources: workers 0 gold 20 upgradium 0", Resources(Units()));
		Assert.All(abils, a => Assert.True(a.m_useCount == 1 && a.IsOnCooldown(), a.m_caster.m_id));
		var save = GameSystem.Get().m_saveGame;
		var casts = save.m_gameStates[Util.StateIndexForSpecificState(save, 1, false)].m_abilitiesCast;
		Assert.Equal(abils.Select(a => a.m_caster.m_tag), casts.Select(c => c.m_casterUnitTag));
		Assert.Equal((0.5f, 4.5f), (casts[2].m_targetPointX, casts[2].m_targetPointY));
		Assert.Equal((3.5f, 4.5f), (casts[3].m_targetPointX, casts[3].m_targetPointY));
		var used = DataCollection.Get().abilityUsageData[0];
		Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, new[] { used.frostingFired, used.cleaverFired, used.carrotFired, used.watermelonFired, used.strawberryFired, used.rollingPinFired });

		// On cooldown the frosting refuses: no egg, no cast.
		Tap(2.5f, 5.5f);
		Assert.Equal("resources: workers 0 gold 20 upgradium 0", Resources(Units()));
		Assert.Equal(6, casts.Count);

		// A carrot below the creeps' row aimed straight up: every missile of its fan sets off upward, before it homes in.
		Play("BalanceTest");
		Place("key PlaceCake", 9, 4);
		Place("key Building1", 5.5f, 2.5f);
		Place("key Building6", 5.5f, 2.5f);
		Run("click ReadyDefendButton");
		for (int i = 0; !UnitSystem.Get().m_activeEnemyUnits.Exists(e => e.GetPosition().x > 4.5f); i++)
		{
			Assert.True(i < 600, "no creep came by the carrot");
			Run("frames 1");
		}
		Tap(5.5f, 2.5f);
		Tap(5.5f, 6.5f);
		Dictionary<ProjectileUnit, FVector2> launched = new Dictionary<ProjectileUnit, FVector2>();
		Dictionary<ProjectileUnit, bool> upward = new Dictionary<ProjectileUnit, bool>();
		for (int i = 0; i < 60; i++)
		{
			Run("frames 1");
			foreach (ProjectileUnit missile in UnityEngine.Object.FindObjectsOfType<ProjectileUnit>().Where(p => p.m_id == "CarrotMissile" && p.m_isAlive))
			{
				if (!launched.TryAdd(missile, missile.GetPosition()) && missile.GetPosition() != launched[missile])
				{
					upward.TryAdd(missile, missile.GetPosition().y > launched[missile].y);
				}
			}
		}
		Assert.Equal(4, launched.Count);
		Assert.Equal(new[] { true, true, true, true }, upward.Values);
		Assert.Empty(m_game.Errors);
	}

	static int Eggbirds(string screen) => Regex.Matches(screen, "(?m)^GameSystem/UI/ResourcesPanel/EggCarton/EggCarton(Back|Front)Row/CartonEggbird").Count;

	static float Timer(string screen) => float.Parse(Regex.Match(screen, "SpawnPointUI/TimerBar .*\\[Slider (\\S+)\\]").Groups[1].Value, CultureInfo.InvariantCulture);

	[Fact]
	public void HudFollowsFlourAndEggsListsTheWavesAndTimesThemAndSpeedsPausesAndStepsTheNight()
	{
		Play("Level08");
		Run("click NewThingUnlockedPanel/ContinueButton");
		string screen = Run("screen");
		Assert.Equal("50", Label(screen, "FlourPanel/FlourLabel"));
		Assert.Equal(6, Eggbirds(screen));
		// Level08's spawn XML: four ants and a trojan horse on night 1; ants with a centipede, then with the queen.
		Assert.Equal("Night 1/3", Label(screen, "SpawnPreviewPanel/WaveCountLabel"));
		Assert.Matches("SpawnPreviewPanel/WavesControl/SpawnPreviewWave\\(Clone\\)\\[0\\] image=Ant .*\\n.*\\n.*CountLabel \"4\"", screen);
		Assert.Matches("SpawnPreviewPanel/WavesControl/SpawnPreviewWave\\(Clone\\)\\[1\\] image=TrojanHorse .*\\n.*\\n.*CountLabel \"1\"", screen);
		Run("click SpawnPreviewPanel/AllWavesButton");
		screen = Run("screen");
		for (int night = 1; night <= 3; night++)
		{
			Assert.Equal("Night " + night + "/3", Label(screen, "AllWavesSpawnWave(Clone)[" + (night - 1) + "]/WaveCountLabel"));
		}
		Assert.Matches("AllWavesSpawnWave\\(Clone\\)\\[1\\]/WavesControl/SpawnPreviewWave\\(Clone\\)\\[1\\] image=Centipede ", screen);
		Assert.Matches("AllWavesSpawnWave\\(Clone\\)\\[2\\]/WavesControl/SpawnPreviewWave\\(Clone\\)\\[1\\] image=QueenAnt ", screen);
		Run("click SpawnPreviewPanel/AllWavesButton");
		Assert.DoesNotContain("AllWavesPanel", Run("screen"));

		Run("hover BuildingPanel/BuildingButtonsContainer/BuildingButton2");
		string tip = Label(Run("screen"), "Tooltips/Tooltip(Clone)/Text");
		Assert.Contains("Strawberry shooter", tip);
		Assert.EndsWith(GameStrings.String("UI/BuildingButton/Hotkey") + "2", tip);
		// The build bar's hotkeys start a placement: 1 the wall, 2 the strawberry shooter on it.
		Place("key PlaceCake", 9, 4);
		Place("key Building1", 3.5f, 5.5f);
		Place("key Building2", 3.5f, 5.5f);
		Has(Units(), "StrawberryShooter", "3.5, 5.5", "underConstruction");
		screen = Run("screen");
		Assert.Equal("40", Label(screen, "FlourPanel/FlourLabel"));
		Assert.Equal(4, Eggbirds(screen));
		Assert.Equal(new[] { "-2", "-8" }, Regex.Matches(screen, "(?m)^FlourKicker\\(Clone\\).*/AmountLabel \"(.*)\"").Select(m => m.Groups[1].Value));

		Run("click ReadyDefendButton");
		Run("click SpeedToggleButton");
		Assert.Equal(1.5f, Time.timeScale);
		Assert.Contains("SpeedToggleButton image=FastSpeedIcon", Run("screen"));
		Run("key Pause");
		int loop = GameSystem.Get().m_gameLoop;
		Run("wait 1");
		Assert.Equal((0f, loop), (Time.timeScale, GameSystem.Get().m_gameLoop));
		Assert.Contains("PausedLabel", Run("screen"));
		Run("key DebugStep");
		Run("wait 0.5");
		Assert.Equal((0f, loop + 1), (Time.timeScale, GameSystem.Get().m_gameLoop));
		Run("key Pause");
		Assert.Equal(1.5f, Time.timeScale);
		Assert.DoesNotContain("PausedLabel", Run("screen"));

		// Between waves the spawn point shows the next one and counts down to it.
		screen = Until("screen", "SpawnPointUI/TimerBar ");
		Assert.Matches("SpawnPointUI/PreviewWave image=TrojanHorse ", screen);
		float left = Timer(screen);
		Run("wait 0.5");
		Assert.InRange(Timer(Run("screen")), 0.01f, left - 0.5f);
		Assert.Empty(m_game.Errors);
	}

	[Fact]
	public void ARollingPinTurnedToALaneAsLongAsItsOldOneRollsItsDoughDownTheNewOne()
	{
		Play("Level08", "CakeInvulnerableCheckbox", "UnlimitedResourcesCheckbox");
		Run("click NewThingUnlockedPanel/ContinueButton");
		Place("key PlaceCake", 9, 4);
		// At (6, 5), between the carrot above and a wall on its right, the pin faces left or down onto a one-cell lane;
		// the creeps' row is below it.
		Place("key Building1", 7.5f, 5.5f);
		Place("key Building7", 6.5f, 5.5f);
		Assert.Equal(FVector2.left, Structure("RollingPin").m_facing);
		Run("mouse 6.5 5.5");
		Command("Commands/FaceDown");
		Run("click ReadyDefendButton");
		Until("units", "(?m)^Doughball #\\d+ \\(6\\.\\d+, 4\\.");
		Assert.Empty(m_game.Errors);
	}
}
