/*
 * Debug list for picking a saved game and loading or replaying its stored states: choosing an
 * entry loads the save and sizes the day slider, and the load buttons map the slider day to a day
 * or night state index before loading it and closing the debug menus.
 */
using ProtoClasses;
using UnityEngine;

public class SaveList : UIList
{
	public UISlider m_slider;

	public UILabel m_dayCountLabel;

	public UILabel m_timeLabel;

	public UICheckbox m_playbackAbilsCheckbox;

	private SaveGameProto m_currentSave;

	public override void ListButtonClicked(string buttonText)
	{
		base.ListButtonClicked(buttonText);
		m_currentSave = GameSystem.Get().LoadSaveGame(GameConstants.C_SAVE_DIR, buttonText, true);
		int num = 0;
		for (int i = 0; i < m_currentSave.m_gameStates.Count; i++)
		{
			// The slider maximum is the highest m_currentDay among the states, so states for days
			// 1, 2, 2 and 3 give 3.
			num = Mathf.Max(num, m_currentSave.m_gameStates[i].m_currentDay);
		}
		m_slider.SetMaxValue(num);
		m_slider.SetCurrentValue(1);
		UpdateStateUI();
	}

	private void LoadGameState(int index)
	{
		GameSystem.Get().LoadState(m_currentSave, index, m_playbackAbilsCheckbox.GetChecked());
	}

	public void LoadDayButtonClicked()
	{
		int currentValue = m_slider.GetCurrentValue();
		// A negative index means no matching state; it is only logged and the menus stay open.
		int num = Util.StateIndexForSpecificState(m_currentSave, currentValue, isDay: true);
		if (num < 0)
		{
			Debug.Log("No day state found for that day index.");
		}
		else
		{
			LoadGameState(num);
			UISystem.Get().ToggleDebugMenus();
		}
	}

	public void LoadNightButtonClicked()
	{
		int currentValue = m_slider.GetCurrentValue();
		int num = Util.StateIndexForSpecificState(m_currentSave, currentValue, isDay: false);
		if (num < 0)
		{
			Debug.Log("No night state found for that day index.");
		}
		else
		{
			LoadGameState(num);
			UISystem.Get().ToggleDebugMenus();
		}
	}

	public void PlaybackAllButtonClicked()
	{
		GameSystem.Get().StartPlaybackNightsCoroutine(m_currentSave);
		UISystem.Get().ToggleDebugMenus();
	}

	public void UpdateStateUI()
	{
		int currentValue = m_slider.GetCurrentValue();
		int num = Util.StateIndexForSpecificState(m_currentSave, currentValue, isDay: true);
		GameStateProto gameStateProto = m_currentSave.m_gameStates[num];
		// The label shows the slider day over the maximum, such as 2/3, followed by the elapsed
		// time of that day's state.
		m_dayCountLabel.SetText(currentValue + "/" + m_slider.GetMaxValue());
		m_timeLabel.SetText(Util.FormatTimestamp(gameStateProto.m_timeElapsed));
	}
}
