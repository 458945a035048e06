/*
 * Edits enemy spawn waves for each spawn point and each night of the loaded level.
 * LoadSpawnDataFromLevel fills m_spawnNightArrays, indexed [spawn point][night], and the names
 * used by the spawn point list. Edits from the night controls, the wave count box and the
 * WaveConfig panels change only this working data. RedrawPanel works out strength, duration and
 * gold stats and rebuilds one WaveConfig panel for each wave of the selected point and night. When
 * the panel hides, the data is pushed back into the level and written out as XML, but only while
 * it still matches the active level's id and spawn point count.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using UnityEngine;

public class WaveEditorPanel : UIControl
{
    public WaveConfig m_waveConfigPrefab;
    public SpawnPointList m_spawnPointsList;

    public UIEditBox m_nightEdit;
    public UISlider m_nightSlider;

    public UILabel m_totalStrValueLabel;
    public UILabel m_avgStrPerSecValueLabel;
    public UILabel m_spawnDurationValueLabel;
    public UILabel m_strPerGoldValueLabel;
    public UILabel m_strPerSPerGoldValueLabel;
    public UILabel m_totalGoldValueLabel;

    public UIEditBox m_waveCountEdit;

    public Transform m_waveConfigContentPanel;

    public UILabel m_waveDurationLabel;

    /// <summary>
    /// Cleared while the code itself sets the slider or edit boxes. Any change handler those
    /// setters fire then returns early instead of re-entering.
    /// </summary>
    bool m_controlsEnabled = true;
    
    /// <summary>
    /// Id of the level the working data was loaded from. It is compared with the active level id to
    /// detect a level change.
    /// </summary>
    string m_currentLevelName = "";
    List<WaveConfig> m_waveConfigPanels = new List<WaveConfig>();

    /// <summary>
    /// Index into m_spawnPointNames and m_spawnNightArrays, or -1 when no spawn point is selected.
    /// </summary>
    int m_selectedSpawnPoint = -1;
    List<string> m_spawnPointNames = new List<string>();

    /// <summary>
    /// Nights per spawn point, taken from the level's day count. The night controls are 1-based
    /// (1..m_nightIndexCount), while m_currentNightArrayIndex is 0-based.
    /// </summary>
    int m_nightIndexCount;
    int m_currentNightArrayIndex = 0;
    /// <summary>
    /// The outer index follows the level's spawn point order, and the inner index is the night.
    /// </summary>
    List<List<SpawnNight>> m_spawnNightArrays = new List<List<SpawnNight>>();

    /// <summary>
    /// Rebuilds the working data from the level and resets to night 1 with no spawn point selected.
    /// Does nothing until a level is loaded.
    /// </summary>
    public void LoadSpawnDataFromLevel()
    {
        GameSystem gs = GameSystem.Get();
        if (!gs.m_levelLoaded)
        {
            return;
        }

        Level lvl = Level.Get();

        // Suppresses control handlers while the slider and night edit box are reset below.
        m_controlsEnabled = false;

        m_nightIndexCount = lvl.m_dayCount;

        m_currentNightArrayIndex = 0;

        m_spawnNightArrays.Clear();
        m_spawnPointNames = new List<string>();

        for (int j = 0; j < lvl.m_spawnPoints.Count; j++)
        {
            SpawnPoint sp = lvl.m_spawnPoints[j];

            // Night lists and names are appended in the same loop, so index j refers to the same
            // spawn point in both lists and in lvl.m_spawnPoints.
            m_spawnNightArrays.Add(sp.CopySpawnNights(m_nightIndexCount));

            m_spawnPointNames.Add(sp.name);
        }

        m_spawnPointsList.ClearList();

        m_spawnPointsList.PopulateList(m_spawnPointNames);

        m_selectedSpawnPoint = -1;
        m_spawnPointsList.m_selectedPointLabel.SetText("");

        m_nightSlider.SetMinValue(1);
        m_nightSlider.SetMaxValue(m_nightIndexCount);
        m_nightSlider.SetCurrentValue(m_currentNightArrayIndex + 1);

        m_nightEdit.SetText(m_currentNightArrayIndex + 1);

        m_controlsEnabled = true;

        // Recorded so that ValidateSpawnPointsMatchCurrentLevel can detect a later change of
        // active level.
        m_currentLevelName = gs.m_activeLevelID;
    
        RedrawPanel();
    }

    /// <summary>
    /// Writes each spawn point's night list back by index. This runs only after validation, because
    /// an index-for-index write needs the same level and the same spawn point count.
    /// </summary>
    public void PushSpawnDataToLevel()
    {
        GameSystem gs = GameSystem.Get();
        if (!gs.m_levelLoaded)
        {
            return;
        }

        if(!ValidateSpawnPointsMatchCurrentLevel())
        {
            return;
        }

        Level lvl = Level.Get();
        if(!lvl)
        {
            return;
        }

        for (int j = 0; j < lvl.m_spawnPoints.Count; j++)
        {
            lvl.UpdateSpawnPointData(j, m_spawnNightArrays[j]);
        }
    }

    /// <summary>
    /// Returns true only when a level is loaded, the working data is non-empty, it was loaded from
    /// the active level id, and it has as many entries as the level has spawn points. Empty data
    /// counts as invalid, so a level with no spawn points is reloaded on every show and is never
    /// pushed or saved.
    /// </summary>
    bool ValidateSpawnPointsMatchCurrentLevel()
    {
        GameSystem gs = GameSystem.Get();
        if (!gs.m_levelLoaded)
        {
            return false;
        }

        //no spawn points to validate so might as well return
        int numPoints = m_spawnNightArrays.Count;
        if (numPoints == 0) 
        {
            return false;
        }

        if (gs.m_activeLevelID != m_currentLevelName)
        {
            return false;
        }

        Level lvl = Level.Get();
        if (!lvl)
        {
            return false;
        }

        //if the counts don't match its invalid
        if (lvl.m_spawnPoints.Count != numPoints)
        {
            return false;
        }

        return true;
    }

    public override void OnControlShow()
    {
        // Reloads only when the working data is empty or stale, so edits survive hiding and
        // re-showing the panel on the same level.
        if(!ValidateSpawnPointsMatchCurrentLevel())
        {
            LoadSpawnDataFromLevel();
        }
    }

    public override void OnControlHide()
    {
        // Pushing before saving keeps the level and the XML file in step.
        PushSpawnDataToLevel();

        //this is a cheap safe guard in case we are not valid in our push
        if (ValidateSpawnPointsMatchCurrentLevel())
        {
            DumpDataToXMLFile();
        }
    }

    /// <summary>
    /// Builds a new SpawnWave from one WaveConfig's values, with delays stored as game loops. A
    /// missing swarm pattern is stored as an empty id. The new wave replaces the slot at the
    /// config's wave id in the selected point's current night.
    /// </summary>
    public void UpdateWaveData (WaveConfig waveConfig)
    {
        SpawnWave sw = new SpawnWave();
        sw.m_count = waveConfig.m_count;
        sw.m_spawnDelayLoops = waveConfig.m_spawnDelay.ToGameLoops();
        sw.m_waveDelayLoops = waveConfig.m_waveDelay.ToGameLoops();
        if (waveConfig.m_swarmPattern)
        {
            sw.m_swarmPattern = waveConfig.m_swarmPattern.m_id;
        }
        else
        {
            sw.m_swarmPattern = "";
        }

        int count = waveConfig.m_waveID;

        // m_waveID is used directly as the index into the night's wave list.
        m_spawnNightArrays[m_selectedSpawnPoint][m_currentNightArrayIndex].m_waves[count] = sw;
    }

    /// <summary>
    /// Linear search by name. With duplicate names the first match wins, and an unknown name keeps
    /// the previous selection.
    /// </summary>
    public void SpawnPointSelected(string spawnName)
    {
        for (int j = 0; j < m_spawnPointNames.Count; j++)
        {
            if (m_spawnPointNames[j] == spawnName)
            {
                m_selectedSpawnPoint = j;
                break;
            }
        }
        
        RedrawPanel();
    }

    
    public void NightEditConfirm()
    {
        if (!m_controlsEnabled)
        {
            return;
        }

        // Clamps the typed night to 1..m_nightIndexCount and syncs the slider. For example, typing
        // 9 with 5 nights shows 5 and selects array index 4.
        int gv = Util.IntParseFast(m_nightEdit.GetText());
        int clamped = Mathf.Clamp(gv, 1, m_nightIndexCount);

        // If setting the slider fires NightSliderValueChanged, that handler returns early here, so
        // only one redraw happens.
        m_controlsEnabled = false;

        if (gv != clamped)
        {
            m_nightEdit.SetText(clamped);
        }

        m_nightSlider.SetCurrentValue(clamped);

        m_controlsEnabled = true;

        m_currentNightArrayIndex = clamped -1;

        RedrawPanel();
    }

    public void NightSliderValueChanged()
    {
        if (!m_controlsEnabled)
        {
            return;
        }

        // Mirrors the slider's 1-based value into the edit box and selects night val - 1.
        int val = m_nightSlider.GetCurrentValue();

        m_controlsEnabled = false;

        m_nightEdit.SetText(val);

        m_controlsEnabled = true;

        m_currentNightArrayIndex = val - 1;

        RedrawPanel();
    }

    /// <summary>
    /// Resizes the selected night's wave list to the typed count, clamped at zero. Existing waves
    /// are kept up to the new count, and new default SpawnWaves fill the rest. For example, with 3
    /// existing waves, input 5 keeps all three and adds two, and input 2 keeps the first two.
    /// </summary>
    public void WaveCountEditConfirm()
    {
        if (!m_controlsEnabled)
        {
            return;
        }

        if (m_selectedSpawnPoint == -1)
        {
            return;
        }

        int count = Util.IntParseFast(m_waveCountEdit.GetText());
        int count2 = Mathf.Max(count, 0);

        if (count != count2)
        {
            m_controlsEnabled = false;
            m_waveCountEdit.SetText(count2);
            m_controlsEnabled = true;
        }

        // A new list is built and assigned instead of resizing sn.m_waves in place.
        List<SpawnWave> waves = new List<SpawnWave>();
        SpawnNight sn = m_spawnNightArrays[m_selectedSpawnPoint][m_currentNightArrayIndex];
        
        int countToCopy = Mathf.Min(sn.m_waves.Count, count2);
        for (int j = 0; j < countToCopy; j++)
        {
            waves.Add(sn.m_waves[j]);
        }

        for (int j = countToCopy; j < count2; j++)
        {
            waves.Add(new SpawnWave());
        }

        m_spawnNightArrays[m_selectedSpawnPoint][m_currentNightArrayIndex].m_waves = waves;

        RedrawPanel();
    }

    /// <summary>
    /// Stats cover every spawn point, but only for the current night. Strength is the sum of each
    /// wave's pattern rating times its unit count. A point's duration is the sum over its waves of
    /// the spawn gaps plus the wave delay. The overall duration is the largest point duration, not
    /// the sum of all points.
    /// </summary>
    public void RedrawStats()
    {
        GameSystem gs = GameSystem.Get();
        if (!gs.m_levelLoaded)
        {
            return;
        }

        int totalStrength = 0;
        FixedPoint totalWaitTime = 0;
        for (int j = 0; j < m_spawnNightArrays.Count; j++)
        {
            SpawnNight sn = m_spawnNightArrays[j][m_currentNightArrayIndex];

            int spCount = sn.m_waves.Count;
            FixedPoint spawnWaitTime = 0;
            for (int i = 0; i < spCount; i++)
            {
                SpawnWave sw = sn.m_waves[i];
                SwarmPattern sp = UnitSystem.Get().SwarmPatternFromId(sw.m_swarmPattern);
                // A wave whose pattern id doesn't resolve adds no strength but still counts toward
                // duration.
                if (!sp)
                {
                    print("no swarm pattern: " + sw.m_swarmPattern);
                }
                else
                {
                    totalStrength += sp.StrengthRating() * sw.m_count;
                }

                // A wave of n units has n - 1 gaps between spawns. For example, count 4 with a 0.5
                // s spawn delay and a 2 s wave delay adds 1.5 + 2 = 3.5 s. A count of 0 gives zero
                // gaps, not -1.
                spawnWaitTime += (FixedPoint)Mathf.Max(sw.m_count - 1, 0) * FixedPoint.GameLoopsToTime(sw.m_spawnDelayLoops);
                spawnWaitTime += FixedPoint.GameLoopsToTime(sw.m_waveDelayLoops);
            }

            // The selected point's own duration goes to the wave duration label. With no selection
            // (-1), that label is left unchanged.
            if (j == m_selectedSpawnPoint)
            {
                m_waveDurationLabel.SetText(spawnWaitTime.ToString() + "s");
            }

            totalWaitTime = FixedPoint.Max(totalWaitTime, spawnWaitTime);
        }
       

        m_totalStrValueLabel.SetText(totalStrength);

        m_spawnDurationValueLabel.SetText((string)totalWaitTime);

        float avgStr = 0f;
        // Avoids dividing by zero when no wave has any delay; the average then shows as 0.
        if (totalWaitTime > 0)
        {
            avgStr = totalStrength / (float)((float)totalWaitTime);
        }

        m_avgStrPerSecValueLabel.SetText(avgStr);

        // Gold is summed from day 0 through the current night and capped at the last m_goldPerDay
        // entry. For example, night index 4 with three entries gives Min(4, 2) = 2 and sums all
        // three. An empty list gives -1, so the loop doesn't run and the gold is 0.
        int goldDaynum = Mathf.Min(m_currentNightArrayIndex, Level.Get().m_goldPerDay.Count - 1);
        int curGold = 0;
        for (int j = 0; j <= goldDaynum; j++)
        {
            curGold += Level.Get().m_goldPerDay[j];
        }

        float strPerGold = 0f;
        float strPerSPerGold = 0f;
        // With no gold both ratios stay at 0.
        if (curGold > 0)
        {
            strPerGold = (float)totalStrength / (float)curGold;
            strPerSPerGold = avgStr / curGold;
        }

        m_strPerGoldValueLabel.SetText(strPerGold);
        m_strPerSPerGoldValueLabel.SetText(strPerSPerGold);
        m_totalGoldValueLabel.SetText(curGold);
    }

    /// <summary>
    /// Refreshes the stats, then destroys and recreates the WaveConfig panels for the selected
    /// point and night. With no selection the wave count is 0 and no panels are created.
    /// </summary>
    public void RedrawPanel()
    {
        RedrawStats();

        SpawnNight sn = new SpawnNight();

        int waveCount = 0;
        if (m_selectedSpawnPoint != -1)
        {
            sn = m_spawnNightArrays[m_selectedSpawnPoint][m_currentNightArrayIndex];
            waveCount = sn.m_waves.Count;
        }

        // Keeps WaveCountEditConfirm from running when the count box is filled in here.
        m_controlsEnabled = false;
        m_waveCountEdit.SetText(waveCount);
        m_controlsEnabled = true;

        // destroy the old wave panels
        for (int j = m_waveConfigPanels.Count - 1; j >= 0; j--)
        {
            // Unity's Destroy takes effect at the end of the frame, so the old panels can coexist
            // briefly with the new ones.
            Destroy(m_waveConfigPanels[j].gameObject);
        }

        m_waveConfigPanels.Clear();

        // instantiate wave panels
        for (int j = 0; j < waveCount; j++)
        {
            SpawnWave sw = sn.m_waves[j];
            // A null entry is shown as a fresh default wave, but that wave is not stored back into
            // the list.
            if (sw == null)
            {
                sw = new SpawnWave();
            }

            SwarmPattern sp = UnitSystem.Get().SwarmPatternFromId(sw.m_swarmPattern);

            WaveConfig config = GameObject.Instantiate(m_waveConfigPrefab.gameObject).GetComponent<WaveConfig>();
            // Passing false for worldPositionStays keeps the prefab's local layout under the
            // content panel.
            config.transform.SetParent(m_waveConfigContentPanel, false);
            config.SetupPanel(j, sw.m_count, FixedPoint.GameLoopsToTime(sw.m_spawnDelayLoops), FixedPoint.GameLoopsToTime(sw.m_waveDelayLoops), sp, this);
            m_waveConfigPanels.Add(config);
        }
    }

    /// <summary>
    /// Saves the working data to C_SPAWN_DATA_DIR under the level's spawn data file name plus
    /// C_SPAWN_DATA_EXT, creating the directory if needed. The nesting is SpawnPoints &gt;
    /// SpawnPoint(name, index) &gt; SpawnNight(index) &gt; SpawnWave(count, spawnDelay, waveDelay,
    /// swarmPattern).
    /// </summary>
    public void DumpDataToXMLFile()
    {
        GameSystem gs = GameSystem.Get();
        if (!gs.m_levelLoaded)
        {
            return;
        }

        String path = GameConstants.C_SPAWN_DATA_DIR;
        String fileName = Level.Get().m_spawnDataFile.name + GameConstants.C_SPAWN_DATA_EXT;

        //create the directory
        var directoryInfo = new DirectoryInfo(path);
        if (!directoryInfo.Exists)
        {
            System.IO.Directory.CreateDirectory(path);
        }

        XmlDocument xmlDoc = new XmlDocument();
        
        XmlNode docNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
        xmlDoc.AppendChild(docNode);
        
        XmlNode sps = xmlDoc.CreateElement("SpawnPoints");
        xmlDoc.AppendChild(sps);

        for (int i = 0; i < m_spawnNightArrays.Count; i++)
        {
            XmlNode spawnPointNode = xmlDoc.CreateElement("SpawnPoint");
            XmlAttribute spawnPointNameAttr = xmlDoc.CreateAttribute("name");
            spawnPointNameAttr.Value = m_spawnPointNames[i];
            spawnPointNode.Attributes.Append(spawnPointNameAttr);

            XmlAttribute spawnPointIndexAttr = xmlDoc.CreateAttribute("index");
            spawnPointIndexAttr.Value = i.ToString();
            spawnPointNode.Attributes.Append(spawnPointIndexAttr);
             
            List<SpawnNight> nights = m_spawnNightArrays[i];
            for (int j = 0; j < nights.Count; j++)
            {
                SpawnNight sn = nights[j];

                XmlNode spawnNightNode = xmlDoc.CreateElement("SpawnNight");
                XmlAttribute spawnNightIndexAttr = xmlDoc.CreateAttribute("index");
                spawnNightIndexAttr.Value = j.ToString();
                spawnNightNode.Attributes.Append(spawnNightIndexAttr);

                List<SpawnWave> waves = sn.m_waves;
                for (int k = 0; k < waves.Count; k++)
                {
                    SpawnWave w = waves[k];

                    //output the waves
                    XmlNode spawnWaveNode = xmlDoc.CreateElement("SpawnWave");

                    XmlAttribute spawnWaveCountAttr = xmlDoc.CreateAttribute("count");
                    spawnWaveCountAttr.Value = w.m_count.ToString();
                    spawnWaveNode.Attributes.Append(spawnWaveCountAttr);

                    XmlAttribute spawnWaveDelayAttr = xmlDoc.CreateAttribute("spawnDelay");
                    // Delays are converted from game loops back to times and written with the
                    // invariant culture, so the decimal separator does not depend on the machine's
                    // locale.
                    spawnWaveDelayAttr.Value = FixedPoint.GameLoopsToTime(w.m_spawnDelayLoops).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    spawnWaveNode.Attributes.Append(spawnWaveDelayAttr);

                    XmlAttribute spawnWaveWaveDelayAttr = xmlDoc.CreateAttribute("waveDelay");
                    spawnWaveWaveDelayAttr.Value = FixedPoint.GameLoopsToTime(w.m_waveDelayLoops).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    spawnWaveNode.Attributes.Append(spawnWaveWaveDelayAttr);

                    XmlAttribute spawnWaveSwarmPatternAttr = xmlDoc.CreateAttribute("swarmPattern");
                    spawnWaveSwarmPatternAttr.Value = w.m_swarmPattern;
                    spawnWaveNode.Attributes.Append(spawnWaveSwarmPatternAttr);

                    spawnNightNode.AppendChild(spawnWaveNode);
                }

                spawnPointNode.AppendChild(spawnNightNode);
            }

            sps.AppendChild(spawnPointNode);
        }

        // The path is joined by plain concatenation, so C_SPAWN_DATA_DIR must end with its own
        // separator.
        xmlDoc.Save(path + fileName);
    }
}
