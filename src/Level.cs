/*
 * Holds one level's settings and runs its day and night cycle and its cake retrieval, with spawn
 * points kept in m_spawnPoints at the slot given by each point's m_index. Awake registers the
 * singleton and either asks GameSystem to load or calls InitializeLevel. InitializeLevel builds
 * the grid, camera bounds, terrain, preplaced units and spawn points from the Tiled map. Each
 * frame FrameUpdate runs spawn point updates and the real-time cake hint. Each game loop Think
 * starts spawns once the night delay has passed, ends the night when every spawner has finished
 * and no enemies remain, and sends retrieval workers one at a time during the day. The static
 * helpers load a level's spawn data and summarise it without needing a live Level.
 */
using UnityEngine;
using System.Collections.Generic;
using Tiled2Unity;

public class Level : MonoBehaviour
{
    public bool m_testLevel = false;
    /// <summary>
    /// When true, CakeRetrievalComplete leaves the ready button disabled.
    /// </summary>
    public bool m_tutorialLevel = false;

    /// <summary>
    /// Think completes cake retrieval once the player's worker count climbs back to this value
    /// during the day.
    /// </summary>
    public int m_workerCount = 6;
    /// <summary>
    /// Converted to game loops and compared with GameSystem's m_gameLoop before any spawn point is
    /// told to start.
    /// </summary>
    public FixedPoint m_nightSpawnDelay = (FixedPoint)3f;

    public TiledMap m_tiledMap = null;
    public Component m_optionalLevelSpecificScript = null;
    /// <summary>
    /// Its Count becomes m_dayCount in Awake, and InitializeLevel reads entry 0 for the starting
    /// resources, so the list needs at least one entry.
    /// </summary>
    public List<int> m_goldPerDay = new List<int>();
    public StructureUnit m_cakeUnit = null;
    public List<StructureUnit> m_structuresAvailable = new List<StructureUnit>();
    public bool m_cameraLocked = false;
    /// <summary>
    /// Gates StartPlaceCakeHintTimer together with the stored hint count and replay mode.
    /// </summary>
    public bool m_placeCakeHint = true;
    /// <summary>
    /// Instanced once per child tagged "SpawnPoints" in the Tiled map.
    /// </summary>
    public SpawnPoint m_spawnPointPrefab = null;
    /// <summary>
    /// Matched by GameObject name against children tagged "TerrainObjects" in the Tiled map.
    /// Children with no match are logged and skipped.
    /// </summary>
    public List<TerrainObject> m_terrainObjectPrefabs = new List<TerrainObject>();
    public MainCamera m_mainCamera = null;
    public Vector2 m_spawnPointUIPosition = new Vector2(0f, 0.8f);

    /// <summary>
    /// Sprites under the border, blocker and sand roots are cached in Start and tinted during
    /// transitions. The extra wide root is only toggled on or off.
    /// </summary>
    public Transform m_borderDoodads = null;
    public Transform m_blockerDoodads = null;
    public Transform m_sandDoodads = null;
    public Transform m_extraWideDoodads = null;

    /// <summary>
    /// Written to the sand root's local z in Start, replacing whatever z the scene gave it.
    /// </summary>
    public float m_sandDoodadZ = 96f;    

    public AudioData m_dayTransitionSound = null;
    public AudioData m_nightTransitionSound = null;
    /// <summary>
    /// Played in TransitionToDay or TransitionToNight after the previous ambient instance is
    /// killed.
    /// </summary>
    public AudioData m_dayAmbience = null;
    public AudioData m_nightAmbience = null;

    /// <summary>
    /// Set from m_goldPerDay.Count. CakeRetrievalComplete ends the level once the current day goes
    /// past it.
    /// </summary>
    public int m_dayCount { get; private set; }

    public TextAsset m_spawnDataFile = null;
    public TextAsset m_endlessBlockMasterFile = null;
    public TextAsset m_endlessModeSpawnDataFile = null;
    public int m_endlessSeed = 0;

    /// <summary>
    /// Built from m_spawnDataFile in InitializeLevel and passed to every spawn point made from the
    /// map.
    /// </summary>
    public SpawnData m_spawnData { get; private set; }
    public EndlessSpawnData m_endlessSpawnData { get; private set; }

    /// <summary>
    /// List position equals each spawn point's m_index. Slots are padded with null before being
    /// filled.
    /// </summary>
    public List<SpawnPoint> m_spawnPoints { get; private set; }
    /// <summary>
    /// Every active MeshRenderer under this object, all set to one tint colour in TransitionUpdate.
    /// </summary>
    private List<MeshRenderer> m_tiledMeshes = new List<MeshRenderer>();
    /// <summary>
    /// Parallel to m_doodadInitialTintColors, with the same index used for a renderer and its
    /// starting colour.
    /// </summary>
    private List<SpriteRenderer> m_doodadSpriteRenders = new List<SpriteRenderer>();
    private List<Color> m_doodadInitialTintColors = new List<Color>();

    /// <summary>
    /// Removals are applied in Think only after its loop over m_spawnPoints, so the list is not
    /// changed while it is being walked.
    /// </summary>
    private List<SpawnPoint> m_spawnsToUnregister = new List<SpawnPoint>();
    /// <summary>
    /// True from StartSpawningTimer until Think sees the night spawn delay pass and starts the
    /// spawners.
    /// </summary>
    private bool m_waitingForSpawnTimer = false;
    /// <summary>
    /// Set to the spawn point count at nightfall, lowered by SpawningComplete and raised by dynamic
    /// spawn points. The night can end only once it reaches zero or below.
    /// </summary>
    private int m_activeSpawnPointCount = 0;
    /// <summary>
    /// True while retrieval workers still need dispatching. Think clears it once no live unclaimed
    /// chunk remains.
    /// </summary>
    private bool m_spawningCakeRetrievalEggbrids = false;
    /// <summary>
    /// Minimum gap between two worker dispatches, converted to game loops when the next dispatch is
    /// scheduled.
    /// </summary>
    private static FixedPoint C_EGGBIRD_SPAWN_DELAY = (FixedPoint)0.25f;
    /// <summary>
    /// Game loop at or after which Think may send the next retrieval worker.
    /// </summary>
    private int m_nextEggSpawnLoop = 0;

    /// <summary>
    /// Starts true in Awake so that Think's completion branch stays idle until StartCakeRetrieval
    /// sets it false.
    /// </summary>
    public bool m_cakeRetrievalComplete { get; private set; }

    /// <summary>
    /// Set in Awake and returned by Get. The last Level to wake replaces any earlier one.
    /// </summary>
    private static Level m_instance = null;

    /// <summary>
    /// World-space rectangle over the Tiled map, computed in InitializeLevel.
    /// </summary>
    public Bounds m_cameraBounds { get; private set; }

    public ILevelScript m_levelScript { get; private set; }
    public UnlockData m_unlock = null;
    public List<TowerAlmanacData> m_towerPagesUnlocked = new List<TowerAlmanacData>();

    /// <summary>
    /// Shared position returned by GetOffscreenPosition.
    /// </summary>
    private FVector2 m_offscreenPosition = new FVector2((FixedPoint)(-100f), (FixedPoint)(-100f));

    #region Cake retrieval hint
    /// <summary>
    /// Seconds of Time.time after StartPlaceCakeHintTimer before the cake button flashes. The popup
    /// waits 14 seconds, and the hint stops being offered once the stored count reaches 5.
    /// </summary>
    private const float C_CAKE_HINT_BUTTON_FLASH_TIMER = 7.0f;
    private const float C_CAKE_HINT_TUTORIAL_POPUP_TIMER = 14.0f;
    private const int C_CAKE_HINT_MAX_TIMES = 5;

    /// <summary>
    /// While true, FrameUpdate checks the hint timers and cancels the whole hint as soon as the
    /// player's placement mode changes.
    /// </summary>
    private bool m_cakeHintActive = false;
    private bool m_cakeHintButtonFlashTimerActive = false;
    private bool m_cakeHintTutorialPopupTimerActive = false;
    private float m_cakeHintButtonFlashTriggerTime = 0f;
    private float m_cakeHintTutorialPopupTriggerTime = 0f;

    public Level()
    {
    }

    #endregion

    /// <summary>
    /// Killed before each new ambience is played and again in Cleanup, so one ambient instance at
    /// most is kept from this level.
    /// </summary>
    private AudioInstance m_activeAmbientSound = null;

    public static Level Get() { return m_instance; }

    /// <summary>
    /// If GameSystem does not exist yet, it is loaded by the active scene's name and
    /// InitializeLevel is not called here.
    /// </summary>
    void Awake()
    {
        m_instance = this;
        m_dayCount = m_goldPerDay.Count;
        m_cakeRetrievalComplete = true;

        if (GameSystem.Get() == null)
        {
            GameSystem.LoadGameSystem(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
        else
        {
            InitializeLevel();
        }
    }

    /// <summary>
    /// Runs after Awake and assumes GameSystem, UnitSystem and every doodad root exist.
    /// </summary>
    public void Start()
    {
        GameSystem gs = GameSystem.Get();

        if (GameSystem.Get().m_widerThan16by9)
        {
            m_extraWideDoodads.gameObject.SetActive(true);
        }
        else
        {
            m_extraWideDoodads.gameObject.SetActive(false);
        }

        float blockerZOffset = UnitSystem.Get().m_blockerDoodadZOffset;
        foreach (Transform blockerDoodad in m_blockerDoodads)
        {
            Vector3 doodadPos = blockerDoodad.position;
            // Adds the doodad's own y plus the system offset to z. For example, y 5, z 0 and
            // offset 0.5 give z 5.5, so lower doodads get smaller z values.
            doodadPos.z += doodadPos.y + blockerZOffset;
            blockerDoodad.position = doodadPos;
        }

        Vector3 pos = m_sandDoodads.localPosition;
        pos.z = m_sandDoodadZ;
        m_sandDoodads.localPosition = pos;

        // Only for a level never won (victory level 0): shows the unlock panel on arrival from
        // another level, subject to the demo filter, or otherwise starts the cake hint. The hint
        // timer is not started when the panel is shown.
        if (PlayerProgress.GetVictoryLevelForLevel(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name) == 0)
        {
            if (m_unlock && gs.m_activeLevelID != gs.m_previousLevelID &&
                (m_unlock.m_showInDemoMode || GameSystem.Get().m_runMode != RunMode.eventDemo))
            {
                UISystem.Get().m_newThingUnlockedPanel.ShowPanel(m_unlock);
            }
            else
            {
                StartPlaceCakeHintTimer();
            }
        }

        // Extra wide doodads are left out. Children without a SpriteRenderer are skipped, so the
        // renderer list and the colour list stay the same length.
        List<GameObject> doodadSpriteChildren = Util.AllChildren(m_borderDoodads.gameObject);
        doodadSpriteChildren.AddRange(Util.AllChildren(m_blockerDoodads.gameObject));
        doodadSpriteChildren.AddRange(Util.AllChildren(m_sandDoodads.gameObject));
        for (int d = 0; d < doodadSpriteChildren.Count; ++d)
        {
            SpriteRenderer spriteRender = doodadSpriteChildren[d].GetComponent<SpriteRenderer>();
            if (spriteRender)
            {
                m_doodadSpriteRenders.Add(spriteRender);
                m_doodadInitialTintColors.Add(spriteRender.color);
            }
        }
    }

    /// <summary>
    /// Spawn point updates stop while paused. The hint logic still runs because it uses Time.time
    /// rather than game loops.
    /// </summary>
    public void FrameUpdate()
    {
        UISystem ui = UISystem.Get();
        if (!GameSystem.Get().GetPaused())
        {
            for (int s = 0; s < m_spawnPoints.Count; ++s)
            {
                m_spawnPoints[s].FrameUpdate();
            }
        }

        if (m_cakeHintActive)
        {
            // Any placement mode other than "any" cancels both timers and hides whatever the hint
            // has shown.
            if (Player.Get().m_placementMode != PlacementMode.any)
            {
                m_cakeHintActive = false;
                m_cakeHintButtonFlashTimerActive = false;
                m_cakeHintTutorialPopupTimerActive = false;
                ui.m_buildingPanel.m_cakeButton.StopFlashing();
                ui.m_tutorialPanel.SetVisible(false);
            }
            else if (m_cakeHintButtonFlashTimerActive && (Time.time >= m_cakeHintButtonFlashTriggerTime))
            {
                ui.m_buildingPanel.m_cakeButton.StartFlashing();
                m_cakeHintButtonFlashTimerActive = false;
                // Persisting the count here means every hint that reaches the flash counts toward
                // the five-time limit, even if it is cancelled before the popup.
                PlayerProgress.IncrementPlaceCakeHintCount();
            }
            else if (m_cakeHintTutorialPopupTimerActive && (Time.time >= m_cakeHintTutorialPopupTriggerTime))
            {
                ui.m_tutorialPanel.SetTutorialText("Tutorial/CakeHint", false);
                ui.m_tutorialPanel.SetMaxWidth(355f);
                ui.m_tutorialPanel.SetAnchoredPosition(new Vector2(515f, -355f));
                ui.m_tutorialPanel.SetVisible(true);
                m_cakeHintTutorialPopupTimerActive = false;
            }
        }

        if (m_levelScript != null)
        {
            m_levelScript.FrameUpdate();
        }
    }

    /// <summary>
    /// Order each loop: level script, then the night spawn timer, then night progress, then cake
    /// retrieval.
    /// </summary>
    public void Think()
    {
        GameSystem gs = GameSystem.Get();
        UnitSystem us = UnitSystem.Get();
        if (m_levelScript != null)
        {
            m_levelScript.Think();
        }
        // Spawners start only once the delay has passed. Starting score tracking here in endless
        // mode means the delay itself is not scored.
        if (m_waitingForSpawnTimer && gs.m_gameLoop >= m_nightSpawnDelay.ToGameLoops())
        {
            m_waitingForSpawnTimer = false;
            UISystem.Get().m_resourcesPanel.StopScared();
            if (GameSystem.Get().m_endlessMode)
            {
                ScoreSystem.Get().StartTracking();
                UISystem.Get().m_scorePanel.SetVisible(true);
            }
            // The loop bound is m_activeSpawnPointCount, which StartSpawningTimer set equal to the
            // list count.
            for (int s = 0; s < m_activeSpawnPointCount; ++s)
            {
                m_spawnPoints[s].StartSpawn();
            }
        }

        // At night, once spawning has begun, the game advances only when every spawner has
        // reported completion and no enemy unit is active. Until then each spawn point thinks.
        if (!gs.m_isDay && !m_waitingForSpawnTimer)
        {
            if (m_activeSpawnPointCount <= 0 && us.m_activeEnemyUnits.Count == 0)
            {
                gs.AdvanceToNextDayOrNight();
            }
            else
            {
                for (int s = 0; s < m_spawnPoints.Count; ++s)
                {
                    m_spawnPoints[s].Think();
                }
            }

            // Applies removals queued by UnregisterSpawnPoint during this loop.
            for (int u = 0; u < m_spawnsToUnregister.Count; ++u)
            {
                m_spawnPoints.Remove(m_spawnsToUnregister[u]);
            }
            m_spawnsToUnregister.Clear();
        }

        if (m_spawningCakeRetrievalEggbrids)
        {
            // Dispatch waits for the scheduled loop and for a free worker. Counting finds live
            // chunks that no worker has claimed. If none remain, dispatching stops.
            if (gs.m_gameLoop >= m_nextEggSpawnLoop &&
                Player.Get().m_resources.workers > 0)
            {
                int numUnclaimedCakeSlices = 0;
                for (int i = 0; i < us.m_activeCakeChunks.Count; ++i)
                {
                    if (us.m_activeCakeChunks[i].m_isAlive &&
                        !us.m_activeCakeChunks[i].m_claimedByWorker)
                        ++numUnclaimedCakeSlices;
                }
                if (numUnclaimedCakeSlices > 0)
                {
                    SpawnPoint bestSpawn = SpawnPointWithMostUnclaimedCakeSlicesOnItsPath();
                    if (bestSpawn != null)
                    {
                        // Walks the chosen spawn point's ground path from its last entry back to
                        // its first and sends one worker to the first chunk on the first tile
                        // found that holds unclaimed chunks. The worker starts at the cake.
                        List<GridCoords> path = bestSpawn.GetPath(PathingType.ground).m_path;
                        for (int i = path.Count - 1; i >= 0; --i)
                        {
                            List<CakeChunkUnit> cakeChunksOnTile = us.UnclaimedCakeChunksInSameSquareAsPosition(path[i]);
                            if (cakeChunksOnTile.Count > 0)
                            {
                                CakeRetrievalWorkerUnit worker = (us.SpawnUnit(us.UnitFromId("CakeRetrievalWorker"), us.m_cakeUnit.GetPosition(), true) as CakeRetrievalWorkerUnit);
                                worker.SetTargetCakeChunk(cakeChunksOnTile[0]);

                                Player.Get().ModifyWorkers(-1);

                                m_nextEggSpawnLoop = gs.m_gameLoop + C_EGGBIRD_SPAWN_DELAY.ToGameLoops();

                                // Returning ends this loop's Think, so at most one worker is sent
                                // per loop. When no spawn point or tile qualifies, the flag stays
                                // set and the search repeats next loop.
                                return;
                            }
                        }
                    }
                }
                else
                {
                    m_spawningCakeRetrievalEggbrids = false;
                }
            }
        }
        else if (!m_cakeRetrievalComplete && gs.m_isDay && Player.Get().m_resources.workers == m_workerCount)
        {
            CakeRetrievalComplete();
        }
    }

    /// <summary>
    /// Order matters. The grid exists before units are spawned, spawn data is parsed before spawn
    /// points are created from the map, points are indexed before paths are calculated, and
    /// LevelAwakeComplete comes last.
    /// </summary>
    public void InitializeLevel()
    {
        UISystem ui = UISystem.Get();

        m_spawnPoints = new List<SpawnPoint>();

        // Takes the first descendant tagged "MapBounds". Without one, initialisation stops here
        // with no grid, spawn points list only.
        GameObject mapBoundsObj = null;
        List<GameObject> allThings = Util.AllChildren(gameObject);
        for (int i = 0; i < allThings.Count; ++i)
        {
            if (allThings[i].CompareTag("MapBounds"))
            {
                mapBoundsObj = allThings[i];
                break;
            }
        }
        if (!mapBoundsObj)
        {
            print("ERROR! Could not find map bounds object.");
            return;
        }

        Transform mapBoundsTransform = mapBoundsObj.transform;
        // Grid size is the marker position plus one, floored. For example, a marker at (19.5,
        // 11.2) gives floor(20.5) and floor(12.2), a 20 by 12 grid.
        GridCoords mapBounds = new GridCoords(Mathf.FloorToInt(mapBoundsTransform.position.x + 1),
                                              Mathf.FloorToInt(mapBoundsTransform.position.y + 1));
        // Only a warning: the grid is still generated at the requested size.
        if (mapBounds.x > 100 || mapBounds.y > 100)
        {
            print("ERROR! Max map size is 100x100. Larger maps will cause FixedPoint precision errors!");
        }
        Grid.Get().GenerateGrid(mapBounds);

        // Starting resources are 0 and the first day's gold.
        Player.Get().SetResources(new Resources(0, m_goldPerDay[0]));

        if (m_tiledMap)
        {
            // Tiled maps hang down from their origin, so the centre is the origin plus half the
            // width and minus half the height, with one tile per world unit. For example, a 30 by
            // 20 map at (0, 20) gets centre (15, 10) and extents (15, 10).
            Vector3 halfSize = new Vector3();
            halfSize.x = m_tiledMap.NumTilesWide / 2f;
            halfSize.y = m_tiledMap.NumTilesHigh / 2f;

            Vector3 offset = new Vector3();
            offset = m_tiledMap.transform.position;
            offset.x += halfSize.x;
            offset.y -= halfSize.y;

            Bounds bounds = new Bounds();
            bounds.center = offset;
            bounds.extents = halfSize;

            m_cameraBounds = bounds;
        }
        else
        {
            print("ERROR! Level does not have a Tiled map hooked up.");
        }

        ui.m_buildingPanel.SetBooksVisible(false);
        ui.m_readyDefendButton.ReadyButtonSetEnabled(false);
        ui.m_buildingPanel.SetCakeButtonVisible(true);

        m_spawnData = new SpawnData(m_spawnDataFile);
        m_endlessSpawnData = new EndlessSpawnData(m_endlessModeSpawnDataFile, m_endlessBlockMasterFile);
        CreateObjectsFromTiledMap();
        InitializeTiledMeshes();
        m_mainCamera.Initialize();
        InitializeSpawnPoints();
        RecalculatePaths();
        ui.m_buildingPanel.SetAvailableStructures(m_structuresAvailable);
        ui.m_buildingPanel.SetCakeUnit(m_cakeUnit);

        // The assigned component is used as a level script only if it implements ILevelScript.
        // Otherwise m_levelScript stays null and every script hook is skipped.
        if (m_optionalLevelSpecificScript as ILevelScript != null)
        {
            m_levelScript = (m_optionalLevelSpecificScript as ILevelScript);
        }
        if (m_levelScript != null)
        {
            m_levelScript.Initialize();
        }

        ui.m_resourcesPanel.InitializeResourcesUI();

        for (int i = 0; i < m_towerPagesUnlocked.Count; ++i)
        {
            // Pages are unlocked by their asset name.
            PlayerProgress.UnlockTowerPage(m_towerPagesUnlocked[i].name);
        }

        GameSystem.Get().LevelAwakeComplete();
    }

    /// <summary>
    /// Creates parents for new terrain and spawn objects. It then makes two passes over the Tiled
    /// map's descendants: every terrain object is created and initialised before any unit or spawn
    /// point.
    /// </summary>
    private void CreateObjectsFromTiledMap()
    {
        UnitSystem us = UnitSystem.Get();

        GameObject terrainTransform = new GameObject();
        terrainTransform.transform.SetParent(transform);
        terrainTransform.transform.localPosition = new Vector3(0f, 0f, 0f);
        terrainTransform.name = "TerrainObjects";

        GameObject spawnsTransform = new GameObject();
        spawnsTransform.transform.SetParent(transform);
        spawnsTransform.transform.localPosition = new Vector3(0f, 0f, 0f);
        spawnsTransform.name = "SpawnPoints";

        List<GameObject> children = Util.AllChildren(m_tiledMap.gameObject);
        for (int i = 0; i < children.Count; ++i)
        {
            if (children[i].tag == "TerrainObjects")
            {
                TerrainObject terrainObjectToCopy = null;
                for (int t = 0; t < m_terrainObjectPrefabs.Count; ++t)
                {
                    if (m_terrainObjectPrefabs[t].name == children[i].name)
                    {
                        terrainObjectToCopy = m_terrainObjectPrefabs[t];
                        break;
                    }
                }
                if (!terrainObjectToCopy)
                {
                    print("ERROR Could not create terrain object " + children[i].name);
                    continue;
                } 
                // The Tiled anchor is moved down by the footprint height. For example, y 10 with
                // footprint height 2 places the object at y 8.
                Vector3 objPosition = children[i].transform.position;
                objPosition.y -= terrainObjectToCopy.m_footprint.y;
                GameObject newTerrainObj = Instantiate(terrainObjectToCopy.gameObject);
                newTerrainObj.transform.position = objPosition;
                newTerrainObj.transform.SetParent(terrainTransform.transform, true);
                newTerrainObj.name = terrainObjectToCopy.name;

                TerrainObject terrainComponent = newTerrainObj.GetComponent<TerrainObject>();
                terrainComponent.Initialize();
            }
        }

        for (int i = 0; i < children.Count; ++i)
        {
            switch (children[i].tag)
            {
                case "Units":
                {
                    Unit unitToCopy = us.UnitFromId(children[i].name);
                    if (!unitToCopy)
                    {
                        print("ERROR Could not create preplaced unit " + children[i].name);
                        continue;
                    }
                    // The net effect puts the unit at the centre of a footprint hanging below the
                    // anchor. For example, anchor (4, 10) and footprint (2, 2) give y 10−2+1 = 9
                    // and x 4+1 = 5.
                    FVector2 offset = (FVector2)children[i].transform.position;
                    StructureUnit structComponent = unitToCopy.GetComponent<StructureUnit>();
                    if (structComponent)
                    {
                        offset.y -= (FixedPoint)structComponent.m_footprint.y;
                        offset.x += (FixedPoint)(structComponent.m_footprint.x / 2f);
                        offset.y += (FixedPoint)(structComponent.m_footprint.y / 2f);

                        TerrainObject gridTerrainObj = Grid.Get().GetGridTerrainObject((GridCoords)offset);
                        // A tower-mount structure placed where no terrain object allows tower
                        // building gets a wall spawned in idle state at the same position first.
                        if (structComponent.m_placementMode == PlacementMode.onTowerMount)
                        {
                            if (!gridTerrainObj || !gridTerrainObj.m_towerConstructionAllowed)
                            {
                                Unit wall = us.SpawnUnit(us.m_wallUnit.m_id, offset, false);
                                AnimationSystem.SetState(wall.m_animator, AnimStates.idle);
                            }
                        }
                    }
                    // Spawned by its Tiled object name. Walls, whether preplaced or added above,
                    // are set to idle.
                    Unit preplacedUnit = us.SpawnUnit(children[i].name, offset, false);
                    if (preplacedUnit.m_id == us.m_wallUnit.m_id)
                    {
                        AnimationSystem.SetState(preplacedUnit.m_animator, AnimStates.idle);
                    }
                }
                break;

                case "SpawnPoints":
                {
                    // Moved half a tile to the cell centre. The object's name is parsed as an
                    // integer and becomes the index that InitializeSpawnPoints uses as the list
                    // slot.
                    Vector3 spawnPosition = children[i].transform.position;
                    spawnPosition.x += 0.5f;
                    spawnPosition.y += 0.5f;
                    GameObject spawnInstance = Instantiate(m_spawnPointPrefab.gameObject);
                    spawnInstance.transform.position = spawnPosition;
                    spawnInstance.transform.SetParent(spawnsTransform.transform, true);

                    SpawnPoint newSpawnPoint = spawnInstance.GetComponent<SpawnPoint>();
                    newSpawnPoint.m_index = Util.IntParseFast(children[i].name);
                    newSpawnPoint.PopulateSpawnData(m_spawnData);
                    newSpawnPoint.PopulateEndlessSpawnData(m_endlessSpawnData);
                }
                break;
            }
        }
    }

    private void InitializeTiledMeshes()
    {
        // Passing false skips inactive objects. Every active MeshRenderer under this object is
        // collected, not only those of the Tiled map.
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>(false);
        for (int i = 0; i < renderers.Length; ++i)
        {
            m_tiledMeshes.Add(renderers[i]);
        }
    }

    /// <summary>
    /// Pads the list with one null per point, then stores each point at its m_index. The indexes
    /// must run from 0 to count−1 without repeats; a repeated index overwrites a slot and leaves
    /// another one null.
    /// </summary>
    private void InitializeSpawnPoints()
    {
        SpawnPoint[] points = GetComponentsInChildren<SpawnPoint>(false);

        for (int p = 0; p < points.Length; ++p)
        {
            m_spawnPoints.Add(null);
        }
        for (int p = 0; p < points.Length; ++p)
        {
            m_spawnPoints[points[p].m_index] = points[p];
            points[p].Initialize();
        }
    }

    /// <summary>
    /// Pads the list up to the new index, then counts the point as an active spawner for this
    /// night. For example, with 3 points and index 5, slots 3, 4 and 5 are added, 3 and 4 stay
    /// null, and slot 5 gets the point.
    /// </summary>
    public void InitializeDynamicSpawnPoint(SpawnPoint spawn, SpawnPoint parentSpawn)
    {
        for (int p = m_spawnPoints.Count; p <= spawn.m_index; ++p)
        {
            m_spawnPoints.Add(null);
        }
        m_activeSpawnPointCount++;
        m_spawnPoints[spawn.m_index] = spawn;
        spawn.InitializeDynamic(parentSpawn);
    }

    /// <summary>
    /// Stops hint visuals and ambience and saves progress before the level script cleans up.
    /// </summary>
    public void Cleanup()
    {
        UISystem.Get().m_buildingPanel.m_cakeButton.StopFlashing();
        UISystem.Get().m_tutorialPanel.SetVisible(false);
        AudioEngine.KillInstance(m_activeAmbientSound);

        PlayerProgress.Save();

        if (m_levelScript != null)
        {
            m_levelScript.Cleanup();
        }
    }

    public void LevelScriptSpecialMessage(string msg)
    {
        LevelScriptSpecialMessage(msg, null);
    }

    /// <summary>
    /// Does nothing when the level has no script.
    /// </summary>
    public void LevelScriptSpecialMessage(string msg, System.Object obj)
    {
        if (m_levelScript != null)
        {
            m_levelScript.SpecialMessage(msg, obj);
        }
    }

    /// <summary>
    /// t rises from 0 to 1 as timeRemaining falls from C_TRANSITION_TIME to 0. For example, a
    /// quarter of the time remaining gives t 0.75. m_isDay already names the phase being entered,
    /// so day fades in from the night tint.
    /// </summary>
    public void TransitionUpdate(float timeRemaining)
    {
        float t = (GameConstants.C_TRANSITION_TIME - timeRemaining) / GameConstants.C_TRANSITION_TIME;

        Color color;
        if (GameSystem.Get().m_isDay)
        {
            color = Color.Lerp(GameConstants.C_NIGHT_TINT_BACKGROUND, GameConstants.C_DAY_TINT, t);            
        }
        else
        {
            color = Color.Lerp(GameConstants.C_DAY_TINT, GameConstants.C_NIGHT_TINT_BACKGROUND, t);            
        }

        for (int i = 0; i < m_tiledMeshes.Count; ++i)
        {
            m_tiledMeshes[i].material.color = color;
        }

        for (int d = 0; d < m_doodadSpriteRenders.Count; ++d)
        {
            // Adds the tint's difference from white to each doodad's own colour, so a white tint
            // leaves a doodad at its initial colour and darker tints subtract per channel.
            m_doodadSpriteRenders[d].color = (m_doodadInitialTintColors[d] + color - Color.white);
        }

        for (int s = 0; s < m_spawnPoints.Count; ++s)
        {
            m_spawnPoints[s].m_spriteRenderer.color = color;
        }
    }

    /// <summary>
    /// Retrieval starts only if cake chunks are active. Otherwise the day is finished at once.
    /// </summary>
    public void TransitionToDay()
    {
        AudioEngine.KillInstance(m_activeAmbientSound);
        m_activeAmbientSound = AudioEngine.Play(m_dayAmbience);

        if (m_levelScript != null)
        {
            m_levelScript.TransitionToDay();
        }

        if (UnitSystem.Get().m_activeCakeChunks.Count > 0)
        {
            StartCakeRetrieval();
        }
        else
        {
            CakeRetrievalComplete();
        }
    }

    /// <summary>
    /// Raises the scared state that Think clears when spawning actually starts.
    /// </summary>
    public void TransitionToNight()
    {
        AudioEngine.KillInstance(m_activeAmbientSound);
        m_activeAmbientSound = AudioEngine.Play(m_nightAmbience);

        UISystem.Get().m_resourcesPanel.StartScared();
        StartSpawningTimer();
    }

    private void StartSpawningTimer()
    {
        // Every listed spawn point must report SpawningComplete before the night can end.
        m_activeSpawnPointCount = m_spawnPoints.Count;
        m_waitingForSpawnTimer = true;
        
    }

    /// <summary>
    /// Each call counts one spawner as finished for the night.
    /// </summary>
    public void SpawningComplete()
    {
        m_activeSpawnPointCount--;
    }

    /// <summary>
    /// Night previews use day index current day − 1, so nothing is shown before day 1. Spawn points
    /// with no entry for that index add no wave data, but their flyer and grasshopper lines are
    /// still refreshed.
    /// </summary>
    public void UpdateWavePreviews()
    {
        UISystem ui = UISystem.Get();
        int gameDayIndex = GameSystem.Get().m_currentDay - 1;
        if (gameDayIndex < 0)
        {
            return;
        }
        else
        {
            ui.m_spawnPreviewPanel.ClearWaveData();
            for (int p = 0; p < m_spawnPoints.Count; ++p)
            {
                if (gameDayIndex < m_spawnPoints[p].m_spawnNights.Count)
                {
                    SpawnNight spawnNight = m_spawnPoints[p].m_spawnNights[gameDayIndex];
                    ui.m_spawnPreviewPanel.AddWaveData(spawnNight);

                    m_spawnPoints[p].m_flyerPathingLine.SetVisible(m_spawnPoints[p].HasPathingType(PathingType.flyer));
                    m_spawnPoints[p].m_grasshopperPathingLine.SetVisible(m_spawnPoints[p].HasPathingType(PathingType.grasshopper));
                }
                else
                {
                    m_spawnPoints[p].m_flyerPathingLine.SetVisible(m_spawnPoints[p].HasPathingType(PathingType.flyer));
                    m_spawnPoints[p].m_grasshopperPathingLine.SetVisible(m_spawnPoints[p].HasPathingType(PathingType.grasshopper));
                }
            }
        }
    }

    /// <summary>
    /// Builds a ground path from every spawn point to the proposed destination and passes each path
    /// to the level script's message. Flyer paths are shown only while placing the cake;
    /// grasshopper paths are shown whenever the spawn point has that type.
    /// </summary>
    public void UpdatePathVisualsWithNewPath(GridCoords destOriginPoint, GridCoords destFootprint, bool placingCake)
    {
        for (int p = 0; p < m_spawnPoints.Count; ++p)
        {
            Pathing pathing = new Pathing(m_spawnPoints[p].m_gridPosition, destOriginPoint, destFootprint, PathingType.ground);
            m_spawnPoints[p].UpdatePathVisual(pathing, PathingType.ground);

            LevelScriptSpecialMessage("Level06StartFlashingRocks", pathing);

            if (placingCake &&
                m_spawnPoints[p].HasPathingType(PathingType.flyer))
            {
                pathing = new Pathing(m_spawnPoints[p].m_gridPosition, destOriginPoint, destFootprint, PathingType.flyer);
                m_spawnPoints[p].UpdatePathVisual(pathing, PathingType.flyer);
                m_spawnPoints[p].m_flyerPathingLine.SetVisible(true);
            }
            if (m_spawnPoints[p].HasPathingType(PathingType.grasshopper))
            {
                pathing = new Pathing(m_spawnPoints[p].m_gridPosition, destOriginPoint, destFootprint, PathingType.grasshopper);
                m_spawnPoints[p].UpdatePathVisual(pathing, PathingType.grasshopper);
                m_spawnPoints[p].m_grasshopperPathingLine.SetVisible(true);
            }
        }
    }

    /// <summary>
    /// Clears all three path types, stops error flashing and tells the level script to stop its own
    /// flashing.
    /// </summary>
    public void ResetPathVisuals()
    {
        for (int p = 0; p < m_spawnPoints.Count; ++p)
        {
            m_spawnPoints[p].ResetPathVisual(PathingType.ground);
            m_spawnPoints[p].ResetPathVisual(PathingType.flyer);
            m_spawnPoints[p].ResetPathVisual(PathingType.grasshopper);
        }
        StopSpawnPointPathErrorFlashing();
        LevelScriptSpecialMessage("Level06StopFlashingRocks");
    }

    public void StartSpawnPointPathErrorFlashing()
    {
        for (int p = 0; p < m_spawnPoints.Count; ++p)
        {
            m_spawnPoints[p].m_pathingLine.StartErrorFlashing();
        }
    }

    public void StopSpawnPointPathErrorFlashing()
    {
        for (int p = 0; p < m_spawnPoints.Count; ++p)
        {
            m_spawnPoints[p].m_pathingLine.StopErrorFlashing();
        }
    }

    /// <summary>
    /// Tower ranges and coverage are updated once, after every spawn point has its new path.
    /// </summary>
    public void RecalculatePaths()
    {
        for (int p = 0; p < m_spawnPoints.Count; ++p)
        {
            m_spawnPoints[p].RecalculatePath();
        }
        UnitSystem.Get().UpdateTowerRangesAndCoverage();
    }

    /// <summary>
    /// Fails on the first spawn point with no ground route to the cake footprint. With no spawn
    /// points the result is true.
    /// </summary>
    public bool ValidatePlacementForCakePosition(GridCoords cakePosition, GridCoords cakeFootprint)
    {
        for (int p = 0; p < m_spawnPoints.Count; ++p)
        {
            Pathing newPath = new Pathing(m_spawnPoints[p].m_gridPosition, cakePosition, cakeFootprint, PathingType.ground);
            if (!newPath.m_pathFound)
            {
                return false;
            }
        }            
        return true;
    }

    /// <summary>
    /// Before the cake exists, paths count as valid.
    /// </summary>
    public bool ArePathsValid()
    {
        StructureUnit cake = UnitSystem.Get().m_cakeUnit;
        if (!cake)
        {
            return true;
        }
        return ValidatePlacementForCakePosition(cake.m_gridPosition, cake.m_footprint);        
    }

    /// <summary>
    /// Each night is replaced by its Copy() in a new list, so the caller's list object is never
    /// shared with the spawn point. The wave previews are then rebuilt.
    /// </summary>
    public void UpdateSpawnPointData(int index, List<SpawnNight> spawnNights)
    {
        List<SpawnNight> deepCopy = new List<SpawnNight>();
        for (int i = 0; i < spawnNights.Count; ++i)
        {
            deepCopy.Add(spawnNights[i].Copy());
        }
        m_spawnPoints[index].m_spawnNights = deepCopy;
        UpdateWavePreviews();
    }

    public void UnregisterSpawnPoint(SpawnPoint spawn)
    {
        m_spawnsToUnregister.Add(spawn);
    }

    /// <summary>
    /// Chunks inside the cake's footprint are absorbed first. Workers are needed only when the
    /// active chunk count exceeds the number absorbed, and the ready button stays disabled while
    /// they work.
    /// </summary>
    private void StartCakeRetrieval()
    {
        UnitSystem us = UnitSystem.Get();

        int absorbedCakeSlices = us.m_cakeUnit.m_cakeComponent.AbsorbCakeSlicesWithinFootprint();
        if (us.m_activeCakeChunks.Count > absorbedCakeSlices)
        {
            m_spawningCakeRetrievalEggbrids = true;
            m_cakeRetrievalComplete = false;
            m_nextEggSpawnLoop = 5;
            UISystem.Get().m_readyDefendButton.ReadyButtonSetEnabled(false);
        }
        else
        {
            CakeRetrievalComplete();
        }
    }

    /// <summary>
    /// Keeps the earliest spawn point among ties and returns null when even the best has no
    /// unclaimed slices on its path.
    /// </summary>
    private SpawnPoint SpawnPointWithMostUnclaimedCakeSlicesOnItsPath()
    {
        SpawnPoint bestSpawn = m_spawnPoints[0];
        int slices = m_spawnPoints[0].UnclaimedCakeSlicesOnPath();
        for (int s = 1; s < m_spawnPoints.Count; ++s)
        {
            int unclaimedSlicesOnPath = m_spawnPoints[s].UnclaimedCakeSlicesOnPath();
            if (unclaimedSlicesOnPath > slices)
            {
                bestSpawn = m_spawnPoints[s];
                slices = unclaimedSlicesOnPath;
            }
        }
        if (slices > 0)
        {
            return bestSpawn;
        }
        return null;
    }

    /// <summary>
    /// With five gold entries, for example, reaching day 6 ends the level as a win. Earlier days
    /// reopen building and, outside tutorials, the ready button.
    /// </summary>
    private void CakeRetrievalComplete()
    {
        GameSystem gs = GameSystem.Get();

        m_cakeRetrievalComplete = true;
        if (gs.m_currentDay > m_dayCount)
        {
            // got through whole level
            gs.LevelOver(true);
        }
        else
        {
            
            UISystem.Get().m_buildingPanel.SetBuildingButtonsVisible(true);
            if (!m_tutorialLevel)
            {
                UISystem.Get().m_readyDefendButton.ReadyButtonSetEnabled(true);
            }
        }
    }

    public FVector2 GetOffscreenPosition()
    {
        return m_offscreenPosition;
    }

    /// <summary>
    /// Arms both hint timers from the current Time.time, unless hints are off for this level,
    /// already shown five times, or a replay is running.
    /// </summary>
    public void StartPlaceCakeHintTimer()
    {
        if (m_placeCakeHint &&
            PlayerProgress.PlaceCakeHintCount() < C_CAKE_HINT_MAX_TIMES && !GameSystem.Get().m_replayMode)
        {
            m_cakeHintActive = true;
            m_cakeHintButtonFlashTimerActive = true;
            m_cakeHintTutorialPopupTimerActive = true;
            m_cakeHintButtonFlashTriggerTime = Time.time + C_CAKE_HINT_BUTTON_FLASH_TIMER;
            m_cakeHintTutorialPopupTriggerTime = Time.time + C_CAKE_HINT_TUTORIAL_POPUP_TIMER;
        }
    }

    /// <summary>
    /// Loads the level's spawn data from Resources and collects each distinct creep id across all
    /// spawn points, nights, waves and swarm patterns. The ids are returned in almanac page order;
    /// ids missing from the almanac follow in the order they were found.
    /// </summary>
    public static List<string> CreepTypesForLevel(string levelID)
    {
        List<string> creeps = new List<string>();
        string levelName = levelID;
        SpawnData spawnData = new SpawnData(UnityEngine.Resources.Load(GameConstants.C_SPAWN_DATA_DIR_RESOURCES + levelName) as TextAsset);
        for (int s = 0; s < spawnData.spawnPoints.Count; ++s)
        {
            SpawnPointData spawn = spawnData.spawnPoints[s];
            for (int n = 0; n < spawn.spawnNights.Count; ++n)
            {
                for (int w = 0; w < spawn.spawnNights[n].m_waves.Count; ++w)
                {
                    SwarmPattern sp = UnitSystem.Get().SwarmPatternFromId(spawn.spawnNights[n].m_waves[w].m_swarmPattern);
                    for (int c = 0; c < sp.m_creeps.Count; ++c)
                    {
                        if (!creeps.Contains(sp.m_creeps[c].m_id))
                        {
                            creeps.Add(sp.m_creeps[c].m_id);
                        }
                    }
                }
            }
        }
        // Sort them by position in almanac
        List<string> almanacOrderedArray = new List<string>();
        List<CreepAlmanacData> creepsInAlmanac = UISystem.Get().m_almanacPanel.m_creepPageOrder;
        for (int c = 0; c < creepsInAlmanac.Count; ++c)
        {
            if(creeps.Contains(creepsInAlmanac[c].m_creep.m_id))
            {
                almanacOrderedArray.Add(creepsInAlmanac[c].m_creep.m_id);
            }
        }
        // Add any creeps that aren't in the almanac. can happen in demo
        for (int c = 0; c < creeps.Count; ++c)
        {
            if (!almanacOrderedArray.Contains(creeps[c]))
            {
                almanacOrderedArray.Add(creeps[c]);
            }
        }
        return almanacOrderedArray;
    }
    /// <summary>
    /// Each wave adds its pattern's creep count times the wave count. For example, a 3-creep
    /// pattern with count 4 adds 12.
    /// </summary>
    public static int SpawnCountForLevel(string levelID)
    {
        int totalCreeps = 0;
        string levelName = levelID;
        SpawnData spawnData = new SpawnData(UnityEngine.Resources.Load(GameConstants.C_SPAWN_DATA_DIR_RESOURCES + levelName) as TextAsset);
        for (int s = 0; s < spawnData.spawnPoints.Count; ++s)
        {
            SpawnPointData spawn = spawnData.spawnPoints[s];
            for (int n = 0; n < spawn.spawnNights.Count; ++n)
            {
                for (int w = 0; w < spawn.spawnNights[n].m_waves.Count; ++w)
                {
                    SwarmPattern sp = UnitSystem.Get().SwarmPatternFromId(spawn.spawnNights[n].m_waves[w].m_swarmPattern);
                    totalCreeps += sp.m_creeps.Count * spawn.spawnNights[n].m_waves[w].m_count;
                }
            }
        }
        return totalCreeps;
    }
    /// <summary>
    /// Each creep adds its spice transform count times the wave count. For example, creeps holding
    /// 2 and 1 transforms in a wave of count 5 add 15.
    /// </summary>
    public static int TotalSpiceInLevel(string levelID)
    {
        int totalSpice = 0;
        string levelName = levelID;
        SpawnData spawnData = new SpawnData(UnityEngine.Resources.Load(GameConstants.C_SPAWN_DATA_DIR_RESOURCES + levelName) as TextAsset);
        for (int s = 0; s < spawnData.spawnPoints.Count; ++s)
        {
            SpawnPointData spawn = spawnData.spawnPoints[s];
            for (int n = 0; n < spawn.spawnNights.Count; ++n)
            {
                for (int w = 0; w < spawn.spawnNights[n].m_waves.Count; ++w)
                {                    
                    SwarmPattern sp = UnitSystem.Get().SwarmPatternFromId(spawn.spawnNights[n].m_waves[w].m_swarmPattern);
                    for (int c = 0; c < sp.m_creeps.Count; ++c)
                    {
                        totalSpice += sp.m_creeps[c].m_spiceTransforms.Count * spawn.spawnNights[n].m_waves[w].m_count;
                    }
                }
            }
        }        
        return totalSpice;
    }
    /// <summary>
    /// The number of days is the longest night list of any spawn point. For example, lists of 4, 6
    /// and 5 nights give 6.
    /// </summary>
    public static int NumberOfDaysForLevel(string levelID)
    {
        int totalDays = 0;
        string levelName = levelID;
        SpawnData spawnData = new SpawnData(UnityEngine.Resources.Load(GameConstants.C_SPAWN_DATA_DIR_RESOURCES + levelName) as TextAsset);
        for (int s = 0; s < spawnData.spawnPoints.Count; ++s)
        {
            totalDays = Mathf.Max(totalDays, spawnData.spawnPoints[s].spawnNights.Count);
        }
        return totalDays;
    }
}
