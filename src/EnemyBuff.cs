/*
 * Adds enemy-only effects to the base buff: per-loop healing, damage over time on an interval, and
 * speed and incoming-damage factors that the EnemyUnit recomputes. After base registration it also
 * joins the host's m_enemyBuffs list. Think applies healing and damage before the base expiry
 * check.
 */
using UnityEngine;

public class EnemyBuff : Buff
{
    // CURRENTLY THESE BUFFS ONLY WORK FOR ENEMIES

    // Enemy will instantly jump in current speed on apply if 0 has SpeedFactor
    public FixedPoint m_speedFactor = (FixedPoint)1f;

    public int m_hpRestoredPerGameLoop = 0;
    public int m_damageOverTimeAmount = 0;
    public FixedPoint m_damageOverTimeInterval = (FixedPoint)0f;
    /// <summary>
    /// Starts at int.MaxValue so no tick fires until Apply schedules one.
    /// </summary>
    private int m_nextDOTTickLoop = int.MaxValue;
    public VisualFX m_damageOverTimeTickFX;
    public bool m_damageOverTimeIgnoresInvulnerable = false;

    public FixedPoint m_incomingDamageMultiplier = (FixedPoint)1f;


    private EnemyUnit m_hostEnemyUnit;


    public override void Think()
    {
        if (!m_isActive)
            return;

        if (m_hpRestoredPerGameLoop > 0)
        {
            // Healing is passed to TakeDamage as negative damage, once every loop.
            m_hostEnemyUnit.TakeDamage(m_hpRestoredPerGameLoop * -1);
        }

        GameSystem gameSystem = GameSystem.Get();
        if (m_damageOverTimeAmount > 0 && gameSystem.m_gameLoop >= m_nextDOTTickLoop)
        {
            m_hostEnemyUnit.TakeDamage(m_damageOverTimeAmount, m_caster, DamageType.normal, m_damageOverTimeIgnoresInvulnerable);

            if(m_damageOverTimeTickFX)
            {
                VFXManager.Get().AttachToUnit(m_damageOverTimeTickFX, m_hostEnemyUnit);
            }

            // Reschedules from the current loop. For example, an interval worth 10 loops applied
            // at loop 200 ticks at 210, then at 220.
            m_nextDOTTickLoop = gameSystem.m_gameLoop + m_damageOverTimeInterval.ToGameLoops();
        }

        base.Think();
    }

    public override void Apply()
    {
        base.Apply();

        // A copy that base.Apply dropped as a duplicate stops here, so it never joins
        // m_enemyBuffs.
        if (!m_isActive)
            return;

        if (!m_hostUnit)
            return;

        if (m_hostUnit is EnemyUnit)
            m_hostEnemyUnit = m_hostUnit as EnemyUnit;
        else
        {
            m_isActive = false;
            Destroy(gameObject);
            return;
        }

        m_hostEnemyUnit.m_enemyBuffs.Add(this);

        UpdateEnemyHost();

        if (m_damageOverTimeAmount > 0)
        {
            m_nextDOTTickLoop = GameSystem.Get().m_gameLoop + m_damageOverTimeInterval.ToGameLoops();
        }
    }

    public override void Remove()
    {
        // Removed from the list before the recompute, so the host's speed and damage factors leave
        // this buff out.
        m_hostEnemyUnit.m_enemyBuffs.Remove(this);

        UpdateEnemyHost();

        base.Remove();
    }

    private void UpdateEnemyHost()
    {
        // A factor of 1 changes nothing, so the host recomputes only for buffs that alter it.
        if(m_speedFactor != (FixedPoint)1f)
        {
            m_hostEnemyUnit.UpdateCurrentSpeed();
        }
        if(m_incomingDamageMultiplier != (FixedPoint)1f)
        {
            m_hostEnemyUnit.UpdateCurrentIncomingDamageMultiplier();
        }
    }
}
