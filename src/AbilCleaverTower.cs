/*
 * Melee tower ability that only starts casting when enemies are in the tower's range. On execute
 * it picks one enemy: it narrows the enemies in range with the highest-HP filter, then takes the
 * farthest-advanced of those. It strikes that enemy, applies the current buff if there is one, and
 * turns the tower toward it. The fire animation, the tower cooldown reset and the usage count
 * happen even if no target remains.
 */
using UnityEngine;

public class AbilCleaverTower : AbilCommand
{
    protected override void CastStart()
    {
        // A missing caster takes the same error path, so the cancel still refunds the worker.
        if (!m_caster || m_caster.m_towerComponent.EnemiesInRange().Count == 0)
        {
            AudioEngine.Play(Player.Get().m_errorSoundTowerActivation);
            if (m_caster)
                m_caster.FlashNoTargetIcon();
            CastCancel();
            return;
        }

        base.CastStart();
    }

    public override void Execute()
    {
        if (!m_caster)
            return;

        Tower tower = m_caster.m_towerComponent;
        // This can be null if every enemy left range during the cast time.
        EnemyUnit target = TargetFilters.TargetFarthestAdvanced(TargetFilters.TargetHighestHP(tower.EnemiesInRange()));

        if (target)
        {
            StartCoroutine(ProjectileUnit.FireAtUnitMelee(m_caster, m_currentProjectile, target, m_currentProjectileProps, (FixedPoint)0));

            if (m_currentBuffToApply != null)
            {
                Buff.CreateBuff(m_currentBuffToApply, target, m_caster);
            }

            if (tower.m_rotationEnabled)
            {
                FixedPoint targetingAngle = Util.AngleBetweenPoints(m_caster.GetPosition(), target.GetPosition());
                tower.SetDesiredRotation(360f - (float)targetingAngle);
            }
        }

        AnimationSystem.TriggerAnim(m_caster.m_animator, AnimTriggers.fire);

        // Resets the tower's own cooldown; base.Execute separately starts the ability cooldown.
        tower.ResetCooldown();
        DataCollection.Get().abilityUsageData[GameSystem.Get().m_currentDay - 1].cleaverFired++;
        base.Execute();
    }

    public override bool AbilityReadyToUse()
    {
        // Adds an enemies-in-range requirement to the base readiness checks, so the ability does
        // not show as ready with nothing to hit.
        return base.AbilityReadyToUse() && m_caster.m_towerComponent.EnemiesInRange().Count > 0;        
    }
}
