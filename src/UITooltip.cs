using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UITooltip : MonoBehaviour
{
	//---------------------------------------
	// Public members (ie. can be set in the inspector)
	//---------------------------------------

	public RectTransform m_rect;
	/// <summary>
	/// Both must be set in the inspector; the setters never null-check them.
	/// </summary>
	public Text m_textComponent;
	
	//---------------------------------------
	// Function -- Set the object active or inactive
	//---------------------------------------	
	public void SetVisible(bool visible)
	{
		// Deactivates the whole GameObject and its children until shown again.
		this.gameObject.SetActive(visible);
	}
	
	//---------------------------------------
	// Function -- Set the text on the tooltip
	//---------------------------------------	
	public void SetText(string text)
	{
		m_textComponent.text = text;
	}
	
	//---------------------------------------
	// Function -- Set the anchored position of the tooltip
	//---------------------------------------	
	public void SetAnchoredPosition(Vector2 position)
	{
		// Offset from the rect's anchors within its parent, not screen pixels.
		m_rect.anchoredPosition = position;
	}
}
