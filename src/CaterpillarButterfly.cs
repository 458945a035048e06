/*
 * Runs an enemy that turns into a cocoon the first time it would die, and after a timed cocoon
 * phase becomes a faster butterfly. Die handles the caterpillar-to-cocoon switch. Think times the
 * cocoon's end animation, the emerge sound and the final transformation against the loop the
 * cocoon started. A butterfly still heading for the cake empty-handed swaps to flyer pathing and
 * rebuilds a direct path to the cake. It draws that path with a line renderer that shortens as
 * waypoints are passed.
 */
using System.Collections.Generic;
using UnityEngine;

public enum CaterpillarButterflyState { caterpillar, cocoon, butterfly }

public class CaterpillarButterfly : EnemyUnit
{
    public FixedPoint m_cocoonTime;
    public FixedPoint m_cocoonTransformTime;
    public FixedPoint m_butterflyEmergeSoundDelay;
    public int m_cocoonStartingHP;
    public int m_cocoonMaxHP;

    public EnemySpeedTiers m_caterpillarSpeedTier;
    public EnemySpeedTiers m_butterflySpeedTier;

    public EnemyBuff m_cocoonBuff;
    public CaterpillarButterflyState m_caterpillarState { get; private set; }
    private int m_cocoonStartLoop;

    public LineRenderer m_lineRenderer;
    private bool m_pathLineEnabled;
    
    public AudioData m_caterpillarCocoonSound;
    public AudioData m_butterflyEmergeSound;

    public override void Initialize(bool recalculatePaths = true)
    {
        base.Initialize(recalculatePaths);
        m_lineRenderer.sortingLayerName = "Sprites";
    }

    protected override void InitializeProperties()
    {
        // Every initialization restores the caterpillar form, ground pathing and the hidden path
        // line before the base setup runs.
        m_speedTier = m_caterpillarSpeedTier;
        m_caterpillarState = CaterpillarButterflyState.caterpillar;
        m_cocoonStartLoop = 0;
        m_pathingType = PathingType.ground;
        m_pathLineEnabled = false;
        base.InitializeProperties();
    }

    public override void Think()
    {
        // Timed from the cocoon start: with a cocoon time of 90 loops, a transform time of 30 and
        // a start at loop 200, the end animation fires at loop 230 and the butterfly emerges at
        // loop 290. The first two checks need an exact loop match and the chain is else-if, so
        // when they fall on the same loop only the animation fires.
        if (m_caterpillarState == CaterpillarButterflyState.cocoon && GameSystem.Get().m_gameLoop == m_cocoonTime.ToGameLoops() - m_cocoonTransformTime.ToGameLoops() + m_cocoonStartLoop)
        {
            AnimationSystem.TriggerAnim(m_animator, AnimTriggers.cocoonEnd);

        }
        else if (m_caterpillarState == CaterpillarButterflyState.cocoon && GameSystem.Get().m_gameLoop == m_butterflyEmergeSoundDelay.ToGameLoops() + m_cocoonStartLoop)
        {
            AudioEngine.Play(m_butterflyEmergeSound);
        }
        else if (m_caterpillarState == CaterpillarButterflyState.cocoon && GameSystem.Get().m_gameLoop >= m_cocoonTime.ToGameLoops() + m_cocoonStartLoop)
        {
            m_caterpillarState = CaterpillarButterflyState.butterfly;
            SetGlobalAnimSpeedFactorLocked(false);
            m_speedTier = m_butterflySpeedTier;
            UpdateCurrentSpeed();
            // A butterfly that is moving back or already carries cake keeps ground pathing and
            // only gains the new speed.
            if (m_movingForward && m_cakeChunks.Count == 0)
            {
                m_isFlying = true;
                m_pathingType = PathingType.flyer;
                GridCoords enemyPosition = Grid.Get().GetGridCoordsFromWorldPosition(GetPosition());
                StructureUnit cake = UnitSystem.Get().m_cakeUnit;
                Pathing path = new Pathing(enemyPosition, cake.m_gridPosition, cake.m_footprint, PathingType.flyer);
                // The flyer path starts at the butterfly's current cell; its length is summed
                // point to point below.
                m_pathLists[PathingType.flyer] = Util.ComputePathList(Util.GeneratePathWaypoints(path), new FVector2());
                m_pathDistances[PathingType.flyer] = (FixedPoint)0;
                for (int i = 0; i < m_pathLists[PathingType.flyer].Count - 1; i++)
                {
                    m_pathDistances[PathingType.flyer] += FVector2.Distance(m_pathLists[PathingType.flyer][i], m_pathLists[PathingType.flyer][i + 1]);
                }
                m_distanceTraveled = (FixedPoint)0;
                m_pathListLength = m_pathLists[PathingType.flyer].Count - 1;
                // The remaining distance adds the stored ground path distance to the new flyer
                // distance.
                m_distanceToGoal = m_pathDistances[PathingType.ground] + m_pathDistances[PathingType.flyer];
                // Index 0 is the starting point, so travel begins toward the second waypoint.
                m_pathCurrentDestinationIndex = 1;
                UpdateCurrentDestination();
                InitializePathLine();
            }
        }
        if (m_pathLineEnabled)
        {
            UpdatePathLine();
        }
        base.Think();
    }

    public override void Die()
    {
        // Only the first death becomes a cocoon; a cocoon or butterfly dies normally. HP is set
        // before the new maximum.
        if (m_caterpillarState == CaterpillarButterflyState.caterpillar)
        {
            m_caterpillarState = CaterpillarButterflyState.cocoon;
            m_cocoonStartLoop = GameSystem.Get().m_gameLoop;
            SetGlobalAnimSpeedFactorLocked(true);
            AnimationSystem.TriggerAnim(m_animator, AnimTriggers.cocoonStart);
            AudioEngine.Play(m_caterpillarCocoonSound);
            Buff.CreateBuff(m_cocoonBuff, this, this);
            SetHP(m_cocoonStartingHP);
            SetMaxHP(m_cocoonMaxHP);
        }
        else
        {
            base.Die();
        }
    }

    public override void Reset()
    {
        base.Reset();
        m_lineRenderer.gameObject.SetActive(false);
    }

    private void InitializePathLine()
    {
        List<FVector2> pathList = m_pathLists[PathingType.flyer];
        m_lineRenderer.positionCount = pathList.Count;
        int index = 0;
        // Points are written in reverse, so the cake end is position 0 and the butterfly's start
        // is the last position, which UpdatePathLine keeps moving.
        for (int i = pathList.Count - 1; i >= 0; i--)
        {
            Vector3 positionVec = (Vector3)pathList[i];
            positionVec.z = m_lineRenderer.transform.localPosition.z;
            m_lineRenderer.SetPosition(index, positionVec);
            index++;
        }
        m_lineRenderer.gameObject.SetActive(true);
        m_pathLineEnabled = true;
    }

    private void UpdatePathLine()
    {
        // Moving back hides the line, and nothing in this class enables it again afterwards.
        if (!m_movingForward)
        {
            m_lineRenderer.gameObject.SetActive(false);
            m_pathLineEnabled = false;
            return;
        }
        // With a five-point path the line starts with five positions. Once the destination index
        // reaches 2, three points remain and the count drops from 5 to 4. The line shrinks by at
        // most one position per loop.
        int remainingIndexes = m_pathLists[PathingType.flyer].Count - m_pathCurrentDestinationIndex;
        if (m_lineRenderer.positionCount > remainingIndexes + 1)
        {
            m_lineRenderer.positionCount--;
        }
        Vector3 positionVec = (Vector3)GetPosition();
        positionVec.z = m_lineRenderer.transform.localPosition.z;
        // The last position tracks the butterfly, so the line runs from the cake to its current
        // position.
        m_lineRenderer.SetPosition(m_lineRenderer.positionCount - 1, positionVec);
    }
}
