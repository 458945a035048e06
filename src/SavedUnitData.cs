/*
 * Holds the saved state of one unit: ID, tag, upgrades, HP, position, facing and breakable state.
 * ConvertToProto turns it into a SavedUnitDataProto, splitting each vector into X and Y floats.
 */
using UnityEngine;
using System.Collections.Generic;
using ProtoClasses;

[System.Serializable]
public class SavedUnitData
{
    public string m_unitID = "";
    public int m_unitTag;
    public List<string> m_unitUpgrades = new List<string>();
    public int m_unitHP;
    public FVector2 m_unitPosition = new FVector2();
    public FVector2 m_unitFacing = new FVector2();
    public BreakableStates m_breakableState;

    public SavedUnitData()
    {
        m_unitID = "";
        m_unitTag = 0;
        m_unitUpgrades = new List<string>();
        m_unitHP = 0;
        m_unitPosition = new FVector2();
        m_unitFacing = new FVector2();
        m_breakableState = BreakableStates.idle;
    }
    
    public SavedUnitDataProto ConvertToProto()
    {
        SavedUnitDataProto proto = new SavedUnitDataProto();
        proto.m_unitID = m_unitID;
        proto.m_unitTag = m_unitTag;
        // Upgrades are appended one by one to the proto's list, in list order.
        for(int i=0; i<m_unitUpgrades.Count; i++)
        {
            proto.m_unitUpgrades.Add(m_unitUpgrades[i]);
        }
        proto.m_unitHP = m_unitHP;
        // A null vector leaves that pair of proto coordinates at their defaults instead of
        // failing.
        if(m_unitPosition != null)
        {
            proto.m_unitPositionX = (float)m_unitPosition.x;
            proto.m_unitPositionY = (float)m_unitPosition.y;
        }
        if(m_unitFacing != null)
        {
            proto.m_unitFacingX = (float)m_unitFacing.x;
            proto.m_unitFacingY = (float)m_unitFacing.y;
        }
        // The enum is stored as its integer value, so reordering the BreakableStates members
        // changes the meaning of saved data.
        proto.m_breakableState = (int)m_breakableState;
        
        return proto;
    }
}
