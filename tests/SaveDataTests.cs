/*
 * Round-trips the game's disk formats through a temporary folder: settings, player progress, the
 * leaderboard cache, signed replay saves, spawn XML, and the platform tags in the strings file.
 * The constructor resets Engine, points its persistent and Resources paths into the folder, and
 * builds a GameSystem whose only level is L1 with layout version 2. Dispose resets Engine again
 * and deletes the folder. Spawn XML is written to disk with WriteSpawnXml and read back through
 * Resources.Load, so each test sees only the files it wrote itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using ProtoClasses;
using UnityEngine;
using Xunit;

// What the game keeps on disk: settings, progress, leaderboard cache, signed replay saves, and the spawn XML a level spawns from.
public class SaveDataTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own folder.
	/// </summary>
	readonly string m_dir = Path.Combine(Path.GetTempPath(), "SaveDataTests", Guid.NewGuid().ToString("N"));
	readonly GameSystem m_gameSystem;
	readonly LevelData m_level;

	public SaveDataTests()
	{
		// The reset comes before the paths are set, so no state from an earlier test survives into
		// this one.
		Engine.Reset();
		Engine.PersistentDataPath = Path.Combine(m_dir, "persistent");
		Engine.ResourcesRoot = Path.Combine(m_dir, "Resources");
		Directory.CreateDirectory(Path.Combine(Engine.ResourcesRoot, "SpawnData"));
		m_level = ScriptableObject.CreateInstance<LevelData>();
		m_level.m_id = "L1";
		m_level.m_layoutVersionNumber = 2;
		// The object stays inactive while the component is added and its level list is filled.
		// Unity holds back Awake until the object is activated, so GameSystem wakes with the level
		// list already in place.
		GameObject go = new GameObject("GameSystem");
		go.SetActive(false);
		m_gameSystem = go.AddComponent<GameSystem>();
		m_gameSystem.m_levelList = new List<LevelData> { m_level };
		go.SetActive(true);
	}

	public void Dispose()
	{
		Engine.Reset();
		Engine.ResourcesRoot = null;
		// Deletes recursively; the folder always exists because the constructor created SpawnData
		// under it.
		Directory.Delete(m_dir, true);
	}

	// Delays as WaveEditorPanel.DumpDataToXMLFile writes them.
	static string Loops(int loops) => FixedPoint.GameLoopsToTime(loops).ToString();

	static void WriteSpawnXml(string level, string spawnPoints)
	{
		// The file starts with a UTF-8 byte order mark and an XML declaration, so the loader has
		// to cope with both.
		File.WriteAllText(Path.Combine(Engine.ResourcesRoot, "SpawnData", level + ".xml"),
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<SpawnPoints>" + spawnPoints + "</SpawnPoints>", new UTF8Encoding(true));
	}

	/// <summary>
	/// Resources.Load gives null for a missing file, and SpawnData then reads as having no spawn
	/// points, as the missing-file test shows.
	/// </summary>
	static SpawnData LoadSpawnData(string level) => new SpawnData(UnityEngine.Resources.Load(GameConstants.C_SPAWN_DATA_DIR_RESOURCES + level) as TextAsset);

	[Fact]
	public void SettingsKeepDefaultsAndZeroValuesAndACorruptFileReadsAsNone()
	{
		m_gameSystem.m_gameSettings = new GameSettingsProto();
		m_gameSystem.WriteGameSettingsToDisk();
		GameSettingsProto read = ProtoIO.LoadObjectFromFile<GameSettingsProto>("", GameConstants.C_SETTINGS_FILE);
		// Defaults: language and quality are -1, sound and music are on, and both volumes are 1.
		Assert.Equal((-1, -1, true, 1f, true, 1f), (read.m_language, read.m_qualityLevel, read.m_sfxOn, read.m_sfxVolume, read.m_musicOn, read.m_musicVolume));

		// Zeros and falses must read back as written and must not revert to the defaults above.
		m_gameSystem.m_gameSettings = new GameSettingsProto { m_language = 0, m_qualityLevel = 0, m_sfxOn = false, m_sfxVolume = 0, m_musicOn = false, m_musicVolume = 0, m_lastReleasePatcherDownloadedInt = 7 };
		m_gameSystem.WriteGameSettingsToDisk();
		read = ProtoIO.LoadObjectFromFile<GameSettingsProto>("", GameConstants.C_SETTINGS_FILE);
		Assert.Equal((0, 0, false, 0f, false, 0f, 7), (read.m_language, read.m_qualityLevel, read.m_sfxOn, read.m_sfxVolume, read.m_musicOn, read.m_musicVolume, read.m_lastReleasePatcherDownloadedInt));

		string file = Path.Combine(Engine.PersistentDataPath, GameConstants.C_SETTINGS_FILE);
		// Garbage in the settings file reads back as null instead of throwing.
		File.WriteAllText(file, "not a settings file");
		Assert.Null(ProtoIO.LoadObjectFromFile<GameSettingsProto>("", GameConstants.C_SETTINGS_FILE));
	}

	[Fact]
	public void ProgressIsCreatedOnceKeptAcrossLoadsAndOldVersionsAreDiscarded()
	{
		// Loading with no file creates the progress file with a new, non-empty user ID.
		PlayerProgress.Load();
		string uuid = PlayerProgress.GetUserID();
		Assert.NotEqual("", uuid);
		Assert.True(File.Exists(Path.Combine(Engine.PersistentDataPath, GameConstants.C_PROGRESS_FILE)));
		PlayerProgress.SaveLevelProgress("L1", 2, 100, 80, 3);
		// The second call, with a lower victory level and less spice, leaves L1 at 2 and 3, so the
		// better result is kept.
		PlayerProgress.SaveLevelProgress("L1", 1, 100, 90, 1);
		PlayerProgress.SaveLevelProgress("L2", 9, 100, 100, 0);
		PlayerProgress.SetTutorialLevelComplete();
		PlayerProgress.UnlockTowerPage("Strawberry");

		PlayerProgress.Load();
		Assert.Equal(uuid, PlayerProgress.GetUserID());
		Assert.Equal((2, 3), (PlayerProgress.GetVictoryLevelForLevel("L1"), PlayerProgress.GetSpiceCollectedForLevel("L1")));
		// The victory level of 9 passed for L2 comes back as C_MAX_VIC_LEVEL, so it is capped.
		Assert.Equal(GameConstants.C_MAX_VIC_LEVEL, PlayerProgress.GetVictoryLevelForLevel("L2"));
		Assert.Equal(1, PlayerProgress.GetTutorialLevelsCompleted());
		Assert.True(PlayerProgress.TowerPageUnlocked("Strawberry"));

		// A file marked with the beta version is thrown away on load: a new user ID is made and
		// the tutorial and victory counts fall back to zero.
		PlayerProgressProto beta = new PlayerProgressProto { m_version = (int)ProgressVersion.beta, m_uuid = uuid, m_tutorialLevelsCompleted = 3 };
		ProtoIO.SaveObjectToFile(beta, "", GameConstants.C_PROGRESS_FILE, true);
		PlayerProgress.Load();
		Assert.NotEqual(uuid, PlayerProgress.GetUserID());
		Assert.Equal((0, 0), (PlayerProgress.GetTutorialLevelsCompleted(), PlayerProgress.GetVictoryLevelForLevel("L1")));
	}

	[Fact]
	public void LeaderboardAnswersAreParsedIntoTheCacheFileAndErrorsKeepTheOldBoard()
	{
		GameObject queries = new GameObject("DataQuerySystem");
		queries.AddComponent<DataQuerySystem>().m_maxRequestsPerSecond = 0;
		LeaderboardCache.Load();
		LeaderboardCache.QueryData(new List<string> { "L1" }, true);
		LeaderboardCache.Load();
		// The level still shows as waiting after a reload, so the waiting state is stored in the
		// cache file.
		Assert.True(LeaderboardCache.LevelIsWaitingOnQuery("L1"));

		// Records are separated by an <end> line, and each line holds a name, a tab and a score. A
		// score that is not a number becomes 0, and the Rank: record sets the local player's rank.
		LeaderboardCache.ParseAndStoreData("L1", "Ann\t300\n\r<end>\n\rBob\tx\n\r<end>\n\rRank:0\n\r<end>\n\r");
		LeaderboardCache.Load();
		LeaderboardDataProto board = LeaderboardCache.GetDataForLevel("L1");
		Assert.Equal(new[] { "Ann", "Bob" }, board.names);
		Assert.Equal(new[] { 300, 0 }, board.scores);
		Assert.Equal(0, board.localPlayerRank);
		Assert.False(LeaderboardCache.LevelIsWaitingOnQuery("L1") || LeaderboardCache.LevelHasQueryError("L1"));

		// A reply that starts with ERROR marks the level as having an error but keeps the names
		// stored before.
		LeaderboardCache.ParseAndStoreData("L1", "ERROR no board");
		LeaderboardCache.Load();
		Assert.True(LeaderboardCache.LevelHasQueryError("L1"));
		Assert.Equal(new[] { "Ann", "Bob" }, LeaderboardCache.GetDataForLevel("L1").names);
	}

	[Fact]
	public void ReplaySaveRoundTripsAndItsSignedChecksumRejectsAChangedUnit()
	{
		WriteSpawnXml("L1", "<SpawnPoint name=\"A\" index=\"0\"><SpawnNight index=\"0\" /><SpawnNight index=\"1\" /></SpawnPoint>");
		PlayerProgress.Load();
		PlayerProgress.SetResumeActiveForLevel("L1", true);
		SaveGameProto save = new SaveGameProto { m_buildID = "b1", m_saveTimestamp = "2024-01-02", m_levelName = "L1", m_layoutVersionNumber = 2 };
		for (int day = 1; day <= 3; day++)
		{
			GameStateProto state = new GameStateProto { m_isDay = true, m_currentDay = day, m_gold = 10 * day, m_workers = day, m_timeElapsed = 1.5f * day };
			state.m_units.Add(new SavedUnitDataProto { m_unitID = "Wall", m_unitTag = day, m_unitHP = 40, m_unitPositionX = 3.5f, m_unitPositionY = -2.25f, m_unitUpgrades = { "Thick" }, m_breakableState = 1 });
			state.m_abilitiesCast.Add(new AbilityCastDataProto { m_castStartGameLoop = 16 * day, m_casterUnitTag = 0, m_targetUnitTag = -1, m_targetPointX = 1.25f });
			save.m_gameStates.Add(state);
		}
		m_gameSystem.WriteSaveToDiskAsScoreReplay(save);
		// Writing a score replay clears the level's resume flag and fills in the signing IV on the
		// save object that was passed in.
		Assert.False(PlayerProgress.GetResumeActiveForLevel("L1"));
		Assert.NotEqual("", save.m_signingIV);

		SaveGameProto read = ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_REPLAY_SAVE_DIR, "L1");
		// m_playSessionDataID is never set on the save, so it reads back as its default of -1.
		Assert.Equal(("b1", "2024-01-02", "L1", 2, -1, 3), (read.m_buildID, read.m_saveTimestamp, read.m_levelName, read.m_layoutVersionNumber, read.m_playSessionDataID, read.m_gameStates.Count));
		GameStateProto last = read.m_gameStates[2];
		Assert.Equal((true, 3, 30, 3, 4.5f), (last.m_isDay, last.m_currentDay, last.m_gold, last.m_workers, last.m_timeElapsed));
		SavedUnitDataProto unit = last.m_units[0];
		Assert.Equal(("Wall", 3, 40, 3.5f, -2.25f, "Thick", 1), (unit.m_unitID, unit.m_unitTag, unit.m_unitHP, unit.m_unitPositionX, unit.m_unitPositionY, unit.m_unitUpgrades[0], unit.m_breakableState));
		AbilityCastDataProto cast = last.m_abilitiesCast[0];
		Assert.Equal((48, 0, -1, 1.25f), (cast.m_castStartGameLoop, cast.m_casterUnitTag, cast.m_targetUnitTag, cast.m_targetPointX));

		MapNodePopupPanel panel = new GameObject("Popup").AddComponent<MapNodePopupPanel>();
		// Validation fails when the save's layout version no longer matches the level's current
		// one.
		Assert.True(panel.ValidateReplaySave("L1"));
		m_level.m_layoutVersionNumber = 3;
		Assert.False(panel.ValidateReplaySave("L1"));
		m_level.m_layoutVersionNumber = 2;
		// Changing one unit's HP in the day-2 state and saving without signing again makes the
		// checksum fail.
		read.m_gameStates[1].m_units[0].m_unitHP--;
		ProtoIO.SaveObjectToFile(read, GameConstants.C_REPLAY_SAVE_DIR, "L1", true);
		Assert.False(panel.ValidateReplaySave("L1"));
	}

	[Fact]
	public void SpawnXmlGivesEachSpawnPointItsNightsAndWavesInGameLoops()
	{
		// East has three nights, and the middle one has two waves. The delays are written as times
		// converted from game loops and must come back as the same loop counts, including 0 loops
		// and an empty swarm pattern.
		WriteSpawnXml("L1",
			"<SpawnPoint name=\"North\" index=\"0\"><SpawnNight index=\"0\" /></SpawnPoint>" +
			"<SpawnPoint name=\"East\" index=\"1\"><SpawnNight index=\"0\" /><SpawnNight index=\"1\">" +
			$"<SpawnWave count=\"1\" spawnDelay=\"{Loops(1)}\" waveDelay=\"{Loops(196)}\" swarmPattern=\"beetles\" />" +
			$"<SpawnWave count=\"12\" spawnDelay=\"{Loops(0)}\" waveDelay=\"{Loops(5)}\" swarmPattern=\"\" /></SpawnNight>" +
			"<SpawnNight index=\"2\" /></SpawnPoint>");
		SpawnData data = LoadSpawnData("L1");
		Assert.Equal(new[] { "North", "East" }, data.spawnPoints.ConvertAll(p => p.name));
		// The day count is 3 here, which is East's number of nights.
		Assert.Equal(3, Level.NumberOfDaysForLevel("L1"));

		SpawnPoint east = new GameObject("SpawnPoint").AddComponent<SpawnPoint>();
		east.m_index = 1;
		// PopulateSpawnData finds its entry by m_index and renames the GameObject after it.
		east.PopulateSpawnData(data);
		Assert.Equal("East", east.name);
		Assert.Equal(new[] { 0, 2, 0 }, east.m_spawnNights.ConvertAll(n => n.m_waves.Count));
		List<SpawnWave> waves = east.m_spawnNights[1].m_waves;
		Assert.Equal((1, 1, 196, "beetles"), (waves[0].m_count, waves[0].m_spawnDelayLoops, waves[0].m_waveDelayLoops, waves[0].m_swarmPattern));
		Assert.Equal((12, 0, 5, ""), (waves[1].m_count, waves[1].m_spawnDelayLoops, waves[1].m_waveDelayLoops, waves[1].m_swarmPattern));
	}

	[Fact]
	public void MissingSpawnXmlGivesNoNightsAndMalformedXmlThrows()
	{
		// With no file there are no spawn points, the level has zero days, and a SpawnPoint gets
		// no nights.
		SpawnData none = LoadSpawnData("L9");
		Assert.Empty(none.spawnPoints);
		Assert.Equal(0, Level.NumberOfDaysForLevel("L9"));
		SpawnPoint point = new GameObject("SpawnPoint").AddComponent<SpawnPoint>();
		point.PopulateSpawnData(none);
		Assert.Empty(point.m_spawnNights);

		WriteSpawnXml("Bad", "<SpawnPoint name=\"A\"><SpawnNight>");
		// Unclosed elements make loading throw XmlException instead of returning empty data.
		Assert.Throws<XmlException>(() => LoadSpawnData("Bad"));
	}

	[Fact]
	public void StringsTakeThisPlatformsPartOfAPlatformTagWithAVariableTagBeforeIt()
	{
		// On this run the platform tag resolves to its d: part, and a variable tag such as
		// <d=m_count/> is left as written.
		File.WriteAllText(Path.Combine(Engine.ResourcesRoot, "GameStrings.txt"),
			"Hint/Tap=<platform d:Click|m:Tap/> to build\r\nHint/Spice=<d=m_count/> spice: <platform d:click|m:tap/> it\r\n");
		m_gameSystem.m_debugSettings = new DebugSettings();
		new GameObject("GameStrings").AddComponent<GameStrings>();
		Assert.Equal("Click to build", GameStrings.String("Hint/Tap"));
		Assert.Equal("<d=m_count/> spice: click it", GameStrings.String("Hint/Spice"));
	}
}
