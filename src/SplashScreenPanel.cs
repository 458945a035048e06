/*
 * Drives the splash screen: it shows the build ID, flags available patcher and game updates,
 * starts play in the level that fits the run mode, and runs the update download. The download
 * coroutine waits on flags and the WWW handle that the download system sets through the public
 * callbacks. It then extracts the archive, replaces the patcher files and records the new patcher
 * build. If the game itself is out of date, it launches the patcher and quits.
 */
using Ionic.Zip;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreenPanel : UIControl
{
    /// <summary>
    /// Set in Awake only when a GameSystem already exists; Get returns null until then.
    /// </summary>
    static SplashScreenPanel m_instance = null;

    public Canvas m_canvas;
    public UIButton m_settingsButton;
    public UIButton m_playButton;
    public UIControl m_updateAvailablePanel;
    public UILabel m_versionLabel;
    public UIControl m_downloadPanel;
    public UISlider m_downloadProgress;
    public UILabel m_statusLabel;
    public UILabel m_errorLabel;

    public string m_downloadString;
    public string m_extractString;
    public string m_deleteString;
    public string m_copyString;
    public string m_cleanupString;
    public string m_doneString;
    public string m_errorString;
    public string m_downloadFailString;
	public string m_jumpSettingsTooltip;

    /// <summary>
    /// The two update flags are decided once in Start and read by UpdatePatcherAndGame;
    /// m_buildDownloadComplete and m_currentDownload are set from outside through
    /// BuildDownloadComplete and SetCurrentDownload.
    /// </summary>
    bool m_patcherNeedsUpdate = false;
    bool m_gameNeedsUpdate = false;
    bool m_buildDownloadComplete = false;
    WWW m_currentDownload;

    public static SplashScreenPanel Get()
    {
        return m_instance;
    }

    protected override void Awake()
    {
        // Unity's overloaded null check also treats a destroyed GameSystem as missing; in that
        // case the game system is loaded with this scene's name, and this panel neither registers
        // itself nor runs base.Awake.
        if ((UnityEngine.Object)GameSystem.Get() == null)
        {
            string currentScene = SceneManager.GetActiveScene().name;
            GameSystem.LoadGameSystem(currentScene);
        }
        else
        {
            m_instance = this;
            base.Awake();
        }
    }

    protected override void Start()
    {
        base.Start();
        GameSystem gameSys = GameSystem.Get();
        m_versionLabel.SetText(gameSys.m_buildID);

        // A patcher update is needed when it is forced, when no patcher download was ever
        // recorded, or when the recorded build is older; a recorded 3 against a latest of 5 needs
        // one.
        if (gameSys.m_latestPatcherBuildID > 0) // Check for patcher update
        {
            if (gameSys.m_forcePatcherDownload)
                m_patcherNeedsUpdate = true;
            else if (gameSys.m_gameSettings.m_lastReleasePatcherDownloadedInt <= 0)
                m_patcherNeedsUpdate = true;
            else if (gameSys.m_gameSettings.m_lastReleasePatcherDownloadedInt < gameSys.m_latestPatcherBuildID)
                m_patcherNeedsUpdate = true;
        }
        string currentBuildID = gameSys.m_buildID;
        // An empty latest game build ID means no game update is known.
        if (gameSys.m_latestGameBuildID != "" && gameSys.m_latestGameBuildID != currentBuildID) // Check for game update
            m_gameNeedsUpdate = true;
        if (m_patcherNeedsUpdate || m_gameNeedsUpdate)
            m_updateAvailablePanel.SetVisible(true);

		if (gameSys.m_runMode == RunMode.jump)
		{
			m_settingsButton.SetTooltipTextFromGamestringPath(m_jumpSettingsTooltip);
		}

        LoadingPanel loadPanel = LoadingPanel.Get();
        loadPanel.FadeOut();
    }

    public void PlayButtonClicked()
    {
        GameSystem gameSys = GameSystem.Get();

        // Most run modes resume the tutorials at the first uncompleted one: with 3 tutorial levels
        // and 1 completed, m_tutorialLevels[1] loads, and with 3 completed the world map loads.
        // Run modes not listed leave the splash screen as it is.
        int levelsCompleted = 0;
        switch (gameSys.m_runMode)
        {
            // Event demos always start at the first demo level.
            case RunMode.eventDemo:
                gameSys.LoadLevel(gameSys.m_demoLevels[0], false, true, false, false);
                break;
            case RunMode.stageDemo:
                gameSys.LoadLevel(gameSys.m_stageDemoLevel, false, true, false, false);
                break;
            case RunMode.alpha:
                levelsCompleted = PlayerProgress.GetTutorialLevelsCompleted();
                if (levelsCompleted >= gameSys.m_tutorialLevels.Count)
                {
                    gameSys.LoadLevel(gameSys.m_worldMapLevel.m_id, false, true, false, false);
                }
                else
                {
                    gameSys.LoadLevel(gameSys.m_tutorialLevels[levelsCompleted], false, true, false, false);
                }
                break;
            case RunMode.standalone:
                levelsCompleted = PlayerProgress.GetTutorialLevelsCompleted();
                if (levelsCompleted >= gameSys.m_tutorialLevels.Count)
                {
                    gameSys.LoadLevel(gameSys.m_worldMapLevel.m_id, false, true, false, false);
                }
                else
                {
                    gameSys.LoadLevel(gameSys.m_tutorialLevels[levelsCompleted], false, true, false, false);
                }
                break;
            case RunMode.freeDemo:
                levelsCompleted = PlayerProgress.GetTutorialLevelsCompleted();
                if (levelsCompleted >= gameSys.m_tutorialLevels.Count)
                {
                    gameSys.LoadLevel(gameSys.m_worldMapLevel.m_id, false, true, false, false);
                }
                else
                {
                    gameSys.LoadLevel(gameSys.m_tutorialLevels[levelsCompleted], false, true, false, false);
                }
                break;
            case RunMode.twitchDemo:
                levelsCompleted = PlayerProgress.GetTutorialLevelsCompleted();
                if (levelsCompleted >= gameSys.m_tutorialLevels.Count)
				{
					gameSys.LoadLevel(gameSys.m_worldMapLevel.m_id, false, true, false, false);
                }
                else
                {
                    gameSys.LoadLevel(gameSys.m_tutorialLevels[levelsCompleted], false, true, false, false);
                }
				break;
			case RunMode.jump:
                levelsCompleted = PlayerProgress.GetTutorialLevelsCompleted();
                if (levelsCompleted >= gameSys.m_tutorialLevels.Count)
				{
					gameSys.LoadLevel(gameSys.m_worldMapLevel.m_id, false, true, false, false);
                }
                else
                {
                    gameSys.LoadLevel(gameSys.m_tutorialLevels[levelsCompleted], false, true, false, false);
                }
				break;
			case RunMode.steam:
                levelsCompleted = PlayerProgress.GetTutorialLevelsCompleted();
                if (levelsCompleted >= gameSys.m_tutorialLevels.Count)
				{
					gameSys.LoadLevel(gameSys.m_worldMapLevel.m_id, false, true, false, false);
                }
                else
                {
                    gameSys.LoadLevel(gameSys.m_tutorialLevels[levelsCompleted], false, true, false, false);
                }
				break;
			case RunMode.kartridge:
                levelsCompleted = PlayerProgress.GetTutorialLevelsCompleted();
                if (levelsCompleted >= gameSys.m_tutorialLevels.Count)
				{
					gameSys.LoadLevel(gameSys.m_worldMapLevel.m_id, false, true, false, false);
                }
                else
                {
                    gameSys.LoadLevel(gameSys.m_tutorialLevels[levelsCompleted], false, true, false, false);
                }
				break;
			// Debug runs start at the configured default startup level.
			case RunMode.debug:
                gameSys.LoadLevel(gameSys.m_defaultStartupLevel.m_id, false, true, false, false);
                break;
        }
    }

    public void SettingsButtonClicked()
    {
        UISystem.Get().m_settingsPanel.ToggleVisible();
    }

    public void DownloadButtonClicked()
    {
        StartCoroutine(UpdatePatcherAndGame());
    }

    public IEnumerator UpdatePatcherAndGame()
    {
        GameSystem gameSys = GameSystem.Get();
        DataQuerySystem querySystem = DataQuerySystem.Get();
        m_playButton.SetEnabled(false);
        m_updateAvailablePanel.SetVisible(false);
        // Play stays disabled through the whole update unless an error path turns it back on.
        if (m_patcherNeedsUpdate)
        {
            m_downloadPanel.SetVisible(true);
            m_currentDownload = null;
            m_downloadProgress.SetCurrentValue(0.0f);
            m_downloadProgress.SetVisible(true);
            m_statusLabel.SetTextFromGamestringPath(m_downloadString);
            m_buildDownloadComplete = false;
            querySystem.DownloadBuild(GameConstants.C_BUILD_ZIP_FILE);
            // Polls every 0.05 seconds until BuildDownloadComplete sets the flag, updating the
            // progress bar from whatever WWW handle has been supplied.
            while (!m_buildDownloadComplete)
            {
                // A plain reference check, since no handle may have been supplied yet.
                if ((object)m_currentDownload != null)
                {
                    // A finished download carrying an error shows it, re-enables Play and ends the
                    // coroutine before any file is touched.
                    if (m_currentDownload.isDone && m_currentDownload.error != null)
                    {
                        m_errorLabel.SetText(m_currentDownload.error + "\n" + GameStrings.String(m_errorString));
                        m_errorLabel.SetVisible(true);
                        m_playButton.SetEnabled(true);
                        yield break;
                    }
                    m_downloadProgress.SetCurrentValue(m_currentDownload.progress);
                }
                yield return new WaitForSeconds(0.05f);
            }
            m_downloadProgress.SetVisible(false);
            m_statusLabel.SetTextFromGamestringPath(m_extractString);
            // The archive in the temp folder is extracted into its extract subfolder, overwriting
            // files left from earlier runs.
            using (ZipFile zip = ZipFile.Read(GameConstants.C_TEMP_DIR + GameConstants.C_BUILD_ZIP_FILE))
                zip.ExtractAll(GameConstants.C_TEMP_DIR + GameConstants.C_EXTRACT_DIR, ExtractExistingFileAction.OverwriteSilently);
            m_statusLabel.SetTextFromGamestringPath(m_deleteString);
            // The old patcher executable and its data folder are removed, picking the release or
            // debug names by build type.
            if (gameSys.m_debugOrRelease == DebugOrRelease.release)
            {
                if (File.Exists(GameConstants.C_PATCHER_EXE_FILE_WIN))
                    File.Delete(GameConstants.C_PATCHER_EXE_FILE_WIN);
            }
            else if (gameSys.m_debugOrRelease == DebugOrRelease.debug)
            {
                if (File.Exists(GameConstants.C_PATCHER_DEBUG_EXE_FILE_WIN))
                    File.Delete(GameConstants.C_PATCHER_DEBUG_EXE_FILE_WIN);
            }
            if (gameSys.m_debugOrRelease == DebugOrRelease.release)
            {
                if (Directory.Exists(GameConstants.C_PATCHER_DATA_DIR_WIN))
                    Directory.Delete(GameConstants.C_PATCHER_DATA_DIR_WIN, true);
            }
            else if (gameSys.m_debugOrRelease == DebugOrRelease.debug)
            {
                if (Directory.Exists(GameConstants.C_PATCHER_DEBUG_DATA_DIR_WIN))
                    Directory.Delete(GameConstants.C_PATCHER_DEBUG_DATA_DIR_WIN, true);
            }
            m_statusLabel.SetTextFromGamestringPath(m_copyString);
            // The extracted tree is copied with Util.DirectoryCopy, then the temp folder is
            // deleted.
            Util.DirectoryCopy(GameConstants.C_TEMP_DIR + GameConstants.C_EXTRACT_DIR, "", true);
            m_statusLabel.SetTextFromGamestringPath(m_cleanupString);
            Directory.Delete(GameConstants.C_TEMP_DIR, true);
            m_statusLabel.SetTextFromGamestringPath(m_doneString);

            // Recording the build ID stops Start from offering the same patcher update again.
            gameSys.m_gameSettings.m_lastReleasePatcherDownloadedInt = gameSys.m_latestPatcherBuildID; // Update the last patcher build date
            gameSys.WriteGameSettingsToDisk();
            yield return new WaitForSeconds(0.125f);
        }
        // An outdated game starts the patcher process and quits the game.
        if (m_gameNeedsUpdate)
        {
            Process proc = new Process();
            if (gameSys.m_debugOrRelease == DebugOrRelease.release)
                proc.StartInfo.FileName = GameConstants.C_PATCHER_EXE_FILE_WIN;
            else if (gameSys.m_debugOrRelease == DebugOrRelease.debug)
                proc.StartInfo.FileName = GameConstants.C_PATCHER_DEBUG_EXE_FILE_WIN;
            proc.Start();
            Application.Quit();
        }
        else
        {
            // With only a patcher update done, the panel closes and Play becomes available again.
            m_downloadPanel.SetVisible(false);
            m_playButton.SetEnabled(true);
        }
    }

    /// <summary>
    /// Ends the polling loop in UpdatePatcherAndGame, which then extracts the archive.
    /// </summary>
    public void BuildDownloadComplete()
    {
        m_buildDownloadComplete = true;
    }

    public void BuildDownloadFailed()
    {
        // Ends the wait for the download, and Play can be used again.
        StopAllCoroutines();
        // Also hides the progress bar and shows the failure text; StopAllCoroutines stops every
        // coroutine on this component, not just the download.
        m_playButton.SetEnabled(true);
        m_downloadProgress.SetVisible(false);
        m_statusLabel.SetTextFromGamestringPath(m_downloadFailString);
        m_errorLabel.SetTextFromGamestringPath(m_errorString);
        m_errorLabel.SetVisible(true);
    }

    /// <summary>
    /// Gives the polling loop a handle for progress and error reporting.
    /// </summary>
    public void SetCurrentDownload(WWW www)
    {
        m_currentDownload = www;
    }
}
