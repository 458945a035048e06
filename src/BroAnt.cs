/*
 * Runs a boss ant that shows its HP on the shared boss bar, drinks a self-buff on a fixed
 * interval, throws map throwables at towers, and carries off the whole remaining cake. Think
 * drives a two-phase throw timed from a single start loop. On a loop with no throw running, the
 * drink check comes before the throwable scan. Cake theft is split in two:
 * SpawnCakeChunkAndDamageCake records the cake's HP and attaches a hidden chunk, and
 * PickUpCakeComplete deals that recorded damage after a delay. Die turns the recorded HP back into
 * scattered chunks.
 */
using UnityEngine;
using System.Collections.Generic;

public enum RockThrowStates { pickingUp, throwing }

public class BroAnt : EnemyUnit
{
    public int m_customHPPerBar;
    public int m_hpBarSegmentAmount;
    public int m_hpBarTicksPerLargeSegment;

    public Transform m_launchPointTransform;

    public FixedPoint m_rockPickUpTime;
    public FixedPoint m_rockThrowTime;
    public FixedPoint m_throwableScanRadius;

    public ProjectileUnit m_throwProjectile;
    public ProjectileProps m_throwProjectileProps;
    public EnemyBuff m_throwSelfStun;

    public FixedPoint m_drinkTimeInterval;
    public EnemyBuff m_drinkBuff;

    /// <summary>
    /// Filled only in Awake from the units active at that moment, and shrunk when a throwable is
    /// picked up, so it holds the throwables present when this ant woke.
    /// </summary>
    private List<BroAntThrowable> m_throwableObjectsOnMap = new List<BroAntThrowable>();

    private bool m_throwingRock;
    private RockThrowStates m_throwState;
    private int m_throwStartLoop;
    private BroAntThrowable m_rockToThrow;
    private StructureUnit m_rockThrowTarget;

    private int m_lastDrinkLoop;
    /// <summary>
    /// Set when a drink starts and cleared by the check at the end of Think once the drink buff is
    /// gone, which restores the walk animation.
    /// </summary>
    private bool m_hadHealBuffPreviousLoop;

    private BossBarPanel m_bossBar;

    /// <summary>
    /// Cake HP at the moment of the grab; it is both the damage dealt to the cake and the number of
    /// chunks dropped on death.
    /// </summary>
    private int m_cakeHPWhenPickedUp;

    protected override void Awake()
    {
        base.Awake();
        m_lastDrinkLoop = GameSystem.Get().m_gameLoop;
        UnitSystem unitSystem = UnitSystem.Get();
        for (int i = 0; i < unitSystem.m_activeUnits.Count; i++)
        {
            if (unitSystem.m_activeUnits[i] is BroAntThrowable)
            {
                m_throwableObjectsOnMap.Add(unitSystem.m_activeUnits[i] as BroAntThrowable);
            }
        }
    }

    public override void Initialize(bool recalculatePaths = true)
    {
        base.Initialize(recalculatePaths);

        // The boss bar panel is shared UI, so its segment settings are overwritten with this
        // unit's own before the values are set.
        m_bossBar = UISystem.Get().m_bossBarPanel;

        m_bossBar.m_hpBar.m_hpPerBar = m_customHPPerBar;
        m_bossBar.m_hpBar.m_segmentAmount = m_hpBarSegmentAmount;
        m_bossBar.m_hpBar.m_ticksPerLargeSegment = m_hpBarTicksPerLargeSegment;

        m_bossBar.m_hpBar.SetMaxValue(m_maxHP, m_overlayHP);
        m_bossBar.m_hpBar.SetCurrentValue(m_maxHP);
        
        m_bossBar.m_bossNameLabel.SetTextFromGamestringPath(m_displayName);

        m_bossBar.SetVisible(true);
    }

    public override void Think() 
    {
        GameSystem gameSystem = GameSystem.Get();
        if (m_throwingRock)
        {
            switch (m_throwState)
            {
                case RockThrowStates.pickingUp:
                    // Both phases count from m_throwStartLoop: with a pick-up of 30 loops and a
                    // throw of 15 started at loop 100, the rock vanishes at loop 130 and the
                    // projectile leaves at loop 145.
                    if (gameSystem.m_gameLoop >= (m_throwStartLoop + m_rockPickUpTime.ToGameLoops()))
                    {
                        // The rock leaves the scan list before it dies, so later scans never pick
                        // it again.
                        m_throwableObjectsOnMap.Remove(m_rockToThrow);
                        m_rockToThrow.Die();
                        m_throwState = RockThrowStates.throwing;
                    }
                    break;
                case RockThrowStates.throwing:
                    if (gameSystem.m_gameLoop >= (m_throwStartLoop + m_rockPickUpTime.ToGameLoops() + m_rockThrowTime.ToGameLoops()))
                    {
                        StartCoroutine(ProjectileUnit.FireAtUnit(this, m_throwProjectile, m_launchPointTransform, m_rockThrowTarget, m_throwProjectileProps, (FixedPoint)0f));
                        m_throwingRock = false;
                        // The self-stun applied when the throw began is removed only here, so the
                        // ant stays stunned through both pick-up and throw.
                        Buff.RemoveBuff(m_throwSelfStun, this);
                        AnimationSystem.SetParamBool(m_animator, AnimParams.walk, true);
                    }
                    break;
            }
        }
        else
        {
            // A drink needs no carried cake and a full interval since the last drink. It fires on
            // one loop and resets the timer, so the following loops fall through to the throwable
            // scan again.
            if (m_cakeChunks.Count == 0 && gameSystem.m_gameLoop >= m_lastDrinkLoop + m_drinkTimeInterval.ToGameLoops())
            {
                m_lastDrinkLoop = gameSystem.m_gameLoop;
                Buff.CreateBuff(m_drinkBuff, this, this);
                AnimationSystem.SetParamBool(m_animator, AnimParams.drink, true);
                AnimationSystem.SetParamBool(m_animator, AnimParams.walk, false);
                m_hadHealBuffPreviousLoop = true;
            }
            else
            {
                // Only the first throwable in reach is considered per loop; the break ends the
                // scan even when no tower target is found.
                for (int i = 0; i < m_throwableObjectsOnMap.Count; i++)
                {
                    BroAntThrowable b = m_throwableObjectsOnMap[i];
                    // Reach is the throwable's collider radius plus the scan radius, measured
                    // between centres.
                    if (FVector2.Distance(GetPosition(), b.GetPosition()) <= b.m_circleCollider.m_radius + m_throwableScanRadius)
                    {
                        //Try to find a target
                        m_rockThrowTarget = TargetFilters.ClosestTowerToPoint(TargetFilters.TargetMaximizeBuffs(UnitSystem.Get().m_activeStructureUnits, m_throwProjectileProps.m_impactBuff.m_id), GetPosition()); //MUST DO TARGETMAXIMIZE BEFORE DISTANCE
                        if (m_rockThrowTarget)
                        {
                            m_throwingRock = true;
                            m_throwStartLoop = gameSystem.m_gameLoop;
                            m_throwState = RockThrowStates.pickingUp;
                            m_rockToThrow = b;
                            Buff.CreateBuff(m_throwSelfStun, this, this);
                            AnimationSystem.SetParamBool(m_animator, AnimParams.walk, false);
                            AnimationSystem.TriggerAnim(m_animator, AnimTriggers.throwRock);
                        }
                        break;
                    }
                }
            }
        }

        if (m_hadHealBuffPreviousLoop && !Buff.HasBuff(m_drinkBuff, this))
        {
            m_hadHealBuffPreviousLoop = false;
            AnimationSystem.SetParamBool(m_animator, AnimParams.drink, false);
            AnimationSystem.SetParamBool(m_animator, AnimParams.walk, true);
        }

        base.Think();
    }

    protected override void UpdateHP()
    {
        m_bossBar.m_hpBar.SetCurrentValue(m_currentHP);
        base.UpdateHP();
    }

    public override void Die()
    {
        UnitSystem unitSystem = UnitSystem.Get();
        // A carrier killed while holding the cake scatters one chunk per cake HP it took, at
        // random offsets inside its current grid cell. One killed during the pick-up delay has
        // taken none yet, so it scatters none.
        if (m_cakeChunks.Count > 0)
        {
            m_cakeChunks[0].Remove(true);

            GridCoords spawnGridCoords = Grid.Get().GetGridCoordsFromWorldPosition(GetPosition());

            for (int i = 0; !m_pickingUpCake && i < m_cakeHPWhenPickedUp; i++)
            {
                // Each axis gets a random offset from 0 to 0.99 within the cell, so a cake taken
                // at 5 HP drops five chunks spread inside one cell.
                float xOffsetInGrid = Random.Range(0f, 0.99f);
                float yOffsetInGrid = Random.Range(0f, 0.99f);
                FVector2 spawnPosition = new FVector2(spawnGridCoords) + new FVector2((FixedPoint) xOffsetInGrid, (FixedPoint) yOffsetInGrid);
                CakeChunkUnit ccUnit = unitSystem.SpawnUnit(unitSystem.m_cakeChunkPrefab, spawnPosition).GetComponent<CakeChunkUnit>();
                ccUnit.SetCarrierUnit(this);
                ccUnit.SetCarrierUnit(null);
            }
        }

        base.Die();
    }

    protected override void SpawnCakeChunkAndDamageCake()
    {
        UnitSystem unitSystem = UnitSystem.Get();
        // The carrier takes all of the cake's remaining HP, not a fixed slice.
        m_cakeHPWhenPickedUp = unitSystem.m_cakeUnit.m_currentHP;
        CakeChunkUnit prefab = unitSystem.SpawnUnit(unitSystem.m_cakeChunkPrefab, GetPosition()).GetComponent<CakeChunkUnit>();
        prefab.m_extraZOffset = -m_cakeAttachPoints[0].localPosition.y;
        // A full-HP cake uses the whole-cake sprite. Otherwise the damage state index is shifted
        // by one to pick sprites 1 to 3, and any other result leaves the prefab's sprite
        // unchanged.
        if (m_cakeHPWhenPickedUp == unitSystem.m_cakeUnit.m_maxHP)
        {
            prefab.SetSprite(AnimTriggers.sliceWholeStrawberryCake0);
        }
        else
        {
            switch (Cake.CakeDamageStateIndex(unitSystem.m_cakeUnit.m_maxHP, m_cakeHPWhenPickedUp, unitSystem.m_cakeUnit.m_cakeComponent.m_damageStates.Length) + 1)
            {
                case 1:
                    prefab.SetSprite(AnimTriggers.sliceWholeStrawberryCake1);
                break;
                case 2:
                    prefab.SetSprite(AnimTriggers.sliceWholeStrawberryCake2);
                break;
                case 3:
                    prefab.SetSprite(AnimTriggers.sliceWholeStrawberryCake3);
                break;
            }
        }

        prefab.m_spriteRenderer.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
        // The chunk stays hidden during the pick-up delay and is shown by PickUpCakeComplete.
        prefab.m_spriteRenderer.enabled = false;
        PickUpCake(prefab);
    }
    protected override System.Collections.IEnumerator PickUpCakeComplete()
    {
        // WaitForSeconds counts scaled Unity time, not game loops.
        yield return new WaitForSeconds((float)m_cakePickupDelay);
        // An ant killed during the delay takes nothing.
        if (!m_isAlive)
            yield break;
        // Clearing the flag first lets Die scatter chunks from now on. The cake is damaged by the
        // HP recorded at grab time, even if its HP changed during the delay.
        m_pickingUpCake = false;
        UnitSystem.Get().m_cakeUnit.TakeDamage(m_cakeHPWhenPickedUp, this, DamageType.normal);
        AnimationSystem.SetParamBool(m_animator, AnimParams.hasCake, true);

        m_cakeChunks[0].m_spriteRenderer.enabled = true;

        HeadBackToSpawn();
    }
}
