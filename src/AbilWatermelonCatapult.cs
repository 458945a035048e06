/*
 * Fires one projectile from the tower's launch point at m_targetPoint, which the player chose
 * during targeting. It then counts the use and lets base.Execute start the cooldown and complete
 * the cast.
 */
using UnityEngine;

public class AbilWatermelonCatapult : AbilCommand
{
    public override void Execute()
    {
        if (!m_caster)
            return;

        Tower tower = m_caster.m_towerComponent;

        if (!tower)
            return;

        StartCoroutine(ProjectileUnit.FireAtPoint(m_caster, m_currentProjectile, tower.m_launchPointTransform, m_targetPoint, m_currentProjectileProps, (FixedPoint)0));

        DataCollection.Get().abilityUsageData[GameSystem.Get().m_currentDay - 1].watermelonFired++;
        base.Execute();
    }
}
