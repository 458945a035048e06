/// <summary>
/// Shows the score, score per second and spice multiplier with the game's culture formatting, and
/// keeps the last values so a language change can redraw the labels with the new strings; a
/// multiplier of 1.5 shows as 1.50 followed by the multiplier string.
/// </summary>
public class ScorePanel : UIControl
{
	public string m_perSecString;

	public string m_multiplierString;

	public UILabel m_scoreLabel;

	public UILabel m_scorePerSecondLabel;

	public UILabel m_spiceLabel;

	private int m_lastScore;

	private int m_lastScorePerSec;

	private FixedPoint m_lastSpiceMultiplier = (FixedPoint)0;

	public void UpdateScore(int score, int scorePerSec, FixedPoint spiceMultiplier)
	{
		m_lastScore = score;
		m_lastScorePerSec = scorePerSec;
		m_lastSpiceMultiplier = spiceMultiplier;
		m_scoreLabel.SetText(score.ToString("N0", GameStrings.m_cultureInfo));
		m_scorePerSecondLabel.SetText("+" + scorePerSec.ToString("N0", GameStrings.m_cultureInfo) + GameStrings.String(m_perSecString));
		float num = (float)spiceMultiplier;
		m_spiceLabel.SetText(num.ToString("N2", GameStrings.m_cultureInfo) + GameStrings.String(m_multiplierString));
	}

	public override void LanguageChanged()
	{
		base.LanguageChanged();
		UpdateScore(m_lastScore, m_lastScorePerSec, m_lastSpiceMultiplier);
	}
}
