using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Steamworks;

public enum Achievements { ACH_SCORE_ATTACK, ACH_ALL_THE_SPICE, ACH_STRAWBERRY_NO_TOUCHING, ACH_CARROT_NO_TOUCHING, ACH_PINEAPPLE_NO_TOUCHING }
public enum AchievementStats { STAT_SPICE_COUNT, STAT_STRAWBERRY_LEVELS_NO_TOUCHING, STAT_CARROT_LEVELS_NO_TOUCHING, STAT_PINEAPPLE_LEVELS_NO_TOUCHING }

/// <summary>
/// Single persistent owner of the Steamworks API; every public member is static and returns early
/// unless the game runs in Steam mode and init succeeded.
/// </summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour {
	private static SteamManager s_instance;
	/// <summary>
	/// Reading this with no live instance creates a new GameObject, so touching it during shutdown
	/// spawns a second manager and trips the double-init guard in Awake.
	/// </summary>
	private static SteamManager Instance {
		get {
			if (s_instance == null) {
				return new GameObject("SteamManager").AddComponent<SteamManager>();
			} else {
				return s_instance;
			}
		}
	}
	/// <summary>
	/// Static, so it outlives the instance and catches a second SteamAPI.Init in the same process.
	/// </summary>
	private static bool s_EverInialized;

	private bool m_bInitialized;
	private static bool Initialized {
		get {
			// Both conditions must hold; in non-Steam run modes every Steam call below is skipped
			// even if the API happened to initialize.
			return GameSystem.Get().m_runMode == RunMode.steam && Instance.m_bInitialized;
		}
	}

	protected Callback<GameOverlayActivated_t> m_GameOverlayActivatedCallback;
	protected Callback<UserStatsReceived_t> m_userStatsRecievedCallback;

	SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

	/// <summary>
	/// Static flag set once the first stats callback arrives; achievement and stat writes wait on
	/// it because Steam rejects writes before stats are loaded.
	/// </summary>
	static bool m_userStatsRecieved;

	void Awake() {
		// Only one instance of SteamManager at a time!
		if (s_instance != null) {
			// The duplicate is destroyed before any Steam call, and OnDestroy's instance check
			// keeps it from shutting down the live API.
			Destroy(gameObject);
			return;
		}
		s_instance = this;

		if (s_EverInialized) {
			// This is almost always an error.
			// The most common case where this happens is when SteamManager gets destroyed because of Application.Quit(),
			// and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager.
			// You should never call Steamworks functions in OnDestroy, always prefer OnDisable if possible.
			throw new Exception("Tried to Initialize the SteamAPI twice in one session!");
		}


		// These checks only log; startup continues even when they fail.
		if (!Packsize.Test()) {
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test()) {
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

		try {
			// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
			// Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
			if (SteamAPI.RestartAppIfNecessary(new AppId_t(GameConstants.C_STEAMWORKS_APP_ID))) {
				// Steam relaunches the game itself, so this copy must quit without initializing.
				Application.Quit();
				return;
			}
		}
		catch (System.DllNotFoundException e) { // We catch this exception here, as it will be the first occurence of it.
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
			Application.Quit();
			return;
		}

		// Initializes the Steamworks API.
		// If this returns false then this indicates one of the following conditions:
		// [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
		// [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
		// [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
		// [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
		// [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
		// Valve's documentation for this is located here:
		// https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
		m_bInitialized = SteamAPI.Init();
		if (!m_bInitialized) {
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
			return;
		}
		// Set only after a successful Init, so a failed Init does not block a retry.
		s_EverInialized = true;
	}

	// This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
	void OnEnable() {
		// After an assembly reload statics are cleared but the component survives, so it reclaims
		// the singleton here.
		if (s_instance == null) {
			s_instance = this;
		}

		if (!m_bInitialized)
			return;

		if (m_SteamAPIWarningMessageHook == null) {
			// Set up our callback to recieve warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to recieve warnings.
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}

		// Load and pre-cache all user stats
		SteamUserStats.RequestCurrentStats();

		// Callbacks are created on every enable; they fire only while Update keeps pumping
		// RunCallbacks.
		m_GameOverlayActivatedCallback = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
		m_userStatsRecievedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
	}

	void OnDestroy() {
		// A rejected duplicate must not clear the singleton or shut down the API it does not own.
		if (s_instance != this)
			return;

		s_instance = null;

		if (!m_bInitialized)
			return;

		SteamAPI.Shutdown();
	}

	void Update() {
		if (!m_bInitialized)
			return;

		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}

	static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText) {
		Debug.LogWarning(pchDebugText);
	}

	void OnGameOverlayActivated(GameOverlayActivated_t pCallback) {
		if (pCallback.m_bActive != 0) {
			// A nonzero flag means the overlay opened; the game pauses while it is up and resumes
			// on close.
			GameSystem.Get().SetSteamOverlayPause(true);
		}
		else {
			GameSystem.Get().SetSteamOverlayPause(false);
		}
	}

	void OnUserStatsReceived(UserStatsReceived_t pCallback) {
		m_userStatsRecieved = true;
	}


	public static string GetSteamName() {
		if (!Initialized) return null;

		// Empty string means Steam is up but gave no name; null means Steam is not in use.
		if (SteamFriends.GetPersonaName() != null) return SteamFriends.GetPersonaName();
		else return "";
	}


	public static string GetUniqueSteamID() {
		if (!Initialized) return null;

		return SteamUser.GetSteamID().ToString();
	}

	// if not steam, default to english
	public static SupportedLanguages GetCurrentGameLanguage() {
		if (!Initialized) return SupportedLanguages.english;

		SupportedLanguages steamLanguage = GameStrings.GetLanguageFromSteamAPIName(SteamApps.GetCurrentGameLanguage());
		return steamLanguage;
	}

	public static void AchievementUnlocked(Achievements ach) {
		if (!Initialized) return;
		// Coroutines need a MonoBehaviour, so they run on the singleton.
		Instance.StartCoroutine(Instance.AchievementUnlockedCoroutine(ach));
	}
	IEnumerator AchievementUnlockedCoroutine(Achievements ach) {
		// Polls in real time so a paused or slowed game clock still lets the write go through.
		while (!m_userStatsRecieved) {
			yield return new WaitForSecondsRealtime(0.05f);
		}
		SteamUserStats.SetAchievement(ach.ToString());
		// Setting alone stays local; StoreStats uploads the change.
		SteamUserStats.StoreStats();
	}

	public static void SetStat(AchievementStats stat, int value) {
		if (!Initialized) return;
		List<AchievementStats> stats = new List<AchievementStats>();
		stats.Add(stat);
		List<int> values = new List<int>();
		values.Add(value);
		// Wraps the single value in lists to share the batched coroutine.
		Instance.StartCoroutine(Instance.SetStatsCoroutine(stats, values));
	}

	public static void SetMultipleStats(List<AchievementStats> stats, List<int> values) {
		if (!Initialized) return;
		Instance.StartCoroutine(Instance.SetStatsCoroutine(stats, values));
	}

	/// <summary>
	/// stats and values are paired by index; values must have at least as many entries as stats.
	/// </summary>
	IEnumerator SetStatsCoroutine(List<AchievementStats> stats, List<int> values) {
		while (!m_userStatsRecieved) {
			yield return new WaitForSecondsRealtime(0.05f);
		}
		for (int i = 0; i < stats.Count; i++) {
			SteamUserStats.SetStat(stats[i].ToString(), values[i]);
		}
		SteamUserStats.StoreStats();
	}
}
