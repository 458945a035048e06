/*
 * Shows the selected challenge level and starts or replays it. The list calls SetLevelForPanel,
 * which stores the level and replay file name, sets the preview and buttons, rebuilds the creep
 * icons and points the leaderboard at the level; the click handlers later read that stored state.
 * Replay checks, strings, the icon prefab and icon spacing come from the map node popup panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ChallengeLevelPanel : UIControl
{
    public List<LevelData> m_challengeLevels;

    public MapNodePopupPanel m_nodePopupPanel;
    public ChallengeLevelList m_levelList;

    public UIImage m_mapPreviewImage;
    public UIControl m_creepList;
    public UILeaderboard m_leaderboard;

    public UIButton m_playResumeButton;
    public UIButton m_replayButton;

    /// <summary>
    /// Creep icons per row; it must be positive, since UpdateCreepTypes takes the icon index modulo
    /// it, while column width and row height come from the popup panel.
    /// </summary>
    public int c_horizontalCount = 5;

    /// <summary>
    /// Icons made by the last UpdateCreepTypes, kept so the next call can destroy them before
    /// building new ones.
    /// </summary>
    private List<SpawnPreviewWave> m_spawnPreviews = new List<SpawnPreviewWave>();
        
    private LevelData m_selectedLevel;
    /// <summary>
    /// Set only when the selected level has an entry in the game system's replay files; otherwise
    /// it keeps its earlier value, while the replay button is disabled for that level.
    /// </summary>
    private string m_replaySaveFile;

    private void Update()
    {
        if (!m_visible)
        {
            return;
        }
        
        m_leaderboard.FrameUpdate();
    }

    public void PopulateLevelList()
    {
        m_levelList.PopulateList(m_challengeLevels);
    }

    public void SetLevelForPanel(LevelData level)
    {
        string levelID = level.m_id;
        GameSystem gameSystem = GameSystem.Get();

        m_selectedLevel = level;

        m_mapPreviewImage.SetImage(level.m_levelPreviewImage);

        // Offline takes priority, so the replay button is disabled with the no-network tooltip
        // even when a valid file exists; it is enabled only with network, a listed file and a
        // passing ValidateReplaySave.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            m_replayButton.SetEnabled(false);
            m_replayButton.SetTooltipTextFromGamestringPath(m_nodePopupPanel.m_scoreAttackNoNetworkString);
        }
        else if (gameSystem.m_replaySaveFiles.ContainsKey(levelID))
        {
            m_replaySaveFile = gameSystem.m_replaySaveFiles[levelID];

            if (m_nodePopupPanel.ValidateReplaySave(m_replaySaveFile))
            {
                m_replayButton.SetEnabled(true);
                m_replayButton.SetTooltipTextFromGamestringPath(m_nodePopupPanel.m_scoreAttackEnabledString);
            }
            else
            {
                m_replayButton.SetEnabled(false);
                m_replayButton.SetTooltipTextFromGamestringPath(m_nodePopupPanel.m_scoreAttackDisabledString);
            }
        }
        else
        {
            m_replayButton.SetEnabled(false);
            m_replayButton.SetTooltipTextFromGamestringPath(m_nodePopupPanel.m_scoreAttackDisabledString);
        }
        
        if (PlayerProgress.GetResumeActiveForLevel(levelID))
        {
            m_playResumeButton.SetText(GameStrings.String(m_nodePopupPanel.m_resumeString));
        }
        else
        {
            m_playResumeButton.SetText(GameStrings.String(m_nodePopupPanel.m_playString));
        }
        
        UpdateCreepTypes();
        
        m_leaderboard.SetUpLeaderboard();
        m_leaderboard.SetLevel(levelID);
        m_leaderboard.UpdateLeaderboard();
    }

    public void UpdateCreepTypes()
    {
        for (int i = 0; i < m_spawnPreviews.Count; i++)
        {
            Object.Destroy(m_spawnPreviews[i].gameObject);
        }
        m_spawnPreviews.Clear();
        
        List<string> creepIDs = Level.CreepTypesForLevel(m_selectedLevel.m_id);
        int yIndex = 0;
        int xIndex = 0;
        
        
        for (int i = 0; i < creepIDs.Count; i++)
        {
            // Columns wrap every c_horizontalCount icons and the row grows at each wrap; with 5
            // per row, icon 7 sits in column 2 of row 1.
            xIndex = i % c_horizontalCount;
            if (i > 0 && i % c_horizontalCount == 0)
            {
                ++yIndex;
            }
            
            EnemyUnit creep = UnitSystem.Get().UnitFromId(creepIDs[i]) as EnemyUnit;
            
            GameObject creepIcon = Object.Instantiate<GameObject>(m_nodePopupPanel.m_spawnPreviewPrefab.gameObject);
            // Reparenting keeps the world transform, so the scale is reset to 1 and the position
            // set afresh: x grows by the width per icon, y falls by the height per row.
            creepIcon.transform.SetParent(m_creepList.transform, true);
            creepIcon.transform.localScale = new Vector3(1, 1, 1);
            creepIcon.GetComponent<RectTransform>().anchoredPosition = new Vector2 (m_nodePopupPanel.c_xOffset + (m_nodePopupPanel.c_rectWidthPerCreep * xIndex), m_nodePopupPanel.c_yOffset - (m_nodePopupPanel.c_rectHeightPerCreep * yIndex));
            SpawnPreviewWave spreview =  creepIcon.GetComponent<SpawnPreviewWave>();
            spreview.SetCreep(creep);
            spreview.SetImage(creep.CreepIcon());
            spreview.SetCountVisible(false);
            spreview.SetTooltip(GameStrings.String(creep.m_displayName));
            m_spawnPreviews.Add(spreview);
        }
    }
    
    public void PlayButtonClick()
    {
        GameSystem gameSystem = GameSystem.Get();
        string levelName = m_selectedLevel.m_id;
    
        if (PlayerProgress.GetResumeActiveForLevel(levelName))
        {
            // Resume loads the last saved state, e.g. index 2 of three states, only if the save
            // loads, the level is known, its layout version matches and the signed checksum
            // matches; any failed check falls through to a fresh LoadLevel.
            ProtoClasses.SaveGameProto saveGame = ProtoIO.LoadObjectFromFile<ProtoClasses.SaveGameProto>(GameConstants.C_RESUME_SAVE_DIR, levelName);
            
            if (saveGame != null && 
                gameSystem.m_levelData.ContainsKey(levelName) && gameSystem.m_levelData[levelName].m_layoutVersionNumber == saveGame.m_layoutVersionNumber)
            {
                int lastStateIndex = saveGame.m_gameStates.Count - 1;
                if (lastStateIndex >= 0 && gameSystem.GetSignedSaveChecksum(saveGame) == saveGame.m_signedChecksum)
                {
                    gameSystem.LoadState(saveGame, lastStateIndex, false);
                    return;
                }
            }
        }
        
        gameSystem.LoadLevel(levelName);
    }
    
    public void ReplayButtonClick()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            m_replayButton.SetEnabled(false);
            m_replayButton.SetTooltipTextFromGamestringPath(m_nodePopupPanel.m_scoreAttackNoNetworkString);
            return;
        }
        
        GameSystem gameSystem = GameSystem.Get();
    
        ProtoClasses.SaveGameProto saveGame = ProtoIO.LoadObjectFromFile<ProtoClasses.SaveGameProto>(GameConstants.C_REPLAY_SAVE_DIR, m_replaySaveFile);
        
        if (saveGame != null)
        {
            string levelName = saveGame.m_levelName;
            
            if (gameSystem.m_levelData.ContainsKey(levelName) && gameSystem.m_levelData[levelName].m_layoutVersionNumber == saveGame.m_layoutVersionNumber)
            {
                // Replay starts at the state for the day after the level's last day, e.g. day 11
                // for a ten-day level; -1 means the save holds no such state.
                int day = Level.NumberOfDaysForLevel(levelName) + 1;
                int lastStateIndex = Util.StateIndexForSpecificState(saveGame, day);
                if (lastStateIndex != -1 && gameSystem.GetSignedSaveChecksum(saveGame) == saveGame.m_signedChecksum)
                {
                    gameSystem.LoadStateAndSetDay(saveGame, playbackAbils: false, stateIndex:lastStateIndex, dayNum:day, isDay:true, fadeScreen:true, loadingIntoScoreAttackReplay:true);
                }
            }
        }
        
        // Reached after a load, a failed check or a missing file alike, so the button always ends
        // disabled here.
        m_replayButton.SetEnabled(false);
    }

    
}
