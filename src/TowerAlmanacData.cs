using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Almanac page of a tower; the asset name is the page id kept in the player's progress.
/// </summary>
public class TowerAlmanacData : ScriptableObject
{
	public Tower m_tower;
	public string m_name = "";
	public string m_description = "";
	public Sprite m_image;
	public bool m_splashDamage;
	public string m_abilityDescription = "";
	public Sprite m_abilityImage;
	public string m_upgrade1Name = "";
	public string m_upgrade1Description = "";
	public Sprite m_upgrade1Image;
	public string m_upgrade2Name = "";
	public string m_upgrade2Description = "";
	public Sprite m_upgrade2Image;
	public List<SwarmPattern> m_mostEffectiveAgainstList = new List<SwarmPattern>();
}
