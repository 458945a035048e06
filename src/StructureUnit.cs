using System.Collections.Generic;
using UnityEngine;

public enum StructureStates { planned, underConstruction, active, workerAssigned, upgrading, underDeconstruction }

/// <summary>
/// One upgrade a structure can take: a component on the structure's prefab, found by id when a
/// save is loaded. Its buff holds the stat changes.
/// </summary>
public class UpgradeData : MonoBehaviour
{
	public string m_id = "";
	public Resources m_cost = new Resources();
	public StructureBuff m_buff;
}

/// <summary>
/// Anything placed on the grid. A placed structure is under construction until nightfall completes its build;
/// upgrades, harvests, chops and sales likewise complete at nightfall or are cancelled by day.
/// </summary>
public class StructureUnit : Unit
{
	public GridCoords m_gridPosition;
	public GridCoords m_footprint = new GridCoords(1, 1);
	public bool m_blocksPathing;
	public Resources m_buildCost = new Resources();
	public TowerAlmanacData m_almanacPage;
	public string m_hotkey = "";
	public AudioData m_placementSound;
	public AudioData m_placementUndoSound;
	public Transform m_workerAttachPoint;
	public bool m_abilityEnabled = true;
	public FixedPoint m_coverage = (FixedPoint)0;

	public StructureUnit m_unitMountedOnThisStructure;
	public StructureUnit m_structureThisUnitIsAttachedTo;
	public List<StructureUnit> m_rollingPinsAttachedToThisStructure { get; private set; } = new List<StructureUnit>();
	public List<StructureBuff> m_structureBuffs { get; private set; } = new List<StructureBuff>();
	public List<UpgradeData> m_upgrades { get; private set; } = new List<UpgradeData>();

	public StructureStates m_state { get; private set; }
	public UpgradeData m_currentUpgrade { get; private set; }
	public bool m_castingAbility { get; private set; }

	public int m_damageDealt { get; private set; }
	public int m_abilDamageDealt { get; private set; }
	public int m_damageDealtThisNight { get; private set; }
	public int m_totalTargetsHit { get; private set; }
	public int m_abilTargetsHit { get; private set; }
	public int m_timesFired { get; private set; }
	public int m_nightsActive { get; private set; }

	private WorkerUnit m_worker;
	private StructureUnit m_mountStructure;
	private StructureUI m_structureUI;
	private bool m_componentsFound;
	private Tower m_tower;
	private Cake m_cake;
	private Harvestable m_harvestable;
	private AbilCommand m_ability;

	// Looked up on first use, so they also answer on prefabs, which never wake.
	public Tower m_towerComponent { get { FindComponents(); return m_tower; } }
	public Cake m_cakeComponent { get { FindComponents(); return m_cake; } }
	public Harvestable m_harvestableComponent { get { FindComponents(); return m_harvestable; } }
	public AbilCommand m_abil { get { FindComponents(); return m_ability; } }

	/// <summary>
	/// Null once the worker has been removed or has moved on to another structure.
	/// </summary>
	public WorkerUnit m_workerAssigned
	{
		get { return (m_worker && m_worker.m_isAlive && m_worker.m_structureAssignment == this) ? m_worker : null; }
	}

	/// <summary>
	/// What a sale refunds: the build cost plus every upgrade bought, in gold.
	/// </summary>
	public int m_totalGoldInvestment
	{
		get
		{
			int gold = m_buildCost.gold;
			for (int i = 0; i < m_upgrades.Count; i++)
				gold += m_upgrades[i].m_cost.gold;
			return gold;
		}
	}

	private void FindComponents()
	{
		if (m_componentsFound)
			return;

		m_tower = GetComponentInChildren<Tower>(true);
		m_cake = GetComponent<Cake>();
		m_harvestable = GetComponent<Harvestable>();
		m_ability = GetComponent<AbilCommand>();
		m_componentsFound = true;
	}

	protected override void InitializeProperties()
	{
		base.InitializeProperties();
		m_state = StructureStates.active;
		m_castingAbility = false;
	}

	public override void Initialize(bool recalculatePaths = true)
	{
		base.Initialize(recalculatePaths);

		Grid grid = Grid.Get();
		m_gridPosition = grid.CalculateOriginGridCoords(GetPosition(), m_footprint);

		// Looked up before this structure joins the grid, so the mount found is the one beneath.
		if (m_placementMode == PlacementMode.onTowerMount)
		{
			m_mountStructure = grid.GetTowerMountUnit(m_gridPosition);
			if (m_mountStructure)
				m_mountStructure.m_unitMountedOnThisStructure = this;
		}

		// The cake is known before paths are recalculated, so they lead to it.
		if (m_cakeComponent)
			UnitSystem.Get().CakeSpawned(this);

		grid.AddGridOccupyingUnit(this, recalculatePaths);

		m_structureUI = GetComponentInChildren<StructureUI>(true);
		if (m_structureUI)
			m_structureUI.SetStructureUnit(this);
		UpdateStructureUI();
	}

	public void TransitionToState(StructureStates state)
	{
		switch (state)
		{
			case StructureStates.active:
				// Any upgrade in progress is finished.
				m_currentUpgrade = null;
				break;
			case StructureStates.underDeconstruction:
				// A structure being sold frees its cells and its mount at once; CancelWork restores
				// both.
				Grid.Get().ClearGridOccupyingUnit(this, true);
				if (m_mountStructure && m_mountStructure.m_unitMountedOnThisStructure == this)
					m_mountStructure.m_unitMountedOnThisStructure = null;
				break;
		}

		m_state = state;
	}

	public void SetAssignedWorker(WorkerUnit worker)
	{
		m_worker = worker;
	}

	/// <summary>
	/// Applies the upgrade now and marks it as the one being built today. The caller pays and sends
	/// the worker.
	/// </summary>
	public void StartUpgrade(UpgradeData upgrade)
	{
		ApplyUpgrade(upgrade);
		m_currentUpgrade = upgrade;
		TransitionToState(StructureStates.upgrading);
	}

	public void RemoveCurrentUpgrade()
	{
		if (!m_currentUpgrade)
			return;

		Buff.RemoveBuff(m_currentUpgrade.m_buff, this);
		m_upgrades.Remove(m_currentUpgrade);
		TransitionToState(StructureStates.active);
	}

	public void ApplyUpgradeDuringLoadState(string upgradeId)
	{
		UpgradeData[] upgrades = GetComponentsInChildren<UpgradeData>(true);
		for (int i = 0; i < upgrades.Length; i++)
		{
			if (upgrades[i].m_id == upgradeId)
			{
				ApplyUpgrade(upgrades[i]);
				return;
			}
		}

		print("ERROR " + name + " has no upgrade " + upgradeId);
	}

	/// <summary>
	/// The upgrade in progress is the last one saved; the caller spawns its worker.
	/// </summary>
	public void AssignUpgradeWorkerDuringLoadState()
	{
		if (m_upgrades.Count == 0)
			return;

		m_currentUpgrade = m_upgrades[m_upgrades.Count - 1];
		TransitionToState(StructureStates.upgrading);
	}

	private void ApplyUpgrade(UpgradeData upgrade)
	{
		m_upgrades.Add(upgrade);
		if (upgrade.m_buff)
			Buff.CreateBuff(upgrade.m_buff, this, this);
	}

	public FixedPoint InnerRadius()
	{
		return (FixedPoint)m_footprint.x / (FixedPoint)2;
	}

	public bool GridCoordIsOnFootprint(GridCoords coords)
	{
		return coords.x >= m_gridPosition.x && coords.x < m_gridPosition.x + m_footprint.x
			&& coords.y >= m_gridPosition.y && coords.y < m_gridPosition.y + m_footprint.y;
	}

	public override void Think()
	{
		base.Think();

		// Unit.Think skips structure buffs. Walking backwards lets expired ones remove themselves.
		for (int i = m_structureBuffs.Count - 1; i >= 0; i--)
			m_structureBuffs[i].Think();

		if (m_towerComponent && m_state == StructureStates.active)
			m_towerComponent.Think();

		if (m_abil)
			m_abil.Think();
	}

	public override void FrameUpdate()
	{
		base.FrameUpdate();

		if (m_towerComponent)
			m_towerComponent.FrameUpdate();

		if (m_structureUI)
			m_structureUI.FrameUpdate();
	}

	public override void TransitionToDay()
	{
		base.TransitionToDay();

		if (m_abil)
			m_abil.TransitionToDay();

		UpdateStructureUI();
	}

	public override void TransitionToNight()
	{
		base.TransitionToNight();

		// Day work left without a worker (the cake's build, for one) also completes at nightfall.
		if (m_state == StructureStates.underDeconstruction)
		{
			Remove();
			return;
		}

		if (m_state == StructureStates.underConstruction || m_state == StructureStates.upgrading)
			TransitionToState(StructureStates.active);

		if (m_state == StructureStates.active)
			m_nightsActive++;

		m_damageDealtThisNight = 0;

		if (m_towerComponent)
			m_towerComponent.TransitionToNight();

		if (m_abil)
			m_abil.TransitionToNight();

		UpdateStructureUI();
	}

	public override void TakeDamage(int amount, Unit caster, DamageType dmgType, bool ignoreInvulnerable = false)
	{
		if (m_cakeComponent && amount > 0 && GameSystem.Get().m_debugSettings.m_cakeInvulnerable)
			return;

		int previousHP = m_currentHP;
		base.TakeDamage(amount, caster, dmgType, ignoreInvulnerable);

		if (m_cakeComponent && caster && m_currentHP < previousHP)
			GameSystem.Get().CakeTouched(caster);
	}

	protected override void UpdateHP()
	{
		if (!m_cakeComponent)
		{
			base.UpdateHP();
			return;
		}

		// The cake stays in play at 0 HP: dropped slices can still be brought back to it.
		if (m_HPBar)
			m_HPBar.SetCurrentValue(m_currentHP);

		m_cakeComponent.SetUntouchedSlices(Mathf.Min(m_cakeComponent.m_untouchedSlices, m_currentHP));
		m_cakeComponent.UpdateSprite();
	}

	public override void Remove(bool immediate = false)
	{
		if (m_mountStructure && m_mountStructure.m_unitMountedOnThisStructure == this)
			m_mountStructure.m_unitMountedOnThisStructure = null;

		if (m_structureThisUnitIsAttachedTo)
			m_structureThisUnitIsAttachedTo.m_rollingPinsAttachedToThisStructure.Remove(this);

		base.Remove(immediate);
	}

	public override void OnClick()
	{
		base.OnClick();
		UnitSelection.Get().SelectUnit(this);
	}

	public void AddDamageDealt(int amount, DamageType type)
	{
		m_damageDealt += amount;
		m_damageDealtThisNight += amount;
		m_totalTargetsHit++;

		if (type == DamageType.ability)
		{
			m_abilDamageDealt += amount;
			m_abilTargetsHit++;
		}
	}

	public void LogStructureFired()
	{
		m_timesFired++;
	}

	public void ResetDebugData()
	{
		m_damageDealt = 0;
		m_abilDamageDealt = 0;
		m_damageDealtThisNight = 0;
		m_totalTargetsHit = 0;
		m_abilTargetsHit = 0;
		m_timesFired = 0;
		m_nightsActive = 0;
	}

	public void SetCastingAbility(bool casting)
	{
		m_castingAbility = casting;
	}

	public void UpdateStructureUI()
	{
		if (m_structureUI)
			m_structureUI.UpdateUI();
	}

	public void UpdateStructureUIAbilityReadyState()
	{
		if (m_structureUI)
			m_structureUI.UpdateAbilityReadyState();
	}

	public void FlashNoTargetIcon()
	{
		if (m_structureUI)
			m_structureUI.FlashNoTargetIcon();
	}

	public void FlashCooldownIcon()
	{
		if (m_structureUI)
			m_structureUI.FlashCooldownIcon();
	}

	public void FlashNoWorkerIcon()
	{
		if (m_structureUI)
			m_structureUI.FlashNoWorkerIcon();
	}
}
