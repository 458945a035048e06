using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// World map button for one level, showing a cake image for the player's victory level.
/// </summary>
public class MapNode : UIButton
{
    public LevelData m_levelData;
    public MapNode m_prerequisiteLevel;

    public Sprite m_nodeEmptyImage;
    public List<Sprite> m_nodeNormalDamagedImages; //For a level that has had a victory state, its image will be selected from the list at random
    public Sprite m_nodeNormalBandaidImage;
    public Sprite m_nodeNormalHappyImage;

    /// <summary>
    /// Opening the node pop-up hides the challenge level panel so only one level panel is shown.
    /// </summary>
    public void MapNodeClick()
    {
        WorldMapPanel.Get().m_mapNodePopupPanel.SetMapNodeForPanel(this);
        WorldMapPanel.Get().m_challengeLevelPanel.SetVisible(false);
    }

    /// <summary>
    /// Same mapping as ChallengeLevelList: 3 happy, 2 bandaid, 1 a saved damaged image, otherwise
    /// empty.
    /// </summary>
    public Sprite CakeImageForNode()
    {
        string levelID = m_levelData.m_id;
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
            int imageIndex = PlayerProgress.GetCakeDamageStateIndexForLevel(levelID, m_nodeNormalDamagedImages.Count);

            return m_nodeNormalDamagedImages[imageIndex];
        }        

        
        return m_nodeEmptyImage;
    }

    public void SetMapNodeImage()
    {
        SetImage(CakeImageForNode());
    }
}
