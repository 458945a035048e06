/*
 * One leaderboard row of rank, name and score labels, which SetEntryValues fills and colors, with
 * the player's own row marked by its color and drop shadows; SetBlank and SetAsBreak clear the row
 * or mark a gap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : UIControl
{
    public Color m_playerColor = Color.green;
    public Color m_defaultColor = Color.black;
    
    public UILabel m_rankLabel;
    public UILabel m_nameLabel;
    public UILabel m_scoreLabel;

    private List<Shadow> m_dropShadows = new List<Shadow>();

    /// <summary>
    /// Collects each label's Shadow; a label without one adds a null entry, which
    /// SetDropShadowsVisible skips.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_dropShadows.Add(m_rankLabel.GetComponent<Shadow>());
        m_dropShadows.Add(m_nameLabel.GetComponent<Shadow>());
        m_dropShadows.Add(m_scoreLabel.GetComponent<Shadow>());
    }

    public void SetEntryValues(int rank, string name, int score, bool isPlayer)
    {
        // N0 gives whole numbers with the game culture's group separators, e.g. 12345 shows as
        // 12,345 under an English culture.
        m_rankLabel.SetText(rank.ToString("N0", GameStrings.m_cultureInfo));        
        m_nameLabel.SetText(name);
        m_scoreLabel.SetText(score.ToString("N0", GameStrings.m_cultureInfo));

        if (isPlayer)
        {
            SetColor(m_playerColor);
            SetDropShadowsVisible(true);
        }
        else
        {
            SetColor(m_defaultColor);
            SetDropShadowsVisible(false);
        }
    }

    /// <summary>
    /// Colors and shadows are left as they were, both here and in SetAsBreak.
    /// </summary>
    public void SetBlank()
    {
        m_rankLabel.SetText("");
        m_nameLabel.SetText("");
        m_scoreLabel.SetText("");
    }

    public void SetAsBreak()
    {
        m_rankLabel.SetText("");
        m_nameLabel.SetText("...");
        m_scoreLabel.SetText("");
    }

    public void SetColor(Color color)
    {
        m_rankLabel.SetColor(color);
        m_nameLabel.SetColor(color);
        m_scoreLabel.SetColor(color);
    }

    public void SetDropShadowsVisible(bool visible)
    {
        for (int i = 0; i < m_dropShadows.Count; i++)
        {
            if(m_dropShadows[i])
            {
                m_dropShadows[i].enabled = visible;
            }
        }
    }
}
