/*
 * Implements an enemy that transforms once after losing m_transformHP, applying a buff, a sound
 * and the damaged animation flag. It never carries cake: its cake-chunk hook is empty. Heading
 * back to spawn, or standing in the rearmost slice's square once the cake has 0 HP, makes it die
 * with reachedCake set. EvaluateState replaces the base version with just these two checks.
 */
using UnityEngine;

public class TrojanHorse : EnemyUnit
{
    public int m_transformHP;

    public EnemyBuff m_transformBuff;

    public AudioData m_transformSound;

    private bool m_isTransformed;

    protected override void InitializeProperties()
    {
        m_isTransformed = false;
        base.InitializeProperties();
    }

    public override void TakeDamage(int amount, Unit caster, DamageType dmgType, bool ignoreInvulnerable = false)
    {
        base.TakeDamage(amount, caster, dmgType, ignoreInvulnerable);
        // For example, with 50 max HP and a transformHP of 20, it transforms at 30 HP or below,
        // and only once.
        if (m_currentHP <= m_maxHP - m_transformHP && !m_isTransformed)
        {
            m_isTransformed = true;
            Buff.CreateBuff(m_transformBuff, this, this);
            AudioEngine.Play(m_transformSound);
            AnimationSystem.SetParamBool(m_animator, AnimParams.damaged, true);
        }
    }

    protected override void EvaluateState()
    {
        UnitSystem unitSystem = UnitSystem.Get();
        // With the cake at 0 HP, reaching the square of the rearmost slice ends the unit.
        if (unitSystem.m_cakeUnit.m_currentHP == 0 && unitSystem.PositionIsInSameGridSquareAsRearmostCakeSlice(GetPosition()))
        {
            AnimationSystem.SetParamBool(m_animator, AnimParams.reachedCake, true);
            Die();
        }
        else if (!m_pickingUpCake && FVector2.Distance(GetPosition(), m_currentDestination) == (FixedPoint)0)
        {
            AdvanceToNextWaypoint();
        }
    }

    /// <summary>
    /// Left empty, so reaching the cake neither spawns a chunk nor damages the cake through this
    /// hook.
    /// </summary>
    protected override void SpawnCakeChunkAndDamageCake()
    {
    }

    protected override void HeadBackToSpawn()
    {
        AnimationSystem.SetParamBool(m_animator, AnimParams.reachedCake, true);
        m_pathCurrentDestinationIndex--;
        Die();
    }
}
