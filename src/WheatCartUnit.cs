/*
 * Moves a cart along a spawn point's ground waypoints to the last one, where it pays the current
 * day's gold and switches to an empty sprite. It then walks back along the same waypoints and
 * removes itself after passing the first. SetPath has to be called after spawning, because
 * FrameUpdate steers by the list and destination it fills.
 */
using UnityEngine;
using System.Collections.Generic;

public class WheatCartUnit : Unit {
    public FixedPoint m_speed;

    public Sprite m_emptySprite;

    protected int m_pathListLength;
    protected int m_pathCurrentDestinationIndex;
    protected FVector2 m_currentDestination;
    public bool m_movingForward { get; private set; }

    private List<FVector2> m_pathList = new List<FVector2>();

    protected override void Awake() {
        base.Awake();

        m_movingForward = true;
    }

    public override void FrameUpdate() {
        base.FrameUpdate();

        // Advances only when the distance is exactly zero.
        if ( FVector2.Distance( GetPosition(), m_currentDestination ) == new FixedPoint( 0 ) ) {
            AdvanceToNextWaypoint();
        }

        // Moves speed × deltaTime per frame: speed 2 at 0.016 s is a 0.032 step.
        FVector2 newPosition = FVector2.MoveTowardsClamped( GetPosition(), m_currentDestination, Time.deltaTime * m_speed );

        SetPosition( newPosition );

        // The cart moves here rather than in fixed steps, so its position is pushed without
        // interpolation.
        UnitSystem.Get().PushUnitPositionToTransform( this, newPosition );
    }

    private void UpdateCurrentDestination() {
        m_currentDestination = m_pathList[m_pathCurrentDestinationIndex];

        SetFacing( Util.ClosestCardinalDirectionFromAngle( Util.AngleBetweenPoints( GetPosition(), m_currentDestination ) ) );
    }

    private void HeadBackToSpawn() {
        // The guard ensures gold is paid only once per trip.
        if ( m_movingForward == false )
            return;

        m_movingForward = false;

        // m_currentDay counts from 1, so day 1 reads m_goldPerDay[0].
        int gold = Level.Get().m_goldPerDay[GameSystem.Get().m_currentDay - 1];
        TextKicker.Create( UISystem.Get().m_flourTextKicker, "+" + gold.ToString(), GetPosition() );
        Player.Get().ModifyGold( gold );

        m_spriteRenderer.sprite = m_emptySprite;

        // The index arrives one past the end; with 4 waypoints it is 4 and drops to 3, the
        // waypoint the cart is already on, so the next frame steps back to 2.
        m_pathCurrentDestinationIndex--;
        UpdateCurrentDestination();
    }

    public void SetPath(SpawnPoint spawnPoint) {
        m_pathList = Util.ComputePathList( spawnPoint.m_pathWaypoints[PathingType.ground], new FVector2( 0, 0 ) );
        // Holds the last valid index, not the count.
        m_pathListLength = m_pathList.Count - 1;
        SetPosition( m_pathList[0] );
        UpdateLastPosition();
        UnitSystem.Get().PushUnitPositionToTransformWithInterpolation( this );

        m_pathCurrentDestinationIndex = 1;  // start at 1 so we move towards first waypoint index
        UpdateCurrentDestination();
    }

    protected void AdvanceToNextWaypoint() {
        if ( m_movingForward ) {
            m_pathCurrentDestinationIndex++;
            if ( m_pathCurrentDestinationIndex > m_pathListLength ) {
                HeadBackToSpawn();
                return;
            }

            UpdateCurrentDestination();
        }
        else {
            m_pathCurrentDestinationIndex--;
            // Passing below index 0 means the cart has left the first waypoint on the way back.
            if ( m_pathCurrentDestinationIndex < 0 ) {
                // reached the end
                Remove( false );
                return;
            }

            UpdateCurrentDestination();
        }
    }
}
