/*
 * Wraps a Unity Toggle. Setting isOn from code fires the Toggle's onValueChanged, the same as a
 * user click.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICheckbox : UIControl {

    public Toggle m_toggle;

    public void SetChecked(bool check) {
        m_toggle.isOn = check;
    }

    public bool GetChecked() {
        return m_toggle.isOn;
    }

    public void ToggleChecked() {
        m_toggle.isOn = !m_toggle.isOn;
    }
}
