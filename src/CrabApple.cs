/*
 * Runs an enemy that speeds up in steps as its HP falls past thresholds, switches to a cake speed
 * when it grabs cake, and drops carried slices when deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrabApple : EnemyUnit
{
    public List<int> m_transformHPThresholds;
    public EnemySpeedTiers m_initialSpeedTier;
    public EnemySpeedTiers m_cakeSpeedTier;
    public List<EnemySpeedTiers> m_transformSpeedTiers;
    public AudioData m_loseAppleSound;
    private int m_transformLevel;

    protected override void InitializeProperties()
    {
        m_speedTier = m_initialSpeedTier;
        m_transformLevel = 0;
        base.InitializeProperties();
    }

    public override void TakeDamage(int amount, Unit caster, DamageType dmgType, bool ignoreInvulnerable = false)
    {
        base.TakeDamage(amount, caster, dmgType, ignoreInvulnerable);

        // Thresholds are checked in order and only while no cake is carried, one step per hit.
        // With thresholds 60 and 30, a hit from 100 to 25 reaches step 1, and the next call
        // reaches step 2.
        if (m_cakeChunks.Count == 0 && m_transformLevel < m_transformHPThresholds.Count && m_currentHP <= m_transformHPThresholds[m_transformLevel])
        {
            // m_transformSpeedTiers needs at least as many entries as m_transformHPThresholds.
            m_speedTier = m_transformSpeedTiers[m_transformLevel];
            UpdateCurrentSpeed();
            m_transformLevel++;
            AnimationSystem.SetParamFloat(m_animator, AnimParams.bites, m_transformLevel);

            AudioEngine.Play(m_loseAppleSound);
        }
    }

    protected override void PickUpCake(CakeChunkUnit cUnit)
    {
        base.PickUpCake(cUnit);
        m_speedTier = m_cakeSpeedTier;
        UpdateCurrentSpeed();
        cUnit.m_spriteRenderer.enabled = false;
        AnimationSystem.SetParamFloat(m_animator, AnimParams.cakeSliceType, (int) UnitSystem.Get().m_cakeUnit.m_cakeComponent.m_crabCakeType);
    }

    public override void Deactivate()
    {
        DropCakeSlices();
        base.Deactivate();
    }

    public override void Reset()
    {
        base.Reset();
        AnimationSystem.SetParamFloat(m_animator, AnimParams.bites, 0);
    }

    public override int StrengthRating()
    {
        // Weighs HP by speed: with max 100 and thresholds 60 and 30, the result is 40 times the
        // current tier's speed plus 30 times the first transform speed, then times m_STRFactor,
        // floored. HP below the last threshold adds nothing, and at least one threshold is
        // required.
        FixedPoint hpAtFirstTransform = m_maxHP - m_transformHPThresholds[0];
        FixedPoint strength = hpAtFirstTransform * SpeedFromTier(m_speedTier);
        for (int i = 0; i < m_transformHPThresholds.Count - 1; i++)
        {
            FixedPoint hpInBracket = m_transformHPThresholds[i] - m_transformHPThresholds[i + 1];
            strength += hpInBracket * SpeedFromTier(m_transformSpeedTiers[i]);
        }
        return FixedPoint.FloorToInt(strength * m_STRFactor);
    }
}
