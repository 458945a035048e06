/*
 * Shows which enemies the coming night will send and how many of each, as a horizontal row of
 * icons with counts and a wave counter label. Wave data is merged into two parallel lists keyed by
 * creep id, and every change rebuilds the whole row from those lists. The panel hides itself when
 * there is nothing to show.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class SpawnPreviewPanel : UIControl
{
    public GameObject m_spawnWavePrefab;
    public string m_waveStringLink;
    public UILabel m_waveCountLabel;
    public UIControl m_wavesControl;

    public int c_xOffset = 50;
    public int c_yOffset = 80;
    public int c_rectWidthPerCreep = 136;
    public int c_rectWidthPadding = 60;

    /// <summary>
    /// Parallel lists: m_counts[i] is the total for m_creeps[i], and RedrawPanel builds m_waves in
    /// the same order, so one index addresses all three.
    /// </summary>
    List<EnemyUnit> m_creeps = new List<EnemyUnit>();
    List<int> m_counts = new List<int>();

    private List<SpawnPreviewWave> m_waves = new List<SpawnPreviewWave>();

    public override void LanguageChanged()
    {
        base.LanguageChanged();

        if (GameSystem.Get().m_levelLoaded && GetVisibleInHierarchy())
        {
            UpdateWaveLabel(GameSystem.Get().m_currentDay);
            RedrawPanel();
        }
    }

    public void UpdateWaveLabel(int currentDay)
    {
        Level level = Level.Get();
        // The day shown is capped at the level's day count; day 12 of a 10-day level reads as
        // 10/10 after the localized prefix.
        m_waveCountLabel.SetText(GameStrings.String(m_waveStringLink) + Mathf.Min(currentDay, level.m_dayCount).ToString() + "/" + level.m_dayCount.ToString());
    }

    public void ClearWaveData()
    {
        m_creeps.Clear();
        m_counts.Clear();
        RedrawPanel();
    }
    
    public void AddWaveData(SpawnNight spawnNight)
    {
        // A null night or one with no waves leaves the lists and the panel untouched.
        if (spawnNight == null || spawnNight.m_waves.Count == 0)
            return;

        for (int i = 0; i < spawnNight.m_waves.Count; i++)
        {
            SwarmPattern sPattern = UnitSystem.Get().SwarmPatternFromId(spawnNight.m_waves[i].m_swarmPattern);
            // Each creep in a wave's swarm pattern gets that wave's count; a wave of 4 with
            // pattern {A, B} and a wave of 2 with pattern {A} give A 6 and B 4.
            for (int c = 0; c < sPattern.m_creeps.Count; c++)
            {
                int listIndex = ListIndexForCreep(sPattern.m_creeps[c]);
                if (listIndex < 0)
                {
                    m_creeps.Add(sPattern.m_creeps[c]);
                    m_counts.Add(spawnNight.m_waves[i].m_count);
                }
                else
                    m_counts[listIndex] = m_counts[listIndex] + spawnNight.m_waves[i].m_count;
            }
        }
        RedrawPanel();
    }

    public void RedrawPanel()
    {
        // Destroy previous objects
        for (int i = 0; i < m_waves.Count; i++)
            Destroy(m_waves[i].gameObject);
        m_waves.Clear();

        // Create objects
        for (int i = 0; i < m_creeps.Count; i++)
        {
            GameObject spawnItem = Instantiate(m_spawnWavePrefab);
            RectTransform spawnRect = spawnItem.GetComponent<RectTransform>();
            SpawnPreviewWave spawnWave = spawnItem.GetComponent<SpawnPreviewWave>();
            // With the default values icon i sits at x = i * 136 + 50, so the third icon is at
            // 322.
            float xOffset = i * c_rectWidthPerCreep + c_xOffset;
            spawnItem.transform.SetParent(m_wavesControl.transform, false);
            spawnRect.anchoredPosition = new Vector2(xOffset, c_yOffset);
            spawnWave.SetCreep(m_creeps[i]);
            spawnWave.SetImage(m_creeps[i].CreepIcon());
            spawnWave.SetCount(m_counts[i]);
            string tooltipText = GameStrings.String(m_creeps[i].m_displayName);
            spawnWave.SetTooltip(tooltipText);
            m_waves.Add(spawnWave);
        }

        // New setup for sizing the wave rect. This may need fine tuning to get specific results
        int timelineRectWidth = m_creeps.Count * c_rectWidthPerCreep + c_rectWidthPadding;
        Vector2 wavesRectSize = new Vector2(timelineRectWidth, m_rectTransform.sizeDelta.y);
        m_wavesControl.m_rectTransform.sizeDelta = wavesRectSize;

        // An empty list hides the panel; any creep shows it.
        if (m_creeps.Count == 0)
            SetVisible(false);
        else
            SetVisible(true);
    }

    private int ListIndexForCreep(EnemyUnit creep)
    {
        for (int i = 0; i < m_creeps.Count; i++)
        {
            if (creep.m_id == m_creeps[i].m_id)
                return i;
        }
        return -1;
    }

    public void DecrementCreepCount(EnemyUnit creep)
    {
        for (int i = 0; i < m_waves.Count; i++)
        {
            // Only the first icon with a matching creep id is lowered.
            if (m_waves[i].m_creep.m_id == creep.m_id)
            {
                m_waves[i].SetCount(m_waves[i].m_count - 1);
                // The stored count follows, so a redraw keeps the lowered count.
                m_counts[i]--;
                return;
            }
        }
    }
    
    public void ToggleAllWavesPanel()
    {
        UISystem uiSystem = UISystem.Get();
        uiSystem.m_allWavesPanel.ToggleVisible();
    }
}
