/*
 * Area ability that applies the current buff to every enemy found by EnemyUnitsInRangeOfPoint. It
 * searches around the caster out to the effect radius plus the caster's inner radius. It then
 * plays its visual effect at the caster, counts the use and finishes through base.Execute.
 */
using UnityEngine;

public class AbilFrostingTower : AbilCommand
{
    public FixedPoint m_effectRadius;
    public VisualFX m_visualFX;
    
    public override void Execute()
    {
        if (!m_caster)
            return;

        // For example, an effect radius of 3 on a caster with an inner radius of 1 searches out to
        // 4.
        FixedPoint range = m_effectRadius + m_caster.InnerRadius();
        var units = UnitSystem.Get().EnemyUnitsInRangeOfPoint(m_caster.GetPosition(), range, true, true);
        for (int i = 0; i < units.Count; i++)
        {
            Buff.CreateBuff(m_currentBuffToApply, units[i], m_caster);
        }

        VFXManager.Get().CreateAtPoint(m_visualFX, m_caster.GetPosition());

        DataCollection.Get().abilityUsageData[GameSystem.Get().m_currentDay - 1].frostingFired++;
        base.Execute();
    }
}
