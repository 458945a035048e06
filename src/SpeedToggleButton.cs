/*
 * Switches the game speed between 1 and m_fastSpeed, and swaps the icon and tooltip to match.
 * Showing the control always resets it to the normal-speed icon and tooltip.
 */
using UnityEngine;

public class SpeedToggleButton : UIButton {

	public Sprite m_normalSpeedIcon, m_fastSpeedIcon;
	public string m_normalSpeedTooltip;
	public string m_fastSpeedTooltip;

	public float m_fastSpeed = 1.5f;

	private bool m_speedUp;
	
	public override void OnControlShow() {
		base.OnControlShow();

		SetImage(m_normalSpeedIcon);
		SetTooltipTextFromGamestringPath(m_normalSpeedTooltip);
		// Only the flag and visuals are reset here; the game speed itself is not set back to 1.
		m_speedUp = false;
	}

	public void Click() {
		m_speedUp = !m_speedUp;

		if ( m_speedUp ) {
			SetImage(m_fastSpeedIcon);
			SetTooltipTextFromGamestringPath(m_fastSpeedTooltip);
			// ShowTooltip is called again after the text changes, so the tooltip displays the new
			// speed's text straight away.
			UISystem.Get().ShowTooltip(this);
			GameSystem.Get().SetGameSpeed(m_fastSpeed);
		} else {
			SetImage(m_normalSpeedIcon);
			SetTooltipTextFromGamestringPath(m_normalSpeedTooltip);
			UISystem.Get().ShowTooltip(this);
			GameSystem.Get().SetGameSpeed(1f);
		}

	}
}
