/*
 * Shows the credits screen with three subpanels: explorer, contributor detail and attributions.
 * Each button handler leaves exactly one of them visible. Showing the screen pauses the game, and
 * hiding it unpauses only once every pause panel is closed. A contributor button fills the name,
 * the image and a bio read from a gamestring path, and sets up the web link buttons.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreditsPanel : UIControl
{
	public UIControl m_creditsExplorerPanel;
	public UIControl m_contributorPanel;
	public UIControl m_attributionsPanel;

	public UILabel m_contributorNameLabel;
	public UIImage m_contributorImage;
	public UILabel m_contributorBioLabel;
	public List<UIWebLinkLabelButton> m_webLinkButtons;

	public override void OnControlShow()
	{
		GameSystem.Get().SetPaused(true);
	}

	public override void OnControlHide()
	{
		// Keeps the game paused if another pause panel is still open.
		if(UISystem.Get().AllPausePanelsClosed())
			GameSystem.Get().SetPaused(false);
	}

	public void ContributorButtonClick(CreditsPersonData data)
	{
		m_contributorNameLabel.SetText(data.personName);
		m_contributorImage.SetImage(data.image);
		m_contributorBioLabel.SetTextFromGamestringPath(data.bioString);
		for(int i=0;i<m_webLinkButtons.Count;i++)
		{
			// Button i is shown only when the contributor has a link at index i whose type is not
			// none. Any extra buttons are hidden.
			if(i<data.webLinks.Count && data.webLinks[i].type!=WebLinkType.none)
			{
				m_webLinkButtons[i].SetWebLink(data.webLinks[i]);
				m_webLinkButtons[i].SetVisible(true);
			}
			else
				m_webLinkButtons[i].SetVisible(false);
		}
		m_creditsExplorerPanel.SetVisible(false);
		m_contributorPanel.SetVisible(true);
		m_attributionsPanel.SetVisible(false);
	}

	public void AttributionsButtonClick()
	{
		m_creditsExplorerPanel.SetVisible(false);
		m_contributorPanel.SetVisible(false);
		m_attributionsPanel.SetVisible(true);
	}

	public void BackButtonClick()
	{
		m_creditsExplorerPanel.SetVisible(true);
		m_contributorPanel.SetVisible(false);
		m_attributionsPanel.SetVisible(false);
	}
}
