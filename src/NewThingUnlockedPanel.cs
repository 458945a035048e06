/*
 * Popup describing an unlock; its button opens the almanac at the unlocked tower when the unlock
 * has an almanac page, and continuing starts the level's place-cake hint timer.
 */
using UnityEngine;

public class NewThingUnlockedPanel : UIControl {
	public string m_abilString;
	
	public UILabel m_panelTitleLabel;
	public UIButton m_unlockButton;
	public UIImage m_unlockImage;
	public UILabel m_unlockNameLabel;
	public UILabel m_unlockDescriptionLabel;
	public UILabel m_unlockAbilityDescriptionLabel;
	
	private TowerAlmanacData m_towerPage = null;
	
	public void ShowPanel(UnlockData unlock) {
		m_panelTitleLabel.SetTextFromGamestringPath(unlock.m_panelTitle);
		m_unlockImage.SetImage(unlock.m_image);
		m_unlockNameLabel.SetTextFromGamestringPath(unlock.m_name);
		m_unlockDescriptionLabel.SetTextFromGamestringPath(unlock.m_tooltip);
		
		if (unlock.m_abilityTooltip != "") {
			// The ability text is two lines: the string at m_abilString as a heading, then the
			// unlock's ability tooltip.
			string s = GameStrings.String(m_abilString) + "\n" + GameStrings.String(unlock.m_abilityTooltip);
			m_unlockAbilityDescriptionLabel.SetText(s);
		}
		else {
			m_unlockAbilityDescriptionLabel.SetText("");
		}
		
		m_towerPage = unlock.m_almanacPage;
		// UnlockButtonClick checks m_towerPage too, so a click without a page does nothing.
		if (m_towerPage) {
			m_unlockButton.SetEnabled(true);
		}
		else {
			m_unlockButton.SetEnabled(false);
		}
		
		SetVisible(true);
	}
	
	public void ContinueButtonClick() {
		SetVisible(false);
		
		Level level = Level.Get();
		level.StartPlaceCakeHintTimer();
	}
	
	public void UnlockButtonClick() {
		if (!m_towerPage) {
			return;
		}
		
		AlmanacPanel almanacPanel = UISystem.Get().m_almanacPanel;
		almanacPanel.SetVisible(true);
		almanacPanel.JumpToTower(m_towerPage.m_tower.m_structureUnit);
	}
}
