/*
 * Post-level survey that collects a difficulty choice, a star rating and comments, uploads the
 * answers as a form, then tells GameSystem the survey is done. Reset clears all answers and hides
 * the panel; Submit shows a thank-you message and starts UploadSurveyData, which keeps the panel
 * up for at least m_minDisplayTimeAfterSubmit seconds, even on error, before calling SurveyDone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public enum PostLevelSurveyDifficulty { none, tooEasy, justRight, tooHard }

public class PostLevelSurveyPanel : UIControl {
	/// <summary>
	/// Minimum seconds, in unscaled time, between Submit and the panel closing.
	/// </summary>
	public float m_minDisplayTimeAfterSubmit;
	
	//submitSuccessControls
	public UIControl m_surveyControls;
	public UILabel m_thankYouLabel;
	
	//submitErrorControls
	public UIControl m_errorControls;
	public UILabel m_errorTextLabel;
	
	public UIRadioButton m_tooEasyRadio;
	public UIRadioButton m_justRightRadio;
	public UIRadioButton m_tooHardRadio;
	
	public List<StarRatingButton> m_stars;
	
	public UIEditBox m_commentsEditBox;
	
	public UICheckbox m_dontShowMeThisCheckbox;
	
	/// <summary>
	/// Answers left at none or 0 are omitted from the upload.
	/// </summary>
	private PostLevelSurveyDifficulty m_difficulty;
	private int m_funFactor;
	private float m_submitTime;
	
	public void Reset() {
		m_difficulty = PostLevelSurveyDifficulty.none;
		m_funFactor = 0;
		m_submitTime = 0;
		
		m_surveyControls.SetVisible(true);
		m_thankYouLabel.SetVisible(false);
		m_errorControls.SetVisible(false);
		
		m_errorTextLabel.SetText("");
		
		m_tooEasyRadio.SetChecked(false);
		m_justRightRadio.SetChecked(false);
		m_tooHardRadio.SetChecked(false);
		
		for (int i=0; i<m_stars.Count; ++i) {
			m_stars[i].Reset();
		}
		
		m_commentsEditBox.SetText("");
		
		SetVisible(false);
	}
	
	/// <summary>
	/// Each setter keeps the three radio buttons mutually exclusive by hand.
	/// </summary>
	public void SetDifficultyTooEasy() {
		m_difficulty = PostLevelSurveyDifficulty.tooEasy;
		
		m_tooEasyRadio.SetChecked(true);
		m_justRightRadio.SetChecked(false);
		m_tooHardRadio.SetChecked(false);
	}
	
	public void SetDifficultyJustRight() {
		m_difficulty = PostLevelSurveyDifficulty.justRight;
		
		m_tooEasyRadio.SetChecked(false);
		m_justRightRadio.SetChecked(true);
		m_tooHardRadio.SetChecked(false);
	}
	
	public void SetDifficultyTooHard() {
		m_difficulty = PostLevelSurveyDifficulty.tooHard;
		
		m_tooEasyRadio.SetChecked(false);
		m_justRightRadio.SetChecked(false);
		m_tooHardRadio.SetChecked(true);
	}
	
	public void StarHoverEnter(StarRatingButton button) {
		bool pastButton = false;
		// Stars are temporarily filled in list order up to and including the hovered one, and
		// those after it are cleared; if the button is not in the list, every star fills.
		for (int i=0; i<m_stars.Count; ++i) {
			if (!pastButton) {
				m_stars[i].SetTempFill(true);
			}
			else {
				m_stars[i].SetTempFill(false);
			}
			
			if (m_stars[i] == button) {
				pastButton = true;
			}
		}
	}
	
	public void StarHoverExit() {
		for (int i=0; i<m_stars.Count; ++i) {
			m_stars[i].ClearTempFill();
		}
	}
	
	public void StarClick(StarRatingButton button) {
		bool pastButton = false;
		for (int i=0; i<m_stars.Count; ++i) {
			if (!pastButton) {
				m_stars[i].SetFilled(true);
			}
			else {
				m_stars[i].SetFilled(false);
			}
			
			if (m_stars[i] == button) {
				pastButton = true;
				// The rating is the clicked star's 1-based position: clicking the third star gives
				// 3.
				m_funFactor = i+1;
			}
		}
	}
	
	public void SkipButtonClick() {
		// Skip and Submit both honor the checkbox, so surveys can be turned off without
		// submitting.
		if (m_dontShowMeThisCheckbox.GetChecked()) {
			PlayerProgress.SetPostLevelSurveysEnabled(false);
		}
		
		GameSystem.Get().SurveyDone();
		
		SetVisible(false);
	}
	
	public void SubmitButtonClick() {
		if (m_dontShowMeThisCheckbox.GetChecked()) {
			PlayerProgress.SetPostLevelSurveysEnabled(false);
		}
		
		m_surveyControls.SetVisible(false);
		m_thankYouLabel.SetVisible(true);
		
		m_submitTime = Time.unscaledTime;
		StartCoroutine(UploadSurveyData());
	}
	
	public IEnumerator UploadSurveyData() {
		int playSessionID = GameSystem.Get().m_playSessionDataID;
		// Without a play session ID nothing is uploaded; the error shows and the panel still waits
		// out the minimum time before closing.
		if (playSessionID == -1) {
			m_errorTextLabel.SetText("No play session ID");
			m_errorControls.SetVisible(true);
			
			while(Time.unscaledTime < m_submitTime + m_minDisplayTimeAfterSubmit) {
				yield return new WaitForSecondsRealtime(0.01f);
			}
			
			DataSubmitComplete();
			yield break;
		}
		
		WWWForm form = new WWWForm();
		
		form.AddField("playSessionEntry", playSessionID);
		
		if (m_difficulty != PostLevelSurveyDifficulty.none) {
			// The enum goes as its integer: tooEasy 1, justRight 2, tooHard 3.
			form.AddField("difficulty", (int)m_difficulty);
		}
		
		if (m_funFactor > 0) {
			form.AddField("fun", m_funFactor);
		}
		
		if (m_commentsEditBox.GetText() != "") {
			form.AddField("comments", m_commentsEditBox.GetText());
		}
		
		WWW w = new WWW("https://game-server.example/cgi-bin/postLevelSurveySubmit.php", form);
		yield return w;
		
		// An upload error is shown but does not stop completion; the survey still ends after the
		// wait.
		if (w.error != null) {
			print ("ERROR " + w.error);
			m_errorTextLabel.SetText(w.error);
			m_errorControls.SetVisible(true);
		}
		
		while(Time.unscaledTime < m_submitTime + m_minDisplayTimeAfterSubmit) {
			yield return new WaitForSecondsRealtime(0.01f);
		}
		
		DataSubmitComplete();
	}
	
	private void DataSubmitComplete() {
		GameSystem.Get().SurveyDone();
		SetVisible(false);
	}
}
