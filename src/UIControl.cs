/*
 * Base for UI widgets. It routes mouse presses to UISystem's current input control, keeps tooltip
 * text resolved from a string path, and shows or hides its GameObject through SetVisible, which
 * then calls the OnControlShow or OnControlHide hook. Awake caches the RectTransform before Start
 * applies the default tooltip and the initial visibility. Positions and sizes can be set raw, or
 * corrected for screen aspect against the CanvasScaler reference resolution; jump run mode always
 * uses the raw path.
 */
using UnityEngine;

public class UIControl : MonoBehaviour {

	public Animator m_animator;

	public RectTransform m_rectTransform {
		get;
		protected set;
	}

	public string m_tooltipText {
		get;
		private set;
	}

	[Tooltip("When this is on, clicking this control will set it as the UISystem's current input control.")]
	public bool m_acceptsClicks = true;
	public bool m_tooltipEnabled = true;
	public bool m_blockWorldRaycasts = true;

	public string m_defaultTooltipText = "";
	public Vector3 m_tooltipOffset = new Vector3(0f, 0f, 0f);

	/// <summary>
	/// m_visible records the last SetVisible call, not activeInHierarchy, so hiding a parent leaves
	/// it true.
	/// </summary>
	public bool m_visible = true;
	[Tooltip("The normalized position on this control's rect where the tooltip should be anchored to.")]
	public Vector2 m_tooltipAnchor = new Vector2(0f, 1f);
	[Tooltip("The anchor for the tooltip's rect.")]
	public Vector2 m_tooltipRectAnchorPoint = new Vector2(0f, 0f);

	protected virtual void Awake() {
		// The tooltip text starts empty rather than null.
		m_tooltipText = "";
		m_rectTransform = GetComponent<RectTransform>();
	}

	protected virtual void Start() {
		if ( m_defaultTooltipText != "" ) {
			SetTooltipTextFromGamestringPath(m_defaultTooltipText);
		}
		// Reapplying m_visible makes the inspector value take effect and fires the show or hide
		// hook once at startup.
		SetVisible(m_visible);
	}

	void OnDisable() {
		// The tooltip is hidden on disable only when a UISystem instance exists.
		if ( UISystem.Get() ) {
			SetTooltipVisible(false);
		}
	}

	public virtual void MouseDown() {
		if ( !m_acceptsClicks ) return;

		// Only a control that is active in the hierarchy becomes the input control; MouseUp clears
		// the input control either way.
		if ( GetVisibleInHierarchy() ) {
			UISystem.Get().SetInputControl(this);
		}
	}

	public virtual void MouseUp() {
		if ( !m_acceptsClicks ) return;

		UISystem.Get().ClearInputControl();
	}

	public virtual void MouseEnter() {
		SetTooltipVisible(true);
	}

	public virtual void MouseExit() {
		SetTooltipVisible(false);
	}

	public virtual void ToggleVisible() {
		// Toggling works from m_visible, so a control hidden only through a parent is treated as
		// visible and gets hidden.
		SetVisible( !m_visible );
	}

	public virtual void SetVisible( bool visible ) {
		//If we used SetVisible to hide ourselves, clear our input.
		if ( visible == false && UISystem.Get().m_currentInputControl == this ) {
			UISystem.Get().ClearInputControl();
		}

		m_visible = visible;
		// Deactivating the GameObject also triggers OnDisable, which hides the tooltip.
		gameObject.SetActive(visible);
		if ( m_visible ) {
			OnControlShow();
		} else {
			OnControlHide();
		}
	}

	public void SetTooltipEnabled( bool enabled ) {
		m_tooltipEnabled = enabled;	
		//If we're disabling the tooltip, hide it as well.
		if ( !enabled ) {
			SetTooltipVisible(false);
		}
	}

	public void SetTooltipVisible( bool visible ) {
		// A disabled tooltip takes the hide path even when visible is true, so showing never
		// bypasses m_tooltipEnabled.
		if ( visible && m_tooltipEnabled ) {
			OnTooltipShow();
			UISystem.Get().ShowTooltip(this);
		} else {
			OnTooltipHide();
			UISystem.Get().HideTooltip(this);
		}
	}

	public void SetAnchoredPositionRaw( Vector2 position ) {
		m_rectTransform.anchoredPosition = position;
	}

	/// <summary>
	/// Scales by reference/actual aspect ratio, weighted by the CanvasScaler match. E.g. reference
	/// 16:9 on a 4:3 screen with match 1 gives ratioScale 1.333, so x is scaled by 1.333. With a
	/// middle match, each axis takes that share of the scaling.
	/// </summary>
	public void SetAnchoredPosition( Vector2 position ) {
		//set anchored position here, keeping the ratio correct.
		if ( GameSystem.Get().m_runMode == RunMode.jump ) {
			SetAnchoredPositionRaw(position);
			return;
		}

		UISystem uiSystem = UISystem.Get();
		float referenceRatio = uiSystem.m_canvasScaler.referenceResolution.x /uiSystem.m_canvasScaler.referenceResolution.y;
		float actualRatio = (float)Screen.width / (float)Screen.height;
		float ratioScale = referenceRatio / actualRatio;

		float widthMatch = uiSystem.m_canvasScaler.matchWidthOrHeight;
		// heightMatch weights the y axis. With match 0.5 and ratioScale 1.333, both x and y are
		// multiplied by Lerp(1, 1.333, 0.5), which is about 1.167.
		float heightMatch = (1f - widthMatch);
		if ( widthMatch > 0 ) {
			position.x *= Mathf.Lerp(1f, ratioScale, widthMatch);
		}
		if ( heightMatch > 0 ) {
			position.y *= Mathf.Lerp(1f, ratioScale, heightMatch);
		}

		m_rectTransform.anchoredPosition = position;
	}

	public Vector2 GetSize() {
		return m_rectTransform.sizeDelta;
	}

	public virtual void SetSizeRaw( Vector2 size ) {
		m_rectTransform.sizeDelta = size;
	}

	public virtual void SetSize( Vector2 size ) {
		//sizeDelta is specified relative to resolution width/height, take into account the different ratio here before setting sizeDelta.
		if ( GameSystem.Get().m_runMode == RunMode.jump ) {
			SetSizeRaw(size);
			return;
		}

		UISystem uiSystem = UISystem.Get();
		float referenceRatio = uiSystem.m_canvasScaler.referenceResolution.x /uiSystem.m_canvasScaler.referenceResolution.y;
		float actualRatio = (float)Screen.width / (float)Screen.height;
		float ratioScale = referenceRatio / actualRatio;
		// Unlike SetAnchoredPosition, both axes get the full ratio whatever the match is. A 16:9
		// reference on a 4:3 screen turns (300, 100) into (400, 133.3).
		size *= ratioScale;

		m_rectTransform.sizeDelta = size;
	}

	public void SetTooltipTextFromGamestringPath( string path ) {
		// Storing the path lets Start and LanguageChanged re-resolve the text. SetTooltipText
		// leaves the stored path as it is, so after a path has been set once, a language change
		// replaces any direct text with that path's string.
		m_defaultTooltipText = path;
		m_tooltipText = GameStrings.String(path);
	}

	public void SetTooltipText( string text ) {
		m_tooltipText = text;	
	}
	public virtual void OnControlShow() {
		
	}

	public virtual void OnControlHide() {
		
	}

	public virtual void OnTooltipShow() {

	}

	public virtual void OnTooltipHide() {

	}

	public bool GetVisibleInHierarchy() {
		return gameObject.activeInHierarchy;
	}

	public virtual void LanguageChanged() {
		// Only path-based tooltips are re-resolved; an empty path leaves the current text as it
		// is.
		if ( m_defaultTooltipText != "" ) {
			SetTooltipTextFromGamestringPath(m_defaultTooltipText);
		}
	}
}
