/*
 * Box given by a fixed-point offset and size, drawn as a green wire cube when selected.
 */
using UnityEngine;

public class SyncColliderBox : SyncCollider
{
    public FVector2 m_offset;
    public FVector2 m_size;

    private void OnDrawGizmosSelected()
    {
        Color gizmosColor = Gizmos.color;
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(transform.position + (Vector3)m_offset, new Vector3((float)m_size.x, (float)m_size.y, 1.0f));
        Gizmos.color = gizmosColor;
    }

    public FVector2 Min()
    {
        // Offset minus half the size, relative to the object. For example, offset (1,0) and size
        // (4,2) give (-1,-1), and Max gives (3,1).
        return new FVector2(m_offset.x - m_size.x / (FixedPoint)2, m_offset.y - m_size.y / (FixedPoint)2);
    }

    public FVector2 Max()
    {
        return new FVector2(m_offset.x + m_size.x / (FixedPoint)2, m_offset.y + m_size.y / (FixedPoint)2);
    }
}
