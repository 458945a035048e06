using System.Collections.Generic;

/// <summary>
/// Target selection. Filters return new lists and keep the input order; pickers return null for an
/// empty list and take the earliest unit on ties.
/// </summary>
public static class TargetFilters
{
	public static List<EnemyUnit> AreAlive(List<EnemyUnit> units)
	{
		return units.FindAll(u => u.m_isAlive);
	}

	public static List<EnemyUnit> NotInvulnerable(List<EnemyUnit> units)
	{
		return units.FindAll(u => !u.m_invulnerable);
	}

	public static List<EnemyUnit> CanHit(List<EnemyUnit> units, bool hitsGround, bool hitsFlying)
	{
		return units.FindAll(u => u.m_isFlying ? hitsFlying : hitsGround);
	}

	/// <summary>
	/// The enemy with the least distance left to travel (to the cake and back home).
	/// </summary>
	public static EnemyUnit TargetFarthestAdvanced(List<EnemyUnit> units)
	{
		EnemyUnit best = null;
		for (int i = 0; i < units.Count; i++)
		{
			if (best == null || units[i].m_distanceToGoal < best.m_distanceToGoal) best = units[i];
		}
		return best;
	}

	/// <summary>
	/// Farthest advanced first; equal distances keep their order.
	/// </summary>
	public static List<EnemyUnit> SortByFarthestAdvanced(List<EnemyUnit> units)
	{
		List<EnemyUnit> sorted = new List<EnemyUnit>();
		for (int i = 0; i < units.Count; i++)
		{
			int index = sorted.Count;
			while (index > 0 && sorted[index - 1].m_distanceToGoal > units[i].m_distanceToGoal) index--;
			sorted.Insert(index, units[i]);
		}
		return sorted;
	}

	/// <summary>
	/// Every enemy that shares the highest current HP.
	/// </summary>
	public static List<EnemyUnit> TargetHighestHP(List<EnemyUnit> units)
	{
		int highestHP = int.MinValue;
		for (int i = 0; i < units.Count; i++)
		{
			highestHP = System.Math.Max(highestHP, units[i].m_currentHP);
		}
		return units.FindAll(u => u.m_currentHP == highestHP);
	}

	/// <summary>
	/// The enemies carrying cake if there are any, otherwise all of them.
	/// </summary>
	public static List<EnemyUnit> PreferCreepsWithCake(List<EnemyUnit> units)
	{
		List<EnemyUnit> withCake = units.FindAll(u => u.m_cakeChunks.Count > 0);
		return withCake.Count > 0 ? withCake : new List<EnemyUnit>(units);
	}

	/// <summary>
	/// The units that do not have the buff yet, so it reaches as many as possible; all of them when
	/// every one already has it.
	/// </summary>
	public static List<T> TargetMaximizeBuffs<T>(List<T> units, string buffId) where T : Unit
	{
		List<T> withoutBuff = units.FindAll(u => u.GetBuff(buffId) == null);
		return withoutBuff.Count > 0 ? withoutBuff : new List<T>(units);
	}

	/// <summary>
	/// The structures not carrying the projectile marker (a projectile is already on its way to them).
	/// </summary>
	public static List<StructureUnit> NoMarker(List<StructureUnit> units, Buff marker)
	{
		return units.FindAll(u => !Buff.HasProjectileMarker(u, marker));
	}

	/// <summary>
	/// The living tower nearest to point, or null if there is none within maxRange (no limit when
	/// maxRange is null).
	/// </summary>
	public static StructureUnit ClosestTowerToPoint(List<StructureUnit> towers, FVector2 point, FixedPoint maxRange = null)
	{
		StructureUnit closest = null;
		FixedPoint closestSqrDistance = null;
		for (int i = 0; i < towers.Count; i++)
		{
			StructureUnit tower = towers[i];
			if (!tower.m_isAlive || !tower.m_towerComponent) continue;
			FixedPoint sqrDistance = FVector2.SqrDistance(point, tower.GetPosition());
			if (maxRange != null && sqrDistance > maxRange * maxRange) continue;
			if (closest == null || sqrDistance < closestSqrDistance)
			{
				closest = tower;
				closestSqrDistance = sqrDistance;
			}
		}
		return closest;
	}
}
