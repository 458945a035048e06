/*
 * Tutorial UI: one panel only holds the arrow images used to point at parts of the level, and the
 * other shows a tutorial message with an optional "click to continue" prompt. The prompt fades in
 * after a delay, driven by FrameUpdate, which must be called every frame from outside since the
 * game may be paused. Clicks are only recorded for the caller to read.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutoriralGraphicsPanel : UIControl
{
    public UIImage m_wallArrow;
    public UIImage m_strawberryArrow;
    public UIImage m_flourStashArrow;
    public UIImage m_upgradiumArrow;
    public UIImage m_cakeArrow;
    public UIImage m_incomingWavesArrow;
}

public class TutorialPanel : UIControl
{
    public bool m_clickToContinueReady { get; private set; }
    public float m_clickToContinueDelayTime = 1.0f;
    public float m_clickToContinueFadeInTime = 1.0f;

    public bool m_hasBeenClicked { get; private set; }

    public UIImage m_bgImage;
    public UILabel m_tutorialTextLabel;
    public UILabel m_clickToContinueLabel;

    public Vector2 m_maxSize;

    [SerializeField]
    private LayoutElement m_labelLayoutElement;

    private Color m_baseColor;
    private Color m_noAlphaColor;
    private bool m_clickToContinueEnabled;
    private float m_displayTime;
    /// <summary>
    /// Starts true so FrameUpdate stays idle until SetTutorialText starts a fade.
    /// </summary>
    private bool m_doneFadingIn = true;
    private float m_defaultMaxWidth;

    protected override void Awake()
    {
        base.Awake();

        m_clickToContinueReady = false;
        m_baseColor = m_clickToContinueLabel.GetColor();
        m_noAlphaColor = m_clickToContinueLabel.GetColor();
        m_noAlphaColor.a = 0.0f;
        m_hasBeenClicked = false;

        // The layout's preferred width is kept so each new text starts from it, whatever
        // SetMaxWidth set before.
        m_defaultMaxWidth = m_labelLayoutElement.preferredWidth;
    }

    public void SetMaxWidth(float width)
    {
        m_labelLayoutElement.preferredWidth = width;
    }

    public void FrameUpdate() // Called from paused state, cannot use a coroutine
    {
        // Nothing happens while hidden, for prompts without click-to-continue, or once the fade
        // has finished.
        if (!m_visible || !m_clickToContinueEnabled || m_doneFadingIn)
            return;
        // Unscaled time keeps advancing while the game is paused.
        float elapsedDisplayTime = Time.unscaledTime - m_displayTime;
        if (elapsedDisplayTime < m_clickToContinueDelayTime)
            return;

        m_clickToContinueReady = true;

        // With a 1 second delay and a 1 second fade, 1.5 seconds after the text appears the prompt
        // is at half of its base alpha.
        float lerpAmount = (elapsedDisplayTime - m_clickToContinueDelayTime) / m_clickToContinueFadeInTime;
        if (lerpAmount >= 1.0f)
        {
            m_clickToContinueLabel.SetColor(m_baseColor);
            m_doneFadingIn = true;
            return;
        }

        m_clickToContinueLabel.SetColor(Color.Lerp(m_noAlphaColor, m_baseColor, lerpAmount));
    }

    public void SetTutorialText(string gamestringLink, bool clickToContinue = true)
    {
        // Resets the width and the prompt state so every message starts fresh, with the prompt
        // fully transparent.
        m_labelLayoutElement.preferredWidth = m_defaultMaxWidth;
        m_tutorialTextLabel.SetTextFromGamestringPath(gamestringLink);
        m_clickToContinueLabel.SetColor(m_noAlphaColor);
        m_hasBeenClicked = false;
        m_clickToContinueReady = false;
        m_clickToContinueEnabled = clickToContinue;
        if (clickToContinue)
        {
            m_doneFadingIn = false;
            // Marks when the text appeared; FrameUpdate measures the delay and fade from here.
            m_displayTime = Time.unscaledTime;
            m_clickToContinueLabel.SetVisible(true);
        }
        else
        {
            m_clickToContinueLabel.SetVisible(false);
        }
    }

    public void Click()
    {
        // Records the click even if the prompt is not yet ready; callers can check
        // m_clickToContinueReady.
        m_hasBeenClicked = true;

    }




}
