using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using UnityEngine;
using Xunit;

// What the game sends to and reads from its web server (the stand-in, on 127.0.0.1), driven through the host from the first scene.
public class ServerTests : IDisposable
{
	readonly string m_dir = Path.Combine(Path.GetTempPath(), "ServerTests", Guid.NewGuid().ToString("N"));
	readonly GameServer m_server;
	readonly string m_url;
	HostRunner m_runner;

	public ServerTests()
	{
		m_server = new GameServer(Path.Combine(m_dir, "server"), Path.Combine(m_dir, "builds"));
		m_url = m_server.Start();
	}

	public void Dispose()
	{
		m_runner?.Dispose();
		m_server.Stop();
		Engine.Reset();
		Directory.Delete(m_dir, true);
	}

	// A boot of the game on the test's data folder.
	void Boot(string server, string runMode = "standalone")
	{
		m_runner?.Dispose();
		m_runner = new HostRunner(Path.Combine(m_dir, "data"), server, runMode);
		m_runner.Start();
	}

	string Run(string command) => m_runner.Run(command);

	// Frames at Unity's real-time pace (the server answers in real time), for a count or until done holds.
	void Pace(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			Run("frames 1");
			Thread.Sleep(16);
		}
	}

	void Until(Func<bool> done)
	{
		for (int i = 0; !done(); i++)
		{
			Assert.True(i < 1200, "timed out");
			Pace(1);
		}
	}

	void UntilOnScreen(string text) => Until(() => Run("screen").Contains(text));

	List<Dictionary<string, string>> Kept(string kind)
	{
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
		WWW.BaseUrl = m_url;
		WWW www = new WWW("https://game-backend.example/cgi-bin/" + path, form);
		while (!www.isDone)
		{
			Thread.Sleep(5);
		}
		Assert.Null(www.error);
		return www.text;
	}

	// A play session then its score, as GameSystem.UploadPlaySessionData and UploadScoreData post them.
	void SubmitScore(string user, string level, int score)
	{
		string answer = Post("playSessionSubmit.php", ("action", "PlaySessionSubmit"), ("userID", user), ("levelName", level),
			("demoMode", "0"), ("debuggingEnabled", "0"), ("levelVersionNumber", "1"));
		string session = answer.Split('|')[1];
		string action = Util.Encrypt("ScoreSubmit", GameConstants.C_SCORES_BASE_64_KEY, out string iv);
		string Encrypted(string text) => Util.EncryptWithExistingIV(text, GameConstants.C_SCORES_BASE_64_KEY, iv);
		Post("scoreSubmit.php", ("iv", iv), ("action", action), ("playSessionEntry", Encrypted(session)),
			("score", Encrypted(score.ToString())), ("sessionTime", Encrypted("00:01:00")));
	}

	// The player's best per level, summed by the server; the player ranks 10th of 11, below the rows the board shows first.
	[Fact]
	public void TotalLeaderboardShowsTheServersTotalsWithThePlayersRankAndItsErrorWithRetryWithoutTheServer()
	{
		Boot(HostRunner.C_NO_SERVER, "debug");
		UntilOnScreen("WorldMap/WorldMapPanel");
		string player = PlayerProgress.GetUserID();
		SubmitScore(player, "Level01", 100);
		SubmitScore(player, "Level01", 300);
		SubmitScore(player, "Level04", 50);
		for (int i = 1; i <= 10; i++)
		{
			SubmitScore("other" + i, "Level01", i < 10 ? 1000 * i : 20);
		}

		Boot(m_url, "debug");
		UntilOnScreen("TotalHighScoreValueLabel \"350\"");
		string screen = Run("click ToggleTotalScoreLeaderboardButton") + Run("screen");
		foreach (string row in new[] { "[0]/RankLabel \"1\"", "[0]/ScoreLabel \"9,000\"", "[4]/NameLabel \"...\"", "[6]/RankLabel \"10\"", "[6]/ScoreLabel \"350\"", "[7]/ScoreLabel \"20\"" })
		{
			Assert.Contains("TotalHighScoreLeaderboard/LeaderboardEntry(Clone)" + row, screen);
		}

		Boot(HostRunner.C_NO_SERVER, "debug");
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
		UntilOnScreen("VersionLabel \"1.0.0\"");
		Run("click SplashScreenPanel/SettingsButton");
		Run("click SettingsPanel/BugReportButton");
		Run("type BugReportPanel/SubjectEditBox Towers vanish");
		Run("type BugReportPanel/BodyEditBox After night 2 the towers were gone.");
		Run("click BugReportPanel/SendButton");
		UntilOnScreen("BugReportSubmissionCompletePanel/OkButton");
		Assert.DoesNotContain("BugReportPanel/SendButton", Run("screen"));
		Dictionary<string, string> bug = Assert.Single(Kept("bugs"));
		Assert.Equal(("Towers vanish", "After night 2 the towers were gone.", PlayerProgress.GetUserID(), "1.0.0"), (bug["bugSubject"], bug["bugBody"], bug["userID"], bug["buildID"]));
		byte[] screenshot = File.ReadAllBytes(Path.Combine(m_dir, "server", "bugs", bug["screenshot"]));
		Assert.Equal("\x89PNG", Encoding.Latin1.GetString(screenshot, 0, 4));
	}

	// An upload that fails is tried again on the next boot; one that arrived is not.
	[Fact]
	public void HardwareInfoIsKeptOnceAndNotSentAgainOnTheNextBoot()
	{
		Boot(HostRunner.C_NO_SERVER);
		Until(() => m_runner.Output.ToString().Contains("ERROR "));
		Assert.False(PlayerProgress.HasUploadedHardwareInfo());
		Boot(m_url);
		Until(PlayerProgress.HasUploadedHardwareInfo);
		Boot(m_url);
		Pace(120);
		Assert.Single(Kept("hardware"));
	}

	// The game compares the latest game build's name with its own build ID and downloads the latest patcher, then starts it.
	[Fact]
	public void SplashScreenOffersANewerBuildAndDownloadPutsTheNewPatcherInPlace()
	{
		string builds = Path.Combine(m_dir, "builds"), game = Path.Combine(m_dir, "game"), cwd = Environment.CurrentDirectory;
		Directory.CreateDirectory(Path.Combine(builds, "game", "release"));
		ZipFile.Open(Path.Combine(builds, "game", "release", "1.0.1.zip"), ZipArchiveMode.Create).Dispose();
		Directory.CreateDirectory(Path.Combine(builds, "patcher", "release"));
		using (ZipArchive zip = ZipFile.Open(Path.Combine(builds, "patcher", "release", GameConstants.C_PATCHER_PREFIX + "2.zip"), ZipArchiveMode.Create))
		{
			using (StreamWriter w = new StreamWriter(zip.CreateEntry(GameConstants.C_PATCHER_EXE_FILE_WIN).Open())) w.Write("new patcher");
			using (StreamWriter w = new StreamWriter(zip.CreateEntry(GameConstants.C_PATCHER_DATA_DIR_WIN + "new.dat").Open())) w.Write("new data");
		}
		Directory.CreateDirectory(Path.Combine(game, GameConstants.C_PATCHER_DATA_DIR_WIN));
		File.WriteAllText(Path.Combine(game, GameConstants.C_PATCHER_EXE_FILE_WIN), "old patcher");
		File.WriteAllText(Path.Combine(game, GameConstants.C_PATCHER_DATA_DIR_WIN, "old.dat"), "old data");
		Environment.CurrentDirectory = game;
		Setup.CheckForUpdates = true;
		try
		{
			void BootOffersUpdate()
			{
				Boot(m_url);
				UntilOnScreen("VersionLabel \"1.0.0\"");
				Assert.Contains("SplashScreenPanel/UpdateAvailablePanel/DownloadButton", Run("screen"));
			}
			BootOffersUpdate();
			Run("click UpdateAvailablePanel/DownloadButton");
			Until(() => !Directory.Exists(GameConstants.C_TEMP_DIR) && File.ReadAllText(GameConstants.C_PATCHER_EXE_FILE_WIN) == "new patcher");
			Assert.Equal(new[] { "new.dat" }, Directory.GetFiles(GameConstants.C_PATCHER_DATA_DIR_WIN).Select(Path.GetFileName));
			Assert.Equal(2, ProtoIO.LoadObjectFromFile<ProtoClasses.GameSettingsProto>("", GameConstants.C_SETTINGS_FILE).m_lastReleasePatcherDownloadedInt);
			// With the patcher up to date, the newer game build alone is offered.
			BootOffersUpdate();
		}
		finally
		{
			Environment.CurrentDirectory = cwd;
			Setup.CheckForUpdates = false;
		}
	}
}
