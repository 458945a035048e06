using UnityEngine;

/// <summary>
/// Definition of one level; m_id is also the name of its scene.
/// </summary>
public class LevelData : ScriptableObject
{
	public string m_id = "";
	public string m_displayName = "";
	public Sprite m_levelPreviewImage;
	public int m_versionNumber;
	public int m_layoutVersionNumber;
	public CreepAlmanacData m_newCreep;
	public bool m_countsTowardsLevelsCompletedBadge;
	public bool m_countsTowardsSpiceAchievement;
}
