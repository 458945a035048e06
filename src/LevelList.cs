/*
 * Loads the level whose ID is the clicked button's text, after base list handling.
 */
using UnityEngine;

public class LevelList : UIList {
	public UILabel m_currentLevelLabel;
	
	public override void ListButtonClicked(string buttonText) {
		base.ListButtonClicked(buttonText);
		
		string levelID = buttonText;
		GameSystem.Get().LoadLevel(levelID, false, true, false, false);
	}
}
