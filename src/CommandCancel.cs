/*
 * Radial-menu command that cancels in-progress work on the selected structure through
 * Player.CancelWork. It is shown only when cancelling is globally enabled and the structure is
 * under construction, under deconstruction, worker-assigned or upgrading. The cake is cancellable
 * only on day 1. IsEnabled requires a non-active structure and five validations. GenerateTooltip
 * picks a base text by structure kind and appends the error of each failing validation, so its
 * errors match IsEnabled.
 */
using UnityEngine;

public class CommandCancel : Command
{
    /// <summary>
    /// These fields hold string keys, resolved through GameStrings.String when the tooltip is
    /// built.
    /// </summary>
    public string m_cakeCancelTooltip = "";
    public string m_harvestCancelTooltip = "";
    public string m_upgradeCancelTooltip = "";
    public string m_notEnoughWheatError = "";
    public string m_wallInTheWayError = "";
    public string m_blocksThePathError = "";
    public string m_rollingPinAttachedError = "";

    public override void Execute()
    {
        Player.Get().CancelWork(RadialMenu.Get().m_structure);
        base.Execute();
    }

    public override bool IsVisible()
    {
        StructureUnit structure = RadialMenu.Get().m_structure;

        if (base.IsVisible() && GameSystem.Get().m_cancelCommandEnabled)
        {
            // The cake passes this check only on day 1; any other structure passes on any day.
            if (structure != UnitSystem.Get().m_cakeUnit || GameSystem.Get().m_currentDay == 1)
                return structure.m_state == StructureStates.underConstruction
                    || structure.m_state == StructureStates.underDeconstruction
                    || structure.m_state == StructureStates.workerAssigned
                    || structure.m_state == StructureStates.upgrading;
        }

        return false;
    }

    public override bool IsEnabled()
    {
        return    base.IsEnabled() 
               && !StructureIsActive() 
               && HasEnoughGoldToCancelHarvest() 
               && HasEnoughGoldToUndoSell()
               && ValidateToastNotBlockingHarvestCancel()
               && ValidatePathNotBlockedByHarvestCancel()
               && ValidateNoRollingPinAttachedToStructure();
    }

    public override string GenerateTooltip()
    {
        StructureUnit structure = RadialMenu.Get().m_structure;
        string format = "";
        // The base text is chosen in priority order: cake, harvestable, upgrading, then the
        // generic text.
        if (structure == UnitSystem.Get().m_cakeUnit)
        {
            format = GameStrings.String(m_cakeCancelTooltip);
        }
        else if (structure.GetComponent<Harvestable>() != null)
        {
            format = GameStrings.String(m_harvestCancelTooltip);
        }
        else if (structure.m_state == StructureStates.upgrading)
        {
            format = GameStrings.String(m_upgradeCancelTooltip);
        }
        else
        {
            format = GameStrings.String(m_tooltip);
            // The display name is appended straight after the generic text, with no separator
            // added.
            format += GameStrings.String(structure.m_displayName);
        }

        if (!HasEnoughGoldToCancelHarvest())
            format += "\n\n" + GameStrings.String(m_notEnoughWheatError);

        // This uses the same error key as the harvest-cost check, so both failures show the same
        // message.
        if (!HasEnoughGoldToUndoSell())
            format += "\n\n" + GameStrings.String(m_notEnoughWheatError);

        if (!ValidateToastNotBlockingHarvestCancel())
            format += "\n\n" + GameStrings.String(m_wallInTheWayError);

        if (!ValidatePathNotBlockedByHarvestCancel())
            format += "\n\n" + GameStrings.String(m_blocksThePathError);

        if (!ValidateNoRollingPinAttachedToStructure())
            format += "\n\n" + GameStrings.String(m_rollingPinAttachedError);

        return format;
    }

    private bool StructureIsActive()
    {
        StructureUnit structure = RadialMenu.Get().m_structure;
        // A null structure counts as not active.
        if(structure && structure.m_state == StructureStates.active)
        {
            return true;
        }
        return false;
    }

    private bool HasEnoughGoldToCancelHarvest()
    {
        Player player = Player.Get();
        Harvestable harvestable = RadialMenu.Get().m_structure.GetComponent<Harvestable>();

        // Only harvestables have this cost: the player must have the harvestable's gold value.
        if (harvestable && !player.HasGold(harvestable.m_resourceValue.gold))
            return false;

        return true;
    }

    private bool HasEnoughGoldToUndoSell()
    {
        Player player = Player.Get();
        StructureUnit structure = RadialMenu.Get().m_structure;

        // Cancelling a deconstruction requires the structure's total gold investment.
        if (structure.m_state == StructureStates.underDeconstruction && !player.HasGold(structure.m_totalGoldInvestment))
            return false;

        return true;
    }

    private bool ValidateToastNotBlockingHarvestCancel()
    {
        Player player = Player.Get();
        StructureUnit structure = RadialMenu.Get().m_structure;

        // Non-harvestables skip this check. A harvestable passes only if its grid position
        // validates as clear for it.
        if (!structure.GetComponent<Harvestable>())
            return true;

        return player.ValidateGridClearForStructure(structure.m_gridPosition, structure);
    }

    private bool ValidatePathNotBlockedByHarvestCancel()
    {
        Player player = Player.Get();
        StructureUnit structure = RadialMenu.Get().m_structure;

        // Non-harvestables skip this check. A harvestable passes only if pathing still validates
        // with the structure at its grid position.
        if (!structure.GetComponent<Harvestable>())
            return true;

        return player.ValidatePathingForStructure(structure.m_gridPosition, structure, true);
    }

    private bool ValidateNoRollingPinAttachedToStructure()
    {
        // Any rolling pin attached to the structure blocks the cancel.
        return RadialMenu.Get().m_structure.m_rollingPinsAttachedToThisStructure.Count == 0;
    }
}
