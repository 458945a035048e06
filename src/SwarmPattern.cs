/*
 * Rates a group of enemy creeps released at a fixed delay by summing their strength, and picks a
 * preview sprite, preferring the real image over the debug one.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwarmPattern : MonoBehaviour
{
	public string m_id;
	public bool m_ignoreInFreeDemo;
	public FixedPoint m_spawnDelay = 0.5f;
	public string m_displayName = "";
	public List<Transform> m_swarmPoints;
	public List<EnemyUnit> m_creeps;
	public Sprite m_debugTexture;
	public Sprite m_realPreviewImage;

	public int StrengthRating()
	{
		int strength = 0;
		for(int i = 0; i < m_creeps.Count; ++i)
		{
			strength += m_creeps[i].StrengthRating();
		}
		return strength;
	}

	public int StrengthPerSecondRating()
	{
		FixedPoint seconds = m_spawnDelay > 0 ? m_spawnDelay : 1;
		// Strength is integer-divided by 10 first, then divided by the delay, floored and scaled
		// back: 57 strength at a 0.5 delay gives 5, then 10, then 100.
		return ((int)FixedPoint.FloorToInt((FixedPoint)(StrengthRating()/10) / seconds)) * 10;
	}

	public Sprite GetPreviewImage()
	{
		if (m_realPreviewImage)
			return m_realPreviewImage;
		else
			return m_debugTexture;
	}
}
