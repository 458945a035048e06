/*
 * Fetches a cake chunk by walking a spawn point's ground path in reverse and then carrying the
 * chunk back. SetTargetCakeChunk must be called before the first frame: it claims the chunk,
 * builds the reversed path and places the worker at its start. Each FrameUpdate steps through the
 * path nodes and picks up the chunk when it lies inside the area covered since the last frame. It
 * reverses direction on pickup or at the far end of the path. Walking back past the first node
 * hands the chunk over, returns one worker to the player and removes this unit.
 */
using UnityEngine;
using System.Collections.Generic;

public class CakeRetrievalWorkerUnit : Unit
{
    public FixedPoint m_speed;

    public AudioData m_carrySound;
    public float m_soundTriggerDelay;

    private List<FVector2> m_pathList = new List<FVector2>();
    
    /// <summary>
    /// Holds the index of the last path node, not the node count.
    /// </summary>
    private int m_pathListLength;
    private int m_pathCurrentDestinationIndex;
    private bool m_movingForward = true;
    private FVector2 m_currentDestination;

    private CakeChunkUnit m_carriedCakeChunk;
    private CakeChunkUnit m_targetCakeChunk;
    private GridCoords m_lastGridSquare;

    float m_lastSoundTime;

    public override void FrameUpdate ()
    {
        base.FrameUpdate ();

		if(GameSystem.Get().GetPaused())
		{
			return;
		}

        UnitSystem unitSystem = UnitSystem.Get ();

        GridCoords thisGridSquare =
            Grid.Get().GetGridCoordsFromWorldPosition(GetPosition());

        // The box spans this frame's and last frame's cells, with one added on the far side. This
        // keeps a chunk from being missed when the worker crosses cells in one step.
        GridCoords minGridSquare = new GridCoords(
            Mathf.Min(thisGridSquare.x, m_lastGridSquare.x),
            Mathf.Min(thisGridSquare.y, m_lastGridSquare.y));
        GridCoords maxGridSquare = new GridCoords(
            Mathf.Max(thisGridSquare.x, m_lastGridSquare.x) + 1,
            Mathf.Max(thisGridSquare.y, m_lastGridSquare.y) + 1);

        // m_targetCakeChunk is read on every frame, so it must be set before updates begin.
        FVector2 targetCakePosition = m_targetCakeChunk.GetPosition();

        if (!m_carriedCakeChunk &&
            targetCakePosition.x >= minGridSquare.x &&
            targetCakePosition.x <= maxGridSquare.x &&
            targetCakePosition.y >= minGridSquare.y &&
            targetCakePosition.y <= maxGridSquare.y)
        {
            PickUpCake(m_targetCakeChunk);
        }

        // Reaching a node exactly moves the index one step in the current direction.
        bool passingNode = FVector2.Distance(GetPosition(), m_currentDestination) == 0;
        if (passingNode)
        {
            if (m_movingForward)
            {
                m_pathCurrentDestinationIndex++;
            }
            else
            {
                m_pathCurrentDestinationIndex--;
            }
        }

        // Example: five nodes give m_pathListLength 4. Passing node 4 while moving forward makes
        // the index 5, so the worker turns back with index 4, and the next frame moves it on
        // toward node 3.
        if (m_pathCurrentDestinationIndex > m_pathListLength)
        {
            HeadBackToSpawn();
        }

        // Moving backward past node 0 makes the index -1, which ends the trip.
        if (m_pathCurrentDestinationIndex < 0)
        {
            ArriveAtCake();
        }
        else if (passingNode)
        {
            UpdateCurrentDestination();
        }

        m_lastGridSquare = thisGridSquare;

        FVector2 newPosition =
            FVector2.MoveTowardsClamped(GetPosition(), m_currentDestination, ((FixedPoint)Time.deltaTime) * m_speed);
        SetPosition(newPosition);

        unitSystem.PushUnitPositionToTransform(this, newPosition);

        // The carry sound repeats at most once every m_soundTriggerDelay seconds of game time.
        if (Time.time >= m_lastSoundTime + m_soundTriggerDelay)
        {
            AudioEngine.Play(m_carrySound);
            m_lastSoundTime = Time.time;
        }

        // Moves any carried chunk to the worker's new position every frame.
        if (m_carriedCakeChunk)
        {
            m_carriedCakeChunk.SetPosition(newPosition);
        }
    }

    private void UpdateCurrentDestination()
    {
        m_currentDestination = m_pathList[m_pathCurrentDestinationIndex];
        
        SetFacing(Util.ClosestCardinalDirectionFromAngle(
            Util.AngleBetweenPoints(GetPosition(), m_currentDestination)));
    }

    private void HeadBackToSpawn()
    {
        // Only the first call reverses direction, so later calls cannot step the index back twice.
        if (!m_movingForward)
        {
            return;
        }
        m_movingForward = false;
        // Stepping back one node makes the node just passed the next destination.
        m_pathCurrentDestinationIndex--;
        UpdateCurrentDestination();
    }

    private void PickUpCake(CakeChunkUnit cUnit)
    {
        // parent the cake chunk to this unit
        cUnit.SetCarrierUnit(this, NextCakeAttachPoint());

        // move the cake towards the target spawn point
        m_carriedCakeChunk = cUnit;
        HeadBackToSpawn();
    }

    private void ArriveAtCake()
    {
        // A worker without a chunk still counts back as a worker and is removed.
        if (m_carriedCakeChunk)
        {
            m_carriedCakeChunk.Remove(false);
            UnitSystem.Get()
                      .m_cakeUnit
                      .TakeDamage(-1);
        }

        Player.Get().ModifyWorkers(1);
        Remove(false);
    }

    private void SetPath(List<GridCoords> pathWaypoints, FVector2 offset)
    {
        m_pathList = Util.ComputePathList(pathWaypoints, offset);
        // Index 0 is where the worker starts and index 1 is its first destination.
        m_pathListLength = m_pathList.Count - 1;

        m_lastGridSquare = pathWaypoints[0];

        SetPosition(m_pathList[0]);
        UpdateLastPosition();

        UnitSystem.Get().PushUnitPositionToTransform (this, GetPosition());

        m_pathCurrentDestinationIndex = 1;
        UpdateCurrentDestination();
    }

    public void SetTargetCakeChunk(CakeChunkUnit ccUnit)
    {
        m_targetCakeChunk = ccUnit;
        ccUnit.SetClaimedByWorker(this);

        List<GridCoords> returnPath = new List<GridCoords>();
        // Waypoints are copied last to first, so the worker starts where the spawn path ends and
        // walks toward the spawn point.
        for (int i =  ccUnit.GetDestinationSpawnPoint().m_pathWaypoints[PathingType.ground].Count - 1; i >= 0; --i)
        {
            returnPath.Add(ccUnit.GetDestinationSpawnPoint().m_pathWaypoints[PathingType.ground][i]);
        }
        SetPath(returnPath, new FVector2(0, 0));
    }
}
