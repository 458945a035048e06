/*
 * Sets the game speed to m_speed on click, but ignores clicks while the game is paused.
 */
using UnityEngine;

public class SpeedButton : MonoBehaviour {
	public float m_speed = 1.0f;

	//=================================================================================================================================================
	public void SpeedButtonClick() {
		if (!GameSystem.Get().GetPaused()) {
			GameSystem.Get().SetGameSpeed(m_speed);
		}
	}
}
