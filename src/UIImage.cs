/*
 * Thin wrapper over a UI Image for setting its sprite and tint; m_imageComponent must be assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIImage : UIControl {

    public Image m_imageComponent;

    public void SetImage(Sprite image) {
        m_imageComponent.sprite = image;
    }

    public void SetColor(Color color) {
        m_imageComponent.color = color;
    }

    public Color GetColor() {
        return m_imageComponent.color;
    }
}
