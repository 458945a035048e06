/*
 * Self-buff ability: Execute applies the current buff to the caster itself. TransitionToDay
 * removes that buff before the base class ends any running activation.
 */
using UnityEngine;

public class AbilStrawberryShooter : AbilCommand
{
    public override void Execute()
    {
        if (!m_caster)
            return;

        Buff.CreateBuff(m_currentBuffToApply, m_caster, m_caster);

        DataCollection.Get().abilityUsageData[GameSystem.Get().m_currentDay - 1].strawberryFired++;
        base.Execute();
    }

    public override void TransitionToDay()
    {
        Buff.RemoveBuff(m_currentBuffToApply, m_caster);
        base.TransitionToDay();
    }
}
