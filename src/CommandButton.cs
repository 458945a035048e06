/*
 * Button bound to one Command, which supplies its icon, tooltip, visibility and enabled state;
 * FrameUpdate polls these again each frame. A click cancels any pending placement, runs the
 * command and closes the radial menu.
 */
using UnityEngine;

public class CommandButton : UIButton {
    public UIImage m_commandImage;
    public Command m_command { get; private set; }

    public void FrameUpdate() {
        UpdateCommandButton();
    }

    public override void OnTooltipShow() {
        SetTooltipText(m_command.GenerateTooltip());
    }

    public void SetCommand(Command command) {
        m_command = command;
        if (m_command){
            SetCommandImage(m_command.m_icon);
            SetTooltipText(m_command.GenerateTooltip());
        }
        UpdateCommandButton();
    }

    private void SetCommandImage(Sprite image) {
        if (!m_commandImage) { return; }
        m_commandImage.SetImage(image);
    }

    public void UpdateCommandButton() {
        if (m_command) {
            // The enabled state is refreshed only while visible, and a null command hides the
            // button.
            bool visible = m_command.IsVisible();
            SetVisible(visible);
            if (visible) {
                SetEnabled(m_command.IsEnabled());
            }
        }
        else {
            SetVisible(false);
        }
    }

    public void CommandButtonClick() {
        if (gameObject.activeSelf && IsEnabled() && m_command) {
            Player.Get().PlacementCancel();
            if(m_command is UpgradeCommand){
                m_command.Execute();
            } else {
                m_command.Execute();
            }
            // On mobile, a command on a tower also hides the tower's range indicator and clears
            // the selection.
            if(GameSystem.GetPlatformType() == PlatformType.mobile && RadialMenu.Get().m_structure.m_towerComponent){
                RadialMenu.Get().m_structure.m_towerComponent.ShowHideRangeIndicator(false);
                UnitSelection.Get().ForceDeselect();
            }
            RadialMenu.Get().SetVisible(false);
        }
    }

    public override void MouseExit() {
        // Exit handling runs only on desktop; other platforms ignore pointer exit.
        if (GameSystem.GetPlatformType() == PlatformType.desktop) {
            base.MouseExit();
        }
    }
}
