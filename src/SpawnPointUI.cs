/*
 * Shows a spawn point's countdown bar and its upcoming wave preview image and count.
 */
using UnityEngine;

public class SpawnPointUI : UIControl
{
	public UISlider m_timerBar;
	public SpawnPreviewWave m_previewWave;

	public void SetTotalTime(FixedPoint time)
	{
		m_timerBar.SetMaxValue((float)time);

		SetRemainingTime(time);
	}

	public void SetRemainingTime(FixedPoint time)
	{
		// A time of zero or below hides the bar instead of drawing it empty.
		if (time > 0)
		{
			m_timerBar.SetCurrentValue((float)time);
			m_timerBar.SetVisible(true);
		}
		else
		{
			m_timerBar.SetVisible(false);
		}
	}

	public void SetSwarmPattern(SwarmPattern pattern)
	{
		m_previewWave.SetImage(pattern.GetPreviewImage());
	}

	public void SetCount(int count)
	{
		m_previewWave.SetCount(count);
	}
}
