/*
 * Runs a shortened version of the first level's harvest tutorial for the fifth level's demo. A
 * 0.25 second timer moves the stage from -1 to 0. Think then waits for the cake to be placed on
 * day 2. ExecuteTutorialStep passes through stages 1 and 2 to show the harvest text at stage 3 and
 * hides it at stage 4. Unlike Level01, it has no cake-removal reset and no strawberry stages, so
 * it goes idle after stage 4.
 */
using UnityEngine;

public class Level05Demo : MonoBehaviour, ILevelScript
{
	bool m_scriptEnabled = true;

	int m_tutorialStage;
	public GameObject m_wheatArrow;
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
		m_tutorialStage = -1;
		SetNextStepTimer(0.25f);
	}

	public void Think()
	{
		if(!m_scriptEnabled)
			return;
		GameSystem gameSystem = GameSystem.Get();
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


		// Stage 0 is left out here, so a night that begins before the cake is placed does not end
		// the tutorial. Setting 3 and advancing lands on 4, which hides the panel.
		if(m_tutorialStage > 0 && m_tutorialStage < 4 && gameSystem.m_isDay == false)//if the player got ready to go early, skip to 4
		{
			m_tutorialStage = 3;
			AdvanceTutorialStep();
		}

		switch(m_tutorialStage)
		{
			//place cake
		case 0:
			// Waits for day 2 rather than day 1. Any other day holds the tutorial at stage 0.
			if(player.m_placementMode == PlacementMode.none && unitSystem.m_cakeUnit != null && gameSystem.m_currentDay == 2)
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
		case 2:
			if(m_tutorialPanel.m_hasBeenClicked)
			{
				AdvanceTutorialStep();
				return;
			}
			break;
		case 3:// harvest
			for(int i = 0; i < Level.Get().m_workerCount; ++i)
			{
				WorkerUnit worker = player.m_activeWorkers[i];
				if(worker == null)
					continue;
				if(worker.m_structureAssignment == null)
					continue;
				if(worker.m_structureAssignment.m_harvestableComponent != null)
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
		// Stages 1 and 2 chain straight on to 3, so placing the cake shows the harvest text at
		// once.
		case 1:
			AdvanceTutorialStep();
			break;
		case 2:
			AdvanceTutorialStep();
			break;
		case 3:
			// Reuses the Level01 key, so this shows the same text as Level01's step 3, in a
			// different position.
			m_tutorialPanel.SetTutorialText("Level01/Step" + m_tutorialStage.ToString(), false);
			m_tutorialPanel.SetMaxWidth(520f);
			m_tutorialPanel.SetAnchoredPosition(new Vector2(740, -393));
			m_tutorialPanel.SetVisible(true);
			break;
		case 4: //first tutorial message dismissed, say nothing until a day or so into the level
			m_tutorialPanel.SetVisible(false);
			break;
		default:
			break;
		}
	}
}
