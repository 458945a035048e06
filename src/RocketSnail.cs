/*
 * Implements an enemy with two phases. It starts at m_initialSpeedTier. When damage brings HP to
 * or below max HP minus overlay HP, it switches once to m_transformSpeedTier, takes a stun buff
 * and plays the lose-rocket animation and sound. StrengthRating scores the overlay HP at the first
 * speed and the remaining HP at the second speed.
 */
using UnityEngine;

public class RocketSnail : EnemyUnit
{
    public EnemySpeedTiers m_initialSpeedTier;

    public EnemySpeedTiers m_transformSpeedTier;

    public EnemyBuff m_loseRocketStunBuff;

    public AudioData m_loseRocketSound;

    private bool m_isTransformed;

    protected override void InitializeProperties()
    {
        // Sets the starting tier and clears the flag before the base call, so each initialization
        // starts untransformed at the initial speed.
        m_speedTier = m_initialSpeedTier;
        m_isTransformed = false;
        base.InitializeProperties();
    }

    public override void TakeDamage(int amount, Unit caster, DamageType dmgType, bool ignoreInvulnerable = false)
    {
        base.TakeDamage(amount, caster, dmgType, ignoreInvulnerable);
        // For example, with 100 max HP and 40 overlay HP, the switch happens at 60 HP or below.
        // The flag makes it happen only once.
        if (m_currentHP <= m_maxHP - m_overlayHP && !m_isTransformed)
        {
            m_isTransformed = true;
            m_speedTier = m_transformSpeedTier;
            UpdateCurrentSpeed();
            Buff.CreateBuff(m_loseRocketStunBuff, this, this);
            AnimationSystem.TriggerAnim(m_animator, AnimTriggers.loseRocket);
            AudioEngine.Play(m_loseRocketSound);
        }
    }

    public override int StrengthRating()
    {
        // For example, with 40 overlay HP at tier speed 2 and 60 remaining HP at speed 1, and a
        // factor of 1, this gives 80 + 60 = 140.
        FixedPoint strength = (FixedPoint)m_overlayHP * EnemyUnit.SpeedFromTier(m_initialSpeedTier) * m_STRFactor;

        FixedPoint falseUnitStrength = (FixedPoint)(m_maxHP - m_overlayHP) * EnemyUnit.SpeedFromTier(m_transformSpeedTier) * m_STRFactor;

        return FixedPoint.FloorToInt(strength + falseUnitStrength);
    }
}
