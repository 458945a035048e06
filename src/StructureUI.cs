/*
 * Drives the overlay above one structure: a debug panel with damage-per-gold and coverage figures,
 * a cooldown timer, and three icons that flash briefly. SetStructureUnit must run before UpdateUI,
 * which reads the unit directly. FrameUpdate advances whichever flashes are running and refreshes
 * the cooldown display each frame. Every flash lasts C_FLASH_TOTAL_TIME, swinging its icon color
 * between white and C_FLASH_COLOR each C_FLASH_CYCLE_TIME, so 0.5 s at 0.125 s gives four
 * half-swings.
 */
using UnityEngine;

public class StructureUI : MonoBehaviour
{
	public UIControl m_debugPanel;
	public UILabel m_debugDamageLabel;
	public UILabel m_debugDamagePerGoldPerNightLabel;
	public UILabel m_debugDamagePerGoldThisNightLabel;
	public UILabel m_abilDamagePercentLabel;
	public UILabel m_coverageLabel;
	public UIImage m_cooldownImage;
	public UILabel m_cooldownLabel;
	public UIImage m_noWorkerIcon;
	public UIImage m_noTargetIcon;

	public const float C_FLASH_CYCLE_TIME = 0.125f;
	public const float C_FLASH_TOTAL_TIME = 0.5f;
	/// <summary>
	/// Translucent white, the far end of every flash's color swing.
	/// </summary>
	public static Color C_FLASH_COLOR = new Color(1.0f, 1.0f, 1.0f, 0.5f);
	
	private StructureUnit m_structureUnit;
	
	/// <summary>
	/// Each of the three flashes keeps its own on flag, start time, position within the current
	/// half-swing and direction.
	/// </summary>
	private bool m_workerFlashing = false;
	private bool m_workerFlashForward = true;
	private float m_workerFlashStartTime = 0.0f;
	private float m_workerFlashCycleTimer = 0.0f;
	
	private bool m_cooldownFlashing = false;
	private bool m_cooldownFlashForward = true;
	private float m_cooldownFlashStartTime = 0;
	private float m_cooldownFlashCycleTimer = 0;
	
	private bool m_noTargetFlashing = false;
	private bool m_noTargetFlashForward = true;
	private float m_noTargetFlashStartTime = 0;
	private float m_noTargetFlashCycleTimer = 0;

	public RectTransform m_rectTransform
	{
		get;
		protected set;
	}

	void Awake()
	{
		m_rectTransform = transform.GetComponent<RectTransform>();
	}

	public void FrameUpdate()
	{
		if (m_workerFlashing)
		{
			UpdateNoWorkerIconFlashingState();
		}

		if (m_cooldownFlashing)
		{
			UpdateCooldownIconFlashingState();
		}

		if (m_noTargetFlashing)
		{
			UpdateNoTargetIconFlashingState();
		}

		UpdateAbilityReadyState();
	}

	public void SetStructureUnit(StructureUnit sUnit)
	{
		m_structureUnit = sUnit;
		
		// Sets the world rotation to identity when the unit is attached, so the overlay starts
		// upright.
		transform.rotation = Quaternion.identity;
	}

	public void UpdateUI()
	{
		if (GameSystem.Get().m_debugSettings.m_debugOverlaysEnabled)
		{
			// The panel shows only for structures with some coverage or damage; otherwise control
			// falls through to hide it.
			if (m_structureUnit.m_coverage > 0 || m_structureUnit.m_damageDealt > 0)
			{
				int totalPrice = m_structureUnit.m_buildCost.gold;
				if (m_structureUnit.m_placementMode == PlacementMode.onTowerMount)
				{
					// A structure placed on a tower mount also counts the wall's gold cost in its
					// price.
					totalPrice += UnitSystem.Get().m_wallUnit.m_buildCost.gold;
				}

				m_debugDamageLabel.SetText(m_structureUnit.m_damageDealt);
				
				// A zero price would divide by zero, so the per-gold labels are hidden instead.
				if (totalPrice > 0)
				{
					if (m_structureUnit.m_nightsActive > 0)
					{
						m_debugDamagePerGoldPerNightLabel.SetText((m_structureUnit.m_damageDealt / (totalPrice * m_structureUnit.m_nightsActive)) + "avg");
					}
					else
					{
						m_debugDamagePerGoldPerNightLabel.SetText(0);
					}
					
					m_debugDamagePerGoldThisNightLabel.SetText(m_structureUnit.m_damageDealtThisNight / totalPrice);
					m_debugDamagePerGoldPerNightLabel.SetVisible(true);
					m_debugDamagePerGoldThisNightLabel.SetVisible(true);
				}
				else
				{
					m_debugDamagePerGoldPerNightLabel.SetVisible(false);
					m_debugDamagePerGoldThisNightLabel.SetVisible(false);
				}

				if (m_structureUnit.m_damageDealt > 0)
				{
					// Share of damage from abilities, rounded down: 250 of 1000 gives 25%. When no
					// damage has been dealt, the label keeps its earlier text.
					m_abilDamagePercentLabel.SetText(Mathf.FloorToInt((float)(m_structureUnit.m_abilDamageDealt * 100) / (float)m_structureUnit.m_damageDealt) + "%");
				}

				m_coverageLabel.SetText((string)m_structureUnit.m_coverage);

				m_debugPanel.SetVisible(true);
				
				UpdateAbilityReadyState();
				return;
			}
		}
		
		m_debugPanel.SetVisible(false);

		UpdateAbilityReadyState();
	}

	public void UpdateAbilityReadyState()
	{
		// Returns without changes when the unit or its ability tests false, leaving the cooldown
		// widgets as they were.
		if (!m_structureUnit)
		{
			return;
		}

		AbilCommand abil = m_structureUnit.m_abil;

		if (!abil)
		{
			return;
		}
		
		GameSystem gameSystem = GameSystem.Get();
		
		// The countdown shows only at night, while abilities are on both globally and for this
		// unit, and while the ability is cooling down; it is formatted to one decimal in the
		// game's culture.
		if (!gameSystem.m_isDay && gameSystem.m_abilitiesEnabled && m_structureUnit.m_abilityEnabled && abil.IsOnCooldown())
		{
			m_cooldownLabel.SetText(((float)abil.CooldownRemaining()).ToString("n1", GameStrings.m_cultureInfo));
			m_cooldownImage.SetVisible(true);
			m_cooldownLabel.SetVisible(true);
		}
		else
		{
			m_cooldownImage.SetVisible(false);
			m_cooldownLabel.SetVisible(false);
		}
	}

	public void FlashNoWorkerIcon()
	{
		m_workerFlashing = true;
		m_workerFlashStartTime = Time.time;
		m_workerFlashCycleTimer = 0.0f;
		m_workerFlashForward = true;
		
		m_noWorkerIcon.SetColor(Color.white);
		
		m_noWorkerIcon.SetVisible(true);
	}

	private void StopFlashingNoWorkerIcon()
	{
		if (!m_workerFlashing)
		{
			return;
		}
		
		m_workerFlashing = false;
		m_noWorkerIcon.SetVisible(false);
	}

	private void UpdateNoWorkerIconFlashingState()
	{
		// Once the total flash time has passed, the icon is hidden and the flash ends.
		if (Time.time >= m_workerFlashStartTime + C_FLASH_TOTAL_TIME)
		{
			StopFlashingNoWorkerIcon();
			return;
		}
		
		m_workerFlashCycleTimer += Time.deltaTime;
		
		// Subtracting rather than zeroing carries leftover time over, so the swing stays in step
		// with real time even with uneven frames.
		if (m_workerFlashCycleTimer > C_FLASH_CYCLE_TIME)
		{
			m_workerFlashCycleTimer -= C_FLASH_CYCLE_TIME;
			m_workerFlashForward = !m_workerFlashForward;
		}
		
		float lerpT;
		
		if (m_workerFlashForward)
		{
			// lerpT rises from 0 to 1 on forward half-swings and falls back on the others, giving
			// a triangle wave between white and C_FLASH_COLOR.
			lerpT = m_workerFlashCycleTimer / C_FLASH_CYCLE_TIME;
		}
		else
		{
			lerpT = (C_FLASH_CYCLE_TIME - m_workerFlashCycleTimer) / C_FLASH_CYCLE_TIME;
		}
		
		m_noWorkerIcon.SetColor(Color.Lerp(Color.white, C_FLASH_COLOR, lerpT));
	}

	public void FlashCooldownIcon()
	{
		m_cooldownFlashing = true;
		m_cooldownFlashStartTime = Time.time;
		m_cooldownFlashCycleTimer = 0.0f;
		// Unlike the other two flashes, this one starts at C_FLASH_COLOR (timer 0 gives lerpT 1)
		// and swings toward white; the icon is only recolored, never shown or hidden here.
		m_cooldownFlashForward = false;
		
		m_cooldownImage.SetColor(C_FLASH_COLOR);
	}

	private void StopFlashingCooldownIcon()
	{
		if (!m_cooldownFlashing)
		{
			return;
		}
		
		m_cooldownFlashing = false;
		// Ending restores white but leaves visibility to UpdateAbilityReadyState.
		m_cooldownImage.SetColor(Color.white);
	}

	private void UpdateCooldownIconFlashingState()
	{
		if (Time.time >= m_cooldownFlashStartTime + C_FLASH_TOTAL_TIME)
		{
			StopFlashingCooldownIcon();
			return;
		}
		
		m_cooldownFlashCycleTimer += Time.deltaTime;
		
		if (m_cooldownFlashCycleTimer > C_FLASH_CYCLE_TIME)
		{
			m_cooldownFlashCycleTimer -= C_FLASH_CYCLE_TIME;
			m_cooldownFlashForward = !m_cooldownFlashForward;
		}
		
		float lerpT;
		
		if (m_cooldownFlashForward)
		{
			lerpT = m_cooldownFlashCycleTimer / C_FLASH_CYCLE_TIME;
		}
		else
		{
			lerpT = (C_FLASH_CYCLE_TIME - m_cooldownFlashCycleTimer) / C_FLASH_CYCLE_TIME;
		}
		
		m_cooldownImage.SetColor(Color.Lerp(Color.white, C_FLASH_COLOR, lerpT));
	}

	public void FlashNoTargetIcon()
	{
		m_noTargetFlashing = true;
		m_noTargetFlashStartTime = Time.time;
		m_noTargetFlashCycleTimer = 0.0f;
		// Same pattern as the worker icon flash: start white, show the icon, hide it when the
		// flash ends.
		m_noTargetFlashForward = true;
		
		m_noTargetIcon.SetColor(Color.white);
		
		m_noTargetIcon.SetVisible(true);
	}

	private void StopFlashingNoTargetIcon()
	{
		if (!m_noTargetFlashing)
		{
			return;
		}
		
		m_noTargetFlashing = false;
		m_noTargetIcon.SetVisible(false);
	}

	private void UpdateNoTargetIconFlashingState()
	{
		if (Time.time >= m_noTargetFlashStartTime + C_FLASH_TOTAL_TIME)
		{
			StopFlashingNoTargetIcon();
			return;
		}
		
		m_noTargetFlashCycleTimer += Time.deltaTime;
		
		if (m_noTargetFlashCycleTimer > C_FLASH_CYCLE_TIME)
		{
			m_noTargetFlashCycleTimer -= C_FLASH_CYCLE_TIME;
			m_noTargetFlashForward = !m_noTargetFlashForward;
		}
		
		float lerpT;
		
		if (m_noTargetFlashForward)
		{
			lerpT = m_noTargetFlashCycleTimer / C_FLASH_CYCLE_TIME;
		}
		else
		{
			lerpT = (C_FLASH_CYCLE_TIME - m_noTargetFlashCycleTimer) / C_FLASH_CYCLE_TIME;
		}
		
		m_noTargetIcon.SetColor(Color.Lerp(Color.white, C_FLASH_COLOR, lerpT));
	}
}
