/*
 * Runs one enemy spawn location. It loads authored nights or endless tuning from spawn data,
 * computes paths from its grid square to the cake for each movement type, draws them as lines, and
 * releases waves of swarms on game-loop timing. Initialize or InitializeDynamic must run before
 * RecalculatePath, and StartSpawn before Think. Think then steps through CurrentNight's waves,
 * spawning one whole swarm pattern per step, and calls StopSpawn once the waves run out. In
 * endless mode the night is one growing wave list that GenerateEndlessWaves tops up block by
 * block, keeping at least twelve waves queued after the current one.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    /// <summary>
    /// Authored waves per night, indexed by day minus one. PopulateSpawnData replaces this list
    /// with copies taken from spawn data.
    /// </summary>
    public List<SpawnNight> m_spawnNights = new List<SpawnNight>();
    /// <summary>
    /// Selects which entry of the spawn data lists this point reads. Dynamic spawn points ignore it
    /// and read the first entry.
    /// </summary>
    public int m_index;
    /// <summary>
    /// When false, FrameUpdate skips the lines and UpdatePathVisual clears them instead of drawing.
    /// </summary>
    public bool m_displayPathingVisuals = true;
    public PathingLine m_pathingLine;
    public PathingLine m_flyerPathingLine;
    public PathingLine m_grasshopperPathingLine;
    public UILabel m_pathLengthLabel;
    /// <summary>
    /// Filled by RecalculatePath, where the dynamicGround key holds the same Pathing object as
    /// ground. Until then it is empty and GetPath returns null.
    /// </summary>
    private Dictionary<PathingType, Pathing> m_paths = new Dictionary<PathingType, Pathing>();
    public SpawnPointUI m_spawnPointUI;
    public AudioData m_creepSpawnSound;
    /// <summary>
    /// Index 0 is the regular worm. Index 1 is used only when the worm level is at least 2 and the
    /// block strength reaches the super-worm minimum.
    /// </summary>
    public List<SwarmPattern> m_wormPatterns;
    public QueenAntEggs m_queenEggs;
    public SpriteRenderer m_spriteRenderer;
    private FixedPoint m_endlessRestDuration = (FixedPoint)0;
    /// <summary>
    /// The single night used in endless mode. Generated waves are appended to it and it is read in
    /// place of any authored night.
    /// </summary>
    private SpawnNight m_endlessNight = new SpawnNight();
    /// <summary>
    /// Block index chosen by the last generated block. A value of -1 means none yet, so any fitting
    /// block may be picked.
    /// </summary>
    private int m_endlessLastBlockUsed = -1;

    /// <summary>
    /// Initialize gives every PathingType an empty list here, and RecalculatePath rebuilds them.
    /// </summary>
    public Dictionary<PathingType, List<GridCoords>> m_pathWaypoints { get; private set; } // Lists of positions where the path turns, per pathing type. Match grid coords. Location in the list indicates when the path turns

    /// <summary>
    /// Game loop at or after which Think next acts. StartSpawn sets it to 0, so the first Think
    /// after it acts for any non-negative game loop.
    /// </summary>
    public int m_nextSpawnLoop { get; private set; }
    /// <summary>
    /// Endless blocks that survived filtering, stored in reverse of the data's order.
    /// </summary>
    public List<EndlessSpawnBlockData> m_endlessSpawnBlocks { get; private set; }
    /// <summary>
    /// True only for spawn points set up through InitializeDynamic. Their ground units path with
    /// the parent spawn, and StopSpawn hides and unregisters them.
    /// </summary>
    public bool m_dynamic { get; private set; }
    public SpawnPoint m_dynamicParentSpawn { get; private set; }

    /// <summary>
    /// Minimum number of waves GenerateEndlessWaves keeps queued after the current wave.
    /// </summary>
    private const int C_FUTURE_WAVES_TO_GEN = 12;

    /// <summary>
    /// Square the spawn point sits on, taken from the transform in Initialize. Units spawn at this
    /// position and every path starts from it.
    /// </summary>
    public GridCoords m_gridPosition;

    /// ===============================
    /// private variables
    private bool m_isSpawning;
    /// <summary>
    /// Zero-based: StartSpawn sets it to the game's day minus one, so day 1 reads night 0.
    /// </summary>
    private int m_currentDayIndex;
    private int m_currentWaveIndex;
    /// <summary>
    /// Spawn steps done in the current wave, each releasing a whole swarm pattern. A value of 0
    /// also means Think is in the pause before the wave, when the countdown is shown.
    /// </summary>
    private int m_spawnCountThisWave;

    // these are defaults that are set when the endless data is populated
    private int m_endlessBaseSTR;
    /// <summary>
    /// Lowered by GenerateEndlessWaves after each block past the first, never below the floor.
    /// PopulateEndlessSpawnData restores it from data.
    /// </summary>
    private int m_endlessSTRPerBlock;
    private int m_endlessSTRPerBlockFloor;
    private int m_endlessSTRPerBlockReduction;
    private int m_endlessRestStartBlock;
    /// <summary>
    /// A rest falls on the start block and then once every this many blocks.
    /// </summary>
    private int m_endlessRestBlocksPerRest;
    private int m_endlessWormStartBlock;
    private int m_endlessWormBlocksPerWorm;
    /// <summary>
    /// Extra random spacing, 0 up to this value inclusive, added to each gap between worms.
    /// </summary>
    private int m_endlessWormBlocksPerWormRand;
    private FixedPoint m_endlessWormWaveDelay;
    private int m_endlessWormLevel;
    private int m_endlessWormSuperWormMinSTR;

    // generated data
    private int m_endlessLastBlockSTR;
    private int m_endlessBlocksGenerated;
    /// <summary>
    /// Running wave number, used only to label the debug log.
    /// </summary>
    private int m_endlessTotalWaves;
    /// <summary>
    /// Block number that gets the next worm wave. A value of 0 means none is scheduled yet.
    /// </summary>
    private int m_endlessNextWormBlock;

    /// ===============================

    private void Awake()
    {
        // Created here so the list exists even if PopulateEndlessSpawnData never runs.
        m_endlessSpawnBlocks = new List<EndlessSpawnBlockData>();
        m_dynamic = false;
    }

    /// <summary>
    /// Must run before RecalculatePath, which reads m_gridPosition and m_pathWaypoints. It also
    /// clears the dynamic flag.
    /// </summary>
    public void Initialize()
    {
        m_nextSpawnLoop = 0;
        m_dynamic = false;

        // set up UI
        m_spawnPointUI.SetAnchoredPositionRaw(Level.Get().m_spawnPointUIPosition);

        m_pathWaypoints = new Dictionary<PathingType, List<GridCoords>>();
        // One empty list per PathingType, so a lookup by any type, including dynamicGround, finds
        // an entry.
        foreach (PathingType pathType in System.Enum.GetValues(typeof(PathingType)))
        {
            m_pathWaypoints[pathType] = new List<GridCoords>();
        }

        m_gridPosition = Grid.Get().GetGridCoordsFromWorldPosition((FVector2)transform.position);
    }

    public void InitializeDynamic(SpawnPoint parentSpawn)
    {
        // Initialize resets m_dynamic to false, so the flag must be set after this call.
        Initialize();
        m_dynamic = true;

        m_dynamicParentSpawn = parentSpawn;
    }

    public void FrameUpdate()
    {
        // Only the path lines update per frame. Spawning happens in Think.
        if (m_displayPathingVisuals)
        {
            m_pathingLine.FrameUpdate();
            m_flyerPathingLine.FrameUpdate();
            m_grasshopperPathingLine.FrameUpdate();
        }
    }

    public void Think()
    {
        GameSystem gameSystem = GameSystem.Get();
        UnitSystem unitSystem = UnitSystem.Get();
        if (m_isSpawning)
        {
            int currentLoop = gameSystem.m_gameLoop;
            // Until the scheduled loop arrives, Think only refreshes the countdown in the else
            // branch below.
            if (currentLoop >= m_nextSpawnLoop)
            {
                // The countdown is zeroed whenever a scheduled step comes due.
                m_spawnPointUI.SetRemainingTime((FixedPoint)0);

                SpawnNight spawnNight = CurrentNight();

                if (m_currentWaveIndex < spawnNight.m_waves.Count)
                {
                    // spawn!
                    SpawnWave wave = spawnNight.m_waves[m_currentWaveIndex];
                    SwarmPattern swarmPattern = unitSystem.SwarmPatternFromId(wave.m_swarmPattern);

                    // While the wave has spawn steps left, one step is spawned. Otherwise this
                    // Think only schedules the next wave.
                    if (m_spawnCountThisWave < wave.m_count)
                    {
                        // One unit per swarm point, paired by index with m_creeps, so the pattern
                        // needs at least as many creeps as points. Every unit starts at this
                        // spawn's position, and the point's offset is handed to SetPath.
                        for (int i = 0; i < swarmPattern.m_swarmPoints.Count; i++)
                        {
                            EnemyUnit spawnUnit = swarmPattern.m_creeps[i];
                            FVector2 swarmOffset = (FVector2)swarmPattern.m_swarmPoints[i].position;
                            EnemyUnit unit = unitSystem.SpawnUnit(spawnUnit, (FVector2)m_gridPosition) as EnemyUnit;

                            // Dynamic spawns turn their ground units into dynamicGround units and
                            // pass the parent spawn with this spawn's own ground waypoint list.
                            // Other units path from this spawn with no waypoint list.
                            if (m_dynamic)
                            {
                                if (unit.m_pathingType == PathingType.ground)
                                {
                                    unit.m_pathingType = PathingType.dynamicGround;
                                }
                                unit.SetPath(m_dynamicParentSpawn, swarmOffset, m_pathWaypoints[PathingType.ground]);
                            }
                            else
                            {
                                unit.SetPath(this, swarmOffset, null);
                            }

                            // Keeps the spawn preview panel's remaining creep count in step with
                            // each unit released.
                            UISystem.Get().m_spawnPreviewPanel.DecrementCreepCount(unit);
                        }
                        m_spawnCountThisWave++;

                        // set up spawn timings for next unit and update UI
                        m_nextSpawnLoop = currentLoop + wave.m_spawnDelayLoops;

                        // trigger queen's egg, if any
                        if (m_queenEggs != null)
                        {
                            m_queenEggs.HatchEgg();
                        }

                        // trigger spawn sound
                        if (m_creepSpawnSound != null)
                        {
                            AudioEngine.Play(m_creepSpawnSound);
                        }
                        // Shows the spawn steps still to come. For example, a count of 5 shows 3
                        // after the second step.
                        m_spawnPointUI.SetCount(wave.m_count - m_spawnCountThisWave);
                    }
                    else
                    {
                        // set next wave variables
                        m_nextSpawnLoop = currentLoop + wave.m_waveDelayLoops - wave.m_spawnDelayLoops;
                        // The delay set above subtracts spawnDelay because the last spawn already
                        // scheduled this Think spawnDelay loops after it. With spawnDelay 10,
                        // waveDelay 60 and the last spawn at loop 100, this runs at 110 and
                        // schedules 160, which is 60 loops after that spawn.
                        m_currentWaveIndex++;
                        m_spawnCountThisWave = 0;

                        // if the next wave is part of the endless mode, generate new endless waves
                        if (gameSystem.m_endlessMode)
                        {
                            // Runs after the index advances, so the queue is topped up relative to
                            // the new current wave.
                            GenerateEndlessWaves();
                        }

                        if (m_currentWaveIndex < spawnNight.m_waves.Count)
                        {
                            // update UI
                            SetNextCreepOnUI(m_currentWaveIndex);
                        }
                        else
                        {
                            // No wave follows, so the spawn UI is hidden while the final delay
                            // runs out.
                            m_spawnPointUI.SetVisible(false);
                        }
                    }
                }
                else
                {
                    // Reached on the first due Think after the last wave ends, so the final wave's
                    // delay still elapses before stopping.
                    StopSpawn();
                }
            }
            else
            {
                // only update the timer between waves
                if (m_spawnCountThisWave == 0)
                {
                    // Example: a next spawn at loop 160 with the current loop at 130 shows the
                    // time for 30 loops.
                    m_spawnPointUI.SetRemainingTime(FixedPoint.GameLoopsToTime(m_nextSpawnLoop - currentLoop));
                }
            }
        }
    }

    public void StartSpawn()
    {
        GameSystem gameSystem = GameSystem.Get();
        m_currentDayIndex = gameSystem.m_currentDay - 1;
        // In endless mode any day spawns, because CurrentNight then ignores the day index.
        if (m_currentDayIndex < m_spawnNights.Count || gameSystem.m_endlessMode)
        {
            m_isSpawning = true;
            m_currentWaveIndex = 0;
            m_spawnCountThisWave = 0;
            m_nextSpawnLoop = 0;

            // if in endless mode, destroy the endless wave output file before starting the first night
            if (gameSystem.m_endlessMode)
            {
                // GenerateEndlessWaves opens the debug log in append mode. Deleting it here makes
                // each run start a fresh log.
                if (gameSystem.m_debuggingEnabled && gameSystem.m_logEndlessWavesToFile && GameSystem.GetPlatformType() == PlatformType.desktop)
                {
                    if (System.IO.File.Exists("EndlessWaveData.txt"))
                    {
                        System.IO.File.Delete("EndlessWaveData.txt");
                    }
                }

                // Clearing the last block lets the first block of this run be any block that fits.
                m_endlessLastBlockUsed = -1;

                // Fills the endless night before the UI reads its first wave below.
                GenerateEndlessWaves();
            }

            // A night with no waves here shows nothing, and Think stops the spawn.
            if (CurrentNight().m_waves.Count > 0)
            {
                SetNextCreepOnUI(0);
            }
        }
        else
        {
            // There is no authored night for this day, so spawning stops at once. This still
            // reports completion to the Level.
            StopSpawn();
        }
    }

    public void StopSpawn()
    {
        m_isSpawning = false;
        Level.Get().SpawningComplete();

        if (m_dynamic)
        {
            // Dynamic spawn points are hidden and taken off the level's list once they finish.
            m_spriteRenderer.enabled = false;
            Level.Get().UnregisterSpawnPoint(this);
        }
    }

    private void SetNextCreepOnUI(int currentWave)
    {
        SpawnNight spawnNight = CurrentNight();
        SwarmPattern swarmPattern = UnitSystem.Get().SwarmPatternFromId(spawnNight.m_waves[currentWave].m_swarmPattern);
        m_spawnPointUI.SetSwarmPattern(swarmPattern);
        m_spawnPointUI.SetCount(spawnNight.m_waves[currentWave].m_count);

        if (currentWave > 0)
        {
            // The total shown is the delay after the previous wave, which is the wait before this
            // one. The first wave shows 0.
            m_spawnPointUI.SetTotalTime(FixedPoint.GameLoopsToTime(spawnNight.m_waves[currentWave - 1].m_waveDelayLoops));
        }
        else
        {
            m_spawnPointUI.SetTotalTime((FixedPoint)0);
        }
        m_spawnPointUI.SetVisible(true);
    }

    public void UpdatePathVisual(Pathing path, PathingType pathType = PathingType.ground)
    {
        // A missing path or hidden visuals clears the matching line. dynamicGround matches no case
        // and leaves nothing to clear.
        if (path == null || m_displayPathingVisuals == false)
        {
            switch (pathType)
            {
                case PathingType.ground:
                    {
                        m_pathingLine.SetPoints(new List<Vector3>());
                        return;
                    }
                case PathingType.flyer:
                    {
                        m_flyerPathingLine.SetPoints(new List<Vector3>());
                        return;
                    }
                case PathingType.grasshopper:
                    {
                        m_grasshopperPathingLine.SetGrasshopperPoints(new List<List<Vector3>>());
                        return;
                    }
            }
            return;
        }

        Grid grid = Grid.Get();
        // Ground height comes from each line object's local z. Grasshopper hops use
        // m_grasshopperFlyZ instead.
        float z = 0;
        switch (pathType)
        {
            case PathingType.ground:
                {
                    z = m_pathingLine.transform.localPosition.z;
                    break;
                }
            case PathingType.flyer:
                {
                    z = m_flyerPathingLine.transform.localPosition.z;
                    break;
                }
            case PathingType.grasshopper:
                {
                    z = m_grasshopperPathingLine.transform.localPosition.z;
                    break;
                }
        }

        // Alternates ground segment, flying segment, ground segment, with a split at every hop.
        List<List<Vector3>> grasshopperLines = new List<List<Vector3>>();
        List<Vector3> line = new List<Vector3>();
        Vector3 pos;
        // Step between the two most recent walked squares, used to nudge a ground line's end
        // before a diagonal hop.
        Vector2 diffFromPrevious = new Vector2();

        bool wasGrasshopping = false;
        if (pathType == PathingType.grasshopper)
        {
            for (int i = 0; i < path.m_path.Count; i++)
            {
                // if we're a grasshopper that is skipping squares, break the line
                if (i > 0 && GridCoords.ManhattanDistance(path.m_path[i], path.m_path[i - 1]) > 1)
                {
                    // A step longer than one square in Manhattan distance is a hop. For the path
                    // (0,0),(1,0),(3,0), the hop at index 2 closes the ground line [(0,0),(1,0)],
                    // adds a flying line from (1,0) to (3,0) at fly height, and starts a new
                    // ground line at (3,0).
                    bool wasDiagonalHop = false;
                    Vector2 incomingHopDiff = new Vector2();
                    if (i > 1)
                    {
                        // The incoming move spans the two steps ending at this square. It counts
                        // as diagonal when both axes change.
                        incomingHopDiff = (Vector2)(path.m_path[i] - path.m_path[i - 2]);
                        if (incomingHopDiff.x != 0 &&
                            incomingHopDiff.y != 0)
                        {
                            wasDiagonalHop = true;
                        }
                    }

                    bool isDiagonalHop = false;
                    Vector2 outgoingHopDiff = new Vector2();
                    if (i < path.m_path.Count - 1)
                    {
                        // The outgoing move spans from the hop's origin to the next square. It is
                        // left zero at the path's last square.
                        outgoingHopDiff = (Vector2)(path.m_path[i + 1] - path.m_path[i - 1]);
                        if (outgoingHopDiff.x != 0 &&
                            outgoingHopDiff.y != 0)
                        {
                            isDiagonalHop = true;
                        }
                    }

                    // add new segment ahead of time for nonuniform line width visual fix
                    if (wasDiagonalHop && !wasGrasshopping)
                    {
                        // After a walk, the last ground point is pushed half a line width further
                        // along the previous step.
                        line[line.Count - 1] += (Vector3)(diffFromPrevious * m_grasshopperPathingLine.m_lineRenderer.widthMultiplier * 0.5f);
                    }
                    grasshopperLines.Add(line);
                    line = new List<Vector3>();

                    // add position at the square of origin at flying height
                    pos = (Vector3)grid.WorldPositionForCenterOfGridBox(path.m_path[i - 1]);
                    pos.z = m_grasshopperPathingLine.m_grasshopperFlyZ;
                    // The flying line's start is shifted half a width. If the previous hop was
                    // diagonal it moves against this hop's direction; otherwise it moves toward
                    // the turn between the walk and the hop.
                    if (wasDiagonalHop)
                    {
                        if (wasGrasshopping)
                        {
                            pos += (Vector3)(((Vector2)(path.m_path[i] - path.m_path[i - 1])).normalized * m_grasshopperPathingLine.m_lineRenderer.widthMultiplier * -0.5f);
                        }
                        else
                        {
                            pos += (Vector3)((incomingHopDiff - diffFromPrevious).normalized * m_grasshopperPathingLine.m_lineRenderer.widthMultiplier * 0.5f);
                        }
                    }
                    line.Add(pos);

                    // add position on the square of destination at flying height
                    pos = (Vector3)grid.WorldPositionForCenterOfGridBox(path.m_path[i]);
                    pos.z = m_grasshopperPathingLine.m_grasshopperFlyZ;
                    if (isDiagonalHop)
                    {
                        // The flying line's end is pulled back half a width against the hop
                        // direction when the next move is diagonal.
                        pos += (Vector3)(((Vector2)(path.m_path[i] - path.m_path[i - 1])).normalized * m_grasshopperPathingLine.m_lineRenderer.widthMultiplier * -0.5f);
                    }
                    line.Add(pos);
                    grasshopperLines.Add(line);

                    // add position at the square of origin at ground height
                    line = new List<Vector3>();
                    pos = (Vector3)grid.WorldPositionForCenterOfGridBox(path.m_path[i]);
                    pos.z = z;
                    if (isDiagonalHop)
                    {
                        // The new ground line starts half a width back from the next step's
                        // direction when the next move is diagonal.
                        pos += (Vector3)(((Vector2)(path.m_path[i + 1] - path.m_path[i])).normalized * m_grasshopperPathingLine.m_lineRenderer.widthMultiplier * -0.5f);
                    }
                    line.Add(pos);

                    // Remembers whether this hop ended on a diagonal move, which changes how the
                    // next hop's start is shifted.
                    wasGrasshopping = isDiagonalHop;
                }
                else
                {
                    // The first square has no previous step, so diffFromPrevious keeps its last
                    // value there.
                    if (i > 0)
                    {
                        diffFromPrevious = (Vector2)(path.m_path[i] - path.m_path[i - 1]);
                    }
                    pos = (Vector3)grid.WorldPositionForCenterOfGridBox(path.m_path[i]);
                    pos.z = z;
                    line.Add(pos);
                    wasGrasshopping = false;
                }
            }
            // The trailing ground segment is always added, even when it holds only the last hop's
            // landing point.
            grasshopperLines.Add(line);
        }
        else
        {
            // add each grid position to a flat list
            for (int i = 0; i < path.m_path.Count; i++)
            {
                // Non-grasshopper types draw one polyline through the grid position of each
                // square, all at ground height.
                pos = (Vector3)grid.WorldPositionForCenterOfGridBox(path.m_path[i]);
                pos.z = z;
                line.Add(pos);
            }
        }

        // dynamicGround matches no case, so nothing is drawn for it.
        switch (pathType)
        {
            case PathingType.ground:
                {
                    m_pathingLine.SetPoints(line);
                    break;
                }
            case PathingType.flyer:
                {
                    m_flyerPathingLine.SetPoints(line);
                    break;
                }
            case PathingType.grasshopper:
                {
                    m_grasshopperPathingLine.SetGrasshopperPoints(grasshopperLines);
                    break;
                }
        }
    }

    public void ResetPathVisual(PathingType pathType = PathingType.ground)
    {
        // Redraws from the stored path, or clears the line when no path is stored.
        UpdatePathVisual(GetPath(pathType), pathType);
    }

    public void RecalculatePath()
    {
        StructureUnit cakeStructure = UnitSystem.Get().m_cakeUnit;
        // Without a cake, every path is dropped so GetPath returns null. The waypoint lists keep
        // their old contents.
        if (cakeStructure == null)
        {
            // disable visuals
            m_paths = new Dictionary<PathingType, Pathing>();
            m_pathingLine.gameObject.SetActive(false);
            m_flyerPathingLine.gameObject.SetActive(false);
            m_grasshopperPathingLine.gameObject.SetActive(false);
            return;
        }

        // Calculate the path from all spawn points to the cake
        foreach (PathingType pathType in System.Enum.GetValues(typeof(PathingType)))
        {
            // dynamicGround is not computed separately. It shares the ground Pathing object
            // assigned below.
            if (pathType != PathingType.dynamicGround)
            {
                m_paths[pathType] = new Pathing(m_gridPosition, cakeStructure.m_gridPosition, cakeStructure.m_footprint, pathType);
            }
        }
        m_paths[PathingType.dynamicGround] = m_paths[PathingType.ground];

        // Dynamic spawn points compute paths and waypoints but draw no lines and leave the length
        // label alone.
        if (!m_dynamic)
        {
            UpdatePathVisual(GetPath(PathingType.ground));
            UpdatePathVisual(GetPath(PathingType.flyer), PathingType.flyer);
            UpdatePathVisual(GetPath(PathingType.grasshopper), PathingType.grasshopper);

            // The label shows the number of squares in the ground path.
            UpdatePathLength(GetPath(PathingType.ground).m_path.Count);
        }

        // Generate the pathing waypoints
        foreach (PathingType pathType in System.Enum.GetValues(typeof(PathingType)))
        {
            // Emptied first, so a type whose path is not found ends with an empty list. A found
            // path replaces the entry with a new list.
            m_pathWaypoints[pathType].Clear();
            Pathing path = GetPath(pathType);
            if (path != null && path.m_pathFound)
            {
                m_pathWaypoints[pathType] = Util.GeneratePathWaypoints(path);
            }
        }
    }

    public List<SpawnNight> CopySpawnNights(int numNights)
    {
        List<SpawnNight> spawnNights = new List<SpawnNight>();

        // Example: 3 stored nights and numNights 5 give three copies followed by two empty nights.
        // A numNights of 0 gives an empty list.
        for (int i = 0; i < numNights; i++)
        {
            if (i < m_spawnNights.Count)
            {
                spawnNights.Add(m_spawnNights[i].Copy());
            }
            else
            {
                spawnNights.Add(new SpawnNight());
            }
        }
        return spawnNights;
    }

    public void UpdatePathLength(int length)
    {
        m_pathLengthLabel.SetText(length);
    }

    public void SetPathLengthVisible(bool visible)
    {
        m_pathLengthLabel.SetVisible(visible);
    }

    public Pathing GetPath(PathingType pathType)
    {
        Pathing path = null;
        // Leaves null for a type with no stored path, for example before RecalculatePath or after
        // a run with no cake.
        m_paths.TryGetValue(pathType, out path);
        return path;
    }
    public bool GridCoordIsOnPath(GridCoords coords, PathingType pathType)
    {
        Pathing path = GetPath(pathType);
        if (path == null)
        {
            return false;
        }

        // Linear scan over every square of the path.
        for (int i = 0; i < path.m_path.Count; i++)
        {
            if (coords == path.m_path[i])
            {
                return true;
            }
        }

        return false;
    }

    public int UnclaimedCakeSlicesOnPath()
    {
        UnitSystem unitSystem = UnitSystem.Get();
        int count = 0;

        Pathing pathing = GetPath(PathingType.ground);
        if (pathing == null)
        {
            print("No ground path found while checking for unclaimed cake slices");
            return 0;
        }

        for (int i = 0; i < pathing.m_path.Count; i++)
        {
            // Adds up the unclaimed chunks found on each square of the ground path.
            count += unitSystem.UnclaimedCakeChunksInSameSquareAsPosition(pathing.m_path[i]).Count;
        }

        return count;
    }

    public bool HasPathingType(PathingType pathType)
    {
        // Checks only authored nights, not the generated endless night, and returns at the first
        // creep with the type.
        for (int i = 0; i < m_spawnNights.Count; i++)
        {
            for (int j = 0; j < m_spawnNights[i].m_waves.Count; j++)
            {
                SwarmPattern swarmPattern = UnitSystem.Get().SwarmPatternFromId(m_spawnNights[i].m_waves[j].m_swarmPattern);

                for (int k = 0; k < swarmPattern.m_creeps.Count; k++)
                {
                    if (swarmPattern.m_creeps[k].m_pathingType == pathType)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private SpawnNight CurrentNight()
    {
        // Endless mode ignores the day index. Otherwise the index must be in range, which
        // StartSpawn checks before spawning.
        if (GameSystem.Get().m_endlessMode)
        {
            return m_endlessNight;
        }
        return m_spawnNights[m_currentDayIndex];
    }

    public void PopulateSpawnData(SpawnData spawnData)
    {
        // Dynamic spawn points always read the first spawn-point entry, whatever m_index holds.
        if (m_dynamic)
        {
            SpawnPointData spawnPoint = spawnData.spawnPoints[0];
            // Also renames the GameObject after the data entry.
            name = spawnPoint.name;

            m_spawnNights = new List<SpawnNight>();
            for (int i = 0; i < spawnPoint.spawnNights.Count; i++)
            {
                m_spawnNights.Add(spawnPoint.spawnNights[i].Copy());
            }
            return;
        }

        // For an out-of-range index, the method logs and keeps the current nights.
        if (m_index >= spawnData.spawnPoints.Count)
        {
            print("No spawn data found for index " + m_index);
            return;
        }

        SpawnPointData spawnPoint2 = spawnData.spawnPoints[m_index];
        name = spawnPoint2.name;

        m_spawnNights = new List<SpawnNight>();
        for (int j = 0; j < spawnPoint2.spawnNights.Count; j++)
        {
            m_spawnNights.Add(spawnPoint2.spawnNights[j].Copy());
        }
    }

    public void PopulateEndlessSpawnData(EndlessSpawnData spawnData)
    {
        if (m_index >= spawnData.spawnPoints.Count)
        {
            print("No endless spawn data found for index " + m_index);
            return;
        }

        EndlessSpawnPointData spawnPoint = spawnData.spawnPoints[m_index];
        // Copies the tuning values. This also restores m_endlessSTRPerBlock, which generation
        // lowers block by block.
        m_endlessBaseSTR = spawnPoint.baseSTR;
        m_endlessSTRPerBlock = spawnPoint.STRPerBlock;
        m_endlessSTRPerBlockFloor = spawnPoint.STRPerBlockFloor;
        m_endlessSTRPerBlockReduction = spawnPoint.STRPerBlockReduction;
        m_endlessRestStartBlock = spawnPoint.restStartBlock;
        m_endlessRestBlocksPerRest = spawnPoint.restBlocksPerRest;
        m_endlessRestDuration = spawnPoint.restDuration;
        m_endlessWormStartBlock = spawnPoint.wormStartBlock;
        m_endlessWormBlocksPerWorm = spawnPoint.wormBlocksPerWorm;
        m_endlessWormBlocksPerWormRand = spawnPoint.wormBlocksPerWormRand;
        m_endlessWormWaveDelay = spawnPoint.wormWaveDelay;
        m_endlessWormLevel = spawnPoint.wormLevel;
        m_endlessWormSuperWormMinSTR = spawnPoint.wormSuperWormMinSTR;

        m_endlessSpawnBlocks = new List<EndlessSpawnBlockData>();
        // Creep ids allowed in the active level, used to filter swarms below.
        List<string> allowedCreeps = Level.CreepTypesForLevel(GameSystem.Get().m_activeLevelID);

        // Walks blocks from last to first, so the kept blocks end up in reverse order.
        for (int i = spawnPoint.spawnBlocks.Count - 1; i >= 0; i--)
        {
            EndlessSpawnBlockData spawnBlock = spawnPoint.spawnBlocks[i];
            bool addBlock = true;

            // remove invalid swarms from block
            for (int j = 0; j < spawnBlock.spawnWaves.Count; j++)
            {
                EndlessSpawnWaveData spawnWave = spawnBlock.spawnWaves[j];

                // Walks backwards so removals do not shift entries still to be visited. The
                // removals edit the includeSwarms lists held inside spawnData.
                for (int k = spawnWave.includeSwarms.Count - 1; k >= 0; k--)
                {
                    SwarmPattern swarmPattern = UnitSystem.Get().SwarmPatternFromId(spawnWave.includeSwarms[k].id);
                    if (swarmPattern)
                    {
                        for (int l = 0; l < swarmPattern.m_creeps.Count; l++)
                        {
                            // A swarm is dropped if any of its creeps is not allowed here, or, in
                            // the else branch, if its id has no pattern.
                            if (!allowedCreeps.Contains(swarmPattern.m_creeps[l].m_id))
                            {
                                spawnWave.includeSwarms.Remove(spawnWave.includeSwarms[k]);
                                break;
                            }
                        }
                    }
                    else
                    {
                        spawnWave.includeSwarms.Remove(spawnWave.includeSwarms[k]);
                    }
                }

                // if we no longer have any swarms left in this wave, just remove the whole block completely.
                if (spawnWave.includeSwarms.Count == 0)
                {
                    // One wave left without swarms drops the whole block, and the block's later
                    // waves are not checked.
                    addBlock = false;
                    break;
                }
            }

            if (addBlock)
            {
                m_endlessSpawnBlocks.Add(spawnBlock);
            }
        }
    }

    private void GenerateEndlessWaves()
    {
        GameSystem gameSystem = GameSystem.Get();
        // Logging needs debugging on, the log option set, and a desktop platform.
        bool writeDebugInfo = gameSystem.m_debuggingEnabled && gameSystem.m_logEndlessWavesToFile && GameSystem.GetPlatformType() == PlatformType.desktop;

        // Example: at StartSpawn the night is empty and the index is 0, so 12 - (0 - 1) = 13.
        // Later, with 20 waves and the index at 8, 12 - 11 = 1, and at 0 or below nothing is
        // generated.
        int wavesToGenerate = C_FUTURE_WAVES_TO_GEN - (m_endlessNight.m_waves.Count - (m_currentWaveIndex + 1));
        if (wavesToGenerate <= 0)
        {
            return;
        }

        // Continues from the game's stored random state, which is saved back at the end, so
        // generation draws from one shared sequence.
        Random.state = GameSystem.Get().m_randomState;

        // setup when the worm is going to appear the first time
        if (m_endlessWormLevel > 0 && m_endlessNextWormBlock == 0)
        {
            // Random.Range's upper bound is exclusive for ints, so the first worm lands 0 to rand
            // blocks after the start block. For example, start 5 with rand 2 gives block 5, 6 or
            // 7.
            m_endlessNextWormBlock = m_endlessWormStartBlock + Random.Range(0, m_endlessWormBlocksPerWormRand + 1);
        }

        System.IO.StreamWriter writer = null;
        if (writeDebugInfo)
        {
            // Opened in append mode, which is why StartSpawn deletes the file first.
            writer = new System.IO.StreamWriter("EndlessWaveData.txt", true);
        }

        // Whole blocks are generated, so the last block can push the queue past the target.
        while (wavesToGenerate > 0)
        {
            if (writeDebugInfo)
            {
                writer.WriteLine("--------------------------------------------------------------------------------------------------");
                writer.WriteLine("Block: " + m_endlessBlocksGenerated);
            }

            // figure out the STR for this block
            int totalStr;
            // Example: base 1000, per block 300, reduction 50, floor 100 gives blocks of 1000,
            // 1300, 1550, 1750, 1900, 2000, after which the step stays at 100.
            if (m_endlessBlocksGenerated == 0)
            {
                totalStr = m_endlessBaseSTR;
            }
            else
            {
                totalStr = m_endlessLastBlockSTR + m_endlessSTRPerBlock;

                // adjust difficulty ramping
                m_endlessSTRPerBlock = Mathf.Max(m_endlessSTRPerBlockFloor, m_endlessSTRPerBlock - m_endlessSTRPerBlockReduction);
            }
            // Stored before the worm deduction and the block cap, so these never slow the ramp.
            m_endlessLastBlockSTR = totalStr;

            // check for worm
            if (m_endlessWormLevel > 0 && m_endlessBlocksGenerated == m_endlessNextWormBlock)
            {
                SwarmPattern wormPattern;
                if (m_endlessWormLevel >= 2 && totalStr >= m_endlessWormSuperWormMinSTR)
                {
                    wormPattern = m_wormPatterns[1];
                }
                else
                {
                    wormPattern = m_wormPatterns[0];
                }

                SpawnWave wormWave = new SpawnWave();
                wormWave.m_swarmPattern = wormPattern.m_id;
                wormWave.m_count = 1;
                wormWave.m_spawnDelayLoops = 0;
                wormWave.m_waveDelayLoops = m_endlessWormWaveDelay.ToGameLoops();
                // The worm wave is added before this block's waves, so it opens the block, with
                // one unit and no spawn delay. The next worm is then scheduled perWorm plus 0 to
                // rand blocks later, and the worm's first creep's strength is removed from this
                // block's budget.
                m_endlessNight.m_waves.Add(wormWave);

                // schedule next Worm appearance
                m_endlessNextWormBlock += m_endlessWormBlocksPerWorm + Random.Range(0, m_endlessWormBlocksPerWormRand + 1);

                // remove worm strength from status of this block
                totalStr -= wormPattern.m_creeps[0].StrengthRating();
            }

            if (writeDebugInfo)
            {
                writer.WriteLine("totalSTR: " + totalStr);
            }

            // figure out which spawn block to select
            int totalBlockWeight = 0;
            List<EndlessSpawnBlockData> validSpawnBlocks = new List<EndlessSpawnBlockData>();
            EndlessSpawnBlockData repeatBlock = null;
            // A block fits when totalStr lies between its minSTR and its maxSTR.
            for (int i = 0; i < m_endlessSpawnBlocks.Count; i++)
            {
                EndlessSpawnBlockData spawnBlock = m_endlessSpawnBlocks[i];

                // make sure STR fits in the block's specs
                // 0 signifies no max
                if (totalStr >= spawnBlock.minSTR &&
                    (spawnBlock.maxSTR == 0 || totalStr <= spawnBlock.maxSTR))
                {
                    // make sure we don't get blocks back to back unless there is no other possible block to generate
                    if (m_endlessLastBlockUsed != spawnBlock.blockIndex || m_endlessLastBlockUsed == -1)
                    {
                        // add to valid spawn block list
                        validSpawnBlocks.Add(spawnBlock);
                        totalBlockWeight += spawnBlock.weight;
                    }
                    else
                    {
                        // The last used block, when it fits, is held back as a fallback, so the
                        // same block is not picked twice in a row unless nothing else fits.
                        repeatBlock = spawnBlock;
                    }
                }
            }

            EndlessSpawnBlockData selectedBlock;
            if (validSpawnBlocks.Count > 0)
            {
                int blocksProcessed = 0;
                // Weighted pick. With weights 3, 1 and 2, randomIndex is 1 to 6: values 1–3 pick
                // the first block, 4 picks the second, and 5–6 pick the third.
                int randomIndex = Random.Range(0, totalBlockWeight) + 1;

                for (int i = 0; i < validSpawnBlocks.Count; i++)
                {
                    randomIndex -= validSpawnBlocks[i].weight;
                    if (randomIndex <= 0)
                    {
                        blocksProcessed = i;
                        break;
                    }
                }

                // If no subtraction reaches zero, for example when all weights are 0,
                // blocksProcessed stays 0 and the first valid block is used.
                selectedBlock = validSpawnBlocks[blocksProcessed];
            }
            else
            {
                print("WARNING: No valid spawn blocks when generating spawns");
                // The last block repeats when it alone fits. Otherwise the first block is taken,
                // which assumes the list holds at least one block.
                selectedBlock = repeatBlock ?? m_endlessSpawnBlocks[0];
            }

            // track recently used blocks
            m_endlessLastBlockUsed = selectedBlock.blockIndex;

            if (writeDebugInfo)
            {
                writer.WriteLine("Block index: " + selectedBlock.blockIndex);
            }

            // if the selected block has a STR cap, set our current block STR to that
            if (selectedBlock.STRcap > 0)
            {
                // The cap limits only this block's wave budgets. The ramp keeps the uncapped value
                // stored earlier.
                totalStr = Mathf.Min(selectedBlock.STRcap, totalStr);
            }

            // get total weights
            FixedPoint totalWaveWeights = (FixedPoint)0;
            // Sum of the waves' strength weights. Each wave's budget share is its weight divided
            // by this sum.
            for (int i = 0; i < selectedBlock.spawnWaves.Count; i++)
            {
                totalWaveWeights += selectedBlock.spawnWaves[i].strWeight;
            }

            // add each wave of selected block to the waves we will play this level
            int blockTime = 0;
            for (int i = 0; i < selectedBlock.spawnWaves.Count; i++)
            {
                m_endlessTotalWaves++;

                if (writeDebugInfo)
                {
                    writer.WriteLine("***************************");
                    writer.WriteLine("  Wave: " + m_endlessTotalWaves);
                }

                // Wave budget: the block STR in whole hundreds, times this wave's weight share,
                // floored, times 100. For STR 1750 with weights 1 and 3, 17 hundreds give 400 and
                // 1200, and the remaining 150 goes unspent.
                EndlessSpawnWaveData spawnWaveData = selectedBlock.spawnWaves[i];

                // figure out strength for this wave
                int strForWave = (FixedPoint.FloorToInt(spawnWaveData.strWeight / totalWaveWeights * (FixedPoint)(totalStr / 100)) * 100);
                if (writeDebugInfo)
                {
                    writer.WriteLine("  strForWave: " + strForWave);
                }

                List<SwarmPattern> includeSwarms = new List<SwarmPattern>();
                for (int j = 0; j < spawnWaveData.includeSwarms.Count; j++)
                {
                    EndlessIncludeSwarmData includeSwarmData = spawnWaveData.includeSwarms[j];
                    // A swarm fits when its per-second rating is at most the budget and the budget
                    // lies within its minSTR to maxSTR range, where a maxSTR of 0 means no upper
                    // limit.
                    SwarmPattern sp = UnitSystem.Get().SwarmPatternFromId(includeSwarmData.id);

                    // make sure the swarm matches the strength constraints
                    if (sp.StrengthPerSecondRating() <= strForWave && strForWave >= includeSwarmData.minSTR)
                    {
                        // 0 signifies no max
                        if (strForWave <= includeSwarmData.maxSTR || includeSwarmData.maxSTR == 0)
                        {
                            includeSwarms.Add(sp);
                        }
                    }
                }

                // if no valid swarms fit the strength, use the default
                if (includeSwarms.Count == 0)
                {
                    // The default swarm is used whatever its rating.
                    includeSwarms.Add(UnitSystem.Get().m_defaultSwarmPattern);
                }

                // Each fitting swarm has an equal chance.
                int selectedSwarmIndex = Random.Range(0, includeSwarms.Count);
                SwarmPattern selectedSwarm = includeSwarms[selectedSwarmIndex];
                if (writeDebugInfo)
                {
                    writer.WriteLine("  swarm: " + selectedSwarm.m_id);
                }

                // Integer division with a minimum of one. A budget of 1200 with rating 300 gives
                // 4, and a budget of 0 gives 1.
                int countForWave = Mathf.Max(strForWave / selectedSwarm.StrengthPerSecondRating(), 1);
                if (writeDebugInfo)
                {
                    writer.WriteLine("  count: " + countForWave);
                }

                int spawnDelay = selectedSwarm.m_spawnDelay.ToGameLoops();
                if (writeDebugInfo)
                {
                    writer.WriteLine("  spawnDelay: " + (string)FixedPoint.GameLoopsToTime(spawnDelay));
                }

                // figure out delay for after this wave is spawned
                int waveDelay = spawnWaveData.waveDelayBase.ToGameLoops();
                // The random part adds 0 up to one less than waveDelayRand, measured in loops.
                waveDelay += Random.Range(0, spawnWaveData.waveDelayRand.ToGameLoops());

                // for last wave of this block, tack on block end delay
                if (i == selectedBlock.spawnWaves.Count - 1)
                {
                    // The block's end delay is added only after its last wave.
                    waveDelay += selectedBlock.endDelayBase.ToGameLoops();
                    waveDelay += Random.Range(0, selectedBlock.endDelayRand.ToGameLoops());

                    // calc rest wave delay
                    int blocksSinceLastRest = m_endlessBlocksGenerated - m_endlessRestStartBlock;
                    // Rests fall on restStartBlock and then every restBlocksPerRest blocks. Start
                    // 4 with every 3 gives blocks 4, 7 and 10.
                    if (blocksSinceLastRest >= 0 && (blocksSinceLastRest % m_endlessRestBlocksPerRest == 0))
                    {
                        waveDelay += m_endlessRestDuration.ToGameLoops();
                        if (writeDebugInfo)
                        {
                            writer.WriteLine("  restDelay: " + (string)m_endlessRestDuration);
                        }
                    }

                    // if next block has a worm, reduce delay
                    if (m_endlessWormLevel > 0 && m_endlessBlocksGenerated + 1 == m_endlessNextWormBlock)
                    {
                        // Shortens the gap before a worm block by the worm wave's own delay, so
                        // that delay fills the gap instead of lengthening it.
                        waveDelay -= m_endlessWormWaveDelay.ToGameLoops();
                    }
                }
                if (writeDebugInfo)
                {
                    writer.WriteLine("  waveDelay: " + (string)FixedPoint.GameLoopsToTime(waveDelay));
                }

                // Mirrors Think's timing: count spawns spaced spawnDelay apart, then waveDelay.
                // blockTime only feeds the debug log.
                int totalWaveTime = ((countForWave - 1) * spawnDelay) + waveDelay;
                blockTime += totalWaveTime;
                if (writeDebugInfo)
                {
                    writer.WriteLine("  total wave time: " + (string)FixedPoint.GameLoopsToTime(totalWaveTime));
                }

                // add to spawn wave list
                SpawnWave spawnWave = new SpawnWave();
                spawnWave.m_swarmPattern = selectedSwarm.m_id;
                spawnWave.m_count = countForWave;
                spawnWave.m_spawnDelayLoops = spawnDelay;
                spawnWave.m_waveDelayLoops = waveDelay;
                m_endlessNight.m_waves.Add(spawnWave);

                // we have now generated a wave, so decrement we have remaining, since we want the
                // list to always contain CUR_WAVE + C_FUTURE_WAVES_TO_GEN
                wavesToGenerate--;
            }

            if (writeDebugInfo)
            {
                writer.WriteLine("+++++++++++++++++++");
                writer.WriteLine("  total block time: " + (string)FixedPoint.GameLoopsToTime(blockTime));
            }

            // Counts finished blocks. This drives the ramp, the rest schedule and the worm
            // schedule.
            m_endlessBlocksGenerated++;
        }

        // Saves the advanced state so the next draw anywhere continues the sequence.
        GameSystem.Get().m_randomState = Random.state;

        if (writeDebugInfo)
        {
            writer.Close();
        }
    }
}
