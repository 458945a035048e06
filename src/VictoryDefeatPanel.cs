/*
 * Shows the end-of-level result panel and sends its button clicks back to the game system.
 * ShowVictoryDefeatPanel first hides the tutorial panel and resets the endless button. It then
 * picks the visible buttons from the victory flag, the tutorial-level flag and the run mode. Last,
 * it plays the matching animation state and audio stinger, copies the cake sprite and sets the
 * label text. Each click handler makes one GameSystem call. DisableScoreAttackButton can disable
 * the endless button after the panel is shown, and the next ShowVictoryDefeatPanel call enables it
 * again.
 */
using UnityEngine;

public class VictoryDefeatPanel : UIControl
{
    public string m_victoryString;
    public string m_defeatString;

    public string m_endlessEnabledTooltip;
    public string m_endlessDisabledTooltip;

    public AudioData m_victoryStinger;
    public AudioData m_defeatStinger;

    public UIImage m_cakeImage;
    public UIImage m_cakeBandaidImage;

    public UILabel m_victoryDefeatLabel;

    public UIButton m_continueButton;
    public UIButton m_restartLevelButton;
    public UIButton m_playEndlessButton;
    public UIButton m_worldMapButton;

    public UIButton m_demoContinueButton;
    public UIButton m_demoRestartLevelButton;

    /// <summary>
    /// Buttons that a branch below does not set keep the visibility they had from the previous
    /// call. The demo buttons are hidden up front, and only the demo restart button can be shown
    /// again, on a defeat in event-demo mode.
    /// </summary>
    public void ShowVictoryDefeatPanel( bool victory)
    {
        GameSystem gs = GameSystem.Get();

        UISystem.Get().m_tutorialPanel.SetVisible(false);

        // always make sure end endless button is enabled
        // won't show if it can't be played
        m_playEndlessButton.SetEnabled(true);
        m_playEndlessButton.SetTooltipTextFromGamestringPath(m_endlessEnabledTooltip);

        SetVisible(true);

        m_demoContinueButton.SetVisible(false);
        m_demoRestartLevelButton.SetVisible(false);

        if (victory)
        {
            // Tutorial levels and stage demos offer only Continue, which leads to NextLevel, with
            // no world map or endless option.
            if (Level.Get().m_tutorialLevel || gs.m_runMode == RunMode.stageDemo)
            {
                m_continueButton.SetVisible(true);
                m_worldMapButton.SetVisible(false);
                m_playEndlessButton.SetVisible(false);
            }
            else if (gs.m_runMode == RunMode.eventDemo)
            {
                m_worldMapButton.SetVisible(false);

                // only show the play endless button if victory/defeat was on the last level of
                // the demo level list and the demo has score attack enabled
                if (gs.m_eventDemoScoreAttack &&
                    gs.m_demoLevels[gs.m_demoLevels.Count - 1] == gs.m_activeLevelID)
                {
                    m_continueButton.SetVisible(false);
                    m_playEndlessButton.SetVisible(true);
                }
                else
                {
                    m_continueButton.SetVisible(true);
                    m_playEndlessButton.SetVisible(false);
                }
               
            }
            else
            {
                // In regular play the player goes back to the map or starts endless instead of
                // continuing.
                m_continueButton.SetVisible(false);
                m_worldMapButton.SetVisible(true);
                m_playEndlessButton.SetVisible(true);
            }

       
            // Restart is offered only on defeat.
            m_restartLevelButton.SetVisible(false);

            AnimationSystem.SetState(m_animator, AnimStates.victory);
            AudioEngine.Play(m_victoryStinger);
        }
        else
        {
            m_continueButton.SetVisible(false);
            m_playEndlessButton.SetVisible(false);

            if (gs.m_runMode == RunMode.eventDemo)
            {
                // Event demos restart through the separate demo restart button and get no route to
                // the world map.
                m_demoRestartLevelButton.SetVisible(true);
                m_worldMapButton.SetVisible(false);
            }
            else
            {
                m_restartLevelButton.SetVisible(true);
                m_worldMapButton.SetVisible(true);
            }


            AnimationSystem.SetState(m_animator, AnimStates.defeat);
            AudioEngine.Play(m_defeatStinger);
        }

        // The cake unit's current sprite is placed in the panel's cake image.
        StructureUnit su = UnitSystem.Get().m_cakeUnit;

        m_cakeImage.SetImage(su.m_spriteRenderer.sprite);
        m_cakeImage.SetVisible(true);


        // The bandaid overlay shows only when the cake is at full HP and the stored victory level
        // is below C_MAX_VIC_LEVEL. For example, at full HP with m_victoryLevel already at the
        // maximum, the overlay is hidden.
        if (su.m_currentHP == su.m_maxHP && gs.m_victoryLevel < GameConstants.C_MAX_VIC_LEVEL)
        {
            m_cakeBandaidImage.SetVisible(true);
        }
        else
        {
            m_cakeBandaidImage.SetVisible(false);
        }


        if (victory)
        {
            m_victoryDefeatLabel.SetTextFromGamestringPath(m_victoryString);
        }
        else
        {
            m_victoryDefeatLabel.SetTextFromGamestringPath(m_defeatString);
        }
    }

    public void ContinueButtonClick()
    {
        GameSystem.Get().NextLevel();
    }

    public void ResetButtonClick()
    {
        GameSystem.Get().ResetLevel();
    }

    public void WorldMapButtonClick()
    {
        GameSystem.Get().LoadLevel(GameSystem.Get().m_worldMapLevel.m_id, false, true, false, false);
    }

    public void PlayEndlessButtonClick()
    {
        // The click is ignored while there is no play session data ID (-1).
        if (GameSystem.Get().m_playSessionDataID == -1)
        {
            return;
        }
        GameSystem.Get().StartEndlessChallenge();
    }

    /// <summary>
    /// Leaves the button visible but disabled and swaps in the disabled tooltip.
    /// ShowVictoryDefeatPanel restores the enabled state and tooltip.
    /// </summary>
    public void DisableScoreAttackButton()
    {
        m_playEndlessButton.SetEnabled(false);
        m_playEndlessButton.SetTooltipTextFromGamestringPath(m_endlessDisabledTooltip);
    }
   
}
