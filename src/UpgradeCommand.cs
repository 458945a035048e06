using UnityEngine;

/// <summary>
/// Buys m_upgrade for the structure: the cost is paid and a worker builds it until nightfall.
/// CancelWork refunds it.
/// </summary>
public class UpgradeCommand : Command
{
	public UpgradeData m_upgrade;
	public string m_notEnoughWheatError = "";
	public string m_notEnoughSpiceError = "";

	public override void Execute()
	{
		StructureUnit structure = RadialMenu.Get().m_structure;
		Player player = Player.Get();
		int workerIndex = player.NextFreeWorkerIndex();
		if (workerIndex == Player.C_INVALID_WORKER_INDEX)
			return;

		Resources cost = m_upgrade.m_cost;
		player.SubtractResources(cost);
		if (cost.gold > 0)
			TextKicker.Create(UISystem.Get().m_flourTextKicker, "-" + cost.gold.ToString(), structure.GetPosition(), Color.red);

		player.SpawnWorkerOnStructure(structure, WorkerJob.upgrade, workerIndex);
		structure.StartUpgrade(m_upgrade);
		base.Execute();
	}

	public override bool IsVisible()
	{
		StructureUnit structure = RadialMenu.Get().m_structure;
		// Each upgrade is bought once, on a finished structure with no other work under way.
		return base.IsVisible() && structure.m_state == StructureStates.active && !structure.m_upgrades.Contains(m_upgrade);
	}

	public override bool IsEnabled()
	{
		return base.IsEnabled() && Player.Get().HasResources(m_upgrade.m_cost);
	}

	public override string GenerateTooltip()
	{
		string format = base.GenerateTooltip();
		Player player = Player.Get();
		Resources cost = m_upgrade.m_cost;

		if (!player.HasGold(cost.gold))
			format += "\n\n" + GameStrings.String(m_notEnoughWheatError);

		if (!player.HasUpgradium(cost.upgradium))
			format += "\n\n" + GameStrings.String(m_notEnoughSpiceError);

		if (!player.HasWorkers(cost.workers))
			format += "\n\n" + GameStrings.String("Error/NotEnoughEggs");

		return format;
	}
}
