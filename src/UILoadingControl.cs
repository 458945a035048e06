/*
 * Applies one color to an optional text and image. Reading prefers the text's color, then the
 * image's, and gives Color.clear when neither is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILoadingControl : MonoBehaviour {

	public Text m_textComponent;
	public Image m_imageComponent;

	public void SetColor( Color color ) {
		if ( m_textComponent ) {
			m_textComponent.color = color;
		}
		if ( m_imageComponent ) {
			m_imageComponent.color = color;
		}
	}

	public Color GetColor() { 
		if ( m_textComponent ) {
			return m_textComponent.color;
		}
		if ( m_imageComponent ) {
			return m_imageComponent.color;
		}
		return Color.clear;
	}
	
}
