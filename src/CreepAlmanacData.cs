using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Almanac page of a creep; the asset name is the page id kept in the player's progress.
/// </summary>
public class CreepAlmanacData : ScriptableObject
{
	public EnemyUnit m_creep;
	public string m_name = "";
	public string m_description = "";
	public Sprite m_image;
	public List<Tower> m_effectiveTowers = new List<Tower>();
}
