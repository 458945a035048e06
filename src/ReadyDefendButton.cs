/*
 * Controls the button that advances the game to the next day or night; while it is hovered and
 * enabled, the resources panel's eggbirds play their notice-me animation.
 */
using ProtoClasses;
using UnityEngine;

public class ReadyDefendButton : UIButton
{
	public string m_mustPlaceCakeString;

	public string m_waitForCakeRepairString;

	public override void MouseEnter()
	{
		base.MouseEnter();
		if (IsEnabled())
		{
			UISystem.Get().m_resourcesPanel.StartNoticeMeEyes();
		}
	}

	public override void MouseExit()
	{
		base.MouseExit();
		UISystem.Get().m_resourcesPanel.StopNoticeMeEyes();
	}

	public void ReadyButtonClick()
	{
		// Clicks are ignored unless the animator is in the Day or ReadyGlow state, so presses
		// during a transition do nothing.
		if (!AnimationSystem.IsAnimatorInState(m_animator, AnimStates.Day) && !AnimationSystem.IsAnimatorInState(m_animator, AnimStates.ReadyGlow))
		{
			return;
		}
		UISystem.Get().m_resourcesPanel.HideSpiceTutorial2();
		GameSystem.Get().AdvanceToNextDayOrNight();
	}

	public void ReadyButtonSetEnabled(bool enabled)
	{
		bool flag = (bool)UnitSystem.Get().m_cakeUnit;
		bool cakeRetrievalComplete = Level.Get().m_cakeRetrievalComplete;
		SetEnabled(enabled && flag && cakeRetrievalComplete);
		// Checks run in order: a missing cake shows the placement string, otherwise an unfinished
		// retrieval shows the repair string, otherwise the tooltip is cleared.
		if (!flag)
		{
			SetTooltipTextFromGamestringPath(m_mustPlaceCakeString);
		}
		else if (!cakeRetrievalComplete)
		{
			SetTooltipTextFromGamestringPath(m_waitForCakeRepairString);
		}
		else
		{
			SetTooltipText("");
		}
	}

	public void StartFlashingReadyButton()
	{
		AnimationSystem.SetParamBool(m_animator, AnimParams.readyGlow, boolVal: true);
	}

	public void StopFlashingReadyButton()
	{
		AnimationSystem.SetParamBool(m_animator, AnimParams.readyGlow, boolVal: false);
	}

	public void TransitionToDay()
	{
		// Clearing the opposite flag first keeps both transition flags from being true at once.
		AnimationSystem.SetParamBool(m_animator, AnimParams.transitionToNight, boolVal: false);
		AnimationSystem.SetParamBool(m_animator, AnimParams.transitionToDay, boolVal: true);
	}

	public void TransitionToNight()
	{
		AnimationSystem.SetParamBool(m_animator, AnimParams.transitionToDay, boolVal: false);
		AnimationSystem.SetParamBool(m_animator, AnimParams.transitionToNight, boolVal: true);
	}
}
