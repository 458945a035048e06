/*
 * Shows a link in a popup and opens it only after OK is clicked.
 */
using UnityEngine;

public class ExternalLinkPanel : UIControl {
	public UILabel m_linkLabel;
	
	private string m_link;
	
	public void PopUpExternalLinkPanel(string link) {
		m_link = link;
		
		m_linkLabel.SetText(link);
		
		SetVisible(true);
	}
	
	public void OkButtonClick() {
		Application.OpenURL(m_link);
		
		SetVisible(false);
	}
}
