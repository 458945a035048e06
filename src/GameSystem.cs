using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms.Impl;
using ProtoBuf;
using ProtoClasses;
using Ionic.Zip;

public enum RunMode { debug, alpha, steam, standalone, eventDemo, freeDemo, twitchDemo, kartridge, stageDemo, jump }
public enum DebugOrRelease { debug, release }
public enum PlatformType { desktop, mobile, WINDOWS }

public class GameSystem : MonoBehaviour
{
	// SAVED DATA //////////////////////////////////////////////////
	public string m_buildID;
	public int m_releaseID;
	public int m_patcherThatShipsWithThisBuild;
	public string m_loadingScene;
	public LevelData m_defaultStartupLevel;
	public LevelData m_splashScreenLevel;
	public string m_stageDemoLevel;
	public LevelData m_stageDemoCompleteSplashScreenLevel;
	public LevelData m_worldMapLevel;
	public List<LevelData> m_levelList;
	public List<LevelData> m_releaseLevelList;
	public List<LevelData> m_freeDemoLevelList;
	public bool m_debuggingEnabled;
	public bool m_checkForUpdates;
	public bool m_eventDemoScoreAttack;
	public bool m_logEndlessWavesToFile;
	public bool m_postLevelSurveysEnabled;
	public bool m_useLiveLeaderboardInDemoMode = false;
	public GameSettingsProto m_gameSettings;
	public DebugSettings m_debugSettings;
	public RunMode m_runMode;
	public DebugOrRelease m_debugOrRelease { get; private set; }
	public bool m_support16_10 = true;
	public bool m_support16_9 = true;
	public bool m_support5_4;
	public bool m_support4_3;
	public bool m_testScreenshotEnabled = false;
	public List<ScreenshotResolutions> m_testScreenshotResolutions;
	public List<string> m_demoLevels;
	public List<string> m_tutorialLevels;
	public bool m_cancelCommandEnabled = true;
	public bool m_abilitiesEnabled = true;
	public bool m_unitSelectionEnabled = true;
	public bool m_runningBalanceTest = false;
	public float m_victoryPanelDelay = .125f;
	public List<CreepAlmanacData> m_demoCreepPagesUnlocked = new List<CreepAlmanacData>();
	public List<TowerAlmanacData> m_demoTowerPagesUnlocked = new List<TowerAlmanacData>();
	public Random.State m_randomState;

	// Audio
	public AudioData m_themeMusic;
	public AudioData m_cakeSliceStolenSound;

	// Misc Prefabs
	public GameObject m_debugDot;
	public GameObject m_steamworksPrefab;
	public JumpPlugin m_jumpPluginPrefab;

	// UNSAVED DATA
	private static string m_debugStartupLevel = "";

	private float m_levelStartTime;
	private float m_endlessStartTime;
	private bool m_initialized;
	private bool m_paused;
	private bool m_debugPause;
	private bool m_hiddenPause;
	private bool m_steamOverlayPause;
	public FPSCounter m_fpsCounter;
	private float m_transitionTimeRemaining;
	private AudioInstance m_activeTransitionSound;
	private AudioInstance m_themeMusicInstance;
	private GameStateProto m_currentSaveGameState;
	private SaveGameProto m_saveGameToLoad;
	private int m_stateIndexToLoad;
	private int m_dayNumToLoad = -1;
	private bool m_dayNightToLoad;
	private GameStateProto m_currentLoadGameState;
	private bool m_playingBackNights;
	private bool m_loadingIntoScoreAttackReplay;
	private int m_demoModeLevelIndex;
	private bool m_stepHotkeyDown;
	private string m_saveFile = "";

	// DATA ACCESSORS ///////////////////////////////
	private static GameSystem m_instance = null;
	private const float c_serverMessageWaitTimeout = 4.2f;
	public string m_activeLevelID { get; private set; }
	public string m_previousLevelID { get; private set; }
	public Dictionary<string, LevelData> m_levelData { get; private set; }
	public int m_victoryLevel { get; private set; }
	public int m_spiceCollected { get; private set; }
	public bool m_levelLoaded { get; private set; }
	public bool m_hardMode { get; private set; }
	public bool m_replayMode { get; private set; }
	public bool m_endlessMode { get; private set; }
	public int m_gameLoop { get; private set; } // a loop is one network packet or one fixed update

	public bool m_specialTutorialPause { get; private set; }
	public bool m_isDay { get; private set; }
	public int m_currentDay { get; private set; }
	public SaveGameProto m_saveGame { get; private set; }
	public Dictionary<string, string> m_replaySaveFiles { get; private set; }
	public List<AbilCommand> m_abilitiesBeingCast { get; private set; }
	public int m_playSessionDataID { get; private set; }
	public bool m_waitingOnScoreSubmit { get; private set; }
	private bool m_abilityPlaybackEnabled;
	public bool m_forcePatcherDownload { get; private set; }
	public int m_latestPatcherBuildID { get; private set; }
	public string m_latestGameBuildID { get; private set; }
	public bool m_socialIsAuthenticated { get; private set; }
	public bool m_widerThan16by9 { get; private set; }

	// Only used on Jump platform:
	public JumpPlugin m_jumpPlugin { get; private set; }
	public PlayFabManager m_jumpPlayFabManager { get; private set; }
	public string m_jumpUserID { get; private set; }

	///////////////////////////////////////////////////////////////////
	public static void LoadGameSystem(string startupLevel)
	{
		m_debugStartupLevel = startupLevel;
		SceneManager.LoadScene(GameConstants.C_MASTER_SCENE_NAME);
	}

	///////////////////////////////////////
	// Basic Methods
	///////////////////////////////////////
	public static GameSystem Get()
	{
		return m_instance;
	}

	void Awake()
	{
		m_instance = this;

		m_activeLevelID = "";
		m_previousLevelID = "";
		m_levelData = new Dictionary<string, LevelData>();
		m_replaySaveFiles = new Dictionary<string, string>();


		m_specialTutorialPause = false;
		m_victoryLevel = 0;
		m_spiceCollected = 0;
		m_levelLoaded = false;
		m_gameLoop = 0;

		m_isDay = true;
		m_currentDay = 0;

		m_abilitiesBeingCast = new List<AbilCommand>();
		m_playSessionDataID = -1;
		m_waitingOnScoreSubmit = false;

		m_forcePatcherDownload = false;
		m_latestPatcherBuildID = 0;
		m_latestGameBuildID = "";

		m_socialIsAuthenticated = false;

		m_widerThan16by9 = false;

		// Jump nonsense!
		m_jumpPlugin = null;
		m_jumpPlayFabManager = null;
		m_jumpUserID = null;



#if DEBUG_RESOURCES_BUILD
		m_debugOrRelease = DebugOrRelease.debug;
#else
		m_debugOrRelease = DebugOrRelease.release;
#endif

		for (int i = 0; i < m_levelList.Count; i++)
		{
			LevelData level = m_levelList[i];
			m_levelData[level.m_id] = level;
		}

		m_fpsCounter = new FPSCounter();

		if (GetPlatformType() == PlatformType.mobile)
		{
			Application.targetFrameRate = 60;
		}

		DontDestroyOnLoad(gameObject);

		if (m_runMode == RunMode.steam)
		{
			GameObject steamworksGO = Instantiate(m_steamworksPrefab);
			steamworksGO.transform.SetParent(transform, true);
		}

		if (m_runMode == RunMode.kartridge)
		{
			// It would be nice to have this auto-restart to run from Kartridge if possible!
			if (Kongregate.KartridgeBindings.KongregateAPI_RestartWithKartridgeIfNeeded(GameConstants.C_KARTRIDGE_GAME_ID))
			{
				Application.Quit();
				return;
			}

			Kartridge.Initialize();
		}

		// Not sure why, but this was causing the loading text element to not always show up on startup.
		if (!LoadingPanel.Get())
		{
			SceneManager.LoadScene(m_loadingScene);
		}

		////////// Jump Specific Stuff //////////////
		if (m_runMode == RunMode.jump)
		{
			GameObject jumpObject = Instantiate(m_jumpPluginPrefab.gameObject);
			jumpObject.transform.SetParent(this.transform);
			jumpObject.name = m_jumpPluginPrefab.gameObject.name;

			m_jumpPlugin = jumpObject.GetComponent<JumpPlugin>();
			m_jumpPlayFabManager = jumpObject.GetComponent<PlayFabManager>();

			m_jumpPlugin.Initialized += JumpPlugin_Initialized;
		}
		/////////////////////////////////////////////
	}

	void Start()
	{
		if (m_runMode == RunMode.jump)
		{
			UISystem.Get().m_screenFader.SetVisible(false);
			return;
		}

		StartForReal();
	}
	
	void StartForReal()
	{
		if (m_initialized)
			return;

		m_initialized = true;

		System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

		if (GetPlatformType() == PlatformType.mobile)
		{
			StandaloneInputModule inputModule = GetComponentInChildren<StandaloneInputModule>();
		    inputModule.DeactivateModule();
		}

		LoadGameSettingsFromDisk();
        UISystem.Get().ChangeLanguage((SupportedLanguages)m_gameSettings.m_language);

		if (!Application.isEditor && GetPlatformType() == PlatformType.desktop && m_runMode != RunMode.twitchDemo && m_runMode != RunMode.jump)
		{
			Resolution windowRes = new Resolution();
			windowRes.width = Screen.width;
			windowRes.height = Screen.height;
			windowRes.refreshRate = 0;

			List<Resolution> resolutions = ResolutionsList();

			if (!resolutions.Contains(windowRes))
			{
				Resolution bestResolution = resolutions[resolutions.Count - 1];

				Screen.SetResolution(bestResolution.width, bestResolution.height, Screen.fullScreen);
			}
		}
		else
		{
			// Wider means effectively 16:10 as wide as it can go.
			if ((Screen.width * 100 / Screen.height) > 177)
			{
				m_widerThan16by9 = true;
			}
		}

		Player.Get().Initialize();
		UnitSystem.Get().Initialize();

		PlayerProgress.Load();
		LeaderboardCache.Load();
		SetUpReplaySaveList();

		// Reset almanac pages for demo
		if (m_runMode == RunMode.eventDemo || m_runMode == RunMode.freeDemo || m_runMode == RunMode.twitchDemo)
		{
			UnlockAlmanacPagesForDemo();
		}

		List<string> tabList = new List<string>();

		foreach (KeyValuePair<string, LevelData> kvp in m_levelData)
		{
			tabList.Add(kvp.Key);
		}

		UISystem.Get().m_levelSelectList.PopulateList(tabList);
		UISystem.Get().m_saveSelectList.PopulateList(GetSaveGameList());

		StartCoroutine(CheckVanityName());
		if (!PlayerProgress.HasUploadedHardwareInfo())
			StartCoroutine(UploadHardwareInfo());

		// Turn off patcher download checks in editor.
		if (m_runMode == RunMode.standalone &&
			GetPlatformType() == PlatformType.desktop &&
			!Application.isEditor &&
			m_checkForUpdates)
		{
			StartCoroutine(CheckForNewBuilds());
		}

		if (GetPlatformType() == PlatformType.mobile && m_runMode != RunMode.eventDemo)
		{
			Social.localUser.Authenticate((bool success, string error) =>
			{
				m_socialIsAuthenticated = success;
			});
		}

		StartCoroutine(LoadStartupLevel());
	}

	void Update()
	{
		m_fpsCounter.FrameUpdate();
		AudioEngine.Get().FrameUpdate();
		UISystem.Get().FrameUpdate();
		DataQuerySystem.Get().FrameUpdate();
		Player.Get().FrameUpdate();

		if (m_levelLoaded)
			Level.Get().FrameUpdate();

		if(!GetPaused() && !m_specialTutorialPause)
		{
			UnitSystem.Get().FrameUpdate();
			Grid.Get().FrameUpdate();

			// Day/Night transition handling
			if(m_levelLoaded && m_transitionTimeRemaining > 0)
			{
				m_transitionTimeRemaining = Mathf.Max(m_transitionTimeRemaining - Time.deltaTime, 0);

				Level.Get().TransitionUpdate(m_transitionTimeRemaining);
				UnitSystem.Get().TransitionUpdate(m_transitionTimeRemaining);
			}
		}

		if(GetPaused() && m_stepHotkeyDown)
		{
			// They're already pressing step, so the pause has to have just been started.
			// Therefore, we simply need to unpause enough to get the step to process.
			m_debugPause = false;
			m_paused = false;
			UpdatePauseState();
		}

		if (m_runMode == RunMode.kartridge)
		{
			Kartridge.FrameUpdate();
		}
	}

	void FixedUpdate()
	{
		UnitSystem unitSys = UnitSystem.Get();

		if (!GetPaused() || m_stepHotkeyDown)
		{
			// Special tutorial pauses need to prevent everything in here from running
			if (!m_specialTutorialPause)
			{
				m_gameLoop++;

#region Playback/Runtime Actions
				
				AudioEngine.Get().Think();

				// Check for queued actions from playback
				if (m_abilityPlaybackEnabled && m_currentLoadGameState != null)
				{
					for (int i = 0; i < m_currentLoadGameState.m_abilitiesCast.Count; i++)
					{
						AbilityCastDataProto castData = m_currentLoadGameState.m_abilitiesCast[i];

						if (castData.m_castStartGameLoop == m_gameLoop)
						{
							StructureUnit caster = unitSys.StructureUnitWithTag(castData.m_casterUnitTag);

							if (caster && caster.m_abil)
							{
								caster.m_abil.PlaybackCastStart(castData);
							}
						}
					}
				}

				// Clear abilities that need it before processing any states
				for (int i = 0; i < m_abilitiesComplete.Count; i++)
				{
					m_abilitiesBeingCast.Remove(m_abilitiesComplete[i]);
				}

				m_abilitiesComplete.Clear();

				for (int i = 0; i < m_abilitiesBeingCast.Count; i++)
				{
					m_abilitiesBeingCast[i].CastThink();
				}
#endregion

#region Unit Updates
				for (int i = 0; i < unitSys.m_activeWorkerUnits.Count; i++)
				{
					unitSys.m_activeWorkerUnits[i].Think();
				}

				for (int i = 0; i < unitSys.m_activeStructureUnits.Count; i++)
				{
					unitSys.m_activeStructureUnits[i].Think();
				}

				// collision checks need to run between structure and enemy/projectile to deal with self-punching units
				for (int i = 0; i < unitSys.m_activeProjectileUnits.Count; i++)
				{
					unitSys.m_activeProjectileUnits[i].CheckCollisions();
				}

				for (int i = 0; i < m_activePersistentEffects.Count; i++)
				{
					m_activePersistentEffects[i].Think();
				}

				CleanUpDeadPersistentEffects();

				for (int i = 0; i < unitSys.m_activeEnemyUnits.Count; i++)
				{
					unitSys.m_activeEnemyUnits[i].UpdateLastPosition();
				}

				for (int i = 0; i < unitSys.m_activeCakeChunks.Count; i++)
				{
					unitSys.m_activeCakeChunks[i].UpdateLastPosition();
				}

				for (int i = 0; i < unitSys.m_activeProjectileUnits.Count; i++)
				{
					unitSys.m_activeProjectileUnits[i].UpdateLastPosition();
					unitSys.m_activeProjectileUnits[i].UpdateLastRotation();
				}

				if(m_levelLoaded)
					Level.Get().Think();

				// Gotta run these a second time becuase the cake might have changed their path.
				for (int i = 0; i < unitSys.m_activeEnemyUnits.Count; i++)
				{
					if(unitSys.m_activeEnemyUnits[i].m_isAlive)
						unitSys.m_activeEnemyUnits[i].Think();
				}

				for (int i = 0; i < unitSys.m_activeProjectileUnits.Count; i++)
				{
					if (unitSys.m_activeProjectileUnits[i].m_isAlive)
						unitSys.m_activeProjectileUnits[i].Think();
				}
#endregion

				unitSys.CleanUpDeadUnits();
				ScoreSystem.Get().Think();
				VFXManager.Get().Think();

				// iterate over dead enemies and !IsAlive to see if any of the dead are still in enemies list. Just debug stuff.
				for (int i = 0; i < unitSys.m_activeEnemyUnits.Count; i++)
				{
					if (!unitSys.m_activeEnemyUnits[i].m_isAlive)
					{
						var frms = m_gameLoop;
						print(frms.ToString() + " | " + unitSys.m_activeEnemyUnits[i].name + " is dead, but still in enemy units. This is very bad, please let Casey know immediately!");
					}
				}
			}
		}

		if (m_stepHotkeyDown)
		{
			m_debugPause = true;
			UpdatePauseState();
			m_stepHotkeyDown = false;
			unitSys.PushPositionToAllUnitTransforms();
		}

		// Without this, ability tooltips don't update in special tutorial pauses.
		if (m_specialTutorialPause && m_levelLoaded)
		{
			Level.Get().Think();
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			WriteResumeSaveToDisk();
		}
	}

	private void OnApplicationQuit()
	{
		WriteResumeSaveToDisk();
	}

	public void StepHotkeyPushed()
	{
		m_stepHotkeyDown = true;
	}

	///////////////////////////////////////
	// Caching
	///////////////////////////////////////
	float m_unpauseTimeScale = 1;

	///////////////////////////////////////
	// Game Speed and Pausing
	///////////////////////////////////////
	public void SetGameSpeed(float speed)
	{
		m_unpauseTimeScale = speed;

		if (!GetPaused())
		{
			Time.timeScale = speed;
		}
	}

	public void SetHiddenPause(bool paused)
	{
		m_hiddenPause = paused;
		UpdatePauseState();
	}

	public void SetPaused(bool paused)
	{
		m_paused = paused;
		UpdatePauseState();
	}

	// Special tutoiral pauses are independent of normal game pauses. This is to prevent the player from getting hung up on them.
	public void SetTutorialPause(bool paused)
	{
		UnitSystem unitSys = UnitSystem.Get();

		// playbackNights will hijack the actual game pause system.
		if (paused && m_playingBackNights)
			return;

		m_specialTutorialPause = paused;

		// If we need to redo this whole pause system, getting walking units back into stasis during cutscene pauses would be good.
		// We don't use the game pause system to avoid accidentally pausing the game and leaving the player softlocked.
		float newSpeed = paused ? 0 : 1;

		for (int i = 0; i < unitSys.m_activeEnemyUnits.Count; i++)
		{
			unitSys.m_activeEnemyUnits[i].m_animator.speed = newSpeed;
		}

		for (int i = 0; i < unitSys.m_activeStructureUnits.Count; i++)
		{
			unitSys.m_activeStructureUnits[i].m_animator.speed = newSpeed;
		}
	}

	public void SetSteamOverlayPause(bool paused)
	{
		m_steamOverlayPause = paused;
		UpdatePauseState();
	}

	public void ToggleDebugPause()
	{
		m_debugPause = !m_debugPause;
		UpdatePauseState();
	}

	private void UpdatePauseState()
	{
		bool shouldPause = GetPaused();

		// There's a pause happening we don't want to interfere with.
		if (m_specialTutorialPause)
			return;
		
		// Pausing.
		if (shouldPause)
		{
			// Have it remain paused during the artificial pause from the window going out of focus
			if (!m_hiddenPause)
			{
				AudioListener.pause = true;
			}

			Time.timeScale = 0;
		}
		else // Unpausing.
		{
			AudioListener.pause = false;
			Time.timeScale = m_unpauseTimeScale;
		}

		UISystem.Get().m_pausedLabel.SetVisible(shouldPause && !m_hiddenPause);
	}

	public bool GetPaused()
	{
		return m_debugPause || m_paused || m_hiddenPause || m_steamOverlayPause;
	}

	private void ResetGameState()
	{
		m_specialTutorialPause = false;
		m_victoryLevel = 3;
		m_spiceCollected = 0;
		m_gameLoop = 0;
		m_isDay = true;
		m_currentDay = 0;
		m_transitionTimeRemaining = 0;
		m_endlessMode = false;
		m_hiddenPause = false;

		m_activePersistentEffects.Clear();
		m_deadPersistentEffects.Clear();
		m_abilitiesBeingCast.Clear();
		m_abilitiesComplete.Clear();

		m_playSessionDataID = -1;
	}

	public void CakeTouched(Unit touchingCreep)
	{
		if (m_victoryLevel > 2)
		{
			FailureDataProto failureData = new FailureDataProto();
			failureData.night = m_currentDay;
			failureData.victoryLevel = 2;
			failureData.creep = touchingCreep.name;
			failureData.creepHP = touchingCreep.m_currentHP;
			DataCollection.Get().failureData.Add(failureData);
		}

		m_victoryLevel = Mathf.Min(m_victoryLevel, 2);
	}

	public void CakeStolen(Unit stealingCreep)
	{
		if (m_victoryLevel > 1)
		{
			FailureDataProto failureData = new FailureDataProto();
			failureData.night = m_currentDay;
			failureData.victoryLevel = 1;
			failureData.creep = stealingCreep.name;
			failureData.creepHP = stealingCreep.m_currentHP;
			DataCollection.Get().failureData.Add(failureData);
		}

		m_victoryLevel = 1;
		AudioEngine.Play(m_cakeSliceStolenSound);

		// The level is lost once the cake and every chunk of it are gone.
		bool cakeGone = true;
		UnitSystem unitSys = UnitSystem.Get();

		if (unitSys.m_cakeUnit.m_currentHP > 0)
		{
			cakeGone = false;
		}
		else
		{
			for (int i = 0; i < unitSys.m_activeCakeChunks.Count; i++)
			{
				if (unitSys.m_activeCakeChunks[i].m_isAlive)
				{
					cakeGone = false;
					break;
				}
			}
		}

		if (cakeGone)
		{
			m_victoryLevel = 0;
			LevelOver(false);
		}
	}
	
	///////////////////////////////////////
	// Level Load Flow
	///////////////////////////////////////
	private IEnumerator LoadStartupLevel()
	{
		// give a bit more time for server message checks to come back before fading into the level.
		yield return new WaitForEndOfFrame();

		while (m_waitingOnBuildCheck)
		{
			// Check for server timeout.
			if (Time.unscaledTime >= m_checkForBuildStartTime + c_serverMessageWaitTimeout)
			{
				m_waitingOnBuildCheck = false;
			}

			yield return new WaitForSecondsRealtime(0.01f);
		}

		if (m_runMode == RunMode.eventDemo && m_demoLevels.Count > 0 && m_levelData.ContainsKey(m_demoLevels[0]))
		{
			LoadLevel(m_splashScreenLevel.m_id, false, false);
		}
		else if (m_runMode == RunMode.stageDemo)
		{
			LoadLevel(m_splashScreenLevel.m_id, false, false);
		}
		else if (m_runMode == RunMode.alpha || 
			m_runMode == RunMode.standalone || 
			m_runMode == RunMode.steam || 
			m_runMode == RunMode.kartridge || 
			m_runMode == RunMode.freeDemo ||
			m_runMode == RunMode.twitchDemo ||
			m_runMode == RunMode.jump)
		{
			LoadLevel(m_splashScreenLevel.m_id, false, false);
		}
		else if (m_debugStartupLevel != "" && m_levelData.ContainsKey(m_debugStartupLevel))
			LoadLevel(m_debugStartupLevel);
		else if (m_levelData.ContainsKey(m_defaultStartupLevel.m_id))
			LoadLevel(m_defaultStartupLevel.m_id);
		else
			print("Terrible things have happened! The game is quite broken!");
	}

	public void LoadLevel(string levelName, bool hardMode = false, bool fadeScreen = true, bool replayMode = false, bool loadingIntoScoreAttackReplay = false)
	{
		if (!m_levelData.ContainsKey(levelName))
		{
			print("ERROR Level " + levelName + " does not exist!");
			return;
		}

		m_loadingIntoScoreAttackReplay = loadingIntoScoreAttackReplay;

		m_replayMode = replayMode;
		
		// Bit of special handling here so the intro music continues during the first transition from the Splash Screen.
		// Other main menu shenanigans should continue this trend.
		if (m_activeLevelID != m_splashScreenLevel.m_id || levelName != m_worldMapLevel.m_id)
		{
			AudioEngine.KillAllInstances(true);
		}

		if (fadeScreen && GetPlatformType() != PlatformType.mobile)
		{
			UISystem.Get().FadeScreen();
		}
		else
		{
			UISystem.Get().m_screenFader.SetVisible(false);
		}

		StartCoroutine(LoadLevelCoroutine(levelName, hardMode, fadeScreen));
	}

	IEnumerator LoadLevelCoroutine(string levelName, bool hardMode, bool fadeScreen)
	{
		if (GetPlatformType() == PlatformType.mobile && fadeScreen)
		{
			LoadingPanel.Get().SetVisible(true);
		}

		// For mobile.
		yield return new WaitForEndOfFrame();
		
		Level level = Level.Get();
		
		if (level)
		{
			level.Cleanup();
		}
		
		m_levelLoaded = false;
		
		Player.Get().ResetSystem();
		UnitSystem.Get().ResetSystem();
		UISystem.Get().ResetSystem();
		ScoreSystem.Get().Reset();
		ResetGameState();
		VFXManager.Get().DeactivateAllVFX();
		
		m_previousLevelID = m_activeLevelID;
		m_activeLevelID = levelName;
		
		UISystem.Get().m_levelSelectList.m_currentLevelLabel.SetText(levelName);

		if (levelName == m_splashScreenLevel.m_id ||
			levelName == m_worldMapLevel.m_id)
		{
			AudioEngine.KillInstance(m_activeTransitionSound);

			if(!AudioEngine.IsInstancePlaying(m_themeMusicInstance))
				m_themeMusicInstance = AudioEngine.Play(m_themeMusic);
		}

		if (m_runMode == RunMode.eventDemo)
		{
			m_demoModeLevelIndex = 0;
			for (int i = 0; i < m_demoLevels.Count; i++)
			{
				if (levelName == m_demoLevels[i])
				{
					m_demoModeLevelIndex = i;
					break;
				}
			}
		}

		SceneManager.LoadScene(levelName);

		if (!fadeScreen)
		{
			UISystem.Get().m_screenFader.SetVisible(false);
		}

		m_levelStartTime = Time.unscaledTime;
	}
	///////////////////////////////////////
	// Level Transition Flow
	///////////////////////////////////////
	public void	LevelAwakeComplete()
	{
		m_levelLoaded = true;
		Level.Get().m_mainCamera.UpdateCameraSize();

		// Randomization Control
		Random.InitState(Level.Get().m_endlessSeed);
		m_randomState = Random.state;

		DataCollection.Reset(Level.Get().m_goldPerDay.Count);
		UISystem.Get().m_buildingPanel.SetBuildingButtonsVisible(false);
		UISystem.Get().m_readyDefendButton.ReadyButtonSetEnabled(false);
		UISystem.Get().m_newCreepPanel.ShowNewCreepPanel(m_levelData[m_activeLevelID]);
		UISystem.Get().m_resourcesPanel.m_flourPanel.SetVisible(true);
		UISystem.Get().m_readyDefendButton.StopFlashingReadyButton();

		m_gameLoop = 0;

		NewSaveGame();

		if(RadialMenu.Get() == null)
		{
			RadialMenu.Create();
		}
		
		if (m_saveGameToLoad != null)
		{
			if (m_saveGameToLoad.m_buildID != m_buildID)
			{
				print("WARNING: Build ID of save (" + m_saveGameToLoad.m_buildID + ") does not match current Build ID (" + m_buildID + ")");
			}

			m_playSessionDataID = m_saveGameToLoad.m_playSessionDataID;
			SetState();
		}
		else
		{
			m_currentDay = 1;
			TransitionToNextDayOrNight();
		}

		m_unitSelectionEnabled = true;

		LoadingPanel.Get().FadeOut();

		// Done with Day 0 prep stuff.
		SetHiddenPause(false);
		SetPaused(false);
		
	}

	///////////////////////////////////////
	// Data Collection
	///////////////////////////////////////
	public void LevelOver(bool victory)
	{
		Player player = Player.Get();
		UnitSystem unitSys = UnitSystem.Get();
		Level level = Level.Get();
		UISystem uiSys = UISystem.Get();
		
		if (m_loadingIntoScoreAttackReplay)
		{
			m_loadingIntoScoreAttackReplay = false;
			StartEndlessChallenge();
			return;
		}

		m_unitSelectionEnabled = false;

		player.AbilTargetEnd();
		
		if (m_endlessMode)
		{
			if (!m_playingBackNights)
			{
				WriteSaveToDisk("");
			}

			UIImage snapshotImage = uiSys.m_victoryScreenFader;
			snapshotImage.SetVisible(true);
			AnimationSystem.SetState(snapshotImage.m_animator, AnimStates.victoryScreenFadeIdle);

			ScoreSystem.Get().StopTracking();
			StartCoroutine(UploadScoreData());
			uiSys.m_endlessModeOverPanel.SetVisible(true);

			// pause game
			SetHiddenPause(true);

			// If/when score attack has a level select,
			// just reload the map when leaving the controls panel
		}
		else
		{
			DataCollectionProto dataCollection = DataCollection.Get();

			dataCollection.resourceUsageData.unusedWheat = player.m_resources.gold;
			dataCollection.resourceUsageData.unusedSpice = player.m_resources.upgradium;

			for (int i = 0; i < unitSys.m_activeStructureUnits.Count; i++)
			{
				if (unitSys.m_activeStructureUnits[i].m_id == unitSys.m_wallUnit.m_id)
				{
					dataCollection.resourceUsageData.wallCount++;
				}
				else if (unitSys.m_activeStructureUnits[i].m_id == unitSys.m_strawberryUnit.m_id)
				{
					dataCollection.resourceUsageData.strawberryCount++;
				}
				else if (unitSys.m_activeStructureUnits[i].m_id == unitSys.m_frostingUnit.m_id)
				{
					dataCollection.resourceUsageData.frostingCount++;
				}
				else if (unitSys.m_activeStructureUnits[i].m_id == unitSys.m_watermelonUnit.m_id)
				{
					dataCollection.resourceUsageData.watermelonCount++;
				}
				else if (unitSys.m_activeStructureUnits[i].m_id == unitSys.m_cleaverUnit.m_id)
				{
					dataCollection.resourceUsageData.cleaverCount++;
				}
				else if (unitSys.m_activeStructureUnits[i].m_id == unitSys.m_carrotUnit.m_id)
				{
					dataCollection.resourceUsageData.carrotCount++;
				}
				else if (unitSys.m_activeStructureUnits[i].m_id == unitSys.m_rollingPinUnit.m_id)
				{
					dataCollection.resourceUsageData.rollingPinCount++;
				}
			}

			StructureUnit cakeUnit = unitSys.m_cakeUnit;

			// Mark progress after narratives in demo mode or, really, in tutorial levels in normal modes.
			if ((level.m_tutorialLevel &&
				(m_runMode == RunMode.alpha ||
				m_runMode == RunMode.standalone ||
				m_runMode == RunMode.steam ||
				m_runMode == RunMode.kartridge ||
				m_runMode == RunMode.freeDemo ||
				m_runMode == RunMode.twitchDemo ||
				m_runMode == RunMode.jump))
				&& victory)
			{
                PlayerProgress.SetTutorialLevelComplete();
            }

			PlayerProgress.SaveLevelProgress(m_activeLevelID, m_victoryLevel, cakeUnit.m_maxHP, cakeUnit.m_currentHP, m_spiceCollected);

			int totalSpice = PlayerProgress.GetSpiceCollectedTotal();
			SteamManager.SetStat(AchievementStats.STAT_SPICE_COUNT, totalSpice);
			SocialReportAchievementProgress(Achievements.ACH_ALL_THE_SPICE, totalSpice);
			Kartridge.SubmitStat(Kartridge.C_STAT_SPICE_COLLECTED, totalSpice);

			///////////////////////////
			uiSys.m_readyDefendButton.SetVisible(false);

			StartCoroutine(UploadPlaySessionData());

			UIImage snapshotImage = UISystem.Get().m_victoryScreenFader;
			snapshotImage.SetVisible(true);
			AnimationSystem.SetState(snapshotImage.m_animator, AnimStates.victoryScreenFadeIdle);
			
			if (victory &&
				m_postLevelSurveysEnabled &&
				m_runMode != RunMode.eventDemo &&
				PlayerProgress.PostLevelSurveyEnabledForLevel(m_activeLevelID) &&
				!m_tutorialLevels.Contains(m_activeLevelID))
			{
				StartCoroutine(ShowSurveyPanel());
			}
			else
			{
				StartCoroutine(ShowVictoryPanel(victory, !m_runningBalanceTest));
			}

			if (!victory)
			{
				SetHiddenPause(true);
			}
		}
	}

	public IEnumerator ShowVictoryPanel(bool victory, bool useDelay)
	{
		if (useDelay)
		{
			yield return new WaitForSecondsRealtime(m_victoryPanelDelay);
		}

		UISystem.Get().m_victoryDefeatPanel.ShowVictoryDefeatPanel(victory);

		if (victory)
		{
			UISystem.Get().m_resourcesPanel.PlayVictory();
		}
		else
		{
			UISystem.Get().m_resourcesPanel.PlayDefeat();
		}
	}

	public IEnumerator ShowSurveyPanel()
	{
		yield return new WaitForSecondsRealtime(m_victoryPanelDelay);
		UISystem.Get().m_postLevelSurveyPanel.SetVisible(true);
	}

	public void SurveyDone()
	{
		PlayerProgress.CompletePostLevelSurvey(m_activeLevelID);
		StartCoroutine(ShowVictoryPanel(true, false));
	}

    public void ResetLevel()
	{
		LoadLevel(m_activeLevelID, m_hardMode);
	}

	public void NextLevel()
	{
		int nextTutorialLevel = 0;

		switch(m_runMode)
		{
			case RunMode.eventDemo:
				m_demoModeLevelIndex++;

				// Default to allowing for the clean repeat of the Endless Challenge
				if (m_demoModeLevelIndex == m_demoLevels.Count)
				{
					UISystem.Get().m_demoCompletePanel.SetVisible(true);
					UISystem.Get().m_victoryDefeatPanel.SetVisible(false);
				}
				else
				{
					LoadLevel(m_demoLevels[m_demoModeLevelIndex]);
				}
				break;
			case RunMode.stageDemo:
				LoadLevel(m_stageDemoCompleteSplashScreenLevel.m_id);
				break;
			case RunMode.alpha:
			case RunMode.standalone:
			case RunMode.freeDemo:
				nextTutorialLevel = PlayerProgress.GetTutorialLevelsCompleted();

				if (nextTutorialLevel >= m_tutorialLevels.Count)
				{
					LoadLevel(m_worldMapLevel.m_id);
				}
				else
				{
					LoadLevel(m_tutorialLevels[nextTutorialLevel]);
				}

				break;
			case RunMode.twitchDemo:
			case RunMode.jump:
			case RunMode.steam:
				nextTutorialLevel = PlayerProgress.GetTutorialLevelsCompleted();

				if (nextTutorialLevel >= m_tutorialLevels.Count)
				{
					LoadLevel(m_worldMapLevel.m_id);
				}
				else
				{
					LoadLevel(m_tutorialLevels[nextTutorialLevel]);
				}

				break;
			case RunMode.kartridge:
				nextTutorialLevel = PlayerProgress.GetTutorialLevelsCompleted();

				if (nextTutorialLevel >= m_tutorialLevels.Count)
				{
					LoadLevel(m_worldMapLevel.m_id);
				}
				else
				{
					LoadLevel(m_tutorialLevels[nextTutorialLevel]);
				}

				break;
			case RunMode.debug:
				LoadLevel(m_worldMapLevel.m_id);
				break;
		}
	}

	public void ResetDemo()
	{
		if (m_runMode != RunMode.eventDemo)
		{
			return;
		}
		
		m_demoModeLevelIndex = 0;
		PlayerProgress.DemoReset();
		UnlockAlmanacPagesForDemo();

		LoadLevel(m_splashScreenLevel.m_id);
	}

	private void UnlockAlmanacPagesForDemo()
	{
		for (int i = 0; i < m_demoCreepPagesUnlocked.Count; i++)
		{
			PlayerProgress.UnlockCreepPage(m_demoCreepPagesUnlocked[i].name);
		}

		for (int i = 0; i < m_demoTowerPagesUnlocked.Count; i++)
		{
			PlayerProgress.UnlockTowerPage(m_demoTowerPagesUnlocked[i].name);
		}

		UISystem.Get().m_almanacPanel.ResetPageIndexes();
	}

	public void StartEndlessChallenge()
	{
		UISystem ui = UISystem.Get();
		UnitSystem unitSys = UnitSystem.Get();

		m_endlessMode = true;
		m_unitSelectionEnabled = true;

		ui.m_victoryDefeatPanel.SetVisible(false);
		ui.m_victoryScreenFader.SetVisible(false);
		ui.m_bossBarPanel.SetVisible(false);
		ui.m_spawnPreviewPanel.SetVisible(false);
		ui.m_resourcesPanel.m_flourPanel.SetVisible(false);
		ui.m_resourcesPanel.m_spicePanel.SetVisible(false);

		for (int i = 0; i < unitSys.m_activeStructureUnits.Count; i++)
		{
			unitSys.m_activeStructureUnits[i].ResetDebugData();
		}

		// Time starts when the first wave's preview has emerged from the portals.
		m_endlessStartTime = Time.unscaledTime;

		for (int i = 0; i < unitSys.m_activeSpiceUnits.Count; i++)
		{
			unitSys.m_activeSpiceUnits[i].Remove(true);
		}

		// Unpause whatever hidden/normal pause happened because of the level endscreen/panel stuff.
		SetHiddenPause(false);
		SetPaused(false);

		AdvanceToNextDayOrNight();
	}

	public void AdvanceToNextDayOrNight()
	{
		// If there's a save for this day, overwrite it.
		// This handles the case of retrying a level day, but having a better score the second time.
		// This doesn't damage the case that the second run was worse than the first, since we just 
		// happen to be saving in the middle of a good run during the time in between runs.
		if(m_isDay)
		{
			int saveStateIndex = Util.StateIndexForSpecificState(m_saveGame, m_currentDay, true);

			if (saveStateIndex >= 0)
			{
				m_saveGame.m_gameStates[saveStateIndex] = CreateGameState();
				WriteSaveToDisk();
			}

			UnitSystem unitSys = UnitSystem.Get();

			// Gather “upgrades per day” data
			for (int i = 0; i < unitSys.m_activeStructureUnits.Count; i++)
			{
				StructureUnit structure = unitSys.m_activeStructureUnits[i];

				if(structure.m_currentUpgrade != null)
				{
					UpgradePickDataProto upgradePickData = new UpgradePickDataProto();
					upgradePickData.day = m_currentDay;
					upgradePickData.upgradeName = structure.m_currentUpgrade.m_id;

					DataCollection.Get().upgradePickData.Add(upgradePickData);
					DataCollection.Get().resourceUsageData.upgradeCount++;
				}
			}

			Player.Get().EndOfDayTransition();
		}

		m_isDay = !m_isDay;

		// Advance current day when transitioning to the next day
		if (m_isDay)
		{
			m_currentDay++;
		}

		m_currentLoadGameState = null;		// Reset ability playback

		TransitionToNextDayOrNight();
	}

	// Added for loading a save of the level.
	public void TransitionToNextDayOrNight(bool justLoadedSaveState = false)
	{
		Level level = Level.Get();
		Player player = Player.Get();
		UnitSystem unitSys = UnitSystem.Get();
		UISystem uiSys = UISystem.Get();

		m_gameLoop = 0;
		m_transitionTimeRemaining = GameConstants.C_TRANSITION_TIME;

		uiSys.m_spawnPreviewPanel.UpdateWaveLabel(m_currentDay);
		
		AudioData transitionMusic;

		if (m_isDay)
		{
			SetGameSpeed(1);
			m_debugPause = false;
			UpdatePauseState();

			if (!justLoadedSaveState &&
				m_currentDay > 1 &&
				m_currentDay <= level.m_goldPerDay.Count)
			{
				int goldAmount = level.m_goldPerDay[m_currentDay - 1];

				Player.Get().ModifyGold(goldAmount);
			}

			DestroyAllPersistentEffects();
			for (int i = 0; i < m_abilitiesBeingCast.Count; i++)
			{
				m_abilitiesBeingCast[i].TransitionToDayCastInterruption();
			}

			uiSys.TransitionToDay();
			if (m_currentDay > 1)
			{
				uiSys.m_timeRewinderButton.SetEnabled(true);
			}
			else
			{
				uiSys.m_timeRewinderButton.SetEnabled(false);
			}
			uiSys.m_timeRewinderButton.SetTooltipTextFromGamestringPath(uiSys.m_timeRewinderDayTooltip);
			uiSys.m_readyDefendButton.TransitionToDay();

			if (!justLoadedSaveState)
			{
				unitSys.TransitionToDay();
			}

			level.UpdateWavePreviews();

			transitionMusic = level.m_dayTransitionSound;

			if (!justLoadedSaveState)
			{
				player.TransitionToDay();
			}
			level.TransitionToDay();
		}
		else // night
		{
			// Close any panels than need to be closed
			if (uiSys.m_settingsPanel.GetVisibleInHierarchy() ||
				uiSys.m_almanacPanel.GetVisibleInHierarchy())
			{
				SetPaused(true);
			}

			uiSys.TransitionToNight();
			unitSys.TransitionToNight();

			transitionMusic = level.m_nightTransitionSound;

			level.TransitionToNight();
		}

		if(AudioEngine.IsInstancePlaying(m_activeTransitionSound) && m_activeTransitionSound.name != transitionMusic.sources[0].name)
		{
			AudioEngine.KillInstance(m_activeTransitionSound);
		}

		// Don't play music on endless victory
		if(m_currentDay <= level.m_dayCount || !m_isDay )
			m_activeTransitionSound = AudioEngine.Play(transitionMusic);

		RadialMenu radialMenu = RadialMenu.Get();
		if (radialMenu)
		{
			radialMenu.SetVisible(false);
		}

		// Transition Save
		if (!m_playingBackNights)
		{
			SaveState();
			WriteSaveToDisk();

			if (m_isDay)
			{
				WriteResumeSaveToDisk();
			}
		}
	}

	// NOTE: This is going to need some attention if we go back to using it.
	public void RewindToPreviousDay()
	{
		int dayToLoad;
		if (m_isDay)
		{
			dayToLoad = Mathf.Max(1, m_currentDay - 1);
		}
		else if (m_endlessMode)
		{
			// Only used nights don't advance the day counter else.
			dayToLoad = m_currentDay - 1;
		}
		else
		{
			dayToLoad = m_currentDay;
		}

		m_playSessionDataID = -1;
		m_saveGame.m_playSessionDataID = -1;
		LoadState(m_saveGame, Util.StateIndexForSpecificState(m_saveGame, dayToLoad, true), false);
	}

	///////////////////////////////////////
	// Game Settings File Management
	///////////////////////////////////////
	public void WriteGameSettingsToDisk()
	{
		ProtoIO.SaveObjectToFile(m_gameSettings, "", GameConstants.C_SETTINGS_FILE, true, true);
	}

	private void LoadGameSettingsFromDisk()
	{
		GameSettingsProto settings = ProtoIO.LoadObjectFromFile< GameSettingsProto>("", GameConstants.C_SETTINGS_FILE, true, true);

		// If the game settings file exists, then load those settings.
		if(settings != null)
		{
			m_gameSettings = settings;
		}
		else
		{
			m_gameSettings = new GameSettingsProto();

			// This is set before we make the settings file, so it doesn't get written to the file.
			// It's a little sloppy work for fairly weird behavior.
			if (m_runMode == RunMode.twitchDemo)
			{
				m_gameSettings.m_musicOn = false;
			}

			WriteGameSettingsToDisk();
		}

		if (m_patcherThatShipsWithThisBuild > m_gameSettings.m_lastReleasePatcherDownloadedInt)
		{
			m_gameSettings.m_lastReleasePatcherDownloadedInt = m_patcherThatShipsWithThisBuild;
			WriteGameSettingsToDisk();
		}

		// This happens if the quality setting was never set.
		bool settingNeedsToBeWritten = false;

		// Kind of a sloppy special case: if the quality level setting hasn't been set yet,
		// set it to highest quality.
		if (m_gameSettings.m_qualityLevel == -1)
		{
			m_gameSettings.m_qualityLevel = QualitySettings.names.Length - 1;
			settingNeedsToBeWritten = true;
		}
		
		// Kind of a sloppy special case: if the language setting hasn't been set yet,
		// we need to check for actual language on the maching to have a first-time default.
		if(m_gameSettings.m_language == -1)
		{
			if (m_runMode == RunMode.steam)
			{
				m_gameSettings.m_language = (int)SteamManager.GetCurrentGameLanguage();
			}
			else
			{
				m_gameSettings.m_language = (int)GameStrings.GetSystemLanguage();
			}

			settingNeedsToBeWritten = true;
		}

		if (settingNeedsToBeWritten)
		{
			WriteGameSettingsToDisk();
		}

		float newVolume;

		if (m_gameSettings.m_sfxOn)
		{
			newVolume = Util.PercentToDB(m_gameSettings.m_sfxVolume);
		}
		else
		{
			newVolume = Util.PercentToDB(0);
		}

		AudioEngine.Get().m_masterMixer.SetFloat("PlayerFXVolumeSetting", newVolume);

		if (m_gameSettings.m_musicOn)
		{
			newVolume = Util.PercentToDB(m_gameSettings.m_musicVolume);
		}
		else
		{
			newVolume = Util.PercentToDB(0);
		}
		
		AudioEngine.Get().m_masterMixer.SetFloat("PlayerMusicVolumeSetting", newVolume);

		if (QualitySettings.GetQualityLevel() != m_gameSettings.m_qualityLevel)
		{
			// applyExpensiveChanges will block for 10 seconds. Pass false for this bool to get past this block,
			// but take the fps hit of the hiccup. We need the opposite functionality.
			QualitySettings.SetQualityLevel(m_gameSettings.m_qualityLevel, true);
		}
	}

	///////////////////////////////////////
	// Save Game File Management
	///////////////////////////////////////
	void NewSaveGame()
	{
		string saveTimestamp = Util.CurrentTimeStampForFileName();

		m_saveGame = new SaveGameProto();
		m_saveGame.m_buildID = m_buildID;
		m_saveGame.m_saveTimestamp = saveTimestamp;
		m_saveGame.m_levelName = m_activeLevelID;
		m_saveGame.m_layoutVersionNumber = m_levelData[m_activeLevelID].m_layoutVersionNumber;
		m_saveGame.m_playSessionDataID = -1;

		m_saveFile = Util.GenerateSaveFileName(false);
	}

	public void SetSaveGame(SaveGameProto save)
	{
		m_saveGame = save;
	}

	public GameStateProto CreateGameState()
	{
		Player player = Player.Get();
		
		GameStateProto state = new GameStateProto();

		state.m_isDay = m_isDay;
		state.m_currentDay = m_currentDay;
		state.m_victoryLevel = m_victoryLevel;
		state.m_spiceCollected = m_spiceCollected;
		state.m_dataCollection = DataCollection.Get().Copy();
		
		// Num of cake pieces
		if (UnitSystem.Get().m_cakeUnit)
		{
			Cake cake = UnitSystem.Get().m_cakeUnit.m_cakeComponent;
			state.m_untouchedSlices = cake.m_untouchedSlices;
		}
		else
		{
			state.m_untouchedSlices = 0;
		}
	
		// Player Resources
		state.m_workers = player.m_resources.workers;
		state.m_gold = player.m_resources.gold;
		state.m_upgradium = player.m_resources.upgradium;
		
		// Persistent Units
		List<CakeChunkUnit> cakeChunks = UnitSystem.Get().m_activeCakeChunks;
		for (int i = 0; i < cakeChunks.Count; i++)
		{
			if (cakeChunks[i].m_isAlive)
			{
				SavedUnitDataProto unitData = new SavedUnitDataProto();
				
				unitData.m_unitTag = cakeChunks[i].m_tag;
				unitData.m_unitID = cakeChunks[i].m_id;
				unitData.m_unitHP = cakeChunks[i].m_currentHP;
				
				FVector2 position = cakeChunks[i].GetPosition();

				if (position != null)
				{
					unitData.m_unitPositionX = (float)position.x;
					unitData.m_unitPositionY = (float)position.y;
				}

				FVector2 facing = cakeChunks[i].m_facing;

				if (facing != null)
				{
					unitData.m_unitFacingX = (float)facing.x;
					unitData.m_unitFacingY = (float)facing.y;
				}
				
				state.m_units.Add(unitData);
			}
		}

		// Loop over persistent units in the level. Spice refers to the collectible ball, not the spice meter.
		List<SpiceUnit> collectibleSpice = UnitSystem.Get().m_activeSpiceUnits;
		for (int i = 0; i < collectibleSpice.Count; i++)
		{
			if (collectibleSpice[i].m_isAlive)
			{
				SavedUnitDataProto unitData = new SavedUnitDataProto();
				
				unitData.m_unitTag = collectibleSpice[i].m_tag;
				unitData.m_unitID = collectibleSpice[i].m_id;
				unitData.m_unitHP = collectibleSpice[i].m_currentHP;
				
				FVector2 position = collectibleSpice[i].GetPosition();

				if (position != null)
				{
					unitData.m_unitPositionX = (float) position.x;
					unitData.m_unitPositionY = (float) position.y;
				}

				FVector2 facing = collectibleSpice[i].m_facing;

				if (facing != null)
				{
					unitData.m_unitFacingX = (float)facing.x;
					unitData.m_unitFacingY = (float)facing.y;
				}
				
				state.m_units.Add(unitData);
			}
		}

		// Loop over persistent units in the level
		List<StructureUnit> structures = UnitSystem.Get().m_activeStructureUnits;
		for (int i = 0; i < structures.Count; i++)
		{
			if (structures[i].m_isAlive)
			{
				// Skip dead default structures because they need to be cleaned up here
				Harvestable harv = structures[i].GetComponent<Harvestable>();
				if (harv && harv.m_state == HarvestableStates.dead)
				{
					continue;
				}

				SavedUnitDataProto unitData = new SavedUnitDataProto();
				
				unitData.m_unitTag = structures[i].m_tag;
				unitData.m_unitID = structures[i].m_id;
				unitData.m_unitHP = structures[i].m_currentHP;
				
				FVector2 position = structures[i].GetPosition();

				if (position != null)
				{
					unitData.m_unitPositionX = (float)position.x;
					unitData.m_unitPositionY = (float)position.y;
				}

				FVector2 facing = structures[i].m_facing;

				if (facing != null)
				{
					unitData.m_unitFacingX = (float)facing.x;
					unitData.m_unitFacingY = (float)facing.y;
				}
				
				for (int j = 0; j < structures[i].m_upgrades.Count; j++)
				{
					unitData.m_unitUpgrades.Add(structures[i].m_upgrades[j].m_id);
				}

				if (structures[i].m_workerAssigned)
				{
					unitData.m_workerJob = (int) structures[i].m_workerAssigned.m_job;
				}
				
				// Structures that are attached to walls need this stored for reconnection!
				if (structures[i].m_placementMode == PlacementMode.rollingPin)
				{
					unitData.m_unitTagThisRollingPinIsAttachedTo = structures[i].m_structureThisUnitIsAttachedTo.m_tag;
				}

				Breakable breakable = structures[i].GetComponent<Breakable>();
				if(breakable)
				{
					unitData.m_breakableState = (int)breakable.m_state;
				}

				state.m_units.Add(unitData);
			}
		}
		
		state.m_unitSpawnCounter = UnitSystem.Get().m_unitSpawnCounter;

		// The Unity provided time elapsed is clearly set up to handle pauses and such, so I'm not sure exactly how this functions.
		// Taking the difference between the start time and the current time doesn't seem like it would allow for tutorial/menu pauses.
		// If it ends up breaking, this can easily be replaced with our custom TimeElapsed in the Level class.
		state.m_timeElapsed = Time.unscaledTime - m_levelStartTime;

		return state;
	}
	
	public void SaveState()
	{
		// Add the new save game state
		m_currentSaveGameState = CreateGameState();
		m_saveGame.m_gameStates.Add(m_currentSaveGameState);
	}

	public void WriteSaveToDisk(string saveFileName = "")
	{
		if (!m_debuggingEnabled)
		{
			return;
		}

		if (saveFileName == "")
			saveFileName = m_saveFile;

		m_saveGame.m_playSessionDataID = m_playSessionDataID;
		m_saveGame.m_signedChecksum = GetSignedSaveChecksum(m_saveGame);
		ProtoIO.SaveObjectToFile(m_saveGame, GameConstants.C_SAVE_DIR, saveFileName, true, false);

		UISystem.Get().m_saveSelectList.PopulateList(GetSaveGameList());
	}

	public void WriteSaveToDiskAsScoreReplay(SaveGameProto save)
	{
		string levelID = save.m_levelName;

		save.m_signedChecksum = GetSignedSaveChecksum(save);
		ProtoIO.SaveObjectToFile(save, GameConstants.C_REPLAY_SAVE_DIR, levelID, true, true);

		m_replaySaveFiles[levelID] = levelID;

		// Mark this replay as played
		PlayerProgress.SetResumeActiveForLevel(levelID, false);
	}

	public void WriteResumeSaveToDisk()
	{
		// Tutorial levels and the main menu shouldn't have resume saves
		if (m_activeLevelID == "" || m_activeLevelID == m_worldMapLevel.m_id || m_activeLevelID == m_splashScreenLevel.m_id || m_tutorialLevels.Contains(m_activeLevelID))
		{
			return;
		}

		// Endless challenge won't get resume saves
		if (m_endlessMode || m_loadingIntoScoreAttackReplay)
		{
			return;
		}

		if (m_saveGame == null)
		{
			return;
		}

		// No saving is currently allowed unless the LoadingPanel has faded out.
		if (!LoadingPanel.Get() || LoadingPanel.Get().GetVisibleInHierarchy())
		{
			return;
		}
		
		string levelID = m_saveGame.m_levelName;
		GameStateProto nightState = null;
		
		// Either overwrite or delete the current night. The night is only left out of the file; it
		// goes back into the live save afterwards, so a later write still finds the states it had.
		if (m_isDay)
		{
			int saveStateIndex = Util.StateIndexForSpecificState(m_saveGame, m_currentDay, true);

			if (saveStateIndex >= 0)
			{
				m_saveGame.m_gameStates[saveStateIndex] = CreateGameState();
			}
		}
		else
		{
			nightState = m_saveGame.m_gameStates[m_saveGame.m_gameStates.Count - 1];
			m_saveGame.m_gameStates.RemoveAt(m_saveGame.m_gameStates.Count - 1);
		}

		m_saveGame.m_signedChecksum = GetSignedSaveChecksum(m_saveGame);
		ProtoIO.SaveObjectToFile(m_saveGame, GameConstants.C_RESUME_SAVE_DIR, levelID, true, true);
		if (nightState != null)
		{
			m_saveGame.m_gameStates.Add(nightState);
		}

		// Mark this resume as active
		PlayerProgress.SetResumeActiveForLevel(levelID, true);
	}

	public void LoadState(SaveGameProto save, int stateIndex, bool playbackAbils)
	{
		// Make sure we're not doing a replay with a unit placement waiting to be confirmed.
		Player.Get().PlacementCancel();

		m_saveGameToLoad = save;
		m_stateIndexToLoad = stateIndex;
		m_abilityPlaybackEnabled = playbackAbils;
		m_dayNumToLoad = -1;
		LoadLevel(save.m_levelName, false, true, true);
	}

	public void LoadStateAndSetDay(SaveGameProto save, bool playbackAbils, int stateIndex, int dayNum, bool isDay, bool fadeScreen, bool replayMode = false, bool loadingIntoScoreAttackReplay = false)
	{
		// Make sure we're not doing a replay with a unit placement waiting to be confirmed.
		Player.Get().PlacementCancel();

		m_saveGameToLoad = save;
		m_stateIndexToLoad = stateIndex;
		m_abilityPlaybackEnabled = playbackAbils;
		m_dayNumToLoad = dayNum;
		m_dayNightToLoad = isDay;

		LoadLevel(save.m_levelName, false, fadeScreen, replayMode, loadingIntoScoreAttackReplay);
	}

	private void SetState()
	{
		Level level = Level.Get();
		Player player = Player.Get();
		UnitSystem unitSys = UnitSystem.Get();

		// Reset already-existing units
		unitSys.ResetSystem();

		GameStateProto state = m_saveGameToLoad.m_gameStates[m_stateIndexToLoad];
		m_currentLoadGameState = state;

		if (m_dayNumToLoad > -1)
		{
			m_currentDay = m_dayNumToLoad;
			m_isDay = m_dayNightToLoad;
		}
		else
		{
			m_currentDay = state.m_currentDay;
			m_isDay = state.m_isDay;
		}

		m_victoryLevel = state.m_victoryLevel;
		m_spiceCollected = state.m_spiceCollected;

		if (state.m_dataCollection != null)
		{
			DataCollection.Set(state.m_dataCollection);
		}

		// Re/Spawn units
		for (int i = 0; i < state.m_units.Count; i++)
		{
			string unitID = state.m_units[i].m_unitID;
			FVector2 spawnPos = new FVector2((FixedPoint)state.m_units[i].m_unitPositionX, (FixedPoint)state.m_units[i].m_unitPositionY);
			Unit unit = unitSys.SpawnUnit(unitID, spawnPos, false);
    
			if (!unit)
			{
				print("Unit creation failed: " + unitID);
				continue;
			}

			unit.SetTag(state.m_units[i].m_unitTag);
			unit.SetFacing(new FVector2((FixedPoint)state.m_units[i].m_unitFacingX, (FixedPoint)state.m_units[i].m_unitFacingY));

			if (unit.m_maxHP > 0)
			{
				unit.SetHP(state.m_units[i].m_unitHP);
			}
			
			if (unit is StructureUnit)
			{
				StructureUnit rebuiltStructure = unit as StructureUnit;
                AnimationSystem.SetState(rebuiltStructure.m_animator, AnimStates.idle);
				for (int j = 0; j < state.m_units[i].m_unitUpgrades.Count; j++)
				{
					rebuiltStructure.ApplyUpgradeDuringLoadState(state.m_units[i].m_unitUpgrades[j]);
				}

				if (state.m_units[i].m_workerJob > 0)
				{
					switch ((WorkerJob) state.m_units[i].m_workerJob)
					{
						case WorkerJob.build:
							rebuiltStructure.TransitionToState(StructureStates.underConstruction);
							break;
						case WorkerJob.upgrade:
							rebuiltStructure.AssignUpgradeWorkerDuringLoadState();
							break;
						case WorkerJob.harvest:
							// Get the Harvestable component, put it in the right state, and jam it into the structure's workerJob.
							Harvestable harvComp = rebuiltStructure.GetComponent<Harvestable>();
							if (harvComp)
							{
								harvComp.TransitionToState(HarvestableStates.workerAssigned);
								rebuiltStructure.TransitionToState(StructureStates.workerAssigned);
							}
							break;
						case WorkerJob.chop:
							// This is just copying the harvest behavior above since the Breakables work so simiarly.
							Breakable breakable = rebuiltStructure.GetComponent<Breakable>();
							if (breakable)
							{
								breakable.TransitionToState(BreakableStates.workerAssigned);
								rebuiltStructure.TransitionToState(StructureStates.workerAssigned);
							}
							break;
					}

					// Spawn worker on structure
					player.SpawnWorkerOnStructure(rebuiltStructure, (WorkerJob) state.m_units[i].m_workerJob);
				}
				else
				{
					rebuiltStructure.TransitionToState(StructureStates.active);

					// Update the structure in case a save takes place after a timing change but before a Cake collision
					if (rebuiltStructure.m_cakeComponent)
					{
						rebuiltStructure.m_cakeComponent.SetUntouchedSlices(state.m_untouchedSlices);
						rebuiltStructure.m_cakeComponent.UpdateSprite();

						// Go ahead and hide the BImage if the Cake's timing hasn't elapsed yet.
						if (m_isDay && m_currentDay == 1)
						{
							rebuiltStructure.TransitionToState(StructureStates.underConstruction);
						}
					}

					// maybe redundant, but not idea. Corrects for times between tick lengths
					Breakable breakable = rebuiltStructure.GetComponent<Breakable>();
					if (breakable)
					{
						breakable.TransitionToState((BreakableStates) state.m_units[i].m_breakableState);
					}
				}
			}
		}

		// Reconnect rolling pins to walls
		for (int i = 0; i < state.m_units.Count; i++)
		{
			if (state.m_units[i].m_unitTagThisRollingPinIsAttachedTo > 0)
			{
				StructureUnit structure = unitSys.StructureUnitWithTag(state.m_units[i].m_unitTag);
				StructureUnit wall = unitSys.StructureUnitWithTag(state.m_units[i].m_unitTagThisRollingPinIsAttachedTo);

				if (structure && wall)
				{
					structure.m_structureThisUnitIsAttachedTo = wall;
					wall.m_rollingPinsAttachedToThisStructure.Add(structure);
				}
			}
		}

		// Wait to update cake chunk sprites until we're sure that the main cake unit state is set
		if (unitSys.m_cakeUnit)
		{
			for (int i = 0; i < unitSys.m_activeCakeChunks.Count; i++)
			{
				unitSys.m_activeCakeChunks[i].SetSprite(unitSys.m_cakeUnit.m_cakeComponent.m_cakeSliceTrigger);
			}
		}

		unitSys.SetSpawnCounter(state.m_unitSpawnCounter);

		// load the front end of the state set for resume purposes
		for (int i = 0; i < m_stateIndexToLoad; i++)
		{
			m_saveGame.m_gameStates.Add(m_saveGameToLoad.m_gameStates[i]);
		}

		level.RecalculatePaths();
		UISystem.Get().m_waveEditorPanel.PushSpawnDataToLevel();

		player.SetResources(new Resources(state.m_workers, state.m_gold, state.m_upgradium));
		
		if (!m_isDay)
		{
			player.EndOfDayTransition();
		}

		// Candy widow battle/endless challenge edge case
		if (!m_isDay && m_currentDay > Level.Get().m_dayCount)
		{
			m_endlessMode = true;
			m_endlessStartTime = Time.unscaledTime;
			UISystem.Get().m_spawnPreviewPanel.SetVisible(false);
		}

		TransitionToNextDayOrNight(true);

		// m_saveGameToLoad is stored temporarily until the level finishes loading
		m_saveGameToLoad = null;
	}

	public SaveGameProto LoadSaveGame(string saveDir, string fileName, bool usePersistentDataFolder)
	{
		// Right after playsessionid was added to save game protos, the value defaulted to 0 when reading older save proto data.
		// Thus the need to correct that toa -1 for processing on the server.
		SaveGameProto save = ProtoIO.LoadObjectFromFile<SaveGameProto>(saveDir, fileName, usePersistentDataFolder, false);
		if ((save != null) && (save.m_playSessionDataID == 0))
		{
			save.m_playSessionDataID = -1;
		}

		return save;
	}

	private List<string> GetSaveGameList()
	{
		List<string> saveGameList = new List<string>();

		DirectoryInfo directory = new DirectoryInfo(Application.persistentDataPath + "/" + GameConstants.C_SAVE_DIR);
    
		if (!directory.Exists)
		{
			return null;
		}

		FileInfo[] fileInfoList = directory.GetFiles("*", SearchOption.AllDirectories);
		foreach (FileInfo fileInfo in fileInfoList)
		{
			saveGameList.Add(fileInfo.Name);
		}
		
		saveGameList.Reverse();
		
		return saveGameList;
	}

	public void StartPlaybackNightsCoroutine(SaveGameProto saveGame)
	{
		StartCoroutine(PlaybackNights(saveGame));
	}

	public IEnumerator PlaybackNights(SaveGameProto saveGame)
	{
		m_playingBackNights = true;

		for (int i = 0; i < saveGame.m_gameStates.Count; i++)
		{
			if (!saveGame.m_gameStates[i].m_isDay)
			{
				LoadState(saveGame, i, true);
				yield return new WaitForSecondsRealtime(0.25f);
				
				while (!m_isDay)
				{
					yield return new WaitForSecondsRealtime(1/16.0f);
				}
				
				yield return new WaitForSecondsRealtime(0.5f);
			}
		}

		m_playingBackNights = false;
	}

	public string GetSignedSaveChecksum(SaveGameProto save)
	{
		StringBuilder saveStream = new StringBuilder();
		
		// Save Header
		saveStream.Append(save.m_saveTimestamp);
		saveStream.Append(save.m_levelName);
		saveStream.Append(save.m_layoutVersionNumber);
		saveStream.Append(save.m_playSessionDataID);

		// Save Game States
		for (int i = 0; i < save.m_gameStates.Count; i++)
		{
			GameStateProto gameState = save.m_gameStates[i];

			if (gameState.m_isDay)
			{
				saveStream.Append("d");
			}
			else
			{
				saveStream.Append("n");
			}

			saveStream.Append(gameState.m_currentDay);
			saveStream.Append(gameState.m_untouchedSlices);
			saveStream.Append(gameState.m_workers);
			saveStream.Append(gameState.m_gold);
			saveStream.Append(gameState.m_upgradium);

			for (int j = 0; j < gameState.m_units.Count; j++)
			{
				saveStream.Append(gameState.m_units[j].m_unitID);
				saveStream.Append(gameState.m_units[j].m_unitPositionX);
				saveStream.Append(gameState.m_units[j].m_unitPositionY);
				saveStream.Append(gameState.m_units[j].m_unitHP);
				saveStream.Append(gameState.m_units[j].m_breakableState.ToString());

				for (int k = 0; k < gameState.m_units[j].m_unitUpgrades.Count; k++)
				{
					saveStream.Append(gameState.m_units[j].m_unitUpgrades[k]);
				}

				saveStream.Append(gameState.m_units[j].m_workerJob);
			}
		}

		string unencryptedChecksum;
		using (var md5 = MD5.Create())
		{
			unencryptedChecksum = Convert.ToBase64String(md5.ComputeHash((Encoding.UTF8.GetBytes(saveStream.ToString()))));
		}
		
		string signedChecksum;
		string iv;

		if (save.m_signingIV == null || save.m_signingIV == "")
		{
			signedChecksum = Util.Encrypt(unencryptedChecksum, GameConstants.C_SAVE_SIGN_BASE_64_KEY, out iv);
			save.m_signingIV = iv;
		}
		else
		{
			iv = save.m_signingIV;
			signedChecksum = Util.EncryptWithExistingIV(unencryptedChecksum, GameConstants.C_SAVE_SIGN_BASE_64_KEY, iv);
		}

		return signedChecksum;
	}

	///////////////////////////////////////
	// Ability Handling Support
	///////////////////////////////////////
	private List<AbilCommand> m_abilitiesComplete = new List<AbilCommand>();
	public bool m_tutorialCancelMessageDisplayed;

	public void AbilityCastStart(AbilCommand abil)
	{
		m_abilitiesBeingCast.Add(abil);

		AbilityCastDataProto castData = new AbilityCastDataProto();
		castData.m_castStartGameLoop = m_gameLoop;
		castData.m_casterUnitTag = abil.m_caster.m_tag;

		if (abil.m_targetStructure)
		{
			castData.m_targetUnitTag = abil.m_targetStructure.m_tag;
		}

		if (abil.m_targetPoint != null)
		{
			castData.m_targetPointX = (float)(abil.m_targetPoint.x);
			castData.m_targetPointY = (float)(abil.m_targetPoint.y);
		}
		
		m_currentSaveGameState.m_abilitiesCast.Add(castData);
	}

	public void AbilityCastComplete(AbilCommand abil)
	{
		m_abilitiesComplete.Add(abil);
	}

	///////////////////////////////////////
	// Persistent Effects Management
	///////////////////////////////////////
	private List<PersistentEffect> m_activePersistentEffects = new List<PersistentEffect>();
	private List<PersistentEffect> m_deadPersistentEffects = new List<PersistentEffect>();
	
	public void RegisterPersistentEffect(PersistentEffect effect)
	{
		m_activePersistentEffects.Add(effect);
	}

	public void UnRegisterPersistentEffect(PersistentEffect effect)
	{
		m_deadPersistentEffects.Add(effect);
	}

	private void CleanUpDeadPersistentEffects()
	{
		for (int i = 0; i < m_deadPersistentEffects.Count; i++)
		{
			m_activePersistentEffects.Remove(m_deadPersistentEffects[i]);
			Destroy(m_deadPersistentEffects[i].gameObject);
		}
		
		m_deadPersistentEffects.Clear();
	}

	private void DestroyAllPersistentEffects()
	{
		for (int i = 0; i < m_activePersistentEffects.Count; i++)
		{
			UnRegisterPersistentEffect(m_activePersistentEffects[i]);
		}

		CleanUpDeadPersistentEffects();
	}

	///////////////////////////////////////
	// Multiplatform Support
	///////////////////////////////////////
	public static PlatformType GetPlatformType()
	{
		switch (Application.platform)
		{
			case RuntimePlatform.Android:
			case RuntimePlatform.IPhonePlayer:
				return PlatformType.mobile;
			default:
				return PlatformType.desktop;
		}
	}

	// No existing way of getting a whole pretty string. Ordering very specific since we don't want to collide with older parsing.
	public static string GetPlatformNameString()
	{
		string returnString = "";

		switch (m_instance.m_runMode)
		{
			case RunMode.eventDemo:
				returnString = "Event Demo";
				break;
			case RunMode.standalone:
				returnString = "Standalone";
				break;
			case RunMode.steam:
				returnString = "Steam";
				break;
			case RunMode.kartridge:
				returnString = "Kartridge";
				break;
			case RunMode.twitchDemo:
				returnString = "TwitchDemo";
				break;
			case RunMode.jump:
				returnString = "Jump";
				break;
			default:
				returnString = "Unknown";
				break;
		}

		switch (Application.platform)
		{
			case RuntimePlatform.WindowsPlayer:
				returnString += " Windows";
				break;
			case RuntimePlatform.OSXPlayer:
				returnString += " Mac";
				break;
			case RuntimePlatform.Android:
				returnString += " Android";
				break;
			case RuntimePlatform.IPhonePlayer:
				returnString += " iOS";
				break;
			case RuntimePlatform.WebGLPlayer:
				returnString += " WebGL";
				break;
			default:
				returnString += " Unknown";
				break;
		}

		return returnString;
	}

	///////////////////////////////////////
	// Data Transfer
	///////////////////////////////////////
	public IEnumerator UploadPlaySessionData()
	{
		// wait until the end of the frame to take the screenshot.
		yield return new WaitForEndOfFrame();
		
		int width = Screen.width / 4;
		int height = Screen.height / 4;
		Camera screenshotCam = Camera.main;

		// create a render texture on the main gameplay camera.
		Texture2D capturedScreenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
		RenderTexture rt = new RenderTexture(width, height, 24);
		screenshotCam.targetTexture = rt;
		screenshotCam.Render();

		RenderTexture.active = rt;
		capturedScreenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
		// PNG was causing upload failures on live.

		// convert screenshot to jpg
		byte[] bytes = capturedScreenshot.EncodeToJPG(80);
		screenshotCam.targetTexture = null;
		RenderTexture.active = null;
		Destroy(rt);
		Destroy(capturedScreenshot);
		
		WWWForm form = new WWWForm();
		DataCollectionProto data = DataCollection.Get();
		bool debuggingEnabled = m_debuggingEnabled;
		bool demoMode = m_runMode == RunMode.eventDemo;

		if (m_runMode == RunMode.eventDemo && m_useLiveLeaderboardInDemoMode)
		{
			debuggingEnabled = false;
			demoMode = false;
		}

		form.AddField("action", "PlaySessionSubmit");
		form.AddField("buildID", m_buildID);
		form.AddField("releaseID", m_releaseID);
		form.AddField("desktop", GetPlatformType() == PlatformType.desktop ? 1 : 0);
		form.AddField("platformName", GetPlatformNameString());
		form.AddField("language", GameStrings.Get().m_language.ToString());
		form.AddField("userID", PlayerProgress.GetUserID());
		form.AddField("levelName", m_saveGame.m_levelName);
		form.AddField("demoMode", demoMode ? 1 : 0);
		form.AddField("debuggingEnabled", debuggingEnabled ? 1 : 0);
		form.AddField("levelVersionNumber", m_levelData[m_activeLevelID].m_versionNumber);
		form.AddField("victoryLevel", m_victoryLevel);
		form.AddField("sessionTime", Util.FormatTimestamp(Time.unscaledTime - m_levelStartTime));
		
		// Ability Usage
		int abilityUsageDataCount = data.abilityUsageData.Count - 1;
		form.AddField("abilityUsageCount", abilityUsageDataCount);
		for (int i = 0; i < abilityUsageDataCount; i++)
		{
			form.AddField("abilityUsageNight" + i, data.abilityUsageData[i].night);
			form.AddField("abilityUsageStrawberry" + i, data.abilityUsageData[i].strawberryFired);
			form.AddField("abilityUsageFrosting" + i, data.abilityUsageData[i].frostingFired);
			form.AddField("abilityUsageWatermelon" + i, data.abilityUsageData[i].watermelonFired);
			form.AddField("abilityUsageCleaver" + i, data.abilityUsageData[i].cleaverFired);
			form.AddField("abilityUsageCarrot" + i, data.abilityUsageData[i].carrotFired);
			form.AddField("abilityUsageRollingPin" + i, data.abilityUsageData[i].rollingPinFired);
		}

		// Resource Usage
		form.AddField("resourceUsageWallCount", data.resourceUsageData.wallCount);
		form.AddField("resourceUsageStrawberryCount", data.resourceUsageData.strawberryCount);
		form.AddField("resourceUsageFrostingCount", data.resourceUsageData.frostingCount);
		form.AddField("resourceUsageWatermelonCount", data.resourceUsageData.watermelonCount);
		form.AddField("resourceUsageCleaverCount", data.resourceUsageData.cleaverCount);
		form.AddField("resourceUsageCarrotCount", data.resourceUsageData.carrotCount);
		form.AddField("resourceUsageRollingPinCount", data.resourceUsageData.rollingPinCount);
		form.AddField("resourceUsageHarvestCount", data.resourceUsageData.harvestCount);
		form.AddField("resourceUsageUpgradeCount", data.resourceUsageData.upgradeCount);
		form.AddField("resourceUsageUnusedEggs", data.resourceUsageData.unusedEggs);
		form.AddField("resourceUsageUnusedWheat", data.resourceUsageData.unusedWheat);
		form.AddField("resourceUsageUnusedSpice", data.resourceUsageData.unusedSpice);

		// Powerup Pick
		form.AddField("upgradePickDataCount", data.upgradePickData.Count);
		for (int i = 0; i < data.upgradePickData.Count; i++)
		{
			form.AddField("upgradePickDataDay" + i, data.upgradePickData[i].day);
			form.AddField("upgradePickDataUpgrade" + i, data.upgradePickData[i].upgradeName);
		}

		// Worm Kills
		form.AddField("wormKillDataCount", data.wormKillData.Count);
		for (int i = 0; i < data.wormKillData.Count; i++)
		{
			form.AddField("wormKillDataNight" + i, data.wormKillData[i].night);
			form.AddField("wormKillDataKilled" + i, data.wormKillData[i].killed);
		}

		// Failure Data
		form.AddField("failureDataCount", data.failureData.Count);
		for (int i = 0; i < data.failureData.Count; i++)
		{
			form.AddField("failureDataNight" + i, data.failureData[i].night);
			form.AddField("failureDataVictoryLevel" + i, data.failureData[i].victoryLevel);
			form.AddField("failureDataCreep" + i, data.failureData[i].creep);
			form.AddField("failureDataCreepHP" + i, data.failureData[i].creepHP);
		}

		byte[] saveTest = ProtoIO.SerializeObjectToByteArray(m_saveGame);
		string saveFileName = Util.GenerateSaveFileName(true);
		form.AddBinaryData("saveFile", saveTest, saveFileName);
		form.AddBinaryData("screenshot", bytes, saveFileName + ".jpg");
		
		SaveGameProto save = m_saveGame;
		string levelID = m_activeLevelID;
		
		WWW www = new WWW("https://game-backend.example/cgi-bin/playSessionSubmit.php", form);
		yield return www;

		if (www.error != null)
		{
			print("ERROR " + www.error);
			UISystem.Get().m_victoryDefeatPanel.DisableScoreAttackButton();
			yield break;
		}

		PlayerProgress.ClearAlmanacUsage();

		// If we're still in the level that we just uploaded a play session for, store this new data id for us in further uploads.
		if (levelID == m_activeLevelID)
		{
			int idStartIndex = www.text.IndexOf("session|") + 8;
			int idEndIndex = www.text.IndexOf("|", idStartIndex);
			string newSessionID = www.text.Substring(idStartIndex, idEndIndex - idStartIndex);

			// Only do a second save on success.
			if (newSessionID.Length > 0)
			{
				m_playSessionDataID = int.Parse(newSessionID);
				save.m_playSessionDataID = m_playSessionDataID;
				WriteSaveToDisk();
				WriteSaveToDiskAsScoreReplay(save);
			}
		}
	}

	public IEnumerator UploadHardwareInfo()
	{
		WWWForm form = new WWWForm();

		WWW www = new WWW("https://game-backend.example/cgi-bin/hardwareInfoSubmit.php", form);
		yield return www;

		if (www.error != null)
		{
			print("ERROR " + www.error);
			yield break;
		}

		PlayerProgress.SetHasUploadedHardwareInfo();
	}

	public IEnumerator UploadScoreData()
	{
		UnitSystem unitSys = UnitSystem.Get();
		if (m_playSessionDataID == -1)
		{
			yield break;
		}

		float gameTime = Time.unscaledTime - m_endlessStartTime;

		if (gameTime <= 0)
		{
			yield break;
		}

		m_waitingOnScoreSubmit = true;

		WWWForm form = new WWWForm();

		// Bulletproof against score manipulation. These fields will be replaced with server-side variable assignments in the future
		// It's possible that these are actually already moot, but I'd like it to stay in for a bit to prove to excited testers that they can't cheat.
		string encryptedString = "";
		string iv = "";

		encryptedString = Util.Encrypt("ScoreSubmit", GameConstants.C_SCORES_BASE_64_KEY, out iv);
		form.AddField("iv", iv);
		form.AddField("action", encryptedString);

		encryptedString = Util.EncryptWithExistingIV(m_playSessionDataID.ToString(), GameConstants.C_SCORES_BASE_64_KEY, iv);
		form.AddField("playSessionEntry", encryptedString);

		encryptedString = Util.EncryptWithExistingIV(ScoreSystem.Get().m_score.ToString(), GameConstants.C_SCORES_BASE_64_KEY, iv);
		form.AddField("score", encryptedString);

		encryptedString = Util.EncryptWithExistingIV(Util.FormatTimestamp(gameTime), GameConstants.C_SCORES_BASE_64_KEY, iv);
		form.AddField("sessionTime", encryptedString);

		// Add a bunch of balance data stuff as well
		DataCollectionProto data = DataCollection.Get();

		// Get out ability usage first
		int abilityUsageDataCount = data.abilityUsageData.Count - 1;
		form.AddField("abilityUsageNight", data.abilityUsageData[abilityUsageDataCount].night);
		form.AddField("abilityUsageStrawberry", data.abilityUsageData[abilityUsageDataCount].strawberryFired);
		form.AddField("abilityUsageFrosting", data.abilityUsageData[abilityUsageDataCount].frostingFired);
		form.AddField("abilityUsageWatermelon", data.abilityUsageData[abilityUsageDataCount].watermelonFired);
		form.AddField("abilityUsageCleaver", data.abilityUsageData[abilityUsageDataCount].cleaverFired);
		form.AddField("abilityUsageCarrot", data.abilityUsageData[abilityUsageDataCount].carrotFired);
		form.AddField("abilityUsageRollingPin", data.abilityUsageData[abilityUsageDataCount].rollingPinFired);

		// Get out base damages of each tower and increment count of upgrades
		Dictionary<string, TowerBalanceData> towerData = new Dictionary<string, TowerBalanceData>();
		towerData["strawberry"] = new TowerBalanceData();
		towerData["frosting"] = new TowerBalanceData();
		towerData["watermelon"] = new TowerBalanceData();
		towerData["cleaver"] = new TowerBalanceData();
		towerData["carrot"] = new TowerBalanceData();
		towerData["rollingPin"] = new TowerBalanceData();

		for (int i = 0; i < unitSys.m_activeStructureUnits.Count; i++)
		{
			StructureUnit structure = unitSys.m_activeStructureUnits[i];

			if (structure.m_id == unitSys.m_strawberryUnit.m_id)
			{
				towerData["strawberry"].normalDamage += structure.m_damageDealt;
				towerData["strawberry"].abilityDamage += structure.m_abilDamageDealt;
				towerData["strawberry"].goldSpend += structure.m_buildCost.gold;

				// Account for rolling pin links
				if (structure.m_placementMode == PlacementMode.onTowerMount)
				{
					towerData["strawberry"].goldSpend += unitSys.m_wallUnit.m_buildCost.gold;
				}

				if (structure.m_upgrades.Count == 1)
				{
					towerData["strawberry"].singleUpgradeCount++;
				}
				else if (structure.m_upgrades.Count == 2)
				{
					towerData["strawberry"].doubleUpgradeCount++;
				}
			}
			else if (structure.m_id == unitSys.m_frostingUnit.m_id)
			{
				towerData["frosting"].normalDamage += structure.m_damageDealt;
				towerData["frosting"].abilityDamage += structure.m_abilDamageDealt;
				towerData["frosting"].goldSpend += structure.m_buildCost.gold;

				// Account for rolling pin links
				if (structure.m_placementMode == PlacementMode.onTowerMount)
				{
					towerData["frosting"].goldSpend += unitSys.m_wallUnit.m_buildCost.gold;
				}

				if (structure.m_upgrades.Count == 1)
				{
					towerData["frosting"].singleUpgradeCount++;
				}
				else if (structure.m_upgrades.Count == 2)
				{
					towerData["frosting"].doubleUpgradeCount++;
				}
			}
			else if (structure.m_id == unitSys.m_watermelonUnit.m_id)
			{
				towerData["watermelon"].normalDamage += structure.m_damageDealt;
				towerData["watermelon"].abilityDamage += structure.m_abilDamageDealt;
				towerData["watermelon"].goldSpend += structure.m_buildCost.gold;

				// Account for rolling pin links
				if (structure.m_placementMode == PlacementMode.onTowerMount)
				{
					towerData["watermelon"].goldSpend += unitSys.m_wallUnit.m_buildCost.gold;
				}

				if (structure.m_upgrades.Count == 1)
				{
					towerData["watermelon"].singleUpgradeCount++;
				}
				else if (structure.m_upgrades.Count == 2)
				{
					towerData["watermelon"].doubleUpgradeCount++;
				}
			}
			else if (structure.m_id == unitSys.m_cleaverUnit.m_id)
			{
				towerData["cleaver"].normalDamage += structure.m_damageDealt;
				towerData["cleaver"].abilityDamage += structure.m_abilDamageDealt;
				towerData["cleaver"].goldSpend += structure.m_buildCost.gold;

				// Account for rolling pin links
				if (structure.m_placementMode == PlacementMode.onTowerMount)
				{
					towerData["cleaver"].goldSpend += unitSys.m_wallUnit.m_buildCost.gold;
				}

				if (structure.m_upgrades.Count == 1)
				{
					towerData["cleaver"].singleUpgradeCount++;
				}
				else if (structure.m_upgrades.Count == 2)
				{
					towerData["cleaver"].doubleUpgradeCount++;
				}
			}
			else if (structure.m_id == unitSys.m_carrotUnit.m_id)
			{
				towerData["carrot"].normalDamage += structure.m_damageDealt;
				towerData["carrot"].abilityDamage += structure.m_abilDamageDealt;
				towerData["carrot"].goldSpend += structure.m_buildCost.gold;

				// Account for rolling pin links
				if (structure.m_placementMode == PlacementMode.onTowerMount)
				{
					towerData["carrot"].goldSpend += unitSys.m_wallUnit.m_buildCost.gold;
				}

				if (structure.m_upgrades.Count == 1)
				{
					towerData["carrot"].singleUpgradeCount++;
				}
				else if (structure.m_upgrades.Count == 2)
				{
					towerData["carrot"].doubleUpgradeCount++;
				}
			}
			else if (structure.m_id == unitSys.m_rollingPinUnit.m_id)
			{
				towerData["rollingPin"].normalDamage += structure.m_damageDealt;
				towerData["rollingPin"].abilityDamage += structure.m_abilDamageDealt;
				towerData["rollingPin"].goldSpend += structure.m_buildCost.gold;

				// Account for rolling pin links
				if (structure.m_placementMode == PlacementMode.onTowerMount)
				{
					towerData["rollingPin"].goldSpend += unitSys.m_wallUnit.m_buildCost.gold;
				}

				if (structure.m_upgrades.Count == 1)
				{
					towerData["rollingPin"].singleUpgradeCount++;
				}
				else if (structure.m_upgrades.Count == 2)
				{
					towerData["rollingPin"].doubleUpgradeCount++;
				}
			}
		}

		int goldSpend = 0;

		// Calculate and add damage per second per gold spent
		goldSpend = towerData["strawberry"].goldSpend;
		form.AddField("strawberryNormalDPSperG", goldSpend > 0 ? (towerData["strawberry"].normalDamage / gameTime / goldSpend).ToString() : "0");
		form.AddField("strawberryAbilityDPSperG", goldSpend > 0 ? (towerData["strawberry"].abilityDamage / gameTime / goldSpend).ToString() : "0");

		// Add a count of tower upgrades
		form.AddField("strawberry1UpgradeCount", towerData["strawberry"].singleUpgradeCount);
		form.AddField("strawberry2UpgradeCount", towerData["strawberry"].doubleUpgradeCount);

		goldSpend = towerData["frosting"].goldSpend;
		form.AddField("frostingNormalDPSperG", goldSpend > 0 ? (towerData["frosting"].normalDamage / gameTime / goldSpend).ToString() : "0");
		form.AddField("frostingAbilityDPSperG", goldSpend > 0 ? (towerData["frosting"].abilityDamage / gameTime / goldSpend).ToString() : "0");

		form.AddField("frosting1UpgradeCount", towerData["frosting"].singleUpgradeCount);
		form.AddField("frosting2UpgradeCount", towerData["frosting"].doubleUpgradeCount);

		goldSpend = towerData["watermelon"].goldSpend;
		form.AddField("watermelonNormalDPSperG", goldSpend > 0 ? (towerData["watermelon"].normalDamage / gameTime / goldSpend).ToString() : "0");
		form.AddField("watermelonAbilityDPSperG", goldSpend > 0 ? (towerData["watermelon"].abilityDamage / gameTime / goldSpend).ToString() : "0");

		form.AddField("watermelon1UpgradeCount", towerData["watermelon"].singleUpgradeCount);
		form.AddField("watermelon2UpgradeCount", towerData["watermelon"].doubleUpgradeCount);

		goldSpend = towerData["cleaver"].goldSpend;
		form.AddField("cleaverNormalDPSperG", goldSpend > 0 ? (towerData["cleaver"].normalDamage / gameTime / goldSpend).ToString() : "0");
		form.AddField("cleaverAbilityDPSperG", goldSpend > 0 ? (towerData["cleaver"].abilityDamage / gameTime / goldSpend).ToString() : "0");

		form.AddField("cleaver1UpgradeCount", towerData["cleaver"].singleUpgradeCount);
		form.AddField("cleaver2UpgradeCount", towerData["cleaver"].doubleUpgradeCount);

		goldSpend = towerData["carrot"].goldSpend;
		form.AddField("carrotNormalDPSperG", goldSpend > 0 ? (towerData["carrot"].normalDamage / gameTime / goldSpend).ToString() : "0");
		form.AddField("carrotAbilityDPSperG", goldSpend > 0 ? (towerData["carrot"].abilityDamage / gameTime / goldSpend).ToString() : "0");

		form.AddField("carrot1UpgradeCount", towerData["carrot"].singleUpgradeCount);
		form.AddField("carrot2UpgradeCount", towerData["carrot"].doubleUpgradeCount);

		goldSpend = towerData["rollingPin"].goldSpend;
		form.AddField("rollingPinNormalDPSperG", goldSpend > 0 ? (towerData["rollingPin"].normalDamage / gameTime / goldSpend).ToString() : "0");
		form.AddField("rollingPinAbilityDPSperG", goldSpend > 0 ? (towerData["rollingPin"].abilityDamage / gameTime / goldSpend).ToString() : "0");

		form.AddField("rollingPin1UpgradeCount", towerData["rollingPin"].singleUpgradeCount);
		form.AddField("rollingPin2UpgradeCount", towerData["rollingPin"].doubleUpgradeCount);

		// Now that we're set here, do the uploads, ffs
		byte[] saveTest = ProtoIO.SerializeObjectToByteArray(m_saveGame);
		string saveFileName = Util.GenerateSaveFileName(true);
		form.AddBinaryData("saveFile", saveTest, saveFileName);

		WWW www = new WWW("https://game-backend.example/cgi-bin/scoreSubmit.php", form);
		yield return www;

		m_waitingOnScoreSubmit = false;

		if (www.error != null)
		{
			print("ERROR " + www.error);
			yield break;
		}

		// HighScoreManager takes care of the actual retrieval process.
	}

	///////////////////////////////////////////////////////////////////
	///	 VERSION / PATCHER CHECKING
	///////////////////////////////////////////////////////////////////
	private bool m_waitingOnBuildCheck;
	private float m_checkForBuildStartTime;

	public IEnumerator CheckForNewBuilds()
	{
		m_checkForBuildStartTime = Time.unscaledTime;
		m_waitingOnBuildCheck = true;

		string platformString = "";
#if UNITY_STANDALONE_WIN
		platformString = "WIN";
#elif UNITY_STANDALONE_OSX
		platformString = "MAC";
#endif

		if (m_debugOrRelease == DebugOrRelease.release &&
			!System.IO.File.Exists(GameConstants.C_PATCHER_EXE_FILE_WIN))
		{
			m_forcePatcherDownload = true;
		}
		else if (m_debugOrRelease == DebugOrRelease.debug &&
			!System.IO.File.Exists(GameConstants.C_PATCHER_DEBUG_EXE_FILE_WIN))
		{
			m_forcePatcherDownload = true;
		}

		// Patcher Checking
		WWWForm patcherQueryForm = new WWWForm();
		patcherQueryForm.AddField("buildTarget", m_debugOrRelease.ToString());
		patcherQueryForm.AddField("buildType", "patcher");
		patcherQueryForm.AddField("platform", platformString);

		WWW patcherQuery = new WWW("https://game-backend.example/cgi-bin/queryLatestBuildID.php", patcherQueryForm);

		yield return patcherQuery;

		string latestBuildString = patcherQuery.text.Substring(GameConstants.C_PATCHER_PREFIX.Length);
		// Locally, we ship some debug patchers, but they all say "10.6_DEBUG". Mac updates may say "10.6_Mac".
		latestBuildString = latestBuildString.Replace("_DEBUG", "");
		m_latestPatcherBuildID = int.Parse(latestBuildString.Replace("_Mac", ""));

		// Game Checking
		WWWForm gameQueryForm = new WWWForm();
		gameQueryForm.AddField("buildTarget", m_debugOrRelease.ToString());
		gameQueryForm.AddField("buildType", "game");
		gameQueryForm.AddField("platform", platformString);

		WWW gameQuery = new WWW("https://game-backend.example/cgi-bin/queryLatestBuildID.php", gameQueryForm);

		yield return gameQuery;

		m_latestGameBuildID = gameQuery.text;
		
		m_waitingOnBuildCheck = false;
	}

	///////////////////////////////////////////////////////////////////
	///	 RENAME CAYCHESTS ON THIS DEVICE
	///////////////////////////////////////////////////////////////////
	public IEnumerator CheckVanityName()
	{
		WWWForm form = new WWWForm();
		form.AddField("userID", PlayerProgress.GetUserID());

		WWW wQuery = new WWW("https://game-backend.example/cgi-bin/renameCheck.php", form);

		yield return wQuery;

		if (wQuery.error != null)
		{
			yield break;
		}

		if (wQuery.text == "1")
		{
			PlayerProgress.SetVanityName("");
		}
	}
	
	///////////////////////////////
	// Level Preview Screenshot
	///////////////////////////////

	// This could probably easily be refactored into a stall frame of the initial frame that the screen fades in
	// instead of the murky transition screenshot rigamarole. Leaving as is for now, just to save effort.

	public void LevelPreviewScreenshot()
	{
		StartCoroutine(LevelPreviewScreenshotCoroutine());
	}
	private IEnumerator LevelPreviewScreenshotCoroutine()
	{
		yield return new WaitForEndOfFrame();

		// Full-screen screenshot
		int width = Screen.width;
		int height = Screen.height;
		Texture2D capturedScreenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
		capturedScreenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		capturedScreenshot.Apply();

		byte[] bytes = capturedScreenshot.EncodeToPNG();

		string fileName = m_activeLevelID + "Preview.png";

		File.WriteAllBytes(GameConstants.C_LEVEL_PREVIEW_PATH + fileName, bytes);
	}

	///////////////////////////////
	// Screen Shot Testing
	///////////////////////////////

	public void TestScreenshot()
	{
		StartCoroutine(TestScreenshotCoroutine());
	}
	
	private IEnumerator TestScreenshotCoroutine()
	{
		// It's possible for the Level.Get() to be null in the obscure case that we've failed to advance off of the map
		// On real resolution cycles before taking screenshots.
		Level level = Level.Get();

		// If it's not the Splash Screen, don't show the pause controllers.
		UISystem uiSys = UISystem.Get();
		int langCount = GameStrings.Get().m_supportedLanguages.Count;

		// Force no control display
		uiSys.m_pausedLabel.SetVisible(false);

		if (level)
		{
			level.m_mainCamera.UpdateCameraSize();
		}
		
		int width = Screen.width;
		int height = Screen.height;
		
		string resName = "unknown";
		
		for (int i = 0; i < m_testScreenshotResolutions.Count; i++)
		{
			if (m_testScreenshotResolutions[i].m_width == width && m_testScreenshotResolutions[i].m_height == height)
			{
				resName = m_testScreenshotResolutions[i].m_name;
				break;
			}
		}

		// Cycle through languages list
		for(int langIndex = 0; langIndex < langCount; langIndex++)
		{
			SupportedLanguages langType = GameStrings.Get().m_supportedLanguages[langIndex];
			m_gameSettings.m_language = (int)langType;
			uiSys.ChangeLanguage(langType);
			
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			
			Texture2D capturedScreenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
			capturedScreenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			capturedScreenshot.Apply();
			
			byte[] bytes = capturedScreenshot.EncodeToPNG();
			
			string fileName = resName + " - " + langType.ToString() + " - " + Util.CurrentTimeStampForFileName() + ".png";
			
			File.WriteAllBytes(GameConstants.C_TEST_SCREENSHOT_PATH + fileName, bytes);
		}
	}

	///////////////////////////////
	// Resolution Picker
	///////////////////////////////

	// Dedupped, stripped, filtered--and a new resolution if needed--list of resolutions.
	public List<Resolution> ResolutionsList()
	{
		List<Resolution> resolutionsList = new List<Resolution>();

		Resolution[] availableResolutions = Screen.resolutions;

		for (int i = 0; i < availableResolutions.Length; i++)
		{
			availableResolutions[i].refreshRate = 0;

			if (!resolutionsList.Contains(availableResolutions[i]))
			{
				string ratioString = ((float)availableResolutions[i].width / (float)availableResolutions[i].height).ToString("n2");
				
				if ((ratioString == "1.25" && m_support5_4) ||
					(ratioString == "1.33" && m_support4_3) ||
					(ratioString == "1.60" && m_support16_10) ||
					(ratioString == "1.78" && m_support16_9))
				resolutionsList.Add(availableResolutions[i]);
			}
		}

		// Sometimes this fails. On Linux, the system returns no resolutions. If that happens,
		// we just add Full HD since that's been the default for a long time.
		if (resolutionsList.Count == 0)
		{
			// Throw in a value from the actual resolutions available (happens to be max res),
			// and then stomp over it with what we think is proper for the aspect ratio.
			Resolution tempRes = new Resolution();

			// This covers the very special case of Kartridge in whcih the resolutions list doesn't return anything on launch in KartridgeOSX.
			// Honestly kind of nice to override anyway, to combat the lol resoln Kartridge defaults to on launces.
			if (availableResolutions.Length == 0)
			{
				tempRes.width = 1920;
				tempRes.height = 1080;
				tempRes.refreshRate = 0;
			}
			else
			{
				tempRes.width = availableResolutions[availableResolutions.Length - 1].width;
				tempRes.height = availableResolutions[availableResolutions.Length - 1].height;
				tempRes.refreshRate = 0;
			}
			resolutionsList.Add(tempRes);
		}

		return resolutionsList;
	}

	public void IncrementSpiceCollected(int amount)
	{
		m_spiceCollected += amount;
	}

	public void SetUpReplaySaveList()
	{
		m_replaySaveFiles = new Dictionary<string, string>();

		DirectoryInfo directory = new DirectoryInfo(Application.persistentDataPath + "/" + GameConstants.C_REPLAY_SAVE_DIR);

		if (!directory.Exists)
		{
			return;
		}

		FileInfo[] fileInfoList = directory.GetFiles("*", SearchOption.TopDirectoryOnly);
		foreach (FileInfo fileInfo in fileInfoList)
		{
			string levelName = fileInfo.Name;
			m_replaySaveFiles[levelName] = levelName;
		}
	}

	//Send your progress to the achievement.
	public void SocialReportAchievementProgress(Achievements ach, double progress)
	{
		if (!m_socialIsAuthenticated)
			return;

		//Check if the Social platform is Authenticated.
		if (Social.localUser.authenticated == false)
		{
			return;
		}

		if (Application.platform == RuntimePlatform.Android)
		{
			if (ach == Achievements.ACH_SCORE_ATTACK)
			{
				// Score attack one-time reward.
				Social.ReportProgress("YOUR_ANDROID_ACHIEVEMENT_ID_SCORE_ATTACK", 100.0f, success =>
				{
				});
			}
			else if (ach == Achievements.ACH_ALL_THE_SPICE && progress >= 88)
			{
				// All the spice.
				Social.ReportProgress("YOUR_ANDROID_ACHIEVEMENT_ID_ALL_THE_SPICE", 100.0f, success =>
				{
				});
			}
			else if (ach == Achievements.ACH_STRAWBERRY_NO_TOUCHING && progress >= 6)
			{
				// Strawberry no touching achievement.
				Social.ReportProgress("YOUR_ANDROID_ACHIEVEMENT_ID_STRAWBERRY_NO_TOUCHING", 100.0f, success =>
				{
				});
			}
			else if (ach == Achievements.ACH_CARROT_NO_TOUCHING && progress >= 6)
			{
				// Carrot no touching achievement.
				Social.ReportProgress("YOUR_ANDROID_ACHIEVEMENT_ID_CARROT_NO_TOUCHING", 100.0f, success =>
				{
				});
			}
			else if (ach == Achievements.ACH_PINEAPPLE_NO_TOUCHING && progress >= 6)
			{
				// Pineapple no touching achievement.
				Social.ReportProgress("YOUR_ANDROID_ACHIEVEMENT_ID_PINEAPPLE_NO_TOUCHING", 100.0f, success =>
				{
				});
			}
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			if (ach == Achievements.ACH_SCORE_ATTACK)
			{
				// Score attack one-time reward.
				Social.ReportProgress(ach.ToString(), 100.0f, success =>
				{
				});
			}
			else if (ach == Achievements.ACH_ALL_THE_SPICE && progress >= 88)
			{
				// All the spice.
				Social.ReportProgress(ach.ToString(), 100.0f, success =>
				{
				});
			}
			else if (ach == Achievements.ACH_STRAWBERRY_NO_TOUCHING && progress >= 6)
			{
				// Strawberry no touching achievement.
				Social.ReportProgress(ach.ToString(), 100.0f, success =>
				{
				});
			}
			else if (ach == Achievements.ACH_CARROT_NO_TOUCHING && progress >= 6)
			{
				// Carrot no touching achievement.
				Social.ReportProgress(ach.ToString(), 100.0f, success =>
				{
				});
			}
			else if (ach == Achievements.ACH_PINEAPPLE_NO_TOUCHING && progress >= 6)
			{
				// Pineapple no touching achievement.
				Social.ReportProgress(ach.ToString(), 100.0f, success =>
				{
				});
			}
		}
	}

	// The User's entire High Score. Not used for actual gameplay logic.
	public void SocialReportTotalHighScore(int score)
	{
		if (!m_socialIsAuthenticated)
			return;

		//Check if the Social platform is Authenticated.
		if (Social.localUser.authenticated == false)
		{
			return;
		}

		if (Application.platform == RuntimePlatform.Android)
		{
			Social.ReportScore(score, "YOUR_ANDROID_LEADERBOARD_ID", success =>
			{
			});
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Social.ReportScore(score, GameConstants.C_IOS_LEADERBOARD_ID, success =>
			{
			});
		}
	}

	public LevelData GetLevelData(string id)
	{
		if (!m_levelData.ContainsKey(id))
		{
			return null;
		}

		return m_levelData[id];
	}

	private void JumpPlugin_Initialized(object sender, EventArgs e)
	{
		m_jumpUserID = m_jumpPlugin.userId;
		m_jumpPlayFabManager.LoginToPlayFab(m_jumpUserID);
	}

	public void JumpPlugin_PlayfabDataRecieved()
	{
		StartForReal();
	}
}
