using UnityEngine;

/// <summary>
/// What a level unlocks, shown in the new-thing-unlocked panel.
/// </summary>
public class UnlockData : ScriptableObject
{
	public string m_panelTitle = "";
	public string m_name = "";
	public string m_tooltip = "";
	public string m_abilityTooltip = "";
	public Sprite m_image;
	public TowerAlmanacData m_almanacPage;
	public bool m_showInDemoMode;
}
