/*
 * Apply registers the buff in its host structure's m_structureBuffs list before it recomputes, so
 * the new buff is counted. Remove takes it out of that list before it recomputes, so it no longer
 * counts. Tower stats are refreshed through the tower's Update calls, and only for the stats this
 * buff changes. Ability stats are summed here over the whole list and pushed to the ability each
 * time.
 */
using UnityEngine;

/// <summary>
/// Buff on a structure that changes its tower's and its ability's stats. Multipliers stack by
/// product, bonuses by sum, and for replacements the first buff that has one wins.
/// </summary>
public class StructureBuff : Buff
{
	public FixedPoint m_damageMultiplier = (FixedPoint)1;
	public FixedPoint m_attacksPerSecondMultiplier = (FixedPoint)1;
	public FixedPoint m_rangeMultiplier = (FixedPoint)1;
	public FixedPoint m_splashRadiusBonus = (FixedPoint)0;
	public int m_numberProjectilesLaunchedBonus = 0;
	public int m_bounceCountBonus = 0;
	public bool m_enableSplitShot = false;
	public int m_splitShotFrequency = 0;
	public bool m_abilDamageOverride = false;
	public Buff m_impactBuffReplacement;
	public VisualFX m_impactFXReplacement;
	public ProjectileUnit m_projectileOverride;

	public FixedPoint m_abilityRangeMultiplier = (FixedPoint)1;
	public FixedPoint m_abilityCooldownReduction = (FixedPoint)0;
	public int m_abilityDamageBonus = 0;
	public FixedPoint m_abilitySplashRadiusBonus = (FixedPoint)0;
	public int m_abilityPercentCurrentHPDamageBonus = 0;
	public int m_abilityPercentMaxHPDamageBonus = 0;
	public int m_abilityMissileCountBonus = 0;
	public FixedPoint m_abilityLineTargetingWidthBonus = (FixedPoint)0;
	public ProjectileUnit m_abilityProjectileOverride;
	public Buff m_abilityBuffOverride;

	private StructureUnit m_hostStructure;

	public override void Apply()
	{
		base.Apply();

		// Stops here when base.Apply merged this into an existing buff of the same id.
		if (!m_isActive)
			return;

		// Null when the host is not a structure; base.Remove then undoes base.Apply, and the buff
		// never enters any list.
		m_hostStructure = m_hostUnit as StructureUnit;
		if (!m_hostStructure)
		{
			base.Remove();
			return;
		}

		// Added before the recompute so the loop over m_structureBuffs below includes this buff.
		m_hostStructure.m_structureBuffs.Add(this);
		UpdateStructureHost();
	}

	public override void Remove()
	{
		if (m_hostStructure)
		{
			// Taken out first so the recompute no longer counts this buff.
			m_hostStructure.m_structureBuffs.Remove(this);
			UpdateStructureHost();
		}

		base.Remove();
	}

	private void UpdateStructureHost()
	{
		Tower tower = m_hostStructure.m_towerComponent;
		if (tower)
		{
			// A stat this buff leaves at its neutral value (multiplier 1, bonus 0, no replacement)
			// is not recomputed.
			if (m_attacksPerSecondMultiplier != (FixedPoint)1)
				tower.UpdateAttacksPerSecond();
			if (m_abilDamageOverride)
				tower.UpdateAbilDamageOverride();
			if (m_damageMultiplier != (FixedPoint)1)
				tower.UpdateDamage();
			if (m_impactBuffReplacement)
				tower.UpdateImpactBuff();
			if (m_rangeMultiplier != (FixedPoint)1)
				tower.UpdateRange();
			if (m_splashRadiusBonus != (FixedPoint)0)
				tower.UpdateSplashRadius();
			if (m_impactFXReplacement)
				tower.UpdateImpactFX();
			if (m_enableSplitShot)
				tower.UpdateSplitShot();
			if (m_projectileOverride)
				tower.UpdateProjectile();
			if (m_numberProjectilesLaunchedBonus != 0)
				tower.UpdateNumberProjectilesLaunched();
			if (m_bounceCountBonus != 0)
				tower.UpdateBounceCount();
		}

		AbilCommand abil = m_hostStructure.m_abil;
		if (!abil)
			return;

		// Totals start neutral. When the last buff has been removed the ability gets zeros and
		// nulls, which clears what earlier buffs gave it. Example: two buffs with cooldown
		// reduction 0.1 and 0.2 give cdr 0.3.
		FixedPoint cdr = (FixedPoint)0;
		FixedPoint splash = (FixedPoint)0;
		FixedPoint width = (FixedPoint)0;
		int damage = 0;
		int percentCurrentHP = 0;
		int percentMaxHP = 0;
		int missiles = 0;
		ProjectileUnit projectile = null;
		Buff buff = null;

		for (int i = 0; i < m_hostStructure.m_structureBuffs.Count; i++)
		{
			StructureBuff b = m_hostStructure.m_structureBuffs[i];
			cdr += b.m_abilityCooldownReduction;
			splash += b.m_abilitySplashRadiusBonus;
			width += b.m_abilityLineTargetingWidthBonus;
			damage += b.m_abilityDamageBonus;
			percentCurrentHP += b.m_abilityPercentCurrentHPDamageBonus;
			percentMaxHP += b.m_abilityPercentMaxHPDamageBonus;
			missiles += b.m_abilityMissileCountBonus;
			// The first override in list order wins. Add appends, so that is the earliest buff
			// still applied.
			if (!projectile && b.m_abilityProjectileOverride)
				projectile = b.m_abilityProjectileOverride;
			if (!buff && b.m_abilityBuffOverride)
				buff = b.m_abilityBuffOverride;
		}

		abil.UpdateCDR(cdr);
		abil.UpdateProjectileSplashRadius(splash);
		abil.UpdateLineTargetingWidth(width);
		abil.UpdateProjectileDamage(damage);
		abil.UpdatePercentCurrentHPDamage(percentCurrentHP);
		abil.UpdatePercentMaxHPDamage(percentMaxHP);
		abil.UpdateNumberOfMissiles(missiles);
		abil.UpdateProjectile(projectile);
		abil.UpdateBuff(buff);
		abil.UpdateRange();
	}
}
