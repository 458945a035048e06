/*
 * Flies a spawned projectile in fixed steps toward a target point, then applies damage, effects,
 * bounces and optional enemy spawns when it arrives. A static Fire coroutine waits out an optional
 * delay, cancels the shot if it is day or the caster is gone, spawns the unit, and then sets its
 * props, caster, origin and target. Each Think follows a living target unit, steps toward the
 * target point and calls Impact on reaching it; macross homing starts following only after a set
 * time. CheckCollisions is a separate pass for enemies hit along the way, and DealDamage records
 * each damaged unit so later sweeps skip it. Rotation is kept in fixed point and blended into the
 * transform by PushRotationToTransformWithInterpolation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ProjectileUnit : Unit
{
	public AudioData m_launchSound = null;
	public AudioData m_impactSound = null;
	public AudioData m_damageSound = null;
	public AudioData m_travelSound = null;

	public bool m_alwaysPlayImpactSound = false;

	/// <summary>
	/// Set by SetProjectileProps from the Fire coroutines; Think, Impact and the collision pass all
	/// read it, so it must be set before the first Think.
	/// </summary>
	public ProjectileProps m_projectileProps { get; private set; }

	/// <summary>
	/// Game loop recorded at Initialize; macross homing measures its redirect delay from this
	/// value.
	/// </summary>
	protected int m_createGameLoop = 0;

	protected Unit m_caster = null;
	protected Unit m_targetUnit = null;
	protected FVector2 m_originPoint;
	protected FVector2 m_targetPoint;

	protected int m_bonusDamage = 0;

	/// <summary>
	/// Every unit DealDamage has hit; the collision sweep skips these, so a shot passing through
	/// enemies damages each of them only once on the way.
	/// </summary>
	protected List<Unit> m_unitsHit = new List<Unit>();
	/// <summary>
	/// Cleared and refilled by each UpdateCollisionsList call, then read straight away by
	/// CheckCollisions.
	/// </summary>
	protected List<Unit> m_collisionsThisUpdate = new List<Unit>();

	/// <summary>
	/// Current and previous rotation in degrees; keeping both lets the render-side interpolation
	/// blend between fixed steps.
	/// </summary>
	protected FixedPoint m_syncRotation = 0;
	protected FixedPoint m_lastSyncRotation = 0;

	protected AudioInstance m_activeTravelSound;

	/// <summary>
	/// Starts at the props' bounce count; each Impact that looks for a bounce target spends one,
	/// whether or not a target is found.
	/// </summary>
	protected int m_bouncesRemaining;

	protected override void Awake()
	{
		base.Awake();

		// Launch and travel sounds start on Awake; Reset starts them again for a reused unit, and
		// Die stops the travel instance.
		AudioEngine.Play(m_launchSound);
		m_activeTravelSound = AudioEngine.Play(m_travelSound);
	}

	public override void Initialize(bool recalculatePaths = true)
	{
		base.Initialize(recalculatePaths);

		m_createGameLoop = GameSystem.Get().m_gameLoop;
	}

	protected override void InitializeProperties()
	{
		base.InitializeProperties();
		// Clears the per-shot state so a reused unit does not carry over bonus damage, hit lists,
		// rotation or bounces.
		m_bonusDamage = 0;
		m_unitsHit = new List<Unit>();
		m_collisionsThisUpdate = new List<Unit>();
		m_syncRotation = 0;
		m_lastSyncRotation = 0;
		m_bouncesRemaining = 0;
	}

	public override void Think()
	{
		base.Think();

		// A target that died is let go, so the projectile flies on to its last living position.
		if (m_targetUnit && !m_targetUnit.m_isAlive)
		{
			m_targetUnit = null;
		}

		// Macross homing first flies to the target point given at launch, and only once the
		// redirect time in game loops has passed since creation does it track the unit. Example:
		// created at loop 100 with a 30-loop delay, tracking begins at loop 130.
		if (m_projectileProps.m_projectileType == ProjectileType.macrossHoming)
		{
			if (GameSystem.Get().m_gameLoop >= m_createGameLoop + m_projectileProps.m_macrossFlightTimeBeforeRedirect.ToGameLoops() && m_targetUnit)
			{
				m_targetPoint = m_targetUnit.GetPosition();
			}
		}
		else
		{
			if (m_targetUnit)
			{
				m_targetPoint = m_targetUnit.GetPosition();
			}
		}

		if (m_projectileProps.m_alwaysFaceTarget)
		{
			FixedPoint angle = FixedPoint.Atan2(m_targetPoint - GetPosition());
			SetRotation(angle * FixedPoint.Rad2Deg);
		}

		// Each step moves at most speed times the fixed time step. Example: speed 8 and step 0.05
		// give 0.4 per Think. The equality test below only fires once this move lands exactly on
		// the target point.
		SetPosition(FVector2.MoveTowardsClamped(GetPosition(), m_targetPoint, m_projectileProps.m_speed * GameConstants.C_FIXED_TIME_STEP));

		if (GetPosition() == m_targetPoint)
		{
			// Impact decides whether the projectile dies or bounces, so Think does no further work
			// this step.
			Impact();
			return;
		}
	}

	public override void Die()
	{
		AudioEngine.KillInstance(m_activeTravelSound);
		base.Die();
	}

	public override void Reset()
	{
		base.Reset();

		AudioEngine.Play(m_launchSound);
		m_activeTravelSound = AudioEngine.Play(m_travelSound);
	}

	/// <summary>
	/// Tests this projectile's circle, swept from its last to its current position, against each
	/// enemy's swept circle, so a fast shot cannot pass through an enemy between steps. Nothing is
	/// gathered unless the props deal damage or destroy on collision, and invulnerable enemies,
	/// enemies on the wrong layer and enemies already hit are skipped.
	/// </summary>
	protected virtual void UpdateCollisionsList()
	{
		m_collisionsThisUpdate.Clear();

		if (!m_projectileProps.m_dealDamageOnCollision && !m_projectileProps.m_destroyOnCollision)
		{
			return;
		}

		UnitSystem us = UnitSystem.Get();

		for (int i = 0; i < us.m_activeEnemyUnits.Count; i++)
		{
			EnemyUnit enemy = us.m_activeEnemyUnits[i];

			if (enemy.m_invulnerable)
			{
				continue;
			}

			if ((enemy.m_isFlying && m_projectileProps.m_hitsFlying || !enemy.m_isFlying && m_projectileProps.m_hitsGround) && !m_unitsHit.Contains(enemy))
			{
				if (Util.CircleCircleSweepTest(m_circleCollider.m_radius, GetLastPosition(), GetPosition(), enemy.m_circleCollider.m_radius, enemy.GetLastPosition(), enemy.GetPosition()))
				{
					m_collisionsThisUpdate.Add(enemy);

					if (m_projectileProps.m_destroyOnCollision)
					{
						// A shot that dies on collision needs only its first hit, so the list then
						// holds at most one enemy.
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Damages every collected enemy for base plus bonus damage, then dies if the props destroy on
	/// collision.
	/// </summary>
	public void CheckCollisions()
	{
		UpdateCollisionsList();

		int count = m_collisionsThisUpdate.Count;
		if (count == 0)
		{
			return;
		}

		if (m_projectileProps.m_dealDamageOnCollision)
		{
			for (int i = 0; i < count; i++)
			{
				DealDamage(m_collisionsThisUpdate[i], m_projectileProps.m_damage + m_bonusDamage);
			}
		}

		if (m_projectileProps.m_destroyOnCollision)
		{
			Die();
		}
	}

	private void SetProjectileProps(ProjectileProps props)
	{
		m_projectileProps = props.Copy();
		m_bouncesRemaining = m_projectileProps.m_bounceCount;
	}

	/// <summary>
	/// Fires at a fixed point with no target unit, so the shot never tracks anything. The day and
	/// caster checks run after the delay, so a caster killed during the wait cancels the shot.
	/// </summary>
	public static IEnumerator FireAtPoint(Unit caster, ProjectileUnit projectile, Transform launchTransform, FVector2 targetPoint, ProjectileProps props, FixedPoint delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds((float)delay);
		}

		if (GameSystem.Get().m_isDay)
		{
			yield break;
		}

		if (!caster || !caster.m_isAlive)
		{
			yield break;
		}

		FVector2 fireFromPoint;
		// Without a launch transform, the shot starts from the caster's position.
		if (!launchTransform)
		{
			fireFromPoint = caster.GetPosition();
		}
		else
		{
			fireFromPoint = launchTransform.position;
		}

		ProjectileUnit projectileInstance = UnitSystem.Get().SpawnUnit(projectile, fireFromPoint, true).GetComponent<ProjectileUnit>();
		projectileInstance.SetProjectileProps(props);
		projectileInstance.m_caster = caster;
		projectileInstance.m_originPoint = fireFromPoint;
		projectileInstance.m_targetUnit = null;
		projectileInstance.m_targetPoint = targetPoint;

		// This handles the initial check before the first Think() runs, not the per-frame update
		if (projectileInstance.m_projectileProps.m_alwaysFaceTarget)
		{
			FixedPoint angle = FixedPoint.Atan2(projectileInstance.m_targetPoint - projectileInstance.GetPosition());
			projectileInstance.SetRotation(angle * FixedPoint.Rad2Deg);
			// Copying the rotation into the last value stops the first interpolated frame from
			// turning in from zero.
			projectileInstance.UpdateLastRotation();
		}
	}

	public static IEnumerator FireAtUnit(Unit caster, ProjectileUnit projectile, Transform launchTransform, Unit targetUnit, ProjectileProps props, FixedPoint delay)
	{
		// Taken before the delay, so the shot still has a point to aim at if the target unit is
		// gone by firing time.
		FVector2 fallbackPoint = targetUnit.GetPosition();

		if (delay > 0)
		{
			yield return new WaitForSeconds((float)delay);
		}

		if (GameSystem.Get().m_isDay)
		{
			yield break;
		}

		if (!caster || !caster.m_isAlive)
		{
			yield break;
		}

		FVector2 fireFromPoint;
		if (!launchTransform)
		{
			fireFromPoint = caster.GetPosition();
		}
		else
		{
			fireFromPoint = launchTransform.position;
		}

		ProjectileUnit projectileInstance = UnitSystem.Get().SpawnUnit(projectile, fireFromPoint, true).GetComponent<ProjectileUnit>();
		projectileInstance.SetProjectileProps(props);
		projectileInstance.m_caster = caster;
		projectileInstance.m_originPoint = fireFromPoint;
		projectileInstance.m_targetUnit = targetUnit;

		// A destroyed Unity object tests false here, so the point captured before the delay is
		// used instead.
		if (targetUnit)
		{
			projectileInstance.m_targetPoint = targetUnit.GetPosition();
		}
		else
		{
			projectileInstance.m_targetPoint = fallbackPoint;
		}

		// This handles the initial check before the first Think() runs, not the per-frame update
		if (projectileInstance.m_projectileProps.m_alwaysFaceTarget)
		{
			FixedPoint angle = FixedPoint.Atan2(projectileInstance.m_targetPoint - projectileInstance.GetPosition());
			projectileInstance.SetRotation(angle * FixedPoint.Rad2Deg);
			projectileInstance.UpdateLastRotation();
		}
	}

	/// <summary>
	/// Spawns the projectile on the target and calls Impact at once, so there is no flight; it also
	/// gives up if the target has died during the delay.
	/// </summary>
	public static IEnumerator FireAtUnitMelee(Unit caster, ProjectileUnit projectile, Unit targetUnit, ProjectileProps props, FixedPoint delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds((float)delay);
		}

		if (GameSystem.Get().m_isDay)
		{
			yield break;
		}

		if (!targetUnit || !targetUnit.m_isAlive)
		{
			yield break;
		}

		if (!caster || !caster.m_isAlive)
		{
			yield break;
		}

		ProjectileUnit projectileInstance = UnitSystem.Get().SpawnUnit(projectile, targetUnit.GetPosition(), true).GetComponent<ProjectileUnit>();
		projectileInstance.SetProjectileProps(props);
		projectileInstance.m_caster = caster;
		projectileInstance.m_targetUnit = targetUnit;
		projectileInstance.m_targetPoint = targetUnit.GetPosition();

		projectileInstance.Impact();
	}

	/// <summary>
	/// Takes both a point and a unit: Think flies to the point until the redirect time has passed,
	/// then follows the unit.
	/// </summary>
	public static IEnumerator FireAtUnitMacross(Unit caster, ProjectileUnit projectile, Transform launchTransform, FVector2 targetPoint, Unit targetUnit, ProjectileProps props, FixedPoint delay)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds((float)delay);
		}

		if (GameSystem.Get().m_isDay)
		{
			yield break;
		}

		if (!caster || !caster.m_isAlive)
		{
			yield break;
		}

		FVector2 fireFromPoint;
		if (!launchTransform)
		{
			fireFromPoint = caster.GetPosition();
		}
		else
		{
			fireFromPoint = launchTransform.position;
		}

		ProjectileUnit projectileInstance = UnitSystem.Get().SpawnUnit(projectile, fireFromPoint, true).GetComponent<ProjectileUnit>();
		projectileInstance.SetProjectileProps(props);
		projectileInstance.m_caster = caster;
		projectileInstance.m_originPoint = fireFromPoint;
		projectileInstance.m_targetPoint = targetPoint;
		projectileInstance.m_targetUnit = targetUnit;

		// This handles the initial check before the first Think() runs, not the per-frame update
		if (projectileInstance.m_projectileProps.m_alwaysFaceTarget)
		{
			FixedPoint angle = FixedPoint.Atan2(projectileInstance.m_targetPoint - projectileInstance.GetPosition());
			projectileInstance.SetRotation(angle * FixedPoint.Rad2Deg);
			projectileInstance.UpdateLastRotation();
		}
	}

	/// <summary>
	/// With a damage radius, the impacted units are the enemies within range of the target point
	/// that do not carry this caster's projectile marker for the impact buff. Otherwise it is the
	/// target unit alone, if it is alive and not invulnerable. Then it handles effects, damage, a
	/// possible bounce and a possible spawn, and dies unless it bounced.
	/// </summary>
	public virtual void Impact()
	{
		bool impact = false;
		List<Unit> impactedUnits = new List<Unit>();

		UnitSystem us = UnitSystem.Get();
		Grid grid = Grid.Get();

		if (m_projectileProps.m_damageRadius > 0)
		{
			List<EnemyUnit> unitsInRange = us.EnemyUnitsInRangeOfPoint(m_targetPoint, m_projectileProps.m_damageRadius, m_projectileProps.m_hitsGround, m_projectileProps.m_hitsFlying);

			for (int i = 0; i < unitsInRange.Count; i++)
			{
				if (!Buff.HasProjectileMarkerFromSameCaster(unitsInRange[i], m_caster, m_projectileProps.m_impactBuff))
				{
					impactedUnits.Add(unitsInRange[i]);
				}
			}


			// Set even when no enemy is in range, so an area shot always shows its impact effect
			// and plays its sound.
			impact = true;
		}
		else if (m_targetUnit && m_targetUnit.m_isAlive && !m_targetUnit.m_invulnerable)
		{
			impactedUnits.Add(m_targetUnit);
			impact = true;
		}
		
		if (impact)
		{
			if (m_projectileProps.m_impactFX)
			{
				if (m_projectileProps.m_attachImpactFXToUnit && m_targetUnit)
				{
					VFXManager.Get().AttachToUnit(m_projectileProps.m_impactFX, m_targetUnit);
				}
				else
				{
					// The unattached effect uses the transform's position, not the fixed-point
					// target point.
					VFXManager.Get().CreateAtPoint(m_projectileProps.m_impactFX, transform.position);
				}
			}

			AudioEngine.Play(m_impactSound);

			for (int i = 0; i < impactedUnits.Count; i++)
			{
				DealDamage(impactedUnits[i], m_projectileProps.m_damage + m_bonusDamage);

				if (m_projectileProps.m_hitFX)
				{
					VFXManager.Get().AttachToUnit(m_projectileProps.m_hitFX, impactedUnits[i]);
				}
			}
		}
		else if (m_alwaysPlayImpactSound)
		{
			AudioEngine.Play(m_impactSound);
		}

		EnemyUnit bounceTargetEnemy = null;
		// Searches around the current position, leaving out the unit just hit, and picks the
		// target through TargetFarthestAdvanced. If none is found, the bounce is still spent and
		// the projectile dies below. Example: a bounce count of 2 allows at most two redirections.
		if (m_bouncesRemaining > 0)
		{
			List<EnemyUnit> unitsInRange = us.EnemyUnitsInRangeOfPoint(GetPosition(), m_projectileProps.m_bounceRange, m_projectileProps.m_hitsGround, m_projectileProps.m_hitsFlying);

			if (m_targetUnit && m_targetUnit is EnemyUnit)
			{
				unitsInRange.Remove(m_targetUnit as EnemyUnit);
			}

			bounceTargetEnemy = TargetFilters.TargetFarthestAdvanced(unitsInRange);

			if (bounceTargetEnemy)
			{
				m_targetUnit = bounceTargetEnemy;
				m_targetPoint = bounceTargetEnemy.GetPosition();

				if (m_projectileProps.m_alwaysFaceTarget)
				{
					FixedPoint angle = FixedPoint.Atan2(m_targetPoint - GetPosition());
					SetRotation(angle * FixedPoint.Rad2Deg);
					UpdateLastRotation();
				}
			}

			m_bouncesRemaining--;
		}

		if (m_projectileProps.m_enemyToSpawnOnImpact != null && m_projectileProps.m_spawnedEnemyDynamicPathWaypoints != null)
		{
			// Offset of the impact point from the center of its grid box, passed to SetPath along
			// with the waypoints for the spawned enemy.
			FVector2 offset = GetPosition() - grid.WorldPositionForCenterOfGridBox(grid.GetGridCoordsFromWorldPosition(GetPosition()));
			EnemyUnit spawnedEnemy = us.SpawnUnit(m_projectileProps.m_enemyToSpawnOnImpact, GetPosition(), true) as EnemyUnit;
			if (spawnedEnemy.m_pathingType == PathingType.staticFull)
			{
				spawnedEnemy.m_pathingType = PathingType.dynamicGround;
			}
			spawnedEnemy.SetPath(m_projectileProps.m_spawnedEnemySpawnPoint, offset, m_projectileProps.m_spawnedEnemyDynamicPathWaypoints);
		}

		// With a bounce target, the projectile stays alive and later Thinks fly it toward that
		// enemy.
		if (!bounceTargetEnemy)
		{
			Die();
		}
	}

	/// <summary>
	/// Invulnerable targets take nothing and are not recorded. Percent bonuses are added on top of
	/// the amount passed in. Example: base 10 plus 5 percent of 300 current HP gives 10 + 15 = 25.
	/// </summary>
	protected void DealDamage(Unit target, int amount)
	{
		if (target.m_invulnerable)
		{
			return;
		}

		// Recorded before the damage is applied, so later collision sweeps skip this target even
		// if the hit kills it.
		m_unitsHit.Add(target);

		if (m_projectileProps.m_percentCurrentHPDamage > 0)
		{
			amount += (target.m_currentHP * m_projectileProps.m_percentCurrentHPDamage / 100);
		}

		if (m_projectileProps.m_percentMaxHPDamage > 0)
		{
			amount += (target.m_maxHP * m_projectileProps.m_percentMaxHPDamage / 100);
		}

		target.TakeDamage(amount, m_caster, m_projectileProps.m_damageType, false);

        if (m_projectileProps.m_impactBuff)
        {
            Buff.CreateBuff(m_projectileProps.m_impactBuff, target, m_caster);   
        }

		AudioEngine.Play(m_damageSound);
	}

	public void SetRotation(FixedPoint rotation)
	{
		m_syncRotation = rotation;
	}

	public void UpdateLastRotation()
	{
		m_lastSyncRotation = m_syncRotation;
	}

	public FixedPoint GetRotation()
	{
		return new FixedPoint(m_syncRotation);
	}

	public FixedPoint GetLastRotation()
	{
		return new FixedPoint(m_lastSyncRotation);
	}

	public void PushRotationToTransformWithInterpolation()
	{
		// Alpha is how far render time has moved past the last fixed step, as a fraction of one
		// step, and Mathf.Lerp clamps it to 0..1. Example: 0.01 s past a 0.02 s step gives 0.5,
		// halfway between the last and current angles.
		float alpha = (Time.time - Time.fixedTime) / Time.fixedDeltaTime;
		float angle = Mathf.Lerp((float)GetLastRotation(), (float)GetRotation(), alpha);
		transform.rotation = Quaternion.Euler(0, 0, angle);
	}
}
