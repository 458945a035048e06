/*
 * Totals the enemy creeps across all waves of one spawn night and shows one preview tile per
 * distinct creep type, laid out in a row. AddWaveData first merges creeps into the parallel
 * m_creeps and m_counts lists. It then instantiates a prefab for each entry, widens the container
 * and writes the night counter label.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllWavesSpawnWave : UIControl {

	public GameObject m_spawnWavePrefab;
	public int c_xOffset = 50;
	public int c_yOffset = 80;
	public int c_rectWidthPerCreep = 136;
	public int c_rectWidthPadding = 60;

	public string m_waveStringLink;
	public UILabel m_waveCountLabel;
	public UIControl m_wavesControl;

	/// <summary>
	/// Kept parallel with m_counts: index i in both lists describes the same creep type, matched by
	/// m_id through ListIndexForCreep.
	/// </summary>
	private List <EnemyUnit>	m_creeps	= new List<EnemyUnit>();
	private List <int>			m_counts	= new List<int>();
	
	public void AddWaveData(SpawnNight spawnNight, int currentNight, int totalNights) {
		if (spawnNight == null || spawnNight.m_waves.Count == 0) {
			return;
		}

		for (int wave = 0; wave < spawnNight.m_waves.Count; wave++) {
			SwarmPattern swarmPattern = UnitSystem.Get().SwarmPatternFromId(spawnNight.m_waves[wave].m_swarmPattern);
			
			for (int creep = 0; creep < swarmPattern.m_creeps.Count; creep++) {
				int index =ListIndexForCreep(swarmPattern.m_creeps[creep]);
				
				if (index < 0) {
					m_creeps.Add(swarmPattern.m_creeps[creep]);
					m_counts.Add(spawnNight.m_waves[wave].m_count);
				}
				else {
					// Each creep in a wave's swarm pattern receives that wave's whole count. For
					// example, waves of 10 and 5 that both contain creep A give A a total of 15.
					m_counts[index] += spawnNight.m_waves[wave].m_count;
				}
			}
		}

		for (int i = 0; i < m_creeps.Count; i++) {
			GameObject gameObject = GameObject.Instantiate(m_spawnWavePrefab);
			RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
			SpawnPreviewWave wave = gameObject.GetComponent<SpawnPreviewWave>();

			// Tiles step right from c_xOffset by c_rectWidthPerCreep, so the defaults give x = 50,
			// 186, 322.
			int xPos = i * c_rectWidthPerCreep + c_xOffset;
		
			gameObject.transform.SetParent(m_wavesControl.transform, false);
			rectTransform.anchoredPosition = new Vector2(xPos, c_yOffset);
			wave.SetCreep(m_creeps[i]);
			wave.SetImage(m_creeps[i].CreepIcon());
			wave.SetCount(m_counts[i]);

			string tooltip = GameStrings.String(m_creeps[i].m_displayName);
			wave.SetTooltip(tooltip);
		}

		// Three creeps give 3 * 136 + 60 = 468 wide. The height is copied from this control's own
		// rect, not the container's.
		int totalWidth = m_creeps.Count * c_rectWidthPerCreep + c_rectWidthPadding;

		Vector2 totalSize = new Vector2(totalWidth, m_rectTransform.sizeDelta.y);
		m_wavesControl.m_rectTransform.sizeDelta = totalSize;
			
		m_waveCountLabel.SetText(GameStrings.String(m_waveStringLink) + " " + currentNight + "/" + totalNights);
	}

	private int ListIndexForCreep(EnemyUnit creep) {
		for (int i=0; i < m_creeps.Count; i++) {
			if (creep.m_id == m_creeps[i].m_id) {
				return i;
			}
		}

		return -1;
	}
}
