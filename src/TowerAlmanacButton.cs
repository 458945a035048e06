/*
 * Stores a tower unit for an almanac button. SetStructureUnit must run before any click, because
 * the click opens the almanac and jumps to the stored tower.
 */
using UnityEngine;

public class TowerAlmanacButton : MonoBehaviour {
    public string m_almanacTooltipHint;
    public UIButton m_button;
    private StructureUnit m_sUnit;

    public void SetStructureUnit(StructureUnit sUnit) {
        m_sUnit = sUnit;
    }

    public void SetImage(Sprite image) {
        m_button.SetImage(image);
    }

    public void SetTooltip(string tooltipText) {
        // The hint text is appended after the caller's tooltip.
        tooltipText += GameStrings.String(m_almanacTooltipHint);
        m_button.SetTooltipText(tooltipText);
    }

    public void TowerAlmanacButtonClick() {
        AlmanacPanel almanac = UISystem.Get().m_almanacPanel;
        almanac.SetVisible(true);
        almanac.JumpToTower(m_sUnit);
    }
}
