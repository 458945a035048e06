/*
 * Holds one projectile's serializable settings: speed, damage amounts and type, splash radius,
 * collision rules, impact buff and effects, bounce settings and an optional enemy to spawn on
 * impact. Copy builds a new instance field by field. It calls Copy on each FixedPoint value and
 * assigns every other field directly. The three spawn-on-impact properties have private setters,
 * so other classes assign them together through SetEnemyToSpawnOnImpact.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum ProjectileType { straightLine, homing, macrossHoming, parabolic, melee }

[Serializable]
public class ProjectileProps
{
    public FixedPoint m_speed = (FixedPoint)1f;

    public DamageType m_damageType;

    public int m_damage = 1;

    public int m_percentCurrentHPDamage;

    public int m_percentMaxHPDamage;

    [Tooltip("If the damage radius is greater than 0, this is considered to deal splash damage")]
    public FixedPoint m_damageRadius = (FixedPoint)0f;

    public ProjectileType m_projectileType;

    public bool m_dealDamageOnCollision;

    public bool m_destroyOnCollision;

    public Buff m_impactBuff;

    public bool m_hitsGround = true;

    public bool m_hitsFlying = true;

    [Tooltip("Impact FX are played at the point of impact or attached to the target unit if Attach Impact FX To Unit is true")]
    public VisualFX m_impactFX;

    public bool m_attachImpactFXToUnit;

    [Tooltip("Hit FX are attached to each unit damaged by the projectile")]
    public VisualFX m_hitFX;

    public bool m_alwaysFaceTarget = true;

    public int m_bounceCount;

    public FixedPoint m_bounceRange = (FixedPoint)0f;

    [Tooltip("This is only used for Macross missiles")]
    public FixedPoint m_macrossFlightTimeBeforeRedirect = (FixedPoint)0f;

    /// <summary>
    /// Only SetEnemyToSpawnOnImpact and the object initializer in Copy assign this and the two
    /// properties below it.
    /// </summary>
    public EnemyUnit m_enemyToSpawnOnImpact { get; private set; }

    public SpawnPoint m_spawnedEnemySpawnPoint { get; private set; }

    public List<GridCoords> m_spawnedEnemyDynamicPathWaypoints { get; private set; }

    /// <summary>
    /// Builds a new ProjectileProps from this one. The four FixedPoint fields go through their own
    /// Copy. The waypoint list is assigned by reference, so the copy and the source hold the same
    /// List object.
    /// </summary>
    public ProjectileProps Copy()
    {
        return new ProjectileProps
        {
            m_speed = m_speed.Copy(),
            m_damageType = m_damageType,
            m_damage = m_damage,
            m_percentCurrentHPDamage = m_percentCurrentHPDamage,
            m_percentMaxHPDamage = m_percentMaxHPDamage,
            m_damageRadius = m_damageRadius.Copy(),
            m_projectileType = m_projectileType,
            m_dealDamageOnCollision = m_dealDamageOnCollision,
            m_destroyOnCollision = m_destroyOnCollision,
            m_impactBuff = m_impactBuff,
            m_hitsGround = m_hitsGround,
            m_hitsFlying = m_hitsFlying,
            m_impactFX = m_impactFX,
            m_attachImpactFXToUnit = m_attachImpactFXToUnit,
            m_hitFX = m_hitFX,
            m_alwaysFaceTarget = m_alwaysFaceTarget,
            m_bounceCount = m_bounceCount,
            m_bounceRange = m_bounceRange.Copy(),
            m_macrossFlightTimeBeforeRedirect = m_macrossFlightTimeBeforeRedirect.Copy(),
            m_enemyToSpawnOnImpact = m_enemyToSpawnOnImpact,
            m_spawnedEnemySpawnPoint = m_spawnedEnemySpawnPoint,
            m_spawnedEnemyDynamicPathWaypoints = m_spawnedEnemyDynamicPathWaypoints
        };
    }

    /// <summary>
    /// Sets all three spawn-on-impact values in one call so they stay consistent with each other.
    /// Null arguments are stored as given.
    /// </summary>
    public void SetEnemyToSpawnOnImpact(EnemyUnit eUnit, SpawnPoint spawn, List<GridCoords> dynamicPathWaypoints)
    {
        m_enemyToSpawnOnImpact = eUnit;
        m_spawnedEnemySpawnPoint = spawn;
        // Keeps the caller's list object itself, so later changes to that list show up here and in
        // every copy made after this call.
        m_spawnedEnemyDynamicPathWaypoints = dynamicPathWaypoints;
    }
}
