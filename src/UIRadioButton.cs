/// <summary>
/// Button with an on or off state shown by a check image. Start applies m_initiallyOn, and changing
/// this state never affects any other radio button.
/// </summary>
public class UIRadioButton : UIButton {

    public UIImage m_checkedImage;
    public bool m_initiallyOn = true;
    private bool m_isOn = true;

    protected override void Start() {
        base.Start();
        SetChecked(m_initiallyOn);
    }

    public void SetChecked(bool check) {
        m_isOn = check;
        m_checkedImage.SetVisible(m_isOn);
    }

    public bool GetChecked() {
        return m_isOn;
    }

    public void ToggleChecked() {
        m_isOn = !m_isOn;
        m_checkedImage.SetVisible(m_isOn);
    }
}
