/*
 * Runs one body segment of a centipede. All damage passes to the head, so the segment's own HP is
 * never reduced through TakeDamage. Shared buffs and knockback are mirrored through the head so
 * the whole body acts as one.
 */
using UnityEngine;

public class CentipedeSegment : EnemyUnit
{
    private Centipede m_centipedeHead;
    public bool m_beingBirthed = true;

    public override void TakeDamage(int amount, Unit caster, DamageType dmgType, bool ignoreInvulnerable = false)
    {
        // Damage reaching a segment with no registered head is dropped.
        if ((bool)m_centipedeHead)
        {
            m_centipedeHead.TakeDamage(amount, caster, dmgType, ignoreInvulnerable);
        }
    }

    public void RegisterCentipedeHead(Centipede head)
    {
        m_centipedeHead = head;
    }

    public override void ApplyBuff(Buff buff)
    {
        // Buffs are ignored entirely until the head clears this flag after copying its shared
        // buffs over.
        if (m_beingBirthed)
        {
            return;
        }
        base.ApplyBuff(buff);
        if (!m_centipedeHead.BuffIsInShareList(buff))
        {
            return;
        }
        // The head gets its copy directly and then copies the buff to every other segment except
        // this one.
        Buff.CreateBuff(buff, m_centipedeHead, buff.m_caster);
        m_centipedeHead.ApplyBuffToOtherSegments(buff, this);
    }

    public override void RefreshBuff(Buff buff)
    {
        base.RefreshBuff(buff);
        if (!m_centipedeHead.BuffIsInShareList(buff))
        {
            return;
        }
        Buff b = Buff.GetUnitBuffByID(buff.m_id, m_centipedeHead);
        if ((bool)b)
        {
            b.Refresh();
        }
        else
        {
            Buff.CreateBuff(buff, m_centipedeHead, buff.m_caster);
        }

        m_centipedeHead.RefreshBuffOnOtherSegments(buff, this);
    }

    public void InitializeRespawnSegment(CentipedeSegment caboose, FixedPoint distancePerSegment)
    {
        // Places this segment one spacing behind the given tail segment, aimed at the same
        // waypoint.
        m_distanceToGoal = caboose.m_distanceToGoal + distancePerSegment;
	    m_distanceTraveled = caboose.m_distanceTraveled - distancePerSegment;
        m_pathCurrentDestinationIndex = caboose.m_pathCurrentDestinationIndex;
        UpdateCurrentDestination();
    }

    public void UpgradedDoughballImpact()
    {
        // A hit on any segment knocks back the head and, through it, every segment.
        m_centipedeHead.UpgradedDoughballImpact();
    }

    public void ApplyUpgradedDoughballEffect()
    {
        PreviousPositionData data = EstimatePreviousPositionUsingDistance(m_centipedeHead.m_upgradedDoughballKnockbackDistance);
        SetPosition(data.position);
        m_movingForward = data.movingForward;
        m_pathCurrentDestinationIndex = data.destinationIndex;
        UpdateCurrentDestination();

        m_distanceToGoal += m_centipedeHead.m_upgradedDoughballKnockbackDistance;
        m_distanceTraveled -= m_centipedeHead.m_upgradedDoughballKnockbackDistance;
    }
}
