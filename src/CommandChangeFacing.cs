/*
 * Radial-menu command that sets the selected structure's facing to the configured m_facing vector.
 * If the structure has a tower component, it also recomputes that tower's range after the change.
 */
using UnityEngine;

public class CommandChangeFacing : Command
{
    public FVector2 m_facing;

    public override void Execute()
    {
        StructureUnit structure = RadialMenu.Get().m_structure;        
        structure.SetFacing(m_facing);

        if(structure.m_towerComponent)
        {
            // Range is recomputed after the facing changes; structures without a tower component
            // skip this.
            structure.m_towerComponent.UpdateRange();
        }

        base.Execute();
    }
}
