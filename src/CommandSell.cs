using UnityEngine;

/// <summary>
/// Sells the structure: its whole gold investment comes back now and a worker takes it down by
/// nightfall. CancelWork undoes the sale.
/// </summary>
public class CommandSell : Command
{
	public string m_structureAttachedError = "";

	public override void Execute()
	{
		StructureUnit structure = RadialMenu.Get().m_structure;
		Player player = Player.Get();
		int workerIndex = player.NextFreeWorkerIndex();
		if (workerIndex == Player.C_INVALID_WORKER_INDEX)
			return;

		// The sale takes one egg and pays m_totalGoldInvestment; CancelWork gives back the egg
		// and takes the gold.
		int refund = structure.m_totalGoldInvestment;
		player.ModifyGold(refund);
		player.ModifyWorkers(-1);
		if (refund > 0)
			TextKicker.Create(UISystem.Get().m_flourTextKicker, "+" + refund.ToString(), structure.GetPosition());

		// WorkerJob has no selling job; build gives the worker its hammer.
		player.SpawnWorkerOnStructure(structure, WorkerJob.build, workerIndex);
		structure.TransitionToState(StructureStates.underDeconstruction);
		base.Execute();
	}

	public override bool IsVisible()
	{
		return base.IsVisible() && RadialMenu.Get().m_structure.m_state == StructureStates.active;
	}

	public override bool IsEnabled()
	{
		return base.IsEnabled() && Player.Get().HasWorkers(1) && NothingAttached();
	}

	public override string GenerateTooltip()
	{
		string format = base.GenerateTooltip();

		if (!Player.Get().HasWorkers(1))
			format += "\n\n" + GameStrings.String("Error/NotEnoughEggs");

		if (!NothingAttached())
			format += "\n\n" + GameStrings.String(m_structureAttachedError);

		return format;
	}

	/// <summary>
	/// A wall carrying a tower or rolling pins cannot go.
	/// </summary>
	private bool NothingAttached()
	{
		StructureUnit structure = RadialMenu.Get().m_structure;
		StructureUnit mounted = structure.m_unitMountedOnThisStructure;
		return (!mounted || mounted == structure) && structure.m_rollingPinsAttachedToThisStructure.Count == 0;
	}
}
