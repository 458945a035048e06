/*
 * Models an enemy that walks a precomputed waypoint route toward the cake, takes slices, and
 * carries them back along the ground route to its spawn point, where they are stolen. SetPath
 * builds the route lists and distances. Each step, Think ticks buffs, then runs EvaluateState
 * (pickup and waypoint advance) and UpdatePosition. Forward travel reads the list for the unit's
 * own pathing type, and the return trip always reads the ground list, both indexed by
 * m_pathCurrentDestinationIndex. Buffs in m_enemyBuffs feed the speed and incoming-damage
 * multipliers. The Estimate methods replay the same waypoint stepping on local copies to predict
 * positions without changing any state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//unit subclass that represents TM/K enemies

public enum EnemySpeedTiers
{
    /// <summary>
    /// SpeedFromTier maps each tier to a movement speed; antQueen has the highest value but the
    /// lowest speed.
    /// </summary>
    tier1Slowest = 0,
    tier2Slow = 1,
    tier3Medium = 2,
    tier4Fast = 3,
    tier5Fastest = 4,
    antQueen = 5
};

public class EnemyUnit : Unit
{
	/// <summary>
	/// Base speed source for UpdateCurrentSpeed, StrengthRating and SpeedValue.
	/// </summary>
	public EnemySpeedTiers m_speedTier = EnemySpeedTiers.tier3Medium;
	public PathingType m_pathingType;
	public bool m_picksUpCake = true;
	/// <summary>
	/// SpawnCakeChunkAndDamageCake fills carried slices up to this count, and EvaluateState stops
	/// picking up loose slices once it is reached.
	/// </summary>
	public int m_maxSlicesCarried = 1;
	/// <summary>
	/// Seconds PickUpCakeComplete waits before the unit turns around; UpdatePosition does nothing
	/// during that wait.
	/// </summary>
	public FixedPoint m_cakePickupDelay = 0.375f;
	public FixedPoint m_STRFactor = 1.0f;           // Used to adjust STR for enemies that are harder/easier to kill than the stats would indicate. Current used by display for Enemy Lookup & Created Swarm creation

	/// <summary>
	/// Set from the pathing type in InitializeProperties and cleared by PickUpCake, so a flyer
	/// carrying cake can pick up slices on its way back.
	/// </summary>
	public bool m_isFlying { get; protected set; }
	
	public Sprite m_creepIcon;					// Separate Icon for use in creep alamanc
	public CreepAlmanacData m_almanacPage;   //almanac page

	//this is in game units (tiles)
	public FixedPoint m_distanceToGoal { get; protected set; }
	/// <summary>
	/// Die bumps the player's kill count only when this is true and the game is not in endless
	/// mode.
	/// </summary>
	public bool m_countsTowardsEnemiesKilled = true;
	/// <summary>
	/// Grows in UpdatePosition; HeadBackToSpawn uses it as the remaining distance for
	/// non-grasshopper routes, and swarm children inherit it.
	/// </summary>
	protected FixedPoint m_distanceTraveled = 0.0f;
	/// <summary>
	/// Waypoint lists keyed by pathing type; SetPath always fills the ground entry (the return
	/// route) plus the entry for the unit's own type.
	/// </summary>
	protected Dictionary<PathingType, List<FVector2>> m_pathLists = new Dictionary<PathingType, List<FVector2>>();
	/// <summary>
	/// Per-type path lengths that SetPath builds from Manhattan distances between consecutive
	/// waypoints.
	/// </summary>
	protected Dictionary<PathingType, FixedPoint> m_pathDistances = new Dictionary<PathingType, FixedPoint>();
	/// <summary>
	/// Last valid index of the list currently being walked; HeadBackToSpawn may switch it to the
	/// ground list's last index.
	/// </summary>
	protected int m_pathListLength;
	/// <summary>
	/// Waypoint being approached; it rises while moving forward and falls on the way back, and
	/// dropping below 0 triggers StealCake.
	/// </summary>
	protected int m_pathCurrentDestinationIndex;
	protected FVector2 m_currentDestination;
	/// <summary>
	/// False after HeadBackToSpawn; it makes UpdateCurrentDestination read the ground list.
	/// </summary>
	protected bool m_movingForward = true;

	/// <summary>
	/// Spawned in Die at this unit's position, with each child continuing the parent's route
	/// progress.
	/// </summary>
	public SwarmPattern m_swarmToSpawnOnDeath;

	/// <summary>
	/// Each buff is ticked in Think, and their factors are multiplied into speed and incoming
	/// damage.
	/// </summary>
	public List<EnemyBuff> m_enemyBuffs = new List<EnemyBuff>();
	public EnemyBuff m_buffToApplyOnSpawn;

	public List<CakeChunkUnit> m_cakeChunks { get; protected set; }

	/// <summary>
	/// True from PickUpCake until PickUpCakeComplete; it freezes movement and blocks waypoint
	/// advancing and further pickups.
	/// </summary>
	protected bool m_pickingUpCake =false;
	/// <summary>
	/// Set when SetPath receives dynamic waypoints; it lets HeadBackToSpawn skip the spawn point's
	/// on-path check.
	/// </summary>
	private bool m_dynamicPath;
	public SpawnPoint m_spawnPoint { get; private set; }

	public AudioData m_spawnSound;

	/// <summary>
	/// Attach points for spice drops; SpawnSpice places the nth spice under the nth transform and
	/// stops when all are used.
	/// </summary>
	public List<Transform> m_spiceTransforms;
	/// <summary>
	/// Spice units parented to this unit; Deactivate reparents the live ones so they outlive it.
	/// </summary>
	public List<Unit> m_spiceSpawned { get; private set; }

	/// <summary>
	/// Tier speed times every buff's speed factor; UpdatePosition multiplies it by the fixed time
	/// step.
	/// </summary>
	public FixedPoint m_currentSpeed { get; protected set; }
	/// <summary>
	/// Product of all buffs' incoming damage multipliers, applied to positive damage in TakeDamage.
	/// </summary>
	public FixedPoint m_currentIncomingDamageMultiplier { get; protected set; }
	/// <summary>
	/// Product of buff speed factors alone, used as the animator speed unless locked.
	/// </summary>
	public FixedPoint m_currentSpeedFactor { get; protected set; }

	protected bool m_globalAnimSpeedFactorLocked = false; // Farm mini game will use this to help lock the animation speed to world speed while using the farm animation.

	/// <summary>
	/// For example tier4Fast gives 4.5. An unlisted value gives 0, which stops UpdatePosition from
	/// moving the unit and makes EstimateFuturePosition return the current position.
	/// </summary>
	public static FixedPoint SpeedFromTier(EnemySpeedTiers speedTier)
	{
		switch (speedTier)
		{
			case EnemySpeedTiers.tier1Slowest:
				return 2.0f;
			case EnemySpeedTiers.tier2Slow:
				return 2.5f;
			case EnemySpeedTiers.tier3Medium:
				return 3.0f;
			case EnemySpeedTiers.tier4Fast:
				return 4.5f;
			case EnemySpeedTiers.tier5Fastest:
				return 6.5f;
			case EnemySpeedTiers.antQueen:
				return .5f;
			default:
				return 0.0f;
		}
	}

	public override void Initialize(bool recalculatePaths = true)
	{
		base.Initialize(recalculatePaths);

		// Applies the spawn buff with this unit as both target and caster, then plays the spawn
		// sound if one is set.
		if(m_buffToApplyOnSpawn)
		{
			Buff.CreateBuff(m_buffToApplyOnSpawn, this, this);
		}

		if(m_spawnSound)
			AudioEngine.Play(m_spawnSound);
	}

	/// <summary>
	/// Clears per-life state so a reused unit starts with no cake, no spice, default multipliers
	/// and a forward heading.
	/// </summary>
	protected override void InitializeProperties()
	{
		base.InitializeProperties();

		m_distanceToGoal = 0.0f;
		m_distanceTraveled = 0.0f;
		m_cakeChunks = new List<CakeChunkUnit>();
		m_spawnPoint = null;
		m_currentIncomingDamageMultiplier = 1;
		m_currentSpeedFactor = 1;
		m_pathListLength = 0;
		m_pathCurrentDestinationIndex = 0;
		m_movingForward = true;
		m_pickingUpCake = false;
		m_dynamicPath = false;
		m_spiceSpawned = new List<Unit>();
		m_globalAnimSpeedFactorLocked = false;

		// Only the flyer pathing type counts as flying.
		if (m_pathingType == PathingType.flyer)
		{
			m_isFlying = true;
		}
		else
		{
			m_isFlying = false;
		}

		// Recomputes speed from the tier and the current buff list so the reset multipliers do not
		// persist.
		UpdateCurrentSpeed();
	}

	/// <summary>
	/// Buffs tick even while stunned or dead, but state and movement run only for a live, unstunned
	/// unit. EvaluateState runs before UpdatePosition so a waypoint reached last step is replaced
	/// before moving.
	/// </summary>
	public override void Think()
	{
		base.Think();

		for (int i = 0; i < m_enemyBuffs.Count; i++) {
			m_enemyBuffs[i].Think();
		}

		if (m_stunned) return;

		if (!m_isAlive) return;

		EvaluateState();

		UpdatePosition();
	}

	public override void TakeDamage(int amount, Unit caster, DamageType dmgType, bool ignoreInvulnerable = false)
	{
		// Only positive amounts are scaled and floored, for example 10 × 0.75 = 7.5 → 7. Zero or
		// negative amounts pass through unchanged.
		if (amount > 0)
		{
			amount = FixedPoint.FloorToInt((FixedPoint)amount * m_currentIncomingDamageMultiplier);
		}

		base.TakeDamage(amount, caster, dmgType, ignoreInvulnerable);
	}

	/// <summary>
	/// Order matters: slices are dropped first, the cake-death check comes next, then swarm
	/// children spawn, the kill count updates, and base.Die runs last.
	/// </summary>
	public override void Die() {
		UnitSystem unitSystem = UnitSystem.Get();

		// CrabApple units keep their slices instead of dropping them here.
		if (this is CrabApple == false) {
			DropCakeSlices();
		}

		// Cake death is triggered on the same game step as the final damage being taken instantaneously, which means 
		// the final slice may not have been detected as dropped on the cake at the start of the death process, but 
		// may be fully on the cake by the time the update takes place for the current game step. Do one more update 
		// early in this process, before the swarm item. Should prevent any case where a swarm item would spawn 
		// when the final cake slice is landing on the cake.

		bool cakeIsDead = (unitSystem.m_cakeUnit.m_currentHP == 0) && unitSystem.PositionIsInSameGridSquareAsRearmostCakeSlice(GetPosition());

		// Swarm point i is paired with creep i; each child spawns at the parent's position plus
		// that point's offset.
		if (m_swarmToSpawnOnDeath)
		{
			for (int i = 0; i < m_swarmToSpawnOnDeath.m_swarmPoints.Count; ++i)
			{
                EnemyUnit unit = m_swarmToSpawnOnDeath.m_creeps[i];
                FVector2 swarmOffset = m_swarmToSpawnOnDeath.m_swarmPoints[i].position;

                EnemyUnit newEnemy = unitSystem.SpawnUnit(unit, GetPosition(), true) as EnemyUnit;
                
                // SetPath resets position, index and distances, so the parent's progress is copied
                // over them afterwards.
                newEnemy.SetPath(m_spawnPoint, swarmOffset);
                newEnemy.m_distanceToGoal = m_distanceToGoal;
                newEnemy.m_distanceTraveled = m_distanceTraveled;
                newEnemy.m_pathCurrentDestinationIndex = m_pathCurrentDestinationIndex;
                newEnemy.m_movingForward = m_movingForward;
                // Repositions after SetPath, which had moved the child to the route start, then
                // syncs last position and transform.
                newEnemy.SetPosition(GetPosition() + swarmOffset);
                newEnemy.UpdateLastPosition();
                unitSystem.PushUnitPositionToTransform(newEnemy, newEnemy.GetPosition());

                // Children turn back when the cake has died at this spot. HeadBackToSpawn ignores
                // children already returning.
                if (m_pathCurrentDestinationIndex < m_pathListLength && cakeIsDead)
                {
                    newEnemy.HeadBackToSpawn();
                }

                // Re-reads the destination from the copied index and direction, replacing the one
                // SetPath chose from index 1.
                newEnemy.UpdateCurrentDestination();
			}
		}

		if(m_countsTowardsEnemiesKilled && !GameSystem.Get().m_endlessMode)
			PlayerProgress.IncrementEnemiesKilled();

		base.Die();
	}

	public override void Deactivate()
	{
		UnitSystem unitSystem = UnitSystem.Get();
		// Live spice is moved under UnitSystem, keeping its world position and taking this unit's
		// scale, so it stays in play after this unit goes away.
		for(int i = 0; i< m_spiceSpawned.Count; i++)
		{
			if(m_spiceSpawned[i] && m_spiceSpawned[i].m_isAlive)
			{
				m_spiceSpawned[i].transform.SetParent(unitSystem.transform, true);
				m_spiceSpawned[i].transform.localScale = this.transform.localScale;
			}
		}
		m_spiceSpawned.Clear();

		// Shows the first spice tutorial while spice is active and the player has not yet clicked
		// any.
		if (!PlayerProgress.HasClickedOnFirstSpice() && unitSystem.m_activeSpiceUnits.Count > 0)
		{
			UISystem.Get().m_resourcesPanel.ShowSpiceTutorial1();
		}

		base.Deactivate();
	}

	/// <summary>
	/// Resets grasshoppers and variants thereof to normal grasshopper when
	/// they are deactivated & reused, so they won't mess things up by staying
	/// in a non-grasshopper mode.
	/// </summary>
	public override void Reset()
	{
		base.Reset();

		if (m_pathingType == PathingType.dynamicGround)
		{
			m_pathingType = PathingType.ground;
		}
	}
	
	/// <summary>
	/// Moves at most speed × time step toward the destination, stopping exactly on it so
	/// EvaluateState's zero-distance check can fire. Both distance counters and carried slices
	/// follow the move.
	/// </summary>
	protected virtual void UpdatePosition()
	{
		if (m_pickingUpCake)
		{
			return;
		}

		FVector2 newPosition = FVector2.MoveTowardsClamped(GetPosition(), m_currentDestination, GameConstants.C_FIXED_TIME_STEP * m_currentSpeed);
		FixedPoint distanceMoved = FVector2.Distance(GetPosition(), newPosition);
		
		m_distanceTraveled += distanceMoved;
		m_distanceToGoal -= distanceMoved;

		//Set fractional position to game state
		SetPosition(newPosition);

		//Push the position of all the cake slices the unit is carrying
		UpdateCakePosition();
	}

    public void SpawnSpice()
    {
		// Stops once every attach point already holds a spice.
		if(m_spiceSpawned.Count >= m_spiceTransforms.Count)
			return;

        UnitSystem unitSystem = UnitSystem.Get();
        //Spawn the spice unit
        Unit newSpiceUnit = unitSystem.SpawnUnit(unitSystem.m_spiceDropPrefab, new FVector2(0,0));
        newSpiceUnit.gameObject.transform.SetParent(m_spiceTransforms[m_spiceSpawned.Count], false);
		Vector3 scale = m_spriteRenderer.gameObject.transform.localScale;
        // Uses the reciprocal of the sprite object's scale, for example 2 → 0.5; a zero component
        // is treated as 1 to avoid dividing by zero.
        newSpiceUnit.gameObject.transform.localScale = new Vector3(1.0f/(scale.x == 0 ? 1 : scale.x), 1.0f/(scale.y == 0 ? 1 : scale.y), 1.0f);
        m_spiceSpawned.Add(newSpiceUnit);
    }

	public virtual int StrengthRating()
	{
		// Tier speed × max HP × m_STRFactor, floored; for example tier3Medium (3.0) with 10 HP and
		// factor 1 gives 30. Buffs are not included.
		return FixedPoint.FloorToInt(SpeedFromTier(m_speedTier) * (FixedPoint)m_maxHP * m_STRFactor);
	}

	public virtual string SpeedValue()
	{
		// Formats the unbuffed tier speed with one decimal in the game's culture, for example
		// "4.5".
		return SpeedFromTier(m_speedTier).ToString("N1", GameStrings.m_cultureInfo);
	}

    public Sprite CreepIcon()
	{
		// Falls back to the current sprite when no almanac icon is set.
		if (m_creepIcon)
		{
			return m_creepIcon;
		}
		else
		{
			return m_spriteRenderer.sprite;
		}
	}

	/// <summary>
	/// The index must be valid in whichever list is read: the own-type list while moving forward,
	/// the ground list while returning. Facing snaps to the nearest cardinal direction toward the
	/// new destination.
	/// </summary>
	protected void UpdateCurrentDestination()
	{
		if (m_movingForward)
		{
			m_currentDestination = m_pathLists[m_pathingType][m_pathCurrentDestinationIndex];
		}
		else
		{
			// Move back towards spawn over ground ignoring traits.
			m_currentDestination = (m_pathLists[PathingType.ground])[m_pathCurrentDestinationIndex];
		}

		SetFacing(Util.ClosestCardinalDirectionFromAngle(Util.AngleBetweenPoints(GetPosition(), m_currentDestination)));
	}

	protected virtual void HeadBackToSpawn()
	{
		// Repeated calls do nothing once the unit is returning.
		if (m_movingForward == false)
		{
			return;
		}
		m_movingForward = false;

		bool skipDistanceToGoalFixer = false;
		// A CaterpillarButterfly in its butterfly state bypasses the on-path check below.
		if (this as CaterpillarButterfly != null)
		{
			skipDistanceToGoalFixer = ((this as CaterpillarButterfly).m_caterpillarState == CaterpillarButterflyState.butterfly);
		}
		
		// Returns with the direction already flipped but the index and destination unchanged when
		// the unit's tile is off its route and the path is not dynamic.
		if (!skipDistanceToGoalFixer && m_dynamicPath == false && m_spawnPoint.GridCoordIsOnPath(Grid.Get().GetGridCoordsFromWorldPosition(GetPosition()), m_pathingType) == false)
		{
			return;
        }

		//Distance to goal
		if (m_pathCurrentDestinationIndex <= m_pathListLength)
		{
			// These routes do not match the ground list, so the return index is found by walking
			// the ground tile path from its start to the current tile and counting waypoints
			// passed. Example: tiles [A,B,C], waypoints [A,C], current C gives index 1, then 0
			// after the decrement, and a distance of 2. If the tile is not found, the distance
			// stays 0.
			if (m_pathingType == PathingType.grasshopper || m_pathingType == PathingType.dynamicGround)
			{
				m_pathListLength = m_pathLists[PathingType.ground].Count - 1;
				GridCoords currentCoord = Grid.Get().GetGridCoordsFromWorldPosition(GetPosition());

				List<GridCoords> path = m_spawnPoint.GetPath(PathingType.ground).m_path;
				List<GridCoords> waypoints = m_spawnPoint.m_pathWaypoints[PathingType.ground];

				int newIndex = 0;
				int counter = 0;
				for (int i = 0; i < path.Count; i++)
				{
					if (path[i] == currentCoord)
					{
						counter = i;
						break;
					}
					if (path[i] == waypoints[newIndex])
					{
						newIndex++;
					}
				}

				m_pathCurrentDestinationIndex = newIndex;

				m_distanceToGoal = (FixedPoint)counter;
			}
			else
			{
				// Returning retraces the distance already covered.
				m_distanceToGoal = m_distanceTraveled;
			}
		}
		else if (m_pathingType != PathingType.ground)
		{
			//override any path beyond generic ground approach
			m_pathListLength = m_pathLists[PathingType.ground].Count - 1;
			// Flyers that finished their own list switch to the ground list, one past its end, so
			// the decrement below targets the last ground waypoint. For example, 6 ground points
			// give length 5, index 6, then 5.
			m_pathCurrentDestinationIndex = m_pathListLength + 1;
		}

		m_pathCurrentDestinationIndex -= 1;

		UpdateCurrentDestination();
	}

	/// <summary>
	/// Each missing slice costs the cake 1 HP; spawning stops once HP reaches 0. Example: max 3,
	/// carrying 1, cake at 1 HP gives one new slice. The sound plays regardless.
	/// </summary>
	protected virtual void SpawnCakeChunkAndDamageCake()
	{
		UnitSystem unitSystem = UnitSystem.Get();

		//spawn chunks
		for (int i = m_cakeChunks.Count; i < m_maxSlicesCarried; i++)
		{
			if (unitSystem.m_cakeUnit.m_currentHP > 0)
			{
				CakeChunkUnit newCakeChunkUnit = unitSystem.SpawnUnit(unitSystem.m_cakeChunkPrefab, GetPosition()).GetComponent<CakeChunkUnit>();
				PickUpCake(newCakeChunkUnit);

				unitSystem.m_cakeUnit.TakeDamage(1, this, DamageType.normal, false);
			}
		}

		AudioEngine.Play(unitSystem.m_pickUpCakeSound);
	}

	/// <summary>
	/// Attaching freezes the unit through m_pickingUpCake until the coroutine finishes.
	/// </summary>
	protected virtual void PickUpCake(CakeChunkUnit cUnit)
	{
		cUnit.SetCarrierUnit(this, NextCakeAttachPoint());
		m_cakeChunks.Add(cUnit);
		m_pickingUpCake = true;
		m_isFlying = false;
		StartCoroutine(PickUpCakeComplete());
	}

	/// <summary>
	/// WaitForSeconds runs on scaled Unity time, not the fixed game step; when it completes, the
	/// unit turns back toward spawn.
	/// </summary>
	protected virtual IEnumerator PickUpCakeComplete()
	{
		yield return new WaitForSeconds((float)m_cakePickupDelay);

		m_pickingUpCake = false;
		AnimationSystem.SetParamBool(m_animator, AnimParams.hasCake, true);
		HeadBackToSpawn();
	}

	public void UpdateCakePosition()
	{
		// Carried slices share the carrier's position.
		for (int i = 0; i < m_cakeChunks.Count; i++)
		{
			m_cakeChunks[i].SetPosition(GetPosition());
		}
	}

	protected void StealCake()
	{
		// Each carried slice is removed and reported to GameSystem separately, then the unit
		// removes itself.
		for (int i = 0; i < m_cakeChunks.Count; i++)
		{
			m_cakeChunks[i].Remove(false);

			GameSystem.Get().CakeStolen(this);
		}

		Remove(true);
	}

    /// <summary>
    /// Maximum random offset per axis, multiplied by the slice's index.
    /// </summary>
    private static float c_cakeSliceDropOffset = 0.125f;
	/// <summary>
	/// Slice 0 lands on the unit; slice i may be offset up to ±0.125·i per axis, for example ±0.25
	/// for i=2. It then calls the cake's AbsorbCakeSlicesWithinFootprint.
	/// </summary>
	public virtual void DropCakeSlices()
	{
        UnitSystem unitSystem = UnitSystem.Get();
		for (int i = 0; i < m_cakeChunks.Count; i++)
		{
            m_cakeChunks[i].m_spriteRenderer.enabled = true;//make the cake slice visible
            FVector2 cakeSlicePosition = GetPosition();
            FVector2 offset = new FVector2(UnityEngine.Random.Range(-c_cakeSliceDropOffset, c_cakeSliceDropOffset) * i, UnityEngine.Random.Range(-c_cakeSliceDropOffset, c_cakeSliceDropOffset) * i);
            GridCoords origCoord = Grid.Get().GetGridCoordsFromWorldPosition(cakeSlicePosition);
            GridCoords finalCoord = origCoord;

            //clamp the offset grid coord back to its' origin if its' off path.
            if (!m_spawnPoint.GridCoordIsOnPath(origCoord, PathingType.ground))
            {
                //Get nearest and exact tile to set unit to.
                GridCoords tempCoord = new GridCoords();
                // Orthogonal neighbours on the ground path; the one whose centre is closest wins,
                // and the original tile is kept if none qualify.
                List<GridCoords> closestCoords = new List<GridCoords>();

                tempCoord = origCoord + new GridCoords(0, 1);
                if (m_spawnPoint.GridCoordIsOnPath(tempCoord, PathingType.ground))
                {
                    closestCoords.Add(tempCoord);
                }
                tempCoord = origCoord + new GridCoords(0, -1);
                if (m_spawnPoint.GridCoordIsOnPath(tempCoord, PathingType.ground))
                {
                    closestCoords.Add(tempCoord);
                }
                tempCoord = origCoord + new GridCoords(-1, 0);
                if (m_spawnPoint.GridCoordIsOnPath(tempCoord, PathingType.ground))
                {
                    closestCoords.Add(tempCoord);
                }
                tempCoord = origCoord + new GridCoords(1, 0);
                if (m_spawnPoint.GridCoordIsOnPath(tempCoord, PathingType.ground))
                {
                    closestCoords.Add(tempCoord);
                }

                FixedPoint closestDist = FixedPoint.maxValue;
                for (int closestCount = 0; closestCount < closestCoords.Count; closestCount++)
                {
                    FixedPoint tempDist = FVector2.Distance(cakeSlicePosition, Grid.Get().WorldPositionForCenterOfGridBox(closestCoords[closestCount]));
                    if (tempDist < closestDist)
                    {
                        finalCoord = closestCoords[closestCount];
                        closestDist = tempDist;
                    }
                }

            }

            // The clamp keeps the slice inside finalCoord's tile, and 31/32 stops it short of the
            // next tile's edge.
            FVector2 adjustedPosition = FVector2.Clamp(cakeSlicePosition + offset, finalCoord, finalCoord + new FVector2(31.0f/32.0f, 31.0f/32.0f));
			m_cakeChunks[i].SetPosition(adjustedPosition);
			m_cakeChunks[i].transform.localEulerAngles = Vector3.zero;
            unitSystem.PushUnitPositionToTransform(m_cakeChunks[i], adjustedPosition);
			// Detaches the slice so UpdateCakePosition no longer moves it.
			m_cakeChunks[i].SetCarrierUnit(null);
		}

        //Check if we can absorb the slices back to cake - instead of waiting a while to absorb back at the start of a new wave
        unitSystem.m_cakeUnit.m_cakeComponent.AbsorbCakeSlicesWithinFootprint();

		// Empties the list so Die and later pickups see no carried slices.
		m_cakeChunks.Clear();
	}

	/// <summary>
	/// The ground list is always built because it is the return route. Remaining distance is twice
	/// the ground length for ground units, and ground plus own-type length otherwise. The unit
	/// starts on waypoint 0.
	/// </summary>
	public virtual void SetPath(SpawnPoint spawnPoint, FVector2 offset, List<GridCoords> dynamicPathWaypoints = null)
	{
		m_spawnPoint = spawnPoint;

		m_pathLists[PathingType.ground] = Util.ComputePathList(spawnPoint.m_pathWaypoints[PathingType.ground], offset);
		m_pathDistances[PathingType.ground] = 0;
		for (int i = 0; i < m_pathLists[PathingType.ground].Count - 1; i++)
		{
			// Each consecutive pair's Manhattan distance is passed to FastAdd on the ground entry,
			// which starts at 0.
			m_pathDistances[PathingType.ground].FastAdd(FVector2.FastManhattanDistance(m_pathLists[PathingType.ground][i], m_pathLists[PathingType.ground][i + 1]));
		}

		switch (m_pathingType)
		{
			case PathingType.ground:
				m_pathListLength = m_pathLists[PathingType.ground].Count - 1;
				m_distanceToGoal = m_pathDistances[PathingType.ground] * 2.0f;
				SetPosition(m_pathLists[PathingType.ground][0]);
				break;
			case PathingType.flyer:
				// Supplied waypoints replace the spawn point's and mark the path dynamic.
				if (dynamicPathWaypoints == null)
				{
					m_pathLists[PathingType.flyer] = Util.ComputePathList(spawnPoint.m_pathWaypoints[PathingType.flyer], offset);
				}
				else
				{
					m_pathLists[PathingType.flyer] = Util.ComputePathList(dynamicPathWaypoints, offset);
					m_dynamicPath = true;
				}
				m_pathDistances[PathingType.flyer] = 0;
				for (int i = 0; i < m_pathLists[PathingType.flyer].Count - 1; i++)
				{
					m_pathDistances[PathingType.flyer].FastAdd(FVector2.FastManhattanDistance(m_pathLists[PathingType.flyer][i], m_pathLists[PathingType.flyer][i + 1]));
				}

				m_pathListLength = m_pathLists[PathingType.flyer].Count - 1;
				m_distanceToGoal = m_pathDistances[PathingType.ground] + m_pathDistances[PathingType.flyer];
				SetPosition(m_pathLists[PathingType.flyer][0]);
				break;
			case PathingType.grasshopper:
				if (dynamicPathWaypoints == null)
				{
					m_pathLists[PathingType.grasshopper] = Util.ComputePathList(spawnPoint.m_pathWaypoints[PathingType.grasshopper], offset);
				}
				else
				{
					m_pathLists[PathingType.grasshopper] = Util.ComputePathList(dynamicPathWaypoints, offset);
					m_dynamicPath = true;
				}
				m_pathDistances[PathingType.grasshopper] = 0;
				for (int i = 0; i < m_pathLists[PathingType.grasshopper].Count - 1; i++)
				{
					m_pathDistances[PathingType.grasshopper].FastAdd(FVector2.FastManhattanDistance(m_pathLists[PathingType.grasshopper][i], m_pathLists[PathingType.grasshopper][i + 1]));
				}

				m_pathListLength = m_pathLists[PathingType.grasshopper].Count - 1;
				m_distanceToGoal = m_pathDistances[PathingType.ground] + m_pathDistances[PathingType.grasshopper];
				SetPosition(m_pathLists[PathingType.grasshopper][0]);
                break;
            case PathingType.dynamicGround:
				if (dynamicPathWaypoints == null)
				{
					// Logs the missing waypoints and still continues with them.
					print("ERROR EnemyUnit set to dynamic ground path, but not given dynamic path waypoints.");
				}
				m_pathLists[PathingType.dynamicGround] = Util.ComputePathList(dynamicPathWaypoints, offset);
				m_dynamicPath = true;
				m_pathDistances[PathingType.dynamicGround] = 0;
				for (int i = 0; i < m_pathLists[PathingType.dynamicGround].Count - 1; i++)
				{
					m_pathDistances[PathingType.dynamicGround].FastAdd(FVector2.FastManhattanDistance(m_pathLists[PathingType.dynamicGround][i], m_pathLists[PathingType.dynamicGround][i + 1]));
				}

				m_pathListLength = m_pathLists[PathingType.dynamicGround].Count - 1;
				m_distanceToGoal = m_pathDistances[PathingType.ground] + m_pathDistances[PathingType.dynamicGround];
				SetPosition(m_pathLists[PathingType.dynamicGround][0]);
				break;
		}

        // Records the start as the last position and pushes it to the transform so the view
        // matches the new position.
        UpdateLastPosition();
        UnitSystem.Get().PushUnitPositionToTransform(this, this.GetPosition());

		// Starts at index 1 because the unit already stands on waypoint 0.
		m_pathCurrentDestinationIndex = 1;
		UpdateCurrentDestination();
	}

	protected virtual void EvaluateState()
	{
		UnitSystem unitSystem = UnitSystem.Get();

		//evaluate grabbing cake
		if (m_picksUpCake && !m_pickingUpCake && m_cakeChunks.Count < m_maxSlicesCarried)
		{
			//disable for flyers moving forward
			if (m_isFlying == false || m_movingForward == false)
			{
				// Only a slice lying in the unit's own grid square can be picked up.
				CakeChunkUnit cUnit = unitSystem.CakeChunkInSameSquareAsPosition(GetPosition());
				if (cUnit)
				{
					PickUpCake(cUnit);
				}
			}
		}

		// Evaluate movement
		if (!m_pickingUpCake && FVector2.Distance(this.GetPosition(), m_currentDestination) == 0)
		{
			AdvanceToNextWaypoint();
		}
	}
	
	protected virtual void AdvanceToNextWaypoint()
	{
		UnitSystem unitSystem = UnitSystem.Get();

		// increment or decrement path list
		if (m_movingForward)
		{
			// Passing the last index, for example 5 → 6 with length 5, means the cake is reached:
			// take a bite if any HP remains, then turn around.
			m_pathCurrentDestinationIndex++;
			if (m_pathCurrentDestinationIndex > m_pathListLength)
			{
				// take bite from cake
				if (unitSystem.m_cakeUnit.m_currentHP > 0)
				{
					SpawnCakeChunkAndDamageCake();
				}
				HeadBackToSpawn();
			}
			else
			{
				UpdateCurrentDestination();
			}		
		}
		else
		{
			m_pathCurrentDestinationIndex--;
			// Going below index 0 means the unit has reached the spawn end of the ground list with
			// its cake.
			if (m_pathCurrentDestinationIndex < 0)
			{
				// steal cake			
				StealCake();			
			}
			else
			{
				UpdateCurrentDestination();
			}		
		}
		
	}

	/// <summary>
	/// Re-syncs after an external move. It snaps the position into currentSquare if needed,
	/// recomputes the remaining distance from the current index plus the ground return leg, and
	/// sets distance traveled to the full length minus that.
	/// </summary>
	public void UpdatePathingAfterForcedMove(GridCoords currentSquare)
	{
        if (Grid.Get().GetGridCoordsFromWorldPosition(GetPosition()) != currentSquare)
        {
            SetPosition(FVector2.Clamp(GetPosition(), currentSquare, currentSquare + new FVector2(31.0f/32.0f, 31.0f/32.0f)));
            UpdateLastPosition();
            UnitSystem.Get().PushUnitPositionToTransform(this, this.GetPosition());
            UpdateCakePosition();
        }
        List<FVector2> currentPath;
		if (m_movingForward)
		{
			currentPath = m_pathLists[m_pathingType];
		}
		else
		{
			currentPath = m_pathLists[PathingType.ground];
		}

		m_distanceToGoal = 0;
		if (m_movingForward)
		{
			for (int i = m_pathCurrentDestinationIndex; i < currentPath.Count - 1; i++)
			{
				m_distanceToGoal += FVector2.Distance(currentPath[i], currentPath[i + 1]);
			}
			m_distanceToGoal += m_pathDistances[PathingType.ground];
		}
		else
		{
			// Returning: segments from waypoint 0 up to the current index make up the rest of the
			// way back.
			for (int i = 0; i < m_pathCurrentDestinationIndex; i++)
			{
				m_distanceToGoal += FVector2.Distance(currentPath[i], currentPath[i + 1]);
			}
		}
		m_distanceToGoal += FVector2.Distance(GetPosition(), currentPath[m_pathCurrentDestinationIndex]);

        FixedPoint fullPathDist;
		if (m_pathingType != PathingType.ground)
		{
            fullPathDist = m_pathDistances[PathingType.ground] + m_pathDistances[m_pathingType];
		}
		else
        {
            // Ground units walk the ground route out and back.
            fullPathDist = m_pathDistances[PathingType.ground] * 2;
        }
        m_distanceTraveled = fullPathDist - m_distanceToGoal;
	}

	/// <summary>
	/// Simulates the route on local copies and returns ground waypoint 0 if the unit would reach
	/// spawn in time. Example: speed 3, time 1, a 2-tile segment takes 0.667, leaving 0.333 × 3 = 1
	/// tile along the next segment. Zero speed returns early, which avoids dividing by it.
	/// </summary>
	public virtual FVector2 EstimateFuturePosition(FixedPoint time)
	{
		// If we'll never arrive via distance, short-circuit without looping.
		if (m_currentSpeed == 0)
		{
			return GetPosition();
		}

        // grasshoppers currently can't estimate near or beyond 12th tile:
        if (m_pathingType == PathingType.dynamicGround)
        {
            return GetPosition();
        }

		FVector2 result;

		// This implementation somewhat replicates the move-time loop in
		// UpdatePosition() above in terms of what it does, but computed
		// backwards in time.

		FixedPoint moveTimeRemaining = time;

		FVector2 myPosition = GetPosition();
		FVector2 myDestination = m_currentDestination;

		int myWaypointIndex = m_pathCurrentDestinationIndex;
		int myPathListLength = m_pathListLength;
		bool isMovingForward = m_movingForward;

		while(true)
		{
			FixedPoint moveTimeForCurrentSegment = FVector2.Distance(myPosition, myDestination) / m_currentSpeed;
			if (moveTimeForCurrentSegment >= moveTimeRemaining)
			{
				break;
			}

			myPosition = myDestination;

			if (isMovingForward)
			{
				myWaypointIndex++;
			}
			else
			{
				myWaypointIndex--;
			}

			// Mirrors the turnaround: a flyer switches to the ground list at its last waypoint,
			// and other types step back one index on the same list.
			if (myWaypointIndex > myPathListLength)
			{
				isMovingForward = false;

				if(m_pathingType == PathingType.flyer)
				{
                    myPathListLength = m_pathLists[PathingType.ground].Count - 1;
                    myWaypointIndex = myPathListLength + 1;
                }
				
                --myWaypointIndex;
			}
			else if (myWaypointIndex < 0)
			{
				return m_pathLists[PathingType.ground][0];
			}

            if (m_pathingType == PathingType.flyer && isMovingForward)
            {
                myDestination = m_pathLists[PathingType.flyer][myWaypointIndex];
            }
            else
            {
                myDestination = m_pathLists[PathingType.ground][myWaypointIndex];
            }

            moveTimeRemaining -= moveTimeForCurrentSegment;
		}

		// Spends the leftover time on the segment that did not finish.
		result = FVector2.MoveTowardsClamped(myPosition, myDestination, moveTimeRemaining * m_currentSpeed);
		return result;
	}

	/// <summary>
	/// Same stepping as EstimateFuturePosition, but consuming distance, so speed is not needed and
	/// dynamicGround is not short-circuited.
	/// </summary>
	public FVector2 EstimateFuturePositionUsingDistance(FixedPoint distance)
	{
		// This implementation is copied from the above EstimateFuturePosition() method with the time variables
		// replaced by distance variables.

		FVector2 result;

		FixedPoint moveDistanceRemaining = distance;

		FVector2 myPosition = GetPosition();
		FVector2 myDestination = m_currentDestination;

		int myWaypointIndex = m_pathCurrentDestinationIndex;
		int myPathListLength = m_pathListLength;
		bool isMovingForward = m_movingForward;

		while(true)
		{
			FixedPoint moveDistanceForCurrentSegment = FVector2.Distance(myPosition, myDestination);
			if (moveDistanceForCurrentSegment >= moveDistanceRemaining)
			{
				break;
			}

			myPosition = myDestination;

			if (isMovingForward)
			{
				myWaypointIndex++;
			}
			else
			{
				myWaypointIndex--;
			}

			if (myWaypointIndex > myPathListLength)
			{
				isMovingForward = false;

				if(m_pathingType == PathingType.flyer)
				{
					myPathListLength = m_pathLists[PathingType.ground].Count - 1;
					myWaypointIndex = myPathListLength + 1;
				}

				--myWaypointIndex;
			}
			else if (myWaypointIndex < 0)
			{
				return m_pathLists[PathingType.ground][0];
			}

			if (m_pathingType == PathingType.flyer && isMovingForward)
			{
				myDestination = m_pathLists[PathingType.flyer][myWaypointIndex];
			}
			else
			{
				myDestination = m_pathLists[PathingType.ground][myWaypointIndex];
			}

			moveDistanceRemaining -= moveDistanceForCurrentSegment;
		}

		result = FVector2.MoveTowardsClamped(myPosition, myDestination, moveDistanceRemaining);
		return result;
	}

	/// <summary>
	/// Walks backward along the route the unit came by. It returns the position, the direction of
	/// travel at that point, and the destination index the unit would have had there.
	/// </summary>
	public PreviousPositionData EstimatePreviousPositionUsingDistance(FixedPoint distance)
	{
		FVector2 result;
		
		FixedPoint moveDistanceRemaining = distance;

		FVector2 previousPosition = GetPosition();
        int myPathListLength = m_pathListLength;
		bool isMovingForward = m_movingForward;
		FVector2 previousDestination;
		int previousWaypointIndex;

		if (isMovingForward)
		{
			previousWaypointIndex = m_pathCurrentDestinationIndex - 1;

			// Clamps at the first waypoint for a unit that has not yet left waypoint 0.
			if (previousWaypointIndex < 0)
			{
				previousWaypointIndex = 0;
			}

			if (m_pathingType == PathingType.flyer && isMovingForward)
			{
				previousDestination = m_pathLists[PathingType.flyer][previousWaypointIndex];
			}
			else
			{
				previousDestination = m_pathLists[PathingType.ground][previousWaypointIndex];
			}
		}
		else
		{
			previousWaypointIndex = m_pathCurrentDestinationIndex + 1;

			// Just after turning back, the previous point lies on the forward leg, the last
			// waypoint of the unit's own list for flyers.
			if (previousWaypointIndex > myPathListLength)
			{
				isMovingForward = true;

				if(m_pathingType == PathingType.flyer)
				{
					myPathListLength = m_pathLists[PathingType.flyer].Count - 1;
				}

				previousWaypointIndex = myPathListLength;
			}

			if (m_pathingType == PathingType.flyer && isMovingForward)
			{
				previousDestination = m_pathLists[PathingType.flyer][previousWaypointIndex];
			}
			else
			{
				previousDestination = m_pathLists[PathingType.ground][previousWaypointIndex];
			}
		}

		while(true)
		{
			FixedPoint moveDistanceForCurrentSegment = FVector2.Distance(previousPosition, previousDestination);
			if (moveDistanceForCurrentSegment >= moveDistanceRemaining)
			{
				result = FVector2.MoveTowardsClamped(previousPosition, previousDestination, moveDistanceRemaining);
				break;
			}

			if (isMovingForward)
			{
				--previousWaypointIndex;
			}
			else
			{
				++previousWaypointIndex;
			}

			if(previousWaypointIndex > myPathListLength)
			{
				isMovingForward = true;
				
				if(m_pathingType == PathingType.flyer)
				{
					myPathListLength = m_pathLists[PathingType.flyer].Count - 1;
				}
				
				previousWaypointIndex = myPathListLength;		
			}			
			else if(previousWaypointIndex < 0)
			{
				// Sitting on the route start, nudge 1/16 tile toward ground waypoint 1 before the
				// final move.
				if(moveDistanceForCurrentSegment == 0)
				{
					previousPosition = FVector2.MoveTowards(previousPosition, m_pathLists[PathingType.ground][1], 1f/16f);
				}
				previousWaypointIndex = 0;
				result = FVector2.MoveTowards(previousPosition,previousDestination,moveDistanceRemaining);
				break;
			}

			previousPosition = previousDestination;

			if (m_pathingType == PathingType.flyer && isMovingForward)
			{
				previousDestination = m_pathLists[PathingType.flyer][previousWaypointIndex];
			}
			else
			{
				previousDestination = m_pathLists[PathingType.ground][previousWaypointIndex];
			}

			moveDistanceRemaining -= moveDistanceForCurrentSegment;
		}

		PreviousPositionData previousPositionData = new PreviousPositionData();
		previousPositionData.position = result;
		previousPositionData.movingForward = isMovingForward;
		
		// A forward-moving unit heads to the next index and a returning one to the previous one,
		// for example previous waypoint 2 forward gives index 3.
		if (isMovingForward)
		{
			previousPositionData.destinationIndex = previousWaypointIndex + 1;
		}
		else
		{
			previousPositionData.destinationIndex = previousWaypointIndex - 1;
		}

		return previousPositionData;
	}

	/// <summary>
	/// Example: tier3Medium 3.0 with buffs 0.5 and 0.8 gives speed 1.2 and factor 0.4. The animator
	/// gets that factor, or 1 while locked.
	/// </summary>
	public virtual void UpdateCurrentSpeed()
	{
		m_currentSpeed = SpeedFromTier(m_speedTier);
		m_currentSpeedFactor = (FixedPoint)1;
		for (int i = 0; i < m_enemyBuffs.Count; i++)
		{
			m_currentSpeed *= m_enemyBuffs[i].m_speedFactor;
			m_currentSpeedFactor *= m_enemyBuffs[i].m_speedFactor;
		}

		if(!m_globalAnimSpeedFactorLocked)
			AnimationSystem.SetGlobalAnimSpeedFactor(m_animator, (float)m_currentSpeedFactor);
		else
			AnimationSystem.SetGlobalAnimSpeedFactor(m_animator, 1f);
	}

	public void UpdateCurrentIncomingDamageMultiplier()
	{
		// Product of all buffs, for example 1.5 × 2 = 3; with no buffs it is 1.
		m_currentIncomingDamageMultiplier = 1.0f;
		for (int i = 0; i < m_enemyBuffs.Count; i++)
		{
			m_currentIncomingDamageMultiplier *= m_enemyBuffs[i].m_incomingDamageMultiplier;
		}
	}

	/// <summary>
	/// Recomputes speed so the animator picks up the lock change at once.
	/// </summary>
	public void SetGlobalAnimSpeedFactorLocked(bool locked)
	{
		m_globalAnimSpeedFactorLocked = locked;

		// Recalc speed stuff:
		UpdateCurrentSpeed();
	}

	public EnemyBuff GetEnemyBuff(string id)
	{
		// Linear search that returns the first buff with a matching id, or null.
		for(int i = 0; i<m_enemyBuffs.Count; i++)
		{
			if(m_enemyBuffs[i].m_id == id)
				return m_enemyBuffs[i];
		}
		return null;
	}
}
