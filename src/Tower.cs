/*
 * Runs one tower's attack loop in fixed-point game time. Think checks for day, stun and a cooldown
 * derived from attacks per second, then picks a target from EnemiesInRange by the configured
 * priority and launches projectiles by type through ProjectileUnit coroutines. Each stat has a
 * base field and a current value. The Update* methods rebuild the current values from the base and
 * the structure's buff list, so they must run again whenever buffs change. Awake must create the
 * range indicator before Start calls UpdateRange, which resizes the scan collider and that
 * indicator. FrameUpdate eases the turret's visual rotation toward the angle set when firing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Selects which filter chain Think uses to pick a target; Awake turns maximizeBuffs into
/// farthestAdvanced when the projectile applies no impact buff.
/// </summary>
public enum TowerTargetPriority { farthestAdvanced, highestHP, maximizeBuffs }

public class Tower: MonoBehaviour
{
    /// <summary>
    /// Tolerance in degrees; FrameUpdate stops easing once the rotation is this close to the
    /// desired angle.
    /// </summary>
    private const float C_ROTATION_PRECISION = 0.25f;

    public bool m_rotationEnabled = true;
    public float m_rotationTime = 0.125f;
    public float m_defaultRotation = 120f;
    public SyncCollider m_scanCollider;

    /// <summary>
    /// Base range before buff multipliers and the structure's inner radius are applied in
    /// UpdateRange.
    /// </summary>
    public FixedPoint m_range = (FixedPoint)1;
    /// <summary>
    /// Subtracted only from the scan collider of melee towers; the range indicator still shows the
    /// full range.
    /// </summary>
    public FixedPoint m_meleeScanRangeReduction = (FixedPoint)0.25f;
    public FixedPoint m_attacksPerSecond = (FixedPoint)1;
    /// <summary>
    /// Base attacks per second times every buff's multiplier; a value of zero or less stops Think
    /// from firing at all.
    /// </summary>
    public FixedPoint m_currentAttacksPerSecond { get; private set; } = (FixedPoint)1;

    public FixedPoint m_projectileDelay = (FixedPoint)0;
    public int m_numberProjectilesLaunched = 1;
    public FixedPoint m_delayBetweenLaunches = (FixedPoint)0;

    public StructureUnit m_structureUnit;

    public Transform m_launchPointTransform;
    public Transform m_rotationTransform;
    public AudioData m_fireAnimationStartSound;

    public bool m_rangeAffectedByPathing;
    public GameObject m_rangeIndicatorPrefab;

    public TowerTargetPriority m_targetPriority;

    public ProjectileUnit m_projectile;
    public ProjectileProps m_projectileProps;
    public ProjectileUnit m_splitProjectile;
    public ProjectileProps m_splitProjectileProps;
    public FixedPoint m_splitAngle = (FixedPoint)15;

    public ProjectileUnit m_currentProjectile { get; private set; }
    public ProjectileProps m_currentProjectileProps { get; private set; }

    public int m_currentNumberProjectilesLaunched { get; private set; }

    private FixedPoint m_innerRadius;

    public ProjectileProps m_currentSplitProjectileProps { get; private set; }

    //CACHE
    private List<EnemyUnit> m_cachedEnemiesInRange = new List<EnemyUnit>();
    /// <summary>
    /// Stays zero until UpdateRange runs, so the range indicator created in Awake starts at zero
    /// range.
    /// </summary>
    private FixedPoint m_currentRange = (FixedPoint)0;

    //Straight Line
    private FVector2 m_straightLineTargetPoint;

    //Backend cache
    private int m_lastFireLoop = 0;

    //Rotation Lerp Tracking
    private float m_rotationStartTime;
    /// <summary>
    /// FrameUpdate lerps from this angle to m_desiredRotation; SetDesiredRotation may shift either
    /// one by 360 so the turn takes the short way.
    /// </summary>
    private float m_startRotation;
    private float m_desiredRotation;

    //Range Indicator
    private RangeIndicator m_rangeIndicator;

    //Enemy cache
    private int m_cachedEnemiesInRangeGameLoop = 0;

    //Split Shot
    private bool m_splitShotEnabled = false;
    /// <summary>
    /// Number of shots per split volley; set from the first buff that enables split shot.
    /// </summary>
    private int m_splitShotFrequency = 0;
    /// <summary>
    /// Counts shots since the last split volley; reset to zero each time a volley fires.
    /// </summary>
    private int m_splitShotCounter = 0;

    void Awake()
    {
        m_currentAttacksPerSecond = m_attacksPerSecond;
        m_currentProjectile = m_projectile;
        // Later Update* methods write derived values into the current props and always read base
        // values from m_projectileProps, so the base stays the reference for recomputing.
        m_currentProjectileProps = m_projectileProps.Copy();
        m_currentNumberProjectilesLaunched = m_numberProjectilesLaunched;
        m_currentSplitProjectileProps = m_splitProjectileProps.Copy();

        if (m_rotationEnabled)
        {
            m_startRotation = m_defaultRotation;
            m_desiredRotation = m_defaultRotation;
            SetRotation(m_defaultRotation);
        }

        // Cached here because UpdateRange adds it to the range every time, and Start calls
        // UpdateRange after Awake.
        m_innerRadius = m_structureUnit.InnerRadius();

        if(m_targetPriority == TowerTargetPriority.maximizeBuffs)
        {
            if (m_currentProjectileProps.m_impactBuff == null)
            {
                print("ERROR! " + gameObject.name + " is set to maximize buffs, but does not apply a buff on impact.");
                // Without an impact buff, Think would dereference a null buff to get its id, so
                // the priority falls back.
                m_targetPriority = TowerTargetPriority.farthestAdvanced;
            }
        }

        // Must exist before Start, because UpdateRange calls SetRange on it without a null check.
        m_rangeIndicator = CreateRangeIndicator();
        m_rangeIndicator.transform.SetParent(transform, false);
        ShowHideRangeIndicator(false);
    }

    void Start()
    {
        // prevRange is zero at this point, so any positive range sizes the collider and range
        // indicator on this first call.
        UpdateRange();
        UpdateAttacksPerSecond();
    }

    public void Think()
    {
        // Towers only act at night; no cooldown state changes during the day.
        if (GameSystem.Get().m_isDay) { return; }

        if (m_structureUnit.m_stunned)
        {
            //Advance the cooldown incase the cooldown is currently zero
            m_lastFireLoop++;
            return;
        }

        FixedPoint timeout = (FixedPoint)0;
        if(m_currentAttacksPerSecond > (FixedPoint)0)
        {
            // Cooldown in seconds, e.g. 2 attacks per second gives 0.5 s, which is converted to
            // game loops and truncated to an int.
            timeout = (FixedPoint)1 / m_currentAttacksPerSecond;
        }
        else
        {
            return;
        }

        // Fires once the current loop reaches the last fire loop plus the cooldown length in
        // loops.
        if (GameSystem.Get().m_gameLoop >= (m_lastFireLoop + (int)timeout.ToGameLoops()))
        {
            FVector2 launchPoint = (FVector2)m_launchPointTransform.position;
            // Reuses the per-loop cache, so several calls in the same loop share one list.
            List<EnemyUnit> enemies = EnemiesInRange();

            EnemyUnit bestTarget = null;
            switch (m_targetPriority)
            {
                case TowerTargetPriority.farthestAdvanced:
                    bestTarget = TargetFilters.TargetFarthestAdvanced(enemies);
                    break;
                case TowerTargetPriority.maximizeBuffs:
                    // Narrows to enemies chosen by the buff filter for this buff id, then takes
                    // the farthest advanced among them.
                    bestTarget = TargetFilters.TargetFarthestAdvanced(TargetFilters.TargetMaximizeBuffs(enemies, m_currentProjectileProps.m_impactBuff.m_id));
                    break;
                case TowerTargetPriority.highestHP:
                    // Filters first for cake-carrying creeps, then for highest HP, then takes the
                    // farthest advanced of what remains.
                    bestTarget = TargetFilters.TargetFarthestAdvanced(TargetFilters.TargetHighestHP(TargetFilters.PreferCreepsWithCake(enemies)));
                    break;
                default:
                    break;
            }

            if (bestTarget)
            {
                if (m_rotationEnabled)
                {
                    FixedPoint angle = Util.AngleBetweenPoints(m_structureUnit.GetPosition(), bestTarget.GetPosition());
                    // Mirrors the angle between the points to get the turret's local y rotation,
                    // e.g. an angle of 90 gives 270.
                    SetDesiredRotation((360f - (float)angle));
                }

                AnimationSystem.TriggerAnim(m_structureUnit.m_animator, AnimTriggers.fire);

                AudioEngine.Play(m_fireAnimationStartSound);

                switch (m_currentProjectileProps.m_projectileType)
                {
                    case ProjectileType.parabolic:
                        {
                            // Despite its name this is flight time: distance over projectile
                            // speed, e.g. 6 units at speed 3 gives 2, plus the launch delay.
                            FixedPoint distanceToTarget = FVector2.Distance(m_structureUnit.GetPosition(), bestTarget.GetPosition()) / m_currentProjectileProps.m_speed;
                            distanceToTarget += m_projectileDelay;

                            // Leads the target by aiming at where it is estimated to be when the
                            // shot lands.
                            FVector2 futureEnemyPosition = bestTarget.EstimateFuturePosition(distanceToTarget);
                            // The aim point is limited by m_currentRange from the tower position.
                            FVector2 towerToFutureEnemyVector = FVector2.MoveTowardsClamped(m_structureUnit.GetPosition(), futureEnemyPosition, m_currentRange);

                            for (int i = 1; i <= m_currentNumberProjectilesLaunched; i++)
                            {
                                // Staggers the volley, e.g. 3 projectiles with a delay of 0.2 and
                                // 0.1 between launches spawn at 0.2, 0.3 and 0.4.
                                FixedPoint projectileSpawnDelay = m_projectileDelay + ((FixedPoint)(i - 1)) * m_delayBetweenLaunches;
                                StartCoroutine(ProjectileUnit.FireAtPoint(m_structureUnit, m_currentProjectile, m_launchPointTransform, towerToFutureEnemyVector, m_currentProjectileProps, projectileSpawnDelay));
                            }
                        }
                        break;
                    case ProjectileType.homing:
                        {
                            for (int i = 1; i <= m_currentNumberProjectilesLaunched; i++)
                            {
                                FixedPoint projectileSpawnDelay = m_projectileDelay + ((FixedPoint)(i - 1)) * m_delayBetweenLaunches;
                                StartCoroutine(ProjectileUnit.FireAtUnit(m_structureUnit, m_currentProjectile, m_launchPointTransform, bestTarget, m_currentProjectileProps, projectileSpawnDelay));
                            }

                        }
                        break;
                    case ProjectileType.straightLine:
                        {
                            for (int i = 1; i <= m_currentNumberProjectilesLaunched; i++)
                            {
                                FixedPoint projectileSpawnDelay = m_projectileDelay + ((FixedPoint)(i - 1)) * m_delayBetweenLaunches;
                                // Uses the fixed point set by UpdateRange along the facing, not
                                // the target's position; only the presence of a target triggers
                                // the shot.
                                StartCoroutine(ProjectileUnit.FireAtPoint(m_structureUnit, m_currentProjectile, m_launchPointTransform, m_straightLineTargetPoint, m_currentProjectileProps, projectileSpawnDelay));
                            }
                        }
                        break;
                    case ProjectileType.melee:
                        {
                            for (int i = 1; i <= m_currentNumberProjectilesLaunched; i++)
                            {
                                FixedPoint projectileSpawnDelay = m_projectileDelay + ((FixedPoint)(i - 1)) * m_delayBetweenLaunches;
                                StartCoroutine(ProjectileUnit.FireAtUnitMelee(m_structureUnit, m_currentProjectile, bestTarget, m_currentProjectileProps, projectileSpawnDelay));
                            }
                        }
                        break;
                    default:
                        break;
                }

                // Set only when a target was found, so an empty scan leaves the cooldown expired
                // and the next call tries again.
                m_lastFireLoop = GameSystem.Get().m_gameLoop;

                m_structureUnit.LogStructureFired();

                if(m_splitShotEnabled)
                {
                    m_splitShotCounter++;
                    // With a frequency of 3, every third shot adds a split volley; a frequency of
                    // 0 or 1 adds one on every shot.
                    if(m_splitShotCounter >= m_splitShotFrequency)
                    {
                        m_splitShotCounter = 0;
                        // The two split shots go to either side of the line to the target, e.g. a
                        // target at 30 degrees with a split angle of 15 gives 45 and 15.
                        FixedPoint tmpAngle = Util.AngleBetweenPoints(launchPoint, bestTarget.GetPosition());
                        FixedPoint tmpDistance = FVector2.Distance(launchPoint, bestTarget.GetPosition());
                        //HACK: adding a little bit of distance to the fired distance so that the projectile
                        // DOES NOT hit the target it is being fired at.
                        tmpDistance += (FixedPoint)4.5f;

                        //Fire the projectiles
                        StartCoroutine(ProjectileUnit.FireAtPoint(m_structureUnit, m_splitProjectile, m_launchPointTransform, Util.PointOnCircle(launchPoint, tmpAngle + m_splitAngle, tmpDistance), m_currentSplitProjectileProps, m_projectileDelay));
                        StartCoroutine(ProjectileUnit.FireAtPoint(m_structureUnit, m_splitProjectile, m_launchPointTransform, Util.PointOnCircle(launchPoint, tmpAngle - m_splitAngle, tmpDistance), m_currentSplitProjectileProps, m_projectileDelay));
                    }
                }
            }
        }
    }

    public void FrameUpdate()
    {
        if (m_rotationEnabled)
        {
            // Rotation only changes after SetDesiredRotation has set a new target angle.
            if (Mathf.Abs(GetRotation() - m_desiredRotation) > C_ROTATION_PRECISION)
            {
                // Mathf.Lerp clamps t to 0..1, so the turret reaches the desired angle after
                // m_rotationTime seconds and stays there.
                float t = (Time.time - m_rotationStartTime) / m_rotationTime;
                float newRotation = Mathf.Lerp(m_startRotation, m_desiredRotation, t);

                SetRotation(newRotation);
            }
        }
    }

    /// <summary>
    /// Returns the shared cached list, which later calls clear and refill, so callers should not
    /// keep it across game loops or modify it.
    /// </summary>
    public List<EnemyUnit> EnemiesInRange()
    {

        // Scans at most once per game loop; TransitionToNight resets this stamp so a stale list
        // from an earlier night is not reused.
        if (GameSystem.Get().m_gameLoop == m_cachedEnemiesInRangeGameLoop)
        {
            return m_cachedEnemiesInRange;
        }
        m_cachedEnemiesInRange.Clear();

        UnitSystem unitSystem = UnitSystem.Get();

        FVector2 position = m_structureUnit.GetPosition();
        //Enemies circle
        if(m_scanCollider is SyncColliderCircle)
        {
            SyncColliderCircle circle = m_scanCollider as SyncColliderCircle;

            for (int i = 0; i < unitSystem.m_activeEnemyUnits.Count; i++)
            {
                EnemyUnit enemy = unitSystem.m_activeEnemyUnits[i];

                // An enemy counts only if it is alive and not invulnerable, and the projectile can
                // hit its layer: flying enemies need m_hitsFlying, ground enemies need
                // m_hitsGround.
                if (enemy.m_isAlive && !enemy.m_invulnerable &&
                          ((enemy.m_isFlying && m_currentProjectileProps.m_hitsFlying) ||
                           (!enemy.m_isFlying && m_currentProjectileProps.m_hitsGround)))
                {
                    FixedPoint radisSum = enemy.m_circleCollider.m_radius + circle.m_radius;
                    radisSum.FastMultiply(radisSum);
                    if (FVector2.SqrDistanceFast(position, enemy.GetPositionCopy()) <= radisSum)
                    {
                        m_cachedEnemiesInRange.Add(enemy);
                    }
                }
            }
        }
        else if (m_scanCollider is SyncColliderBox)
        {
            SyncColliderBox aabb = m_scanCollider as SyncColliderBox;

            // Builds the box's min corner A and max corner B, e.g. position (0,0), offset (2,0)
            // and size (4,1) give A (0,-0.5) and B (4,0.5).
            FVector2 center = position + aabb.m_offset;
            FixedPoint halfWidth = aabb.m_size.x / (FixedPoint)2;
            FixedPoint halfHeight = aabb.m_size.y / (FixedPoint)2;
            FVector2 A = new FVector2(center.x - halfWidth, center.y - halfHeight);
            FVector2 B = new FVector2(center.x + halfWidth, center.y + halfHeight);

            for (int i = 0; i < unitSystem.m_activeEnemyUnits.Count; i++)
            {
                EnemyUnit enemy = unitSystem.m_activeEnemyUnits[i];

                if (enemy.m_isAlive && !enemy.m_invulnerable &&
                    ((enemy.m_isFlying && m_currentProjectileProps.m_hitsFlying) ||
                    (!enemy.m_isFlying && m_currentProjectileProps.m_hitsGround)) &&
                    Util.CircleIntersectsWithAABB(enemy.GetPosition(), enemy.m_circleCollider.m_radius, A, B))
                {
                    m_cachedEnemiesInRange.Add(enemy);
                }
            }
        }

        m_cachedEnemiesInRangeGameLoop = GameSystem.Get().m_gameLoop;
        return m_cachedEnemiesInRange;
    }

    public void ResetCooldown()
    {
        // Makes the full cooldown run again from the current loop before the next shot.
        m_lastFireLoop = GameSystem.Get().m_gameLoop;
    }

    public void SetDesiredRotation(float rotation)
    {
        // C# % keeps the sign, so -30 stays -30; the checks below still compare it against the
        // start angle.
        rotation = rotation % 360;

        m_rotationStartTime = Time.time;
        m_startRotation = GetRotation();

        float alternativeRot = rotation - 360;
        float alternativeStartRot = m_startRotation - 360;

        // Picks the shorter turn, e.g. start 10 and target 350 becomes target -10, a 20 degree
        // turn instead of 340.
        if (Mathf.Abs(m_startRotation - alternativeRot) < Mathf.Abs(m_startRotation - rotation))
        {
            rotation = alternativeRot;
        }
        else if (Mathf.Abs(alternativeStartRot - rotation) < Mathf.Abs(m_startRotation - rotation))
        {
            m_startRotation = alternativeStartRot;
        }

        m_desiredRotation = rotation;
    }

    public float GetRotation()
    {
        return m_rotationTransform.localEulerAngles.y;
    }
    public void SetRotation(float rotation)
    {
        Vector3 newRotation = m_rotationTransform.localEulerAngles;
        newRotation.y = rotation;
        m_rotationTransform.localEulerAngles = newRotation;
    }

    public void TransitionToNight()
    {
        // Puts the last shot 300 seconds in the past, so the first night Think passes the cooldown
        // check for any cooldown shorter than that.
        m_lastFireLoop = GameConstants.C_GAME_LOOPS_PER_SECOND * -300;
        m_cachedEnemiesInRangeGameLoop = 0;
    }

    public RangeIndicator CreateRangeIndicator()
    {
        GameObject prefab = Instantiate(m_rangeIndicatorPrefab);
        var monobehavior = prefab.GetComponent<RangeIndicator>();

        // Uses whatever m_currentRange holds at call time; UpdateRange sets the real range later.
        monobehavior.SetRange(m_currentRange);

        return monobehavior;
    }

    //Range Indicator
    public void ShowHideRangeIndicator(bool show)
    {
        // Checks for null because the indicator may not exist yet when this is called.
        if(m_rangeIndicator)
            m_rangeIndicator.SetVisible(show);
    }

    public bool RangeIndicatorVisible()
    {
        return m_rangeIndicator.GetVisible();
    }

    public void RecalculateCoverage() { }

    public void UpdateAttacksPerSecond()
    {
        m_currentAttacksPerSecond = m_attacksPerSecond;
        for(int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            // Multipliers stack by product, e.g. base 1 with buffs 1.5 and 0.8 gives 1.2.
            m_currentAttacksPerSecond *= m_structureUnit.m_structureBuffs[i].m_attacksPerSecondMultiplier;
        }
    }

    public void UpdateAbilDamageOverride()
    {
        // Resets to the base types first, so removing the override buff restores them.
        m_currentProjectileProps.m_damageType = m_projectileProps.m_damageType;
        m_currentSplitProjectileProps.m_damageType = m_splitProjectileProps.m_damageType;

        for(int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            // The first buff with the override switches both the main and the split projectiles to
            // ability damage.
            if(m_structureUnit.m_structureBuffs[i].m_abilDamageOverride == true)
            {
                m_currentProjectileProps.m_damageType = DamageType.ability;
                m_currentSplitProjectileProps.m_damageType = DamageType.ability;
                return;
            }
        }
    }

    public void UpdateDamage()
    {
        FixedPoint baseDamageMult = (FixedPoint)1;
        for (int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            baseDamageMult *= m_structureUnit.m_structureBuffs[i].m_damageMultiplier;
        }

        // Multipliers stack by product and the result is floored, e.g. base 10 with 1.25 gives
        // 12.5, floored to 12.
        m_currentProjectileProps.m_damage = FixedPoint.FloorToInt((FixedPoint)m_projectileProps.m_damage * baseDamageMult);
        m_currentSplitProjectileProps.m_damage = FixedPoint.FloorToInt((FixedPoint)m_splitProjectileProps.m_damage * baseDamageMult);
    }

    public void UpdateImpactBuff()
    {
        // Resets to the base buff, then the first buff that has a replacement wins; later
        // replacements are ignored.
        m_currentProjectileProps.m_impactBuff = m_projectileProps.m_impactBuff;

        for (int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            //If this structure is being upgraded, replace the impact buff with the upgrades impact buff.
            if (m_structureUnit.m_structureBuffs[i].m_impactBuffReplacement)
            {
                m_currentProjectileProps.m_impactBuff = m_structureUnit.m_structureBuffs[i].m_impactBuffReplacement;
                return;
            }
        }
    }

    public void UpdateRange()
    {
        FixedPoint prevRange = m_currentRange;

        if(m_rangeAffectedByPathing)
        {
            // Range comes from pathing along the facing instead of m_range, so changes to the grid
            // can change it.
            m_currentRange = Util.DistanceToLastPathablePointAlongLine(m_structureUnit.m_gridPosition, m_structureUnit.m_facing);
        }
        else
        {
            m_currentRange = m_range;
        }                  

        for (int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            m_currentRange *= m_structureUnit.m_structureBuffs[i].m_rangeMultiplier;
        }

        // Buffs scale only the outer reach; the inner radius is added afterwards, e.g. range 3
        // with buffs 1.5 and 1.2 gives 5.4, plus 0.5 gives 5.9.
        m_currentRange += m_innerRadius;

        //Unoptimal to resize the collider if it doesn't need to be.
        if (m_currentRange != prevRange || m_rangeAffectedByPathing)
        {
            if (m_scanCollider is SyncColliderCircle)
            {
                SyncColliderCircle circle = m_scanCollider as SyncColliderCircle;
                circle.m_radius = m_currentRange;
                if (m_currentProjectileProps.m_projectileType == ProjectileType.melee)
                {
                    circle.m_radius -= m_meleeScanRangeReduction;
                }
            }
            if (m_scanCollider is SyncColliderBox)
            {
                SyncColliderBox aabb = m_scanCollider as SyncColliderBox;

                FixedPoint tmpRange = m_currentRange;
                if (m_currentProjectileProps.m_projectileType == ProjectileType.melee)
                {
                    tmpRange -= m_meleeScanRangeReduction;
                }

                // Before rotation the box spans from the tower out to tmpRange along x and is one
                // unit wide; its offset puts its center halfway out.
                aabb.m_offset = Util.RotateVectorBasedOnFacing(new FVector2(tmpRange / (FixedPoint)2, (FixedPoint)0), m_structureUnit.m_facing);
                // Abs keeps the size components positive after rotation, since AABB width and
                // height must not be negative.
                aabb.m_size = Util.RotateVectorBasedOnFacing(new FVector2(tmpRange, (FixedPoint)1), m_structureUnit.m_facing).Abs();
            }

            m_rangeIndicator.SetRange(m_currentRange);

            //Special case for straight line projectiles
            if (m_currentProjectileProps.m_projectileType == ProjectileType.straightLine)
            {
                m_straightLineTargetPoint = m_structureUnit.GetPosition();
                // Straight-line shots aim at this point, the tower position plus the full range
                // along the facing.
                m_straightLineTargetPoint += m_structureUnit.m_facing * m_currentRange;
            }

            RecalculateCoverage();
        }
    }

    public void UpdateSplashRadius()
    {
        // Splash bonuses add up, e.g. base 1 with bonuses 0.5 and 0.25 gives 1.75.
        m_currentProjectileProps.m_damageRadius = m_projectileProps.m_damageRadius;

        for (int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            m_currentProjectileProps.m_damageRadius += m_structureUnit.m_structureBuffs[i].m_splashRadiusBonus;
        }
    }

    public void UpdateImpactFX()
    {
        // The first buff that has an FX replacement wins; otherwise the base impact FX is kept.
        m_currentProjectileProps.m_impactFX = m_projectileProps.m_impactFX;

        for (int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            //If this structure is being upgraded, replace the impact FX with the upgrades impact FX.
            if (m_structureUnit.m_structureBuffs[i].m_impactFXReplacement)
            {
                m_currentProjectileProps.m_impactFX = m_structureUnit.m_structureBuffs[i].m_impactFXReplacement;
                return;
            }
        }
    }

    public void UpdateSplitShot()
    {
        // Without a split projectile the previous split-shot state is kept unchanged.
        if(!m_splitProjectile)
        {
            print("ERROR! Split projectile not configured on " + gameObject.name);
            return;
        }

        // Cleared before the scan so that removing the enabling buff turns split shot off.
        m_splitShotEnabled = false;
        m_splitShotFrequency = 0;

        for (int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            if (m_structureUnit.m_structureBuffs[i].m_enableSplitShot)
            {
                m_splitShotEnabled = true;
                // The counter is not reset, so a shot already counted can trigger a volley sooner
                // under a new frequency.
                m_splitShotFrequency = m_structureUnit.m_structureBuffs[i].m_splitShotFrequency;
                return;
            }
        }
    }

    public void UpdateProjectile()
    {
        // The first buff with a projectile override replaces the launched prefab; the props stay
        // as built by the other Update* methods.
        m_currentProjectile = m_projectile;

        for (int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            if (m_structureUnit.m_structureBuffs[i].m_projectileOverride)
            {
                m_currentProjectile = m_structureUnit.m_structureBuffs[i].m_projectileOverride;
                return;
            }            
        }
    }

    public void UpdateNumberProjectilesLaunched()
    {
        m_currentNumberProjectilesLaunched = m_numberProjectilesLaunched;

        for (int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            // Bonuses add to the base, e.g. 1 plus bonuses of 1 and 1 launches 3 per shot.
            m_currentNumberProjectilesLaunched += m_structureUnit.m_structureBuffs[i].m_numberProjectilesLaunchedBonus;
        }
    }

    public void UpdateBounceCount()
    {
        m_currentProjectileProps.m_bounceCount = m_projectileProps.m_bounceCount;

        for (int i = 0; i < m_structureUnit.m_structureBuffs.Count; i++)
        {
            // Bounce bonuses from all buffs add to the base bounce count.
            m_currentProjectileProps.m_bounceCount += m_structureUnit.m_structureBuffs[i].m_bounceCountBonus;
        }
    }

}
