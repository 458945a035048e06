using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public enum CursorTypes { none, normal }

public class UISystem : UIControl
{
    //--Members---------------------------------------------------------
    private static UISystem m_instance;

    //the minimum distance that the player's finger must travel in order
    //to auto-confirm an ability. this is used to distinguish ability
    //confirmation via dragging from ability confirmation via tapping.
    public float m_minFingerMoveDistanceForAbilityConfirmOnSameTouch;

    public Canvas m_tooltipCanvas;

    public GameObject m_tooltipPrefab;

    public List<Canvas> m_canvases;

    //--Panels----------------------------------------------------------
    public UIImage m_hudBG;
    public UIButton m_almanacButton;
    public UIButton m_timeRewinderButton;
    public UIButton m_cancelPlacementButton;
    public ResourcesPanel m_resourcesPanel;
    public VictoryDefeatPanel m_victoryDefeatPanel;
    public UIImage m_victoryScreenFader;
    public EndlessModeOverPanel m_endlessModeOverPanel;
    public NewThingUnlockedPanel m_newThingUnlockedPanel;
    public SpawnPreviewPanel m_spawnPreviewPanel;
    public BuildingPanel m_buildingPanel;
    public AlmanacPanel m_almanacPanel;
    public LevelList m_levelSelectList;
    public SaveList m_saveSelectList;
    public UIButton m_settingsButton;
    public SettingsPanel m_settingsPanel;
    public DebugPanel m_debugPanel;
    public WaveEditorPanel m_waveEditorPanel;
    public TutorialPanel m_tutorialPanel;
    public BalanceTestEditorPanel m_balanceTestEditorPanel;
    public DebugOverlaysPanel m_debugOverlaysPanel;
    public DemoCompletePanel m_demoCompletePanel;
    public BugReportPanel m_bugReportPanel;
    public UIControl m_bugReportSubmissionCompletePanel;
    public TutoriralGraphicsPanel m_tutorialGraphicsPanel;
    public NewCreepPanel m_newCreepPanel;
    public BossBarPanel m_bossBarPanel;
    public ScorePanel m_scorePanel;
    public UIControl m_gameCompletePanel;
    public UIControl m_freeDemoCompletePanel;
    public UIImage m_screenFader;
    public ReadyDefendButton m_readyDefendButton;
    public PostLevelSurveyPanel m_postLevelSurveyPanel;
    public UILabel m_pausedLabel;
    public CreditsPanel m_creditsPanel;
    public ExternalLinkPanel m_externalLinkPanel;
    public SpeedToggleButton m_speedToggleButton;
    public AllWavesPanel m_allWavesPanel;
    public List<UIControl> m_pausePanels;

    //--Text & Font-----------------------------------------------------
    public TextKicker m_flourTextKicker;
    public TextKicker m_spiceTextKicker;
    public Font m_normalFont;
    public Font m_unicodeFont;

    //--Sound-----------------------------------------------------------
    public AudioData m_buttonClickSound;

    //--Event Demo------------------------------------------------------
    public float m_screenFadeTime = 0.25f;
    public CanvasScaler m_canvasScaler;
    public float m_scrollAmount = 30f;
    public List<CanvasScaler> m_canvasesToExpandInJump;
    public float m_altQQMaxDelay = 0.25f;

    //--Misc------------------------------------------------------------
    public GameObject m_radialMenuPrefab;
    public bool m_textKickersEnabled = true;
    public string m_timeRewinderDayTooltip;
    public string m_timeRewinderNightTooltip;
    public string m_jumpSettingsTooltip;


    private List<TextKicker> m_activeTextKickers = new List<TextKicker>();
    private List<TextKicker> m_deadTextKickers = new List<TextKicker>();
    private EventSystem eventSystem;
    public UIControl m_currentInputControl { get; private set; }

    //values for various 'click and drag' scenarios
    private StructureUnit m_lastHoverUnit;
    private UIEditBox m_inputEditBox;

    private long m_touchCount;
    private long m_touchIndexForLastAbilStart;

    private Vector2 m_touchPositionForLastUnitClicked;
    private Vector2 m_touchPositionForLastAbilStart;
    public bool m_buildingButtonClickDrag { get; private set; }
    public bool m_fadingScreen { get; private set; }

    public List<CursorData> m_cursorDataList;
    private UITooltip m_tooltip;
    private UIControl m_tooltipControl;
    private Color m_clearColor = new Color(1,1,1,0);

    private Dictionary<CursorTypes, CursorData> m_cursorData = new Dictionary<CursorTypes, CursorData>();
    private float m_fadeStartTime;

    private float m_lastAltQTime = 0f;

    //--Functions-------------------------------------------------------
    public static UISystem Get()
    {
        return m_instance;
    }

    protected override void Awake()
    {
        base.Awake();

        // The instance returned by Get is the most recent one to run Awake.
        m_instance = this;
        m_currentInputControl = null;
        m_buildingButtonClickDrag = false;
        m_fadingScreen = false;

        // The single tooltip instance lives under the tooltip canvas, and every control reuses it.
        GameObject go = (GameObject)Instantiate(m_tooltipPrefab);
        go.transform.SetParent(m_tooltipCanvas.transform, false);
        m_tooltip = go.GetComponent<UITooltip>();
        // If two entries share a cursor type, the later entry in the list replaces the earlier
        // one.
        for (int i = 0; i < m_cursorDataList.Count; i++)
        {
            CursorTypes type = m_cursorDataList[i].m_type;
            m_cursorData[type] = m_cursorDataList[i];
        }

        //make sure the UI Canvas children are active, so that instantiates in the editor will sort
        //of work like they expect, otherwise things we instantiate don't have their Awake() called.
        for (int i = 0; i < m_canvases.Count; i++)
            foreach(Transform t in m_canvases[i].transform)
                t.gameObject.SetActive(true);

        // The fader starts visible. In this class, only the fade-completion branch of FrameUpdate
        // hides it again.
        m_screenFader.SetVisible(true);
    }

    protected override void Start()
    {
        base.Start();

        eventSystem = EventSystem.current;
        //we use the event system to see if click/touch started on a UIControl and thus should NOT
        //be considered a potential tower placement. Unfortunately this system doesn't seem to be well exposed.
        //methods inspired from here:
        //https://answers.unity.com/questions/1119396/get-ui-element-on-screen.html
        //https://forum.unity.com/threads/canvasscaler-and-input-touch-position.265331/

        if (GameSystem.Get().m_runMode == RunMode.jump)
        {
            //change canvas to 'Scale With Screen Size' and 'Expand' because jump
            // is embedded in Electron and we need the game to continue to look
            //good and usable with this excessive screen aspect ratio.
            for (int i = 0; i < m_canvasesToExpandInJump.Count; i++)
                m_canvasesToExpandInJump[i].screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;

            //change the text in the settings tooltip
            m_settingsButton.SetTooltipTextFromGamestringPath(m_jumpSettingsTooltip);
        }
    }


    public void FrameUpdate()
    {
        //screen fade processing happen before anything else because we don't want any side
        //effects while the screen is fading
        if (m_fadingScreen)
        {
            // Unscaled time lets the fade finish even while game time is paused or slowed.
            if (Time.unscaledTime >= m_fadeStartTime + m_screenFadeTime)
            {
                m_fadingScreen = false;
                m_screenFader.SetColor(m_clearColor);
                m_screenFader.SetVisible(false);
            }
            else
            {
                // Blend from opaque white to fully clear over m_screenFadeTime. For example, with
                // 0.25s and 0.1s elapsed, ratio = 0.4 and alpha = 0.6.
                float ratio = (Time.unscaledTime - m_fadeStartTime) / m_screenFadeTime;
                m_screenFader.SetColor(Color.Lerp(Color.white, m_clearColor, ratio));
            }

            // Nothing else runs while the fade is in progress, so no panel updates or input are
            // processed until it ends.
            return;
        }

        //loading panel has to happen before other UI so pause debug checkbox works
        LoadingPanel.Get().FrameUpdate();

        //HUD panels
        m_buildingPanel.FrameUpdate();
        m_resourcesPanel.FrameUpdate();
        m_tutorialPanel.FrameUpdate();
        m_endlessModeOverPanel.FrameUpdate();
        m_newCreepPanel.FrameUpdate();

        RadialMenu rm = RadialMenu.Get();
        if (rm != null)
            rm.FrameUpdate();

        // The overlays panel only updates while visible in the hierarchy.
        if (m_debugOverlaysPanel.GetVisibleInHierarchy())
            m_debugOverlaysPanel.FrameUpdate();

        //update active text kickers
        for (int i = 0; i < m_activeTextKickers.Count; ++i)
            m_activeTextKickers[i].FrameUpdate();

        //remove dead text kickers.  We do this separately from the updates because
        //the text kickers list might change during updating, which can cause an exception
        for (int i = 0; i < m_deadTextKickers.Count; ++i)
            m_activeTextKickers.Remove(m_deadTextKickers[i]);

        m_deadTextKickers.Clear();

        // Pointer input stops while paused, except during the special tutorial pause.
        if ( !GameSystem.Get().GetPaused() || GameSystem.Get().m_specialTutorialPause )
            HandlePointerInput();
        // Hotkeys are suppressed while an edit box has focus. Tab is then used to move between
        // fields instead.
        if (!m_inputEditBox || !m_inputEditBox.m_inputField.isFocused)
            ProcessInputKeys();
        else
            HandleTabBetweenInputFields();

        ProcessMouseWheel();
    }


    public void TransitionToDay()
    {
        m_resourcesPanel.TransitionToDay();
        // Any drag-placement that started from a building button is dropped when day begins.
        m_buildingButtonClickDrag = false;

        //hide any range ind
        if (m_lastHoverUnit && m_lastHoverUnit.m_towerComponent)
            m_lastHoverUnit.m_towerComponent.ShowHideRangeIndicator(false);

        m_speedToggleButton.SetVisible(false);
        m_cancelPlacementButton.SetVisible(false);
    }

    public void TransitionToNight()
    {
        m_resourcesPanel.TransitionToNight();
        m_timeRewinderButton.SetEnabled(true);
        m_timeRewinderButton.SetTooltipTextFromGamestringPath(m_timeRewinderNightTooltip);

        m_buildingPanel.SetBuildingButtonsVisible(false);
        m_readyDefendButton.TransitionToNight();
        // The ready button is disabled as night starts.
        m_readyDefendButton.ReadyButtonSetEnabled(false);

        m_speedToggleButton.SetVisible(true);
    }


    public void ResetSystem()
    {
        //hide all panels
        m_victoryDefeatPanel.SetVisible(false);
        m_victoryScreenFader.SetVisible(false);
        m_endlessModeOverPanel.SetVisible(false);
        m_demoCompletePanel.SetVisible(false);
        for (int i = 0; i < m_pausePanels.Count; i++)
            m_pausePanels[i].SetVisible(false);

        m_almanacButton.SetVisible(true);

        eventSystem = EventSystem.current;

        // Every active kicker is killed before both lists are cleared, so none survive a reset.
        for (int i = 0; i < m_activeTextKickers.Count; ++i)
            m_activeTextKickers[i].Kill();

        m_activeTextKickers.Clear();
        m_deadTextKickers.Clear();

        // Resetting the counter also resets the same-touch comparison for ability confirmation.
        m_touchCount = 0;

        m_buildingButtonClickDrag = false;

        m_readyDefendButton.SetVisible(true);

        m_resourcesPanel.Reset();

        m_postLevelSurveyPanel.Reset();
        m_bossBarPanel.SetVisible(false);
        m_scorePanel.SetVisible(false);
        m_allWavesPanel.SetVisible(false);
    }


    public void AlmanacButtonClicked()
    {
        m_almanacPanel.ToggleVisible();
    }


    public void SettingsButtonClicked()
    {
        m_settingsPanel.ToggleVisible();
    }


    public void TimeRewinderButtonClicked()
    {
        GameSystem.Get().RewindToPreviousDay();
    }


    public void CancelPlacementButtonClicked()
    {
        if (GameSystem.Get().m_isDay)
        {
            Player.Get().PlacementCancel();
        }
        else
        {
            // At night, this button cancels ability targeting and deselects only on mobile. On
            // desktop it does nothing.
            if (GameSystem.GetPlatformType() == PlatformType.mobile)
            {
                Player.Get().AbilTargetCancel();
                UnitSelection.Get().ForceDeselect();
            }
        }
    }


    public bool AllPausePanelsClosed()
    {
        // This returns false as soon as any pause panel is visible in the hierarchy. An empty list
        // counts as all closed.
        for (int i=0; i<m_pausePanels.Count; i++)
        {
            if (m_pausePanels[i].GetVisibleInHierarchy())
                return false;
        }
        return true;
    }

    //--Private Functions-----------------------------------------------

    //handles mouse and touch inputs, both during and outside of the game.
    //this method EXCLUDES debug overlays, which use a different system.
    private void HandlePointerInput()
    {
        Player player = Player.Get();
        GameSystem gameSystem = GameSystem.Get();

        // While a control holds input through SetInputControl, all world mouse and touch handling
        // is skipped.
        if (m_currentInputControl != null)
            return;

        switch (GameSystem.GetPlatformType())
        {
            case PlatformType.desktop:
                if (Input.GetMouseButtonUp(0))
                {
                    //handle towers previously placed by dragging left mouse button
                    if (player.m_placementMode != PlacementMode.none)
                    {
                        // A release over UI still places the structure if a wall unit lies under
                        // the pointer.
                        if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() ||
                            GetUnitUnderScreenPosition(Layers.wall, Input.mousePosition) != null)
                        {
                            // Placement on release only happens for a drag that started from a
                            // building button. Otherwise placement waits for a click.
                            if (m_buildingButtonClickDrag)
                                player.PlacementExecute();
                        }
                    }

                    // The drag state is cleared on every left-button release, whether or not
                    // anything was placed.
                    m_buildingButtonClickDrag = false; //mouse button was released
                }
                else if (Input.GetMouseButtonDown(0))
                {
                    // A pending tutorial click-to-continue takes the click before placement,
                    // targeting or selection. This applies only when nothing is being placed.
                    if (m_tutorialPanel.GetVisibleInHierarchy()
                            && m_tutorialPanel.m_clickToContinueReady
                            && !m_tutorialPanel.m_hasBeenClicked
                            && player.m_placementMode == PlacementMode.none)
                    {
                        m_tutorialPanel.Click();
                    }
                    else if (m_resourcesPanel.GetVisibleInHierarchy()
                            && m_resourcesPanel.m_spiceTutorialPanel.GetVisibleInHierarchy()
                            && m_resourcesPanel.m_spiceTutorialPanel.m_clickToContinueReady
                            && !m_resourcesPanel.m_spiceTutorialPanel.m_hasBeenClicked
                            && player.m_placementMode == PlacementMode.none)
                    {
                        m_resourcesPanel.m_spiceTutorialPanel.Click();
                    }
                    else if (player.m_placementMode != PlacementMode.none)
                    {
                        player.PlacementExecute();
                    }
                    else if (player.m_abilTargetingMode == TargetTypes.point)
                    {
                        // On desktop, point, series-of-explosions and line targeting all confirm
                        // at the clicked world point.
                        player.AbilConfirmTargetPoint((FVector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
                    }
                    else if (player.m_abilTargetingMode == TargetTypes.structure)
                    {
                        Unit u = GetUnitUnderScreenPosition(Layers.structure, Input.mousePosition);

                        // A click on empty ground or on a non-structure passes null as the target.
                        if (u != null && u is StructureUnit)
                        {
                            player.AbilConfirmTargetStructure((StructureUnit)u);
                        }
                        else
                        {
                            player.AbilConfirmTargetStructure(null);
                        }
                    }
                    else if (player.m_abilTargetingMode == TargetTypes.seriesOfExplosions)
                    {
                        player.AbilConfirmTargetPoint((FVector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
                    }
                    else if (player.m_abilTargetingMode == TargetTypes.line)
                    {
                        player.AbilConfirmTargetPoint((FVector2)Camera.main.ScreenToWorldPoint(Input.mousePosition));
                    }
                    else
                    {
                        //we didn't handle this above, so it must be a regular click
                        Unit u = GetUnitUnderScreenPosition(Layers.playerClickable, Input.mousePosition);

                        if (u != null)
                        {
                            u.OnClick();
                            WorkerUnit worker = u.GetComponent<WorkerUnit>();
                            // Clicking a worker also clicks the structure it is assigned to.
                            if (worker && worker.m_structureAssignment)
                                worker.m_structureAssignment.OnClick();
                        }
                        else
                        {
                            UnitSelection.Get().SelectUnit(null);
                        }
                    }

                }
                else if (Input.GetMouseButtonDown(1))
                {
                    if (player.m_placementMode != PlacementMode.none)
                    {
                        player.PlacementCancel();
                    }
                    else if (player.m_abilTargetingMode != TargetTypes.none)
                    {
                        player.AbilTargetCancel();
                    }
                    else if (gameSystem.m_levelLoaded && Level.Get().m_testLevel)
                    {
                        //in Test Level mode, quick delete structures w/right-click
                        StructureUnit u = GetUnitUnderScreenPosition(Layers.allStructures, Input.mousePosition) as StructureUnit;
                        if (u)
                        {
                            //remove worker from tile if present
                            if (u.m_workerAssigned)
                                u.m_workerAssigned.Remove();

                            //remove structure
                            u.Remove();
                        }
                    }
                }
                else if (player.m_abilTargetingMode == TargetTypes.none &&
                        player.m_placementMode == PlacementMode.none &&
                        GetNumUIControlsUnderScreenPosition(Input.mousePosition) == 0)
                {
                    StructureUnit hoverUnit = GetUnitUnderScreenPosition(Layers.allStructures, Input.mousePosition) as StructureUnit;

                    if (!gameSystem.m_isDay)
                    {
                        if (m_lastHoverUnit)
                        {
                            //hide the 'attack range' indicator for structure we're hovering off of,
                            //which can be directly-on-structure tower or one mounted on a core
                            if ((hoverUnit != m_lastHoverUnit))
                            {
                                if (m_lastHoverUnit.m_towerComponent)
                                {
                                    m_lastHoverUnit.m_towerComponent.ShowHideRangeIndicator(false);
                                }
                                else if (m_lastHoverUnit.m_unitMountedOnThisStructure
                                            && m_lastHoverUnit.m_unitMountedOnThisStructure.m_towerComponent)
                                {
                                    m_lastHoverUnit.m_unitMountedOnThisStructure.m_towerComponent.
                                        ShowHideRangeIndicator(false);
                                }
                            }
                        }

                        if (hoverUnit)
                        {
                            //show the 'attack range' indicator for structure we're hovering over,
                            //which can be directly-on-structure tower or one mounted on a core
                            if (hoverUnit.m_towerComponent)
                            {
                                hoverUnit.m_towerComponent.ShowHideRangeIndicator(true);
                            }
                            else if (hoverUnit.m_unitMountedOnThisStructure
                                && hoverUnit.m_unitMountedOnThisStructure.m_towerComponent)
                            {
                                hoverUnit.m_unitMountedOnThisStructure.m_towerComponent.
                                    ShowHideRangeIndicator(true);
                            }
                        }
                    }

                    // During the day, hovering alone changes the selection. Moving off all
                    // structures selects null.
                    if (gameSystem.m_isDay)
                    {
                        UnitSelection.Get().SelectUnit(hoverUnit);
                    }

                    if (hoverUnit != m_lastHoverUnit)
                        m_lastHoverUnit = hoverUnit; //Note: can be null if hoverUnit == null
                }

                //mainly for jump panels that just lay on top of everything, clear selected building
                //if the user clicks at a non-game location
                else if (gameSystem.m_isDay && GetNumUIControlsUnderScreenPosition(Input.mousePosition) > 0)
                {
                    UnitSelection.Get().SelectUnit(null);
                }
                break;


            case PlatformType.mobile:

                if (Input.touchCount > 0)
                {
                    // Only the first touch is examined. Additional fingers are ignored for
                    // placement and targeting.
                    Touch touch = Input.GetTouch(0); //we only pay attention to the first touch

                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                            // The counter increases for every new first-finger touch. Ability
                            // confirmation compares it against the value saved at targeting start.
                            m_touchCount++;

                            if (m_tutorialPanel.GetVisibleInHierarchy()
                                    && m_tutorialPanel.m_clickToContinueReady
                                    && !m_tutorialPanel.m_hasBeenClicked
                                    && player.m_placementMode == PlacementMode.none)
                            {
                                m_tutorialPanel.Click();
                            }
                            else if (m_resourcesPanel.GetVisibleInHierarchy()
                                    && m_resourcesPanel.m_spiceTutorialPanel.GetVisibleInHierarchy()
                                    && m_resourcesPanel.m_spiceTutorialPanel.m_clickToContinueReady
                                    && !m_resourcesPanel.m_spiceTutorialPanel.m_hasBeenClicked
                                    && player.m_placementMode == PlacementMode.none)
                            {
                                m_resourcesPanel.m_spiceTutorialPanel.Click();
                            }
                            else if (player.m_placementMode == PlacementMode.none)
                            {
                                // Point, line and series targeting are not confirmed on
                                // touch-down. They are handled when the finger lifts.
                                if (player.m_abilTargetingMode == TargetTypes.structure)
                                {
                                    Unit u = GetUnitUnderScreenPosition(Layers.structure, touch.position);

                                    if (u != null && u is StructureUnit)
                                    {
                                        player.AbilConfirmTargetStructure((StructureUnit)u);
                                    }
                                    else
                                    {
                                        player.AbilConfirmTargetStructure(null);
                                    }
                                }
                                else if (player.m_abilTargetingMode == TargetTypes.none)
                                {
                                    Unit u = GetUnitUnderScreenPosition(Layers.playerClickable, touch.position);

                                    if (u != null)
                                    {
                                        //store this for line-drag abilities so we know where the 'starting'
                                        //point is and can thus prevent immediate execution when target type = point.
                                        m_touchPositionForLastUnitClicked = touch.position;

                                        u.OnClick();
                                        WorkerUnit worker = u.GetComponent<WorkerUnit>();
                                        if (worker && worker.m_structureAssignment)
                                            worker.m_structureAssignment.OnClick();
                                    }
                                    else
                                    {
                                        UnitSelection.Get().SelectUnit(null);
                                    }
                                }
                            }
                            break;

                        case TouchPhase.Ended:
                            // Placement is executed on lift, not on touch-down, so dragging the
                            // finger moves the ghost before committing.
                            if (player.m_placementMode != PlacementMode.none)
                            {
                                //unless we're over the HUD, execute placement
                                PointerEventData pointer = new PointerEventData(EventSystem.current);
                                pointer.position = touch.position;

                                List<RaycastResult> results = new List<RaycastResult>();
                                EventSystem.current.RaycastAll(pointer, results);

                                bool hitHud = false;
                                for (int i = 0; i < results.Count; ++i)
                                {
                                    GameObject go = results[i].gameObject;
                                    UIImage image = go.GetComponent<UIImage>();
                                    // Only the HUD background blocks placement on lift. Lifting
                                    // over any other UI element still places the structure.
                                    if (image && image == m_hudBG && go.activeInHierarchy)
                                    {
                                        hitHud = true;
                                        break;
                                    }
                                }

                                if (!hitHud)
                                    player.PlacementExecute();
                            }
                            else if (player.m_abilTargetingMode == TargetTypes.point)
                            {
                                // m_touchCount rises on every Began, and AbilTargetingStarted
                                // records its value. Equal counts therefore mean the finger that
                                // started targeting is still the one being lifted. That lift only
                                // confirms if it moved at least the minimum distance. For example,
                                // with a minimum of 50, a start at (100,100) and a lift at
                                // (130,140), the distance is exactly 50, so it confirms.
                                if (m_touchCount == m_touchIndexForLastAbilStart)
                                {
                                    //it's possible that the 'finger was lifted' portion of a touch is actually occurring
                                    //as the press-and-drag event for a line-drag ability, so we don't want to immediately
                                    //execute the ability since the drag may extend the movement of the projection lines.
                                    //the typical way they'll calculate this is to take the distance between where the user
                                    //originally clicked the line (at the unit click event) vs where they're currently touching.
                                    if (Vector2.Distance(touch.position, m_touchPositionForLastAbilStart) >=
                                            m_minFingerMoveDistanceForAbilityConfirmOnSameTouch)
                                    {
                                        // The confirm point is the lift position, not the start
                                        // position.
                                        player.AbilConfirmTargetPoint((FVector2)Camera.main.ScreenToWorldPoint(touch.position));
                                    }
                                }
                                else
                                {
                                    //predominant case, since the user will usually have to go through the next else (selecting)
                                    //before they can activate this confirm.
                                    player.AbilConfirmTargetPoint((FVector2)Camera.main.ScreenToWorldPoint(touch.position));
                                }
                            }
                            else if (player.m_abilTargetingMode == TargetTypes.seriesOfExplosions)
                            {
                                // Same touch-index and drag-distance rule as for point targeting.
                                if (m_touchCount == m_touchIndexForLastAbilStart)
                                {
                                    //it's possible that the 'finger was lifted' portion of a touch is actually occurring
                                    //as the press-and-drag event for a line-drag ability, so we don't want to immediately
                                    //execute the ability since the drag may extend the movement of the projection lines.
                                    //the typical way they'll calculate this is to take the distance between where the user
                                    //originally clicked the line (at the unit click event) vs where they're currently touching.
                                    if (Vector2.Distance(touch.position, m_touchPositionForLastAbilStart) >=
                                            m_minFingerMoveDistanceForAbilityConfirmOnSameTouch)
                                    {
                                        player.AbilConfirmTargetPoint((FVector2)Camera.main.ScreenToWorldPoint(touch.position));
                                    }
                                }
                                else
                                {
                                    //predominant case, since the user will usually have to go through the next else (selecting)
                                    //before they can activate this confirm.
                                    player.AbilConfirmTargetPoint((FVector2)Camera.main.ScreenToWorldPoint(touch.position));
                                }
                            }
                            else if (player.m_abilTargetingMode == TargetTypes.line)
                            {
                                // Same touch-index and drag-distance rule as for point targeting.
                                if (m_touchCount == m_touchIndexForLastAbilStart)
                                {
                                    //it's possible that the 'finger was lifted' portion of a touch is actually occurring
                                    //as the press-and-drag event for a line-drag ability, so we don't want to immediately
                                    //execute the ability since the drag may extend the movement of the projection lines.
                                    //the typical way they'll calculate this is to take the distance between where the user
                                    //originally clicked the line (at the unit click event) vs where they're currently touching.
                                    if (Vector2.Distance(touch.position, m_touchPositionForLastAbilStart) >=
                                            m_minFingerMoveDistanceForAbilityConfirmOnSameTouch)
                                    {
                                        player.AbilConfirmTargetPoint((FVector2)Camera.main.ScreenToWorldPoint(touch.position));
                                    }
                                }
                                else
                                {
                                    //predominant case, since the user will usually have to go through the next else (selecting)
                                    //before they can activate this confirm.
                                    player.AbilConfirmTargetPoint((FVector2)Camera.main.ScreenToWorldPoint(touch.position));
                                }
                            }
                            break;
                    }
                }

                break;
        }
    }


    //returns the number of active UIControls that run under the screen position.
    //see UnbuildableOverlay.LateUpdate() for a note about this system, which can include IUI as well.
    private int GetNumUIControlsUnderScreenPosition(Vector3 screenPosition)
    {
        if (!Camera.main)
            return 0;

        // A raycast through the UI event system finds every graphic under the position, including
        // ones that do not block.
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = screenPosition;

        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, results);

        List<UIControl> uis = new List<UIControl>();
        for (int i = 0; i < results.Count; i++)
        {
            UIControl uiControl = results[i].gameObject.GetComponent<UIControl>();
            // Only controls flagged to block world raycasts are counted. Other UI under the
            // pointer still allows world hover.
            if (uiControl && uiControl.m_blockWorldRaycasts)
                uis.Add(uiControl);
        }

        return uis.Count;
    }


    //tests click against all loaded level elements and returns the one that the user is hitting
    //**WARNING**: don't change this without testing it on the touch devices.  The order that works on desktop builds fails on Android.
    //Solves a problem where Unit-to-Unit collisions block a click from registering: specifically
    //because Unit select checks do a Physics2D.Linecast at zero length and don't register unless
    //the tested position is exactly within the connected Collider2d's bounds.
    //Note: this method returns null and should not be used to check against UI, which operates
    //      on a separate event system from level elements.
    private Unit GetUnitUnderScreenPosition(int layerMask, Vector3 screenPosition)
    {
        // With no main camera, nothing can be hit, and the result is null.
        if (!Camera.main)
            return null;

        // The z from ScreenToWorldPoint is dropped by the Vector2 casts below, so the test is
        // purely 2D.
        Vector3 screenCoordToWorld = Camera.main.ScreenToWorldPoint(screenPosition);

        //min and max are identical because we're testing a single point
        RaycastHit2D[] hits = Physics2D.LinecastAll((Vector2)screenCoordToWorld, (Vector2)screenCoordToWorld, layerMask);

        int hitCount = hits.Length;
        int aliveCount = 0;

        if (hitCount > 0)
        {
            int[] layers = new int[hitCount];
            float[] depths = new float[hitCount];
            int[] hitIndices = new int[hitCount];

            for (int i = 0; i < hitCount; ++i)
            {
                Transform point = hits[i].transform;

                //TEST: worker handling, which requires getting the worker's structure assignment
                //      in order to properly test against the correct grid position.
                Unit unit = point.GetComponent<Unit>();

                if (unit && unit.m_isAlive)
                {
                    WorkerUnit worker = unit.GetComponent<WorkerUnit>();
                    if (worker && worker.m_structureAssignment)
                    {
                        // A worker is ranked by its assigned structure's depth, so clicking a
                        // worker tests against that structure's grid position.
                        unit = worker.m_structureAssignment;
                    }

                    // Only live units are packed into slots 0..aliveCount-1. hitIndices maps each
                    // slot back to its entry in hits.
                    depths[aliveCount] = unit.transform.position.z;
                    layers[aliveCount] = point.gameObject.layer;
                    hitIndices[aliveCount] = i;

                    //TEST: reprioritize harvestable tiles with a slight depth penalty,
                    //     otherwise you can have walls that are destroyed not allow
                    //     placement and also have a wall placed because it's on top.
                    Harvestable harvestable = unit.GetComponent<Harvestable>();
                    if (harvestable && harvestable.m_state == HarvestableStates.workerAssigned)
                    {
                        StructureUnit su = unit as StructureUnit;
                        if (su && !Player.Get().ValidateGridClearForStructure(su.m_gridPosition, su))
                        {
                            // A harvestable whose grid cannot take its structure is ranked as a
                            // Wall with z lowered by 10. For example, z = 0 becomes -10, so it
                            // loses any same-layer tie to a wall at z > -10.
                            depths[aliveCount] -= 10;
                            layers[aliveCount] = LayerMask.NameToLayer("Wall");
                        }
                    }

                    aliveCount++;
                }
            }

            // Dead units alone under the pointer give no unit.
            if (aliveCount == 0)
            {
                return null;
            }

            //pick the hit with the highest layer, then the greatest depth
            int finalUnitIndex = 0;
            int finalHighestLayer = layers[finalUnitIndex];
            float finalHighestDepth = depths[finalUnitIndex];

            // The highest layer index wins. Within the same layer, the greatest z wins. The
            // comparisons are strict, so on an exact tie the earliest hit is kept.
            for (int i = 1; i < aliveCount; ++i)
            {
                if (layers[i] > finalHighestLayer)
                {
                    finalHighestLayer = layers[i];
                    finalHighestDepth = depths[i];
                    finalUnitIndex = i;
                }
                else if (layers[i] == finalHighestLayer && depths[i] > finalHighestDepth)
                {
                    finalHighestDepth = depths[i];
                    finalUnitIndex = i;
                }
            }

            // The result is the Unit on the originally hit transform. The worker-to-structure swap
            // above only affects the depth used for ranking, not which object is returned.
            return hits[hitIndices[finalUnitIndex]].transform.GetComponent<Unit>();
        }

        return null;
    }


    private void ProcessInputKeys()
    {
        GameSystem gameSystem = GameSystem.Get();
        Player player = Player.Get();

        //--Debug Keys----------------------------------------------

        if (gameSystem.m_debuggingEnabled)
        {
            if (Input.GetButtonDown("DebugMenu"))
            {
                ToggleDebugMenus();
            }
            if (Input.GetButtonDown("PreviewScreenshot")
                    && gameSystem.m_runMode != RunMode.eventDemo)  //don't allow toggle in demo mode
            {
                gameSystem.LevelPreviewScreenshot();
            }
            if (Input.GetButtonDown("TestScreenshot")
                    && gameSystem.m_runMode != RunMode.eventDemo
                    && gameSystem.m_testScreenshotEnabled)  //don't allow toggle in demo mode, or if disabled
            {
                gameSystem.TestScreenshot();
            }
            if (Input.GetButtonDown("ToggleUI")
                    && gameSystem.m_runMode != RunMode.eventDemo)
            {
                ToggleVisible();
            }
            if (Input.GetButtonDown("ToggleBalanceTestPanel")
                    && gameSystem.m_runMode != RunMode.eventDemo)
            {
                m_balanceTestEditorPanel.ToggleVisible();
            }
            if (Input.GetButtonDown("ToggleDebugOverlays")
                    && gameSystem.m_runMode != RunMode.eventDemo)
            {
                m_debugPanel.m_debugOverlaysCheckbox.ToggleChecked();
            }
            if (Input.GetButtonDown("ToggleEditorMode")
                    && gameSystem.m_runMode != RunMode.eventDemo)
            {
                m_waveEditorPanel.ToggleVisible();
            }
            if (Input.GetButtonDown("DebugStep")
                    && gameSystem.m_runMode != RunMode.eventDemo)
            {
                gameSystem.StepHotkeyPushed();
            }
            if (Input.GetButtonDown("Pause")
                    && gameSystem.m_runMode != RunMode.eventDemo)
            {
                gameSystem.ToggleDebugPause();
            }
        }

        if (Input.GetButtonDown("ToggleFPSCounter"))
        {
            m_debugOverlaysPanel.ToggleVisible();
        }

        //--Gameplay Keys-------------------------------------------

        //don't drop cake when editing waves
        if (Input.GetButtonDown("PlaceCake") && !m_waveEditorPanel.GetVisibleInHierarchy())
        {
            m_buildingPanel.m_cakeButton.BuildingButtonClick();
        }

        //allow button presses for building number if we're not in the wave editor
        if (!m_waveEditorPanel.GetVisibleInHierarchy())
        {
            string hotkeyPressed = "";
            // Input buttons are named "Building1" up to "BuildingN", where N is the number of
            // building buttons. Only the first one pressed this frame is used.
            for (int i = 1; i <= m_buildingPanel.m_buildingButtons.Count; i++)
            {
                string buttonName = "Building" + i.ToString();
                if (Input.GetButtonDown(buttonName))
                {
                    hotkeyPressed = i.ToString();
                    break;
                }
            }

            //find the active button that was pressed
            if (hotkeyPressed != "")
            {
                // The pressed number is matched against each button's m_hotkey string, not its
                // position. Hidden buttons never respond.
                for (int i = 0; i < m_buildingPanel.m_buildingButtons.Count; i++)
                {
                    if (m_buildingPanel.m_buildingButtons[i].GetVisibleInHierarchy()
                                 && m_buildingPanel.m_buildingButtons[i].m_hotkey == hotkeyPressed)
                    {
                        m_buildingPanel.m_buildingButtons[i].BuildingButtonClick();
                        break;
                    }
                }
            }
        }

        if (Input.GetButtonDown("Almanac"))
        {
            m_almanacPanel.ToggleVisible();
        }
        if (m_almanacPanel.m_previousPageButton.GetVisibleInHierarchy() && Input.GetButtonDown("Left"))
        {
            m_almanacPanel.PreviousPageButtonClicked();
        }
        if (m_almanacPanel.m_nextPageButton.GetVisibleInHierarchy() && Input.GetButtonDown("Right"))
        {
            m_almanacPanel.NextPageButtonClicked();
        }

        //used to close windows and to deselect towers
        //don't allow for jump sites
        //NOTE: If this changes, Home.js in JS needs a corresponding change for Escape!
        if (Input.GetButtonDown("Cancel") && gameSystem.m_runMode != RunMode.jump)
        {
            if (m_externalLinkPanel.GetVisibleInHierarchy())
            {
                //allow hide for demo mode, this will take the user to the next panel in the sequence
                m_externalLinkPanel.SetVisible(false);
            }
            else if (m_bugReportPanel.GetVisibleInHierarchy())
            {
                //allow hide for demo mode, this will take the user to the next panel in the sequence
                m_bugReportPanel.SetVisible(false);
            }
            else if (m_bugReportSubmissionCompletePanel.GetVisibleInHierarchy())
            {
                //allow hide for demo mode, this will take the user to the next panel in the sequence
                m_bugReportSubmissionCompletePanel.SetVisible(false);
            }
            else if (m_creditsPanel.GetVisibleInHierarchy()
                     && !m_creditsPanel.m_creditsExplorerPanel.GetVisibleInHierarchy())
            {
                //allow hide for demo mode, this will take the user to the next panel in the sequence
                m_creditsPanel.BackButtonClick();
            }
            else if (m_creditsPanel.GetVisibleInHierarchy())
            {
                //allow hide for demo mode, this will take the user to the next panel in the sequence
                m_creditsPanel.SetVisible(false);
            }
            else if (m_almanacPanel.GetVisibleInHierarchy())
            {
                //allow hide for demo mode, this will take the user to the next panel in the sequence
                m_almanacPanel.SetVisible(false);
            }
            else if (m_gameCompletePanel.GetVisibleInHierarchy()) //allow hide for demo mode
            {
                m_gameCompletePanel.SetVisible(false);
            }
            else if (player.m_abilTargetingMode != TargetTypes.none)
            {
                player.AbilTargetCancel();
            }
            else if (player.m_placementMode != PlacementMode.none)
            {
                player.PlacementCancel();
            }
            else if (WorldMapPanel.Get()
                     && WorldMapPanel.Get().m_mapNodePopupPanel.GetVisibleInHierarchy())
            {
                WorldMapPanel.Get().m_mapNodePopupPanel.SetVisible(false);
            }
            else //notably, this must be the last else in the chain
            {
                m_settingsPanel.ToggleVisible();
            }
        }

        //only followed when in demo mode
        if (gameSystem.m_runMode == RunMode.eventDemo
                && Input.GetKey("left ctrl")
                && Input.GetButtonDown("DemoReset"))
        {
            gameSystem.ResetDemo();
        }


        //quick-reset a level using Alt+Q+Q
        //used for balance testing when editor mode is no longer inside the game.
        //only enabled for a loaded level because this function calls this method
        //which functions during normal gameplay, when it's very easy to trigger
        //accidentally.
        if (gameSystem.m_levelLoaded
            && Input.GetKey("left alt")
            && Input.GetButtonDown("DemoReset"))
        {
            //for double-tap to work, the player must tap q-q within the max delay window
            if (Time.unscaledTime - m_lastAltQTime <= m_altQQMaxDelay)
            {
                gameSystem.WriteResumeSaveToDisk(); //overwrite save w/current progress
                // The level is reloaded by the world map level id, after the resume save has been
                // written.
                gameSystem.LoadLevel(gameSystem.m_worldMapLevel.m_id,
                                    false, true, false, false); //reset level, skip leaving debug menus, etc.
            }

            // The time is updated on every press. Each pair of presses within the window triggers
            // a reset.
            m_lastAltQTime = Time.unscaledTime;
        }
    }

    private void ProcessMouseWheel()
    {
        // A positive wheel value scrolls up. The anchored y is lowered, which is the inverse sign.
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        if (wheel != 0)
        {
            //make sure we're over a UIScrollRect
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            pointer.position = Input.mousePosition;

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, results);
            if (results.Count > 0)
            {
                //find the UIScrollRect and adjust the content position
                //note: to scroll down, we add to the anchor position, so the
                //      inverse of scrollWheel
                UnityEngine.UI.ScrollRect scrollRect = null;
                for (int i = 0; i < results.Count; i++)
                {
                    // The first ScrollRect found in raycast order is scrolled. Any others under
                    // the pointer are ignored.
                    scrollRect = results[i].gameObject.GetComponent<UnityEngine.UI.ScrollRect>();
                    if (scrollRect)
                        break;
                }

                if (scrollRect)
                {
                    RectTransform content = scrollRect.content;
                    Vector2 pos = content.anchoredPosition;
                    if (wheel > 0)
                    {
                        pos -= new Vector2(0, m_scrollAmount);
                    }
                    else
                    {
                        pos += new Vector2(0, m_scrollAmount);
                    }
                    // y is kept between 0 and the overflow of the content beyond its viewport. For
                    // example, content 800 high in a 300 high view gives a range of 0 to 500.
                    // Content shorter than the view is pinned at 0.
                    pos.y = Mathf.Clamp(pos.y, 0, Mathf.Max(content.rect.size.y - scrollRect.GetComponent<RectTransform>().rect.size.y, 0));

                    content.anchoredPosition = pos;
                }
            }
        }
    }


    private void HandleTabBetweenInputFields()
    {
        //stolen from here: http://answers.unity3d.com/questions/1089090/how-to-tab-from-one-input-field-to-another-input.html

        //check if our Tab keyboard button is pressed and a InputField is highlighted
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Selectable nextSelectable = null;
            Selectable current = null;

            //check for null so we don't get spammed with errors

            if (eventSystem.currentSelectedGameObject != null
                    && eventSystem.currentSelectedGameObject.activeInHierarchy)
            {
                //Selectable can be thought of as a UI component that can respond to selection events,
                //in this case we're retrieving the one that is selected (highlighted)
                current = eventSystem.currentSelectedGameObject.GetComponent<Selectable>();
            }


            if (current != null)
            {
                //now that we've checked that there is a currently selected Selectable, we want to determine
                //if our shift key is pressed and then use the Selectable components built in routine to set
                //the previous Selectable as the new value for our nextSelectable OR vice versa depending
                //on the status of the shift key.
                //
                //Note: the FindSelectableOn direction methods are a feature of the Selectable utility class.
                //Once the nextSelectable variable has received the next Selectable component, we need to take it
                //and make sure the system 'selects' it

                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    // Shift+Tab tries the selectable to the left first, then the one above.
                    nextSelectable = current.FindSelectableOnLeft();

                    if (nextSelectable == null)
                        nextSelectable = current.FindSelectableOnUp();
                }
                else
                {
                    // Tab tries the selectable to the right first, then the one below.
                    nextSelectable = current.FindSelectableOnRight();

                    if (nextSelectable == null)
                        nextSelectable = current.FindSelectableOnDown();
                }
            }
            else
            {
                //if no UI object is selected and there are UI selectable objects, select the first one.
                //this happens usually when no UI element is selected/focused and the user presses the tab button.
                if (Selectable.allSelectables.Count > 0)
                    nextSelectable = Selectable.allSelectables[0];
            }

            //if we have found a next Selectable
            if (nextSelectable != null)
            {
                nextSelectable.Select();
                UIEditBox editBox = nextSelectable.GetComponent<UIEditBox>();
                // m_inputEditBox follows the newly selected field. This keeps hotkeys suppressed
                // while focus stays on an edit box.
                if (editBox)
                    m_inputEditBox = editBox;
                else
                    m_inputEditBox = null;
            }
        }
    }


    //debug menu stuff
    public void ToggleDebugMenus()
    {
        m_debugPanel.ToggleVisible();
        m_levelSelectList.ToggleVisible();
        m_saveSelectList.ToggleVisible();
    }


    public void AbilTargetingStarted()
    {
        // This pairs the current touch count with the position of the last unit tap. The mobile
        // Ended handling can then tell whether the lift belongs to the same press.
        m_touchIndexForLastAbilStart = m_touchCount;
        m_touchPositionForLastAbilStart = m_touchPositionForLastUnitClicked;

    }


    public void BuildingButtonClickDragStart()
    {
        m_buildingButtonClickDrag = true;
    }


    //allow certain controls to take the PointerInput
    public void SetInputControl(UIControl control)
    {
        m_currentInputControl = control;
        
        // Keeping the edit box here lets FrameUpdate check its focus to decide between hotkeys and
        // Tab handling.
        if (control is UIEditBox)
            m_inputEditBox = control as UIEditBox;
        else
            m_inputEditBox = null;

        //HUDBG is actually a weird magical UIControl that cancels placement when clicked
        if (control == m_hudBG)
        {
            // Giving input to the HUD background cancels any placement in progress.
            Player.Get().PlacementCancel();
        }
    }


    public void ClearInputControl()
    {
        // Clearing the control lets world pointer handling resume on the next frame.
        m_currentInputControl = null;
    }


    public void RegisterTextKicker(TextKicker kicker)
    {
        m_activeTextKickers.Add(kicker);
    }
    public void UnregisterTextKicker(TextKicker kicker)
    {
        // Removal is deferred to FrameUpdate so the active list is never changed during its own
        // iteration.
        m_deadTextKickers.Add(kicker);
    }

    public void ShowTooltip(UIControl control)
    {
        // Controls with empty tooltip text never show a tooltip.
        if (control.m_tooltipText == "")
            return;

        // A zero-sized screen returns early, which keeps the divisions below from dividing by
        // zero.
        if (Screen.width == 0 || Screen.height == 0)
        {
            return;
        }

        m_tooltipControl = control;

        m_tooltip.SetText(control.m_tooltipText);
        // Moving the tooltip to the last sibling draws it above the rest of the tooltip canvas.
        m_tooltip.transform.SetAsLastSibling();
        m_tooltip.SetVisible(true);
        //force the tooltip to update before we get it's transform below
        Canvas.ForceUpdateCanvases();

        Vector2 resolution = m_canvasScaler.referenceResolution;
        Vector2 canvasSize = m_tooltipCanvas.GetComponent<RectTransform>().sizeDelta;

        //figure out where the target control is
        RectTransform ownerTransform = control.GetComponent<RectTransform>();
        // m_tooltipAnchor picks a point inside the control's rect. For example, (0.5,1) is the top
        // centre.
        float x = Mathf.Lerp(ownerTransform.rect.xMin, ownerTransform.rect.xMax, control.m_tooltipAnchor.x);
        float y = Mathf.Lerp(ownerTransform.rect.yMin, ownerTransform.rect.yMax, control.m_tooltipAnchor.y);

        Vector2 pt_relative = new Vector2(x, y);
        Vector2 pt = ownerTransform.TransformPoint(pt_relative.x, pt_relative.y, 0f);

        // World-space canvases are converted to screen space through the main camera.
        if (control.GetComponentInParent<Canvas>().renderMode == RenderMode.WorldSpace)
            pt = Camera.main.WorldToScreenPoint(pt);

        //scale into target resolution
        pt.x *= resolution.x / Screen.width;
        pt.y *= resolution.y / Screen.height;

        Rect tooltipRect = m_tooltip.GetComponent<RectTransform>().rect;

        //move the tooltip anchor point to the tooltip position
        Vector2 rectAnchorPointOffset;
        rectAnchorPointOffset.x = control.m_tooltipRectAnchorPoint.x * tooltipRect.xMax;
        rectAnchorPointOffset.y = control.m_tooltipRectAnchorPoint.y * tooltipRect.yMax;

        //adjust for target resolution
        if (canvasSize.x > resolution.x)
            rectAnchorPointOffset.x *= resolution.x / canvasSize.x;
        if (canvasSize.y > resolution.y)
            rectAnchorPointOffset.y *= resolution.y / canvasSize.y;

        pt -= rectAnchorPointOffset;

        //apply custom offset defined in editor
        pt += (Vector2)control.m_tooltipOffset;

        //clamp the tooltip's visibility to the screen in scaled coordinates, screen coords may not
        //be available when this is called
        pt.x = Mathf.Max(0, pt.x);
        pt.y = Mathf.Max(0, pt.y);

        // Overflow past the right edge is pulled back. For example, x = 1800 with a 200-wide
        // tooltip and a 1920 reference gives maxX = 80, so x becomes 1720.
        float maxX = (pt.x + tooltipRect.xMax) - resolution.x;
        if (maxX > 0)
            pt.x -= maxX;

        float maxY = (pt.y + tooltipRect.yMax) - resolution.y;
        if (maxY > 0)
            pt.y -= maxY;

        //scale out of target resolution
        pt.x *= canvasSize.x / resolution.x;
        pt.y *= canvasSize.y / resolution.y;

        m_tooltip.SetAnchoredPosition(pt);
    }


    public void HideTooltip(UIControl control)
    {
        // Only the control that opened the tooltip can hide it, so a stale hide from another
        // control is ignored.
        if (control != m_tooltipControl)
            return;
        m_tooltip.SetVisible(false);
    }


    public void SetCursor(CursorTypes type)
    {
        CursorData data = m_cursorData[type];

        if (data==null)
            return;

        Cursor.SetCursor(data.m_texture, data.m_hotspot, CursorMode.Auto);
    }


    public void FadeScreen()
    {
        // The snapshot and fade are started on the next end of frame, not immediately.
        StartCoroutine(FadeScreenCoroutine());
    }


    IEnumerator FadeScreenCoroutine()
    {
        // Waiting for the end of the frame makes ReadPixels capture the fully rendered frame, not
        // one still being drawn.
        yield return new WaitForEndOfFrame();

        int w = Screen.width;
        int h = Screen.height;
        Rect readRect = new Rect(0, 0, w, h);

        // A new texture sized to the current screen is made on every fade, so the snapshot always
        // matches the resolution at the moment of the call.
        Texture2D screenTexture = new Texture2D(w, h, TextureFormat.ARGB32, false);
        // ReadPixels copies from the active render target into the texture starting at its
        // bottom-left. Apply uploads the copied pixels so the sprite below shows the captured
        // frame.
        screenTexture.ReadPixels(readRect, 0, 0); //starts from bottom left
        screenTexture.Apply();

        m_screenFader.SetImage(Sprite.Create(screenTexture, readRect, new Vector2(0.5f, 0.5f)));

        m_screenFader.SetColor(Color.white);
        m_screenFader.SetVisible(true);

        // The flag is set only after the snapshot is on the fader. FrameUpdate never blends from
        // an unfilled image.
        m_fadingScreen = true;
        m_fadeStartTime = Time.unscaledTime;
    }


    public void ChangeLanguage (SupportedLanguages lang)
    {
        // Choosing the current language does nothing and reloads no strings.
        if (lang == GameStrings.Get().m_language)
        {
            return;
        }

        GameStrings.Get().LoadLanguage(lang);

        //do the actual update of the canvas(es)
        List<Canvas> canvasesToProcess = new List<Canvas>(m_canvases);

        //stupid special case for character intro - WorldMapPanel and SplashScreenPanel
        //are not actually handled the same way as a full DFD canvas
        WorldMapPanel worldMapPanel = WorldMapPanel.Get();
        // The world map and splash canvases sit outside m_canvases, so they are added to the pass
        // when present.
        if (worldMapPanel)
            canvasesToProcess.Add(worldMapPanel.m_canvas);
        SplashScreenPanel ssp = SplashScreenPanel.Get();
        if (ssp)
            canvasesToProcess.Add(ssp.m_canvas);

        for (int canvasIndex = 0; canvasIndex < canvasesToProcess.Count; ++canvasIndex)
        {
            // Every descendant is visited, not just direct children, so nested controls also get
            // LanguageChanged.
            List<GameObject> allControls = Util.AllChildren(canvasesToProcess[canvasIndex].gameObject);

            //update each control
            for (int controlIndex = 0; controlIndex < allControls.Count; ++controlIndex)
            {
                UIControl control = allControls[controlIndex].GetComponent<UIControl>();

                if (control)
                {
                    //jump start here the next time you have to set up something that
                    //needs the language change handled.
                    control.LanguageChanged();
                }
            }
        }
    }
}
