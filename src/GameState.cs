/*
 * Holds a snapshot of one game's state: day flags and counters, resources, saved units and the
 * abilities cast. ConvertToProto builds a GameStateProto by copying the scalars and splitting the
 * Resources object into separate workers, gold and upgradium fields. It also calls ConvertToProto
 * on each unit and each ability cast, in list order.
 */
using UnityEngine;
using System.Collections.Generic;
using ProtoClasses;

[System.Serializable]
public class GameState 
{
	public bool m_isDay;
	public int m_currentDay;
	public int m_victoryLevel;
	public int m_untouchedSlices;
	public int m_spiceCollected;
	public DataCollection m_dataCollection;
	public Resources m_resources;
	public List<SavedUnitData> m_units = new List<SavedUnitData>();
	public int m_unitSpawnCounter;
	public List<AbilityCastData> m_abilitiesCast = new List<AbilityCastData>();
	public float m_timeElapsed;
	public bool m_usedAllEggs;
	/// <summary>
	/// Not initialised by the constructor beyond its initializer; copied to the proto's list of the
	/// same name.
	/// </summary>
	public List<string> m_upgradesResearchedNames = new List<string>(); //Consolidating down to string for protobuff conversion

	public GameState()
	{
		m_isDay = true;
		m_currentDay = 0;
		m_victoryLevel = 0;
		m_untouchedSlices = 0;
		m_spiceCollected = 0;
		// Stays null until set elsewhere; ConvertToProto then writes null for the proto's data
		// collection instead of converting it.
		m_dataCollection = null;
		m_resources = new Resources();
		m_unitSpawnCounter = 0;
		m_units = new List<SavedUnitData>();
		m_abilitiesCast = new List<AbilityCastData>();
		m_timeElapsed = 0f;
	}
    
    public GameStateProto ConvertToProto()
    {
        GameStateProto proto = new GameStateProto();
        proto.m_isDay = m_isDay;
        proto.m_currentDay = m_currentDay;
        proto.m_victoryLevel = m_victoryLevel;
        proto.m_untouchedSlices = m_untouchedSlices;
        proto.m_spiceCollected = m_spiceCollected;
        if(m_dataCollection != null)
        {
            proto.m_dataCollection = m_dataCollection.ConvertToProto();
        }
        else
        {
            proto.m_dataCollection = null;
        }
        // m_resources is dereferenced without a check, so it must be non-null; the constructor
        // supplies an all-zero Resources.
        proto.m_workers = m_resources.workers;
        proto.m_gold = m_resources.gold;
        proto.m_upgradium = m_resources.upgradium;
        proto.m_unitSpawnCounter = m_unitSpawnCounter;
        // Each unit and each ability cast is converted by its own ConvertToProto and appended in
        // list order, so both lists must be non-null.
        for(int i=0; i<m_units.Count; i++)
        {
            proto.m_units.Add(m_units[i].ConvertToProto());
        }
        for(int i=0; i<m_abilitiesCast.Count; i++)
        {
            proto.m_abilitiesCast.Add(m_abilitiesCast[i].ConvertToProto());
        }
        proto.m_timeElapsed = m_timeElapsed;
        proto.m_upgradesResearchedNames.AddRange(m_upgradesResearchedNames);
        
        return proto;
    }
}
