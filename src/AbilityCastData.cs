/*
 * Holds one recorded ability cast (start game loop, caster and target unit tags, target point) and
 * turns it into an AbilityCastDataProto, splitting the point into separate X and Y floats.
 */
using UnityEngine;
using ProtoClasses;

[System.Serializable]
public class AbilityCastData
{
    public int m_castStartGameLoop;
    /// <summary>
    /// -1 is the default for both unit tags, set by the initializers and again in the constructor.
    /// </summary>
    public int m_casterUnitTag = -1;
    public int m_targetUnitTag = -1;
    public FVector2 m_targetPoint = new FVector2();
    
    public AbilityCastData()
    {
        m_castStartGameLoop = 0;
        m_casterUnitTag = -1;
        m_targetUnitTag = -1;
        m_targetPoint = new FVector2();
    }
    
    public AbilityCastDataProto ConvertToProto()
    {
        AbilityCastDataProto proto = new AbilityCastDataProto();
        proto.m_castStartGameLoop = m_castStartGameLoop;
        proto.m_casterUnitTag = m_casterUnitTag;
        proto.m_targetUnitTag = m_targetUnitTag;
        // A null target point leaves the proto's X and Y at their defaults instead of failing.
        if(m_targetPoint != null)
        {
            proto.m_targetPointX = (float)m_targetPoint.x;
            proto.m_targetPointY = (float)m_targetPoint.y;
        }
        
        return proto;
    }
}
