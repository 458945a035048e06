/*
 * Shows the in-game settings panel, pauses the game while it is open, and keeps the controls in
 * step with the live screen state, the stored settings and the audio mixer. OnControlShow fills
 * every control from system lists and stored values and decides which options and navigation
 * buttons appear, then pauses. Display changes are only staged in the intended fields until the
 * apply coroutine pushes them to Screen and QualitySettings. Audio and language changes are
 * written straight into the shared game settings and take effect at once. On hide, settings are
 * saved only if something changed, and the game unpauses once no pause panels remain open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SettingsPanel : UIControl
{
    public float m_mobileHeight;
	public string m_jumpQuitString;

    public UIDropdown m_resolutionsDropdown;
    public UILabel m_resolutionsLabel;
    public UIDropdown m_qualityDropdown;
    public UILabel m_qualityLabel;
    public UICheckbox m_fullscreenCheckbox;
    public UIButton m_applyButton;
    public UIDropdown m_languageDropdown;
    public UISlider m_fxVolumeSlider;
    public UICheckbox m_fxOnCheckbox;
    public UISlider m_musicVolumeSlider;
    public UICheckbox m_musicOnCheckbox;
    public UIButton m_restartLevelButton;
    public UIButton m_returnToMapButton;
    public UIButton m_debugButton;
    public UIButton m_resetDemoButton;
    public UIButton m_exitToDesktopButton;

    /// <summary>
    /// Set by every change handler and cleared at the end of OnControlShow; OnControlHide and
    /// QuitButtonClicked write settings to disk only while it is true.
    /// </summary>
    bool m_settingsChanged = false;
    /// <summary>
    /// False while OnControlShow loads stored values into the controls; the four audio handlers
    /// return early while it is false, so change events raised by that loading do not write back
    /// into the settings or the mixer.
    /// </summary>
    bool m_controlsEnabled = true;
    /// <summary>
    /// Cleared for the two frames ApplyButtonClickCoroutine waits after a display change;
    /// SetVisible ignores every call, show or hide, while it is false.
    /// </summary>
    bool m_canBeClosed = true;
    int m_resolutionIndex;
    int m_qualityIndex;

    /// <summary>
    /// Resolution picked in the dropdown but not yet applied; until a selection is made it keeps
    /// its default zero width, which ApplyButtonClickCoroutine reads as a request to change only
    /// the fullscreen mode.
    /// </summary>
    Resolution m_intendedResolution;
    List<Resolution> m_resolutions = new List<Resolution>();
    List<string> m_qualityLevels = new List<string>();
    bool m_intendedFullscreen = true;

    public override void OnControlShow()
    {
        GameSystem gameSys = GameSystem.Get();
        m_controlsEnabled = false;

        // Resolution, quality and fullscreen options are offered only off mobile and outside the
        // twitchDemo and jump run modes; otherwise the panel shrinks to m_mobileHeight and those
        // controls are hidden.
        if (GameSystem.GetPlatformType() != PlatformType.mobile && gameSys.m_runMode != RunMode.twitchDemo && gameSys.m_runMode != RunMode.jump)
        {
            m_resolutions = gameSys.ResolutionsList();
            m_resolutionIndex = 0;
            m_resolutionsDropdown.ClearList();
            List<string> resolutionOptions = new List<string>();
            for (int i = 0; i < m_resolutions.Count; i++)
            {
                resolutionOptions.Add(m_resolutions[i].width.ToString() + "x" + m_resolutions[i].height.ToString());
                // The dropdown starts on the entry matching the current screen size, or on entry 0
                // if none matches; with entries 1280x720 and 1920x1080 on a 1920x1080 screen,
                // index 1 is selected.
                if (m_resolutions[i].width == Screen.width)
                    if (m_resolutions[i].height == Screen.height)
                        m_resolutionIndex = i;
            }
            m_resolutionsDropdown.SetList(resolutionOptions);
            m_resolutionsDropdown.SelectItem(m_resolutionIndex);

            m_qualityLevels.Clear();
            for (int i = 0; i < QualitySettings.names.Length; i++)
            {
                // Each quality name is shown through its localized string under the "Quality/"
                // path, in the same order as QualitySettings.names, so a dropdown index is also a
                // quality level index.
                m_qualityLevels.Add(GameStrings.String("Quality/" + QualitySettings.names[i]));
            }
            // The selection comes from the stored settings rather than from the quality level
            // currently active in QualitySettings.
            m_qualityIndex = gameSys.m_gameSettings.m_qualityLevel;
            m_qualityDropdown.ClearList();
            m_qualityDropdown.SetList(m_qualityLevels);
            m_qualityDropdown.SelectItem(m_qualityIndex);
            m_exitToDesktopButton.SetVisible(true);
        }
        else // Resize the panel so that only the options that can be changed are shown for mobile
        {
            Vector2 size = GetSize();
            size.y = m_mobileHeight;
            SetSizeRaw(size);
            m_resolutionsDropdown.SetVisible(false);
            m_resolutionsLabel.SetVisible(false);
            m_qualityDropdown.SetVisible(false);
            m_qualityLabel.SetVisible(false);
            m_fullscreenCheckbox.SetVisible(false);
            m_applyButton.SetVisible(false);

            if (gameSys.m_runMode == RunMode.jump)
            {
                m_exitToDesktopButton.SetText(GameStrings.String(m_jumpQuitString));
                m_exitToDesktopButton.SetVisible(true);
            }
            else
                m_exitToDesktopButton.SetVisible(false);

        }

        // Reflects the actual screen state, while m_intendedFullscreen keeps whatever value was
        // last staged.
        m_fullscreenCheckbox.SetChecked(Screen.fullScreen);

        UpdateApplyButtonState();

        m_fxVolumeSlider.SetCurrentValue(gameSys.m_gameSettings.m_sfxVolume);
        m_fxOnCheckbox.SetChecked(gameSys.m_gameSettings.m_sfxOn);
        m_musicVolumeSlider.SetCurrentValue(gameSys.m_gameSettings.m_musicVolume);
        m_musicOnCheckbox.SetChecked(gameSys.m_gameSettings.m_musicOn);

        string currentLevelId = gameSys.m_activeLevelID;
        // The restart button is hidden on the world map and the splash screen.
        bool isMapOrSplash = currentLevelId == gameSys.m_worldMapLevel.m_id || currentLevelId == gameSys.m_splashScreenLevel.m_id;
        m_restartLevelButton.SetVisible(!isMapOrSplash);
        // The map button needs every tutorial level completed, no eventDemo run mode, and a level
        // that is neither the map nor the splash screen.
        if (gameSys.m_runMode != RunMode.eventDemo && PlayerProgress.GetTutorialLevelsCompleted() >= gameSys.m_tutorialLevels.Count && !isMapOrSplash)
            m_returnToMapButton.SetVisible(true);
        else
            m_returnToMapButton.SetVisible(false);

        m_debugButton.SetVisible(gameSys.m_debuggingEnabled);
        m_resetDemoButton.SetVisible(gameSys.m_runMode == RunMode.eventDemo && GameSystem.GetPlatformType() == PlatformType.mobile);
        // This runs after the branch above, so on mobile the quit button is hidden even in jump
        // mode, and eventDemo hides it on every platform.
        if (GameSystem.GetPlatformType() == PlatformType.mobile || gameSys.m_runMode == RunMode.eventDemo)
            m_exitToDesktopButton.SetVisible(false);


        // Language setup
        List<SupportedLanguages> supportedLanguages = GameStrings.Get().m_supportedLanguages;
        List<string> languageNames = new List<string>();
        int languageIndex = 0;
        for (int i = 0; i < supportedLanguages.Count; i++)
        {
            languageNames.Add(GameStrings.LanguageName(supportedLanguages[i]));
            // If the stored language is not in the supported list, the first entry stays selected.
            if (gameSys.m_gameSettings.m_language == (int)supportedLanguages[i])
                languageIndex = i;
        }
        m_languageDropdown.SetList(languageNames);
        m_languageDropdown.SelectItem(languageIndex);

        // Reset only after every control is filled, so flags raised by the setup calls above are
        // discarded and only later user edits count as changes.
        m_controlsEnabled = true;
        m_settingsChanged = false;
        gameSys.SetPaused(true);
    }

    public override void OnControlHide()
    {
        GameSystem gameSys = GameSystem.Get();
        // Settings are saved only when a change handler ran since the panel was shown.
        if (gameSys.m_gameSettings != null && m_settingsChanged)
            gameSys.WriteGameSettingsToDisk();

        // Another open pause panel keeps the game paused.
        if (UISystem.Get().AllPausePanelsClosed())
            gameSys.SetPaused(false);
    }

    /// <summary>
    /// Intercept call that will prevent it from closing when canBeClosed is false
    /// </summary>
    /// <param name="visible"></param>
    public override void SetVisible(bool visible)
    {
        // While an apply is settling, showing and hiding are both ignored.
        if (!m_canBeClosed)
            return;
        base.SetVisible(visible);
    }

    public void ResolutionsDropdownValueChanged()
    {
        m_settingsChanged = true;
        int resolutionIndex = m_resolutionsDropdown.CurrentSelectionIndex();
        m_resolutionIndex = resolutionIndex;
        // Dropdown indices line up with m_resolutions because the list strings were built from it
        // in the same order.
        m_intendedResolution = m_resolutions[resolutionIndex];
        UpdateApplyButtonState();
    }

    public void QualityDropdownValueChanged()
    {
        m_settingsChanged = true;
        m_qualityIndex = m_qualityDropdown.CurrentSelectionIndex();
        UpdateApplyButtonState();
    }

    public void FullscreenCheckboxValueChanged()
    {
        m_settingsChanged = true;
        m_intendedFullscreen = m_fullscreenCheckbox.GetChecked();
        UpdateApplyButtonState();
    }

    void UpdateApplyButtonState()
    {
        // The apply button is enabled when any staged value differs from the live state; for
        // example, a staged 1280x720 on a 1920x1080 screen enables it even if fullscreen and
        // quality already match.
        if (m_intendedFullscreen == Screen.fullScreen && m_intendedResolution.width == Screen.width && m_intendedResolution.height == Screen.height &&
            m_qualityIndex == GameSystem.Get().m_gameSettings.m_qualityLevel)
            m_applyButton.SetEnabled(false);
        else
            m_applyButton.SetEnabled(true);
    }

    public void ApplyButtonClick()
    {
        // On mobile the display options are hidden, so nothing is applied there.
        if (GameSystem.GetPlatformType() == PlatformType.mobile)
            return;

        StartCoroutine(ApplyButtonClickCoroutine());
    }

    public IEnumerator ApplyButtonClickCoroutine() // Moved to coroutine to wait for end of frame, so we don't have to modify constantly in OnScreenSizeTest
    {
        GameSystem gameSys = GameSystem.Get();

        // A zero width means no resolution was picked, so only the fullscreen flag is changed and
        // the current size is kept.
        if (m_intendedResolution.width != 0)
            Screen.SetResolution(m_intendedResolution.width, m_intendedResolution.height, m_intendedFullscreen);
        else
            Screen.fullScreen = m_intendedFullscreen;

        // Passing true to SetQualityLevel also applies the expensive quality changes.
        QualitySettings.SetQualityLevel(m_qualityIndex, true);

        m_applyButton.SetEnabled(false);

        // For the two frames after the screen change the panel cannot be closed or reopened by
        // SetVisible.
        m_canBeClosed = false;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        m_canBeClosed = true;

        // The main camera size is recalculated only when a level exists.
        Level level = Level.Get();
        if (level != null)
            level.m_mainCamera.UpdateCameraSize();

        // Ensure dropdown lists and indices are correct
        m_resolutions = gameSys.ResolutionsList();
        m_resolutionIndex = 0;
        m_resolutionsDropdown.ClearList();
        List<string> resolutionOptions = new List<string>();
        for (int i = 0; i < m_resolutions.Count; i++)
        {
            resolutionOptions.Add(m_resolutions[i].width.ToString() + "x" + m_resolutions[i].height.ToString());
            if (m_resolutions[i].width == Screen.width)
                if (m_resolutions[i].height == Screen.height)
                    m_resolutionIndex = i;
        }
        m_resolutionsDropdown.SetList(resolutionOptions);
        m_resolutionsDropdown.SelectItem(m_resolutionIndex);

        // The quality level is stored and written to disk here whether or not m_settingsChanged is
        // set.
        gameSys.m_gameSettings.m_qualityLevel = m_qualityIndex;
        gameSys.WriteGameSettingsToDisk();
    }

    public void FXOnCheckboxValueChanged()
    {
        if (!m_controlsEnabled)
            return;
        m_settingsChanged = true;
        // The on/off state is stored, and the mixer gets the stored volume in decibels when on, or
        // the level PercentToDB gives for zero when off.
        bool checkboxState = m_fxOnCheckbox.GetChecked();
        GameSystem.Get().m_gameSettings.m_sfxOn = checkboxState;

        float dbValue;
        if (checkboxState)
            dbValue = Util.PercentToDB(GameSystem.Get().m_gameSettings.m_sfxVolume);
        else
            dbValue = Util.PercentToDB(0.0f);
        AudioEngine.Get().m_masterMixer.SetFloat("PlayerFXVolumeSetting", dbValue);
    }

    public void FXVolumeSliderValueChanged()
    {
        if (!m_controlsEnabled)
            return;
        m_settingsChanged = true;
        // The slider value is stored even while the checkbox is off, so turning sound back on
        // restores the chosen volume.
        bool sliderIsActive = m_fxOnCheckbox.GetChecked();
        float newVolume = m_fxVolumeSlider.GetCurrentValueFloat();
        GameSystem.Get().m_gameSettings.m_sfxVolume = newVolume;

        float dbValue;
        if (sliderIsActive)
            dbValue = Util.PercentToDB(newVolume);
        else
            dbValue = Util.PercentToDB(0.0f);
        AudioEngine.Get().m_masterMixer.SetFloat("PlayerFXVolumeSetting", dbValue);
    }

    public void MusicOnCheckboxValueChanged()
    {
        if (!m_controlsEnabled)
            return;
        m_settingsChanged = true;
        // Music mirrors the effects handler above, using the music settings and the music mixer
        // parameter.
        bool checkboxState = m_musicOnCheckbox.GetChecked();
        GameSystem.Get().m_gameSettings.m_musicOn = checkboxState;

        float dbValue;
        if (checkboxState)
            dbValue = Util.PercentToDB(GameSystem.Get().m_gameSettings.m_musicVolume);
        else
            dbValue = Util.PercentToDB(0.0f);
        AudioEngine.Get().m_masterMixer.SetFloat("PlayerMusicVolumeSetting", dbValue);
    }

    public void MusicVolumeSliderValueChanged()
    {
        if (!m_controlsEnabled)
            return;
        m_settingsChanged = true;
        // As with effects, the music volume is kept while muted and sent to the mixer only when
        // the music checkbox is checked.
        bool sliderIsActive = m_musicOnCheckbox.GetChecked();
        float newVolume = m_musicVolumeSlider.GetCurrentValueFloat();
        GameSystem.Get().m_gameSettings.m_musicVolume = newVolume;
        
        float dbValue;
        if (sliderIsActive)
            dbValue = Util.PercentToDB(newVolume);
        else
            dbValue = Util.PercentToDB(0.0f);
        AudioEngine.Get().m_masterMixer.SetFloat("PlayerMusicVolumeSetting", dbValue);
    }

    public void RestartLevelButtonClick()
    {
        GameSystem gameSys = GameSystem.Get();
        gameSys.ResetLevel();
        SetVisible(false);
        // Unpauses directly, without checking for other open pause panels as OnControlHide does.
        gameSys.SetPaused(false);
    }

    public void ReturnToMapButtonClick()
    {
        GameSystem gameSys = GameSystem.Get();
        // A resume save is written before leaving the level for the world map.
        gameSys.WriteResumeSaveToDisk();
        gameSys.LoadLevel(gameSys.m_worldMapLevel.m_id, false, true, false, false);
        SetVisible(false);
        gameSys.SetPaused(false);
    }

    public void QuitButtonClicked()
    {
        GameSystem gameSys = GameSystem.Get();
        if (gameSys.m_gameSettings != null && m_settingsChanged)
            gameSys.WriteGameSettingsToDisk();

		// The jump run mode exits through its plugin and never reaches Application.Quit.
		if (gameSys.m_runMode == RunMode.jump)
		{
			gameSys.m_jumpPlugin.Exit();
			return;
		}

        // On mobile quitting stops after the settings save.
        if (GameSystem.GetPlatformType() == PlatformType.mobile)
            return;
        Application.Quit();
    }

    public void DebugButtonClick()
    {
        UISystem uiSystem = UISystem.Get();
        uiSystem.ToggleDebugMenus();
    }

    public void ResetDemoButtonClick()
    {
        GameSystem gameSys = GameSystem.Get();
        gameSys.ResetDemo();
    }

    public void CreditsButtonClick()
    {
        UISystem.Get().m_creditsPanel.SetVisible(true);
    }

    public void LanguageDropdownChanged()
    {
        m_settingsChanged = true;
        // The dropdown was filled in the order of m_supportedLanguages, so its index selects the
        // matching language directly.
        SupportedLanguages selectedLanguage = GameStrings.Get().m_supportedLanguages[m_languageDropdown.CurrentSelectionIndex()];
        GameSystem.Get().m_gameSettings.m_language = (int)selectedLanguage;
        UISystem.Get().ChangeLanguage(selectedLanguage);
    }
}
