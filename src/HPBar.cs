/*
 * Draws a health bar split across several sliders, each holding up to m_hpPerBar points, with an
 * optional overlay slider and tick marks every m_segmentAmount points. SetMaxValue sizes the
 * sliders and rebuilds the ticks, then SetCurrentValue pours the current health into them in
 * order. SetNumberOfUntouchedSlices feeds the second slider of the two-slider cake layout. When
 * hiding until damaged, the bar appears on the first reduced value and these methods never hide it
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HPBar : MonoBehaviour
{
	public bool m_visible = true;
	public bool m_segmented = true;
	public bool m_cakeHPBar = false;
	public bool m_hideUntilDamaged = false;
	public int m_hpPerBar = 1400;
	public bool m_useSmallTicks = true;
	public int m_segmentAmount = 200;
	public int m_ticksPerLargeSegment = 5;
	public float m_segmentXPadding = 1.0f;
	public float m_segmentXSize = 0.5f;
	public float m_segmentYSizeFactor = 1.0f;
	public GameObject m_segmentPrefab;
	public RectTransform m_rectTransform;
	public List<Slider> m_sliders;
	public Slider m_overlaySlider;

	private int m_overlayHP;
	private int m_totalHP;
	private int m_currentHP;
	private int m_sliderMax;
	private int m_numBarsToUse;
	private int m_untouchedSlices;
	private List<UIImage> m_segmentImages = new List<UIImage>();

	void Start()
	{
		SetVisible(m_visible && (!m_hideUntilDamaged || m_currentHP < m_totalHP));
	}

	public void SetVisible(bool visible)
	{
		m_visible = visible;
		gameObject.SetActive(visible);
	}

	/// <summary>
	/// Returns early when both values match the stored ones, so a first call with zeros does
	/// nothing and the ticks are not rebuilt.
	/// </summary>
	public void SetMaxValue(int totalHP, int overlayHP)
	{
		if (m_overlayHP == overlayHP && m_totalHP == totalHP)
		{
			return;
		}
		m_overlayHP = overlayHP;
		m_totalHP = totalHP;

		m_sliderMax = Mathf.Min(totalHP - overlayHP, m_hpPerBar);
		if (m_cakeHPBar)
		{
			m_numBarsToUse = 2;
		}
		else
		{
			// Example: 3000 total with 1400 per bar gives 3000/1400+1 = 3 bars, each with a
			// maximum of 1400, capped at the number of sliders.
			m_numBarsToUse = Mathf.Min((totalHP / m_hpPerBar) + 1, m_sliders.Count);
		}

		for (int i = 0; i < m_sliders.Count; i++)
		{
			if (i < m_numBarsToUse)
			{
				m_sliders[i].maxValue = m_sliderMax;
				m_sliders[i].gameObject.SetActive(true);
			}
			else
			{
				m_sliders[i].gameObject.SetActive(false);
			}
		}

		if (overlayHP > 0)
		{
			m_overlaySlider.maxValue = m_sliderMax;
			m_overlaySlider.value = overlayHP;
			m_overlaySlider.gameObject.SetActive(true);
		}
		else
		{
			m_overlaySlider.gameObject.SetActive(false);
		}

		SetUpSegments();
	}

	public void SetCurrentValue(int value)
	{
		m_currentHP = value;

		if (m_cakeHPBar)
		{
			m_sliders[0].value = value;
			m_sliders[1].value = m_untouchedSlices;
		}
		else
		{
			int remainingHp = value;
			// Each bar takes up to m_sliderMax and passes the rest on; 3000 health at 1400 per bar
			// reads 1400, 1400 and 200, and any remainder goes to the overlay.
			for (int i = 0; i < m_numBarsToUse; i++)
			{
				m_sliders[i].value = Mathf.Clamp(remainingHp, 0, m_sliderMax);
				remainingHp -= m_sliderMax;
			}

			if (m_overlayHP > 0)
			{
				m_overlaySlider.value = Mathf.Clamp(remainingHp, 0, m_sliderMax);
			}
		}

		if (m_hideUntilDamaged)
		{
			if (value < m_totalHP || m_untouchedSlices < m_totalHP)
			{
				SetVisible(true);
			}
		}
	}

	public void SetNumberOfUntouchedSlices(int value)
	{
		m_untouchedSlices = value;

		SetCurrentValue(m_currentHP);
	}

	private void SetUpSegments()
	{
		if (!m_segmented)
		{
			return;
		}

		// Previous ticks are destroyed first so repeated rebuilds don't stack markers.
		for (int i = 0; i < m_segmentImages.Count; i++)
		{
			Destroy(m_segmentImages[i].gameObject);
		}

		m_segmentImages.Clear();

		float totalHP = Mathf.Min(m_totalHP - m_overlayHP, m_hpPerBar);
		float segmentAmount = m_segmentAmount;
		// With 1400 points and 200 per segment, ceil(7)-1 gives 6 ticks at 1/7, 2/7 and so on of
		// the padded width; the far end gets no tick.
		int numberOfSegments = (int)Mathf.CeilToInt(totalHP / segmentAmount) - 1;
		if (numberOfSegments < 1)
			return;

		float spacing = segmentAmount / totalHP;

		for (int i = 0; i < numberOfSegments; i++)
		{
			GameObject segmentObj = GameObject.Instantiate(m_segmentPrefab) as GameObject;
			RectTransform segmentTransform = segmentObj.GetComponent<RectTransform>();
			UIImage segmentImage = segmentObj.GetComponent<UIImage>();

			float height = m_rectTransform.rect.height * m_segmentYSizeFactor;
			if (m_useSmallTicks)
			{
				// Every m_ticksPerLargeSegment-th tick keeps full height and the rest are halved;
				// with 5, the fifth tick is the tall one.
				if ((i + 1) % m_ticksPerLargeSegment != 0)
				{
					height /= 2.0f;
				}
			}

			segmentTransform.sizeDelta = new Vector2(m_segmentXSize, height);
			float xPos = ((m_rectTransform.rect.width - (2.0f * m_segmentXPadding)) * spacing) * (float)(i + 1) + (m_segmentXPadding / 2.0f);
			segmentObj.transform.SetParent(transform, false);
			segmentTransform.anchoredPosition = new Vector2(xPos, 0.0f);

			m_segmentImages.Add(segmentImage);
		}
	}
}
