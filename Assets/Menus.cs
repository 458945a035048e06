// The menu scenes: Loading (the first scene; its LoadingPanel survives scene loads and boots the master scene), the splash
// screen and the world map (map nodes by world, the node popup, the challenge levels, the total high score leaderboard).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Build;

public static class Menus
{
	public static void Loading()
	{
		// Node with a null parent makes a root object, and the Canvas on that root holds the
		// loading panel.
		GameObject root = Node(null, "Loading");
		root.AddComponent<Canvas>();
		LoadingPanel p = Control<LoadingPanel>(root.transform, "LoadingPanel");
		// A null text gives an image control. The background and the cake are images, and the
		// background is tinted an opaque dark brown.
		p.m_bgImage = LoadingControl(p, "Background", null);
		p.m_bgImage.m_imageComponent.color = new Color(0.2f, 0.15f, 0.1f, 1);
		p.m_cakeImage = LoadingControl(p, "Cake", null);
		// The label and the error are given literal text, not gamestring keys.
		p.m_label = LoadingControl(p, "Label", "Loading...");
		p.m_playfabError = LoadingControl(p, "PlayFabError", "Could not reach the save service.");
		// The save-service error starts inactive.
		p.m_playfabError.gameObject.SetActive(false);
	}

	/// <summary>
	/// Builds either an Image control (text is null) or a Text control showing the given text,
	/// never both. The other component field stays unset.
	/// </summary>
	static UILoadingControl LoadingControl(LoadingPanel panel, string name, string text)
	{
		UILoadingControl c = Node(panel, name).AddComponent<UILoadingControl>();
		if (text == null)
		{
			c.m_imageComponent = c.gameObject.AddComponent<Image>();
		}
		else
		{
			c.m_textComponent = c.gameObject.AddComponent<Text>();
			c.m_textComponent.text = text;
		}
		return c;
	}

	public static void SplashScreen()
	{
		GameObject root = Node(null, "SplashScreen");
		SplashScreenPanel p = Control<SplashScreenPanel>(root.transform, "SplashScreenPanel");
		// The canvas goes on the root, and the panel keeps a reference to it.
		p.m_canvas = root.AddComponent<Canvas>();
		Control<UILabel>(p, "Title", "UI/SplashScreenPanel/Title");
		Click(p.m_playButton, p.PlayButtonClicked);
		Click(p.m_settingsButton, p.SettingsButtonClicked);
		Control<UILabel>(p.m_updateAvailablePanel, "Message", "UI/SplashScreenPanel/UpdateAvailable");
		Button(p.m_updateAvailablePanel, "DownloadButton", p.DownloadButtonClicked, "UI/SplashScreenPanel/DownloadButton");
		Into(p.m_downloadPanel, p.m_downloadProgress, p.m_statusLabel);
		// The update, download and error views start hidden.
		Hide(p.m_updateAvailablePanel, p.m_downloadPanel, p.m_errorLabel);
	}

	public static void WorldMap()
	{
		GameObject root = Node(null, "WorldMap");
		WorldMapPanel p = Control<WorldMapPanel>(root.transform, "WorldMapPanel");
		p.m_canvas = root.AddComponent<Canvas>();
		// Level04 both unlocks world 2 and ends the free demo. Level07 unlocks world 3, and
		// Level08 ends the game.
		p.m_world2UnlockLevel = Levels.Level04;
		p.m_world3UnlockLevel = Levels.Level07;
		p.m_endOfGameLevel = Levels.Level08;
		p.m_endOfFreeDemoLevel = Levels.Level04;
		p.m_totalScoreNoLeaderboardHeight = 100;
		p.m_totalScoreWithLeaderboardHeight = 400;
		Transform world1 = Node(p, "World1").transform, world2 = Node(p, "World2").transform, world3 = Node(p, "World3").transform;
		// Prerequisites form a single chain across worlds: Level01 has none, then 04 needs 01, 06
		// needs 04, 07 needs 06, and 08 needs 07.
		MapNode level01 = MapNode(world1, Levels.Level01, null), level04 = MapNode(world1, Levels.Level04, level01);
		MapNode level06 = MapNode(world2, Levels.Level06, level04), level07 = MapNode(world2, Levels.Level07, level06);
		p.m_strawberryLevels = new List<MapNode> { level01, level04 };
		p.m_carrotLevels = new List<MapNode> { level06, level07 };
		p.m_pineappleLevels = new List<MapNode> { MapNode(world3, Levels.Level08, level07) };
		Click(p.m_settingsButton, p.SettingsButtonClicked);
		Click(p.m_almanacButton, p.AlmanacButtonClicked);
		Click(p.m_gameCenterButton, p.GameCenterButtonClicked);
		Click(p.m_challengeLevelButton, p.ChallengeLevelButtonClicked);
		Click(p.m_toggleTotalScoreLeaderboardButton, p.ToggleTotalHighScoreLeaderboardButtonClick);
		Into(p.m_totalHighScorePanel, p.m_totalHighScoreValueLabel, p.m_toggleTotalScoreLeaderboardButton, p.m_totalHighScoreLeaderboard);
		Hide(p.m_tutorialPanel1, p.m_tutorialPanel2, p.m_tutorialPanel3, p.m_tutorialArrow1, p.m_tutorialArrow2, p.m_tutorialArrow3);

		// The one node popup is shared: the challenge panel's m_nodePopupPanel points to it as
		// well.
		MapNodePopupPanel popup = p.m_mapNodePopupPanel = Hide(Control<MapNodePopupPanel>(p, "MapNodePopupPanel"));
		popup.m_spawnPreviewPrefab = Prefabs.SpawnPreviewWave;
		Click(popup.m_playResumeButton, popup.PlayButtonClick);
		Click(popup.m_replayButton, popup.ReplayButtonClick);

		ChallengeLevelPanel challenge = p.m_challengeLevelPanel = Hide(Control<ChallengeLevelPanel>(p, "ChallengeLevelPanel"));
		// Level05Demo is the only challenge level.
		challenge.m_challengeLevels = new List<LevelData> { Levels.Level05Demo };
		challenge.m_nodePopupPanel = popup;
		challenge.m_levelList = Control<ChallengeLevelList>(challenge, "LevelList");
		challenge.m_levelList.m_challengeLevelPanel = challenge;
		challenge.m_levelList.m_listButtonTemplate = Prefabs.ChallengeLevelListButton;
		challenge.m_levelList.m_nodeNormalDamagedImages = Damaged();
		Click(challenge.m_playResumeButton, challenge.PlayButtonClick);
		Click(challenge.m_replayButton, challenge.ReplayButtonClick);
	}

	// A node named after its level, its label the level's display name.
	static MapNode MapNode(Transform world, LevelData level, MapNode prerequisite)
	{
		MapNode node = Control<MapNode>(world, level.m_id, level.m_displayName);
		node.m_levelData = level;
		node.m_prerequisiteLevel = prerequisite;
		node.m_nodeNormalDamagedImages = Damaged();
		Click(node, node.MapNodeClick);
		return node;
	}

	/// <summary>
	/// Each call builds a new list of the sprites NodeNormalDamaged1 to NodeNormalDamaged3, so no
	/// two nodes share one list.
	/// </summary>
	static List<Sprite> Damaged() => Enumerable.Range(1, 3).Select(i => Art.Sprite("NodeNormalDamaged" + i)).ToList();
}
