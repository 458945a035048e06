/*
 * Runs the world map scene. It gathers the MapNode children, shows or hides them by run mode and
 * level progress, and sets up the map's buttons, tutorials, cloud overlays and total high score
 * panel. If no GameSystem exists yet, Awake asks GameSystem to load with this scene's name and
 * skips the rest of its setup; otherwise it registers the static instance. Start queries
 * leaderboard data for every map and challenge level and reports no-touching counts and other
 * progress stats to the social, Kartridge and Steam services. It then fades out the loading panel
 * and unpauses. UpdateTotalHighScore shows the player's total score only after the total
 * leaderboard query has finished without error and the player has a rank.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class WorldMapPanel : UIControl 
{
    /// <summary>
    /// Filled in Awake from active child MapNodes only. Nodes that UpdateMap hides later stay in
    /// the list.
    /// </summary>
    public List<MapNode> m_mapNodes{get;private set;}
    
    public Canvas m_canvas;

    public MapNode m_selectedNode{get;private set;}

    public MapNodePopupPanel m_mapNodePopupPanel;

    public Transform m_world2Clouds;
    public Transform m_world3Clouds;

    public LevelData m_endOfGameLevel;
    public LevelData m_endOfFreeDemoLevel;

    public LevelData m_world2UnlockLevel;
    public LevelData m_world3UnlockLevel;

    public List<MapNode> m_strawberryLevels;
    public List<MapNode> m_carrotLevels;
    public List<MapNode> m_pineappleLevels;

    public float m_totalScoreNoLeaderboardHeight;
    public float m_totalScoreWithLeaderboardHeight;
    public string m_showLeaderboardString;
    public string m_hideLeaderboardString;

    public UIButton m_settingsButton;
    public UIButton m_almanacButton;
    public UIButton m_gameCenterButton;

    public UIButton m_challengeLevelButton;
    public ChallengeLevelPanel m_challengeLevelPanel;

    public TutorialPanel m_tutorialPanel1;
    public UIImage m_tutorialArrow1;
    public TutorialPanel m_tutorialPanel2;
    public UIImage m_tutorialArrow2;
    public TutorialPanel m_tutorialPanel3;
    public UIImage m_tutorialArrow3;

    /// <summary>
    /// Set in Awake and returned by Get. It stays unassigned if Awake returned early because there
    /// was no GameSystem.
    /// </summary>
    private static WorldMapPanel m_instance;

    public UIControl m_totalHighScorePanel;
    public UILabel m_totalHighScoreValueLabel;
    public UIButton m_toggleTotalScoreLeaderboardButton;

    public string m_jumpSettingsTooltip;
    public UILeaderboard m_totalHighScoreLeaderboard;

    /// <summary>
    /// True from StartTutorial until TutorialStep2 runs, so step 2 advances only a tutorial that
    /// was actually started.
    /// </summary>
    private bool m_runningTutorial;

    public static WorldMapPanel Get()
    {
        return m_instance;
    }

    protected override void Awake()
	{
        GameSystem gs = GameSystem.Get();
        // With no GameSystem, LoadGameSystem is called with the active scene's name, and
        // base.Awake and the instance and node setup are skipped.
        if (gs == null)
        {
            GameSystem.LoadGameSystem(SceneManager.GetActiveScene().name);
            return;
        }

		base.Awake();

        m_instance = this;

        m_mapNodes = new List<MapNode>();
        GetComponentsInChildren (false, m_mapNodes);
	}
	
	protected override void Start () 
	{
		base.Start();

        GameSystem gs = GameSystem.Get();

        // UpdateMap depends on m_mapNodes, which Awake fills.
        UpdateMap();

        // The Game Center button shows only on iOS when both the game's social flag and the Social
        // API report an authenticated user.
        if (Application.platform == RuntimePlatform.IPhonePlayer && gs.m_socialIsAuthenticated && Social.localUser.authenticated)
        {
            m_gameCenterButton.SetVisible(true);
        }
        else
        {
            m_gameCenterButton.SetVisible(false);
        }

        m_totalHighScorePanel.SetVisible(false);

        m_toggleTotalScoreLeaderboardButton.SetText(GameStrings.String(m_showLeaderboardString));
        m_totalHighScoreLeaderboard.SetVisible(false);

        // The panel starts collapsed at the no-leaderboard height.
        // ToggleTotalHighScoreLeaderboardButtonClick switches between the two heights.
        Vector2 size = m_totalHighScorePanel.GetSize();
        size.y = m_totalScoreNoLeaderboardHeight;
        m_totalHighScorePanel.SetSizeRaw(size);

        m_totalHighScoreLeaderboard.SetLevel(LeaderboardCache.C_TOTAL_LEADERBOARD_NAME);

        UpdateTotalHighScore();

        //query all of our leaderboard data

        List<string> levels = new List<string>();

        for(int i = 0; i < m_mapNodes.Count; i++)
        {
            // Map nodes whose GameObjects were active at Awake are included even if UpdateMap hid
            // them.
            levels.Add(m_mapNodes[i].m_levelData.m_id);
        }

        for(int i = 0; i < m_challengeLevelPanel.m_challengeLevels.Count; i++)
        {
            levels.Add(m_challengeLevelPanel.m_challengeLevels[i].m_id);
        }

        LeaderboardCache.QueryData(levels, false);
        
        LeaderboardCache.QueryTotalData();

        //TUTORIAL:
        if (!PlayerProgress.HasSeenWorldMapTutorial())
        {
            StartTutorial();
        }

        //CHALLENGE LEVELS:
        if (PlayerProgress.GetVictoryLevelForLevel(m_endOfGameLevel.m_id) > 0)
        {
            m_challengeLevelButton.SetVisible(true);
            m_challengeLevelPanel.PopulateLevelList();

            if (!PlayerProgress.GetHasSeenNewChallengeLevelsTutorial())
            {
                m_tutorialPanel3.SetTutorialText("UI/WorldMapPanel/NewLevels", false);
                m_tutorialPanel3.SetMaxWidth(420);
                m_tutorialPanel3.SetAnchoredPosition( new Vector2(600, -150));
                m_tutorialPanel3.SetVisible(true);
                m_tutorialArrow3.SetVisible(true);
            }
        }
        else
        {
            m_challengeLevelButton.SetVisible(false);
        }
       
        // END OF GAME:
        if (gs.m_runMode == RunMode.steam || gs.m_runMode == RunMode.standalone 
            || gs.m_runMode == RunMode.kartridge || gs.m_runMode == RunMode.jump)
        {
            // The full-game completion popup shows once, because it is marked as seen right away.
            // The free demo completion panel has no seen flag, so it appears on every visit after
            // the demo's last level is won.
            if (!PlayerProgress.HasSeenEndOfGamePopup() && PlayerProgress.GetVictoryLevelForLevel(m_endOfGameLevel.m_id) > 0)
            {
                UISystem.Get().m_gameCompletePanel.SetVisible(true);
                PlayerProgress.SetHasSeenEndOfGamePopup();
            }
        }
        else if (gs.m_runMode == RunMode.freeDemo || gs.m_runMode == RunMode.twitchDemo)
        {
            if (PlayerProgress.GetVictoryLevelForLevel(m_endOfFreeDemoLevel.m_id) > 0)
            {
                UISystem.Get().m_freeDemoCompletePanel.SetVisible(true);
            }
        }

        //ALMANAC:
        m_almanacButton.SetVisible(true);

        //WORLD2
        if (gs.m_runMode != RunMode.freeDemo && gs.m_runMode != RunMode.twitchDemo && PlayerProgress.GetVictoryLevelForLevel(m_world2UnlockLevel.m_id) > 0)
        {
            // World 2's clouds are removed only outside the free and Twitch demos, after its
            // unlock level has been won. World 3 below follows the same rule.
            m_world2Clouds.gameObject.SetActive(false);
        }
        else
        {
            m_world2Clouds.gameObject.SetActive(true);
        }

        if (gs.m_runMode != RunMode.freeDemo && gs.m_runMode != RunMode.twitchDemo && PlayerProgress.GetVictoryLevelForLevel(m_world3UnlockLevel.m_id) > 0)
        {
            m_world3Clouds.gameObject.SetActive(false);
        }
        else
        {
            m_world3Clouds.gameObject.SetActive(true);
        }


        //***START STEAM ACHIEVEMENTS***

        List<string> stratLevels = new List<string>();
        List<AchievementStats> strStats = new List<AchievementStats>();
        List<int> statValues = new List<int>();

        // For each fruit world, the level ids are collected, the no-touching count is reported to
        // the social achievement, Kartridge and Steam, and the list is cleared for the next world.
        // strStats and statValues stay index-aligned for SetMultipleStats.
        int levelValue = 0;
        for (int i = 0; i < m_strawberryLevels.Count; i++)
        {
            stratLevels.Add(m_strawberryLevels[i].m_levelData.m_id);
        }

        strStats.Add(AchievementStats.STAT_STRAWBERRY_LEVELS_NO_TOUCHING);
        levelValue = PlayerProgress.GetNoTouchingCountForLevels(stratLevels);
        statValues.Add(levelValue);
        gs.SocialReportAchievementProgress(Achievements.ACH_STRAWBERRY_NO_TOUCHING, levelValue);
        Kartridge.SubmitStat(Kartridge.C_STAT_STRAWBERRY_FIELD_MASTERY, levelValue);
        stratLevels.Clear();

        for (int i = 0; i < m_carrotLevels.Count; i++)
        {
            stratLevels.Add(m_carrotLevels[i].m_levelData.m_id);
        }
        strStats.Add(AchievementStats.STAT_CARROT_LEVELS_NO_TOUCHING);
        levelValue = PlayerProgress.GetNoTouchingCountForLevels(stratLevels);
        statValues.Add(levelValue);
        gs.SocialReportAchievementProgress(Achievements.ACH_CARROT_NO_TOUCHING, levelValue);
        Kartridge.SubmitStat(Kartridge.C_STAT_CARROT_FARM_MASTERY, levelValue);
        stratLevels.Clear();

        for (int i = 0; i < m_pineappleLevels.Count; i++)
        {
            stratLevels.Add(m_pineappleLevels[i].m_levelData.m_id);
        }
        strStats.Add(AchievementStats.STAT_PINEAPPLE_LEVELS_NO_TOUCHING);
        levelValue = PlayerProgress.GetNoTouchingCountForLevels(stratLevels);
        statValues.Add(levelValue);
        gs.SocialReportAchievementProgress(Achievements.ACH_PINEAPPLE_NO_TOUCHING, levelValue);
        Kartridge.SubmitStat(Kartridge.C_STAT_PINEAPPLE_PARADISE_MASTERY, levelValue);

        Kartridge.SubmitStat(Kartridge.C_STAT_LEVELS_COMPLETED, PlayerProgress.GetNumberOfLevelsCompleted());
        Kartridge.SubmitStat(Kartridge.C_STAT_SPICE_COLLECTED, PlayerProgress.GetSpiceCollectedTotal());
        Kartridge.SubmitStat(Kartridge.C_BUGS_KILLED, PlayerProgress.GetEnemiesKilled());

        // The three Steam stats are sent together in one call after all three worlds are counted.
        SteamManager.SetMultipleStats(strStats, statValues);
        //***END STEAM ACHIEVEMENTS***

        if (gs.m_runMode == RunMode.jump)
        {
            m_settingsButton.SetTooltipTextFromGamestringPath(m_jumpSettingsTooltip);
        }

        // The loading fade-out and unpause come last, after the map has been set up.
        LoadingPanel.Get().FadeOut();

        gs.SetPaused(false);
        gs.SetHiddenPause(false);
	}

    /// <summary>
    /// A click on the panel closes the node popup and the challenge panel, clears the remembered
    /// last level and dismisses tutorial step 2.
    /// </summary>
    public override void MouseDown()
    {
        base.MouseDown();
        m_mapNodePopupPanel.SetVisible(false);
        m_challengeLevelPanel.SetVisible(false);

        PlayerProgress.SetLastLevel("");

        m_tutorialPanel2.SetVisible(false);
        m_tutorialArrow2.SetVisible(false);
    }

	/// <summary>
	/// A node is shown when it has no prerequisite or its prerequisite has a victory. In the free
	/// and Twitch demos it must also be in the free demo level list. A visible node refreshes its
	/// image before it is shown.
	/// </summary>
	public void UpdateMap()
	{	
        GameSystem gs = GameSystem.Get();

        m_mapNodePopupPanel.SetVisible(false);

		for(int i = 0; i < m_mapNodes.Count; i++)
		{
			MapNode node = m_mapNodes[i];
			MapNode prereq = node.m_prerequisiteLevel;

            if (gs.m_runMode == RunMode.freeDemo || gs.m_runMode == RunMode.twitchDemo)
            {
                if (!gs.m_freeDemoLevelList.Contains(node.m_levelData))
                {
                    node.SetVisible(false);
                }
                else if (prereq && PlayerProgress.GetVictoryLevelForLevel(prereq.m_levelData.m_id) == 0)
                {
                    node.SetVisible(false);
                }
                else
                {
                    node.SetMapNodeImage();
                    node.SetVisible(true);
                }
            }
            else if (prereq && PlayerProgress.GetVictoryLevelForLevel(prereq.m_levelData.m_id) == 0)
			{
				node.SetVisible(false);
			}
			else
			{
                node.SetMapNodeImage();
                node.SetVisible(true);
			}
		}
	}

	public void SetSelectedNode(MapNode node)
	{
		m_selectedNode = node;
	}

	public void SettingsButtonClicked()
    {
        UISystem uis = UISystem.Get();
        // Settings won't toggle while the bug report panel is open.
        if (!uis.m_bugReportPanel.GetVisibleInHierarchy())
        {
            uis.m_settingsPanel.ToggleVisible();
        }
	}

	public void AlmanacButtonClicked()
	{
		UISystem.Get().m_almanacPanel.ToggleVisible();
	}

    public void GameCenterButtonClicked()
    {
        Social.ShowAchievementsUI();
    }

    public void ChallengeLevelButtonClicked()
    {
        m_mapNodePopupPanel.SetVisible(false);
        m_challengeLevelPanel.SetVisible(true);
        m_tutorialPanel3.SetVisible(false);
        m_tutorialArrow3.SetVisible(false);
        PlayerProgress.SetHasSeenNewChallengeLevelsTutorial();
    }

    /// <summary>
    /// Step 1 of the map tutorial. TutorialStep2 advances it and records the tutorial as seen.
    /// </summary>
    public void StartTutorial()
    {
        m_runningTutorial = true;
        m_tutorialPanel1.SetTutorialText("Tutorial/WorldMap1", false);
        m_tutorialPanel1.SetMaxWidth(500);
        m_tutorialPanel1.SetVisible(true);
        m_tutorialArrow1.SetVisible(true);
    }

    public void TutorialStep2()
    {
        if (!m_runningTutorial)
        {
            return;
        }
        m_tutorialPanel1.SetVisible(false);
        m_tutorialArrow1.SetVisible(false);
        m_tutorialPanel2.SetTutorialText("Tutorial/WorldMap2", false);
        m_tutorialPanel2.SetMaxWidth(500);
        m_tutorialPanel2.SetVisible(true);
        m_tutorialArrow2.SetVisible(true);

        // The tutorial is marked as seen at step 2, not step 1, so leaving during step 1 shows it
        // again on the next map load.
        PlayerProgress.SetHasSeenWorldMapTutorial();
        m_runningTutorial = false;
    }

    private void Update()
    {
        // The total score leaderboard widget is advanced every frame.
        m_totalHighScoreLeaderboard.FrameUpdate();
    }

    public void UpdateTotalHighScore()
    {
        //we are waiting on queries to generate final score
        if(LeaderboardCache.LevelIsWaitingOnQuery(LeaderboardCache.C_TOTAL_LEADERBOARD_NAME))
        {
            return;
        }

        if(LeaderboardCache.LevelHasQueryError(LeaderboardCache.C_TOTAL_LEADERBOARD_NAME))
        {
            //something went wrong in querying our stuff
            return;
        }

        // scores is indexed by rank, so the player's own score is read at localPlayerRank.
        ProtoClasses.LeaderboardDataProto ldp = LeaderboardCache.GetDataForLevel(LeaderboardCache.C_TOTAL_LEADERBOARD_NAME);
        //if we are not ranked, your score was not uploaded so let's not show the damned thing.
        if (ldp.localPlayerRank > -1)
        {
            int localScore = ldp.scores[ldp.localPlayerRank];
            // A zero total leaves the panel hidden and reports nothing.
            if (localScore > 0)
            {
                // Formats with group separators from the game's culture; for example, 1234567
                // shows as 1,234,567 under an English culture.
                m_totalHighScoreValueLabel.SetText(localScore.ToString("n0", GameStrings.m_cultureInfo));
                m_totalHighScoreLeaderboard.UpdateLeaderboard();
                m_totalHighScorePanel.SetVisible(true);

                GameSystem.Get().SocialReportTotalHighScore(localScore);

                Kartridge.SubmitStat(Kartridge.C_STAT_TOTAL_HIGH_SCORE, localScore);
            }
        }
    }

    /// <summary>
    /// Flips between collapsed and expanded, changing the button text, leaderboard visibility and
    /// panel height together. The leaderboard is refreshed before it is shown.
    /// </summary>
    public void ToggleTotalHighScoreLeaderboardButtonClick()
    {
        if (m_totalHighScoreLeaderboard.GetVisibleInHierarchy())
        {
            m_toggleTotalScoreLeaderboardButton.SetText(GameStrings.String(m_showLeaderboardString));
            m_totalHighScoreLeaderboard.SetVisible(false);
            Vector2 size = m_totalHighScorePanel.GetSize();
            size.y = m_totalScoreNoLeaderboardHeight;
            m_totalHighScorePanel.SetSizeRaw(size);
        }
        else
        {
            m_toggleTotalScoreLeaderboardButton.SetText(GameStrings.String(m_hideLeaderboardString));
            m_totalHighScoreLeaderboard.UpdateLeaderboard();
            m_totalHighScoreLeaderboard.SetVisible(true);
            Vector2 size = m_totalHighScorePanel.GetSize();
            size.y = m_totalScoreWithLeaderboardHeight;
            m_totalHighScorePanel.SetSizeRaw(size);
        }
    }
}
