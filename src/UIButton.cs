/*
 * Base button that adds a click sound plus label and image helpers on top of UIControl. The label
 * and image helpers do nothing when their reference is unassigned, and the getters then return
 * null or 0. SetEnabled and IsEnabled have no such guard and need m_buttonComponent.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButton : UIControl {

	public Button m_buttonComponent;
	public UILabel m_buttonLabel;
	public Image m_imageComponent;

	public bool m_playSoundOnClick = true;

	public override void MouseDown () {
		// The sound plays before base handling. It depends only on m_acceptsClicks and
		// m_playSoundOnClick, not on whether the control is active in the hierarchy.
		if (m_acceptsClicks && m_playSoundOnClick) {
			AudioEngine.Play(UISystem.Get().m_buttonClickSound);
		}
		base.MouseDown();
	}
	public void SetFont( Font font ) {
		if ( !m_buttonLabel ) return;

		m_buttonLabel.SetFont(font);
	}

	public Font GetFont() { 
		if ( !m_buttonLabel ) return null;

		return m_buttonLabel.GetFont();
	}

	public void SetFontSize( int fontSize ) { 
		if ( !m_buttonLabel ) return;

		m_buttonLabel.SetFontSize(fontSize);
	}

	public int GetFontSize() { 
		if ( !m_buttonLabel ) return 0;

		return m_buttonLabel.GetFontSize();
	}

	public void SetText( string text ) { 
		if ( !m_buttonLabel ) return;

		m_buttonLabel.SetText(text);
	}

	public void SetText( int text ) {
		if (!m_buttonLabel) return;

		m_buttonLabel.SetText(text);
	}

	public string GetText() { 
		if ( !m_buttonLabel ) return null;

		return m_buttonLabel.GetText();
	}

	public void SetImage( Sprite image ) { 
		if ( !m_imageComponent ) return;

		m_imageComponent.sprite = image;
	}

	public void SetEnabled( bool enabled ) { 
		m_buttonComponent.interactable = enabled;
	}

	public bool IsEnabled() { 
		return m_buttonComponent.interactable;
	}
}
