/*
 * One star in a survey rating row. Its color has three states: empty, filled (normal color) and
 * hovered. It reports hover and clicks to the survey panel. SetFilled sets the committed state,
 * SetTempFill only recolors without touching m_filled, and ClearTempFill restores the color from
 * m_filled.
 */
using UnityEngine;

public class StarRatingButton : UIButton {

	public PostLevelSurveyPanel m_surveyPanel;
	public Color m_normalColor, m_hoverColor, m_emptyColor;

	public bool m_filled {
		get;
		private set;
	}

	private bool m_mouseHover;

	protected override void Awake() {
		base.Awake();
		// Reset sets the starting color, so m_imageComponent must already be assigned when Awake
		// runs.
		Reset();
	}

	public override void MouseDown() {
		base.MouseDown();
		m_imageComponent.color = m_normalColor;
	}

	public override void MouseUp() {
		base.MouseUp();
		// On release, hover takes priority over the fill state, so a star still under the pointer
		// keeps the hover color.
		if ( m_mouseHover ) {
			m_imageComponent.color = m_hoverColor;
		} else if ( m_filled ) {
			m_imageComponent.color = m_normalColor;
		} else {
			m_imageComponent.color = m_emptyColor;
		}
	}

	public override void MouseEnter() {
		base.MouseEnter();

		// The panel is told first, and this star's color is set afterwards, so whatever the panel
		// does to this star, it ends up in the hover color.
		m_surveyPanel.StarHoverEnter(this);

		m_mouseHover = true;
		m_imageComponent.color = m_hoverColor;
	}

	public override void MouseExit() {
		base.MouseExit();

		m_surveyPanel.StarHoverExit();

		m_mouseHover = false;
		if ( m_filled ) {
			m_imageComponent.color = m_normalColor;
		} else {
			m_imageComponent.color = m_emptyColor;
		}
	}

	public void Reset() {
		m_filled = false;
		m_imageComponent.color = m_emptyColor;
	}

	public void SetFilled( bool filled ) {
		m_filled = filled;
		if ( m_filled ) {
			m_imageComponent.color = m_normalColor;
		} else {
			m_imageComponent.color = m_emptyColor;
		}
	}

	public void SetTempFill( bool filled ) {
		if ( filled ) {
			m_imageComponent.color = m_normalColor;
		} else {
			m_imageComponent.color = m_emptyColor;
		}
	}

	public void ClearTempFill() {
		if ( m_filled ) {
			m_imageComponent.color = m_normalColor;
		} else {
			m_imageComponent.color = m_emptyColor;
		}
	}

	public void OnClick() {
		m_surveyPanel.StarClick(this);
	}
}
