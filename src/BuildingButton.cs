/*
 * Build-menu button for one structure: it shows the name, icon and gold cost, starts placement
 * when pressed and can pulse a highlight image. It has no Update of its own, so the owner must
 * call FrameUpdate each frame to advance the flash and recolour the gold label. SetStructure must
 * run first, because most members read m_structureUnit.
 */
using UnityEngine;

public class BuildingButton : UIButton {
	/// <summary>
	/// Translucent white marks the dim end of the flash, and StopFlashing restores the highlight to
	/// it.
	/// </summary>
	public static Color C_FLASH_COLOR = new Color(1.0f, 1.0f, 1.0f, 0.39f);

	public UILabel m_nameLabel;
	public UIImage m_structureIcon;
	public UIImage m_goldIcon;
	public UILabel m_goldLabel;
	public UIImage m_highlightImage;
	public Color m_haveGoldColor;
	public Color m_notEnoughGoldColor;

	public const float C_FLASH_TIME = 0.25f;
	private bool m_flashForward = true;
	private float m_flashTimer;
	public StructureUnit m_structureUnit { get; private set; }
	public string m_hotkey { get; private set; }
	public bool m_flashing { get; private set; }

	//=================================================================================================================================================
	protected override void Awake() {
		base.Awake();
		m_flashing = false;
	}

	//=================================================================================================================================================
	public void FrameUpdate() {
		if (m_flashing) {
			UpdateFlashingState();
		}
		UpdateResourceLabelState();
	}

	//=================================================================================================================================================
	public override void OnTooltipShow() {
		string tooltip = "";
		// Missing workers and missing gold each add their own error line ahead of the name and
		// description, so both lines can appear together.
		if (!Player.Get().HasWorkers(m_structureUnit.m_buildCost.workers)) {
			tooltip += GameStrings.String("Error/NotEnoughEggs") + "\n";
		}
		if (!Player.Get().HasGold(m_structureUnit.m_buildCost.gold)) {
			tooltip += GameStrings.String("Error/NotEnoughFlour") + "\n";
		}
		tooltip += "<color=#FFFFFFFF>" + GameStrings.String(m_structureUnit.m_displayName) + "</color>\n";
		tooltip += GameStrings.String(m_structureUnit.m_description);

		if (GameSystem.GetPlatformType() == PlatformType.desktop) {
			tooltip += "\n\n" + GameStrings.String("UI/BuildingButton/Hotkey") + m_hotkey;
		}
		
		SetTooltipText(tooltip);
	}
		
	public override void MouseDown() {
		base.MouseDown();
		// UISystem is told a drag may start before placement begins.
		UISystem.Get().BuildingButtonClickDragStart();
		BuildingButtonClick();
	}

	//=================================================================================================================================================
	public void SetStructure(StructureUnit sUnit) {
		m_structureUnit = sUnit;
		// A null structure hides the button and leaves the previous hotkey and labels untouched.
		if (m_structureUnit == null) {
			SetVisible(false);
			return;
		}
		m_hotkey = sUnit.m_hotkey;
		m_nameLabel.SetTextFromGamestringPath(m_structureUnit.m_displayName);
		m_structureIcon.SetImage(m_structureUnit.m_spriteRenderer.sprite);

		int goldCost = m_structureUnit.m_buildCost.gold;
		// A zero cost hides both the gold icon and the label instead of showing 0.
		if (goldCost > 0) {
			m_goldLabel.SetText(goldCost);
			m_goldIcon.SetVisible(true);
			m_goldLabel.SetVisible(true);
		}
		else {
			m_goldIcon.SetVisible(false);
			m_goldLabel.SetVisible(false);
		}
		SetVisible(true);
	}

	//=================================================================================================================================================
	public void BuildingButtonClick() {
		// Placement starts only when the button is shown in the hierarchy, unit selection is
		// enabled and the game is not paused.
		if (GetVisibleInHierarchy() && GameSystem.Get().m_unitSelectionEnabled && !GameSystem.Get().GetPaused()) {
			Player.Get().PlacementStart(m_structureUnit);
		}
	}

	//=================================================================================================================================================
	public void UpdateEnabledState() {
		if (m_structureUnit) {
			// The enabled state checks the whole build cost, while UpdateResourceLabelState
			// recolours for gold alone.
			SetEnabled(Player.Get().HasResources(m_structureUnit.m_buildCost));
		}
	}

	public void UpdateResourceLabelState() {
		if (!m_structureUnit) {
			return;
		}

		if (Player.Get().HasGold(m_structureUnit.m_buildCost.gold)) {
			m_goldLabel.SetColor(m_haveGoldColor);
		}
		else {
			m_goldLabel.SetColor(m_notEnoughGoldColor);
		}
	}
	//=================================================================================================================================================
	public void StartFlashing() {
		// Calling this again while flashing keeps the current phase running rather than restarting
		// it.
		if (m_flashing) {
			return;
		}

		m_flashing = true;
		m_flashTimer = 0.0f;
		m_flashForward = true;
		m_highlightImage.SetVisible(true);
	}

	//=================================================================================================================================================
	public void StopFlashing() {
		if (!m_flashing) {
			return;
		}

		m_flashing = false;
		m_highlightImage.m_imageComponent.color = C_FLASH_COLOR;
		m_highlightImage.SetVisible(false);
	}

	//=================================================================================================================================================
	private void UpdateFlashingState() {
		m_flashTimer += Time.deltaTime;

		// The timer ping-pongs: each C_FLASH_TIME span flips direction and keeps the carried-over
		// remainder.
		if (m_flashTimer > C_FLASH_TIME) {
			m_flashTimer -= C_FLASH_TIME;
			m_flashForward = !m_flashForward;
		}

		float colorDeterminer;
		if (m_flashForward) {
			// At 0.1 s forward the highlight is 40% of the way to opaque white. At 0.3 s the timer
			// wraps to 0.05, the direction flips, and the value becomes (0.25 - 0.05) / 0.25 =
			// 0.8.
			colorDeterminer = m_flashTimer / C_FLASH_TIME;
		}
		else {
			colorDeterminer = (C_FLASH_TIME - m_flashTimer) / C_FLASH_TIME;
		}
		m_highlightImage.m_imageComponent.color = Color.Lerp(C_FLASH_COLOR, Color.white, colorDeterminer);
	}
}
