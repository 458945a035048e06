/*
 * Radial-menu command that harvests the selected structure through Player.BreakHarvestable. It is
 * shown only while the structure is active. It is enabled only when base allows it, a cake unit
 * exists and enough workers are available. Each failing check adds its own error to the tooltip.
 */
using UnityEngine;

public class CommandBreakHarvestable : Command
{
    public override void Execute()
    {
        StructureUnit structure = RadialMenu.Get().m_structure;
        Player.Get().BreakHarvestable(structure);
        base.Execute();
    }

    public override bool IsVisible()
    {
        StructureUnit structure = RadialMenu.Get().m_structure;        
        return base.IsVisible() && structure.m_state == StructureStates.active;
    }

    public override bool IsEnabled()
    {
        return base.IsEnabled() && CakeHasBeenPlaced() && WorkersAvailable();
    }

    public override string GenerateTooltip()
    {
        string format = base.GenerateTooltip();

        if (!CakeHasBeenPlaced())
            format += "\n\n" + GameStrings.String("Error/MustPlaceCake");

        if (!WorkersAvailable())
            format += "\n\n" + GameStrings.String("Error/NotEnoughEggs");

        return format;
    }

    private bool WorkersAvailable()
    {
        int eggs = Player.Get().m_resources.workers;
        // The harvestable's worker value is negated to get the cost. For example, a value of -2
        // means 2 workers are needed.
        int cost = RadialMenu.Get().m_structure.m_harvestableComponent.m_resourceValue.workers * -1;
        // The unlimited-resources debug setting bypasses the worker count.
        return GameSystem.Get().m_debugSettings.m_unlimitedResources || !(eggs < cost);
    }

    private bool CakeHasBeenPlaced()
    {
        return UnitSystem.Get().m_cakeUnit != null;
    }
}
