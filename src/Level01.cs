/*
 * Runs the first level's tutorial as a stage counter that Think advances once per condition met.
 * Initialize starts a short timer that moves the stage from -1 to 0. From there Think waits for
 * the cake to be placed, then for a worker to be assigned to a harvestable structure, then for the
 * end of day 4, then for a powered-up strawberry. ExecuteTutorialStep shows or hides the tutorial
 * panel and the wheat arrows for each new stage. Once the level has been won outside event demo
 * mode, the whole script stays idle.
 */
using UnityEngine;
using System.Collections.Generic;
using ProtoClasses;

public class Level01 : MonoBehaviour, ILevelScript
{
	/// <summary>
	/// Cleared only by Initialize; every other entry point checks it first and returns.
	/// </summary>
	bool m_scriptEnabled = true;

	/// <summary>
	/// Stage numbers: -1 before the timer fires, 0 waiting for the cake, 3 showing the harvest
	/// hint, 4 waiting for night of day 4, 5 showing the strawberry hint, 6 finished. Stages 1 and
	/// 2 are passed straight through by ExecuteTutorialStep.
	/// </summary>
	int m_tutorialStage;
	public GameObject m_wheatArrow;
	TutorialPanel m_tutorialPanel;
	bool m_timerActive;
	float m_timerTriggerTime;
	UIImage m_wheatStashArrowUI;
	

	public void Initialize()
	{
		UISystem uiSystem = UISystem.Get();
		GameSystem gameSystem = GameSystem.Get();

		// When this returns early, m_tutorialPanel stays null, and Cleanup's guard keeps it from
		// being used.
		if(PlayerProgress.GetVictoryLevelForLevel(gameSystem.m_activeLevelID) > 0 && gameSystem.m_runMode != RunMode.eventDemo)
		{
			m_scriptEnabled = false;
			return;
		}
		m_tutorialPanel = uiSystem.m_tutorialPanel;
		m_wheatStashArrowUI = uiSystem.m_tutorialGraphicsPanel.m_flourStashArrow;

		// The timer moves the stage to 0 after 0.25 seconds. ExecuteTutorialStep has no case for
		// 0, so nothing is shown yet.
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

		// If the cake is removed while the harvest hint is up, the tutorial drops back to stage 0
		// and hides everything. Placing the cake again then replays the hint.
		if(m_tutorialStage > 0 && m_tutorialStage < 4 && unitSystem.m_cakeUnit == null)
		{
			m_tutorialStage = 0;
			m_tutorialPanel.SetVisible(false);
			m_wheatStashArrowUI.SetVisible(false);
			m_wheatArrow.SetActive(false);
		}

		// This also catches stages -1 and 0. Forcing the stage to 3 and advancing it lands on 4,
		// which hides the panel and arrows. Case 4 below then waits for day 4.
		if(m_tutorialStage < 4 && gameSystem.m_isDay == false)//if the player got ready to go early, skip to 4
		{
			m_tutorialStage = 3;
			AdvanceTutorialStep();
		}

		switch(m_tutorialStage)
		{
			//place cake
		case 0:
			if(player.m_placementMode == PlacementMode.none && unitSystem.m_cakeUnit != null && gameSystem.m_currentDay == 1)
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
			// Only the first m_workerCount slots of the active worker array are checked; empty
			// slots and unassigned workers are skipped.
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
		// If a powered-up strawberry already exists, this never advances, so the stage stays at 4
		// and the step 5 text is never shown.
		case 4: //wait until day 4 if they havven't already powered up a strawberry bush.  At bottom of day 4, we should advance if they haven't made a powered up strawberry yet.
			if(gameSystem.m_currentDay == 4 && gameSystem.m_isDay == false && PlayerHasPoweredUpStrawberry() == false)
			{
				AdvanceTutorialStep();
				return;
			}
			break;
		case 5:
			if(PlayerHasPoweredUpStrawberry())
			{
				AdvanceTutorialStep();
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
		m_wheatStashArrowUI.SetVisible(false);
	}

	public void SpecialMessage(string msg, object obj)
	{
		if(!m_scriptEnabled)
			return;

	}
	
	/// <summary>
	/// Sets a single trigger time; Think clears m_timerActive when it fires, so the timer only
	/// advances the stage once.
	/// </summary>
	void SetNextStepTimer(float time)
	{
		m_timerTriggerTime = Time.time + time;
		m_timerActive = true;
	}
	
	/// <summary>
	/// ExecuteTutorialStep can call back into this method, so one call may move the stage several
	/// steps. From 0, it runs on through 1 and 2 and stops at 3.
	/// </summary>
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
			AdvanceTutorialStep();
			break;
		case 2:
			AdvanceTutorialStep();
			break;
		case 3:
			m_tutorialPanel.SetTutorialText("Level01/Step" + m_tutorialStage.ToString(), false);
			m_tutorialPanel.SetMaxWidth(520f);
			m_tutorialPanel.SetAnchoredPosition(new Vector2(275, -105));
			m_tutorialPanel.SetVisible(true);
			m_wheatArrow.SetActive(true);
			m_wheatStashArrowUI.SetVisible(false);
			break;
		case 4: //first tutorial message dismissed, say nothing until a day or so into the level
			m_tutorialPanel.SetVisible(false);
			m_wheatStashArrowUI.SetVisible(false);
			m_wheatArrow.SetActive(false);
			break;
		case 5:
			m_tutorialPanel.SetTutorialText("Level01/Step" + m_tutorialStage.ToString(), false);
			m_tutorialPanel.SetMaxWidth(540);
			m_tutorialPanel.SetAnchoredPosition(new Vector2(506, 377));
			m_tutorialPanel.SetVisible(true);
			break;
		case 6: //final tutorial message was dismissed.  Turn off this message, feel free to say other stuff from this point on
			m_tutorialPanel.SetVisible(false);
			break;
		default:
			break;
		}
	}
	

	/// <summary>
	/// Scans the collected ability usage records and stops at the first one with a positive
	/// strawberryFired count. An empty list returns false.
	/// </summary>
	bool PlayerHasPoweredUpStrawberry()
	{
		bool playerHasPoweredUpStrawberry = false;
		List<AbilityUsageDataProto> abilityUsage = DataCollection.Get().abilityUsageData;
		for(int i = 0; i < abilityUsage.Count; i++)
		{
			if(abilityUsage[i].strawberryFired > 0)
			{
				playerHasPoweredUpStrawberry = true;
				break;
			}
		}
		return playerHasPoweredUpStrawberry;
	}
}
