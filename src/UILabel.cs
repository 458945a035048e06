/*
 * Text label that can be bound to a localized string path. Start treats the authored text as a
 * path; if that resolves to a non-empty string, it replaces the text and remembers the path, so
 * LanguageChanged can re-resolve it along with the font. Every literal SetText overload clears
 * that binding.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILabel : UIControl {

	public Text m_textComponent;

	private string m_stringLink = "";

	protected override void Start() {
        base.Start();
		// The font is chosen before the text is resolved, so localized text is first drawn in a
		// font that can show it.
		if (GameStrings.UseUnicodeFont()) {
			SetFont(UISystem.Get().m_unicodeFont);
		}

		string nameStr = GetText();
		string text = GameStrings.String(nameStr);
		// When the lookup gives an empty string, the authored text stays as it is and no path is
		// bound.
		if ( text != "" ) {
			SetText(text);
			m_stringLink = nameStr;
		}
	}

	public override void LanguageChanged() {
		base.LanguageChanged();

		// Unlike Start, this also switches back to the normal font when the unicode font is not
		// needed.
		if (GameStrings.UseUnicodeFont()) {
            SetFont(UISystem.Get().m_unicodeFont);
		} else {
			SetFont(UISystem.Get().m_normalFont);
		}

		//If we're running a string, go regenerate the text with the new language.
		if (m_stringLink != "") {
			SetTextFromGamestringPath(m_stringLink);
		}
	}

	public void SetFont( Font font ) {
		m_textComponent.font = font;
	}

	public Font GetFont() { 
		return m_textComponent.font;
	}

	public void SetFontSize( int fontSize ) { 
		m_textComponent.fontSize = fontSize;
	}

	public int GetFontSize() { 
		return m_textComponent.fontSize;
	}

	public void SetTextFromGamestringPath( string path ) {
		m_stringLink = path;
		m_textComponent.text = GameStrings.String(path);
	}

	public void SetText( string text ) {
		// Clearing the link stops a later language change from overwriting this literal text.
		m_stringLink = "";
		m_textComponent.text = text;
	}

	public void SetText( int text ) {
		m_stringLink = "";
		m_textComponent.text = text.ToString();
	}

	public void SetText( int text, string format, System.IFormatProvider provider ) {
		m_stringLink = "";
		m_textComponent.text = text.ToString(format, provider);
	}

	public void SetText( float text ) {
		m_stringLink = "";
		m_textComponent.text = text.ToString();
	}

	public void SetText( float text, string format, System.IFormatProvider provider) {
		m_stringLink = "";
		m_textComponent.text = text.ToString(format, provider);
	}

	public string GetText() { 
		return m_textComponent.text;
	}

	public void SetColor( Color color ) { 
		m_textComponent.color = color;
	}

	public Color GetColor() {
		return m_textComponent.color;
	}

}
