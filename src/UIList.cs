/*
 * Builds a list of buttons cloned from m_listButton under m_contentPanel, one per string. Each
 * button is linked back to the list, so a click reaches ListButtonClicked with that button's text;
 * subclasses override it to react.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIList : UIControl {

    public UIListItemButton m_listButton;
    public Transform m_contentPanel;

    public void PopulateList(List<string> list) {
        ClearList();

        // The old items are cleared before this check, so a null list leaves the list empty.
        if (list == null) {
            return;
        }

        for (int i = 0; i < list.Count; ++i) {
            UIListItemButton itemButton = Instantiate(m_listButton.gameObject).GetComponent<UIListItemButton>();
            itemButton.SetText(list[i]);
            itemButton.SetListControl(this);
            // Passing false keeps the clone's local layout values instead of its world position.
            itemButton.transform.SetParent(m_contentPanel, false);
        }
    }

    public void ClearList() {
        foreach(Transform listItem in m_contentPanel.transform) {
            // Destroy is deferred to the end of the frame, so old items still exist as children
            // when PopulateList adds new ones straight after.
            Destroy(listItem.gameObject);
        }
    }

    public virtual void ListButtonClicked(string buttonText) {

    }
}
