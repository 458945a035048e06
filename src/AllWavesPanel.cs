/*
 * Builds one wave entry per spawn night of the first spawn point in the current level each time
 * the panel is shown, skipping the rebuild when the active level ID equals the one last built. Old
 * entries are destroyed before the new ones are created, and the scroll content then returns to
 * its origin.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllWavesPanel : UIControl
{
	public AllWavesSpawnWave m_spawnWavePrefab;
	public RectTransform m_contentPanel;

	private string m_lastLevelPopulated = "";
	private List<AllWavesSpawnWave> m_waves = new List<AllWavesSpawnWave>();

    public override void OnControlShow()
    {
        base.OnControlShow();

		if (m_lastLevelPopulated == GameSystem.Get().m_activeLevelID)
		{
			return;
		}

		for (int i = 0; i < m_waves.Count; i++)
		{
			Destroy(m_waves[i].gameObject);
		}
		m_waves.Clear();

		List<SpawnNight> spawnNights = Level.Get().m_spawnPoints[0].m_spawnNights;
		for (int i = 0; i < spawnNights.Count; i++)
		{
			GameObject spawnWaveObject = Instantiate(m_spawnWavePrefab.gameObject) as GameObject;
			AllWavesSpawnWave spawnWave = spawnWaveObject.GetComponent<AllWavesSpawnWave>();

			spawnWaveObject.transform.SetParent(m_contentPanel, false);
			// Waves are numbered from 1 and given the total, so the third of ten nights gets 3 and
			// 10.
			spawnWave.AddWaveData(spawnNights[i], i + 1, spawnNights.Count);

			m_waves.Add(spawnWave);
		}

		m_contentPanel.anchoredPosition = new Vector2();

		m_lastLevelPopulated = GameSystem.Get().m_activeLevelID;
    }
}
