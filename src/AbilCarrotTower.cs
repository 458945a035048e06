/*
 * Tower ability that fires a spread of missiles at enemies found in a rectangle running from the
 * caster toward the chosen target point. CastStart collects the living, hittable enemies inside
 * that rectangle and stores them in m_targets. If it finds none, it plays the error feedback and
 * cancels. Execute then refilters and sorts the stored targets. It launches
 * m_currentNumberOfMissiles missiles, alternating between two fans mirrored about the targeting
 * angle, and assigns targets round-robin. m_targets and m_targetingAngle carry state from
 * CastStart to Execute, so CastStart must run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilCarrotTower : AbilCommand
{
    /// <summary>
    /// Offsets added to (first fan) or subtracted from (mirrored fan) m_targetingAngle, in the same
    /// degree units as the ±90 used for the box corners.
    /// </summary>
    public FixedPoint m_sideRelativeStartAngle;
    public FixedPoint m_sideRelativeEndAngle;
    /// <summary>
    /// Used both to group missiles into volleys and to count how many angle steps the fans need.
    /// </summary>
    public int m_missilesFiredPerVolley = 2;
    /// <summary>
    /// Distance from the caster of the aim point each missile is launched toward before it goes
    /// after its unit.
    /// </summary>
    public FixedPoint m_initialTargetDistance = (FixedPoint)16;

    /// <summary>
    /// Filled by CastStart and refiltered in Execute, since targets can die or change during cast
    /// time.
    /// </summary>
    private List<EnemyUnit> m_targets = new List<EnemyUnit>();

    private FixedPoint m_targetingAngle;

    protected override void CastStart()
    {
        if (!m_caster)
            return;

        m_targets.Clear();
        // The rectangle is m_finalRange long and the line width wide. For example, a width of 4
        // gives halfWidth 2, so corners a and b sit 2 units either side of the caster and c and d
        // sit 2 units either side of the far end.
        m_targetingAngle = Util.AngleBetweenPoints(m_caster.GetPosition(), m_targetPoint);
        FixedPoint halfWidth = m_currentLineTargetingWidth /(FixedPoint)2;
        FVector2 end = Util.PointOnCircle(m_caster.GetPosition(), m_targetingAngle, m_finalRange);
        FVector2 a = Util.PointOnCircle(m_caster.GetPosition(), m_targetingAngle-(FixedPoint)90, halfWidth);
        FVector2 b = Util.PointOnCircle(m_caster.GetPosition(), m_targetingAngle + (FixedPoint)90, halfWidth);
        FVector2 c = Util.PointOnCircle(end, m_targetingAngle + (FixedPoint)90, halfWidth);
        FVector2 d = Util.PointOnCircle(end, m_targetingAngle - (FixedPoint)90, halfWidth);

        List<EnemyUnit> units = UnitSystem.Get().m_activeEnemyUnits;
        units = TargetFilters.AreAlive(units);
        units = TargetFilters.NotInvulnerable(units);
        units = TargetFilters.CanHit(units, m_projectileProps.m_hitsGround, m_projectileProps.m_hitsFlying);

        // Walks backward so that removing an entry does not shift the indices still to be checked.
        for (int i = units.Count - 1; i >= 0; i--)
        {
            if (!Util.CircleIntersectsWithArbitraryBox(units[i].GetPosition(), units[i].m_circleCollider.m_radius, a, b, c, d))
            {
                units.Remove(units[i]);
            }
        }

        //If no valid targets, show it and cancel
        if (units.Count == 0)
        {
            // No targets means no cast: CastCancel removes the spawned worker and returns the
            // spent worker.
            AudioEngine.Play(Player.Get().m_errorSoundTowerActivation);
            m_caster.FlashNoTargetIcon();
            CastCancel();
            return;
        }

        // Stored for Execute, which runs only after the cast time has elapsed.
        m_targets = units;
        base.CastStart();
    }

    public override void Execute()
    {
        if (!m_caster)
            return;

        Tower tower = m_caster.m_towerComponent;

        if (!tower)
            return;

        // Targets may have died, become invulnerable or otherwise changed during the cast, so the
        // same filters are applied again before sorting.
        m_targets = TargetFilters.AreAlive(m_targets);
        m_targets = TargetFilters.NotInvulnerable(m_targets);
        m_targets = TargetFilters.CanHit(m_targets, m_projectileProps.m_hitsGround, m_projectileProps.m_hitsFlying);
        m_targets = TargetFilters.SortByFarthestAdvanced(m_targets);

        // Returning before base.Execute means no cooldown starts; CastCancel refunds the worker.
        if (m_targets.Count == 0)
        {
            CastCancel();
            return;
        }

        // Number of angle steps needed. With 5 missiles and 2 per volley, CeilToInt(2.5) gives 3.
        int totalSides = Mathf.CeilToInt((float)m_currentNumberOfMissiles/(float)m_missilesFiredPerVolley);
        FixedPoint startAngle = Util.NormalizeAngle(m_targetingAngle + m_sideRelativeStartAngle);
        // Angle step between volleys on the first side. The second side mirrors it by subtracting
        // the relative angles. The step comes from the relative angles, so it does not jump where
        // the fan crosses 0 degrees.
        FixedPoint deltaAngle = FixedPoint.Abs((m_sideRelativeEndAngle - m_sideRelativeStartAngle) / (FixedPoint)totalSides); 
        // Mirrored start of the second fan, on the opposite side of the targeting angle.
        FixedPoint startAngle2 =  Util.NormalizeAngle(m_targetingAngle - m_sideRelativeStartAngle);
        FixedPoint deltaAngle2 = FixedPoint.Abs((m_sideRelativeStartAngle - m_sideRelativeEndAngle) / (FixedPoint)totalSides); 

        // Cycles through m_targets, so with 4 missiles and 3 targets the first target gets two
        // missiles.
        int targetIndex = 0;
        for (int i = 0; i < m_currentNumberOfMissiles; i++)
        {
            // With 2 per volley, missiles 0 and 1 are volley 0, missiles 2 and 3 are volley 1, and
            // so on.
            int side = i/m_missilesFiredPerVolley;
            FixedPoint angle;
            // Even missiles use the first fan and odd missiles the mirrored one. With aim 0, start
            // 90, end 30 and 4 missiles, the step is |(30-90)/2| = 30, so the first fan goes 90
            // then 60 and the mirrored fan goes -90 then -60.
            if (i % 2 == 0)
            {
                angle = Util.NormalizeAngle(startAngle - deltaAngle * (FixedPoint)side);
            }
            else
            {
                angle = Util.NormalizeAngle(startAngle2 + deltaAngle2 * (FixedPoint)side);
            }

            FVector2 target = Util.PointOnCircle(m_caster.GetPosition(), angle, m_initialTargetDistance);
            // Volley k launches k times m_delayBetweenLaunches after Execute, so the volleys are
            // staggered in time.
            StartCoroutine(ProjectileUnit.FireAtUnitMacross(m_caster, m_currentProjectile, tower.m_launchPointTransform, target, m_targets[targetIndex], m_currentProjectileProps, (FixedPoint)side * m_delayBetweenLaunches));
            
            targetIndex++;
            if (targetIndex == m_targets.Count)
                targetIndex = 0;
        }
        // Usage counters are indexed by day minus one, so day 1 maps to entry 0.
        DataCollection.Get().abilityUsageData[GameSystem.Get().m_currentDay - 1].carrotFired++;
        // base.Execute starts the cooldown, begins activation and completes the cast.
        base.Execute();
    }
}
