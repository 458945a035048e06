/*
 * Keeps one scene-wide registry of live units. It loads unit and swarm-pattern prefabs by id from
 * Resources and spawns units, reusing an inactive pooled instance when the prefab is marked for
 * pooling. Each spawned unit goes into m_activeUnits and into at most one per-type list. Each
 * frame, FrameUpdate pushes positions to transforms, ticks living units and deactivates pooled
 * units whose death delay has run out. Deaths are queued by RegisterUnitDied and acted on in
 * CleanUpDeadUnits, which takes the units out of the lists and then destroys, deactivates or
 * schedules them. Awake must run before the lists are touched, and Initialize before id lookups
 * return anything.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitSystem : MonoBehaviour {
    /// <summary>
    /// Incremented on every spawn, enemies included; non-enemy units take its new value as their
    /// tag.
    /// </summary>
    public int m_unitSpawnCounter {
        get;
        private set;
    }

    /// <summary>
    /// Counts enemy spawns only and gives enemies their tags; TransitionToNight sets it back to
    /// zero, so the first enemy of each night is tagged 1.
    /// </summary>
    public int m_creepSpawnCounter {
        get;
        private set;
    }

    /// <summary>
    /// Read by PushUnitPositionToTransform to order units in depth: the offsets are added to a z
    /// taken from y, while m_flyerZ, m_projectileZLayer and m_spiceZLayer replace that z outright.
    /// </summary>
    public float m_cakeZOffset;
    public float m_enemyZOffset;
    public float m_cakeChunkZOffset;
    public float m_flyerZ;
    public float m_harvestableZOffset;
    public float m_structureZOffset;
    public float m_workerZOffset;
    public float m_blockerDoodadZOffset;
    public float m_projectileZLayer;
    public float m_spiceZLayer;
    /// <summary>
    /// Parent for pooled instances; non-pooled spawns are parented to this component's own
    /// transform instead.
    /// </summary>
    public Transform m_pooledUnitsParent;
    public GameObject m_footprintVisualPrefab;
    public Unit m_cakeChunkPrefab;
    public Unit m_spiceDropPrefab;
    public VisualFX m_noticeMeSempai;

    public Color m_footprintBlockColor;
    public Color m_footprintOkColor;

    /// <summary>
    /// Returned by SwarmPatternFromId for an empty id.
    /// </summary>
    public SwarmPattern m_defaultSwarmPattern;

    // these are the "main" unit prefabs that get dynamically created based on player interaction
    public StructureUnit m_wallUnit;
    public StructureUnit m_strawberryUnit;
    public StructureUnit m_frostingUnit;
    public StructureUnit m_watermelonUnit;
    public StructureUnit m_cleaverUnit;
    public StructureUnit m_carrotUnit;
    public StructureUnit m_rollingPinUnit;
    /// <summary>
    /// Set by CakeSpawned and cleared when that structure is cleaned up or on ResetSystem;
    /// SpawnUnit copies the cake's slice sprite onto new cake chunks while it is set.
    /// </summary>
    public StructureUnit m_cakeUnit {
        get;
        private set;
    }

    public AudioData m_pickUpCakeSound;

    /// <summary>
    /// Prefab lookup keyed by m_id, filled by Initialize; Dictionary.Add throws on a repeated key,
    /// so two loaded prefabs sharing an id stop the load.
    /// </summary>
    private Dictionary<string, Unit> m_unitDictionary = new Dictionary<string, Unit>();
    private Dictionary<string, SwarmPattern> m_swarmPatterns = new Dictionary<string, SwarmPattern>();

    // lists that we experimentally maintain in an attempt to be efficient
    public List<Unit> m_activeUnits {
        get;
        private set;
    }

    /// <summary>
    /// Besides m_activeUnits, a spawned unit lands in at most one of these lists, chosen by the
    /// first matching type test in SpawnUnit; CleanUpAndDestroyUnit removes it using the same test
    /// order.
    /// </summary>
    public List<ProjectileUnit> m_activeProjectileUnits {
        get;
        private set;
    }

    public List<StructureUnit> m_activeStructureUnits {
        get;
        private set;
    }

    public List<EnemyUnit> m_activeEnemyUnits {
        get;
        private set;
    }

    public List<WorkerUnit> m_activeWorkerUnits {
        get;
        private set;
    }

    public List<CakeChunkUnit> m_activeCakeChunks {
        get;
        private set;
    }

    public List<SpiceUnit> m_activeSpiceUnits {
        get;
        private set;
    }

    public List<CakeRetrievalWorkerUnit> m_activeCakeRetrievalWorkers {
        get;
        private set;
    }

    /// <summary>
    /// Filled by RegisterUnitDied and emptied by CleanUpDeadUnits, so a unit that dies during an
    /// update loop stays in the active lists until cleanup runs.
    /// </summary>
    private List<Unit> m_deadUnits = new List<Unit>();

    /// <summary>
    /// Pooled units with a death delay; FrameUpdate deactivates each one once Time.time reaches its
    /// m_deactivationTime.
    /// </summary>
    private List<Unit> m_unitsWaitingToDeactivate = new List<Unit>();

    private static UnitSystem m_instance;

    /// <summary>
    /// Returns the instance that ran Awake most recently, or null before any Awake.
    /// </summary>
    public static UnitSystem Get() {
        return m_instance;
    }

    void Awake() {
        m_instance = this;

        m_unitSpawnCounter = 0;

        m_activeUnits = new List<Unit>();

        m_activeProjectileUnits = new List<ProjectileUnit>();
        m_activeStructureUnits = new List<StructureUnit>();
        m_activeEnemyUnits = new List<EnemyUnit>();
        m_activeWorkerUnits = new List<WorkerUnit>();
        m_activeCakeChunks = new List<CakeChunkUnit>();
        m_activeSpiceUnits = new List<SpiceUnit>();
        m_activeCakeRetrievalWorkers = new List<CakeRetrievalWorkerUnit>();
    }

    /// <summary>
    /// Calling this a second time would re-add existing keys and throw, because both loaders use
    /// Dictionary.Add.
    /// </summary>
    public void Initialize() {
        PopulateUnitDictionary();
        PopulateSwarmPatternDictionary();
    }

    /// <summary>
    /// Transforms are pushed before the units update, so the transforms reflect positions from
    /// before this frame's unit FrameUpdate calls.
    /// </summary>
    public void FrameUpdate() {
        PushPositionToAllUnitTransforms();

        // The count is read on every pass, so units spawned during an update are appended and
        // updated in the same frame. Dead units are skipped but stay listed until
        // CleanUpDeadUnits.
        for ( int i = 0; i < m_activeUnits.Count; ++i ) {
            if ( m_activeUnits[i].m_isAlive ) {
                m_activeUnits[i].FrameUpdate();
            }
        }

        // Walks from the end so that removing the current entry does not skip the next one.
        for ( int i = m_unitsWaitingToDeactivate.Count - 1; i >= 0; --i ) {
            Unit u = m_unitsWaitingToDeactivate[i];

            if ( Time.time >= u.m_deactivationTime ) {
                u.Deactivate();
                m_unitsWaitingToDeactivate.Remove( u );
            }
        }
    }

    public void TransitionUpdate(float timeRemaining) {
        Color newCakeColor;
        // amount runs from 0 when timeRemaining equals C_TRANSITION_TIME to 1 when it reaches 0;
        // with a 2 s transition and 0.5 s left, amount is 0.75.
        float amount = ( GameConstants.C_TRANSITION_TIME - timeRemaining ) / GameConstants.C_TRANSITION_TIME;

        // When m_isDay is true the tint fades from the night structure tint to the day tint;
        // otherwise it fades the other way.
        if ( GameSystem.Get().m_isDay ) {
            newCakeColor = Color.Lerp( GameConstants.C_NIGHT_TINT_STRUCTURES, GameConstants.C_DAY_TINT, amount );
        }
        else {
            newCakeColor = Color.Lerp( GameConstants.C_DAY_TINT, GameConstants.C_NIGHT_TINT_STRUCTURES, amount );
        }

        for ( int i = 0; i < m_activeStructureUnits.Count; ++i ) {
            StructureUnit s = m_activeStructureUnits[i];
            if ( s && s.m_isAlive ) {
                // While time remains, the blended tint is set under the "NightTint" key. At zero
                // it is cleared only when it is day, so after a night transition the full night
                // tint stays applied.
                if ( timeRemaining > 0f ) {
                    s.SetTintColor( newCakeColor, "NightTint" );
                }
                else if ( GameSystem.Get().m_isDay ) {
                    s.ClearTintColor( "NightTint" );
                }
            }
        }

        // Cake chunks, and then spice units, get the same tint handling as structures.
        for ( int i = 0; i < m_activeCakeChunks.Count; ++i ) {
            CakeChunkUnit c = m_activeCakeChunks[i];
            if ( c && c.m_isAlive ) {
                if ( timeRemaining > 0f ) {
                    c.SetTintColor( newCakeColor, "NightTint" );
                }
                else if ( GameSystem.Get().m_isDay ) {
                    c.ClearTintColor( "NightTint" );
                }
            }
        }

        for ( int i = 0; i < m_activeSpiceUnits.Count; ++i ) {
            SpiceUnit s = m_activeSpiceUnits[i];
            if ( s && s.m_isAlive ) {
                if ( timeRemaining > 0f ) {
                    s.SetTintColor( newCakeColor, "NightTint" );
                }
                else if ( GameSystem.Get().m_isDay ) {
                    s.ClearTintColor( "NightTint" );
                }
            }
        }
    }

    void PopulateUnitDictionary() {
        // In the two demo run modes, prefabs flagged m_ignoreInFreeDemo are left out, so
        // UnitFromId returns null for them; prefabs with an empty id are never registered.
        if ( GameSystem.Get().m_runMode == RunMode.freeDemo || GameSystem.Get().m_runMode == RunMode.twitchDemo ) {
            foreach ( var u in UnityEngine.Resources.LoadAll<Unit>( "Prefabs/Units" ) ) {
                if ( u.m_id != "" && u.m_ignoreInFreeDemo == false ) {
                    m_unitDictionary.Add( u.m_id, u );
                }
            }
        }
        else {
            foreach ( var u in UnityEngine.Resources.LoadAll<Unit>( "Prefabs/Units" ) ) {
                if ( u.m_id != "" ) {
                    m_unitDictionary.Add( u.m_id, u );
                }
            }
        }
    }

    void PopulateSwarmPatternDictionary() {
        // Uses the same demo filtering as units; an empty id is left out here because
        // SwarmPatternFromId maps it to m_defaultSwarmPattern.
        if ( GameSystem.Get().m_runMode == RunMode.freeDemo || GameSystem.Get().m_runMode == RunMode.twitchDemo ) {
            foreach ( var s in UnityEngine.Resources.LoadAll<SwarmPattern>( "Prefabs/SwarmPatterns" ) ) {
                if ( s.m_id != "" && s.m_ignoreInFreeDemo == false ) {
                    m_swarmPatterns.Add( s.m_id, s );
                }
            }
        }
        else {
            foreach ( var s in UnityEngine.Resources.LoadAll<SwarmPattern>( "Prefabs/SwarmPatterns" ) ) {
                if ( s.m_id != "" ) {
                    m_swarmPatterns.Add( s.m_id, s );
                }
            }
        }
    }

    // If there's a unit that can be pulled from the pool use that instead of creating a new one
    public Unit SpawnUnit(Unit unit, FVector2 position, bool recalculatePaths = true) {
        // A null prefab, which the string overload passes for an unknown id, returns null before
        // any counter changes.
        if ( unit == null )
            return null;

        Unit spawnedUnit;

        Unit unitFromPool = null;
        // Only prefabs flagged m_poolUnit consult the pool. The lookup goes by id, so every prefab
        // with the same id shares one pool list.
        if ( unit.m_poolUnit ) {
            unitFromPool = NextAvailableUnitFromPool( unit.m_id );
        }

        if ( unitFromPool ) {
            // we have a unit we can reuse
            unitFromPool.Reset();
            spawnedUnit = unitFromPool;
        }
        else {
            // A new pooled instance joins the pool at once while still active;
            // NextAvailableUnitFromPool skips it until it has been cleaned up and deactivated.
            GameObject newUnit = Object.Instantiate( unit.gameObject );

            spawnedUnit = newUnit.GetComponent<Unit>();
            if ( unit.m_poolUnit ) {
                AddUnitToPool( spawnedUnit );
                newUnit.transform.SetParent( m_pooledUnitsParent, false );
            }
            else {
                newUnit.transform.SetParent( transform, false );
            }
        }

        spawnedUnit.SetPosition( position );
        spawnedUnit.UpdateLastPosition();

        // Tags after a reset: spawning a wall, then an enemy, then a wall gives unit counter
        // values 1, 2, 3 and creep counter 1. The tags are wall 1, enemy 1, wall 3, so enemy and
        // non-enemy tags can coincide.
        m_unitSpawnCounter++;
        if ( spawnedUnit is EnemyUnit ) {
            m_creepSpawnCounter++;
            spawnedUnit.SetTag( m_creepSpawnCounter );
        }
        else {
            spawnedUnit.SetTag( m_unitSpawnCounter );
        }

        // The first matching test wins, so a unit type derived from a type tested earlier goes
        // only into that earlier list.
        if ( spawnedUnit is ProjectileUnit ) {
            m_activeProjectileUnits.Add( spawnedUnit as ProjectileUnit );
        }
        else if ( spawnedUnit is StructureUnit ) {
            m_activeStructureUnits.Add( spawnedUnit as StructureUnit );
        }
        else if ( spawnedUnit is EnemyUnit ) {
            m_activeEnemyUnits.Add( spawnedUnit as EnemyUnit );
        }
        else if ( spawnedUnit is WorkerUnit ) {
            m_activeWorkerUnits.Add( spawnedUnit as WorkerUnit );
        }
        else if ( spawnedUnit is CakeChunkUnit ) {
            var cakeChunkUnit = spawnedUnit as CakeChunkUnit;
            m_activeCakeChunks.Add( cakeChunkUnit );
            // Without a registered cake, the chunk keeps the sprite it already has.
            if ( m_cakeUnit ) {
                cakeChunkUnit.SetSprite( m_cakeUnit.m_cakeComponent.m_cakeSliceTrigger );
            }
        }
        else if ( spawnedUnit is SpiceUnit ) {
            m_activeSpiceUnits.Add( spawnedUnit as SpiceUnit );
        }
        else if ( spawnedUnit is CakeRetrievalWorkerUnit ) {
            m_activeCakeRetrievalWorkers.Add( spawnedUnit as CakeRetrievalWorkerUnit );
        }

        m_activeUnits.Add( spawnedUnit );

        // The unit is already in the active lists when Initialize runs, so queries made during
        // Initialize see it.
        spawnedUnit.Initialize( recalculatePaths );

        // Places the transform at once instead of leaving it at the prefab or old pooled position
        // until the next FrameUpdate.
        PushUnitPositionToTransformWithInterpolation( spawnedUnit );

        return spawnedUnit;
    }

    public Unit SpawnUnit(string unitID, FVector2 position, bool recalculatePaths = true) {
        // An unknown id gives a null prefab, and so a null result.
        return SpawnUnit( UnitFromId( unitID ), position, recalculatePaths );
    }


    /// <summary>
    /// Takes the unit out of its type list and m_activeUnits. A structure also releases its grid
    /// cells and, if it is the cake, clears m_cakeUnit.
    /// </summary>
    private void CleanUpAndDestroyUnit(Unit unit) {
        if ( unit is ProjectileUnit ) {
            m_activeProjectileUnits.Remove( unit as ProjectileUnit );
        }
        else if ( unit is StructureUnit ) {
            var structureUnit = unit as StructureUnit;

            if ( structureUnit == m_cakeUnit ) {
                m_cakeUnit = null;
            }

            Grid.Get().ClearGridOccupyingUnit( structureUnit, true );
            m_activeStructureUnits.Remove( structureUnit );
        }
        else if ( unit is EnemyUnit ) {
            m_activeEnemyUnits.Remove( unit as EnemyUnit );
        }
        else if ( unit is WorkerUnit ) {
            m_activeWorkerUnits.Remove( unit as WorkerUnit );
        }
        else if ( unit is CakeChunkUnit ) {
            m_activeCakeChunks.Remove( unit as CakeChunkUnit );
        }
        else if ( unit is SpiceUnit ) {
            m_activeSpiceUnits.Remove( unit as SpiceUnit );
        }
        else if ( unit is CakeRetrievalWorkerUnit ) {
            m_activeCakeRetrievalWorkers.Remove( unit as CakeRetrievalWorkerUnit );
        }

        m_activeUnits.Remove( unit );

        // A positive death time delays disposal. A pooled unit with a 1.5 s death time at
        // Time.time 10 waits in the deactivation list until 11.5; a non-pooled unit is destroyed
        // by Unity after the same delay. Otherwise disposal is immediate.
        if ( unit.m_currentDeathTime > 0f ) {
            if ( unit.m_poolUnit ) {
                unit.SetDeactivationTime( unit.m_currentDeathTime + Time.time );
                m_unitsWaitingToDeactivate.Add( unit );
            }
            else {
                Destroy( unit.gameObject, unit.m_currentDeathTime );
            }
        }
        else {
            if ( unit.m_poolUnit ) {
                unit.Deactivate();
            }
            else {
                Destroy( unit.gameObject );
            }
        }

        // Marks the unit so NextAvailableUnitFromPool can hand it out again once its GameObject is
        // also inactive.
        unit.SetCleanedUp();
    }

    public void RegisterUnitDied(Unit unit) {
        // Only queues the unit; the lists and the GameObject change when CleanUpDeadUnits runs.
        m_deadUnits.Add( unit );
    }

    public void CleanUpDeadUnits() {
        for ( int unitIndex = m_deadUnits.Count - 1; unitIndex >= 0; --unitIndex ) {
            CleanUpAndDestroyUnit( m_deadUnits[unitIndex] );
        }

        m_deadUnits.Clear();
    }

    /// <summary>
    /// Sets the counter for non-enemy tags; the next non-enemy spawn gets counter + 1.
    /// </summary>
    public void SetSpawnCounter(int counter) {
        m_unitSpawnCounter = counter;
    }

    /// <summary>
    /// Records the cake structure and switches the building UI: hides the cake button, shows the
    /// books and enables the ready button.
    /// </summary>
    public void CakeSpawned(StructureUnit sUnit) {
        UISystem ui = UISystem.Get();
        m_cakeUnit = sUnit;

        ui.m_buildingPanel.SetCakeButtonVisible( false );
        ui.m_buildingPanel.SetBooksVisible( true );
        ui.m_readyDefendButton.ReadyButtonSetEnabled( true );
    }

    public void ResetSystem() {
        // Delayed deactivations are finished first. Every active unit then gets Remove(true), and
        // CleanUpDeadUnits processes whatever those calls queued.
        for ( int unitIndex = 0; unitIndex < m_unitsWaitingToDeactivate.Count; ++unitIndex ) {
            m_unitsWaitingToDeactivate[unitIndex].Deactivate();
        }
        m_unitsWaitingToDeactivate.Clear();

        // this cleans up all creeps that are still running around
        for ( int unitIndex = 0; unitIndex < m_activeUnits.Count; ++unitIndex ) {
            m_activeUnits[unitIndex].Remove( true );
        }

        CleanUpDeadUnits();

        // FindObjectsOfType returns only active objects, so this catches any enemy still alive in
        // the scene whether or not it is listed; deactivated pooled enemies are not found here.
        EnemyUnit[] enemyUnits = FindObjectsOfType( typeof( EnemyUnit ) ) as EnemyUnit[];
        for ( int unitIndex = enemyUnits.Length - 1; unitIndex >= 0; --unitIndex ) {
            if ( enemyUnits[unitIndex].m_poolUnit ) {
                enemyUnits[unitIndex].Deactivate();
            }
            else {
                Destroy( enemyUnits[unitIndex].gameObject );
            }
        }

        // Destroys every pooled GameObject, active or not, so spawns after a reset instantiate
        // fresh objects.
        ResetUnitPool();

        m_unitSpawnCounter = 0;
        m_cakeUnit = null;

        m_activeUnits.Clear();

        m_activeProjectileUnits.Clear();
        m_activeStructureUnits.Clear();
        m_activeEnemyUnits.Clear();
        m_activeWorkerUnits.Clear();
        m_activeCakeChunks.Clear();
        m_activeSpiceUnits.Clear();
        m_activeCakeRetrievalWorkers.Clear();

        m_deadUnits.Clear();
    }

    public Unit UnitFromId(string id) {
        // Returns the prefab itself, not an instance; null for unknown or filtered ids. A null id
        // makes ContainsKey throw.
        if ( m_unitDictionary.ContainsKey( id ) ) {
            return m_unitDictionary[id];
        }
        return null;
    }

    public SwarmPattern SwarmPatternFromId(string id) {
        // Empty id means the default pattern; an unknown id gives null.
        if ( id == "" ) {
            return m_defaultSwarmPattern;
        }

        if ( m_swarmPatterns.ContainsKey( id ) ) {
            return m_swarmPatterns[id];
        }

        return null;
    }

    public List<string> SwarmPatternList() {
        // "none" goes at index 0, ahead of the loaded ids. SwarmPatternFromId does not map "none"
        // unless a pattern actually has that id.
        var list = new List<string>( m_swarmPatterns.Keys );
        list.Insert( 0, "none" );

        return list;
    }

    /// <summary>
    /// Counts flying enemies only when hitsFlying is set and ground enemies only when hitsGround is
    /// set, and skips dead or invulnerable ones.
    /// </summary>
    public List<EnemyUnit> EnemyUnitsInRangeOfPoint(FVector2 point, FixedPoint range, bool hitsGround, bool hitsFlying) {
        var list = new List<EnemyUnit>();

        for ( int i = 0; i < m_activeEnemyUnits.Count; ++i ) {
            var eUnit = m_activeEnemyUnits[i];
            bool targetsDependingOnType;
            if ( eUnit.m_isFlying ) {
                targetsDependingOnType = hitsFlying;
            }
            else {
                targetsDependingOnType = hitsGround;
            }

            if ( ( eUnit.m_isAlive && eUnit.m_invulnerable == false ) && targetsDependingOnType ) {
                // Range is measured to the collider edge: at distance 5 with radius 0.5 the test
                // value is 4.5, so a range of 4.5 includes the enemy.
                if ( FVector2.Distance( point, eUnit.GetPosition() ) - eUnit.m_circleCollider.m_radius <= range ) {
                    list.Add( eUnit );
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Returns the first alive, uncarried chunk whose grid cell matches the position's cell,
    /// claimed or not; null if none does.
    /// </summary>
    public CakeChunkUnit CakeChunkInSameSquareAsPosition(FVector2 position) {
        var grid = Grid.Get();
        var gridCoords = grid.GetGridCoordsFromWorldPosition( position );

        for ( int i = 0; i < m_activeCakeChunks.Count; ++i ) {
            var chunk = m_activeCakeChunks[i];
            if ( chunk.m_isAlive && chunk.m_carrierUnit == null &&
                 gridCoords == grid.GetGridCoordsFromWorldPosition( chunk.GetPosition() ) ) {
                return chunk;
            }
        }

        return null;
    }

    /// <summary>
    /// Like CakeChunkInSameSquareAsPosition, but takes grid coordinates directly, also skips chunks
    /// claimed by a worker, and returns every match.
    /// </summary>
    public List<CakeChunkUnit> UnclaimedCakeChunksInSameSquareAsPosition(GridCoords position) {
        var grid = Grid.Get();

        var list = new List<CakeChunkUnit>();
        for ( int i = 0; i < m_activeCakeChunks.Count; ++i ) {
            var chunk = m_activeCakeChunks[i];
            if ( chunk.m_isAlive && chunk.m_carrierUnit == null && chunk.m_claimedByWorker == null &&
                 position == grid.GetGridCoordsFromWorldPosition( chunk.GetPosition() ) ) {
                list.Add( chunk );
            }
        }

        return list;
    }

    public bool PositionIsInSameGridSquareAsRearmostCakeSlice(FVector2 position) {
        if ( m_activeCakeChunks.Count == 0 )
            return false;

        // For each uncarried chunk, finds the first index of its cell along the ground path to its
        // destination spawn point and keeps the cell with the highest index. With chunks at path
        // indexes 3 and 7, the cell at index 7 wins.
        int maxPathIndex = 0;
        GridCoords maxGridCoords = null;
        for ( int i = 0; i < m_activeCakeChunks.Count; ++i ) {
            var cakeChunk = m_activeCakeChunks[i];

            if ( cakeChunk.m_carrierUnit != null )
                continue;

            var path = cakeChunk.GetDestinationSpawnPoint().GetPath( PathingType.ground );
            var gridCoords = Grid.Get().GetGridCoordsFromWorldPosition( cakeChunk.GetPosition() );

            for ( int j = 0; j < path.m_path.Count; ++j ) {
                if ( path.m_path[j] == gridCoords ) {
                    // The comparison is strict and starts from 0. A chunk at index 0 or off the
                    // path never wins, so if no chunk is beyond index 0, maxGridCoords stays null.
                    if ( j > maxPathIndex ) {
                        maxPathIndex = j;
                        maxGridCoords = gridCoords;
                    }

                    break;
                }
            }
        }

        var coords = Grid.Get().GetGridCoordsFromWorldPosition( position );
        if ( coords == maxGridCoords )
            return true;

        return false;
    }

    public List<StructureUnit> StructuresMatchingType(StructureUnit sUnit) {
        var sameTypes = new List<StructureUnit>();

        for ( int i = 0; i < m_activeStructureUnits.Count; ++i ) {
            // Matches by m_id and includes structures under deconstruction and any dead ones still
            // listed.
            if ( m_activeStructureUnits[i].m_id == sUnit.m_id ) {
                sameTypes.Add( m_activeStructureUnits[i] );
            }
        }

        return sameTypes;
    }

    /// <summary>
    /// Counts same-id structures except those under deconstruction; a null or destroyed argument
    /// counts 0.
    /// </summary>
    public int StructureCount(StructureUnit sUnit) {
        if ( !sUnit )
            return 0;

        int count = 0;

        for ( int i = 0; i < m_activeStructureUnits.Count; ++i ) {
            if ( m_activeStructureUnits[i].m_id == sUnit.m_id &&
                 m_activeStructureUnits[i].m_state != StructureStates.underDeconstruction ) {
                count++;
            }
        }

        return count;
    }

    public StructureUnit StructureUnitWithTag(int tag) {
        // Negative tags are rejected; otherwise the first structure with that tag is returned.
        if ( tag < 0 )
            return null;

        for ( int i = 0; i < m_activeStructureUnits.Count; ++i ) {
            if ( m_activeStructureUnits[i].m_tag == tag ) {
                return m_activeStructureUnits[i];
            }
        }

        return null;
    }

    public void TransitionToDay() {
        for ( int i = 0; i < m_activeStructureUnits.Count; ++i ) {
            var sUnit = m_activeStructureUnits[i];

            if ( sUnit.m_isAlive ) {
                sUnit.TransitionToDay();
            }
        }
    }

    public void TransitionToNight() {
        // Resetting here makes enemy tags restart at 1 for each night.
        m_creepSpawnCounter = 0;

        for ( int i = 0; i < m_activeStructureUnits.Count; ++i ) {
            var sUnit = m_activeStructureUnits[i];

            if ( sUnit.m_isAlive ) {
                sUnit.TransitionToNight();
            }
        }
    }

    // make sure structures that have change ranges update themselves
    public void UpdateTowerRangesAndCoverage() {
        // Towers whose range depends on pathing refresh the range before coverage is recalculated,
        // so coverage uses the new range.
        for ( int i = 0; i < m_activeStructureUnits.Count; ++i ) {
            var tower = m_activeStructureUnits[i].m_towerComponent;
            if ( tower ) {
                if ( tower.m_rangeAffectedByPathing ) {
                    tower.UpdateRange();
                }
                tower.RecalculateCoverage();
            }
        }
    }

    /// <summary>
    /// Only enemies, carried cake chunks and projectiles are pushed here; other units keep whatever
    /// transform they were last given.
    /// </summary>
    public void PushPositionToAllUnitTransforms() {
        for ( int i = 0; i < m_activeEnemyUnits.Count; ++i ) {
            PushUnitPositionToTransformWithInterpolation( m_activeEnemyUnits[i] );
        }

        for ( int i = 0; i < m_activeCakeChunks.Count; ++i ) {
            var carrierUnit = m_activeCakeChunks[i].m_carrierUnit;
            // A carried chunk snaps without interpolation to the carrier's attach point, copying
            // its local rotation too, or else to the carrier's position.
            if ( carrierUnit ) {
                if ( m_activeCakeChunks[i].m_carrierUnitAttachPoint ) {
                    PushUnitPositionToTransform( m_activeCakeChunks[i], m_activeCakeChunks[i].m_carrierUnitAttachPoint.position );
                    m_activeCakeChunks[i].transform.localRotation = m_activeCakeChunks[i].m_carrierUnitAttachPoint.localRotation;
                }
                else {
                    PushUnitPositionToTransform( m_activeCakeChunks[i], carrierUnit.GetPosition() );
                }
            }
        }

        for ( int i = 0; i < m_activeProjectileUnits.Count; ++i ) {
            PushUnitPositionToTransformWithInterpolation( m_activeProjectileUnits[i] );
            m_activeProjectileUnits[i].PushRotationToTransformWithInterpolation();
        }
    }

    public void PushUnitPositionToTransformWithInterpolation(Unit u) {
        // t is how far render time is past the last fixed step, as a fraction of one step:
        // fixedDeltaTime 0.02, Time.time 10.01 and fixedTime 10.00 give t 0.5, halfway between the
        // last and current positions. Vector2.Lerp clamps t to 0..1.
        float t = ( Time.time - Time.fixedTime ) / Time.fixedDeltaTime;

        Vector2 interpolatedPosition = Vector2.Lerp( u.GetLastPosition(), u.GetPosition(), t );

        PushUnitPositionToTransform( u, interpolatedPosition );
    }

    public void PushUnitPositionToTransform(Unit u, Vector2 position) {
        float z = 0f;

        // z starts at y, so depth order follows height on screen.
        z = position.y;

        if ( u is StructureUnit ) {
            var sUnit = u as StructureUnit;

            // Structures measure from the lower edge of their footprint: y 10 with footprint
            // height 4 gives 8, before the cake, harvestable or general structure offset is added.
            z = position.y - ( sUnit.m_footprint.y ) / 2;
            if ( u.GetComponent<Cake>() ) {
                z += m_cakeZOffset;
            }
            else if ( u.GetComponent<Harvestable>() ) {
                z += m_harvestableZOffset;
            }
            else {
                z += m_structureZOffset;
            }
        }
        else if ( u is WorkerUnit ) {
            // get the z position of the structure the worker is currently next to
            // otherwise worker will show up in front of or behind structures nondynamically as they can go through them
            var wUnit = u as WorkerUnit;
            // A worker without a structure assignment keeps z at its own y, with no worker offset.
            if ( wUnit.m_structureAssignment ) {
                z = wUnit.m_structureAssignment.transform.position.z + m_workerZOffset;
            }
        }
        else if ( u is EnemyUnit ) {
            var eUnit = u as EnemyUnit;
            if ( eUnit.m_isFlying ) {
                // add a bit of extra z based on the tag so that older units are on top
                z = m_flyerZ + eUnit.m_tag * 0.00001f;
            }
            else {
                z += m_enemyZOffset;
            }
        }
        else if ( u is CakeChunkUnit ) {
            z += m_cakeChunkZOffset;
        }
        else if ( u is ProjectileUnit ) {
            z = m_projectileZLayer;
        }
        else if ( u is SpiceUnit ) {
            z = m_spiceZLayer;
        }

        // Every unit's own extra offset is added last, on top of any layer or offset chosen above.
        z += u.m_extraZOffset;

        u.transform.position = new Vector3( position.x, position.y, z );
    }

    // unit pooling
    private Dictionary<string, List<Unit>> m_unitPool = new Dictionary<string, List<Unit>>();

    /// <summary>
    /// An entry is free only once SetCleanedUp has run and its GameObject is inactive. Units still
    /// waiting out a death delay are active, so they are not handed out. Returns the first free
    /// entry, or null.
    /// </summary>
    private Unit NextAvailableUnitFromPool(string unitID) {
        if ( !m_unitPool.ContainsKey( unitID ) ) {
            return null;
        }

        var unitList = m_unitPool[unitID];
        for ( int unitIndex = 0; unitIndex < unitList.Count; ++unitIndex ) {
            if ( unitList[unitIndex].m_cleanedUp == true && unitList[unitIndex].gameObject.activeSelf == false ) {
                return unitList[unitIndex];
            }
        }

        return null;
    }

    private void AddUnitToPool(Unit u) {
        string unitID = u.m_id;

        if ( !m_unitPool.ContainsKey( unitID ) ) {
            // Lists are created per id on first use.
            m_unitPool[unitID] = new List<Unit>();
        }

        m_unitPool[unitID].Add( u );
    }

    private void ResetUnitPool() {
        // destroy all units held in the pool
        foreach ( var unitList in m_unitPool ) {
            var list = unitList.Value;
            for ( int unitIndex = list.Count - 1; unitIndex >= 0; --unitIndex ) {
                Destroy( list[unitIndex].gameObject );
            }
        }

        // clear the pool
        m_unitPool = new Dictionary<string, List<Unit>>();
    }

    public void RemoveUnitFromWaitingToDeactivateList(Unit u) {
        // Lets a unit leave delayed deactivation early; units not in the list are ignored.
        if ( m_unitsWaitingToDeactivate.Contains( u ) ) {
            m_unitsWaitingToDeactivate.Remove( u );
        }
    }
}
