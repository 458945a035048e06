/*
 * Keeps player progress across levels in one static PlayerProgressProto that every static accessor
 * reads and most setters write back through Save. Load must run before any other static member. It
 * reads the progress file through ProtoIO and creates a fresh proto when none exists or when the
 * stored version is below kartridge_launch. It then fills in a missing user ID and saves at once.
 * The instance fields and ConvertToProto form the serializable class that ProtoIO falls back to
 * when a Windows file fails to parse as protobuf.
 */
using UnityEngine;
using System.Collections.Generic;
using ProtoClasses;
using System;

/// <summary>
/// The integer value of these members is what the proto stores and Load compares: beta is 0 and
/// kartridge_launch is 1. Inserting members before kartridge_launch would shift that threshold.
/// </summary>
public enum ProgressVersion { beta, kartridge_launch }

[System.Serializable]
public class PlayerProgress
{
    public ProgressVersion m_version;
	public int m_tutorialLevelsCompleted;
    public bool m_hasSeenWorldMapTutorial;
	public Dictionary<string,LevelProgress> m_normalLevelProgress = new Dictionary<string, LevelProgress>();
	public Dictionary<string,LevelProgress> m_hardLevelProgress = new Dictionary<string, LevelProgress>();
	public bool m_hasSeenEndOfAlphaPopup;
	public bool m_almanacUnlocked = true;
	public int m_almanacUseCount;
	public List<string> m_unlockedTowerPages = new List<string>();
	public List<string> m_unlockedCreepPages = new List<string>();
	public bool m_hasUploadedHardwareInfo;
	public string m_lastLevel = "";
    public bool m_hasSeenEndOfEAPopup;
    public bool m_unlockHardMode;
    public bool m_clickedOnFirstSpice;
    public bool m_foundFirstSpice;
    public int m_placeTheCakeHintCount;
    public string m_uuid = "";
    public string m_vanityName = "";
    public Dictionary<string, bool> m_surveyTakenForLevel = new Dictionary<string, bool>();
    public bool m_hidePostLevelSurvey;
    public List<string> m_creepPagesViewed = new List<string>();
	
    /// <summary>
    /// Sets defaults for a new player; m_uuid is generated right away, so it comes from Steam when
    /// that returns an ID and from a random GUID otherwise.
    /// </summary>
    public PlayerProgress()
	{
        m_version = ProgressVersion.beta;
		m_tutorialLevelsCompleted = 0;
        m_hasSeenWorldMapTutorial = false;
        m_hasSeenEndOfAlphaPopup = false;
        m_hasSeenEndOfEAPopup = false;
        m_clickedOnFirstSpice = false;
        m_foundFirstSpice = false;
        m_normalLevelProgress = new Dictionary<string, LevelProgress>();
        m_hardLevelProgress = new Dictionary<string, LevelProgress>();
		m_almanacUnlocked = true;
		m_almanacUseCount = 0;
		m_unlockedTowerPages = new List<string>();
		m_unlockedCreepPages = new List<string>();
		m_creepPagesViewed = new List<string>();
		m_hasUploadedHardwareInfo = false;
		m_lastLevel = "";
        m_unlockHardMode = false;
        m_placeTheCakeHintCount = 0;
        m_uuid = GenerateUserID();
        m_vanityName = "";
        m_surveyTakenForLevel = new Dictionary<string, bool>();
        m_hidePostLevelSurvey = false;
    }
    
    /// <summary>
    /// Copies the flags, counters and page lists into a new PlayerProgressProto and stores
    /// m_version as its enum integer. Each normal-mode level entry is converted one by one under
    /// the same key.
    /// </summary>
    public PlayerProgressProto ConvertToProto() {
        PlayerProgressProto proto = new PlayerProgressProto();
        proto.m_version = (int)m_version;
        proto.m_tutorialLevelsCompleted = m_tutorialLevelsCompleted;
        proto.m_hasSeenWorldMapTutorial = m_hasSeenWorldMapTutorial;
        proto.m_hasSeenEndOfAlphaPopup = m_hasSeenEndOfAlphaPopup;
        proto.m_hasSeenEndOfEAPopup = m_hasSeenEndOfEAPopup;
        proto.m_clickedOnFirstSpice = m_clickedOnFirstSpice;
        proto.m_foundFirstSpice = m_foundFirstSpice;
        foreach (KeyValuePair<string, LevelProgress> kvp in m_normalLevelProgress) {
            proto.m_normalLevelProgress[kvp.Key] = kvp.Value.ConvertToProto();
        }
        proto.m_almanacUseCount = m_almanacUseCount;
        proto.m_unlockedTowerPages = m_unlockedTowerPages;
        proto.m_unlockedCreepPages = m_unlockedCreepPages;
        proto.m_creepPagesViewed = m_creepPagesViewed;
        proto.m_hasUploadedHardwareInfo = m_hasUploadedHardwareInfo;
        proto.m_lastLevel = m_lastLevel;
        proto.m_placeTheCakeHintCount = m_placeTheCakeHintCount;
        proto.m_uuid = m_uuid;
        proto.m_vanityName = m_vanityName;
        proto.m_surveyTakenForLevel = m_surveyTakenForLevel;
        proto.m_hidePostLevelSurvey = m_hidePostLevelSurvey;


        return proto;
    }
    
    //Singleton access to the saved data
    private static PlayerProgressProto m_instance;
	
	/// <summary>
	/// Serializes the whole shared m_instance, which is null until Load runs, to the progress file
	/// in the persistent data folder, or to PlayFab under the same name in jump run mode.
	/// </summary>
	public static void Save()
	{
        ProtoIO.SaveObjectToFile(m_instance, "", GameConstants.C_PROGRESS_FILE, true, true);
	}
	
	/// <summary>
	/// Order matters here, because the version check reads m_instance.m_version and so must follow
	/// the null check. A proto whose version is below kartridge_launch (integer 1), such as a beta
	/// save with 0, is discarded entirely and replaced with a blank one.
	/// </summary>
	public static void Load()
    {
		m_instance = ProtoIO.LoadObjectFromFile<PlayerProgressProto>("", GameConstants.C_PROGRESS_FILE, true, true);
		if(m_instance == null)
        {
			//No save file. Create one
			m_instance = new PlayerProgressProto();
		}

        if (m_instance.m_version < (int)ProgressVersion.kartridge_launch)
        {
            m_instance = new PlayerProgressProto();
        }
        
        // Fills an empty user ID with a Steam ID or a new GUID before the save below.
        if (m_instance.m_uuid == "")
        {
            m_instance.m_uuid = GenerateUserID();
        }

        // Saving at once writes back any reset proto or new user ID, so the file matches memory
        // after Load.
        Save();
    }

    //Interacting with the singleton

    public static int GetTutorialLevelsCompleted()
    {
        return m_instance.m_tutorialLevelsCompleted;
    }

    /// <summary>
    /// Advances the count by one per call and saves; FinishTutorial instead sets it directly to the
    /// number of tutorial levels.
    /// </summary>
    public static void SetTutorialLevelComplete()
    {
        m_instance.m_tutorialLevelsCompleted++;
        Save();
    }
	
	/// <summary>
	/// Reads normal-mode progress only, and returns 0 for a level ID with no stored entry, so
	/// unplayed levels read as the lowest result.
	/// </summary>
	public static int GetVictoryLevelForLevel(string levelID)
	{
        Dictionary<string, LevelProgressProto> levelProgressDict = m_instance.m_normalLevelProgress;
		if(!levelProgressDict.ContainsKey(levelID))
        {
			//Save Doesn't have the level in it yet
			return 0;
		}
		
		return levelProgressDict[levelID].m_victoryLevel;
	}
	
	/// <summary>
	/// Counts the given IDs whose stored victory level equals C_MAX_VIC_LEVEL; missing IDs add
	/// nothing and a repeated ID counts each time. For example, IDs A, B and C, with A at the
	/// maximum, B below it and C unplayed, give 1.
	/// </summary>
	public static int GetNoTouchingCountForLevels(List<string> levelIDs)
	{
		int count = 0;
		for(int i = 0; i < levelIDs.Count; i++)
		{
			if(m_instance.m_normalLevelProgress.ContainsKey(levelIDs[i]) && m_instance.m_normalLevelProgress[levelIDs[i]].m_victoryLevel == GameConstants.C_MAX_VIC_LEVEL)
			{
				count++;
			}
		}
		return count;
	}

    /// <summary>
    /// Counts stored levels whose LevelData is found, that are flagged
    /// m_countsTowardsLevelsCompletedBadge, and whose victory level is above 0. Entries whose level
    /// data is not found are skipped.
    /// </summary>
    public static int GetNumberOfLevelsCompleted()
    {
        int count = 0;

        foreach(KeyValuePair<string, LevelProgressProto> kvp in m_instance.m_normalLevelProgress)
        {
            LevelData level = GameSystem.Get().GetLevelData(kvp.Key);
            if(level && level.m_countsTowardsLevelsCompletedBadge && kvp.Value.m_victoryLevel > 0)
            {
                count++;
            }
        }

        return count;
    }
    
    /// <summary>
    /// Returns the best spice amount recorded for the level, as kept by SaveLevelProgress, or 0
    /// when the level has no entry.
    /// </summary>
    public static int GetSpiceCollectedForLevel(string levelID)
    {
        Dictionary<string, LevelProgressProto> levelProgressDict = m_instance.m_normalLevelProgress;
        if(!levelProgressDict.ContainsKey(levelID))
        {
            //Save Doesn't have the level in it yet
            return 0;
        }
        
        return levelProgressDict[levelID].m_spiceCollected;
    }

    /// <summary>
    /// Sums the best spice of each stored level whose LevelData is found. In kartridge run mode
    /// every such level counts; otherwise only those flagged m_countsTowardsSpiceAchievement do.
    /// </summary>
    public static int GetSpiceCollectedTotal()
    {
        int spiceTotal = 0;

        foreach(KeyValuePair<string, LevelProgressProto> kvp in m_instance.m_normalLevelProgress)
        {
            LevelData level = GameSystem.Get().GetLevelData(kvp.Key);
            if(level)
            {
                if (GameSystem.Get().m_runMode == RunMode.kartridge || level.m_countsTowardsSpiceAchievement)
                {
                    spiceTotal += kvp.Value.m_spiceCollected;
                }
            }
        }
            
        return spiceTotal;
    }
	
	/// <summary>
	/// Passes the stored best max and end cake HP to Cake.CakeDamageStateIndex; an unplayed level
	/// gives index 0.
	/// </summary>
	public static int GetCakeDamageStateIndexForLevel(string levelID, int numDamageStates)
	{
        Dictionary<string, LevelProgressProto> levelProgressDict = m_instance.m_normalLevelProgress;
        if(!levelProgressDict.ContainsKey(levelID))
        {
			//Save Doesn't have the level in it yet
			return 0;
		}
		
		return Cake.CakeDamageStateIndex(levelProgressDict[levelID].m_cakeMaxHP, levelProgressDict[levelID].m_cakeEndHP, numDamageStates);
	}
    
    /// <summary>
    /// Keeps the best of the stored and new values field by field, creating an entry the first time
    /// a level is saved. Victory level is clamped to the C_MIN_VIC_LEVEL to C_MAX_VIC_LEVEL range
    /// before the max is taken, so a stored 2 stays 2 when a worse run reports 1. Max HP and end HP
    /// are maximised separately, so the stored pair can come from two different runs.
    /// </summary>
    public static void SaveLevelProgress(string levelID, int victoryLevel, int cakeMaxHP, int cakeEndHP, int spiceCollected)
    {
        Dictionary<string, LevelProgressProto> levelProgressDict = m_instance.m_normalLevelProgress;
        if(!levelProgressDict.ContainsKey(levelID))
        {
            //New level. Gotta make an instance
            levelProgressDict[levelID] = new LevelProgressProto();
        }
        levelProgressDict[levelID].m_victoryLevel = Mathf.Max(Mathf.Clamp(victoryLevel, GameConstants.C_MIN_VIC_LEVEL, GameConstants.C_MAX_VIC_LEVEL),levelProgressDict[levelID].m_victoryLevel);
        levelProgressDict[levelID].m_cakeMaxHP = Mathf.Max(cakeMaxHP,levelProgressDict[levelID].m_cakeMaxHP);
        levelProgressDict[levelID].m_cakeEndHP = Mathf.Max(cakeEndHP,levelProgressDict[levelID].m_cakeEndHP);
        levelProgressDict[levelID].m_spiceCollected = Mathf.Max(spiceCollected, levelProgressDict[levelID].m_spiceCollected);
        
        Save();
    }
    
	/// <summary>
	/// Clears normal-mode level entries, the alpha-popup and hardware flags and the almanac page
	/// lists, then saves. Tutorial state, the user ID, the vanity name, the almanac use count and
	/// survey data are kept.
	/// </summary>
	public static void ResetProgress()
    {	
		m_instance.m_normalLevelProgress = new Dictionary<string, LevelProgressProto>();
		m_instance.m_hasSeenEndOfAlphaPopup = false;
		m_instance.m_hasUploadedHardwareInfo = false;
		m_instance.m_unlockedTowerPages.Clear();
		m_instance.m_unlockedCreepPages.Clear();
		m_instance.m_creepPagesViewed.Clear();
        
		Save();
	}
    

    /// <summary>
    /// Replaces everything with a blank proto and gives it a new user ID, so unlike ResetProgress
    /// nothing from the old data survives.
    /// </summary>
    public static void DemoReset()
    {
        m_instance = new PlayerProgressProto();
        m_instance.m_uuid = GenerateUserID();
        Save();
    }

    public static void ResetTutorial()
    {
        m_instance.m_tutorialLevelsCompleted = 0;
        m_instance.m_hasSeenWorldMapTutorial = false;
        m_instance.m_foundFirstSpice = false;
        m_instance.m_placeTheCakeHintCount = 0;
        Save();
    }

    /// <summary>
    /// Marks the tutorial done by setting the completed count to the number of entries in
    /// GameSystem's tutorial level list.
    /// </summary>
    public static void FinishTutorial()
    {
        m_instance.m_tutorialLevelsCompleted = GameSystem.Get().m_tutorialLevels.Count;
        m_instance.m_hasSeenWorldMapTutorial = true;
        m_instance.m_foundFirstSpice = true;
        Save();
    }

    public static bool HasClickedOnFirstSpice()
    {
        return m_instance.m_clickedOnFirstSpice;
    }

    public static void SetClickedOnFirstSpice()
    {
        m_instance.m_clickedOnFirstSpice = true;
        Save();
    }

    public static bool HasFoundFirstSpice()
    {
        return m_instance.m_foundFirstSpice;
    }

    public static void SetFoundFirstSpice()
    {
        m_instance.m_foundFirstSpice = true;
        Save();
    }

    public static bool HasSeenWormGotAwayTutorial()
    {
        return m_instance.m_hasSeenWormGotAwayTutorial;
    }

    public static void SetHasSeenWormGotAwayTutorial()
    {
        m_instance.m_hasSeenWormGotAwayTutorial = true;
        Save();
    }

    public static bool HasSeenWorldMapTutorial()
    {
        return m_instance.m_hasSeenWorldMapTutorial;
    }

    public static void SetHasSeenWorldMapTutorial()
    {
        m_instance.m_hasSeenWorldMapTutorial = true;
        Save();
    }

    public static bool HasSeenEndOfGamePopup()
    {
        return m_instance.m_hasSeenEndOfEAPopup;
    }

    public static void SetHasSeenEndOfGamePopup()
    {
        m_instance.m_hasSeenEndOfEAPopup = true;
        Save();
    }

    /// <summary>
    /// Counts one per call and saves; ClearAlmanacUsage sets it back to 0.
    /// </summary>
    public static void IncrementAlmanacUsage()
	{
		m_instance.m_almanacUseCount = m_instance.m_almanacUseCount+1;
		Save();
	}
	
	public static void ClearAlmanacUsage()
	{
		m_instance.m_almanacUseCount = 0;
		Save();
	}
	
	public static int GetAlamanacUsage()
	{
		return m_instance.m_almanacUseCount;
	}
	
	/// <summary>
	/// Adds the page only when absent, so this path adds no duplicates and a repeat call does not
	/// save again.
	/// </summary>
	public static void UnlockTowerPage(string pageID)
	{
		if(!m_instance.m_unlockedTowerPages.Contains(pageID))
        {
			m_instance.m_unlockedTowerPages.Add(pageID);
			Save();
		}
	}
	
	public static void UnlockCreepPage(string pageID)
    {
		if(!m_instance.m_unlockedCreepPages.Contains(pageID))
        {
			m_instance.m_unlockedCreepPages.Add(pageID);
			Save();
		}
	}
	
	public static bool TowerPageUnlocked(string pageID)
	{
		return m_instance.m_unlockedTowerPages.Contains(pageID);
	}
	
	public static bool CreepPageUnlocked(string pageID)
	{
		return m_instance.m_unlockedCreepPages.Contains(pageID);
	}
	
	/// <summary>
	/// Appends the page ID and saves on each call; HasCreepPageBeenViewed only tests membership, so
	/// repeated calls give the same answer.
	/// </summary>
	public static void SetCreepPageViewed(string pageID)
    {
		m_instance.m_creepPagesViewed.Add(pageID);
        Save();
	}
	
	public static bool HasCreepPageBeenViewed(string pageID)
    {
		return m_instance.m_creepPagesViewed.Contains(pageID);
	}
	
	public static void SetHasUploadedHardwareInfo()
	{
		m_instance.m_hasUploadedHardwareInfo = true;
		Save();
	}
	
	public static bool HasUploadedHardwareInfo()
	{
		return m_instance.m_hasUploadedHardwareInfo;
	}

    public static void SetLastLevel(string levelID)
    {
        m_instance.m_lastLevel = levelID;
        Save();
    }
	
	public static string GetLastLevel()
	{
		return m_instance.m_lastLevel;
	}

    /// <summary>
    /// Counts one per call and saves; ResetTutorial sets it back to 0.
    /// </summary>
    public static void IncrementPlaceCakeHintCount()
    {
        m_instance.m_placeTheCakeHintCount = m_instance.m_placeTheCakeHintCount + 1;
        Save();
    }

    public static int PlaceCakeHintCount()
    {
        return m_instance.m_placeTheCakeHintCount;
    }

    /// <summary>
    /// Prefers the ID from SteamManager.GetUniqueSteamID and falls back to a new random GUID string
    /// only when that returns null.
    /// </summary>
    static string GenerateUserID()
    {
        string steamId = SteamManager.GetUniqueSteamID();
        if (steamId != null)
            return steamId;
        else
            return System.Guid.NewGuid().ToString();
    }

    public static string GetUserID()
    {
        return m_instance.m_uuid;
    }

    public static void SetVanityName(string name)
    {
        m_instance.m_vanityName = name;
        Save();
    }

    public static string GetVanityName()
    {
        return m_instance.m_vanityName;
    }

    /// <summary>
    /// Turns surveys back on and forgets which levels were marked as taken.
    /// </summary>
    public static void ResetPostLevelSurveys()
    {
        m_instance.m_hidePostLevelSurvey = false;
        m_instance.m_surveyTakenForLevel = new Dictionary<string, bool>();
        Save();
    }

    /// <summary>
    /// Stores the inverse, so passing false hides surveys for every level.
    /// </summary>
    public static void SetPostLevelSurveysEnabled(bool enabled)
    {
        m_instance.m_hidePostLevelSurvey = !enabled;
        Save();
    }

    /// <summary>
    /// Marks the level in memory only; the change is written out by the next call that saves.
    /// </summary>
    public static void CompletePostLevelSurvey(string level)
    {
        m_instance.m_surveyTakenForLevel[level] = true;
    }

    /// <summary>
    /// A survey shows only when surveys are not hidden and the level is not marked taken; a level
    /// with no entry is treated as not taken.
    /// </summary>
    public static bool PostLevelSurveyEnabledForLevel(string level)
    {
        if (m_instance.m_surveyTakenForLevel.ContainsKey(level))
            return !m_instance.m_hidePostLevelSurvey && !m_instance.m_surveyTakenForLevel[level];
        else
            return !m_instance.m_hidePostLevelSurvey;
    }

    /// <summary>
    /// Keyed by level name; a level that was never set reads as false.
    /// </summary>
    public static void SetResumeActiveForLevel(string level, bool active)
    {
        m_instance.m_resumeActiveForLevel[level] = active;
        Save();
    }
    public static bool GetResumeActiveForLevel(string level)
    {
        if (m_instance.m_resumeActiveForLevel.ContainsKey(level))
            return m_instance.m_resumeActiveForLevel[level];
        else
            return false;
    }

    /// <summary>
    /// Saves only on the first change from false to true; later calls do nothing.
    /// </summary>
    public static void SetHasChopped()
    {
        if (!m_instance.m_hasChopped)
        {
            m_instance.m_hasChopped = true;
            Save();
        }
    }

    public static bool GetHasChopped()
    {
        return m_instance.m_hasChopped;
    }

    /// <summary>
    /// Follows the same pattern as SetHasChopped, so a save happens only when the flag flips.
    /// </summary>
    public static void SetHasSeenNewChallengeLevelsTutorial()
    {
        if (!m_instance.m_hasSeenNewChallengeLevelsTutorial)
        {
            m_instance.m_hasSeenNewChallengeLevelsTutorial = true;
            Save();
        }
    }

    public static bool GetHasSeenNewChallengeLevelsTutorial()
    {
        return m_instance.m_hasSeenNewChallengeLevelsTutorial;
    }

    /// <summary>
    /// Increments in memory without saving; the count reaches storage with the next call that
    /// saves.
    /// </summary>
    public static void IncrementEnemiesKilled()
    {
        m_instance.m_enemiesKilled++;
    }

    public static long GetEnemiesKilled()
    {
        return m_instance.m_enemiesKilled;
    }
}
