// The master scene (GameConstants.C_MASTER_SCENE_NAME): GameSystem, which outlives scene loads, holding every system and the UI:
// the HUD, the popups, the debug tools and editors. Panel fields the code declares get their children from Build.Fill; here
// are the values, the nesting that visibility depends on, the prefabs, and each control wired to the handler the code names.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Build;

public static class Master
{
	/// <summary>
	/// Levels.Create must run before this method: it reads the level fields and Levels.All, and new
	/// List&lt;LevelData&gt;(null) would throw ArgumentNullException.
	/// </summary>
	public static void Build()
	{
		GameObject root = new GameObject("GameSystem");
		GameSystem gs = root.AddComponent<GameSystem>();
		gs.m_buildID = "1.0.0";
		gs.m_releaseID = gs.m_patcherThatShipsWithThisBuild = 1;
		gs.m_loadingScene = Setup.C_FIRST_SCENE;
		// The splash screen level serves both as the normal splash level and as the level shown
		// after the stage demo completes.
		gs.m_splashScreenLevel = gs.m_stageDemoCompleteSplashScreenLevel = Levels.SplashScreen;
		gs.m_worldMapLevel = gs.m_defaultStartupLevel = Levels.WorldMap;
		// Copies Levels.All into a new list, so adding or removing entries in m_levelList leaves
		// Levels.All as it is. The LevelData objects themselves are shared.
		gs.m_levelList = new List<LevelData>(Levels.All);
		gs.m_freeDemoLevelList = new List<LevelData> { Levels.Tutorial02, Levels.Level01, Levels.Level04 };
		// Tutorial and demo levels are kept as id strings rather than LevelData. Levels.Make sets
		// each m_id to the scene name, so these ids are scene names.
		gs.m_tutorialLevels = new List<string> { Levels.Tutorial02.m_id };
		gs.m_demoLevels = new List<string> { Levels.Level05Demo.m_id };
		gs.m_stageDemoLevel = Levels.Level05Demo.m_id;
		gs.m_runMode = Setup.RunMode;
		gs.m_debuggingEnabled = Setup.DebuggingEnabled;
		gs.m_checkForUpdates = Setup.CheckForUpdates;
		gs.m_postLevelSurveysEnabled = true;
		gs.m_gameSettings = new ProtoClasses.GameSettingsProto();
		gs.m_debugSettings = new DebugSettings();
		gs.m_testScreenshotEnabled = Setup.DebuggingEnabled;
		// Only one screenshot resolution is registered, 1920x1080, which matches the canvas
		// scaler's reference resolution set in Ui.
		gs.m_testScreenshotResolutions = new List<ScreenshotResolutions> { new ScreenshotResolutions { m_name = "1920x1080", m_width = 1920, m_height = 1080 } };
		// Loads every tower and creep almanac asset under these Resources paths, so the demo
		// unlocks the whole set. AlmanacPanel loads the same paths again into separate lists for
		// its page order.
		gs.m_demoTowerPagesUnlocked = UnityEngine.Resources.LoadAll<TowerAlmanacData>("Almanac/Towers").ToList();
		gs.m_demoCreepPagesUnlocked = UnityEngine.Resources.LoadAll<CreepAlmanacData>("Almanac/Creeps").ToList();
		gs.m_themeMusic = Art.Sound("ThemeMusic", 90, true);
		gs.m_cakeSliceStolenSound = Art.Sound("CakeSliceStolen");
		gs.m_steamworksPrefab = Prefabs.Steamworks;
		gs.m_jumpPluginPrefab = Prefabs.JumpPlugin.GetComponent<JumpPlugin>();
		// Lists every value of the SupportedLanguages enum, so adding a member to that enum adds a
		// supported language without any change here.
		Child<GameStrings>(root, "GameStrings").m_supportedLanguages = Enum.GetValues(typeof(SupportedLanguages)).Cast<SupportedLanguages>().ToList();
		Child<AudioEngine>(root, "AudioEngine").m_masterMixer = new AudioMixer { name = "MasterMixer" };
		Child<VFXManager>(root, "VFXManager");
		Child<ScoreSystem>(root, "ScoreSystem");
		Child<DataQuerySystem>(root, "DataQuerySystem");
		Child<UnitSelection>(root, "UnitSelection");
		Player player = Child<Player>(root, "Player");
		player.m_placementImagePrefab = Prefabs.PlacementImage;
		player.m_targetingSpritePrefab = Prefabs.TargetingSprite;
		player.m_errorSound = Art.Sound("Error");
		player.m_errorSoundTowerActivation = Art.Sound("ErrorTowerActivation");
		UnitSystem units = Child<UnitSystem>(root, "UnitSystem");
		// A new GameObject already has a Transform, so Child<Transform> returns that existing
		// Transform, which becomes the parent for pooled units under UnitSystem.
		units.m_pooledUnitsParent = Child<Transform>(units.gameObject, "PooledUnits");
		units.m_footprintVisualPrefab = Prefabs.FootprintVisual;
		units.m_defaultSwarmPattern = UnityEngine.Resources.Load<SwarmPattern>("Prefabs/SwarmPatterns/Ant");
		// Footprint tints are half-transparent: a reddish colour where placement is blocked and a
		// greenish one where it is allowed.
		units.m_footprintBlockColor = new Color(1, 0.3f, 0.3f, 0.5f);
		units.m_footprintOkColor = new Color(0.3f, 1, 0.3f, 0.5f);
		units.m_pickUpCakeSound = Art.Sound("PickUpCake");
		// Runs after the unit system's fields are filled and after the player exists, so both are
		// fully set up when they are passed in.
		Units.Assign(units, player);
		Grid grid = Child<Grid>(root, "Grid");
		// Child adds the SpriteRenderer to a GridVisual object. The grid keeps that GameObject,
		// and the sprite is then set through its renderer.
		grid.m_gridVisual = Child<SpriteRenderer>(grid.gameObject, "GridVisual").gameObject;
		grid.m_gridVisual.GetComponent<SpriteRenderer>().sprite = Art.Sprite("GridCell");
		// Without an EventSystem and an input module, the UI controls built in Ui would get no
		// pointer or keyboard events.
		Child<EventSystem>(root, "EventSystem").gameObject.AddComponent<StandaloneInputModule>();
		// The UI is built last, once every system object under GameSystem already exists.
		Ui(root);
	}

	/// <summary>
	/// Creates a named GameObject under parent, with local position, rotation and scale kept as
	/// they are (worldPositionStays false), and returns its T component.
	/// </summary>
	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	static void Ui(GameObject root)
	{
		UISystem ui = Control<UISystem>(root.transform, "UI");
		Canvas canvas = ui.gameObject.AddComponent<Canvas>();
		ui.m_canvasScaler = ui.gameObject.AddComponent<CanvasScaler>();
		// If the scaler runs in Scale With Screen Size mode, a match value of 1 scales by height
		// only. For example, a 3840x2160 screen gives a scale of 2, and a 2560x1080 screen gives a
		// scale of 1 whatever its width.
		ui.m_canvasScaler.referenceResolution = new Vector2(1920, 1080);
		ui.m_canvasScaler.matchWidthOrHeight = 1;
		ui.m_canvases = new List<Canvas> { canvas };
		// The same scaler is the only canvas scaler registered for expansion in Jump.
		ui.m_canvasesToExpandInJump = new List<CanvasScaler> { ui.m_canvasScaler };
		ui.m_normalFont = new Font { name = "Normal" };
		ui.m_unicodeFont = new Font { name = "Unicode" };
		ui.m_flourTextKicker = Prefabs.FlourKicker;
		ui.m_spiceTextKicker = Prefabs.SpiceKicker;
		ui.m_radialMenuPrefab = Prefabs.RadialMenu;
		ui.m_tooltipPrefab = Prefabs.Tooltip;
		ui.m_minFingerMoveDistanceForAbilityConfirmOnSameTouch = 50;
		// Builds one CursorData for each CursorTypes value. Each gets a blank 32x32 ARGB32 texture
		// without mipmaps, named "Cursor" plus the type.
		ui.m_cursorDataList = Enum.GetValues(typeof(CursorTypes)).Cast<CursorTypes>()
			.Select(t => new CursorData { m_type = t, m_texture = new Texture2D(32, 32, TextureFormat.ARGB32, false) { name = "Cursor" + t } }).ToList();
		ui.m_almanacButton.m_defaultTooltipText = "UI/UISystem/AlmanacTooltip";
		ui.m_settingsButton.m_defaultTooltipText = "UI/UISystem/SettingsTooltip";
		ui.m_cancelPlacementButton.m_defaultTooltipText = "UI/UISystem/CancelPlacementTooltip";
		Click(ui.m_almanacButton, ui.AlmanacButtonClicked);
		Click(ui.m_settingsButton, ui.SettingsButtonClicked);
		Click(ui.m_timeRewinderButton, ui.TimeRewinderButtonClicked);
		Click(ui.m_cancelPlacementButton, ui.CancelPlacementButtonClicked);
		Hide(ui.m_cancelPlacementButton, ui.m_victoryScreenFader, ui.m_pausedLabel, ui.m_tutorialPanel);
		// The three notice panels share one layout: a message keyed "UI/UISystem/<panel name>" and
		// an OK button. Each panel is then hidden.
		foreach (UIControl notice in new[] { ui.m_bugReportSubmissionCompletePanel, ui.m_gameCompletePanel, ui.m_freeDemoCompletePanel })
		{
			Control<UILabel>(notice, "Message", Key("UI/UISystem/" + notice.name));
			// Since C# 5 a foreach variable is new on each pass, so each OK lambda captures its
			// own panel and closes only that one.
			Button(notice, "OkButton", () => notice.SetVisible(false), "UI/Common/Ok");
			Hide(notice);
		}

		ui.m_resourcesPanel = ResourcesPanel(ui);
		ui.m_buildingPanel = BuildingPanel(ui);
		// Hide's result is stored directly in the UISystem field, so the panel is created, hidden
		// and assigned in a single step.
		ui.m_spawnPreviewPanel = Hide(Control<SpawnPreviewPanel>(ui, "SpawnPreviewPanel"));
		ui.m_spawnPreviewPanel.m_spawnWavePrefab = Prefabs.SpawnPreviewWave.gameObject;
		Button(ui.m_spawnPreviewPanel, "AllWavesButton", ui.m_spawnPreviewPanel.ToggleAllWavesPanel);
		ui.m_allWavesPanel = Hide(Control<AllWavesPanel>(ui, "AllWavesPanel"));
		ui.m_allWavesPanel.m_spawnWavePrefab = Prefabs.AllWavesSpawnWave;
		// The button is built with a label keyed "UI/ReadyDefendButton/Label". An Animator is
		// added and given the controller from Art.ReadyButton.
		ReadyDefendButton ready = ui.m_readyDefendButton = Control<ReadyDefendButton>(ui, "ReadyDefendButton", "UI/ReadyDefendButton/Label");
		ready.m_animator = ready.gameObject.AddComponent<Animator>();
		ready.m_animator.runtimeAnimatorController = Art.ReadyButton();
		Click(ready, ready.ReadyButtonClick);
		SpeedToggleButton speed = ui.m_speedToggleButton = Hide(Control<SpeedToggleButton>(ui, "SpeedToggleButton"));
		Click(speed, speed.Click);
		ui.m_scorePanel = Hide(Control<ScorePanel>(ui, "ScorePanel"));
		ui.m_bossBarPanel = Hide(Control<BossBarPanel>(ui, "BossBarPanel"));
		ui.m_bossBarPanel.m_hpBar = HPBar(ui.m_bossBarPanel);
		ui.m_tutorialGraphicsPanel = Control<TutoriralGraphicsPanel>(ui, "TutorialGraphicsPanel");
		TutoriralGraphicsPanel arrows = ui.m_tutorialGraphicsPanel;
		Hide(arrows.m_wallArrow, arrows.m_strawberryArrow, arrows.m_flourStashArrow, arrows.m_upgradiumArrow, arrows.m_cakeArrow, arrows.m_incomingWavesArrow);
		ui.m_newCreepPanel = Hide(Control<NewCreepPanel>(ui, "NewCreepPanel"));
		// The pulse grows the panel to 1.2 times its size in x and y, leaves z at 1, and takes 0.5
		// seconds.
		ui.m_newCreepPanel.m_pulseScale = new Vector3(1.2f, 1.2f, 1);
		ui.m_newCreepPanel.m_pulseTime = 0.5f;
		// A plain Button component is added to the panel's own object, so a click anywhere on the
		// panel calls NewCreepPanelOnClick.
		ui.m_newCreepPanel.gameObject.AddComponent<Button>().onClick.AddListener(ui.m_newCreepPanel.NewCreepPanelOnClick);

		ui.m_victoryDefeatPanel = VictoryDefeatPanel(ui);
		ui.m_endlessModeOverPanel = EndlessModeOverPanel(ui);
		ui.m_newThingUnlockedPanel = Hide(Control<NewThingUnlockedPanel>(ui, "NewThingUnlockedPanel"));
		Button(ui.m_newThingUnlockedPanel, "ContinueButton", ui.m_newThingUnlockedPanel.ContinueButtonClick);
		Click(ui.m_newThingUnlockedPanel.m_unlockButton, ui.m_newThingUnlockedPanel.UnlockButtonClick);
		ui.m_postLevelSurveyPanel = PostLevelSurveyPanel(ui);
		ui.m_demoCompletePanel = DemoCompletePanel(ui);
		ui.m_almanacPanel = AlmanacPanel(ui);
		ui.m_settingsPanel = SettingsPanel(ui);
		ui.m_creditsPanel = CreditsPanel(ui);
		ui.m_externalLinkPanel = Hide(Control<ExternalLinkPanel>(ui, "ExternalLinkPanel"));
		Button(ui.m_externalLinkPanel, "OkButton", ui.m_externalLinkPanel.OkButtonClick, "UI/Common/Ok");
		Button(ui.m_externalLinkPanel, "CancelButton", () => ui.m_externalLinkPanel.SetVisible(false), "UI/Common/Cancel");
		ui.m_bugReportPanel = Hide(Control<BugReportPanel>(ui, "BugReportPanel"));
		Button(ui.m_bugReportPanel, "CloseButton", ui.m_bugReportPanel.CloseButtonClicked, "UI/Common/Close");
		Click(ui.m_bugReportPanel.m_sendButton, ui.m_bugReportPanel.SendButtonClicked);
		// This line needs the settings panel, which is built a few lines earlier. The lambda reads
		// m_bugReportPanel only when clicked, so it opens whatever panel that field holds at that
		// time.
		Button(ui.m_settingsPanel, "BugReportButton", () => ui.m_bugReportPanel.SetVisible(true));
		// All four panels must already be built here. A panel built after this line would be
		// stored as a null entry.
		ui.m_pausePanels = new List<UIControl> { ui.m_settingsPanel, ui.m_almanacPanel, ui.m_creditsPanel, ui.m_bugReportPanel };

		ui.m_debugPanel = DebugPanel(ui);
		ui.m_debugOverlaysPanel = Hide(Control<DebugOverlaysPanel>(ui, "DebugOverlaysPanel"));
		ui.m_levelSelectList = Hide(Control<LevelList>(ui, "LevelSelectList"));
		ui.m_levelSelectList.m_listButton = Prefabs.ListButton;
		ui.m_saveSelectList = SaveList(ui);
		ui.m_waveEditorPanel = WaveEditorPanel(ui);
		ui.m_balanceTestEditorPanel = BalanceTestEditorPanel(ui);

		// A separate canvas for tooltips, sized to the 1920x1080 reference resolution.
		ui.m_tooltipCanvas = Child<Canvas>(ui.gameObject, "Tooltips");
		ui.m_tooltipCanvas.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
		// Later siblings draw on top in Unity UI, so moving the screen fader last puts it above
		// every panel created before this line. Anything added afterwards would draw over it.
		ui.m_screenFader.transform.SetAsLastSibling();
	}

	static ResourcesPanel ResourcesPanel(UISystem ui)
	{
		ResourcesPanel r = Control<ResourcesPanel>(ui, "ResourcesPanel");
		r.m_cartonEggbirdPrefab = Prefabs.CartonEggbird.gameObject;
		r.m_floatingEggbirdPrefab = Prefabs.FloatingEggbird.gameObject;
		r.m_tutorialBouncingArrow = Prefabs.BouncingArrow;
		// The eggbird rest time uses an explicit conversion from float to FixedPoint. The other
		// timings stay as plain numbers.
		r.m_eggbirdRestTime = (FixedPoint)4f;
		r.m_eggWakeAnimTime = 0.5f;
		// The fidget delay is a base of 3 plus a random part of up to 2, as the field names
		// suggest.
		r.m_eggbirdFidgetDelay = 3;
		r.m_eggbirdFidgetDelayRand = 2;
		// Into nests each label and carton part inside its panel. This nesting is why hiding the
		// flour, spice and carton panels also hides their contents.
		Into(r.m_flourPanel, r.m_flourLabel);
		Into(r.m_spicePanel, r.m_spiceLabel);
		Into(r.m_eggCarton, r.m_eggCartonBG, r.m_eggCartonBackRow, r.m_eggCartonFrontRow, r.m_cartonButton);
		// Creates six attach points, EggAttachPoint1 to EggAttachPoint6, under the carton.
		r.m_eggAttachPoints = Enumerable.Range(0, 6).Select(i =>
		{
			Transform point = Node(r.m_eggCarton, "EggAttachPoint" + (i + 1)).transform;
			// Integer division gives columns 40 apart, and i % 2 gives two rows 20 apart. The
			// positions run i=0 (0,0), i=1 (0,20), i=2 (40,0), i=3 (40,20), i=4 (80,0), i=5
			// (80,20).
			point.localPosition = new Vector3(i / 2 * 40, i % 2 * 20, 0);
			return point;
		}).ToList();
		Click(r.m_cartonButton, r.EggCartonClick);
		Hide(r.m_flourPanel, r.m_spicePanel, r.m_spiceTutorialPanel);
		return r;
	}

	static BuildingPanel BuildingPanel(UISystem ui)
	{
		BuildingPanel b = Control<BuildingPanel>(ui, "BuildingPanel");
		b.m_cakeButton = Hide(Control<BuildingButton>(b, "CakeButton"));
		// Requests seven buttons inside the container. The use order starts as a separate copy of
		// this list in the same order, so reordering one list does not reorder the other.
		b.m_buildingButtons = Controls<BuildingButton>(b.m_buildingButtonsContainer, "BuildingButton", 7).ToList();
		b.m_buildingButtonUseOrder = new List<BuildingButton>(b.m_buildingButtons);
		// LINQ Append adds the cake button to this loop only; m_buildingButtons itself stays at
		// seven entries.
		foreach (BuildingButton button in b.m_buildingButtons.Append(b.m_cakeButton))
		{
			button.m_haveGoldColor = Color.white;
			button.m_notEnoughGoldColor = Color.red;
			Hide(button, button.m_highlightImage);
		}
		return b;
	}

	static HPBar HPBar(UIControl parent)
	{
		HPBar bar = Node(parent, "HPBar").AddComponent<HPBar>();
		bar.m_segmentPrefab = Prefabs.HPBarSegment.gameObject;
		// This cast throws InvalidCastException unless the object Node created carries a
		// RectTransform.
		bar.m_rectTransform = (RectTransform)bar.transform;
		bar.m_rectTransform.sizeDelta = new Vector2(600, 24);
		// The bar gets three sliders, Bar1 to Bar3, and one overlay slider, all 600x24 in their
		// parent bar.
		bar.m_sliders = Enumerable.Range(1, 3).Select(i => Node(bar, "Bar" + i).AddComponent<Slider>()).ToList();
		bar.m_overlaySlider = Node(bar, "Overlay").AddComponent<Slider>();
		return bar;
	}

	static VictoryDefeatPanel VictoryDefeatPanel(UISystem ui)
	{
		VictoryDefeatPanel p = Hide(Control<VictoryDefeatPanel>(ui, "VictoryDefeatPanel"));
		Click(p.m_continueButton, p.ContinueButtonClick);
		// The demo variants of Continue and Restart call the same handlers as the normal buttons.
		Click(p.m_demoContinueButton, p.ContinueButtonClick);
		Click(p.m_restartLevelButton, p.ResetButtonClick);
		Click(p.m_demoRestartLevelButton, p.ResetButtonClick);
		Click(p.m_worldMapButton, p.WorldMapButtonClick);
		Click(p.m_playEndlessButton, p.PlayEndlessButtonClick);
		return p;
	}

	static EndlessModeOverPanel EndlessModeOverPanel(UISystem ui)
	{
		EndlessModeOverPanel p = Hide(Control<EndlessModeOverPanel>(ui, "EndlessModeOverPanel"));
		// Both layouts allow 40 height per row: 6 rows in 240 while a name is being entered, and 8
		// rows in 320 once a name is set.
		p.m_enterNameLeaderboardRows = 6;
		p.m_hasNameLeaderboardRows = 8;
		p.m_enterNameLeaderboardHeight = 240;
		p.m_hasNameLeaderboardHeight = 320;
		Click(p.m_worldMapButton, p.WorldMapButtonClick);
		Click(p.m_tryAgainButton, p.TryAgainButtonClick);
		Click(p.m_resetDemoButton, p.ResetDemoButtonClick);
		Click(p.m_okButton, p.OKButtonClick);
		// Typed fires on each edit and Edited when editing ends. Both discard the string, and the
		// handlers are called with no argument.
		Typed(p.m_playerNameEditBox, _ => p.NameEntryEditValueChanged());
		Edited(p.m_playerNameEditBox, _ => p.NameEntryEditEnd());
		return p;
	}

	static PostLevelSurveyPanel PostLevelSurveyPanel(UISystem ui)
	{
		PostLevelSurveyPanel p = Hide(Control<PostLevelSurveyPanel>(ui, "PostLevelSurveyPanel"));
		// Five stars are requested inside the survey controls. Each star gets a reference back to
		// the panel, plus normal, hover and empty colours.
		p.m_stars = Controls<StarRatingButton>(p.m_surveyControls, "Star", 5).ToList();
		foreach (StarRatingButton star in p.m_stars)
		{
			star.m_surveyPanel = p;
			star.m_normalColor = new Color(1, 0.9f, 0.2f);
			star.m_hoverColor = new Color(1, 1, 0.6f);
			star.m_emptyColor = new Color(0.5f, 0.5f, 0.5f);
			Click(star, star.OnClick);
		}
		Click(p.m_tooEasyRadio, p.SetDifficultyTooEasy);
		Click(p.m_justRightRadio, p.SetDifficultyJustRight);
		Click(p.m_tooHardRadio, p.SetDifficultyTooHard);
		// The Submit button is created inline and nested with the survey inputs. Skip is created
		// directly on the panel, outside m_surveyControls.
		Into(p.m_surveyControls, p.m_tooEasyRadio, p.m_justRightRadio, p.m_tooHardRadio, p.m_commentsEditBox, p.m_dontShowMeThisCheckbox,
			Button(p, "SubmitButton", p.SubmitButtonClick));
		Into(p.m_errorControls, p.m_errorTextLabel);
		Button(p, "SkipButton", p.SkipButtonClick);
		return p;
	}

	static DemoCompletePanel DemoCompletePanel(UISystem ui)
	{
		DemoCompletePanel p = Hide(Control<DemoCompletePanel>(ui, "DemoCompletePanel"));
		p.m_showScoreAttackButton = true;
		Click(p.m_okButton, p.OKButtonClick);
		Click(p.m_scoreAttackButton, p.ScoreAttackButtonClick);
		Button(p, "ResetButton", p.ResetButtonClick);
		Typed(p.m_emailEditBox, _ => p.EmailEntryTextChanged());
		Edited(p.m_emailEditBox, _ => p.EmailEntryEditEnd());
		return p;
	}

	static AlmanacPanel AlmanacPanel(UISystem ui)
	{
		AlmanacPanel p = Hide(Control<AlmanacPanel>(ui, "AlmanacPanel"));
		// The creep list entries reuse the UIButton from the spawn preview wave prefab.
		p.m_creepListPrefab = Prefabs.SpawnPreviewWave.GetComponent<UIButton>();
		// These page orders are whatever LoadAll returns, in separate lists from the GameSystem's
		// unlocked-page lists.
		p.m_towerPageOrder = UnityEngine.Resources.LoadAll<TowerAlmanacData>("Almanac/Towers").ToList();
		p.m_creepPageOrder = UnityEngine.Resources.LoadAll<CreepAlmanacData>("Almanac/Creeps").ToList();
		Into(p.m_towerPanel, p.m_towerNameLabel, p.m_towerImage, p.m_towerDPSValueLabel, p.m_towerRangeValueLabel, p.m_towerPerTargetHitLabel,
			p.m_towerDescriptionLabel, p.m_towerAbilityImage, p.m_towerAbilityDescriptionLabel, p.m_towerUpgrade1NameLabel, p.m_towerUpgrade1Image,
			p.m_towerUpgrade1DescriptionLabel, p.m_towerUpgrade2NameLabel, p.m_towerUpgrade2Image, p.m_towerUpgrade2DescriptionLabel,
			p.m_mostEffectiveAgainstLabel, p.m_mostEffectiveAgainstBacking, p.m_creepListStartPosition);
		// Both creep pages sit under m_creepPanel and get a reference back to the almanac.
		p.m_creepPage1 = CreepPage(p, "CreepPage1");
		p.m_creepPage2 = CreepPage(p, "CreepPage2");
		Button(p, "CloseButton", p.CloseButtonClicked, "UI/Common/Close");
		Button(p, "TowersButton", p.TowersButtonClicked);
		Button(p, "CreepsButton", p.CreepsButtonClicked);
		Click(p.m_previousPageButton, p.PreviousPageButtonClicked);
		Click(p.m_nextPageButton, p.NextPageButtonClicked);
		return p;
	}

	static AlmanacCreepPage CreepPage(AlmanacPanel almanac, string name)
	{
		AlmanacCreepPage page = Control<AlmanacCreepPage>(almanac.m_creepPanel, name);
		page.m_almanacPanel = almanac;
		page.m_towerListPrefab = Prefabs.TowerAlmanacButton.GetComponent<UIButton>();
		return page;
	}

	static SettingsPanel SettingsPanel(UISystem ui)
	{
		SettingsPanel p = Hide(Control<SettingsPanel>(ui, "SettingsPanel"));
		p.m_mobileHeight = 500;
		// Each dropdown, checkbox and slider value is dropped, and its handler is called with no
		// argument.
		Picked(p.m_resolutionsDropdown, _ => p.ResolutionsDropdownValueChanged());
		Picked(p.m_qualityDropdown, _ => p.QualityDropdownValueChanged());
		Picked(p.m_languageDropdown, _ => p.LanguageDropdownChanged());
		Toggled(p.m_fullscreenCheckbox, _ => p.FullscreenCheckboxValueChanged());
		Toggled(p.m_fxOnCheckbox, _ => p.FXOnCheckboxValueChanged());
		Toggled(p.m_musicOnCheckbox, _ => p.MusicOnCheckboxValueChanged());
		Slid(p.m_fxVolumeSlider, _ => p.FXVolumeSliderValueChanged());
		Slid(p.m_musicVolumeSlider, _ => p.MusicVolumeSliderValueChanged());
		Click(p.m_applyButton, p.ApplyButtonClick);
		Click(p.m_restartLevelButton, p.RestartLevelButtonClick);
		Click(p.m_returnToMapButton, p.ReturnToMapButtonClick);
		Click(p.m_debugButton, p.DebugButtonClick);
		Click(p.m_resetDemoButton, p.ResetDemoButtonClick);
		Click(p.m_exitToDesktopButton, p.QuitButtonClicked);
		Button(p, "CreditsButton", p.CreditsButtonClick);
		Button(p, "CloseButton", () => p.SetVisible(false), "UI/Common/Close");
		return p;
	}

	static CreditsPanel CreditsPanel(UISystem ui)
	{
		CreditsPanel p = Hide(Control<CreditsPanel>(ui, "CreditsPanel"));
		// Two web link buttons are requested inside the contributor panel, and each is wired to
		// its own OnClick.
		p.m_webLinkButtons = Controls<UIWebLinkLabelButton>(p.m_contributorPanel, "WebLink", 2).ToList();
		foreach (UIWebLinkLabelButton link in p.m_webLinkButtons)
		{
			link.m_defaultLink.link = "";
			Click(link, link.OnClick);
		}
		Into(p.m_contributorPanel, p.m_contributorNameLabel, p.m_contributorImage, p.m_contributorBioLabel,
			Button(p.m_contributorPanel, "BackButton", p.BackButtonClick, "UI/Common/Back"));
		Control<UILabel>(p.m_attributionsPanel, "Text", "Credits/Attributions");
		Button(p.m_attributionsPanel, "BackButton", p.BackButtonClick, "UI/Common/Back");
		foreach (CreditsPersonData person in Credits())
		{
			// One button per contributor: the object is named by the asset's id and labelled with
			// its personName. The captured person is new on each pass, so each button opens its
			// own contributor.
			Button(p.m_creditsExplorerPanel, person.name, () => p.ContributorButtonClick(person), person.personName);
		}
		Button(p.m_creditsExplorerPanel, "AttributionsButton", p.AttributionsButtonClick, "UI/CreditsPanel/AttributionsButton");
		Button(p.m_creditsExplorerPanel, "CloseButton", () => p.SetVisible(false), "UI/Common/Close");
		Hide(p.m_contributorPanel, p.m_attributionsPanel);
		return p;
	}

	/// <summary>
	/// Being an iterator, each enumeration creates new CreditsPersonData assets. Only one foreach
	/// here enumerates it.
	/// </summary>
	static IEnumerable<CreditsPersonData> Credits()
	{
		foreach ((string id, string person, WebLinkType type, string link) in new[] { ("Baker", "Robin Baker", WebLinkType.website, "example.com"),
			("Cook", "Sam Cook", WebLinkType.twitter, "samcook") })
		{
			// Each tuple holds an id, a display name, a link type and a link. The id names the
			// asset, picks the sprite and forms the bio key "Credits/<id>".
			CreditsPersonData data = ScriptableObject.CreateInstance<CreditsPersonData>();
			data.name = id;
			data.personName = person;
			data.bioString = "Credits/" + id;
			data.image = Art.Sprite(id);
			data.webLinks.Add(new WebLink { type = type, link = link });
			yield return data;
		}
	}

	static DebugPanel DebugPanel(UISystem ui)
	{
		DebugPanel p = Hide(Control<DebugPanel>(ui, "DebugPanel"));
		Toggled(p.m_unlimitedResourcesCheckbox, p.UnlimitedResourcesCheckboxValueChanged);
		Toggled(p.m_debugOverlaysCheckbox, p.DebugOverlaysCheckboxValueChanged);
		// Two checkboxes are created inline with their label keys, and their handlers are wired
		// directly with the new value.
		Toggled(Control<UICheckbox>(p, "CakeInvulnerableCheckbox", "UI/DebugPanel/CakeInvulnerableCheckbox"), p.CakeInvulnerableCheckboxValueChanged);
		Toggled(Control<UICheckbox>(p, "FreeAbilsCheckbox", "UI/DebugPanel/FreeAbilsCheckbox"), p.FreeAbilsCheckboxValueChanged);
		Button(p, "VictoryButton", p.VictoryButtonClicked);
		Button(p, "DefeatButton", p.DefeatButtonClicked);
		Button(p, "ResetProgressButton", p.ResetProgressButtonClicked);
		Button(p, "CompleteSelectedLevelButton", p.CompleteSelectedLevelButtonClicked);
		Button(p, "CompleteAllLevelsButton", p.CompleteAllLevelsButtonClicked);
		Button(p, "MaxLevelProgressButton", p.MaxLevelProgressButtonClicked);
		Button(p, "ResetTutorialButton", p.ResetTutorialButtonClicked);
		Button(p, "FinishTutorialButton", p.FinishTutorialButtonClicked);
		Button(p, "ShowPostLevelSurveysButton", p.ShowPostLevelSurveys);
		Button(p, "SaveButton", p.SaveButtonClicked);
		Button(p, "TestButton", p.TestButtonClicked);
		Button(p, "ResetNameButton", p.ResetNameButtonClicked);
		Button(p, "FPSButton", p.FPSButtonClicked);
		Button(p, "CloseButton", p.CloseButtonClicked, "UI/Common/Close");
		return p;
	}

	static SaveList SaveList(UISystem ui)
	{
		SaveList p = Hide(Control<SaveList>(ui, "SaveSelectList"));
		p.m_listButton = Prefabs.ListButton;
		// Moving the slider refreshes the list's state display; the slider value itself is
		// dropped.
		Slid(p.m_slider, _ => p.UpdateStateUI());
		Button(p, "LoadDayButton", p.LoadDayButtonClicked);
		Button(p, "LoadNightButton", p.LoadNightButtonClicked);
		Button(p, "PlaybackAllButton", p.PlaybackAllButtonClicked);
		return p;
	}

	static WaveEditorPanel WaveEditorPanel(UISystem ui)
	{
		WaveEditorPanel p = Hide(Control<WaveEditorPanel>(ui, "WaveEditorPanel"));
		p.m_waveConfigPrefab = Prefabs.WaveConfig;
		// The spawn point list and the wave editor hold references to each other.
		p.m_spawnPointsList = Control<SpawnPointList>(p, "SpawnPointsList");
		p.m_spawnPointsList.m_waveEditorPanel = p;
		p.m_spawnPointsList.m_listButton = Prefabs.ListButton;
		// Night and wave count edits are applied only when editing ends, not on each keystroke.
		Edited(p.m_nightEdit, _ => p.NightEditConfirm());
		Edited(p.m_waveCountEdit, _ => p.WaveCountEditConfirm());
		Slid(p.m_nightSlider, _ => p.NightSliderValueChanged());
		Button(p, "LoadFromLevelButton", p.LoadSpawnDataFromLevel);
		Button(p, "PushToLevelButton", p.PushSpawnDataToLevel);
		Button(p, "WriteXMLButton", p.DumpDataToXMLFile);
		Button(p, "CloseButton", () => p.SetVisible(false), "UI/Common/Close");
		return p;
	}

	static BalanceTestEditorPanel BalanceTestEditorPanel(UISystem ui)
	{
		BalanceTestEditorPanel p = Hide(Control<BalanceTestEditorPanel>(ui, "BalanceTestEditorPanel"));
		// The test list and the balance test panel are linked both ways; m_testList is set after
		// the list's own fields are filled.
		TestList list = Control<TestList>(p, "TestList");
		list.m_balanceTestPanel = p;
		list.m_listButton = Prefabs.ListButton;
		p.m_testList = list;
		Slid(p.m_nightIndexSlider, _ => p.NightIndexSliderValueChanged());
		Button(p, "ClearMapButton", p.ClearMapButtonClicked);
		Button(p, "LoadTestButton", p.LoadTestButtonClicked);
		Button(p, "SaveSelectedTestButton", p.SaveSelectedTestButtonClicked);
		Button(p, "SaveTestAsNewButton", p.SaveTestAsNewButtonClicked);
		Button(p, "DeleteTestButton", p.DeleteTestButtonClicked);
		Button(p, "RunTestsButton", p.RunTestsButtonClicked);
		Button(p, "RunSelectedButton", p.RunSelectedButtonClicked);
		Button(p, "ProgramAbilsButton", p.ProgramAbilsButtonClicked);
		Button(p, "CopyAbilsButton", p.CopyAbilsButtonClicked);
		return p;
	}
}
