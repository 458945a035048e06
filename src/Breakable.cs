using UnityEngine;

public enum BreakableStates { idle, workerAssigned, done }

/// <summary>
/// A structure that must be chopped before a tower can be mounted on it: until it is done it
/// counts as mounted on itself.
/// </summary>
public class Breakable : MonoBehaviour
{
	public BreakableStates m_state { get; private set; }

	private StructureUnit m_structureUnit;

	void Awake()
	{
		m_structureUnit = GetComponent<StructureUnit>();
		TransitionToState(BreakableStates.idle);
	}

	public void TransitionToState(BreakableStates state)
	{
		m_state = state;

		if (state == BreakableStates.done)
		{
			if (m_structureUnit.m_unitMountedOnThisStructure == m_structureUnit)
				m_structureUnit.m_unitMountedOnThisStructure = null;
			m_structureUnit.TransitionToState(StructureStates.active);
		}
		else
		{
			m_structureUnit.m_unitMountedOnThisStructure = m_structureUnit;
		}
	}
}
