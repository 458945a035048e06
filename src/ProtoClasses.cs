/*
 * Protobuf-net message contracts for the game's stored data: a save made of a list of game-state
 * snapshots, each holding its units, the abilities cast and a block of play statistics, plus
 * separate messages for settings, player progress and a leaderboard cache. protobuf-net matches
 * members by their ProtoMember numbers, not their names. A number therefore names a field in data
 * already written and must not be reused or moved to another member. The nested messages and lists
 * are built from these same contracts, and the Copy methods depend on them too.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

// Members whose starting value is not zero are IsRequired: protobuf-net leaves out zero values, which would read back as the starting value.
namespace ProtoClasses
{
	/// <summary>
	/// Top-level save message; m_gameStates keeps its snapshots in list order, and protobuf-net
	/// writes and reads them in that order.
	/// </summary>
	[ProtoContract]
	public class SaveGameProto
	{
		[ProtoMember(1)] public string m_buildID;
		[ProtoMember(2)] public string m_saveTimestamp;
		[ProtoMember(3)] public string m_levelName;
		[ProtoMember(4, IsRequired = true)] public int m_playSessionDataID = -1;
		/// <summary>
		/// The initializer creates the list and protobuf-net appends the items it reads to it. An
		/// empty list is left out on write and still reads back as an empty list, not as null.
		/// </summary>
		[ProtoMember(5)] public List<GameStateProto> m_gameStates = new List<GameStateProto>();
		[ProtoMember(6)] public string m_signedChecksum = "";
		[ProtoMember(7)] public string m_signingIV = "";
		[ProtoMember(8)] public int m_layoutVersionNumber;
	}

	/// <summary>
	/// One snapshot: day or night, counters, resources, every saved unit, the abilities cast, and
	/// the upgrades researched, stored by name.
	/// </summary>
	[ProtoContract]
	public class GameStateProto
	{
		[ProtoMember(1)] public bool m_isDay;
		[ProtoMember(2)] public int m_currentDay;
		[ProtoMember(3)] public int m_victoryLevel;
		[ProtoMember(4)] public int m_untouchedSlices;
		[ProtoMember(5)] public int m_spiceCollected;
		[ProtoMember(6)] public DataCollectionProto m_dataCollection;
		[ProtoMember(7)] public int m_workers;
		[ProtoMember(8)] public int m_gold;
		[ProtoMember(9)] public int m_upgradium;
		[ProtoMember(10)] public List<SavedUnitDataProto> m_units = new List<SavedUnitDataProto>();
		[ProtoMember(11)] public int m_unitSpawnCounter;
		[ProtoMember(12)] public List<AbilityCastDataProto> m_abilitiesCast = new List<AbilityCastDataProto>();
		[ProtoMember(13)] public float m_timeElapsed;
		[ProtoMember(14)] public List<string> m_upgradesResearchedNames = new List<string>();

		/// <summary>
		/// Copies by a protobuf round trip, so the clone shares no list or nested object with the
		/// source. It carries only members marked ProtoMember, so a member added without the
		/// attribute is left out of every copy.
		/// </summary>
		public GameStateProto Copy()
		{
			return Serializer.DeepClone(this);
		}
	}

	/// <summary>
	/// One unit's state; its position and facing vectors are each split into an X and a Y float
	/// member.
	/// </summary>
	[ProtoContract]
	public class SavedUnitDataProto
	{
		[ProtoMember(1)] public string m_unitID = "";
		[ProtoMember(2)] public int m_unitTag;
		[ProtoMember(3)] public List<string> m_unitUpgrades = new List<string>();
		[ProtoMember(4)] public int m_unitHP;
		[ProtoMember(5)] public float m_unitPositionX;
		[ProtoMember(6)] public float m_unitPositionY;
		[ProtoMember(7)] public float m_unitFacingX;
		[ProtoMember(8)] public float m_unitFacingY;
		[ProtoMember(9)] public int m_breakableState;
		[ProtoMember(10)] public int m_workerJob;
		[ProtoMember(11)] public int m_unitTagThisRollingPinIsAttachedTo;
	}

	[ProtoContract]
	public class AbilityCastDataProto
	{
		/// <summary>
		/// Starts at 0 and is not required, so a cast begun at loop 0 is left out on write and
		/// reads back as 0.
		/// </summary>
		[ProtoMember(1)] public int m_castStartGameLoop;
		[ProtoMember(2, IsRequired = true)] public int m_casterUnitTag = -1;
		[ProtoMember(3, IsRequired = true)] public int m_targetUnitTag = -1;
		[ProtoMember(4)] public float m_targetPointX;
		[ProtoMember(5)] public float m_targetPointY;
	}

	[ProtoContract]
	public class DataCollectionProto
	{
		[ProtoMember(1)] public List<AbilityUsageDataProto> abilityUsageData = new List<AbilityUsageDataProto>();
		[ProtoMember(2, IsRequired = true)] public ResourceUsageDataProto resourceUsageData = new ResourceUsageDataProto();
		[ProtoMember(3)] public List<UpgradePickDataProto> upgradePickData = new List<UpgradePickDataProto>();
		[ProtoMember(4)] public List<WormKillDataProto> wormKillData = new List<WormKillDataProto>();
		[ProtoMember(5)] public List<FailureDataProto> failureData = new List<FailureDataProto>();
		[ProtoMember(6)] public List<PerfDataProto> perfData = new List<PerfDataProto>();

		/// <summary>
		/// Deep copy of the statistics block on its own, by the same round trip as
		/// GameStateProto.Copy.
		/// </summary>
		public DataCollectionProto Copy()
		{
			return Serializer.DeepClone(this);
		}
	}

	[ProtoContract]
	public class AbilityUsageDataProto
	{
		/// <summary>
		/// night ties each entry's counts to a night; nothing in these lists enforces any order or
		/// uniqueness on it.
		/// </summary>
		[ProtoMember(1)] public int night;
		[ProtoMember(2)] public int strawberryFired;
		[ProtoMember(3)] public int frostingFired;
		[ProtoMember(4)] public int watermelonFired;
		[ProtoMember(5)] public int cleaverFired;
		[ProtoMember(6)] public int carrotFired;
		[ProtoMember(7)] public int rollingPinFired;
	}

	[ProtoContract]
	public class ResourceUsageDataProto
	{
		[ProtoMember(1)] public int wallCount;
		[ProtoMember(2)] public int strawberryCount;
		[ProtoMember(3)] public int frostingCount;
		[ProtoMember(4)] public int watermelonCount;
		[ProtoMember(5)] public int cleaverCount;
		[ProtoMember(6)] public int carrotCount;
		[ProtoMember(7)] public int rollingPinCount;
		[ProtoMember(8)] public int harvestCount;
		[ProtoMember(9)] public int upgradeCount;
		[ProtoMember(10)] public int unusedEggs;
		[ProtoMember(11)] public int unusedWheat;
		[ProtoMember(12)] public int unusedSpice;
	}

	[ProtoContract]
	public class FailureDataProto
	{
		[ProtoMember(1)] public int night;
		[ProtoMember(2)] public string creep = "";
		[ProtoMember(3)] public int victoryLevel;
		[ProtoMember(4)] public int creepHP;
	}

	[ProtoContract]
	public class WormKillDataProto
	{
		[ProtoMember(1)] public int night;
		[ProtoMember(2)] public int killed;
	}

	[ProtoContract]
	public class PerfDataProto
	{
		[ProtoMember(1)] public int night;
		[ProtoMember(2)] public int frameCount;
		[ProtoMember(3)] public double avgDeltaTimeMS;
	}

	[ProtoContract]
	public class UpgradePickDataProto
	{
		/// <summary>
		/// Entries here record a day, not a night like the other statistics entries.
		/// </summary>
		[ProtoMember(1)] public string upgradeName = "";
		[ProtoMember(2)] public int day;
	}

	[ProtoContract]
	public class GameSettingsProto
	{
		[ProtoMember(1, IsRequired = true)] public bool m_sfxOn = true;
		[ProtoMember(2, IsRequired = true)] public float m_sfxVolume = 1.0f;
		[ProtoMember(3, IsRequired = true)] public bool m_musicOn = true;
		[ProtoMember(4, IsRequired = true)] public float m_musicVolume = 1.0f;
		[ProtoMember(5)] public int m_lastReleasePatcherDownloadedInt;
		[ProtoMember(6)] public int m_lastDebugPatcherDownloadedInt;
		/// <summary>
		/// -1 until chosen; then a SupportedLanguages value.
		/// </summary>
		[ProtoMember(7, IsRequired = true)] public int m_language = -1;
		/// <summary>
		/// -1 until chosen; then a QualitySettings level.
		/// </summary>
		[ProtoMember(8, IsRequired = true)] public int m_qualityLevel = -1;
	}

	[ProtoContract]
	public class PlayerProgressProto
	{
		/// <summary>
		/// A ProgressVersion; progress older than the current one is discarded on load.
		/// </summary>
		[ProtoMember(1, IsRequired = true)] public int m_version = (int)ProgressVersion.kartridge_launch;
		[ProtoMember(2)] public int m_tutorialLevelsCompleted;
		[ProtoMember(3)] public bool m_hasSeenWorldMapTutorial;
		/// <summary>
		/// Starts empty, so progress saved with no levels reads back as an empty dictionary, not
		/// null.
		/// </summary>
		[ProtoMember(4)] public Dictionary<string, LevelProgressProto> m_normalLevelProgress = new Dictionary<string, LevelProgressProto>();
		[ProtoMember(5)] public bool m_hasSeenEndOfAlphaPopup;
		[ProtoMember(6)] public int m_almanacUseCount;
		[ProtoMember(7)] public List<string> m_unlockedTowerPages = new List<string>();
		[ProtoMember(8)] public List<string> m_unlockedCreepPages = new List<string>();
		[ProtoMember(9)] public bool m_hasUploadedHardwareInfo;
		[ProtoMember(10)] public string m_lastLevel = "";
		[ProtoMember(11)] public bool m_hasSeenEndOfEAPopup;
		[ProtoMember(12)] public bool m_clickedOnFirstSpice;
		[ProtoMember(13)] public bool m_foundFirstSpice;
		[ProtoMember(14)] public int m_placeTheCakeHintCount;
		[ProtoMember(15)] public string m_uuid = "";
		[ProtoMember(16)] public string m_vanityName = "";
		[ProtoMember(17)] public Dictionary<string, bool> m_surveyTakenForLevel = new Dictionary<string, bool>();
		[ProtoMember(18)] public bool m_hidePostLevelSurvey;
		[ProtoMember(19)] public List<string> m_creepPagesViewed = new List<string>();
		[ProtoMember(20)] public Dictionary<string, bool> m_resumeActiveForLevel = new Dictionary<string, bool>();
		[ProtoMember(21)] public bool m_hasChopped;
		[ProtoMember(22)] public bool m_hasSeenNewChallengeLevelsTutorial;
		[ProtoMember(23)] public bool m_hasSeenWormGotAwayTutorial;
		[ProtoMember(24)] public long m_enemiesKilled;
	}

	[ProtoContract]
	public class LevelProgressProto
	{
		[ProtoMember(1)] public int m_victoryLevel;
		[ProtoMember(2)] public int m_cakeMaxHP;
		[ProtoMember(3)] public int m_cakeEndHP;
		[ProtoMember(4)] public int m_spiceCollected;
	}

	[ProtoContract]
	public class LeaderboardCacheProto
	{
		[ProtoMember(1)] public Dictionary<string, LeaderboardDataProto> m_data = new Dictionary<string, LeaderboardDataProto>();
		[ProtoMember(2)] public DateTime m_lastQuery;
	}

	[ProtoContract]
	public class LeaderboardDataProto
	{
		[ProtoMember(1)] public List<string> names = new List<string>();
		/// <summary>
		/// Read together with names: entry i of scores belongs with entry i of names. Both lists
		/// must be written with the same length and order for localPlayerRank to index them.
		/// </summary>
		[ProtoMember(2)] public List<int> scores = new List<int>();
		/// <summary>
		/// Index of the local player in names/scores; -1 when unranked.
		/// </summary>
		[ProtoMember(3, IsRequired = true)] public int localPlayerRank = -1;
		[ProtoMember(4)] public bool waitingOnQuery;
		[ProtoMember(5)] public bool queryError;
	}
}
