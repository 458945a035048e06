/*
 * Runs the game in a host against a local GameServer started for each test, then reads what the
 * server stored back from its JSON-lines tables. Each Boot disposes the previous runner and starts
 * a new one on the same data folder, so progress and saves carry over between boots; it connects
 * either to the server's URL or to HostRunner.C_NO_SERVER. Tests drive the interface with text
 * commands and check both the screen and the stored records. Some records are seeded directly with
 * WWW form posts built the way the game builds them, and score fields are encrypted with one
 * shared IV. Dispose stops the runner and the server, calls Engine.Reset and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using ProtoClasses;
using UnityEngine;
using Xunit;

// What the game sends to and reads from its web server (the stand-in, on 127.0.0.1), driven through the host from the first scene.
public class ServerTests : IDisposable
{
	/// <summary>
	/// A new folder per test instance, which xUnit creates for each test, so tests never share data
	/// or server records.
	/// </summary>
	readonly string m_dir = Path.Combine(Path.GetTempPath(), "ServerTests", Guid.NewGuid().ToString("N"));
	readonly GameServer m_server;
	readonly string m_url;
	HostRunner m_runner;

	public ServerTests()
	{
		// The server keeps records under "server" and serves builds from "builds", both inside the
		// test folder.
		m_server = new GameServer(Path.Combine(m_dir, "server"), Path.Combine(m_dir, "builds"));
		// Start returns the URL that is passed to Boot and used by Post.
		m_url = m_server.Start();
	}

	public void Dispose()
	{
		// The runner is null if the test never booted; it is disposed before the server stops.
		m_runner?.Dispose();
		m_server.Stop();
		Engine.Reset();
		Directory.Delete(m_dir, true);
	}

	// A boot of the game on the test's data folder.
	void Boot(string server, string runMode = "standalone", bool debug = false, bool checkForUpdates = false)
	{
		// The old runner is disposed first, so only one game runs at a time; the data folder
		// stays, so saves and player progress persist across boots.
		m_runner?.Dispose();
		m_runner = new HostRunner(Path.Combine(m_dir, "data"), server, runMode, debug, null, checkForUpdates);
		m_runner.Start();
	}

	string Run(string command) => m_runner.Run(command);

	// Frames until done holds, within the few seconds a player would wait.
	void Until(Func<bool> done)
	{
		// Allows up to 300 single frames before failing with "timed out".
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < 300, "timed out");
			Run("frames 1");
		}
	}

	void UntilOnScreen(string text) => Until(() => Run("screen").Contains(text));

	List<Dictionary<string, string>> Kept(string kind)
	{
		// Each kind is kept as server/kind/kind.jsonl with one JSON object per line; a missing
		// file means nothing has been kept yet and yields an empty list.
		string table = Path.Combine(m_dir, "server", kind, kind + ".jsonl");
		return !File.Exists(table) ? new List<Dictionary<string, string>>()
			: File.ReadLines(table).Select(l => JsonSerializer.Deserialize<Dictionary<string, string>>(l)).ToList();
	}

	// A form posted to the server as the game posts one.
	string Post(string path, params (string name, string value)[] fields)
	{
		WWWForm form = new WWWForm();
		foreach ((string name, string value) in fields)
		{
			form.AddField(name, value);
		}
		// Points requests at this test's server before building the request.
		WWW.BaseUrl = m_url;
		WWW www = new WWW("https://game-backend.example/cgi-bin/" + path, form);
		// Polls every 5 ms with no time limit, then fails on any request error.
		while (!www.isDone)
		{
			Thread.Sleep(5);
		}
		Assert.Null(www.error);
		return www.text;
	}

	// A play session then its score, as GameSystem.UploadPlaySessionData and UploadScoreData post them.
	void SubmitScore(string user, string level, int score, string debuggingEnabled = "0")
	{
		string answer = Post("playSessionSubmit.php", ("action", "PlaySessionSubmit"), ("userID", user), ("levelName", level),
			("demoMode", "0"), ("debuggingEnabled", debuggingEnabled), ("levelVersionNumber", "1"));
		// The new play session's ID is the second '|'-separated field of the server's answer.
		string session = answer.Split('|')[1];
		// Encrypting the action creates a fresh IV, and every other encrypted field reuses it, so
		// the single iv field is enough to decrypt the whole form.
		string action = Util.Encrypt("ScoreSubmit", GameConstants.C_SCORES_BASE_64_KEY, out string iv);
		string Encrypted(string text) => Util.EncryptWithExistingIV(text, GameConstants.C_SCORES_BASE_64_KEY, iv);
		Post("scoreSubmit.php", ("iv", iv), ("action", action), ("playSessionEntry", Encrypted(session)),
			("score", Encrypted(score.ToString())), ("sessionTime", Encrypted("00:01:00")));
	}

	// The player's best per level, summed by the server; the player ranks 10th of 11, below the rows the board shows first.
	[Fact]
	public void TotalLeaderboardShowsTheServersTotalsWithThePlayersRankAndItsErrorWithRetryWithoutTheServer()
	{
		// Booted without a server only to obtain the player's user ID; the scores are posted
		// directly.
		Boot(HostRunner.C_NO_SERVER, "debug");
		UntilOnScreen("WorldMap/WorldMapPanel");
		string player = PlayerProgress.GetUserID();
		// The best Level01 score (300) plus Level04's 50 gives the total of 350 shown below.
		SubmitScore(player, "Level01", 100);
		SubmitScore(player, "Level01", 300);
		SubmitScore(player, "Level04", 50);
		for (int i = 1; i <= 10; i++)
		{
			// other1 to other9 score 1,000 to 9,000, all above 350, and other10 scores 20, so the
			// player ranks 10th with one player below.
			SubmitScore("other" + i, "Level01", i < 10 ? 1000 * i : 20);
		}

		Boot(m_url, "debug");
		UntilOnScreen("TotalHighScoreValueLabel \"350\"");
		string screen = Run("click ToggleTotalScoreLeaderboardButton") + Run("screen");
		// Row 0 is the top score, row 4 is an ellipsis row, row 6 is the player at rank 10, and
		// row 7 is the 20 below.
		foreach (string row in new[] { "[0]/RankLabel \"1\"", "[0]/ScoreLabel \"9,000\"", "[4]/NameLabel \"...\"", "[6]/RankLabel \"10\"", "[6]/ScoreLabel \"350\"", "[7]/ScoreLabel \"20\"" })
		{
			Assert.Contains("TotalHighScoreLeaderboard/LeaderboardEntry(Clone)" + row, screen);
		}

		Boot(HostRunner.C_NO_SERVER, "debug");
		// Without a server the total query fails, yet the total of 350 from the earlier boot is
		// still shown beside the error label and the retry button.
		Until(() => LeaderboardCache.LevelHasQueryError(LeaderboardCache.C_TOTAL_LEADERBOARD_NAME));
		screen = Run("click ToggleTotalScoreLeaderboardButton") + Run("screen");
		Assert.Contains("TotalHighScoreValueLabel \"350\"", screen);
		Assert.Contains("TotalHighScoreLeaderboard/ErrorLabel \"The leaderboard is not available.\"", screen);
		Assert.Contains("TotalHighScoreLeaderboard/RetryButton/Label \"Retry\"", screen);
		Assert.DoesNotContain("LeaderboardEntry", screen);
	}

	[Fact]
	public void BugReportFromTheSettingsPanelIsKeptWithItsScreenshot()
	{
		Boot(m_url);
		// Waiting for the version label ensures the splash screen is ready before clicking.
		UntilOnScreen("VersionLabel \"1.0.0\"");
		Run("click SplashScreenPanel/SettingsButton");
		Run("click SettingsPanel/BugReportButton");
		Run("type BugReportPanel/SubjectEditBox Towers vanish");
		Run("type BugReportPanel/BodyEditBox After night 2 the towers were gone.");
		Run("click BugReportPanel/SendButton");
		UntilOnScreen("BugReportSubmissionCompletePanel/OkButton");
		Assert.DoesNotContain("BugReportPanel/SendButton", Run("screen"));
		Dictionary<string, string> bug = Assert.Single(Kept("bugs"));
		// The report keeps the typed subject and body along with the player's ID and the build ID
		// shown on the splash screen.
		Assert.Equal(("Towers vanish", "After night 2 the towers were gone.", PlayerProgress.GetUserID(), "1.0.0"), (bug["bugSubject"], bug["bugBody"], bug["userID"], bug["buildID"]));
		byte[] screenshot = File.ReadAllBytes(Path.Combine(m_dir, "server", "bugs", bug["screenshot"]));
		// The first four bytes are the PNG file signature, so the screenshot is stored as a PNG.
		Assert.Equal("\x89PNG", Encoding.Latin1.GetString(screenshot, 0, 4));
	}

	// An upload that fails is tried again on the next boot; one that arrived is not.
	[Fact]
	public void HardwareInfoIsKeptOnceAndNotSentAgainOnTheNextBoot()
	{
		Boot(HostRunner.C_NO_SERVER);
		// An "ERROR " line in the output marks the failed upload, and the flag stays unset.
		Until(() => m_runner.Output.ToString().Contains("ERROR "));
		Assert.False(PlayerProgress.HasUploadedHardwareInfo());
		Boot(m_url);
		Until(PlayerProgress.HasUploadedHardwareInfo);
		Boot(m_url);
		// The third boot is given two seconds, and the table still holds only the first upload.
		Run("wait 2");
		Assert.Single(Kept("hardware"));
	}

	// The game compares the latest game build's name with its own build ID and downloads the latest patcher, then starts it.
	[Fact]
	public void SplashScreenOffersANewerBuildAndDownloadPutsTheNewPatcherInPlace()
	{
		string builds = Path.Combine(m_dir, "builds"), game = Path.Combine(m_dir, "game"), cwd = Environment.CurrentDirectory;
		// Game build 1.0.1 is newer than the running 1.0.0; the zip only needs to exist.
		Directory.CreateDirectory(Path.Combine(builds, "game", "release"));
		ZipFile.Open(Path.Combine(builds, "game", "release", "1.0.1.zip"), ZipArchiveMode.Create).Dispose();
		Directory.CreateDirectory(Path.Combine(builds, "patcher", "release"));
		// Patcher release 2 contains a new executable and a new data file, which will replace the
		// old ones below.
		using (ZipArchive zip = ZipFile.Open(Path.Combine(builds, "patcher", "release", GameConstants.C_PATCHER_PREFIX + "2.zip"), ZipArchiveMode.Create))
		{
			using (StreamWriter w = new StreamWriter(zip.CreateEntry(GameConstants.C_PATCHER_EXE_FILE_WIN).Open())) w.Write("new patcher");
			using (StreamWriter w = new StreamWriter(zip.CreateEntry(GameConstants.C_PATCHER_DATA_DIR_WIN + "new.dat").Open())) w.Write("new data");
		}
		Directory.CreateDirectory(Path.Combine(game, GameConstants.C_PATCHER_DATA_DIR_WIN));
		File.WriteAllText(Path.Combine(game, GameConstants.C_PATCHER_EXE_FILE_WIN), "old patcher");
		File.WriteAllText(Path.Combine(game, GameConstants.C_PATCHER_DATA_DIR_WIN, "old.dat"), "old data");
		// Patcher paths are relative, so the game folder becomes the current directory, and the
		// finally block restores it.
		Environment.CurrentDirectory = game;
		try
		{
			void BootOffersUpdate()
			{
				Boot(m_url, checkForUpdates: true);
				UntilOnScreen("VersionLabel \"1.0.0\"");
				Assert.Contains("SplashScreenPanel/UpdateAvailablePanel/DownloadButton", Run("screen"));
			}
			// A patcher gone from the server by the time of the download: the download fails, and Play can be used again.
			string patcher = Path.Combine(builds, "patcher", "release", GameConstants.C_PATCHER_PREFIX + "2.zip");
			BootOffersUpdate();
			// The patcher disappears after the offer but before the click, so the download fails,
			// Play becomes usable again, and the old patcher is left untouched.
			File.Move(patcher, patcher + ".gone");
			Run("click UpdateAvailablePanel/DownloadButton");
			Until(() => !System.Text.RegularExpressions.Regex.IsMatch(Run("screen"), "SplashScreenPanel/PlayButton .*not interactable"));
			Assert.Equal("old patcher", File.ReadAllText(GameConstants.C_PATCHER_EXE_FILE_WIN));
			File.Move(patcher + ".gone", patcher);

			BootOffersUpdate();
			Run("click UpdateAvailablePanel/DownloadButton");
			// While the download runs, Play is disabled, and clicking it keeps the splash scene.
			Assert.Matches("SplashScreenPanel/PlayButton .*not interactable", Run("screen"));
			Run("click SplashScreenPanel/PlayButton");
			Run("wait 1");
			Assert.Equal("SplashScreen", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			// Installation is complete once the temporary folder is gone and the executable holds
			// the new content.
			Until(() => !Directory.Exists(GameConstants.C_TEMP_DIR) && File.ReadAllText(GameConstants.C_PATCHER_EXE_FILE_WIN) == "new patcher");
			// The old data file is removed, so only the new one is left.
			Assert.Equal(new[] { "new.dat" }, Directory.GetFiles(GameConstants.C_PATCHER_DATA_DIR_WIN).Select(Path.GetFileName));
			// The settings file records patcher release 2 as the last one downloaded.
			Assert.Equal(2, ProtoIO.LoadObjectFromFile<ProtoClasses.GameSettingsProto>("", GameConstants.C_SETTINGS_FILE).m_lastReleasePatcherDownloadedInt);
			// With the patcher up to date, the newer game build alone is offered.
			BootOffersUpdate();
		}
		finally
		{
			Environment.CurrentDirectory = cwd;
		}
	}

	string Data(string path) => Path.Combine(m_dir, "data", path);

	/// <summary>
	/// Reads a protobuf-serialised save straight from the file's bytes.
	/// </summary>
	static SaveGameProto Save(string file) => ProtoBuf.Serializer.Deserialize<SaveGameProto>(new MemoryStream(File.ReadAllBytes(file)));

	/// <summary>
	/// Toggles one debug panel control, then closes the panel so it does not cover the game.
	/// </summary>
	void Debug(string control)
	{
		Run("key DebugMenu");
		Run("click DebugPanel/" + control);
		Run("click DebugPanel/CloseButton");
	}

	// Game time, unpaced, until done holds.
	void PlayUntil(Func<bool> done, string what)
	{
		// Steps 30 frames at a time, up to 1000 steps, failing with the given message.
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < 1000, what);
			Run("frames 30");
		}
	}

	// The world map once faded in, the level's node clicked: the popup.
	string OpenOnMap(string level)
	{
		// Three seconds let the world map fade in before its level node takes a click.
		Run("wait 3");
		Run("click World1/" + level);
		return Run("screen");
	}

	// A level played from the world map, fresh (day 1), its cake placed at 9 4.
	void PlayFromMap(string level)
	{
		OpenOnMap(level);
		Run("click MapNodePopupPanel/PlayResumeButton");
		Run("wait 2");
		// Playing from the map must start the level fresh on day 1 in daytime.
		Assert.Equal((level, 1, true), (GameSystem.Get().m_activeLevelID, GameSystem.Get().m_currentDay, GameSystem.Get().m_isDay));
		Run("key PlaceCake");
		Run("mouse 9 4");
		Run("tap 9 4");
	}

	// Ready each day until that day.
	void NightsUntil(int day)
	{
		GameSystem game = GameSystem.Get();
		// Readies each day and advances 30 frames per step, up to 2000 steps, until the day number
		// reaches the target.
		for (int i = 0; game.m_currentDay < day; i++)
		{
			Assert.True(i < 2000, "the nights do not end");
			if (game.m_isDay)
			{
				Run("click ReadyDefendButton");
			}
			Run("frames 30");
		}
	}

	// Level01 won (one star: the cake is invulnerable, creeps take slices and go) up to its first victory popup, the survey; on the last day a wall
	// topped by a strawberry shooter at each of lastDayTowers.
	void WinLevel01(params (int x, int y)[] lastDayTowers)
	{
		PlayFromMap("Level01");
		// Makes the cake invulnerable so that the run reaches victory whatever the creeps do.
		Debug("CakeInvulnerableCheckbox");
		NightsUntil(4);
		Run("wait 2");
		foreach ((int x, int y) in lastDayTowers)
		{
			// At each cell a wall is built, then a strawberry shooter on top of it; the mouse
			// leaves the grid before each button click.
			foreach (string button in new[] { "BuildingButton1", "BuildingButton2" })
			{
				Run("mouse 13.5 7.5");
				Run("click " + button);
				Run($"mouse {x} {y}");
				Run($"tap {x} {y}");
			}
		}
		NightsUntil(5);
		// Victory shows the survey first, and the test stops there.
		PlayUntil(() => UISystem.Get().m_postLevelSurveyPanel.GetVisibleInHierarchy(), "no victory");
	}

	string VictoryPanelAfterSkippingTheSurvey()
	{
		// Skipping the survey brings up the victory panel.
		Run("click PostLevelSurveyPanel/SkipButton");
		UntilOnScreen("VictoryDefeatPanel/PlayEndlessButton");
		return Run("screen");
	}

	// The replay save (the session's id, the day after the last) is what score attack starts from; without the server there is neither.
	[Fact]
	public void WonLevelUploadsItsSessionWithSaveAndScreenshotAndKeepsItsReplayForScoreAttackFromTheMapButNotWithoutTheServer()
	{
		Boot(m_url, "debug", true);
		WinLevel01();
		// The replay save appears after victory, once the session has been uploaded.
		Until(() => File.Exists(Data(GameConstants.C_REPLAY_SAVE_DIR + "Level01")));
		Dictionary<string, string> session = Assert.Single(Kept("sessions"));
		// One session is kept, for Level01 at victory level 1 and for this player.
		Assert.Equal(("Level01", "1", PlayerProgress.GetUserID()), (session["levelName"], session["victoryLevel"], session["userID"]));
		string sessions = Path.Combine(m_dir, "server", "sessions");
		SaveGameProto uploaded = Save(Path.Combine(sessions, session["saveFile"]));
		Assert.Equal("Level01", uploaded.m_levelName);
		// The uploaded save holds the day-5 morning reached at victory.
		Assert.Contains(uploaded.m_gameStates, s => s.m_currentDay == 5 && s.m_isDay);
		// The screenshot starts with the JPEG start-of-image marker.
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(sessions, session["screenshot"]))[..2]);
		// The replay save carries the session ID that the server assigned.
		Assert.Equal(int.Parse(session["id"]), Save(Data(GameConstants.C_REPLAY_SAVE_DIR + "Level01")).m_playSessionDataID);
		Assert.Contains("VictoryDefeatPanel/PlayEndlessButton image=none [Button]", VictoryPanelAfterSkippingTheSurvey());
		Run("click VictoryDefeatPanel/WorldMapButton");
		// From the map, the replay button starts score attack at day 5 of Level01.
		Assert.Contains("MapNodePopupPanel/ReplayButton image=none [Button]", OpenOnMap("Level01"));
		Run("click MapNodePopupPanel/ReplayButton");
		PlayUntil(() => GameSystem.Get().m_endlessMode, "no score attack");
		Assert.Equal(("Level01", 5), (GameSystem.Get().m_activeLevelID, GameSystem.Get().m_currentDay));
		Assert.Empty(m_runner.Errors);

		m_runner.Dispose();
		// Deleting the data folder removes the progress and the replay save, so the second run
		// starts over.
		Directory.Delete(Data(""), true);
		Boot(HostRunner.C_NO_SERVER, "debug", true);
		WinLevel01();
		VictoryPanelAfterSkippingTheSurvey();
		Run("click VictoryDefeatPanel/PlayEndlessButton");
		// Without the server there is no replay save, so Play Endless does not start score attack
		// and the map's replay button is disabled.
		Assert.False(GameSystem.Get().m_endlessMode);
		Assert.False(File.Exists(Data(GameConstants.C_REPLAY_SAVE_DIR + "Level01")));
		Run("click VictoryDefeatPanel/WorldMapButton");
		Assert.Contains("MapNodePopupPanel/ReplayButton image=none [Button not interactable]", OpenOnMap("Level01"));
		Assert.Empty(m_runner.Errors);
	}

	// Only worms drop spice, and only the endless XML sends them here; the two towers kill one. The board's rows are the server's.
	[Fact]
	public void EndlessModeAfterAWinScoresWithSpiceUntilTheCakeIsGoneThenSubmitsScoreAndVanityNameAndTriesAgainFromTheReplay()
	{
		// The two seeded scores, sent with debugging on, put the player's score between them, at
		// rank 2.
		SubmitScore("best", "Level01", 100000, "1");
		SubmitScore("worst", "Level01", 1, "1");
		Boot(m_url, "debug", true);
		WinLevel01((3, 3), (3, 5));
		VictoryPanelAfterSkippingTheSurvey();
		// Score attack needs the session ID, so the test waits for it to arrive.
		Until(() => GameSystem.Get().m_playSessionDataID != -1);
		Run("click VictoryDefeatPanel/PlayEndlessButton");
		// Toggled again, so the cake can now be destroyed and the run can end.
		Debug("CakeInvulnerableCheckbox");
		Assert.True(GameSystem.Get().m_endlessMode);
		List<SpiceUnit> spice = UnitSystem.Get().m_activeSpiceUnits;
		PlayUntil(() => spice.Count > 0, "no worm dropped spice");
		string at = FormattableString.Invariant($"{spice[0].transform.position.x} {spice[0].transform.position.y}");
		Run("mouse " + at);
		// The spice is tapped twice at its own position, which raises the per-second score and the
		// multiplier shown.
		Run("tap " + at);
		Run("tap " + at);
		string screen = Run("screen");
		Assert.Contains("ScorePanel/ScorePerSecondLabel \"+12/s\"", screen);
		Assert.Contains("ScorePanel/SpiceLabel \"1.25x\"", screen);
		int scoreAtSpice = ScoreSystem.Get().m_score;
		PlayUntil(() => UISystem.Get().m_endlessModeOverPanel.GetVisibleInHierarchy(), "the cake stays");
		Assert.Equal(0, UnitSystem.Get().m_cakeUnit.m_currentHP);
		int score = ScoreSystem.Get().m_score;
		Assert.True(score > scoreAtSpice);
		// The seeded two plus this run make three records, the newest being the last.
		Until(() => Kept("scores").Count == 3);
		Dictionary<string, string> kept = Kept("scores")[2];
		Assert.Equal((PlayerProgress.GetUserID(), score.ToString(), GameSystem.Get().m_playSessionDataID.ToString()), (kept["userID"], kept["score"], kept["playSessionEntry"]));
		string row = "EndlessModeOverPanel/Leaderboard/LeaderboardEntry(Clone)[1]/";
		// The score is formatted as the game formats it, with N0 in its culture, before matching
		// the row.
		UntilOnScreen(row + "ScoreLabel \"" + score.ToString("N0", GameStrings.m_cultureInfo) + "\"");
		Assert.Contains(row + "RankLabel \"2\"", Run("screen"));

		// Entering a name stores it on the server under the user ID and removes the edit box.
		Run("type EndlessModeOverPanel/PlayerNameEditBox Baker");
		Run("click EndlessModeOverPanel/OkButton");
		UntilOnScreen(row + "NameLabel \"Baker\"");
		Assert.Equal(("Baker", PlayerProgress.GetUserID()), (Kept("names")[0]["vanityName"], Kept("names")[0]["userID"]));
		Assert.DoesNotContain("EndlessModeOverPanel/PlayerNameEditBox", Run("screen"));

		Run("click EndlessModeOverPanel/TryAgainButton");
		// Try Again restarts score attack from the replay, at night on day 5 with the cake back at
		// 10 HP.
		PlayUntil(() => GameSystem.Get().m_endlessMode && !GameSystem.Get().m_isDay && UnitSystem.Get().m_cakeUnit.m_currentHP == 10, "no score attack from the replay");
		Assert.Equal(5, GameSystem.Get().m_currentDay);
		Assert.DoesNotContain("EndlessModeOverPanel", Run("screen"));
		Assert.Empty(m_runner.Errors);

		// At each boot the server is asked whether it knows the player's name; one it has lost is asked for again.
		Boot(m_url, "debug", true);
		Run("wait 1");
		// On boot the stored name is read back from the server.
		Assert.Equal("Baker", PlayerProgress.GetVanityName());
		File.Delete(Path.Combine(m_dir, "server", "names", "names.jsonl"));
		Boot(m_url, "debug", true);
		// With the names table deleted, the next boot finds no name and clears it.
		Until(() => PlayerProgress.GetVanityName() == "");
	}

	// Surveys are asked once a level; "don't ask again" stops them for the next level too.
	[Fact]
	public void PostLevelSurveyAfterAVictoryIsKeptWithItsSessionAndDontAskAgainSkipsItOnTheNextLevel()
	{
		Boot(m_url, "debug", true);
		PlayFromMap("Level01");
		// The debug victory button ends the level, and the survey comes before the victory panel.
		Debug("VictoryButton");
		UntilOnScreen("PostLevelSurveyPanel/SurveyControls/SubmitButton");
		Assert.DoesNotContain("VictoryDefeatPanel", Run("screen"));
		// The survey is linked to the play session, so the test waits for its ID first.
		Until(() => GameSystem.Get().m_playSessionDataID != -1);
		Run("click PostLevelSurveyPanel/SurveyControls/Star4");
		Run("click PostLevelSurveyPanel/SurveyControls/TooHardRadio");
		Run("type PostLevelSurveyPanel/SurveyControls/CommentsEditBox More walls please");
		Run("click PostLevelSurveyPanel/SurveyControls/DontShowMeThisCheckbox");
		Run("click PostLevelSurveyPanel/SurveyControls/SubmitButton");
		UntilOnScreen("VictoryDefeatPanel/WorldMapButton");
		Assert.DoesNotContain("PostLevelSurveyPanel", Run("screen"));
		Dictionary<string, string> survey = Assert.Single(Kept("surveys"));
		// Four stars give fun "4", and the too-hard choice is kept as difficulty "3".
		Assert.Equal((GameSystem.Get().m_playSessionDataID.ToString(), "4", "3", "More walls please"), (survey["playSessionEntry"], survey["fun"], survey["difficulty"], survey["comments"]));

		Run("click VictoryDefeatPanel/WorldMapButton");
		PlayFromMap("Level04");
		Debug("VictoryButton");
		UISystem ui = UISystem.Get();
		// Waits for whichever panel appears first, so the check can see that the survey was
		// skipped.
		PlayUntil(() => ui.m_victoryDefeatPanel.GetVisibleInHierarchy() || ui.m_postLevelSurveyPanel.GetVisibleInHierarchy(), "no victory");
		Assert.False(ui.m_postLevelSurveyPanel.GetVisibleInHierarchy());
		Assert.Empty(m_runner.Errors);
	}

	// The save sent is the level's as played so far: here up to the first night, the cake placed.
	[Fact]
	public void BugReportSentFromALevelCarriesItsSave()
	{
		Boot(m_url, "debug", true);
		PlayFromMap("Level01");
		Run("wait 1");
		Run("click ReadyDefendButton");
		Run("wait 1");
		// The settings button is reached by its full path while inside a level.
		Run("click GameSystem/UI/SettingsButton");
		Run("click SettingsPanel/BugReportButton");
		Run("type BugReportPanel/SubjectEditBox Ants too fast");
		Run("click BugReportPanel/SendButton");
		UntilOnScreen("BugReportSubmissionCompletePanel/OkButton");
		Dictionary<string, string> bug = Assert.Single(Kept("bugs"));
		SaveGameProto save = Save(Path.Combine(m_dir, "server", "bugs", bug["saveFile"]));
		Assert.Equal("Level01", save.m_levelName);
		GameStateProto night = save.m_gameStates.Last();
		// The save ends on day 1 at night, the night that had just begun, and it holds the placed
		// cake.
		Assert.Equal((1, false), (night.m_currentDay, night.m_isDay));
		Assert.Contains(night.m_units, u => u.m_unitID == "Cake");
		Assert.Empty(m_runner.Errors);
	}
}
