using UnityEngine;
using System.Collections.Generic;
using System;

public class LeaderboardCache
{

	static ProtoClasses.LeaderboardCacheProto m_cache;
	
	public static string C_TOTAL_LEADERBOARD_NAME = "Total";
	
	//Limit the number of queries made ('frequency' of calls to Kartridge)
	//Lower this to query more frequently
	private const float C_MAX_QUERY_FREQUENCY = 1.0f / 16.0f;

	//Store the last set of levels queried in case they need to be queried again (say if we exit the menu)
	static List<string> m_lastLevelListQueried = new List<string>();

	//Save our cache data to file (can then be viewed when PC disconnected
	static void Save()
	{
		ProtoIO.SaveObjectToFile(m_cache, "", GameConstants.C_LEADERBOARD_CACHE_FILE, true, false);
	}
	
	//Load the cache from file
	public static void Load()
	{
		m_cache = ProtoIO.LoadObjectFromFile<ProtoClasses.LeaderboardCacheProto>("", GameConstants.C_LEADERBOARD_CACHE_FILE, true, false);
		if (m_cache == null)
		{
			//Init
			m_cache = new ProtoClasses.LeaderboardCacheProto ();
			Save ();
		}
		if (m_cache.m_data == null)
		{
			m_cache.m_data = new Dictionary<string, ProtoClasses.LeaderboardDataProto> ();
		}
	}
		
	//Query the leaderboard on Kartridge for score data
	public static void QueryData(List<string> levels, bool forceQuery = false)
	{
			
		//Adhere to our querying frequency
		if (!forceQuery) {
			// This must be called after Load; m_cache is null before that.
			if ((DateTime.Now - m_cache.m_lastQuery).TotalSeconds < C_MAX_QUERY_FREQUENCY) {
				return;
			}
		}
		m_cache.m_lastQuery = DateTime.Now;
			
		for (int i = 0; i < levels.Count; i++) {
			if (!m_cache.m_data.ContainsKey (levels [i])) {
				m_cache.m_data [levels [i]] = new ProtoClasses.LeaderboardDataProto ();
			}
			m_cache.m_data [levels [i]].waitingOnQuery = true;
		}
		// This stores the caller's list itself, not a copy, so later changes to that list change
		// what RetryLastQuery sends.
		m_lastLevelListQueried = levels;
		Save ();
			
		
		DataQuerySystem.Get ().QueryLeaderboards (levels);
	}
		
	//Query the leaderboard on Kartridge for score data
	public static void QueryTotalData()
	{
		//Don't query total data during event
		if (GameSystem.Get().m_runMode == RunMode.eventDemo) {
			return;
		}
			
		if (!m_cache.m_data.ContainsKey (C_TOTAL_LEADERBOARD_NAME))
		{
			m_cache.m_data [C_TOTAL_LEADERBOARD_NAME] = new ProtoClasses.LeaderboardDataProto ();
		}
		m_cache.m_data[C_TOTAL_LEADERBOARD_NAME].waitingOnQuery = true;		
		Save ();
			
		
		DataQuerySystem.Get ().QueryTotalLeaderboard ();
	}
		
	//Retry our last query (called when we reopen the data panels (query could have failed last time)
	public static void RetryLastQuery()
	{
		if (m_lastLevelListQueried.Count == 0) {
			return;
		}
		QueryData (m_lastLevelListQueried);
	}
		
	//Callback when the internet query has returned successfully, parse and store our score data
	public static void ParseAndStoreData(string levelName, string results)
	{

		Dictionary<string, ProtoClasses.LeaderboardDataProto> data = m_cache.m_data;

		//Both conditions brea this callback. The query did not find the result, or the query had an error
		data[levelName].waitingOnQuery = false;
		// On error the old names and scores are kept, so stale data can still be shown with
		// queryError set.
		if (results.StartsWith ("ERROR")) {
			data[levelName].queryError = true;	
			Save();
			return;
		} else {
			data[levelName].queryError = false;
		}

		//Wipe storage incase we are updating
		data[levelName].names.Clear ();
		data[levelName].scores.Clear ();
		data[levelName].localPlayerRank = -1; //Mark as no rank for now

		//Entries are delimited by an end marker, tab for the name and score
		string[] entries = results.Split (new string[]{ "\n\r<end>\n\r" }, StringSplitOptions.None);
		foreach (string entry in entries) {
			if (entry.StartsWith ("Rank:")) {
				int rank = -1;
				if (int.TryParse (entry.Replace ("Rank:", ""), out rank)) {
					data[levelName].localPlayerRank = rank;
				}
			} else {
				string[] entryItems = entry.Split (new string[]{ "\t" }, StringSplitOptions.None);
				// Entries with no tab, such as an empty trailing piece, are skipped. A score that
				// fails to parse is stored as 0.
				if (entryItems.Length >= 2) {
					
					int score = 0;
					int.TryParse (entryItems [1], out score);

					data[levelName].names.Add (entryItems [0]);
					data[levelName].scores.Add (score);
				}
			}
		}
		Save ();

		//If the total leaderboard was updated - update the total score
		if (levelName == C_TOTAL_LEADERBOARD_NAME) {
			WorldMapPanel panel = WorldMapPanel.Get ();
			if (panel && panel.GetVisibleInHierarchy ()) {
				panel.UpdateTotalHighScore ();
			}
		}
	}

	//Return whatever we have saved as our cache
	//Scores may not be set as internet response is delayed
	public static ProtoClasses.LeaderboardDataProto GetDataForLevel(string levelName)
	{

		//This check is to avoid excess memory consumed by a list of empty score boards
		if (!m_cache.m_data.ContainsKey (levelName))
		{            
			// The returned object is not added to the cache, so changes made to it are lost.
			return new ProtoClasses.LeaderboardDataProto ();
		}
		return m_cache.m_data [levelName];
	}

	//Is there a query in progress
	public static bool LevelIsWaitingOnQuery(string levelName)
	{
		if (!m_cache.m_data.ContainsKey (levelName)) {
			// An unknown level reports as waiting, and as an error below, so the UI treats
			// never-queried levels as not ready.
			return true;
		}
		return m_cache.m_data [levelName].waitingOnQuery;
	}

	//Did the query fail
	public static bool LevelHasQueryError(string levelName)
	{
		if (!m_cache.m_data.ContainsKey(levelName))
		{
			return true;
		}
		return m_cache.m_data[levelName].queryError;
	}
} //End of class
