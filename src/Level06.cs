/*
 * Makes the throwable objects lying on the tutorial route flash when another part of the game
 * sends messages. Start collects every BroAntThrowable among the active units into a list.
 * SpecialMessage handles two message names: one clears all flashing and then flashes the
 * throwables on a given path, and the other only clears it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Level06 : MonoBehaviour, ILevelScript
{
	/// <summary>
	/// Filled once in Start, so throwables spawned after that are never flashed or stopped.
	/// </summary>
	List<BroAntThrowable> m_throwableObjectsOnMap = new List<BroAntThrowable>();

	void Start()
	{
		UnitSystem unitSystem = UnitSystem.Get();
		
		for(int i = 0; i < unitSystem.m_activeUnits.Count; i++)
		{
			if(unitSystem.m_activeUnits[i] is BroAntThrowable)
			{
				m_throwableObjectsOnMap.Add(unitSystem.m_activeUnits[i] as BroAntThrowable);
			}
		}
	}

	public void Initialize()
	{	
	}

	public void Think()
	{
	}

	public void FrameUpdate()
	{
	}

	public void TransitionToDay()
	{
	}

	public void Cleanup()
	{
	}

	public void SpecialMessage(string msg, object obj)
	{
		// Stops all flashing first, so only rocks on the newest path stay lit.
		if(msg == "Level06StartFlashingRocks")
		{
			for(int i = 0; i < m_throwableObjectsOnMap.Count; i++)
			{
				m_throwableObjectsOnMap[i].StopFlashing();
			}

			// A null object acts as a plain stop: flashing is cleared and nothing new starts.
			if(obj == null)
				return;
			
			Pathing pathing = obj as Pathing;
			
			// Compares every path cell with every tracked throwable. A throwable on a cell that
			// appears twice in the path gets StartFlashing twice.
			for(int i = 0; i < pathing.m_path.Count; i++)
			{
				for(int j = 0; j < m_throwableObjectsOnMap.Count; j++)
				{
					if(m_throwableObjectsOnMap[j].m_gridPosition == pathing.m_path[i])
					{
						m_throwableObjectsOnMap[j].StartFlashing();
					}
				}
			}
			
		}
		
		if(msg == "Level06StopFlashingRocks")
		{
			for(int i = 0; i < m_throwableObjectsOnMap.Count; i++)
			{
				m_throwableObjectsOnMap[i].StopFlashing();
			}
		}
	}
}
