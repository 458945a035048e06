using UnityEngine;

/// <summary>
/// An effect that lasts m_duration seconds of game time, or, with no duration, until its animation
/// has played through once.
/// </summary>
public class VisualFX : MonoBehaviour
{
	public FixedPoint m_duration = (FixedPoint)0;
	public Animator m_animator;

	private int m_expireGameLoop;

	public void Initialize()
	{
		m_expireGameLoop = GameSystem.Get().m_gameLoop + m_duration.ToGameLoops();
	}

	public bool IsExpired()
	{
		if (m_duration > 0)
			return GameSystem.Get().m_gameLoop >= m_expireGameLoop;

		return !m_animator || m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1;
	}
}
