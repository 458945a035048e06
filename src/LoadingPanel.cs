/*
 * Loading screen singleton that survives scene loads, creates the GameSystem if none exists, and
 * fades itself out on request. FadeOut only records a start time; FrameUpdate must be called each
 * frame for the fade to advance and to hide the panel at the end.
 */
using UnityEngine;
using System.Collections;

public class LoadingPanel : UIControl {
	public UILoadingControl m_bgImage;
	public UILoadingControl m_cakeImage;
	public UILoadingControl m_label;
	public UILoadingControl m_playfabError;
	
	private static LoadingPanel m_instance;
	private bool m_isFading = false;
	private float m_fadeStartTime = 0;
	private Color m_bgImageColor;
	private Color m_bgImageColorFaded;
	private Color m_clear;
	
	public static LoadingPanel Get() {
		return m_instance;
	}
	
	protected override void Awake() {
		base.Awake();
		
		m_instance = this;
		
		// The parent object is kept, so the panel and its siblings persist across scene loads.
		DontDestroyOnLoad(transform.parent.gameObject);
		
		m_bgImageColor = m_bgImage.GetColor();
		m_bgImageColorFaded = new Color(m_bgImageColor.r, m_bgImageColor.g, m_bgImageColor.b, 0);
		// Only alpha fades: the background keeps its own RGB, while the cake image and label go
		// from white to transparent white.
		m_clear = new Color(1,1,1,0);
		
		StartCoroutine(LoadGameSystem());
	}
	
	/// <summary>
	/// Overridden empty, so the base Start does not run for this panel.
	/// </summary>
	protected override void Start() {
	}
	
	private IEnumerator LoadGameSystem() {
		yield return new WaitForSeconds(0.01f);
		
		if (GameSystem.Get() == null) {
			GameSystem.LoadGameSystem("");
		}
	}
	
	public override void OnControlShow () {
        m_bgImage.SetColor(m_bgImageColor);
        m_cakeImage.SetColor(Color.white);
		m_label.SetColor(Color.white);
	}
	
	public void FrameUpdate() {
		if (!m_isFading) {
			return;
		}
		UISystem uisys = UISystem.Get();
		// Elapsed unscaled time over the fade time, clamped to 0..1: with a 0.5 s fade, 0.25 s in
		// gives 0.5 and colors halfway.
		float fadeAmt = Mathf.Clamp((Time.unscaledTime - m_fadeStartTime)/uisys.m_screenFadeTime, 0, 1);
		
		Color bgColor = Color.Lerp(m_bgImageColor, m_bgImageColorFaded, fadeAmt);
		Color fadeColor = Color.Lerp(Color.white, m_clear, fadeAmt);
		
		m_bgImage.SetColor(bgColor);
		m_cakeImage.SetColor(fadeColor);
		m_label.SetColor(fadeColor);
		
		if (fadeAmt == 1) {
			m_isFading = false;
			SetVisible(false);
		}
	}
	
	public void FadeOut() {
		// A hidden panel ignores FadeOut, so no fade starts.
		if (!GetVisibleInHierarchy()) {
			return;
		}
		m_isFading = true;
		m_fadeStartTime = Time.unscaledTime;
	}

    public void DisplayPlayFabError()
    {
        m_playfabError.gameObject.SetActive(true);
    }
}
