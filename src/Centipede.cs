/*
 * Runs a boss centipede head that grows body segments behind it as it travels, sheds them as its
 * HP falls and shares chosen buffs with every segment. Segments forward damage and shared buffs to
 * the head, which copies the buffs to the other segments. One HP pool and one buff set therefore
 * cover the whole body. Die only enters the death state; Think finishes the death once
 * m_deathDelayLoops have passed, killing the segments before the head.
 */
using System.Collections.Generic;
using UnityEngine;

public class Centipede : EnemyUnit
{
    public int m_customHPPerBar;
    public int m_hpBarSegmentAmount;
    public int m_hpBarTicksPerLargeSegment;
    public CentipedeSegment m_segmentPrefab;
    public List<Buff> m_buffsToShare;
    public FixedPoint m_upgradedDoughballKnockbackDistance;

    public int m_deathDelayLoops;
    public EnemyBuff m_deathStunBuff;

    /// <summary>
    /// Maximum body length; it also sets the HP share per segment in TakeDamage.
    /// </summary>
    public int m_maxSegmentCount = 20;
    public FixedPoint m_distancePerSegment = (FixedPoint) 1;
    private bool m_spawning = true;
    /// <summary>
    /// Target segment count: it starts at the maximum and only goes down as HP thresholds are
    /// crossed.
    /// </summary>
    private int m_currentSegmentCount;
    private List<CentipedeSegment> m_segments = new List<CentipedeSegment>();

    private bool m_hasHitDeathState;
    private int m_deathLoop;

    private BossBarPanel m_bossBar;

    public override void Initialize(bool recalculatePaths = true)
    {
        base.Initialize(recalculatePaths);

        m_bossBar = UISystem.Get().m_bossBarPanel;

        m_bossBar.m_hpBar.m_hpPerBar = m_customHPPerBar;
        m_bossBar.m_hpBar.m_segmentAmount = m_hpBarSegmentAmount;
        m_bossBar.m_hpBar.m_ticksPerLargeSegment = m_hpBarTicksPerLargeSegment;
        m_bossBar.m_hpBar.SetMaxValue(m_maxHP, m_overlayHP);
        m_bossBar.m_hpBar.SetCurrentValue(m_maxHP);
        
        m_bossBar.m_bossNameLabel.SetTextFromGamestringPath(m_displayName);

        m_bossBar.SetVisible(true);

        m_currentSegmentCount = m_maxSegmentCount;
    }

    public override void Think()
    {
        if (m_hasHitDeathState && GameSystem.Get().m_gameLoop >= m_deathLoop + m_deathDelayLoops)
        {
            // Segments die from tail to head. Then base.Die is called directly, since this class's
            // Die only marks the death state.
            for (int i = m_segments.Count - 1; i >= 0; i--)
            {
                m_segments[i].Die();
            }
            base.Die();
        }
        else
        {
            base.Think();
            if (m_spawning)
            {
                if (m_segments.Count < m_currentSegmentCount)
                {
                    // One segment per spacing of travel: with a spacing of 1 and two segments, the
                    // third spawns once distance traveled reaches 3. At most one spawns per loop.
                    if (m_distanceTraveled >= ((FixedPoint)(m_segments.Count + 1)) * m_distancePerSegment)
                    {
                        CentipedeSegment segment = UnitSystem.Get().SpawnUnit(m_segmentPrefab, (FVector2)m_spawnPoint.transform.position) as CentipedeSegment;
                        segment.SetPath(m_spawnPoint, new FVector2());
                        segment.RegisterCentipedeHead(this);
                        m_segments.Add(segment);
                        for (int i = 0; i < m_buffs.Count; i++)
                        {
                            if (BuffIsInShareList(m_buffs[i]))
                            {
                                // Copies take the head's apply loop rather than the current loop.
                                Buff.CreateBuff(m_buffs[i], segment, m_buffs[i].m_caster).SetApplyLoop(m_buffs[i].m_applyGameLoop);
                            }
                        }
                        // Cleared only after the copies are made; while it is set, the segment's
                        // ApplyBuff returns without acting.
                        segment.m_beingBirthed = false;
                    }
                }
                else
                {
                    // Spawning stops for good once the body reaches the target count.
                    m_spawning = false;
                }
            }
        }
    }

    public override void Die()
    {
        if (!m_hasHitDeathState)
        {
            m_hasHitDeathState = true;
            m_deathLoop = GameSystem.Get().m_gameLoop;

            // Every current buff is removed before the death stun is added, so the stun itself
            // survives. The bool check skips entries that test false.
            for (int i = m_buffs.Count - 1; i >= 0; i--)
            {
                if ((bool)m_buffs[i])
                {
                    m_buffs[i].Remove();
                }
            }
            Buff.CreateBuff(m_deathStunBuff, this, this);
            AnimationSystem.SetParamBool(m_animator, AnimParams.dead, true);
        }
    }

    public override void TakeDamage(int amount, Unit caster, DamageType dmgType, bool ignoreInvulnerable = false)
    {
        base.TakeDamage(amount, caster, dmgType, ignoreInvulnerable);
        // Integer division: with 2100 max HP and 20 segments each share is 100. At 20 segments, a
        // hit bringing HP to 1950 (at most 2000) drops the count to 19 and kills segment 19.
        int healthForRegen = m_maxHP / (m_maxSegmentCount + 1);
        // Only one segment is shed per call, even if one hit crosses several thresholds. When that
        // segment has not spawned yet, only the target count falls.
        if (m_currentHP <= (m_currentSegmentCount) * healthForRegen)
        {
            m_currentSegmentCount--;
            if (m_segments.Count > m_currentSegmentCount && m_segments.Count > 0)
            {
                CentipedeSegment segment = m_segments[m_currentSegmentCount];
                m_segments.Remove(segment);
                segment.Die();
            }
        }
    }

    protected override void UpdateHP()
    {
        m_bossBar.m_hpBar.SetCurrentValue(m_currentHP);
        base.UpdateHP();
    }

    public override void ApplyBuff(Buff buff)
    {
        base.ApplyBuff(buff);
        if (!BuffIsInShareList(buff))
        {
            return;
        }
        for (int i = 0; i < m_segments.Count; i++)
        {
            Buff.CreateBuff(buff, m_segments[i], buff.m_caster);
        }
    }

    /// <summary>
    /// Called by a segment that received a shared buff; the originating segment is skipped because
    /// it already has the buff.
    /// </summary>
    public void ApplyBuffToOtherSegments(Buff buff, CentipedeSegment originatingSegment)
    {
        if (!BuffIsInShareList(buff))
        {
            return;
        }
        for (int i = 0; i < m_segments.Count; i++)
        {
            if (m_segments[i] != originatingSegment)
            {
                Buff.CreateBuff(buff, m_segments[i], buff.m_caster);
            }
        }
    }

    public override void RefreshBuff(Buff buff)
    {
        base.RefreshBuff(buff);
        if (!BuffIsInShareList(buff))
        {
            return;
        }
        for (int i = 0; i < m_segments.Count; i++)
        {
            // Existing copies are refreshed and missing ones are created.
            Buff b = Buff.GetUnitBuffByID(buff.m_id, m_segments[i]);
            if ((bool)b)
            {
                b.Refresh();
            }
            else
            {
                Buff.CreateBuff(buff, m_segments[i], buff.m_caster);
            }
        }
    }

    public void RefreshBuffOnOtherSegments(Buff buff, CentipedeSegment originatingSegment)
    {
        if (!BuffIsInShareList(buff))
        {
            return;
        }
        for (int i = 0; i < m_segments.Count; i++)
        {
            if (m_segments[i] != originatingSegment)
            {
                Buff b = Buff.GetUnitBuffByID(buff.m_id, m_segments[i]);
                if ((bool)b)
                {
                    b.Refresh();
                }
                else
                {
                    Buff.CreateBuff(buff, m_segments[i], buff.m_caster);
                }
            }
        }
    }

    public bool BuffIsInShareList(Buff buff)
    {
        for (int i = 0; i < m_buffsToShare.Count; i++)
        {
            // Buffs match by id only.
            if (m_buffsToShare[i].m_id == buff.m_id)
            {
                return true;
            }
        }
        return false;
    }

    public void UpgradedDoughballImpact()
    {
        // Knockback moves the head back along its path by the knockback distance, restores its
        // direction and waypoint, and shifts both distance counters by that amount. Each segment
        // then does the same.
        PreviousPositionData data = EstimatePreviousPositionUsingDistance(m_upgradedDoughballKnockbackDistance);
        SetPosition(data.position);
        m_movingForward = data.movingForward;
        m_pathCurrentDestinationIndex = data.destinationIndex;
        UpdateCurrentDestination();

        m_distanceToGoal += m_upgradedDoughballKnockbackDistance;
        m_distanceTraveled -= m_upgradedDoughballKnockbackDistance;

        for (int i = 0; i < m_segments.Count; i++)
        {
            m_segments[i].ApplyUpgradedDoughballEffect();
        }
    }
}
