/*
 * Shows a single tutorial message for the fourth level once the cake has been placed, and hides it
 * when the panel is clicked. Initialize starts a 0.25 second timer that moves the stage from -1 to
 * 0. Think then moves it to 1, which shows the text, and to 2, which hides it. Nothing handles
 * stage 2 after that, so the script idles for the rest of the level.
 */
using UnityEngine;

public class Level04 : MonoBehaviour, ILevelScript
{
	bool m_scriptEnabled = true;

	int m_tutorialStage;
	TutorialPanel m_tutorialPanel;
	bool m_timerActive;
	float m_timerTriggerTime;

	public void Initialize()
	{
		UISystem uiSystem = UISystem.Get();
		GameSystem gameSystem = GameSystem.Get();

		if(PlayerProgress.GetVictoryLevelForLevel(gameSystem.m_activeLevelID) > 0 && gameSystem.m_runMode != RunMode.eventDemo)
		{
			m_scriptEnabled = false;
			return;
		}
		m_tutorialPanel = uiSystem.m_tutorialPanel;
		// Starting at -1 means the timer's advance lands on 0, which has no display case.
		m_tutorialStage = -1;
		SetNextStepTimer(0.25f);
	}

	public void Think()
	{
		if(!m_scriptEnabled)
			return;
		UnitSystem unitSystem = UnitSystem.Get();
		Player player = Player.Get();

		if(m_timerActive)
		{
			if(Time.time >= m_timerTriggerTime)
			{
				m_timerActive = false;
				AdvanceTutorialStep();
				return;
			}
		}

		switch(m_tutorialStage)
		{
			//place cake
		case 0:
			// Passes once no placement is in progress and a cake unit exists.
			if(player.m_placementMode == PlacementMode.none && unitSystem.m_cakeUnit != null)
			{
				AdvanceTutorialStep();
				return;
			}
			break;
		case 1:
			if(m_tutorialPanel.m_hasBeenClicked)
			{
				AdvanceTutorialStep();
				return;
			}			
			break;
		default:
			break;
		}
	}

	public void FrameUpdate()
	{
		if(!m_scriptEnabled)
			return;

	}

	public void TransitionToDay()
	{
		if(!m_scriptEnabled)
			return;

	}

	public void Cleanup()
	{
		if(!m_scriptEnabled)
			return;

		m_tutorialPanel.SetVisible(false);
	}

	public void SpecialMessage(string msg, object obj)
	{
		if(!m_scriptEnabled)
			return;

	}
	
	void SetNextStepTimer(float time)
	{
		m_timerTriggerTime = Time.time + time;
		m_timerActive = true;
	}
	
	void AdvanceTutorialStep()
	{
		m_tutorialStage++;
		ExecuteTutorialStep();
	}
	
	void ExecuteTutorialStep()
	{
		switch(m_tutorialStage)
		{
		case 1:
			// The key is built from the stage number, so stage 1 reads "Level04/Step1".
			m_tutorialPanel.SetTutorialText("Level04/Step" + m_tutorialStage.ToString(), true);
			m_tutorialPanel.SetMaxWidth(690);
			m_tutorialPanel.SetAnchoredPosition(new Vector2(685, 305));
			m_tutorialPanel.SetVisible(true);
			break;
		case 2:
			m_tutorialPanel.SetVisible(false);
			break;
		default:
			break;
		}
	}
}
