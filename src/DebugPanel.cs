/*
 * Debug menu handlers that flip flags in GameSystem's debug settings, end the current level, and
 * rewrite saved player progress for levels, almanac pages, tutorials, surveys and the vanity name.
 * Progress edits go through PlayerProgress and are followed by UpdateMap on the world map panel,
 * when one exists, so the map shows the change at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugPanel:UIControl {
	
	public UICheckbox m_unlimitedResourcesCheckbox;
	public UICheckbox m_debugOverlaysCheckbox;
	public UIEditBox m_saveNameEditBox;
	public UILabel m_versionLabel;
	
	protected override void Start() {
		
		base.Start();
		
		m_versionLabel.SetText(GameSystem.Get().m_buildID);
	}
	
	public void UnlimitedResourcesCheckboxValueChanged(bool newValue) {
		GameSystem.Get().m_debugSettings.m_unlimitedResources = newValue;
	}
	
	public void DebugOverlaysCheckboxValueChanged(bool newValue) {
		GameSystem.Get().m_debugSettings.m_debugOverlaysEnabled = newValue;
		
		// Overlays change what each active structure draws, so every active structure's UI is
		// rebuilt now rather than on its next update.
		List<StructureUnit> structureUnits = UnitSystem.Get().m_activeStructureUnits;
		for (int i = 0; i < structureUnits.Count; ++i) {
			structureUnits[i].UpdateStructureUI();
		}
		
		// Spawn points come from the current Level, so they are only touched while a level is
		// loaded.
		if (GameSystem.Get().m_levelLoaded) {
			List<SpawnPoint> spawnPoints = Level.Get().m_spawnPoints;
			for (int i = 0; i < spawnPoints.Count; ++i) {
				spawnPoints[i].SetPathLengthVisible(newValue);
			}
		}
	}

	public void CakeInvulnerableCheckboxValueChanged(bool newValue) {
		GameSystem.Get().m_debugSettings.m_cakeInvulnerable = newValue;
	}

	public void FreeAbilsCheckboxValueChanged(bool newValue) {
		GameSystem.Get().m_debugSettings.m_freeAbils = newValue;
	}
	
	public void VictoryButtonClicked() {
		// Both outcome buttons need a placed cake unit; without one they print a message and leave
		// the level running.
		if (!UnitSystem.Get().m_cakeUnit) {
			print ("must place cake first");
			return;
		}
		
		GameSystem.Get().LevelOver(true);
	}
	
	public void DefeatButtonClicked() {
		if (!UnitSystem.Get().m_cakeUnit) {
			print ("must place cake first");
			return;
		}
		
		GameSystem.Get().LevelOver(false);
	}
	
	public void ResetProgressButtonClicked() {
		PlayerProgress.ResetProgress();
		
		WorldMapPanel worldMapPanel = WorldMapPanel.Get();
		if (worldMapPanel) {
			worldMapPanel.UpdateMap();
		}
	}
	
	public void CompleteSelectedLevelButtonClicked() {
		WorldMapPanel worldMapPanel = WorldMapPanel.Get();
		// The handler reads the selected node from the world map panel, so it does nothing when no
		// world map panel exists.
		if (!worldMapPanel) {
			return;
		}
		
		string selectedLevelID = worldMapPanel.m_selectedNode.m_levelData.m_id;
		int victoryLevel = PlayerProgress.GetVictoryLevelForLevel(selectedLevelID);
		
		// The victory level is raised to at least 1 but never lowered: a stored 0 becomes 1, a
		// stored 2 stays 2.
		PlayerProgress.SaveLevelProgress(selectedLevelID, Mathf.Max(victoryLevel,1), 20, 10, 0);
		worldMapPanel.UpdateMap();
	}
	
	public void CompleteAllLevelsButtonClicked() {
		WorldMapPanel worldMapPanel = WorldMapPanel.Get();
		if (!worldMapPanel) {
			return;
		}
		
		AlmanacPanel almanacPanel = UISystem.Get().m_almanacPanel;
		// Every tower and creep almanac page is unlocked by its asset name before the levels are
		// marked.
		for (int i=0; i<almanacPanel.m_towerPageOrder.Count; ++i) {
			PlayerProgress.UnlockTowerPage(almanacPanel.m_towerPageOrder[i].name);
		}
		for (int i=0; i<almanacPanel.m_creepPageOrder.Count; ++i) {
			PlayerProgress.UnlockCreepPage(almanacPanel.m_creepPageOrder[i].name);
		}
		
		List<MapNode> mapNodes = worldMapPanel.m_mapNodes;
		for (int i=0; i<mapNodes.Count; ++i) {
			string selectedLevelID = mapNodes[i].m_levelData.m_id;
			int victoryLevel = PlayerProgress.GetVictoryLevelForLevel(selectedLevelID);
			
			// Same rule as for one level, with a floor of 3: a stored 1 becomes 3, and higher
			// values are kept.
			PlayerProgress.SaveLevelProgress(selectedLevelID, Mathf.Max(victoryLevel,3), 1, 1, 0);
		}
		
		worldMapPanel.UpdateMap();
	}
	
	public void ResetTutorialButtonClicked() {
		PlayerProgress.ResetTutorial();
	}
	
	public void FinishTutorialButtonClicked() {
		PlayerProgress.FinishTutorial();
		
		GameSystem gameSys = GameSystem.Get();
		string curLevelID = gameSys.m_activeLevelID;
		
		// Only when the active level is one of the tutorial levels is the player sent back to the
		// world map.
		for (int i = 0; i < gameSys.m_tutorialLevels.Count; i++ ) {
			if (curLevelID == gameSys.m_tutorialLevels[i]) {
				gameSys.LoadLevel(gameSys.m_worldMapLevel.m_id, false, true, false, false);
				break;
			}
		}
	}

	public void ShowPostLevelSurveys() {
		PlayerProgress.ResetPostLevelSurveys();
	}
	
	public void SaveButtonClicked() {
		GameSystem.Get().WriteSaveToDisk(m_saveNameEditBox.GetText());
	}
	
	public void TestButtonClicked() {
	}
	
	public void ResetNameButtonClicked() {
		PlayerProgress.SetVanityName("");
	}
	
	public void FPSButtonClicked() {
		UISystem.Get().m_debugOverlaysPanel.ToggleVisible();
	}
	
	public void CloseButtonClicked() {
		UISystem.Get().ToggleDebugMenus();
	}
	
	public void MaxLevelProgressButtonClicked() {
		WorldMapPanel worldMapPanel = WorldMapPanel.Get();
		if (!worldMapPanel) {
			return;
		}
		
		string selectedLevelID = worldMapPanel.m_selectedNode.m_levelData.m_id;
		
		// Unlike the complete buttons, this always writes 3 as the victory level and passes the
		// level's total spice.
		PlayerProgress.SaveLevelProgress(selectedLevelID, 3, 20, 20, Level.TotalSpiceInLevel(selectedLevelID));
		worldMapPanel.UpdateMap();
	}

}
