/*
 * A doughball that picks up the enemies it rolls into, carries them on attach points that turn
 * with its rotation, and damages them all on impact. The collision pass adds qualifying enemies in
 * attach-point order until every point is filled, and each Think after the base movement places
 * the carried enemies on their rotated points. Impact removes the pickup buff, damages the carried
 * enemies and repaths the survivors, then dies without running the base impact.
 */
using UnityEngine;
using System.Collections.Generic;

public class RollingPinDoughballUpgraded : RollingPinDoughball
{
    public List<Transform> m_creepAttachPoints;
    public Buff m_creepPickupBuff = null;

    public List<EnemyUnit> m_specialCaseUnits; // These are enemy units that shouldn't be picked up, such as Meringue Children, but shouldn't be damaged by the Combo Attack
    public Buff m_creepSpecialCaseBuff;


    private List<FixedPoint> m_attachPointRadii = new List<FixedPoint>();
    private List<FixedPoint> m_attachPointInitialAngles = new List<FixedPoint>();

    private List<EnemyUnit> m_creepsPickedUp = new List<EnemyUnit>();

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < m_creepAttachPoints.Count; i++)
        {
            // The radius and angle of each attach point from the ball's center are measured once
            // here, so Think can rotate them by the ball's current rotation.
            m_attachPointRadii.Add((FixedPoint)Vector2.Distance(m_creepAttachPoints[i].localPosition, new Vector2(0, 0)));
            m_attachPointInitialAngles.Add(Util.AngleBetweenPoints(new FVector2(0, 0), m_creepAttachPoints[i].localPosition));
        }
    }

    public override void Think()
    {
        base.Think();

        // The base Think may have impacted and killed the ball, which has already released its
        // cargo.
        if (!m_isAlive)
        {
            return;
        }

        FVector2 currentPosition = GetPosition();

        for (int i = 0; i < m_creepsPickedUp.Count; i++)
        {
            // Carried enemy i sits on attach point i; the indexes match because pickups fill the
            // points in order.
            FixedPoint newAngle = m_attachPointInitialAngles[i] + GetRotation();
            FVector2 attachPoint = Util.PointOnCircle(currentPosition, newAngle, m_attachPointRadii[i]);
            m_creepsPickedUp[i].SetPosition(attachPoint);
            m_creepsPickedUp[i].UpdateCakePosition();
        }
    }

    public override void Reset()
    {
        base.Reset();

        m_creepsPickedUp.Clear();
    }

    protected override void UpdateCollisionsList()
    {
        base.UpdateCollisionsList();

        if (m_collisionsThisUpdate.Count == 0)
        {
            return;
        }

        for (int i = 0; i < m_collisionsThisUpdate.Count; i++)
        {
            // Once every attach point holds an enemy, further collisions are no longer picked up.
            if (m_creepsPickedUp.Count == m_creepAttachPoints.Count)
            {
                break;
            }

            if (m_collisionsThisUpdate[i] is EnemyUnit)
            {
                EnemyUnit eUnit = m_collisionsThisUpdate[i] as EnemyUnit;

                // Only enemies facing opposite to the caster are picked up.
                if (eUnit.m_facing != m_caster.m_facing * -1)
                {
                    continue;
                }

                if (eUnit is CaterpillarButterfly && (eUnit as CaterpillarButterfly).m_caterpillarState == CaterpillarButterflyState.cocoon)
                {
                    continue;
                }

                // Listed units get the special-case buff instead of being carried, and centipede
                // heads and segments also get their own reaction.
                if (EnemyUnitIsSpecialCaseUnit(eUnit))
                {
                    Buff.CreateBuff(m_creepSpecialCaseBuff, eUnit, m_caster);

                    if (eUnit is Centipede)
                    {
                        (eUnit as Centipede).UpgradedDoughballImpact();
                    }
                    else if (eUnit is CentipedeSegment)
                    {
                        (eUnit as CentipedeSegment).UpgradedDoughballImpact();
                    }

                    continue;
                }

                eUnit.DropCakeSlices();

                m_creepsPickedUp.Add(eUnit);
                Buff.CreateBuff(m_creepPickupBuff, eUnit, m_caster);
                // Snaps the new cargo to its attach point straight away; later Thinks move it with
                // the ball.
                eUnit.SetPosition(m_creepAttachPoints[m_creepsPickedUp.Count - 1].position);

                continue;
            }
        }
    }

    public override void Impact()
    {
        for (int i = 0; i < m_creepsPickedUp.Count; i++)
        {
            Buff.RemoveBuff(m_creepPickupBuff, m_creepsPickedUp[i]);
            DealDamage(m_creepsPickedUp[i], m_projectileProps.m_damage + m_bonusDamage);
            if (m_creepsPickedUp[i].m_isAlive)
            {
                // Survivors repath from the grid box where the ball stopped.
                m_creepsPickedUp[i].UpdatePathingAfterForcedMove(Grid.Get().GetGridCoordsFromWorldPosition(GetPosition()));
            }
        }
        m_creepsPickedUp.Clear();

        Die();
    }

    /// <summary>
    /// Matches by m_id against each listed unit.
    /// </summary>
    private bool EnemyUnitIsSpecialCaseUnit(EnemyUnit eUnit)
    {
        for (int i = 0; i < m_specialCaseUnits.Count; i++)
        {
            if (eUnit.m_id == m_specialCaseUnits[i].m_id)
            {
                return true;
            }
        }

        return false;
    }
}
