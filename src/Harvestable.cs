using UnityEngine;

public enum HarvestableStates { idle, workerAssigned, dead }

/// <summary>
/// A structure the player clears for its resource value, paid when the worker is assigned. While
/// a worker is on it, it leaves its cells so they can be built on; it is gone at nightfall.
/// </summary>
public class Harvestable : MonoBehaviour
{
	public Resources m_resourceValue = new Resources();

	public HarvestableStates m_state { get; private set; }

	private StructureUnit m_structureUnit;

	void Awake()
	{
		m_structureUnit = GetComponent<StructureUnit>();
	}

	public void TransitionToState(HarvestableStates state)
	{
		HarvestableStates previousState = m_state;
		m_state = state;

		switch (state)
		{
			case HarvestableStates.idle:
				if (previousState == HarvestableStates.workerAssigned)
					Grid.Get().AddGridOccupyingUnit(m_structureUnit, true);
				break;
			case HarvestableStates.workerAssigned:
				if (previousState == HarvestableStates.idle)
					Grid.Get().ClearGridOccupyingUnit(m_structureUnit, true);
				break;
			case HarvestableStates.dead:
				m_structureUnit.Die();
				break;
		}
	}
}
