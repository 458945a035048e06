/*
 * Radial-menu command that breaks the selected structure through Player.BreakBreakable and records
 * that the player has chopped. It is shown only when the structure's mounted unit is the structure
 * itself. It is enabled only when base allows it, a cake unit exists and a worker is available.
 * GenerateTooltip appends one error for each of the cake and worker checks that fails, so the
 * tooltip matches IsEnabled.
 */
using UnityEngine;

public class CommandBreakCarrot : Command
{
    public override void Execute()
    {
        StructureUnit structure = RadialMenu.Get().m_structure;
        Player.Get().BreakBreakable(structure);
        PlayerProgress.SetHasChopped();
        base.Execute();
    }

    public override bool IsVisible()
    {
        StructureUnit structure = RadialMenu.Get().m_structure;
        // A structure counts as its own mounted unit only in this case, and otherwise the command
        // is hidden.
        return base.IsVisible() && structure.m_unitMountedOnThisStructure == structure;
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
        int cost = 1; // only have one level of harvest, so cost is assumed to be 1.
        // !(eggs < cost) means eggs >= cost, so 0 workers fails unless the unlimited-resources
        // debug setting is on.
        return GameSystem.Get().m_debugSettings.m_unlimitedResources || !(eggs < cost);
    }

    private bool CakeHasBeenPlaced()
    {
        return UnitSystem.Get().m_cakeUnit != null;
    }
}
