using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Scrollable list of challenge levels; selecting a row drives the ChallengeLevelPanel.
/// </summary>
public class ChallengeLevelList : UIControl 
{
    public ChallengeLevelPanel m_challengeLevelPanel;
    public ChallengeLevelListButton m_listButtonTemplate;
    public Transform m_contentPanel; //the content panel is where the list objects will be instantiated
    
    public Sprite m_nodeEmptyImage;
    public List<Sprite> m_nodeNormalDamagedImages; //for a won challenge level, its damaged image is picked from this list
    public Sprite m_nodeNormalBandaidImage;
    public Sprite m_nodeNormalHappyImage;

    private ChallengeLevelListButton m_selectedButton;

    public void PopulateList(List<LevelData> levels)
    {
        ClearList();

        if (levels == null)
        {
            return;
        }

        for(int i=0; i<levels.Count; ++i)
        {
            GameObject newButton = Object.Instantiate<GameObject>(m_listButtonTemplate.gameObject);
            ChallengeLevelListButton button = newButton.GetComponent<ChallengeLevelListButton>();
            // Level numbers shown to the player are 1-based.
            button.SetLevel(levels[i], i+1, this);
            newButton.transform.SetParent(m_contentPanel, false);

            // The first row is selected automatically so the panel always shows a level after
            // populating.
            if (i == 0)
            {
                button.OnListItemClick();
            }
        }
    }

    public void ClearList()
    {
        foreach (Transform child in m_contentPanel.transform) 
        {
            // Destroy is deferred to the end of the frame, so old children are still present until
            // then.
            Object.Destroy(child.gameObject);
        }
    }

    public void ListButtonClicked(ChallengeLevelListButton button, LevelData level)
    {
        // Only the previous selection's backing is hidden; the new button shows its own in
        // OnListItemClick.
        if (m_selectedButton)
        {
            m_selectedButton.m_selectedBacking.SetVisible(false);
        }

        m_selectedButton = button;        

        m_challengeLevelPanel.SetLevelForPanel(level);
    }

    /// <summary>
    /// Victory level 3, 2 and 1 map to happy, bandaid and damaged cake; anything else shows the
    /// empty image.
    /// </summary>
    public Sprite CakeImageForLevel(string levelID)
    {
        int victoryLevel = PlayerProgress.GetVictoryLevelForLevel(levelID);

        if (victoryLevel == 3) //if cake came back in one piece, we display it as happy
        {
            return m_nodeNormalHappyImage;
        }
        else if (victoryLevel == 2) //same if we damaged it but put in a few bandaids
        {
            return m_nodeNormalBandaidImage;
        }
        else if (victoryLevel == 1) //if we won, we get a random uneaten, normal image that is damaged
        {
            // The index comes from the player's saved progress for this level and the number of
            // damaged images, so the same level keeps the same damaged image.
            int imageIndex = PlayerProgress.GetCakeDamageStateIndexForLevel(levelID, m_nodeNormalDamagedImages.Count);

            return m_nodeNormalDamagedImages[imageIndex];
        }        
        
        return m_nodeEmptyImage;
    }
}
