/*
 * Implements a boss enemy that drives the shared boss HP bar and runs its own three-state machine
 * on top of the base enemy's movement. While moving and flying, it looks for a ground-pathable
 * cell that is off the cake's footprint, has no egg spawn point yet and has a ground path to the
 * cake. There it switches to droppingEggs, and after a delay it creates a dynamic spawn point at
 * that cell that spawns from m_spawnDataFile. When SpawnCakeChunkAndDamageCake is called, it
 * enters grabbingCake. Timed loops then play a poof, turn the cake's remaining HP into chunks,
 * attach them and send the queen back to spawn on the ground. Die only starts a stunned death, and
 * Think calls base.Die after m_deathDelayLoops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum QueenAntState { moving, droppingEggs, grabbingCake }

public class QueenAnt : EnemyUnit
{
    /// <summary>
    /// Written into the shared boss bar in Initialize, together with the two fields below.
    /// </summary>
    public int m_customHPPerBar;

    public int m_hpBarSegmentAmount;

    public int m_hpBarTicksPerLargeSegment;

    public SpawnPoint m_spawnPointPrefab;

    public TextAsset m_spawnDataFile;

    public AudioData m_eggDropSound;

    public EnemyBuff m_eggDropBuff;

    /// <summary>
    /// Converted to game loops when an egg drop starts, to schedule the exact loop on which the
    /// spawn point appears.
    /// </summary>
    public FixedPoint m_eggDropSpawnDelay;

    /// <summary>
    /// Offset from the start of the grab to the poof. m_cakePoofLoops loops after the poof, the
    /// cake is damaged and chunks spawn. At m_grabCakeTime after the start, the chunks are
    /// attached.
    /// </summary>
    public FixedPoint m_grabCakeTimeTilPoof;

    public int m_cakePoofLoops;

    public FixedPoint m_grabCakeTime;

    public VisualFX m_cakePoof;

    public int m_deathDelayLoops;

    public EnemyBuff m_deathStunBuff;

    private QueenAntState m_queenState;

    /// <summary>
    /// Receives the last two cells of the spawn point's ground path, added in SetPath.
    /// </summary>
    private List<GridCoords> m_finalDynamicPathWaypoints = new List<GridCoords>();

    /// <summary>
    /// Egg spawn points made so far, checked by grid position so a cell never gets a second egg.
    /// </summary>
    private List<SpawnPoint> m_newSpawnPointsCreated = new List<SpawnPoint>();

    /// <summary>
    /// Chunks spawned during the grab. They are attached to the queen when the grab ends.
    /// </summary>
    private List<CakeChunkUnit> m_spawnedCakeChunks = new List<CakeChunkUnit>();

    private bool m_hasHitDeathState;

    private int m_deathLoop;

    private BossBarPanel m_bossBar;

    private int m_eggDropSpawnLoop;

    /// <summary>
    /// Cake HP at the moment the grab starts. It sets both the damage dealt to the cake and the
    /// number of chunks spawned.
    /// </summary>
    private int m_cakeHPWhenPickedUp;

    private int m_grabCakeEndLoop;

    private int m_grabCakePoofLoop;

    public override void Initialize(bool recalculatePaths = true)
    {
        base.Initialize(recalculatePaths);
        // The boss bar is the single panel held by UISystem. Its HP bar settings are overwritten
        // here from this unit's fields.
        m_bossBar = UISystem.Get().m_bossBarPanel;
        m_bossBar.m_hpBar.m_hpPerBar = m_customHPPerBar;
        m_bossBar.m_hpBar.m_segmentAmount = m_hpBarSegmentAmount;
        m_bossBar.m_hpBar.m_ticksPerLargeSegment = m_hpBarTicksPerLargeSegment;
        m_bossBar.m_hpBar.SetMaxValue(m_maxHP, m_overlayHP);
        m_bossBar.m_hpBar.SetCurrentValue(m_maxHP);
        m_bossBar.m_bossNameLabel.SetTextFromGamestringPath(m_displayName);
        m_bossBar.SetVisible(true);
        SetGlobalAnimSpeedFactorLocked(true);
    }

    public override void SetPath(SpawnPoint spawnPoint, FVector2 offset, List<GridCoords> dynamicPathWaypoints = null)
    {
        base.SetPath(spawnPoint, offset, dynamicPathWaypoints);
        Pathing pathToFillSpawner = m_spawnPoint.GetPath(PathingType.ground);
        // Needs a ground path of at least two cells, or the Count - 2 index is out of range. For a
        // path [A, B, C, D], C and then D are added.
        GridCoords behindTarget = pathToFillSpawner.m_path[pathToFillSpawner.m_path.Count - 2];
        m_finalDynamicPathWaypoints.Add(behindTarget);
        m_finalDynamicPathWaypoints.Add(pathToFillSpawner.m_path[pathToFillSpawner.m_path.Count - 1]);
    }

    public override void Think()
    {
        // Checked before base.Think, so once the delay has run out the queen dies without thinking
        // again. For example, dying at loop 500 with a delay of 120 calls base.Die on loop 620 or
        // later.
        if (m_hasHitDeathState && GameSystem.Get().m_gameLoop >= m_deathLoop + m_deathDelayLoops)
        {
            base.Die();
            return;
        }
        base.Think();
        GameSystem gameSystem = GameSystem.Get();
        Grid grid = Grid.Get();
        Level level = Level.Get();
        UnitSystem unitSystem = UnitSystem.Get();
        switch (m_queenState)
        {
            case QueenAntState.moving:
                // Eggs are only laid while flying. The grab's end and HeadBackToSpawn set
                // m_isFlying to false.
                if ((bool)m_isFlying)
                {
                    GridCoords queenCoord = grid.GetGridCoordsFromWorldPosition(GetPosition());
                    if (grid.GroundPathingAllowed(queenCoord) && !unitSystem.m_cakeUnit.GridCoordIsOnFootprint(queenCoord))
                    {
                        bool flag = false;
                        // Linear scan over the spawn points already created, to skip a cell that
                        // already has an egg.
                        for (int i = 0; i < m_newSpawnPointsCreated.Count; i++)
                        {
                            if (m_newSpawnPointsCreated[i].m_gridPosition == queenCoord)
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (!flag)
                        {
                            // A spawn point is only made where a ground path from the queen's cell
                            // to the cake exists.
                            Pathing pathing = new Pathing(queenCoord, unitSystem.m_cakeUnit.m_gridPosition, unitSystem.m_cakeUnit.m_footprint, PathingType.ground);
                            if (pathing.m_pathFound)
                            {
                                m_queenState = QueenAntState.droppingEggs;
                                // If ToGameLoops gives 30 and the current loop is 1000, the egg
                                // spawn point appears on loop 1030.
                                m_eggDropSpawnLoop = gameSystem.m_gameLoop + m_eggDropSpawnDelay.ToGameLoops();
                                Buff.CreateBuff(m_eggDropBuff, this, this);
                                AnimationSystem.TriggerAnim(m_animator, AnimTriggers.layEggs);
                            }
                        }
                    }
                }
                break;
            case QueenAntState.droppingEggs:
                // Equality test, so the drop happens once, on the scheduled loop itself.
                if (gameSystem.m_gameLoop == m_eggDropSpawnLoop)
                {
                    GridCoords eggCoord = grid.GetGridCoordsFromWorldPosition(GetPosition());
                    SpawnPoint spawnPoint = UnityEngine.Object.Instantiate(m_spawnPointPrefab, level.transform);
                    // Takes the next free index, equal to the current number of level spawn
                    // points.
                    spawnPoint.m_index = level.m_spawnPoints.Count;
                    // Places the spawn point at the center of the queen's current grid cell, not
                    // at her exact position.
                    spawnPoint.transform.position = (Vector3)(Vector2)grid.WorldPositionForCenterOfGridBox(eggCoord);
                    // Initialized against the queen's own spawn point. Its path is computed before
                    // spawn data is loaded and spawning starts.
                    level.InitializeDynamicSpawnPoint(spawnPoint, m_spawnPoint);
                    spawnPoint.RecalculatePath();
                    spawnPoint.PopulateSpawnData(new SpawnData(m_spawnDataFile));
                    spawnPoint.StartSpawn();
                    m_newSpawnPointsCreated.Add(spawnPoint);
                    AudioEngine.Play(m_eggDropSound);
                    // Returning to moving is safe because this cell is now in
                    // m_newSpawnPointsCreated, so the scan above skips it.
                    m_queenState = QueenAntState.moving;
                }
                break;
            case QueenAntState.grabbingCake:
                // The end check comes first in this else-if chain, ahead of the poof and chunk
                // loops.
                if (gameSystem.m_gameLoop >= m_grabCakeEndLoop)
                {
                    m_queenState = QueenAntState.moving;
                    for (int i = 0; i < m_spawnedCakeChunks.Count; i++)
                    {
                        CakeChunkUnit cUnit = m_spawnedCakeChunks[i];
                        // Each spawned chunk is attached at the next attach point and added to
                        // m_cakeChunks, so the queen leaves carrying all of them.
                        cUnit.SetCarrierUnit(this, NextCakeAttachPoint());
                        m_cakeChunks.Add(cUnit);
                    }
                    m_isFlying = false;
                    m_pickingUpCake = false;
                    HeadBackToSpawn();
                }
                else if (gameSystem.m_gameLoop == m_grabCakePoofLoop)
                {
                    VFXManager.Get().CreateAtPoint(m_cakePoof, unitSystem.m_cakeUnit.GetPosition());
                    AnimationSystem.SetParamBool(m_animator, AnimParams.hasCake, true);
                }
                else if (gameSystem.m_gameLoop == m_grabCakePoofLoop + m_cakePoofLoops)
                {
                    // Deals damage equal to the HP captured at grab start and spawns one chunk per
                    // point. For example, with 4 cake HP there are 4 damage and 4 chunks, each
                    // placed at a random offset within ±1 horizontally and ±0.5 vertically of the
                    // cake.
                    unitSystem.m_cakeUnit.TakeDamage(m_cakeHPWhenPickedUp, this, DamageType.normal, false);
                    for (int i = 0; i < m_cakeHPWhenPickedUp; i++)
                    {
                        FVector2 offset = new FVector2((FixedPoint)UnityEngine.Random.Range(-1f, 1f), (FixedPoint)UnityEngine.Random.Range(-0.5f, 0.5f));
                        CakeChunkUnit unit = unitSystem.SpawnUnit(unitSystem.m_cakeChunkPrefab, unitSystem.m_cakeUnit.GetPosition() + offset, false).GetComponent<CakeChunkUnit>();
                        m_spawnedCakeChunks.Add(unit);
                        // Chunks glow while the queen holds them, and DropCakeSlices turns the
                        // glow off again.
                        AnimationSystem.SetParamBool(unit.m_animator, AnimParams.sliceGlow, true);
                    }
                }
                break;
        }
    }

    protected override void UpdateHP()
    {
        // Updates the boss bar before the base HP handling.
        m_bossBar.m_hpBar.SetCurrentValue(m_currentHP);
        base.UpdateHP();
    }

    public override void Die()
    {
        // Guard so repeated Die calls during the delay don't reset m_deathLoop or apply the stun
        // again.
        if (!m_hasHitDeathState)
        {
            m_hasHitDeathState = true;
            m_deathLoop = GameSystem.Get().m_gameLoop;
            // Walks backwards so the loop stays valid if Remove takes the buff out of m_buffs.
            // Entries whose bool conversion is false are skipped.
            for (int i = m_buffs.Count - 1; i >= 0; i--)
            {
                if ((bool)m_buffs[i])
                {
                    m_buffs[i].Remove();
                }
            }
            // Applied after the buff clear-out so the death stun itself is not removed.
            Buff.CreateBuff(m_deathStunBuff, this, this);
            AnimationSystem.SetParamBool(m_animator, AnimParams.dead, true);
        }
    }

    public override void DropCakeSlices()
    {
        // Clears the glow on every carried chunk before the base drops them.
        for (int i = 0; i < m_cakeChunks.Count; i++)
        {
            AnimationSystem.SetParamBool(m_cakeChunks[i].m_animator, AnimParams.sliceGlow, false);
        }
        base.DropCakeSlices();
    }

    /// <summary>
    /// Replaces the base pickup. Instead of damaging the cake here, it records the cake's HP and
    /// schedules the grab phases that Think carries out.
    /// </summary>
    protected override void SpawnCakeChunkAndDamageCake()
    {
        m_cakeHPWhenPickedUp = UnitSystem.Get().m_cakeUnit.m_currentHP;
        AnimationSystem.TriggerAnim(m_animator, AnimTriggers.grabCake);
        m_queenState = QueenAntState.grabbingCake;
        m_pickingUpCake = true;
        m_grabCakeEndLoop = GameSystem.Get().m_gameLoop + m_grabCakeTime.ToGameLoops();
        // For example, at loop 1000 with a poof time of 20 loops and a grab time of 90 loops: the
        // poof plays at 1020, chunks spawn at 1020 + m_cakePoofLoops, and the chunks attach at
        // 1090.
        m_grabCakePoofLoop = GameSystem.Get().m_gameLoop + m_grabCakeTimeTilPoof.ToGameLoops();
    }

    protected override void PickUpCake(CakeChunkUnit cUnit)
    {
        // Used for a single dropped slice: plays the slice-grab animation and makes the slice glow
        // before the base pickup.
        AnimationSystem.TriggerAnim(m_animator, AnimTriggers.grabSlice);
        AnimationSystem.SetParamBool(cUnit.m_animator, AnimParams.sliceGlow, true);
        base.PickUpCake(cUnit);
    }

    protected override void HeadBackToSpawn()
    {
        // Clears flying before the base return, so the queen travels back on the ground.
        m_isFlying = false;
        base.HeadBackToSpawn();
    }
}
