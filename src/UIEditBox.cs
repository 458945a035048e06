/*
 * Wraps an InputField together with the Text component that shows it. Font settings go to that
 * Text, while text and the enabled state go through the InputField.
 */
using UnityEngine.UI;
using UnityEngine;

public class UIEditBox : UIControl {

    public Text m_textComponent;
    public InputField m_inputField;

    public void SetFont(Font font) {
        m_textComponent.font = font;
    }

    public Font GetFont() {
        return m_textComponent.font;
    }

    public void SetFontSize(int fontSize) {
        m_textComponent.fontSize = fontSize;
    }

    public int GetFontSize() {
        return m_textComponent.fontSize;
    }

    public void SetText(string text) {
        m_inputField.text = text;
    }

    public void SetText(int text) {
        m_inputField.text = text.ToString();
    }

    public void SetText(float text) {
        // float.ToString without a provider uses the current culture, so the decimal separator
        // follows the system locale.
        m_inputField.text = text.ToString();
    }

    public string GetText() {
        return m_inputField.text;
    }

    public void SetEnabled(bool enabled) {
        m_inputField.interactable = enabled;
    }

    public bool IsEnabled() {
        return m_inputField.interactable;
    }
}
