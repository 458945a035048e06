/*
 * Manages timed or permanent status effects that live as child GameObjects of a Unit. CreateBuff
 * copies a prefab under the host and calls Apply. Apply either registers the copy in the host's
 * m_buffs list and notifies the host, or, when a buff with the same m_id is already there,
 * restarts that buff's timer and destroys the copy. Think is expected to run each game loop and
 * calls Remove once DurationRemaining reaches zero. The static helpers match buffs by m_id in the
 * host list that fits the buff's subtype.
 */
using UnityEngine;
using System.Collections.Generic;

public class Buff : MonoBehaviour
{
    public string m_id;

    /// <summary>
    /// Set to false before Destroy, so Think does nothing on a removed or discarded buff whose
    /// object still exists until Unity finishes destroying it.
    /// </summary>
    protected bool m_isActive = true;

    public FixedPoint m_duration;
    // If m_duration is 0, the buff never fades

    public int m_applyGameLoop { get; protected set; }

    public Unit m_caster;

    public bool m_invulnerable = false;
    public bool m_stunned = false;

    public AnimParams m_animationFlagOnApply;
    public AnimParams m_animationFlagOnRemove;

    // Multiple projectiles won't hit traplines with this buff from the same caster
    public bool m_projectileMarker = false;

    protected Unit m_hostUnit = null;


    /// <summary>
    /// Returns null if any argument is missing or the host is dead. Parenting to the host must come
    /// before Apply, because Apply finds its host with GetComponentInParent.
    /// </summary>
    public static Buff CreateBuff(Buff buff, Unit host, Unit caster)
    {
        if (!buff || !host || !caster || !host.m_isAlive)
            return null;

        GameObject buffObject = GameObject.Instantiate(buff.gameObject);
        buffObject.transform.SetParent(host.transform, false);

        Buff buffComp = buffObject.GetComponent<Buff>();
        buffComp.m_caster = caster;
        buffComp.Apply();

        return buffComp;
    }

    // Removing a type of buff is really only used for StructureBuffs
    public static void RemoveBuff(Buff buff, Unit host)
    {
        if (!buff || !host)
            return;

        // Subtypes keep their own host lists, so the search goes to the matching component. Only
        // the first buff with that m_id is removed.
        if (buff is StructureBuff)
        {
            StructureUnit hostStructure = host.GetComponent<StructureUnit>();
            if (!hostStructure)
                return;

            for (int i = 0; i < hostStructure.m_structureBuffs.Count; ++i)
            {
                if (hostStructure.m_structureBuffs[i].m_id == buff.m_id)
                {
                    hostStructure.m_structureBuffs[i].Remove();
                    return;
                }
            }
            return;
        }
        else if (buff is EnemyBuff)
        {
            EnemyUnit hostEnemy = host.GetComponent<EnemyUnit>();
            if (!hostEnemy)
                return;

            for (int i = 0; i < hostEnemy.m_enemyBuffs.Count; ++i)
            {
                if (hostEnemy.m_enemyBuffs[i].m_id == buff.m_id)
                {
                    hostEnemy.m_enemyBuffs[i].Remove();
                    return;
                }
            }
            return;
        }

        for (int i = 0; i < host.m_buffs.Count; ++i)
        {
            if (host.m_buffs[i].m_id == buff.m_id)
            {
                host.m_buffs[i].Remove();
                return;
            }
        }
    }

    /// <summary>
    /// Mirrors RemoveBuff's dispatch, but reports a match instead of removing it. A host without
    /// the needed component counts as not having the buff.
    /// </summary>
    public static bool HasBuff(Buff buff, Unit host)
    {
        if (!buff || !host)
            return false;

        if (buff is StructureBuff)
        {
            StructureUnit hostStructure = host.GetComponent<StructureUnit>();
            if (!hostStructure)
                return false;

            for (int i = 0; i < hostStructure.m_structureBuffs.Count; ++i)
            {
                if (hostStructure.m_structureBuffs[i].m_id == buff.m_id)
                    return true;
            }
        }
        else if (buff is EnemyBuff)
        {
            EnemyUnit hostEnemy = host.GetComponent<EnemyUnit>();
            if (!hostEnemy)
                return false;

            for (int i = 0; i < hostEnemy.m_enemyBuffs.Count; ++i)
            {
                if (hostEnemy.m_enemyBuffs[i].m_id == buff.m_id)
                    return true;
            }
        }
        else
        {
            for (int i = 0; i < host.m_buffs.Count; ++i)
            {
                if (host.m_buffs[i].m_id == buff.m_id)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Searches only the general m_buffs list and returns the first buff with that id, or null.
    /// </summary>
    public static Buff GetUnitBuffByID(string id, Unit host)
    {
        for (int i = 0; i < host.m_buffs.Count; ++i)
        {
            if (host.m_buffs[i].m_id == id)
                return host.m_buffs[i];
        }

        return null;
    }

    /// <summary>
    /// A match needs the marker flag, the same m_id and the very same caster object. A marker with
    /// that id from another caster does not count.
    /// </summary>
    public static bool HasProjectileMarkerFromSameCaster(Unit host, Unit caster, Buff marker)
    {
        if (!marker || !host || !caster)
            return false;

        for (int i = 0; i < host.m_buffs.Count; ++i)
        {
            if (host.m_buffs[i].m_projectileMarker && host.m_buffs[i].m_id == marker.m_id && host.m_buffs[i].m_caster == caster)
            {
                return true;
            }
        }

        return false;
    }

    public static bool HasProjectileMarker(Unit host, Buff marker)
    {
        if (!marker || !host)
            return false;

        for (int i = 0; i < host.m_buffs.Count; ++i)
        {
            if (host.m_buffs[i].m_projectileMarker && host.m_buffs[i].m_id == marker.m_id)
            {
                return true;
            }
        }

        return false;
    }


    // Contributes to the host's state every game loop
    public virtual void Think()
    {
        if (!m_isActive)
            return;

        // If its lifetime is expired, destroy it
        if (m_duration > (FixedPoint)0 && DurationRemaining() <= 0)
            Remove();
    }


    public virtual void Apply()
    {
        // Hosts without a Unit above them get no buff; the object is destroyed at once.
        m_hostUnit = GetComponentInParent<Unit>();
        if (!m_hostUnit)
        {
            m_isActive = false;
            Destroy(gameObject);
            return;
        }

        // Marks the start of the duration that DurationRemaining measures.
        m_applyGameLoop = GameSystem.Get().m_gameLoop;

        // Reset the durations of active buffs
        for (int i = 0; i < m_hostUnit.m_buffs.Count; ++i)
        {
            if (m_hostUnit.m_buffs[i].m_id == m_id)
            {
                m_hostUnit.m_buffs[i].Refresh();
                m_hostUnit.RefreshBuff(m_hostUnit.m_buffs[i]);
                m_isActive = false;
                Destroy(gameObject);
                return;
            }
        }

        if (m_animationFlagOnApply != AnimParams.none)
            AnimationSystem.SetParamBool(m_hostUnit.m_animator, m_animationFlagOnApply, true);

        m_hostUnit.m_buffs.Add(this);

        m_hostUnit.ApplyBuff(this);

        // Runs after the add, so the host's invulnerability and stun checks see this buff.
        UpdateHost();
    }

    public virtual void Remove()
    {
        m_hostUnit.m_buffs.Remove(this);

        m_hostUnit.RemoveBuff(this);

        if (m_animationFlagOnRemove != AnimParams.none)
            AnimationSystem.SetParamBool(m_hostUnit.m_animator, m_animationFlagOnRemove, false);

        // Runs after the removal, so the host's recomputed state no longer includes this buff.
        UpdateHost();

        m_isActive = false;
        Destroy(gameObject);
    }


    private void UpdateHost()
    {
        m_hostUnit.UpdateInvulnerability();
        m_hostUnit.UpdateStunned();
    }


    /// <summary>
    /// For example, with a duration worth 50 loops applied at loop 100, the result at loop 130 is
    /// 20. At loop 160 it is 0, because the result is clamped. A zero or negative duration reports
    /// int.MaxValue.
    /// </summary>
    public int DurationRemaining()
    {
        if (m_duration > (FixedPoint)0)
            return Mathf.Max(m_duration.ToGameLoops() + m_applyGameLoop - GameSystem.Get().m_gameLoop, 0);

        // If the buff has no duration, it never runs out
        return int.MaxValue;
    }

    /// <summary>
    /// Restarts the duration from the current loop without reapplying effects or notifying the
    /// host.
    /// </summary>
    public void Refresh()
    {
        m_applyGameLoop = GameSystem.Get().m_gameLoop;
    }

    public void SetApplyLoop(int gameLoop)
    {
        m_applyGameLoop = gameLoop;
    }
}
