using UnityEngine;

public class TextKicker : MonoBehaviour
{
	public float m_duration = 2f; //When this time has passed, the kicker will be destroyed
	public float m_fadeDelay = 1f; //Time before the kicker begins fading
	public float m_verticalMotion = 1.5f; //The distance along the Y axis that the kicker will travel
	
	public UILabel m_amountLabel;
	public UIImage m_icon;

	private float m_createTime; //Time when this kicker was instantiated
	private Vector3 m_initialPosition; //The position where the kicker will spawn
	private Vector3 m_finalPosition; //The position where the kicker will end
	
	public static TextKicker Create(TextKicker kickerPrefab, string text, Vector2 position, Color textColor)
	{
		// Returns null when kickers are disabled, so callers must handle null.
		if (!UISystem.Get().m_textKickersEnabled)
		{
			return null;
		}
		
		GameObject kickerObject = GameObject.Instantiate(kickerPrefab.gameObject);
		Vector3 pos = new Vector3(position.x, position.y, -1);
		kickerObject.transform.position = pos;
		
		TextKicker kicker = kickerObject.GetComponent<TextKicker>();
		
		kicker.m_amountLabel.SetText(text);
		kicker.m_amountLabel.SetColor(textColor);
		
		kicker.m_createTime = Time.time;
		kicker.m_initialPosition = kicker.transform.position;
		kicker.m_finalPosition = kicker.transform.position;
		kicker.m_finalPosition.y += kicker.m_verticalMotion;
		
		// Kill unregisters the kicker again before destroying it.
		UISystem.Get().RegisterTextKicker(kicker);
		
		return kicker;
	}

	public static TextKicker Create(TextKicker kickerPrefab, string text, Vector2 position)
	{
		// The default color comes from the prefab's own label.
		return Create(kickerPrefab, text, position, kickerPrefab.m_amountLabel.GetColor());
	}
	
	public void FrameUpdate()
	{
		float age = Time.time - m_createTime;
		if (age >= m_duration)
		{
			Kill();
		}
		else if (age >= m_fadeDelay)
		{
			// Alpha falls linearly from 1 at m_fadeDelay to 0 at m_duration. Example with
			// defaults: an age of 1.5 gives 0.5. An age at or past the duration is killed first,
			// so this never divides by zero.
			float fadeOutDuration = m_duration - m_fadeDelay;
			float fadeAge = age - m_fadeDelay;
			float fadeR = fadeAge / fadeOutDuration;
			float fadeA = (1f - fadeR);
			
			Color imageColor = m_icon.GetColor();
			imageColor.a = fadeA;
			m_icon.SetColor(imageColor);
			
			Color textColor = m_amountLabel.GetColor();
			textColor.a = fadeA;
			m_amountLabel.SetColor(textColor);
		}
		
		// Vector3.Lerp clamps t, so the kicker stops at m_finalPosition even on the frame it is
		// killed.
		transform.position = Vector3.Lerp(m_initialPosition, m_finalPosition, age / m_duration);
	}
	
	public void Kill()
	{
		UISystem.Get().UnregisterTextKicker(this);
		GameObject.Destroy(gameObject);
	}
}
