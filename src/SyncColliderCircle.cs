/*
 * Circle with a fixed-point radius, drawn as a green wire sphere when selected; restores the gizmo
 * color afterwards.
 */
using UnityEngine;

public class SyncColliderCircle : SyncCollider
{
    public FixedPoint m_radius;

    private void OnDrawGizmosSelected()
    {
        Color gizmosColor = Gizmos.color;
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, (float)m_radius);
        Gizmos.color = gizmosColor;
    }
}
