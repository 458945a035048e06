using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List of spawn points that forwards the clicked button's text as the spawn point name.
/// </summary>
public class SpawnPointList : UIList
{
    public WaveEditorPanel m_waveEditorPanel; //notified when a spawn point is selected
    public UILabel m_selectedPointLabel; //used to display the label of the spawn point being examined

    /// <summary>
    /// The button text is the spawn point identifier passed to the wave editor.
    /// </summary>
    public override void ListButtonClicked(string buttonText)
    {
        m_selectedPointLabel.SetText(buttonText);
        m_waveEditorPanel.SpawnPointSelected(buttonText);
    }


}
