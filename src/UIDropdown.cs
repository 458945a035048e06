/*
 * Wraps a Unity Dropdown: it fills the options from strings and selects by index or by text,
 * writing the caption directly on each selection.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class UIDropdown : UIControl {

    public Dropdown m_dropdown;

    public void SetList(List<string> list) {
        // Replacing the options does not change the dropdown's value index.
        m_dropdown.options.Clear();

        for (int i = 0; i < list.Count; ++i) {
            Dropdown.OptionData option = new Dropdown.OptionData();
            option.text = list[i];
            m_dropdown.options.Add(option);
        }
    }

    public void ClearList() {
        m_dropdown.options.Clear();
    }

    public void SelectItem(int index) {
        // Out-of-range indexes are ignored, and that covers every index when the list is empty.
        if(index < 0 || index >= m_dropdown.options.Count) {
            return;
        }

        m_dropdown.value = index;
        m_dropdown.captionText.text = m_dropdown.options[index].text;
    }

    public void SelectItem(string text) {
        // The first option with matching text wins; if nothing matches, the selection stays as it
        // is.
        for (int i = 0; i < m_dropdown.options.Count; ++i) {
            if(m_dropdown.options[i].text == text) {
                m_dropdown.value = i;
                m_dropdown.captionText.text = text;
                return;
            }
        }
    }

    public int CurrentSelectionIndex() {
        return m_dropdown.value;
    }

    public string CurrentSelectionText() {
        // The value indexes the options directly, so at least one option must exist.
        return m_dropdown.options[m_dropdown.value].text;
    }

    public virtual void DropdownValueChanged(int newValue) {
        
    }
}
