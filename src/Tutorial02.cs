/*
 * Runs a scripted tutorial level as a numbered stage machine that gates which controls and hints
 * the player sees. Initialize turns off cancel, abilities, books and several buttons, finds the
 * level's strawberry tower, caches the tutorial arrow images, then starts a half-second timer from
 * stage -1. Think is polled: it fires any pending timer, pauses the game before an enemy spawn in
 * stages 21 to 24, and checks the current stage's exit condition, such as a panel click, a
 * placement, a structure count or a day or night change. AdvanceTutorialStep increments the stage
 * and calls ExecuteTutorialStep to show that stage's text and hints. Cleanup restores what
 * Initialize and the stages switched off.
 */
using UnityEngine;
using System;

public class Tutorial02 : MonoBehaviour, ILevelScript
{
    /// <summary>
    /// Stage 11 advances once the wall count reported by StructureCount reaches this.
    /// </summary>
    const int                       C_WALL_PLACE_COUNT = 4;
    /// <summary>
    /// Stage 28 advances once StructureCount for the strawberry tower prefab reaches this.
    /// </summary>
    const int                       C_STRAWBERRY_PLACE_COUNT = 2;

    public TutorialPanel            m_tutorialPanelPrefab;
    public StructureUnit            m_strawberryTowerPrefab;
    public GameObject               m_cakePlacementSprite;
    public GameObject               m_wallPlacementSprite;
    public GameObject               m_strawberryHoverHintSprite;
    /// <summary>
    /// Initialize looks for a structure with a tower component on this cell. Stage 7 reads that
    /// tower's range indicator, so the level needs such a tower here.
    /// </summary>
    public GridCoords               m_strawberryTowerPosition;
    /// <summary>
    /// UpdateWallPlacementSprites hides the wall hint once any active structure occupies this cell.
    /// </summary>
    public GridCoords               m_wallPosition1;
    public GameObject               m_spawnArrow;
    public GameObject               m_pathArrows;
    public GameObject               m_strawberryArrow;

    /// <summary>
    /// Index into both switch statements; -1 means no step has run yet. The number is also appended
    /// to the text key, so renumbering a stage changes which text it shows.
    /// </summary>
    int                             m_tutorialStage;
    TutorialPanel                   m_tutorialPanel;
    /// <summary>
    /// A single one-shot timer: SetNextStepTimer overwrites any pending trigger, and Think clears
    /// the flag when it fires.
    /// </summary>
    bool                            m_timerActive;
    float                           m_timerTriggerTime;
    /// <summary>
    /// Stays null if Initialize finds no matching tower.
    /// </summary>
    StructureUnit                   m_strawberryTower;
    UIImage                         m_cakeArrowUI;
    UIImage                         m_wallArrowUI;
    UIImage                         m_strawberryArrowUI;
    UIImage                         m_incomingWavesArrowUI;

    public void Initialize()
    {
        UISystem            uiSystem = UISystem.Get();
        GameSystem          gameSystem = GameSystem.Get();
        UnitSystem          unitSystem = UnitSystem.Get();

        m_tutorialPanel = uiSystem.m_tutorialPanel;

        // These start off and are switched back on by later stages: the cake button at stage 2,
        // books at 10, the ready button at 15 and abilities at 19. Cleanup turns the rest back on.
        gameSystem.m_cancelCommandEnabled = false;
        gameSystem.m_abilitiesEnabled = false;

        uiSystem.m_buildingPanel.SetBooksEnabled(false);
        uiSystem.m_readyDefendButton.SetVisible(false);
        uiSystem.m_buildingPanel.SetCakeButtonVisible(false);
        uiSystem.m_timeRewinderButton.SetVisible(false);

        // When several structures match, the last one in the list is kept.
        for (int i = 0; i < unitSystem.m_activeStructureUnits.Count; i ++)
        {
            if (unitSystem.m_activeStructureUnits[i].m_gridPosition == m_strawberryTowerPosition && unitSystem.m_activeStructureUnits[i].m_towerComponent)
            {
                m_strawberryTower = unitSystem.m_activeStructureUnits[i];
            }
        }

        m_cakeArrowUI = uiSystem.m_tutorialGraphicsPanel.m_cakeArrow;
        m_wallArrowUI = uiSystem.m_tutorialGraphicsPanel.m_wallArrow;
        m_strawberryArrowUI = uiSystem.m_tutorialGraphicsPanel.m_strawberryArrow;
        m_incomingWavesArrowUI = uiSystem.m_tutorialGraphicsPanel.m_incomingWavesArrow;

        // Starting at -1 means the first timer tick advances to stage 0, so the first panel
        // appears about half a second after Initialize.
        m_tutorialStage = -1;

        SetNextStepTimer(0.5f);
    }

    public void Think()
    {
        GameSystem      gameSystem = GameSystem.Get();
        UnitSystem      unitSystem = UnitSystem.Get();
        Level           level = Level.Get();

        // Returns right after firing, so the new stage's exit condition is first checked on the
        // next Think call rather than in the same frame.
        if (m_timerActive && Time.time >= m_timerTriggerTime)
        {
            m_timerActive = false;
            AdvanceTutorialStep();
            return;
        }

        // Stage 21 skips straight to 22, so in practice this covers stages 22 to 24. When the
        // first spawn point's next spawn is under one second away, converted from game loops by
        // FixedPoint.GameLoopsToTime, the game pauses. The m_specialTutorialPause check stops it
        // being requested again each frame. Stage 25 releases the pause.
        if (m_tutorialStage >= 21 && m_tutorialStage <= 24 && !gameSystem.m_specialTutorialPause)
        {
            if (FixedPoint.GameLoopsToTime(level.m_spawnPoints[0].m_nextSpawnLoop - gameSystem.m_gameLoop) < 1)
            {
                gameSystem.SetTutorialPause(true);
            }
        }

        // Stages missing here, which are 6, 14, 16, 17, 18, 20, 21, 30 and 33, have no exit
        // condition. They either skip ahead inside ExecuteTutorialStep or wait for the timer.
        // Stage 33 ends the sequence.
        switch (m_tutorialStage)
        {
            case 0:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 1:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 2:
            {
                // Waits for the player to enter any placement mode after the cake button is shown.
                if (Player.Get().m_placementMode != PlacementMode.none)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 3:
            {
                // Placement mode returns to none either after the cake is placed or after
                // placement is cancelled. The cake unit's existence tells the two cases apart.
                if (Player.Get().m_placementMode == PlacementMode.none)
                {
                    if (unitSystem.m_cakeUnit != null)
                    {
                        AdvanceTutorialStep();
                    }
                    else
                    {
                        // Returns to stage 2 so the cake prompt, the flashing button and the arrow
                        // are shown again.
                        CakePlacementCanceled();
                    }
                }
            }
            break;

            case 4:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 5:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 7:
            {
                // Stage 6 pointed the arrow and hint at the tower. This waits until that tower's
                // range indicator becomes visible.
                if (m_strawberryTower.m_towerComponent.RangeIndicatorVisible())
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 8:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 9:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 10:
            {
                if (Player.Get().m_placementMode != PlacementMode.none)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 11:
            {
                // Checked only while no placement is in progress, so the hint sprite and wall
                // count are refreshed between placements.
                if (Player.Get().m_placementMode == PlacementMode.none)
                {
                    UpdateWallPlacementSprites();

                    if (unitSystem.StructureCount(unitSystem.m_wallUnit) >= C_WALL_PLACE_COUNT)
                    {
                        AdvanceTutorialStep();
                    }
                }
            }
            break;

            case 12:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 13:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 15:
            {
                // Stage 15 showed the ready button, and this waits for night to begin.
                if (!gameSystem.m_isDay)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 19:
            {
                // Waits for any ability to be cast after stage 19 enabled abilities and paused the
                // game.
                if (gameSystem.m_abilitiesBeingCast.Count > 0)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 22:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 23:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 24:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 25:
            {
                // Waits for the night to end and a new day to begin.
                if (gameSystem.m_isDay)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 26:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 27:
            {
                if (m_tutorialPanel.m_hasBeenClicked)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 28:
            {
                // Advances once StructureCount for the strawberry tower prefab reaches two.
                if (unitSystem.StructureCount(m_strawberryTowerPrefab) >= C_STRAWBERRY_PLACE_COUNT)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 29:
            {
                if (!gameSystem.m_isDay)
                {
                    AdvanceTutorialStep();
                }
            }
            break;

            case 31:
            {
                // Stage 30 hid the panel, so this normally takes the first branch when the player
                // has workers and moves to stage 32. Otherwise the increment makes the stage 32
                // and AdvanceTutorialStep makes it 33, which hides the panel and ends the
                // sequence. For example, with 0 workers the stage goes from 31 to 32 and then to
                // 33.
                if (Player.Get().m_resources.workers > 0 && !m_tutorialPanel.GetVisibleInHierarchy())
                {
                    AdvanceTutorialStep();
                }
                else
                {
                    m_tutorialStage ++;
                    AdvanceTutorialStep();
                }
            }
            break;

            case 32:
            {
                if (gameSystem.m_abilitiesBeingCast.Count > 0)
                {
                    AdvanceTutorialStep();
                }
            }
            break;
        }
    }

    public void FrameUpdate()
    {
    }

    public void TransitionToDay()
    {
        // On day 1 only, hides the spawn preview panel.
        if (GameSystem.Get().m_currentDay == 1)     UISystem.Get().m_spawnPreviewPanel.SetVisible(false);
    }

    public void Cleanup()
    {
        UISystem        uiSystem = UISystem.Get();
        GameSystem      gameSystem = GameSystem.Get();

        m_tutorialPanel.SetVisible(false);

        gameSystem.m_cancelCommandEnabled = true;
        gameSystem.m_abilitiesEnabled = true;

        uiSystem.m_buildingPanel.SetBooksEnabled(true);
        uiSystem.m_readyDefendButton.ReadyButtonSetEnabled(true);
        // In alpha run mode the time rewinder button stays hidden.
        if (gameSystem.m_runMode != RunMode.alpha)
        {
            uiSystem.m_timeRewinderButton.SetVisible(true);
        }
        // Stops every button flash any stage may have started, since Cleanup can run at any stage.
        uiSystem.m_buildingPanel.m_cakeButton.StopFlashing();
        uiSystem.m_buildingPanel.m_buildingButtons[0].StopFlashing();
        uiSystem.m_buildingPanel.m_buildingButtons[1].StopFlashing();

        m_cakeArrowUI.SetVisible(false);
        m_wallArrowUI.SetVisible(false);
        m_strawberryArrowUI.SetVisible(false);
        m_incomingWavesArrowUI.SetVisible(false);

        uiSystem.m_readyDefendButton.SetVisible(true);
    }

    public void SpecialMessage(String msg, System.Object obj)
    {
    }

    void SetNextStepTimer(float time)
    {
        // Based on Time.time, so Think fires the timer on its first call at or after that moment.
        m_timerTriggerTime = Time.time + time;
        m_timerActive = true;
    }

    void AdvanceTutorialStep()
    {
        m_tutorialStage ++;
        // Several stages call this again from inside ExecuteTutorialStep to skip themselves, so
        // one call can pass through several stages in a row. For example, stage 17 runs stages 18
        // and then 19.
        ExecuteTutorialStep();
    }

    void ExecuteTutorialStep()
    {
        UISystem        uiSystem = UISystem.Get();
        GameSystem      gameSystem = GameSystem.Get();
        UnitSystem      unitSystem = UnitSystem.Get();

        switch (m_tutorialStage)
        {
            case 0:
            {
                // The second argument is true exactly on the stages whose Think case waits for a
                // panel click, and false on those that wait on gameplay or a timer.
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(980);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(549.0f, 314.0f));
                m_tutorialPanel.SetVisible(true);
            }
            break;

            case 1:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(580);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(381.0f, -25.0f));
                m_tutorialPanel.SetVisible(true);
            }
            break;

            case 2:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), false);
                m_tutorialPanel.SetMaxWidth(320);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(136.0f, -283.0f));
                m_tutorialPanel.SetVisible(true);

                // Shows and flashes the cake button and its arrow. Stage 3 hides the arrow once
                // placement starts.
                uiSystem.m_buildingPanel.SetCakeButtonVisible(true);
                uiSystem.m_buildingPanel.m_cakeButton.StartFlashing();
                m_cakeArrowUI.SetVisible(true);
            }
            break;

            case 3:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), false);
                m_tutorialPanel.SetMaxWidth(485);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(680.0f, 287.0f));
                m_tutorialPanel.SetVisible(true);

                // Shows the cake placement hint. Stage 4 or CakePlacementCanceled turns it off.
                m_cakePlacementSprite.SetActive(true);
                m_cakeArrowUI.SetVisible(false);
            }
            break;

            case 4:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(920);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(549.0f, 325.0f));
                m_tutorialPanel.SetVisible(true);

                m_cakePlacementSprite.SetActive(false);
            }
            break;

            case 5:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(880);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(665.0f, -388.0f));
                m_tutorialPanel.SetVisible(true);

                m_spawnArrow.SetActive(true);
                m_pathArrows.SetActive(true);
            }
            break;

            case 6:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), false);
                m_tutorialPanel.SetMaxWidth(700);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(138.0f, 50.0f));
                m_tutorialPanel.SetVisible(true);

                // Swaps the spawn and path arrows for the strawberry arrow and hover hint. The
                // 1.72 second timer then moves to stage 7, where Think waits for the tower's range
                // indicator.
                m_strawberryHoverHintSprite.SetActive(true);
                m_spawnArrow.SetActive(false);
                m_pathArrows.SetActive(false);
                m_strawberryArrow.SetActive(true);

                SetNextStepTimer(1.72f);
            }
            break;

            case 7:
            {
                // no text just arrow to strawberry
            }
            break;

            case 8:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(700);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(412.0f, 31.0f));
                m_tutorialPanel.SetVisible(true);

                m_strawberryArrow.SetActive(false);
                m_strawberryHoverHintSprite.SetActive(false);
            }
            break;

            case 9:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(615);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(412.0f, 31.0f));
                m_tutorialPanel.SetVisible(true);
            }
            break;

            case 10:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), false);
                m_tutorialPanel.SetMaxWidth(705);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(187.0f, -270.0f));
                m_tutorialPanel.SetVisible(true);

                // Enables and shows the books and flashes building button 0 with an arrow. Think
                // stage 10 waits for placement to begin.
                uiSystem.m_buildingPanel.SetBooksEnabled(true);
                uiSystem.m_buildingPanel.SetBooksVisible(true);
                m_wallArrowUI.SetVisible(true);
                uiSystem.m_buildingPanel.m_buildingButtons[0].StartFlashing();
            }
            break;

            case 11:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), false);
                m_tutorialPanel.SetMaxWidth(985);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(532.0f, 0.0f));
                m_tutorialPanel.SetVisible(true);
                
                m_wallArrowUI.SetVisible(false);
                // Shows the wall hint. UpdateWallPlacementSprites may turn it off again once the
                // cell at m_wallPosition1 is occupied.
                m_wallPlacementSprite.SetActive(true);
            }
            break;

            case 12:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(850);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(460.0f, 312.0f));
                m_tutorialPanel.SetVisible(true);
                
                // Walls are done, so the flashing building button 0 and the hint are cleared.
                uiSystem.m_buildingPanel.m_buildingButtons[0].StopFlashing();
                m_wallPlacementSprite.SetActive(false);
            }
            break;

            case 13:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(775);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(460.0f, 312.0f));
                m_tutorialPanel.SetVisible(true);
            }
            break;

            // Has no text of its own and passes straight to stage 15.
            case 14:
            {
                // cut wall cancelled skip text
                AdvanceTutorialStep();
            }
            break;

            case 15:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), false);
                m_tutorialPanel.SetMaxWidth(800);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(792.0f, -257.0f));
                m_tutorialPanel.SetVisible(true);
                
                // Makes the ready button visible. Think stage 15 then waits for night.
                uiSystem.m_readyDefendButton.SetVisible(true);
            }
            break;

            case 16:
            {
                m_tutorialPanel.SetVisible(false);
                // Hides the panel during the first stretch of night. After 7.75 seconds the timer
                // runs stage 17, which skips to 19.
                SetNextStepTimer(7.75f);
            }
            break;

            // Has no text of its own and chains on to stage 18, which also skips.
            case 17:
            {
                // bat spawned msg skip
                AdvanceTutorialStep();
            }
            break;

            case 18:
            {
                // bat spell cast skip
                AdvanceTutorialStep();
            }
            break;

            case 19:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), false);
                m_tutorialPanel.SetMaxWidth(830);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(410.0f, 357.0f));
                m_tutorialPanel.SetVisible(true);

                // Abilities are enabled here, and each structure's UI is refreshed afterwards. The
                // game is then paused until Think sees an ability being cast.
                m_strawberryArrow.SetActive(true);

                gameSystem.m_abilitiesEnabled = true;

                for (int i = 0; i < unitSystem.m_activeStructureUnits.Count; i ++)
                {
                    unitSystem.m_activeStructureUnits[i].UpdateStructureUI();
                }

                gameSystem.SetTutorialPause(true);
            }
            break;

            case 20:
            {
                // Resumes the game after the cast and waits 3.2 seconds before the stage 21 skip
                // leads into the click-through texts of stages 22 to 24.
                gameSystem.SetTutorialPause(false);
                m_tutorialPanel.SetVisible(false);
                m_strawberryArrow.SetActive(false);
                SetNextStepTimer(3.2f);
            }
            break;

            // Has no text of its own and goes straight to stage 22. This is why the spawn pause
            // check effectively starts at 22.
            case 21:
            {
                // to strawberry ability causes move text skip
                AdvanceTutorialStep();
            }
            break;

            case 22:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(715);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(410.0f, 357.0f));
                m_tutorialPanel.SetVisible(true);
            }
            break;

            case 23:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(840);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(420.0f, 357.0f));
                m_tutorialPanel.SetVisible(true);
            }
            break;

            case 24:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(835);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(410.0f, 357.0f));
                m_tutorialPanel.SetVisible(true);
            }
            break;

            case 25:
            {
                // Releases the pause that Think may have set during stages 22 to 24. Think stage
                // 25 then waits for day.
                m_tutorialPanel.SetVisible(false);
                gameSystem.SetTutorialPause(false);
            }
            break;

            case 26:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(1200);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(676.0f, 219.0f));
                m_tutorialPanel.SetVisible(true);

                // Points at the incoming waves display and disables the ready button so night
                // can't start while waves are explained. Stage 29 enables it again.
                m_incomingWavesArrowUI.SetVisible(true);
                uiSystem.m_readyDefendButton.ReadyButtonSetEnabled(false);
            }
            break;

            case 27:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), true);
                m_tutorialPanel.SetMaxWidth(700);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(676.0f, 219.0f));
                m_tutorialPanel.SetVisible(true);
            }
            break;

            case 28:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), false);
                m_tutorialPanel.SetMaxWidth(620);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(350.0f, -284.0f));
                m_tutorialPanel.SetVisible(true);

                // Flashes building button 1 with its arrow until Think counts two strawberry
                // towers.
                uiSystem.m_buildingPanel.m_buildingButtons[1].StartFlashing();
                m_incomingWavesArrowUI.SetVisible(false);
                m_strawberryArrowUI.SetVisible(true);
            }
            break;

            case 29:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), false);
                m_tutorialPanel.SetMaxWidth(510);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(792.0f, -257.0f));
                m_tutorialPanel.SetVisible(true);

                uiSystem.m_buildingPanel.m_buildingButtons[1].StopFlashing();
                m_strawberryArrowUI.SetVisible(false);
                // Re-enables the ready button disabled at stage 26. Think stage 29 then waits for
                // night.
                uiSystem.m_readyDefendButton.ReadyButtonSetEnabled(true);
            }
            break;

            case 30:
            {
                m_tutorialPanel.SetVisible(false);
                // After 9 seconds of night the timer runs stage 31. That stage does nothing here,
                // and its Think case picks stage 32 or 33.
                SetNextStepTimer(9.0f);
            }
            break;

            case 31:
            {
            }
            break;

            case 32:
            {
                m_tutorialPanel.SetTutorialText("Tutorial02/Step" + m_tutorialStage.ToString(), false);
                m_tutorialPanel.SetMaxWidth(745.0f);
                m_tutorialPanel.SetAnchoredPosition(new Vector2(-17.0f, -349.0f));
                m_tutorialPanel.SetVisible(true);
            }
            break;

            case 33:
            {
                // Final stage. Think has no case for 33, so the tutorial stays here.
                m_tutorialPanel.SetVisible(false);
            }
            break;
        }
    }

    void CakePlacementCanceled()
    {
        m_cakePlacementSprite.SetActive(false);
        // Steps back one stage and re-runs it directly, without going through AdvanceTutorialStep.
        // From stage 3 this re-executes stage 2.
        m_tutorialStage --;
        ExecuteTutorialStep();
    }

    void UpdateWallPlacementSprites()
    {
        UnitSystem  unitSystem = UnitSystem.Get();

        // Turned on first and then off if any structure is found on m_wallPosition1, so the hint
        // reappears if that cell becomes empty again.
        m_wallPlacementSprite.SetActive(true);
        for (int i = 0; i < unitSystem.m_activeStructureUnits.Count; i ++)
        {
            if (unitSystem.m_activeStructureUnits[i].m_gridPosition == m_wallPosition1)
            {
                m_wallPlacementSprite.SetActive(false);
            }
        }
    }
}
