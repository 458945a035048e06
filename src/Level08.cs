/*
 * Shows one tutorial message for the eighth level after the cake is placed. The message is hidden
 * when the panel is clicked or when any worker takes the chop job. A 0.25 second timer moves the
 * stage from -1 to 0. Think then moves it to 1, which shows the text, and to 2, which hides it.
 * Initialize disables the script if the level has been won or the player has chopped before,
 * unless the game is in event demo mode.
 */
using UnityEngine;

public class Level08 : MonoBehaviour, ILevelScript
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

		// Either condition alone disables the script, but event demo mode keeps it running even
		// when both hold.
		if(PlayerProgress.GetVictoryLevelForLevel(gameSystem.m_activeLevelID) > 0 || PlayerProgress.GetHasChopped())
		{
			if(gameSystem.m_runMode != RunMode.eventDemo)
			{
				m_scriptEnabled = false;
				return;
			}
		}
		m_tutorialPanel = uiSystem.m_tutorialPanel;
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

			// Unlike the click check above, this scans the whole active worker array. Empty slots
			// are skipped by the truth test on each entry.
			for(int i = 0; i < player.m_activeWorkers.Length; ++i)
			{
				if(player.m_activeWorkers[i] && player.m_activeWorkers[i].m_job == WorkerJob.chop)
				{
					AdvanceTutorialStep();
					return;
				}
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
			// Stage 1 builds the key "Level08/Step1".
			m_tutorialPanel.SetTutorialText("Level08/Step" + m_tutorialStage.ToString(), true);
			m_tutorialPanel.SetMaxWidth(660);
			m_tutorialPanel.SetAnchoredPosition(new Vector2(485, 362));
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
