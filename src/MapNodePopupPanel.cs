/*
 * Shows details for a clicked world map node and starts or replays its level. SetMapNodeForPanel
 * stores the node and replay file name, records the level as the last one, fills name, preview,
 * cake image and spice count, sets both buttons, shows the panel, rebuilds the creep icons,
 * updates the leaderboard and passes the node to the world map panel. ValidateReplaySave holds the
 * replay checks and also serves the challenge level panel, which borrows this panel's strings,
 * prefab and spacing fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MapNodePopupPanel : UIControl
{
    public SpawnPreviewWave m_spawnPreviewPrefab;
    /// <summary>
    /// Gamestring paths, turned into text through GameStrings.String or set as tooltip paths on the
    /// buttons.
    /// </summary>
    public string m_playString;
    public string m_resumeString;
    public string m_scoreAttackEnabledString;
    public string m_scoreAttackDisabledString;
    public string m_scoreAttackNoNetworkString;

    public UILabel m_levelNameLabel;
    public UIImage m_mapPreviewImage;
    public UIControl m_creepList;
    public UIImage m_victoryLevelImageNormal;
    public UILeaderboard m_leaderboard;
    public UILabel m_spiceLabel;
    public UIImage m_spiceImage;
    public UIButton m_playResumeButton;
    public UIButton m_replayButton;

    /// <summary>
    /// Creep icon grid in UI units: the first icon sits at (c_xOffset, c_yOffset), each column 70
    /// right and each row 70 down by default; c_horizontalCount must be positive.
    /// </summary>
    public int c_xOffset = 5;
    public int c_yOffset = 2;
    public int c_rectHeightPerCreep = 70;
    public int c_rectWidthPerCreep = 70;
    public int c_horizontalCount = 4;

    private List<SpawnPreviewWave> m_spawnPreviews = new List<SpawnPreviewWave>();
        
    /// <summary>
    /// Set by SetMapNodeForPanel and read by UpdateCreepTypes; PlayButtonClick reads the world map
    /// panel's selected node instead.
    /// </summary>
    private MapNode m_selectedNode;
    private string m_replaySaveFile;

    private void Update()
    {
        if (!m_visible)
        {
            return;
        }
        
        m_leaderboard.FrameUpdate();
    }

    public void SetMapNodeForPanel(MapNode node)
    {
        string levelID = node.m_levelData.m_id;
        GameSystem gameSystem = GameSystem.Get();

        WorldMapPanel worldPanel = WorldMapPanel.Get();

        m_selectedNode = node;
        // The level is recorded as the last one as soon as the node is opened, before the player
        // chooses to play.
        PlayerProgress.SetLastLevel(levelID);
        
        m_levelNameLabel.SetTextFromGamestringPath(node.m_levelData.m_displayName);
        m_mapPreviewImage.SetImage(node.m_levelData.m_levelPreviewImage);
        m_victoryLevelImageNormal.SetImage(node.CakeImageForNode());
        int totalSpices = Level.TotalSpiceInLevel(levelID);
        // Levels with no spice hide both the count and its icon; otherwise e.g. 2 of 5 collected
        // shows 2/5.
        if (totalSpices > 0)
        {
            m_spiceLabel.SetText(PlayerProgress.GetSpiceCollectedForLevel(levelID).ToString() + "/" + totalSpices.ToString());
            m_spiceLabel.SetVisible(true);
            m_spiceImage.SetVisible(true);
        }
        else
        {
            m_spiceLabel.SetVisible(false);
            m_spiceImage.SetVisible(false);
        }

        // Three-way choice: offline disables with the no-network tooltip, a listed file that
        // passes ValidateReplaySave enables, anything else disables.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            m_replayButton.SetEnabled(false);
            m_replayButton.SetTooltipTextFromGamestringPath(m_scoreAttackNoNetworkString);
        }
        else if (gameSystem.m_replaySaveFiles.ContainsKey(levelID))
        {
            m_replaySaveFile = gameSystem.m_replaySaveFiles[levelID];
            
            if (ValidateReplaySave(m_replaySaveFile))
            {
                m_replayButton.SetEnabled(true);
                m_replayButton.SetTooltipTextFromGamestringPath(m_scoreAttackEnabledString);
            }
            else
            {
                m_replayButton.SetEnabled(false);
                m_replayButton.SetTooltipTextFromGamestringPath(m_scoreAttackDisabledString);
            }
        }
        else
        {
            m_replayButton.SetEnabled(false);
            m_replayButton.SetTooltipTextFromGamestringPath(m_scoreAttackDisabledString);
        }

        if (PlayerProgress.GetResumeActiveForLevel(levelID))
        {
            m_playResumeButton.SetText(GameStrings.String(m_resumeString));
        }
        else
        {
            m_playResumeButton.SetText(GameStrings.String(m_playString));
        }        

        SetVisible(true);
        UpdateCreepTypes();

        m_leaderboard.SetLevel(levelID);
        m_leaderboard.UpdateLeaderboard();

        worldPanel.SetSelectedNode(node);
        worldPanel.TutorialStep2();
    }

    public void UpdateCreepTypes()
    {
        for (int i = 0; i < m_spawnPreviews.Count; i++)
        {
            Object.Destroy(m_spawnPreviews[i].gameObject);
        }
        m_spawnPreviews.Clear();

        List<string> creepIDs = Level.CreepTypesForLevel(m_selectedNode.m_levelData.m_id);
        int yIndex = 0;
        int xIndex = 0;

        
        for (int i = 0; i < creepIDs.Count; i++)
        {
            // Row-major grid: with the default 4 per row, icon 5 lands in column 1 of row 1, at
            // (75, -68).
            xIndex = i % c_horizontalCount;
            if (i > 0 && i % c_horizontalCount == 0)
            {
                ++yIndex;
            }

            EnemyUnit creep = UnitSystem.Get().UnitFromId(creepIDs[i]) as EnemyUnit;
            
            GameObject creepIcon = Object.Instantiate<GameObject>(m_spawnPreviewPrefab.gameObject);
            // Reparenting keeps the world transform, so the scale is reset to 1 before the
            // anchored position is set.
            creepIcon.transform.SetParent(m_creepList.transform, true);
            creepIcon.transform.localScale = new Vector3(1, 1, 1);
            creepIcon.GetComponent<RectTransform>().anchoredPosition = new Vector2 (c_xOffset + (c_rectWidthPerCreep * xIndex), c_yOffset - (c_rectHeightPerCreep * yIndex));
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
        // The level comes from the world map panel's selected node, which SetMapNodeForPanel
        // passes on, not from m_selectedNode.
        string levelName = WorldMapPanel.Get().m_selectedNode.m_levelData.m_id;

        if (PlayerProgress.GetResumeActiveForLevel(levelName))
        {
            // A resume save is used only if it loads, its level is known with a matching layout
            // version, it holds at least one state and its signed checksum matches; then the last
            // state is loaded, e.g. index 3 of four, and otherwise the level starts fresh.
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
        // Reachability is checked again at click time because it can change after the button was
        // enabled; offline leaves the file unread.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            m_replayButton.SetEnabled(false);
            m_replayButton.SetTooltipTextFromGamestringPath(m_scoreAttackNoNetworkString);
            return;
        }
        
        GameSystem gameSystem = GameSystem.Get();

        ProtoClasses.SaveGameProto saveGame = ProtoIO.LoadObjectFromFile<ProtoClasses.SaveGameProto>(GameConstants.C_REPLAY_SAVE_DIR, m_replaySaveFile);
        
        if (saveGame != null)
        {
            string levelName = saveGame.m_levelName;

            if (gameSystem.m_levelData.ContainsKey(levelName) && gameSystem.m_levelData[levelName].m_layoutVersionNumber == saveGame.m_layoutVersionNumber)
            {
                // Targets the state for the day after the level's last day, e.g. day 9 for an
                // eight-day level; -1 means no such state.
                int day = Level.NumberOfDaysForLevel(levelName) + 1;
                int lastStateIndex = Util.StateIndexForSpecificState(saveGame, day);
                if (lastStateIndex != -1 && gameSystem.GetSignedSaveChecksum(saveGame) == saveGame.m_signedChecksum)
                {
                    gameSystem.LoadStateAndSetDay(saveGame, playbackAbils: false, stateIndex:lastStateIndex, dayNum:day, isDay:true, fadeScreen:true, loadingIntoScoreAttackReplay:true);
                }
            }
        }

        // Runs whether or not the load happened, so the button ends disabled.
        m_replayButton.SetEnabled(false);
    }

    /// <summary>
    /// True only if the replay file loads, names a known level with the same layout version, has a
    /// state for the day after the level's last day and passes the signed checksum; the file is
    /// read again on each check.
    /// </summary>
    public bool ValidateReplaySave(string saveFile)
    {
        GameSystem gameSystem = GameSystem.Get();

        ProtoClasses.SaveGameProto saveGame = ProtoIO.LoadObjectFromFile<ProtoClasses.SaveGameProto>(GameConstants.C_REPLAY_SAVE_DIR, saveFile);
        
        if (saveGame != null)
        {
            string levelName = saveGame.m_levelName;
            
            if (gameSystem.m_levelData.ContainsKey(levelName) && gameSystem.m_levelData[levelName].m_layoutVersionNumber == saveGame.m_layoutVersionNumber)
            {
                int day = Level.NumberOfDaysForLevel(levelName) + 1;
                int lastStateIndex = Util.StateIndexForSpecificState(saveGame, day);
                if (lastStateIndex != -1 && gameSystem.GetSignedSaveChecksum(saveGame) == saveGame.m_signedChecksum)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
