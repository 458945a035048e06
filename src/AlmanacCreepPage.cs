/*
 * Fills the creep almanac page from CreepAlmanacData: labels and image first, then a row of
 * buttons for towers that work well against the creep, capped at m_maxTowersToShow. Earlier tower
 * buttons are destroyed before new ones are cloned. A new-creep notice for the same creep is
 * hidden once its page is shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class AlmanacCreepPage : UIControl {
    public UIButton m_towerListPrefab;
    public AlmanacPanel m_almanacPanel;
    public UILabel m_creepNameLabel;
    public UIImage m_creepImage;
    public UILabel m_HPValueLabel;
    public UILabel m_speedValueLabel;
    public UILabel m_descriptionLabel;
    public UIControl m_towerListStartPosition;
    public int m_towerListSpacing = 132;
    public int m_maxTowersToShow = 3;

    private List<TowerAlmanacButton> m_creepPageTowerList = new List<TowerAlmanacButton>();

    public void PopulateCreepPage(CreepAlmanacData data) {
        // Null data only hides the page; existing tower buttons stay in place.
        if (data == null) {
            SetVisible(false);
            return;
        }

        UISystem uiSystem = UISystem.Get();

        m_creepNameLabel.SetTextFromGamestringPath(data.m_name);
        m_creepImage.SetImage(data.m_image);
        m_HPValueLabel.SetText(data.m_creep.m_maxHP.ToString("N0", GameStrings.m_cultureInfo));
        m_speedValueLabel.SetText(data.m_creep.SpeedValue());
        m_descriptionLabel.SetTextFromGamestringPath(data.m_description);

        // Clear any old tower data
        for (int i = 0; i < m_creepPageTowerList.Count; i++) {
            Destroy(m_creepPageTowerList[i].gameObject);
        }
        m_creepPageTowerList.Clear();

        // Fill in new tower data
        int clonesMade = 0;
        for (int i = 0; i < data.m_effectiveTowers.Count; i++) {
            // Towers whose almanac page is not among the panel's m_towerPages are skipped and do
            // not use up a slot.
            if (m_almanacPanel.m_towerPages.Contains(data.m_effectiveTowers[i].m_structureUnit.m_almanacPage)) {
                if (m_creepPageTowerList.Count >= m_maxTowersToShow) {
                    break;
                }

                GameObject go = Instantiate(m_towerListPrefab.gameObject) as GameObject;
                // World position is kept when reparenting, so localScale is reset to 1 right
                // after.
                go.transform.SetParent(transform, true);
                go.transform.localScale = new Vector3(1, 1, 1);

                Vector2 startPos = m_towerListStartPosition.transform.localPosition;
                // clonesMade always equals the number of buttons placed, so with default spacing
                // the buttons sit at start x + 0, 132 and 264.
                startPos.x += m_towerListSpacing * clonesMade;
                go.transform.localPosition = startPos;
                
                TowerAlmanacButton button = go.GetComponent<TowerAlmanacButton>();
                StructureUnit sUnit = data.m_effectiveTowers[i].m_structureUnit;

                button.SetStructureUnit(sUnit);
                button.SetImage(sUnit.m_spriteRenderer.sprite);
                button.SetTooltip(GameStrings.String(sUnit.m_displayName));

                clonesMade++;
                m_creepPageTowerList.Add(button);
            }
        }

        // Opening the creep's page dismisses the new-creep notice only if that notice shows the
        // same creep id.
        if (uiSystem.m_newCreepPanel.GetVisibleInHierarchy() && uiSystem.m_newCreepPanel.m_newCreep.m_id == data.m_creep.m_id) {
            uiSystem.m_newCreepPanel.SetVisible(false);
        }
        SetVisible(true);
    }
}
