using UnityEngine;

/// <summary>
/// Endless-mode score: while tracking, points accrue every game loop at m_scorePerSecond times
/// the spice multiplier, which starts at 1 and rises by m_multiplierPerSpice per spice collected.
/// </summary>
public class ScoreSystem : MonoBehaviour
{
	public int m_scorePerSecond = 10;
	public FixedPoint m_multiplierPerSpice = (FixedPoint)0.25f;

	public int m_score { get; private set; }

	private int m_spiceCollected;
	private int m_pointsThisSecond;
	private bool m_tracking;
	private static ScoreSystem m_instance;

	public static ScoreSystem Get() => m_instance;

	private void Awake()
	{
		m_instance = this;
	}

	public void StartTracking()
	{
		m_tracking = true;
		UpdateScorePanel();
	}

	public void StopTracking()
	{
		m_tracking = false;
	}

	public void Reset()
	{
		m_tracking = false;
		m_score = 0;
		m_spiceCollected = 0;
		m_pointsThisSecond = 0;
	}

	public void IncrementSpiceCollected()
	{
		m_spiceCollected++;
		UpdateScorePanel();
	}

	public void Think()
	{
		if (!m_tracking)
			return;

		// A second's points are spread over its loops in whole points; the remainder carries over.
		// Example: 10 per second at 16 loops adds 0 or 1 per loop and exactly 10 per second.
		m_pointsThisSecond += ScorePerSecond();
		m_score += m_pointsThisSecond / GameConstants.C_GAME_LOOPS_PER_SECOND;
		m_pointsThisSecond %= GameConstants.C_GAME_LOOPS_PER_SECOND;
		UpdateScorePanel();
	}

	private FixedPoint SpiceMultiplier()
	{
		return 1 + m_multiplierPerSpice * m_spiceCollected;
	}

	private int ScorePerSecond()
	{
		return (SpiceMultiplier() * m_scorePerSecond).FloorToInt();
	}

	private void UpdateScorePanel()
	{
		UISystem.Get().m_scorePanel.UpdateScore(m_score, ScorePerSecond(), SpiceMultiplier());
	}
}
