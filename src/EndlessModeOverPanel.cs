/*
 * Score attack results panel that sets its buttons by run mode and network state, makes sure a
 * vanity name reaches the score server, and fills a leaderboard for the active level.
 * OnControlShow picks one of two layouts: with a known name the entry widgets are hidden and the
 * leaderboard gets the m_hasName rows and height, otherwise the player types a name.
 * VanityNameSubmit posts the name and, on success, stores it and calls OnControlShow again, which
 * then finds the name and shows the taller layout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EndlessModeOverPanel : UIControl {
	/// <summary>
	/// Rows and pixel height used while the name entry widgets share the panel; the m_hasName pair
	/// applies when they are hidden.
	/// </summary>
	public int m_enterNameLeaderboardRows = 5;
	public int m_enterNameLeaderboardHeight = 211;
	
	public int m_hasNameLeaderboardRows = 7;
	public int m_hasNameLeaderboardHeight = 279;
	
	public string m_replayScoreAttackDisabledTooltip;
	
	
	public UILabel m_enterNameLabel;
	public UIButton m_okButton;
	public UIEditBox m_playerNameEditBox;
	public UILabel m_errorLabel;
	public UILeaderboard m_leaderboard;
	
	public UIButton m_worldMapButton;
	public UIButton m_tryAgainButton;
	public UIButton m_resetDemoButton;
	
	private string m_nameToSubmit = "";
	
	
	public override void OnControlShow() {
		base.OnControlShow();
		
		GameSystem gameSys = GameSystem.Get();
		if (gameSys.m_runMode == RunMode.eventDemo) {
			m_worldMapButton.SetVisible(false);
			m_tryAgainButton.SetVisible(false);
			m_resetDemoButton.SetVisible(true);
		}
		else {
			m_worldMapButton.SetVisible(true);
			m_tryAgainButton.SetVisible(true);
			m_resetDemoButton.SetVisible(false);
		}
		
		// With no network the retry button is disabled and its tooltip explains why; otherwise the
		// tooltip is cleared.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			m_tryAgainButton.SetEnabled(false);
			m_tryAgainButton.SetTooltipTextFromGamestringPath(m_replayScoreAttackDisabledTooltip);
		}
		else {
			m_tryAgainButton.SetEnabled(true);
			m_tryAgainButton.SetTooltipText("");
		}
		
		// On Steam the name entry is always hidden; the Steam name is sent only when it differs
		// from the stored vanity name, so once it is stored reopening the panel sends nothing.
		if (gameSys.m_runMode == RunMode.steam) {
			m_enterNameLabel.SetVisible(false);
			m_okButton.SetVisible(false);
			m_playerNameEditBox.SetVisible(false);
			
			m_leaderboard.m_entryCount = m_hasNameLeaderboardRows;
			Vector2 leaderboardSize = m_leaderboard.GetSize();
			leaderboardSize.y = m_hasNameLeaderboardHeight;
			m_leaderboard.SetSizeRaw(leaderboardSize);
			m_leaderboard.SetUpLeaderboard();

			string steamName = SteamManager.GetSteamName();
			if (steamName != null && PlayerProgress.GetVanityName() != steamName) {
				m_nameToSubmit = steamName;
				StartCoroutine(VanityNameSubmit());
			}
		}
		else if (gameSys.m_runMode == RunMode.kartridge) {
			string kartridgeName = Kartridge.GetUsername();
			// With no platform name, a vanity name already stored also hides the name entry.
			if (kartridgeName != null || PlayerProgress.GetVanityName() != "") {
				if (kartridgeName != null && PlayerProgress.GetVanityName() != kartridgeName) {
					m_nameToSubmit = kartridgeName;
					StartCoroutine(VanityNameSubmit());
				}
				m_enterNameLabel.SetVisible(false);
				m_okButton.SetVisible(false);
				m_playerNameEditBox.SetVisible(false);
				
				m_leaderboard.m_entryCount = m_hasNameLeaderboardRows;
				Vector2 leaderboardSize = m_leaderboard.GetSize();
				leaderboardSize.y = m_hasNameLeaderboardHeight;
				m_leaderboard.SetSizeRaw(leaderboardSize);
				m_leaderboard.SetUpLeaderboard();
			}
			else if (PlayerProgress.GetVanityName() == "") {
				m_enterNameLabel.SetVisible(true);
				
				m_okButton.SetEnabled(true);
				m_okButton.SetVisible(true);
				
				m_playerNameEditBox.SetText("");
				m_playerNameEditBox.SetEnabled(true);
				m_playerNameEditBox.SetVisible(true);
				
				m_leaderboard.m_entryCount = m_enterNameLeaderboardRows;
				Vector2 leaderboardSize = m_leaderboard.GetSize();
				leaderboardSize.y = m_enterNameLeaderboardHeight;
				m_leaderboard.SetSizeRaw(leaderboardSize);
				m_leaderboard.SetUpLeaderboard();
			}
		}
		else if (gameSys.m_runMode == RunMode.jump) {
			string jumpName = gameSys.m_jumpUserID;
			// Same rules as the Kartridge branch, with GameSystem's m_jumpUserID as the platform
			// name.
			if (jumpName != null || PlayerProgress.GetVanityName() != "") {
				if (jumpName != null && PlayerProgress.GetVanityName() != jumpName) {
					m_nameToSubmit = jumpName;
					StartCoroutine(VanityNameSubmit());
				}
				m_enterNameLabel.SetVisible(false);
				m_okButton.SetVisible(false);
				m_playerNameEditBox.SetVisible(false);
				
				m_leaderboard.m_entryCount = m_hasNameLeaderboardRows;
				Vector2 leaderboardSize = m_leaderboard.GetSize();
				leaderboardSize.y = m_hasNameLeaderboardHeight;
				m_leaderboard.SetSizeRaw(leaderboardSize);
				m_leaderboard.SetUpLeaderboard();
			}
			else if (PlayerProgress.GetVanityName() == "") {
				m_enterNameLabel.SetVisible(true);
				
				m_okButton.SetEnabled(true);
				m_okButton.SetVisible(true);
				
				m_playerNameEditBox.SetText("");
				m_playerNameEditBox.SetEnabled(true);
				m_playerNameEditBox.SetVisible(true);
				
				m_leaderboard.m_entryCount = m_enterNameLeaderboardRows;
				Vector2 leaderboardSize = m_leaderboard.GetSize();
				leaderboardSize.y = m_enterNameLeaderboardHeight;
				m_leaderboard.SetSizeRaw(leaderboardSize);
				m_leaderboard.SetUpLeaderboard();
			}
		}
		else {		
			// Other run modes have no platform name, so the layout depends only on whether a
			// vanity name is stored.
			if (PlayerProgress.GetVanityName() == "") {
				m_enterNameLabel.SetVisible(true);
				
				m_okButton.SetEnabled(true);
				m_okButton.SetVisible(true);
				
				m_playerNameEditBox.SetText("");
				m_playerNameEditBox.SetEnabled(true);
				m_playerNameEditBox.SetVisible(true);
				
				m_leaderboard.m_entryCount = m_enterNameLeaderboardRows;
				Vector2 leaderboardSize = m_leaderboard.GetSize();
				leaderboardSize.y = m_enterNameLeaderboardHeight;
				m_leaderboard.SetSizeRaw(leaderboardSize);
				m_leaderboard.SetUpLeaderboard();
			}
			else {
				m_enterNameLabel.SetVisible(false);
				m_okButton.SetVisible(false);
				m_playerNameEditBox.SetVisible(false);
				
				m_leaderboard.m_entryCount = m_hasNameLeaderboardRows;
				Vector2 leaderboardSize = m_leaderboard.GetSize();
				leaderboardSize.y = m_hasNameLeaderboardHeight;
				m_leaderboard.SetSizeRaw(leaderboardSize);
				m_leaderboard.SetUpLeaderboard();
			}
		}
		
		// OK is disabled after every layout; NameEntryEditValueChanged enables it once the box has
		// text.
		m_okButton.SetEnabled(false);
		
		StartCoroutine(UpdateLeaderboard());
		
		// Reported on each showing, including the re-show after a successful name submit.
		SteamManager.AchievementUnlocked(Achievements.ACH_SCORE_ATTACK);
		gameSys.SocialReportAchievementProgress(Achievements.ACH_SCORE_ATTACK, 100);
	}
	
	public void FrameUpdate() {
		if (!m_visible) {
			return;
		}
		
		m_leaderboard.FrameUpdate();
	}
	
	public void WorldMapButtonClick() {
		GameSystem.Get().LoadLevel(GameSystem.Get().m_worldMapLevel.m_id, false, true, false, false);
	}
	
	public void TryAgainButtonClick() {
		GameSystem gameSys = GameSystem.Get();
		string curLevelID = gameSys.m_activeLevelID;
		
		// Retry needs a replay save recorded for this level; if there is none or the file fails to
		// load, the click does nothing.
		if (gameSys.m_replaySaveFiles.ContainsKey(curLevelID)) {
			ProtoClasses.SaveGameProto saveGame = ProtoIO.LoadObjectFromFile<ProtoClasses.SaveGameProto>(GameConstants.C_REPLAY_SAVE_DIR, gameSys.m_replaySaveFiles[curLevelID], true, true);
			
			if (saveGame != null) {
				// For a level of 10 days, lastDay is 11, and the index of the saved state for day
				// 11 is looked up and loaded.
				int lastDay = Level.NumberOfDaysForLevel(curLevelID) + 1;
				int stateIndex = Util.StateIndexForSpecificState(saveGame, lastDay, true);
				gameSys.LoadStateAndSetDay(saveGame, false, stateIndex, lastDay, true, true, false, true);
			}
		}
	}
	
	public void ResetDemoButtonClick() {
		GameSystem.Get().ResetDemo();
	}
	
	public void NameEntryEditValueChanged() {
		if (m_playerNameEditBox.GetText() == "") {
			m_okButton.SetEnabled(false);
		}
		else {
			m_okButton.SetEnabled(true);
		}
	}
	
	public void NameEntryEditEnd() {
		// Edit-end also fires on focus loss, so only Return or keypad Enter submits from the box.
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
			OKButtonClick();
		}
	}

	public void OKButtonClick() {
		m_errorLabel.SetVisible(false);
		
		// Both controls stay disabled while the request runs; VanityNameSubmit re-enables them
		// only on error.
		m_okButton.SetEnabled(false);
		m_playerNameEditBox.SetEnabled(false);
		
		m_nameToSubmit = m_playerNameEditBox.GetText();
		StartCoroutine(VanityNameSubmit());
	}
	
	public IEnumerator VanityNameSubmit() {
		WWWForm form = new WWWForm();
		
		string encoded = "";
		string encodedIV = "";
		
		// Encrypt creates a new IV and returns it; the same IV is reused for userID and vanityName
		// and is itself sent as the iv field.
		encoded = Util.Encrypt("nameChange", GameConstants.C_SCORES_BASE_64_KEY, out encodedIV);
		form.AddField("iv", encodedIV);
		form.AddField("action", encoded);
		
		encoded = Util.EncryptWithExistingIV(PlayerProgress.GetUserID(), GameConstants.C_SCORES_BASE_64_KEY, encodedIV);
		form.AddField("userID", encoded);
		
		encoded = Util.EncryptWithExistingIV(m_nameToSubmit, GameConstants.C_SCORES_BASE_64_KEY, encodedIV);
		form.AddField("vanityName", encoded);
		
		WWW w = new WWW("https://game-server.example/cgi-bin/vanityNameSubmit.php", form);
		yield return w;
		// A null error means the request succeeded; only then is the name stored locally.
		if (w.error == null) {
			PlayerProgress.SetVanityName(m_nameToSubmit);
			
			// Re-running OnControlShow redoes the layout with the stored name and restarts the
			// leaderboard load.
			OnControlShow();
		}
		else {
			m_okButton.SetEnabled(true);
			m_playerNameEditBox.SetEnabled(true);
			
			m_errorLabel.SetVisible(true);
		}
	}
	
	public IEnumerator UpdateLeaderboard() {
		GameSystem gameSys = GameSystem.Get();
		m_leaderboard.PutLeaderboardInLoadingState();
		
		// Polls every 0.0625 s of real time, unaffected by time scale, so the query runs only
		// after any pending score submit has finished.
		while (gameSys.m_waitingOnScoreSubmit) {
			yield return new WaitForSecondsRealtime(0.0625f);
		}
		
		// If the panel was hidden during the wait, the query is skipped.
		if (!GetVisibleInHierarchy()) {
			yield break;
		}
		
		List<string> levelID = new List<string>{gameSys.m_activeLevelID};
		LeaderboardCache.QueryData(levelID, true);
		
		m_leaderboard.SetLevel(levelID[0]);
		
		m_leaderboard.UpdateLeaderboard();
	}
}
