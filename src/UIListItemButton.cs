/// <summary>
/// Sends its own label text to the owning UIList on click; SetListControl must run first.
/// </summary>
public class UIListItemButton : UIButton {

    private UIList m_listControl;

    public void SetListControl(UIList control) {
        m_listControl = control;
    }

    public void OnListItemClick() {
        m_listControl.ListButtonClicked(GetText());
    }
}
