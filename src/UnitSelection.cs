using UnityEngine;

/// <summary>
/// The selected structure. Selection shows its tower's range; by day it opens the radial menu on
/// it, by night each selection casts its ability. On desktop the selection follows the pointer,
/// so it holds while the pointer is on the open radial menu; ForceDeselect always clears it.
/// </summary>
public class UnitSelection : MonoBehaviour
{
	public StructureUnit m_selectedUnit { get; private set; }

	private static UnitSelection m_instance;

	public static UnitSelection Get() => m_instance;

	private void Awake()
	{
		m_instance = this;
	}

	public void SelectUnit(StructureUnit unit)
	{
		GameSystem gameSystem = GameSystem.Get();
		if (unit && (!unit.m_selectable || !unit.m_isAlive || !gameSystem.m_unitSelectionEnabled))
			unit = null;

		RadialMenu radialMenu = RadialMenu.Get();
		if (unit != m_selectedUnit)
		{
			if (GameSystem.GetPlatformType() == PlatformType.desktop && radialMenu && radialMenu.IsPointerOver())
				return;

			ForceDeselect();
			if (!unit)
				return;

			m_selectedUnit = unit;
			unit.SetSelected(true);
			ShowRangeIndicator(unit, true);
			if (gameSystem.m_isDay && radialMenu)
				radialMenu.Open(unit);
		}

		if (unit && !gameSystem.m_isDay)
			StartAbility(unit);
	}

	public void ForceDeselect()
	{
		if (m_selectedUnit)
		{
			m_selectedUnit.SetSelected(false);
			ShowRangeIndicator(m_selectedUnit, false);
		}
		m_selectedUnit = null;

		RadialMenu radialMenu = RadialMenu.Get();
		if (radialMenu)
			radialMenu.SetVisible(false);
	}

	/// <summary>
	/// A wall passes to the tower mounted on it, as the night hover in UISystem does.
	/// </summary>
	private StructureUnit TowerOf(StructureUnit unit)
	{
		if (!unit.m_towerComponent && unit.m_unitMountedOnThisStructure)
			return unit.m_unitMountedOnThisStructure;
		return unit;
	}

	private void ShowRangeIndicator(StructureUnit unit, bool show)
	{
		Tower tower = TowerOf(unit).m_towerComponent;
		if (tower)
			tower.ShowHideRangeIndicator(show);
	}

	private void StartAbility(StructureUnit unit)
	{
		StructureUnit caster = TowerOf(unit);
		AbilCommand abil = caster.m_abil;
		if (!abil || !GameSystem.Get().m_abilitiesEnabled || !caster.m_abilityEnabled || caster.m_state != StructureStates.active || !abil.IsEnabled())
			return;

		abil.TargetingStart();
		// Lets a touch tell whether its lift belongs to the tap that started the targeting.
		UISystem.Get().AbilTargetingStarted();
	}
}
