/*
 * One row of the challenge level list: SetLevel fills the number, cake image and spice count, and
 * a click shows the highlight and reports the row to the owning list.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeLevelListButton : UIButton 
{
    public UILabel m_levelNumberLabel;
    public UIImage m_victoryLevelImage;
    public UILabel m_spiceLabel;

    public UIImage m_selectedBacking;

    private ChallengeLevelList m_listControl; 
    private LevelData m_level;

    public void SetLevel(LevelData level, int levelNumber, ChallengeLevelList control)
    {
        m_level = level;
        m_listControl = control;
        string levelID = m_level.m_id;

        m_levelNumberLabel.SetText(levelNumber);
        m_victoryLevelImage.SetImage(m_listControl.CakeImageForLevel(levelID));

        //Spice count
        m_spiceLabel.SetText(PlayerProgress.GetSpiceCollectedForLevel(levelID).ToString() + "/" + Level.TotalSpiceInLevel(levelID).ToString());
    }

    /// <summary>
    /// SetLevel must run first, since it sets the list and level this passes on.
    /// </summary>
    public void OnListItemClick()
    {
        m_selectedBacking.SetVisible(true);
        m_listControl.ListButtonClicked(this, m_level);
    }
}
