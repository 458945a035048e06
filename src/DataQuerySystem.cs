/*
 * Sends leaderboard and build-download requests as form posts from coroutines and hands the
 * results to callbacks. Leaderboard text goes to LeaderboardCache.ParseAndStoreData. Build bytes
 * are written to the temp directory, and the splash screen panel is told when they are saved.
 * Every post raises one shared counter, m_requestCount, which FrameUpdate clears at most once per
 * second. Before posting, the request coroutines wait in real-time steps of m_requestWaitTime
 * while the counter is at m_maxRequestsPerSecond, so FrameUpdate has to be called regularly for
 * them to proceed.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;

public delegate void LeaderboardCallback(string levelName, string results);
public delegate void FileQueryCallback(byte[] fileBytes, string fileName);

public class DataQuerySystem : MonoBehaviour {

	private static DataQuerySystem m_instance;

	private const string C_GET_LEADERBOARD		= "https://gameservice.example/cgi-bin/getLeaderboard.php";
	private const string C_GET_TOTAL_LEADERBOARD = "https://gameservice.example/cgi-bin/getTotalLeaderboard.php";
	private const string C_GET_BUILD			= "https://www.gameservice.example/cgi-bin/getLatestBuild.php";

	private float m_lastRequestCountUpdate;
	private int m_requestCount;

	public int m_maxRequestsPerSecond = 144;
	public float m_requestWaitTime = 0.0625f;

	public static DataQuerySystem Get() {
		return m_instance;
	}

	private void Awake() {
		m_instance = this;
	}

	public void FrameUpdate() {
		if( Time.time - m_lastRequestCountUpdate >= 1.0f ) {
			m_requestCount = 0;
			m_lastRequestCountUpdate = Time.time;
		}
	}

	public void QueryLeaderboards( List<string> levels ) {
		StartCoroutine( RequestLeaderboardData( levels ) );
	}
	
	IEnumerator RequestLeaderboardData( List<string> levels ) {
		
		for( int i=0; i<levels.Count; i++ ) {
			// The limit is checked for each level, so a long list is spread over several
			// one-second windows. For example, 300 levels at 144 per second post 144, wait for the
			// reset, post 144 more, then post 12.
			while( m_requestCount >= m_maxRequestsPerSecond ) {
				yield return new WaitForSecondsRealtime( m_requestWaitTime );
			}
			
			PostLeaderboardGet( C_GET_LEADERBOARD, levels[i], new LeaderboardCallback( LeaderboardCache.ParseAndStoreData ) );
		}
	}

	private WWW PostLeaderboardGet( string url, string levelName, LeaderboardCallback onComplete ) {
		
		m_requestCount++;
		
		GameSystem gameSys = GameSystem.Get ();
		
		WWWForm form = new WWWForm();

		bool debuggingEnabled = gameSys.m_debuggingEnabled;
		
		// When running the event demo with the live leaderboard option set, both flags are sent as
		// 0. The request then carries the same flags as one made outside demo mode with debugging
		// off.
		bool demoMode = (gameSys.m_runMode == RunMode.eventDemo);
		if( gameSys.m_runMode == RunMode.eventDemo && gameSys.m_useLiveLeaderboardInDemoMode ) {
			debuggingEnabled = false;
			demoMode = false;
		}
		
		form.AddField ("levelName", levelName );
		form.AddField ("demoMode", demoMode ? 1 : 0 );
		form.AddField ("debuggingEnabled", debuggingEnabled ? 1 : 0 );
		form.AddField ("levelVersionNumber", GameSystem.Get().m_levelData[levelName].m_versionNumber );
		form.AddField ("userID", PlayerProgress.GetUserID() );
		
		WWW www = new WWW (url, form);
		StartCoroutine( WaitForLeaderboardData (www, levelName, onComplete) );
		
		return www;	
	}

	IEnumerator WaitForLeaderboardData( WWW www, string levelName, LeaderboardCallback onComplete ) {
		
		yield return www;
		
		if (www.error == null) {
			onComplete( levelName, www.text );
		}
		else {
			// Only a 503 reply is retried. The retry waits for quota, then posts again to the same
			// URL with the same callback, and each retry counts toward the per-second limit. Any
			// other error reaches the callback as the text ERROR|.
			if( www.error.Contains("503 Service Temporarily Unavailable") ) {
				while( m_requestCount >= m_maxRequestsPerSecond ) {
					yield return new WaitForSecondsRealtime( m_requestWaitTime );
				}
				PostLeaderboardGet( www.url, levelName, onComplete );
			}
			else {
				onComplete( levelName, "ERROR|" );
			}
		}
	}


	public void QueryTotalLeaderboard() {
		StartCoroutine( RequestTotalLeaderboardData() );
	}

	IEnumerator RequestTotalLeaderboardData() {
		
		while( m_requestCount >= m_maxRequestsPerSecond ) {
			yield return new WaitForSecondsRealtime( m_requestWaitTime );
		}
		
		PostTotalLeaderboardGet( C_GET_TOTAL_LEADERBOARD, new LeaderboardCallback( LeaderboardCache.ParseAndStoreData ) );
	}

	private WWW PostTotalLeaderboardGet( string url, LeaderboardCallback onComplete ) {
		
		m_requestCount++;
		
		GameSystem gameSys = GameSystem.Get ();
		WWWForm form = new WWWForm();

		bool debuggingEnabled = gameSys.m_debuggingEnabled;

		form.AddField ("debuggingEnabled", debuggingEnabled ? 1 : 0 );
		form.AddField ("userID", PlayerProgress.GetUserID() );
		
		WWW www = new WWW (url, form);
		StartCoroutine( WaitForTotalLeaderboardData (www, onComplete) );
		
		return www;	
	}

	IEnumerator WaitForTotalLeaderboardData( WWW www, LeaderboardCallback onComplete ) {
		
		yield return www;
		
		if (www.error == null) {
			// The total board is reported under LeaderboardCache.C_TOTAL_LEADERBOARD_NAME in place
			// of a level name, so the same parse callback can store it.
			onComplete (LeaderboardCache.C_TOTAL_LEADERBOARD_NAME, www.text );
		}
		else {
			if( www.error.Contains("503 Service Temporarily Unavailable") ) {
				while( m_requestCount >= m_maxRequestsPerSecond ) {
					yield return new WaitForSecondsRealtime( m_requestWaitTime );
				}
				PostTotalLeaderboardGet( www.url, onComplete );
			}
			else {
				onComplete( LeaderboardCache.C_TOTAL_LEADERBOARD_NAME, "ERROR|" );
			}
		}
	}

	public void DownloadBuild( string outputFileName ) {
		StartCoroutine( RequestBuild( outputFileName ) );
	}

	IEnumerator RequestBuild( string outputFileName ) {

		while( m_requestCount >= m_maxRequestsPerSecond ) {
			yield return new WaitForSecondsRealtime( m_requestWaitTime );
		}

		string url = C_GET_BUILD;

		BuildGet( url, outputFileName, new FileQueryCallback( SaveBuildFile ) );
	}

	void SaveBuildFile( byte[] fileBytes, string fileName ) {
		
		if( !new DirectoryInfo( GameConstants.C_TEMP_DIR ).Exists ) {
			Directory.CreateDirectory( GameConstants.C_TEMP_DIR );
		}
		
		// The directory constant and the file name are joined by plain concatenation, so
		// C_TEMP_DIR needs its own trailing separator. An existing file is overwritten.
		File.WriteAllBytes( GameConstants.C_TEMP_DIR + fileName, fileBytes );
		
		SplashScreenPanel.Get().BuildDownloadComplete();
	}

	private WWW BuildGet( string url, string outputFileName, FileQueryCallback onComplete ) {
		
		m_requestCount++;
		
		GameSystem gameSys = GameSystem.Get ();
		
		DebugOrRelease debugOrRelease = gameSys.m_debugOrRelease;
		
		string encryptionIV;
		// The form's action field carries this encrypted value, sent together with the IV that
		// Encrypt produced for it.
		string fileRequest = Util.Encrypt( GameConstants.C_DL_PW, GameConstants.C_DL_BASE_64_KEY, out encryptionIV );
		
		string platformName = "";
		platformName = "WIN";

		WWWForm form = new WWWForm();
		form.AddField( "buildTarget", debugOrRelease.ToString() );
		form.AddField( "buildType", "patcher" );
		form.AddField( "platform", platformName );
		form.AddField( "iv", encryptionIV );
		form.AddField( "action", fileRequest );
		
		WWW www = new WWW( url, form );
		
		// The request is handed to the splash screen panel before the wait starts, so the panel
		// holds the live request while it downloads.
		SplashScreenPanel.Get().SetCurrentDownload( www );
		
		StartCoroutine( BuildWaitForRequest( www, outputFileName, onComplete ) );
		
		return www;
	}

	IEnumerator BuildWaitForRequest( WWW www, string fileName, FileQueryCallback onComplete ) {
		
		yield return www;
		
		if( www.error == null ) {
			
			// A successful reply whose text is noBuild goes to the failure path. Any other
			// successful reply is treated as the file. Transport errors are only logged, and the
			// panel is not told about them.
			if( www.text == "noBuild" ) {
				SplashScreenPanel.Get().BuildDownloadFailed();
			}
			else {
				onComplete( www.bytes, fileName );
			}
		}
		else {
			Debug.Log( www.error );
		}
	}
}
