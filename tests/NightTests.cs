using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// A level's nights as a player plays them through the host: waves, towers and cake slices; the creeps' own behaviour; spice; victory and defeat.
public class NightTests : HostTests
{
	HostRunner m_game;

	string Run(string command) => m_game.Run(command);

	// A debug run on this test's data folder, in that level on day 1 with the debug panel open. Waves, if given, are the level's
	// spawn XML instead of its own: night 1 brings one of each swarm in turn ("Name", or "Name:seconds" before the next), or none.
	void Play(string level, string waves = null)
	{
		string resources = null;
		if (waves != null)
		{
			DirectoryInfo root = new DirectoryInfo(AppContext.BaseDirectory);
			while (!Directory.Exists(Path.Combine(root.FullName, "Assets", "Resources")))
			{
				root = root.Parent;
			}
			string from = Path.Combine(root.FullName, "Assets", "Resources");
			resources = Path.Combine(m_dir, "Resources");
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(resources, Path.GetRelativePath(from, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to, true);
			}
			File.WriteAllText(Path.Combine(resources, "SpawnData", level + ".xml"), "<SpawnPoints><SpawnPoint name=\"Test\" index=\"0\"><SpawnNight index=\"0\">" +
				string.Concat(waves.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => w.Split(':')).Select(w =>
					"<SpawnWave count=\"1\" spawnDelay=\"1\" waveDelay=\"" + (w.Length > 1 ? w[1] : "2") + "\" swarmPattern=\"" + w[0] + "\"/>")) +
				"</SpawnNight></SpawnPoint></SpawnPoints>");
		}
		m_game = Boot(Path.Combine(m_dir, "data"), "debug", true, resources);
		Run("key DebugMenu");
		Run("click LevelSelectList/ContentPanel/ListButton(Clone)[" + GameSystem.Get().m_levelList.FindIndex(l => l.m_id == level) + "]");
		Run("wait 2");
		Assert.Equal(level, SceneManager.GetActiveScene().name);
	}

	// The debug panel closed, the cake placed on cells 8-9, 3-4, then each "Structure x y" on that cell from the building bar.
	void Build(params string[] structures)
	{
		Run("click DebugPanel/CloseButton");
		int preplaced = UnitSystem.Get().m_activeStructureUnits.Count;
		Run("key PlaceCake");
		Run("mouse 9 4");
		Run("tap 9 4");
		foreach (string[] s in structures.Select(s => s.Split(' ')))
		{
			Run("click BuildingPanel/BuildingButtonsContainer/BuildingButton" + (Level.Get().m_structuresAvailable.FindIndex(u => u.m_id == s[0]) + 1));
			Run("mouse " + s[1] + ".5 " + s[2] + ".5");
			Run("tap " + s[1] + ".5 " + s[2] + ".5");
		}
		Run("wait 5");
		Assert.Equal(preplaced + structures.Length + 1, UnitSystem.Get().m_activeStructureUnits.Count);
	}

	// Frames four at a time, each unit looked at after each step, until done holds or the game time runs out.
	void Watch(float seconds, Action<Unit> look, Func<bool> done)
	{
		for (int i = 0; i < seconds * 15 && !done(); i++)
		{
			Run("frames 4");
			UnitSystem.Get().m_activeUnits.ForEach(look);
		}
	}

	// Ready each day until the victory, defeat or survey panel shows.
	void PlayOut()
	{
		UISystem ui = UISystem.Get();
		for (int i = 0; i < 300 && !ui.m_victoryDefeatPanel.GetVisibleInHierarchy() && !ui.m_postLevelSurveyPanel.GetVisibleInHierarchy(); i++)
		{
			Run(GameSystem.Get().m_isDay && ui.m_readyDefendButton.IsEnabled() ? "click UI/ReadyDefendButton" : "wait 1");
		}
	}

	static bool Has(Unit u, string buff) => u.m_buffs.Exists(b => b && b.m_id == buff);

	static GridCoords Cell(Unit u) => Grid.Get().GetGridCoordsFromWorldPosition(u.GetPosition());

	[Fact]
	public void ANightSpawnsTheWavesWhoseCreepsBiteTheCakeAndDieToTowersThenEggBirdsBringTheDroppedSliceBack()
	{
		Play("Level01");
		Build("Wall 5 7", "StrawberryShooter 5 7");
		StructureUnit cake = UnitSystem.Get().m_cakeUnit;
		long kills = PlayerProgress.GetEnemiesKilled();
		Run("click UI/ReadyDefendButton");
		Assert.False(GameSystem.Get().m_isDay);
		int firstSpawnLoop = -1;
		HashSet<int> creeps = new HashSet<int>();
		HashSet<string> seen = new HashSet<string>();
		Watch(60, u =>
		{
			if (u is EnemyUnit e && creeps.Add(e.m_tag) && firstSpawnLoop < 0)
			{
				firstSpawnLoop = GameSystem.Get().m_gameLoop;
			}
			if (u is EnemyUnit walker && Grid.Get().GridCoordsValid(Cell(walker)))
			{
				Assert.Contains(walker.m_spawnPoint.GetPath(PathingType.ground).m_path, c => c == Cell(walker));
			}
			if (u is ProjectileUnit)
			{
				seen.Add("tower fired");
			}
			if (u is EnemyUnit carrier && carrier.m_cakeChunks.Count > 0 && cake.m_currentHP < cake.m_maxHP)
			{
				seen.Add("slice carried");
			}
			if (u is CakeChunkUnit chunk && chunk.m_carrierUnit == null && !cake.GridCoordIsOnFootprint(Cell(chunk)) && !GameSystem.Get().m_isDay)
			{
				seen.Add("slice dropped");
			}
		}, () => GameSystem.Get().m_isDay);
		// Level01's first night: three single ants, after the night delay.
		Assert.Equal(3, creeps.Count);
		Assert.True(firstSpawnLoop >= Level.Get().m_nightSpawnDelay.ToGameLoops());
		Assert.Equal(new[] { "slice carried", "slice dropped", "tower fired" }, seen.OrderBy(s => s));
		Assert.True(PlayerProgress.GetEnemiesKilled() > kills);
		Assert.Equal(2, GameSystem.Get().m_currentDay);
		Assert.Empty(UnitSystem.Get().m_activeEnemyUnits);
		int nightHP = cake.m_currentHP;
		Assert.NotEmpty(UnitSystem.Get().m_activeCakeChunks);

		Watch(20, u => seen.Add(u.GetType().Name), () => UnitSystem.Get().m_activeCakeChunks.Count == 0 && Level.Get().m_cakeRetrievalComplete);
		Assert.Contains(nameof(CakeRetrievalWorkerUnit), seen);
		Assert.Empty(UnitSystem.Get().m_activeCakeChunks);
		Assert.True(cake.m_currentHP > nightHP);

		// A night with no waves at the spawn point starts, ends at once and brings the next day.
		Play("Level01", "");
		Build();
		Run("click UI/ReadyDefendButton");
		Watch(20, u => { }, () => GameSystem.Get().m_isDay);
		Assert.Equal(2, GameSystem.Get().m_currentDay);
		NoErrors();
	}

	[Fact]
	public void CreepsChangeUnderFireAndActOnTowersWallsAndTheMap()
	{
		// In the balance test scene (cake invulnerable) under strawberries and a frosting by the spawn and one by the cake.
		Play("BalanceTest", "Caterpillar CrabApple RocketSnail TrojanHorse Centipede Worm");
		Build("Wall 2 5", "Wall 2 3", "Wall 3 5", "Wall 7 5", "StrawberryShooter 2 5", "StrawberryShooter 2 3", "Frosting 3 5", "StrawberryShooter 7 5");
		Run("click UI/ReadyDefendButton");
		HashSet<string> seen = new HashSet<string>();
		Watch(60, u =>
		{
			switch (u)
			{
				case CaterpillarButterfly c when c.m_cakeChunks.Count == 0:
					if (c.m_caterpillarState == CaterpillarButterflyState.cocoon && Has(c, c.m_cocoonBuff.m_id)) seen.Add("caterpillar cocoons");
					if (c.m_caterpillarState == CaterpillarButterflyState.butterfly && c.m_isFlying) seen.Add("butterfly flies");
					break;
				case CrabApple a when a.m_cakeChunks.Count == 0 && EnemyUnit.SpeedFromTier(a.m_speedTier) > EnemyUnit.SpeedFromTier(a.m_initialSpeedTier):
					seen.Add("crab apple speeds up");
					break;
				case RocketSnail r when Has(r, r.m_loseRocketStunBuff.m_id) && EnemyUnit.SpeedFromTier(r.m_speedTier) < EnemyUnit.SpeedFromTier(r.m_initialSpeedTier):
					seen.Add("rocket snail loses its rocket");
					break;
				case EnemyUnit ant when ant.m_id == "Ant":
					seen.Add("trojan horse splits into a swarm");
					break;
				case CentipedeSegment s when UnitSystem.Get().m_activeEnemyUnits.Count(e => e is CentipedeSegment) > 1:
					seen.Add("centipede trails segments");
					break;
				case Worm w:
					if (Has(w, w.m_burrowBuff.m_id) == (w.m_wormState == WormState.burrowed)) seen.Add("worm " + w.m_wormState);
					break;
			}
		}, () => seen.Count == 8);
		Assert.Equal(new[] { "butterfly flies", "caterpillar cocoons", "centipede trails segments", "crab apple speeds up", "rocket snail loses its rocket",
			"trojan horse splits into a swarm", "worm burrowed", "worm unburrowed" }, seen.OrderBy(s => s));

		// In Level06 (rocks by the path, cake invulnerable) with a wall across the way and frostings, which hardly hurt.
		Play("Level06", "BroAnt Spider Grasshopper QueenAnt");
		Run("click DebugPanel/UnlimitedResourcesCheckbox");
		Run("click DebugPanel/CakeInvulnerableCheckbox");
		Build("Wall 6 2", "Wall 6 3", "Wall 6 4", "Wall 6 5", "Wall 6 6", "Wall 3 5", "Frosting 6 4", "Frosting 6 6", "Frosting 3 5");
		int rocks = UnitSystem.Get().m_activeUnits.Count(u => u is BroAntThrowable);
		Run("click UI/ReadyDefendButton");
		seen.Clear();
		string rocked = null, webbed = null;
		Watch(90, u =>
		{
			switch (u)
			{
				case BroAnt b:
					rocked = b.m_throwProjectileProps.m_impactBuff.m_id;
					if (Has(b, b.m_drinkBuff.m_id)) seen.Add("bro ant drinks");
					break;
				case Spider s:
					webbed = s.m_webProjectileProps.m_impactBuff.m_id;
					break;
				case StructureUnit t when t.m_stunned:
					if (Has(t, rocked) && UnitSystem.Get().m_activeUnits.Count(r => r is BroAntThrowable) < rocks) seen.Add("bro ant's rock stuns a tower");
					if (Has(t, webbed)) seen.Add("spider webs a tower");
					break;
				case Grasshopper g when g.m_isFlying && Grid.Get().GetGridOccupyingUnits(Cell(g)).Exists(w => w.m_id == "Wall"):
					seen.Add("grasshopper jumps a wall");
					break;
				case EnemyUnit ant when ant.m_id == "Ant" && Level.Get().m_spawnPoints.Count > 1:
					seen.Add("queen's eggs hatch ants");
					break;
				case QueenAnt q when q.m_cakeChunks.Count == UnitSystem.Get().m_cakeUnit.m_maxHP:
					seen.Add("queen carries the whole cake");
					break;
			}
		}, () => seen.Count == 6);
		Assert.Equal(new[] { "bro ant drinks", "bro ant's rock stuns a tower", "grasshopper jumps a wall", "queen carries the whole cake",
			"queen's eggs hatch ants", "spider webs a tower" }, seen.OrderBy(s => s));

		// A bro ant killed while it lifts the cake, before the slice shows, drops nothing, and the cake keeps all its HP.
		Play("Level06", "BroAnt");
		Build();
		Run("click UI/ReadyDefendButton");
		BroAnt lifter = null;
		Watch(120, u => { }, () => (lifter = UnitSystem.Get().m_activeEnemyUnits.OfType<BroAnt>().FirstOrDefault(b => b.m_cakeChunks.Count > 0)) != null);
		Assert.False(lifter.m_cakeChunks[0].m_spriteRenderer.enabled);
		lifter.TakeDamage(lifter.m_currentHP);
		Run("wait 1");
		StructureUnit cake = UnitSystem.Get().m_cakeUnit;
		Assert.Equal(cake.m_maxHP, cake.m_currentHP);
		Assert.DoesNotContain(UnitSystem.Get().m_activeCakeChunks, c => c.m_isAlive);
		NoErrors();
	}

	[Fact]
	public void AKilledWormDropsSpiceThatATapCollectsAsUpgradium()
	{
		Play("BalanceTest", "Worm");
		Build("Wall 4 5", "Wall 4 3", "Wall 5 5", "StrawberryShooter 4 5", "StrawberryShooter 4 3", "StrawberryShooter 5 5");
		long kills = PlayerProgress.GetEnemiesKilled();
		Run("click UI/ReadyDefendButton");
		Watch(30, u => { }, () => UISystem.Get().m_resourcesPanel.m_spiceTutorialPanel.GetVisibleInHierarchy());
		Assert.Equal(kills + 1, PlayerProgress.GetEnemiesKilled());
		SpiceUnit spice = (SpiceUnit)Assert.Single(UnitSystem.Get().m_activeSpiceUnits);
		int upgradium = Player.Get().m_resources.upgradium;
		string at = FormattableString.Invariant($"{spice.transform.position.x} {spice.transform.position.y}");
		Run("mouse " + at);
		Run("tap " + at);
		Assert.False(spice.m_isAlive);
		Assert.Equal(upgradium + 1, Player.Get().m_resources.upgradium);
		Assert.Equal(1, GameSystem.Get().m_spiceCollected);
		NoErrors();
	}

	[Fact]
	public void TheLastDaysRetrievalWinsWithStarsByTheCakesStateKeptInProgressAndALostCakeIsADefeat()
	{
		// Slices stolen from an invulnerable cake: one star (a bandaid on the whole cake), a damaged cake on the map, the next level open.
		Play("Level01");
		Run("click DebugPanel/CakeInvulnerableCheckbox");
		Build();
		PlayOut();
		Assert.Equal(5, GameSystem.Get().m_currentDay);
		Run("click PostLevelSurveyPanel/SkipButton");
		Run("wait 1");
		string screen = Run("screen");
		Assert.Contains("VictoryDefeatPanel/VictoryDefeatLabel \"Victory!\"", screen);
		Assert.Contains("VictoryDefeatPanel/CakeBandaidImage ", screen);
		Assert.DoesNotContain("VictoryDefeatPanel/RestartLevelButton ", screen);
		Assert.Equal(1, GameSystem.Get().m_victoryLevel);
		Run("click VictoryDefeatPanel/WorldMapButton");
		Run("wait 2");
		Assert.Equal("WorldMap", SceneManager.GetActiveScene().name);
		screen = Run("screen");
		Assert.Contains("World1/Level01 image=NodeNormalDamaged", screen);
		Assert.Contains("World1/Level04 ", screen);

		// Every creep killed on its way in: three stars, no bandaid; the saved star count rises.
		Play("Level01");
		Assert.Equal(1, PlayerProgress.GetVictoryLevelForLevel("Level01"));
		Run("click DebugPanel/UnlimitedResourcesCheckbox");
		Build(Enumerable.Range(0, 5).SelectMany(x => new[] { "Wall " + x + " 5", "Wall " + x + " 3" })
			.Concat(Enumerable.Range(0, 5).SelectMany(x => new[] { "StrawberryShooter " + x + " 5", "StrawberryShooter " + x + " 3" })).ToArray());
		PlayOut();
		screen = Run("screen");
		Assert.Contains("VictoryDefeatPanel/VictoryDefeatLabel \"Victory!\"", screen);
		Assert.DoesNotContain("VictoryDefeatPanel/CakeBandaidImage ", screen);
		Assert.Equal(3, GameSystem.Get().m_victoryLevel);

		// No defence: the cake is eaten on night 3, a defeat that keeps the saved stars; try again starts the level over.
		Play("Level01");
		Assert.Equal(3, PlayerProgress.GetVictoryLevelForLevel("Level01"));
		Build();
		PlayOut();
		screen = Run("screen");
		Assert.Contains("VictoryDefeatPanel/VictoryDefeatLabel \"Defeat!\"", screen);
		Assert.Contains("VictoryDefeatPanel/WorldMapButton ", screen);
		Assert.DoesNotContain("VictoryDefeatPanel/PlayEndlessButton ", screen);
		Assert.Equal((3, 0, 0), (GameSystem.Get().m_currentDay, GameSystem.Get().m_victoryLevel, UnitSystem.Get().m_cakeUnit.m_currentHP));
		Assert.Equal(3, PlayerProgress.GetVictoryLevelForLevel("Level01"));
		Run("click VictoryDefeatPanel/RestartLevelButton");
		Run("wait 2");
		Assert.Equal((1, true, 3), (GameSystem.Get().m_currentDay, GameSystem.Get().m_isDay, GameSystem.Get().m_victoryLevel));
		Assert.Null(UnitSystem.Get().m_cakeUnit);
		NoErrors();
	}
}
