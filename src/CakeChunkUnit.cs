/*
 * Tracks which unit carries this cake chunk, which worker has claimed it, and the spawn point it
 * is headed for. An enemy carrier supplies that spawn point directly. Otherwise
 * GetDestinationSpawnPoint searches the level's spawn paths for the chunk's current grid cell and
 * caches the first match for later calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class CakeChunkUnit : Unit
{
    private SpawnPoint m_destinationSpawnPoint;

    public Unit m_carrierUnit { get; private set; }

    public Transform m_carrierUnitAttachPoint { get; private set; }

    public Unit m_claimedByWorker { get; private set; }

    protected override void Awake ()
    {
        base.Awake ();

        m_carrierUnit = null;
        m_claimedByWorker = null;

        SetTintColor(GameConstants.C_NIGHT_TINT_STRUCTURES, "NightTint");
    }

    public void SetCarrierUnit(Unit unit, Transform attachPoint = null)
    {
        m_carrierUnit = unit;
        m_carrierUnitAttachPoint = attachPoint;
        // Only an enemy carrier sets the destination; any other carrier leaves the cached spawn
        // point unchanged.
        if (unit is EnemyUnit)
        {
            EnemyUnit enemyUnit = unit as EnemyUnit;
            m_destinationSpawnPoint = enemyUnit.m_spawnPoint;
        }
    }

    public void SetSprite(AnimTriggers sliceTrigger)
    {
        AnimationSystem.TriggerAnim(m_animator, sliceTrigger);
    }

    public void SetClaimedByWorker(Unit worker)
    {
        m_claimedByWorker = worker;
    }

    // Find a spawn point in our path that we could have come from
    // or arrive at after being released from a food carrier
    public SpawnPoint GetDestinationSpawnPoint()
    {
        Level level = Level.Get();
        Grid levelGrid = Grid.Get();

        // The search runs only when nothing is cached. The first spawn point in level order whose
        // ground path contains the chunk's cell wins.
        if (!m_destinationSpawnPoint)
        {
            GridCoords coords = levelGrid.GetGridCoordsFromWorldPosition(GetPosition());

            for (int i = 0; i < level.m_spawnPoints.Count; ++i)
            {
                SpawnPoint thisSpawn = level.m_spawnPoints[i];
                List<GridCoords> fullPath = thisSpawn.GetPath(PathingType.ground).m_path;

                for (int j = 0; j < fullPath.Count; ++j)
                {
                    if (fullPath[j] == coords)
                    {
                        m_destinationSpawnPoint = thisSpawn;
                        // This break only leaves the inner loop; the check below then stops the
                        // outer loop as well.
                        break;
                    }
                }

                if (m_destinationSpawnPoint)
                {
                    break;
                }
            }
        }

        // With no match the result stays null and the message is only printed, so callers receive
        // null.
        if (!m_destinationSpawnPoint)
        {
            print ("ERROR Could not get destination spawn point for cake chunk.  This is really bad.");
        }

        return m_destinationSpawnPoint;
    }
}
