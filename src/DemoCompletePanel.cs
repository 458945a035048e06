/*
 * End-of-demo panel that asks for an email address, appends it to a file in the persistent data
 * folder, and offers a demo reset or a score attack run. OnControlShow restores the entry state on
 * each showing, and m_wroteOutEmail keeps one showing from writing the address twice.
 */
using UnityEngine;
using System.IO;

public class DemoCompletePanel : UIControl {
	public bool m_showScoreAttackButton;
	public string m_initialMessage;
	public string m_postEntryMessage;
	
	
	public UILabel m_messageLabel;
	
	public UIButton m_okButton;
	public UIEditBox m_emailEditBox;
	public UIButton m_scoreAttackButton;
	
	private bool m_wroteOutEmail = false;
	
	public override void OnControlShow () {
		base.OnControlShow();

		m_wroteOutEmail = false;
		
		m_messageLabel.SetTextFromGamestringPath(m_initialMessage);
		
		m_emailEditBox.SetText("");
		m_emailEditBox.SetVisible(true);
		
		// OK starts disabled; EmailEntryTextChanged enables it only while the box holds text.
		m_okButton.SetEnabled(false);
		m_okButton.SetVisible(true);
		
		// The score attack button appears only when the flag is set and GameSystem's victory level
		// is above 0.
		if (m_showScoreAttackButton && GameSystem.Get().m_victoryLevel > 0) {
			m_scoreAttackButton.SetVisible(true);
		}
		else {
			m_scoreAttackButton.SetVisible(false);
		}
	}
	
	public void EmailEntryTextChanged() {
		if (m_emailEditBox.GetText() != "") {
			m_okButton.SetEnabled(true);
		}
		else {
			m_okButton.SetEnabled(false);
		}
	}
	
	public void EmailEntryEditEnd() {
		// Edit-end also fires when focus is lost, so only Return or keypad Enter submits, and only
		// with an address entered, as OK is.
		if (m_emailEditBox.GetText() != "" && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))) {
			OKButtonClick();
		}
	}
	
	public void ResetButtonClick() {
		if (m_emailEditBox.GetText() != "") {
			// A typed address is still saved on reset if OK was never pressed; after OK the flag
			// makes this write a no-op.
			WriteEmailToFile();
		}
		
		GameSystem.Get().ResetDemo();
	}
	
	public void ScoreAttackButtonClick() {
		SetVisible(false);
		GameSystem.Get().StartEndlessChallenge();
	}
	
	public void OKButtonClick() {
		m_messageLabel.SetTextFromGamestringPath(m_postEntryMessage);
		
		m_emailEditBox.SetVisible(false);
		m_okButton.SetVisible(false);
		
		WriteEmailToFile();
	}
	
	private void WriteEmailToFile() {
		if (m_wroteOutEmail) {
			return;
		}
		m_wroteOutEmail = true;
		
		// The second argument opens the file for appending, so each address lands on a new line
		// after earlier ones.
		StreamWriter sw = new StreamWriter(Application.persistentDataPath + GameConstants.C_EMAILS_GATHERED_FILE, true);
		sw.WriteLine(m_emailEditBox.GetText());
		sw.Close();
	}
}
