/*
 * Spawns a copy of an effect prefab at a fixed-point position. The copy then repeatedly damages
 * and/or buffs enemy units within a radius until its duration runs out. CreatePersistent clones
 * the prefab, places it and records the caster, then calls Initialize. Initialize works out the
 * expiry loop and scan period, registers the effect with GameSystem and scans once right away.
 * Think compares the current game loop with those values to decide whether to expire or scan
 * again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PersistentEffect : SyncPosition
{
    public static void CreatePersistent(PersistentEffect effect, FVector2 position, Unit caster, float zPos = 0.0f)
    {
        GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(effect.gameObject);
        PersistentEffect component = gameObject.GetComponent<PersistentEffect>();
        component.SetPosition(position);
        component.UpdateLastPosition();
        component.transform.position = new Vector3((float) position.x, (float) position.y, zPos);
        component.m_caster = caster;
        component.Initialize();
    }

    private void Initialize()
    {
        // Expiry is an absolute game loop: the current loop plus the duration converted to loops.
        this.m_expireGameLoop = GameSystem.Get().m_gameLoop + this.m_duration.ToGameLoops();
        // With a rate of zero or less, m_scanPeriod keeps its maxValue default. For example, 2
        // scans per second gives a period of 0.5.
        if (this.m_scansPerSecond > (FixedPoint) 0.0f)
            this.m_scanPeriod = (FixedPoint) 1f / this.m_scansPerSecond;
        GameSystem.Get().RegisterPersistentEffect(this);
        this.Scan();
    }

    public void Think()
    {
        if (GameSystem.Get().m_gameLoop >= this.m_expireGameLoop)
        {
            this.Expire();
        }
        else
        {
            // A scan waits until at least one scan period's worth of loops has passed since the
            // last scan.
            if (GameSystem.Get().m_gameLoop < this.m_lastScanLoop + this.m_scanPeriod.ToGameLoops())
                return;
            this.Scan();
        }
    }

    private void Scan()
    {
        this.m_lastScanLoop = GameSystem.Get().m_gameLoop;
        List<EnemyUnit> enemyUnitsInRangeOfPoint = UnitSystem.Get().EnemyUnitsInRangeOfPoint(this.GetPosition(), this.m_scanRadius, this.m_hitsGround, this.m_hitsFlyers);
        for (int index = 0; index < enemyUnitsInRangeOfPoint.Count; ++index)
        {
            // Flying units are skipped unless m_hitsFlyers is set, while ground units always pass
            // this check.
            if (!enemyUnitsInRangeOfPoint[index].m_isFlying || this.m_hitsFlyers)
            {
                // Damage and buff are independent, so one effect can apply either, both or
                // neither.
                if (this.m_damage > 0)
                    enemyUnitsInRangeOfPoint[index].TakeDamage(this.m_damage, this.m_caster, this.m_damageType, false);
                if ((UnityEngine.Object) this.m_buffApplied != (UnityEngine.Object) null)
                    Buff.CreateBuff(this.m_buffApplied, (Unit) enemyUnitsInRangeOfPoint[index], this.m_caster);
            }
        }
    }

    private void Expire()
    {
        GameSystem.Get().UnRegisterPersistentEffect(this);
    }

    public FixedPoint m_duration = (FixedPoint) 1f;
    public FixedPoint m_scansPerSecond = (FixedPoint) 2f;
    public FixedPoint m_scanRadius = (FixedPoint) 0.5f;
    public bool m_hitsGround = true;
    public bool m_hitsFlyers = true;
    public DamageType m_damageType;
    public int m_damage;
    public Buff m_buffApplied;
    private FixedPoint m_scanPeriod = FixedPoint.maxValue;
    private int m_expireGameLoop;
    private int m_lastScanLoop;
    private Unit m_caster;
}
