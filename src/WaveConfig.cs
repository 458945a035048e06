/*
 * Edits one enemy wave: count, spawn delay, wave delay and swarm pattern. SetupPanel stores the
 * values and the owning wave editor and fills the pattern dropdown; each edit handler checks its
 * input, stores it, reports the wave to the editor through UpdateWaveData and redraws. RedrawPanel
 * writes the values back into the controls and asks the editor to redraw its stats, with handlers
 * muted while it runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaveConfig : UIControl {

    public UILabel m_strValueLabel;
    public UIImage m_enemyTypeImage;

    public UIEditBox m_countEditBox;
    public UIEditBox m_spawnDelayEditBox;

    public UILabel m_totalStrValueLabel;
    public UILabel m_strPerSecondValueLabel;

    public UIEditBox m_waveDelayEditBox;

    public UIDropdown m_swarmPatternDropdown;

    public static FixedPoint C_MIN_SPAWN_DELAY = GameConstants.C_FIXED_TIME_STEP;

    public int m_waveID
    {
        get;
        private set;
    }

    public int m_count
    {
        get;
        private set;
    }

    public FixedPoint m_spawnDelay
    {
        get;
        private set;
    }

    public FixedPoint m_waveDelay
    {
        get;
        private set;
    }

    public SwarmPattern m_swarmPattern
    {
        get;
        private set;
    }

    private WaveEditorPanel m_waveEditorPanel; //reference to the wave editor that owns this panel

    /// <summary>
    /// False while the panel writes its own controls, so any change callback raised then returns at
    /// once instead of re-entering.
    /// </summary>
    private bool m_controlsEnabled = true;

    public void SetupPanel(int waveID, int count, FixedPoint spawnDelay, FixedPoint waveDelay, SwarmPattern swarmPattern, WaveEditorPanel waveEditor)
    {
        m_waveID = waveID;
        m_count = count;
        m_spawnDelay = spawnDelay;
        m_waveDelay = waveDelay;
        m_swarmPattern = swarmPattern;
        m_waveEditorPanel = waveEditor;

        m_swarmPatternDropdown.SetList(UnitSystem.Get().SwarmPatternList());

        RedrawPanel();
    }

    void RedrawPanel()
    {
        m_controlsEnabled = false;

        m_enemyTypeImage.SetImage(m_swarmPattern.GetPreviewImage ());

        m_countEditBox.SetText(m_count);
        m_spawnDelayEditBox.SetText((string)m_spawnDelay);
        m_waveDelayEditBox.SetText((string)m_waveDelay);

        if (m_swarmPattern)
        {
            m_swarmPatternDropdown.SelectItem(m_swarmPattern.m_id);
        }
        else
        {
            m_swarmPatternDropdown.SelectItem(0);
        }

        // Derived stats: with strength 6, count 4 and spawn delay 0.5, the labels read T:24 and
        // 12/s; a zero delay is treated as 1, giving 6/s.
        int strength = m_swarmPattern.StrengthRating();
        m_strValueLabel.SetText(strength);
        m_totalStrValueLabel.SetText("T:" + (strength * m_count).ToString());
        FixedPoint actualDelay = (m_spawnDelay > 0) ? m_spawnDelay : 1;
        m_strPerSecondValueLabel.SetText(FixedPoint.FloorToInt((FixedPoint)strength / actualDelay) + "/s");

        m_waveEditorPanel.RedrawStats();
        m_controlsEnabled = true;
    }

    public void CountEditConfirm()
    {
        if (!m_controlsEnabled)
        {
            return;
        }

        // Negative counts clamp to 0.
        int intString = Util.IntParseFast(m_countEditBox.GetText());
        int value = Mathf.Max(0, intString);

        m_count = value;

        m_waveEditorPanel.UpdateWaveData(this);

        RedrawPanel();
    }

    public void WaveDelayEditConfirm()
    {
        if (!m_controlsEnabled)
        {
            return;
        }
        
        // float.Parse throws on text that is not a number, which ends the handler before any value
        // changes. Negatives clamp to 0 and the value is cut down to a whole number of fixed time
        // steps; if the step were 0.1, 0.37 would become 0.3.
        float floatString = float.Parse(m_waveDelayEditBox.GetText());
        FixedPoint value = FixedPoint.Max(0, floatString);
        value -= value % GameConstants.C_FIXED_TIME_STEP;

        m_waveDelay = value;

        m_waveEditorPanel.UpdateWaveData(this);

        RedrawPanel();
    }

    public void SpawnDelayEditConfirm()
    {
        if (!m_controlsEnabled)
        {
            return;
        }

        // Same parsing, clamping and step rounding as the wave delay.
        float floatString = float.Parse(m_spawnDelayEditBox.GetText());
        FixedPoint value = FixedPoint.Max(0, floatString);
        value -= value % GameConstants.C_FIXED_TIME_STEP;

        m_spawnDelay = value;

        m_waveEditorPanel.UpdateWaveData(this);

        RedrawPanel();
    }

    public void SwarmPatternDropdownValueChanged()
    {
        if (!m_controlsEnabled)
        {
            return;
        }

        // Choosing a pattern replaces the spawn delay with the pattern's own, overwriting any
        // typed delay; controls are muted while the edit box is rewritten.
        m_controlsEnabled = false;
        m_swarmPattern = UnitSystem.Get().SwarmPatternFromId(m_swarmPatternDropdown.CurrentSelectionText());        
        m_spawnDelay = m_swarmPattern.m_spawnDelay;
        
        m_spawnDelayEditBox.SetText((string)m_spawnDelay);
        
        m_controlsEnabled = true;

        m_waveEditorPanel.UpdateWaveData(this);
        
        RedrawPanel();
    }
}
