/*
 * Collects a bug subject, an optional body and a user ID, then uploads them with a screenshot and,
 * when one exists, the current save. The upload coroutine moves this panel and the settings panel
 * away and waits for the end of the frame. The screenshot then shows the screen without them,
 * after which both panels are restored. While the request runs, the send button stays disabled. An
 * error appears in the status label; success hides the panel, clears the text fields and shows the
 * submission-complete panel.
 */
using UnityEngine;
using System.Collections;

public class BugReportPanel : UIControl
{
	public UIEditBox m_subjectEditBox;
	public UIEditBox m_bodyEditBox;
	public UIEditBox m_userIDEditBox;
	public UIButton m_sendButton;
	public UILabel m_statusLabel;

	private Vector2 m_anchoredPosition;

	protected override void Awake()
	{
		base.Awake();
		// The position captured here is the one restored after the screenshot.
		m_anchoredPosition=m_rectTransform.anchoredPosition;
	}

	public override void OnControlShow()
	{
		// The user ID is refilled on every show, which is why ClearFields leaves it alone.
		m_userIDEditBox.SetText(PlayerProgress.GetUserID());
		m_statusLabel.SetVisible(false);
	}

	public void CloseButtonClicked()
	{
		SetVisible(false);
	}

	public void SendButtonClicked()
	{
		// The subject is required; an empty body is allowed and simply not sent.
		if(m_subjectEditBox.GetText()=="")
		{
			m_statusLabel.SetText("Please describe the issue");
			m_statusLabel.SetVisible(true);
			return;
		}
		m_sendButton.SetEnabled(false);
		StartCoroutine(UploadBugReport());
	}

	private IEnumerator UploadBugReport()
	{
		UISystem uiSystem=UISystem.Get();
		SetAnchoredPositionRaw(new Vector2(0,2000));
		Vector2 settingsAnchoredPosition=uiSystem.m_settingsPanel.m_rectTransform.anchoredPosition;
		uiSystem.m_settingsPanel.SetAnchoredPositionRaw(new Vector2(0,2000));
		// ReadPixels must run after the frame has rendered, so the capture happens at end of
		// frame.
		yield return new WaitForEndOfFrame();
		int width=Screen.width;
		int height=Screen.height;
		Texture2D screenshot=new Texture2D(width,height,TextureFormat.RGB24,false);
		screenshot.ReadPixels(new Rect(0,0,width,height),0,0);
		screenshot.Apply();
		byte[] screenshotBytes=screenshot.EncodeToPNG();
		// Releases the texture once its PNG bytes are taken.
		Destroy(screenshot);
		SetAnchoredPositionRaw(m_anchoredPosition);
		uiSystem.m_settingsPanel.SetAnchoredPositionRaw(settingsAnchoredPosition);
		
		WWWForm form=new WWWForm();
		form.AddField("action","BugSubmit");
		form.AddField("buildID",GameSystem.Get().m_buildID);
		form.AddField("userID",m_userIDEditBox.GetText());
		form.AddField("bugSubject",m_subjectEditBox.GetText());
		// The same generated name labels the save file and, with ".png" appended, the screenshot.
		string dateString=Util.GenerateSaveFileName(true);
		if(GameSystem.Get().m_saveGame!=null)
		{
			byte[] saveBytes=ProtoIO.SerializeObjectToByteArray(GameSystem.Get().m_saveGame);
			form.AddBinaryData("saveFile",saveBytes,dateString);
		}
		form.AddBinaryData("screenshot",screenshotBytes,dateString+".png");

		if(m_bodyEditBox.GetText()!="")
			form.AddField("bugBody",m_bodyEditBox.GetText());
		WWW webRequest=new WWW("https://bugs.example/cgi-bin/bugSubmit.php",form);
		m_statusLabel.SetText("Sending...");
		m_statusLabel.SetVisible(true);
		yield return webRequest;
		m_sendButton.SetEnabled(true);
		// On error the panel stays open with the message shown, and the button is re-enabled for a
		// retry.
		if(webRequest.error!=null)
		{
			m_statusLabel.SetText(webRequest.error);
			yield break;
		}
		SetVisible(false);
		ClearFields();
		UISystem.Get().m_bugReportSubmissionCompletePanel.SetVisible(true);
	}

	public void ClearFields()
	{
		m_subjectEditBox.SetText("");
		m_bodyEditBox.SetText("");
	}
}
