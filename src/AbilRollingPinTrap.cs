/*
 * Trap ability that launches one projectile from the tower's launch point along the caster's
 * facing. The projectile aims at the last pathable point in that direction, so no player target is
 * needed. The use is then counted and base.Execute finishes the cast.
 */
using UnityEngine;

public class AbilRollingPinTrap : AbilCommand
{
    public override void Execute()
    {
        if (!m_caster)
            return;

        Tower tower = m_caster.m_towerComponent;

        if (!tower)
            return;

        //Fires from tower location to the max distance along the lane

        FixedPoint dist = Util.DistanceToLastPathablePointAlongLine(m_caster.m_gridPosition, m_caster.m_facing);
        FVector2 target = m_caster.GetPosition();
        // For example, a position of (2,3), a facing of (1,0) and a distance of 5 give a target of
        // (7,3).
        target += (m_caster.m_facing * dist);

        StartCoroutine(ProjectileUnit.FireAtPoint(m_caster, m_currentProjectile, tower.m_launchPointTransform, target, m_currentProjectileProps, (FixedPoint)0));

        DataCollection.Get().abilityUsageData[GameSystem.Get().m_currentDay - 1].rollingPinFired++;
        base.Execute();
    }
}
