/*
 * Base component for units with hit points, facing, buffs, layered tint and flashing, plus a
 * sprite that scales a range indicator. Awake restores live state and sizes a child HP bar, and
 * Initialize runs once to gather the mesh renderers that tinting writes to. Damage and HP setters
 * clamp current HP and all pass through UpdateHP, which calls Die at zero. Die leads to Remove,
 * which strips buffs and effects, deactivates at once or after the death time, and reports the
 * death. Reset brings a removed unit back into play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum DamageType { normal, ability }
public enum RangeIndicatorType { circle, box }

public class Unit : SyncPosition
{
	/// <summary>
	/// Set through SetTag, which also renames the GameObject to the id plus this number.
	/// </summary>
	public int m_tag { get; protected set; }
	public string m_id;
	public bool m_poolUnit;
	public bool m_ignoreInFreeDemo;
	public string m_displayName;
	public string m_description;
	public SyncColliderCircle m_circleCollider;
	public int m_maxHP;
	public int m_overlayHP;
	public Vector2 m_statusBarSize = new Vector2(100, 20);
	public Vector3 m_statusBarOffset;
	public const float C_STATUS_BAR_Z_OFFSET = -4;
	public PlacementMode m_placementMode;
	public bool m_facingHandledInAnimation;
	public bool m_facingUsesFloatDirection;
	public bool m_hasAnimVariant;
	public bool m_selectable;
	public float m_deathTime;
	public AudioData m_deathSound;
	public float m_flashTime = 0.125f;
	protected bool m_flashForward = true;
	public Color m_flashColor = new Color(0.55f, 1f, 0.55f, 0.88f);
	public List<AnimParams> m_animBoolsToReset;
	public SpriteRenderer m_spriteRenderer;
	public Animator m_animator;
	public float m_extraZOffset;
	/// <summary>
	/// Filled once by Initialize; SetRendererTintColor writes the combined tint into each one's
	/// material.
	/// </summary>
	private List<Renderer> m_meshes = new List<Renderer>();
	protected bool m_initialized;
	public bool m_isAlive { get; protected set; }
	public int m_currentHP { get; protected set; }
	public HPBar m_HPBar { get; protected set; }
	public FVector2 m_facing { get; protected set; }
	public float m_deactivationTime { get; protected set; }
	public bool m_cleanedUp { get; protected set; }
	/// <summary>
	/// Copied from m_deathTime on every reset; Remove zeroes it for immediate removal, and zero
	/// means deactivate straight away.
	/// </summary>
	public float m_currentDeathTime { get; private set; }
	public bool m_invulnerable { get; protected set; }
	public bool m_stunned { get; protected set; }
	public List<VisualFX> m_attachedVFX { get; private set; }
	public List<Transform> m_cakeAttachPoints;
	protected bool m_flashing;
	protected float m_flashTimer;
	protected bool m_selected;
	protected int m_currentCakeAttachIndex;
	/// <summary>
	/// Named tint layers, combined into one color by GetTintColor.
	/// </summary>
	private Dictionary<string, Color> m_tintColors = new Dictionary<string, Color>();

	public List<Buff> m_buffs = new List<Buff>();

	protected virtual void Awake()
	{
		InitializeProperties();

		// The HP bar is only looked up for units with positive max HP; otherwise m_HPBar stays
		// null and every HP bar update is skipped.
		if (m_maxHP > 0)
		{
			m_HPBar = gameObject.GetComponentInChildren<HPBar>();
			if (m_HPBar)
			{
				RectTransform rectTransform = m_HPBar.GetComponent<RectTransform>();
				rectTransform.localPosition = new Vector3(m_statusBarOffset.x, m_statusBarOffset.y, m_statusBarOffset.z + C_STATUS_BAR_Z_OFFSET);
				rectTransform.sizeDelta = m_statusBarSize;
				m_HPBar.SetMaxValue(m_maxHP, m_overlayHP);
				m_HPBar.SetCurrentValue(m_currentHP);
			}
		}

		if (!m_circleCollider)
			print("ERROR " + name + " does not have a SyncColliderCircle set up.");
	}

	public virtual void Initialize(bool recalculatePaths = true)
	{
		// The guard keeps repeated calls from adding the same renderers to m_meshes twice.
		if (m_initialized)
			return;

		List<GameObject> children = Util.AllChildren(gameObject);
		// The unit's own object is appended so its renderer is checked along with the children's.
		children.Add(gameObject);
		for (int i = 0; i < children.Count; i++)
		{
			Renderer r = children[i].GetComponent<Renderer>();
			// Sprite renderers are tinted through m_spriteRenderer.color instead, and line
			// renderers get no tint.
			if (r && !(r is SpriteRenderer) && !(r is LineRenderer))
				m_meshes.Add(r);
		}

		if (m_hasAnimVariant)
		{
			// pick a random variant
			int rnd = UnityEngine.Random.Range(0, 2);
			AnimationSystem.SetParamBool(m_animator, AnimParams.useB, rnd == 1 ? true : false);
		}

		m_initialized = true;
	}

	protected virtual void InitializeProperties()
	{
		// Shared by Awake and Reset so a reused unit starts from the same live state as a new one.
		m_currentHP = m_maxHP;
		m_isAlive = true;
		m_facing = FVector2.right;
		m_cleanedUp = false;
		m_selected = false;
		m_invulnerable = false;
		m_stunned = false;
		m_attachedVFX = new List<VisualFX>();
		m_flashing = false;
		m_currentCakeAttachIndex = 0;
		m_currentDeathTime = m_deathTime;
	}

	public virtual void FrameUpdate()
	{
		//Update FX things
		if (m_flashing)
			UpdateFlashingState();
	}

	public virtual void Think()
	{
		// ignore the player only buffs, they may have a duration but are handled specially by the structure itself. (Like the recently moved or training dummy buff)
		for (int i = 0; i < m_buffs.Count; i++)
			if (!(m_buffs[i] is StructureBuff) && !(m_buffs[i] is EnemyBuff))
				m_buffs[i].Think();
	}

	public void SetTag(int tag)
	{
		this.m_tag = tag;
		gameObject.name = m_id + " #" + m_tag;
	}

	public virtual void OnClick() { }

	public void SetCleanedUp()
	{
		this.m_cleanedUp = true;
	}

	public virtual void Remove(bool immediate = false)
	{
		if (m_selected)
			UnitSelection.Get().ForceDeselect();

		m_isAlive = false;

		if (immediate)
			m_currentDeathTime = 0;

		// Walking from the end keeps indexes valid if a buff's Remove takes it out of m_buffs.
		for (int i = m_buffs.Count - 1; i >= 0; i--)
			if (m_buffs[i])
				m_buffs[i].Remove();

		for (int i = 0; i < m_attachedVFX.Count; i++)
			if (m_attachedVFX[i])
				VFXManager.Get().DetachVFXFromUnit(m_attachedVFX[i]);

		// With no death time left the object is deactivated now; otherwise it stays active with
		// its HP bar hidden.
		if (m_currentDeathTime == 0)
			Deactivate();
		else if (m_HPBar)
			m_HPBar.SetVisible(false);

		// Reported as dead in both cases, whether deactivated now or not.
		UnitSystem.Get().RegisterUnitDied(this);
	}

	public virtual void Die()
	{
		AnimationSystem.SetParamBool(m_animator, AnimParams.dead, true);
		AudioEngine.Play(m_deathSound);
		Remove();
	}

	public virtual void Deactivate()
	{
		gameObject.SetActive(false);
	}

	public virtual void Reset()
	{
		// Initialize is not run again, so the renderer list gathered the first time is kept.
		InitializeProperties();

		//Make sure it's activated again
		gameObject.SetActive(true);

		if (m_hasAnimVariant)
		{
			// pick a random variant
			int rnd = UnityEngine.Random.Range(0, 2);
			AnimationSystem.SetParamBool(m_animator, AnimParams.useB, rnd == 1 ? true : false);
		}

		if (m_HPBar)
		{
			m_HPBar.SetCurrentValue(m_currentHP);
			m_HPBar.SetVisible(true);
		}

		for (int i = 0; i < m_animBoolsToReset.Count; i++)
			AnimationSystem.SetParamBool(m_animator, m_animBoolsToReset[i], false);

		ClearAllTintColors();
	}

	public void SetFacing(FVector2 facing)
	{
		// The old facing's bool is cleared before m_facing is overwritten, so only one of up,
		// down, left and right stays true.
		if (m_facingHandledInAnimation && !m_facingUsesFloatDirection)
			AnimationSystem.SetParamBool(m_animator, GetFacingParamFromFacing(m_facing), false);
		m_facing = facing;
		if (m_facingHandledInAnimation && !m_facingUsesFloatDirection)
			AnimationSystem.SetParamBool(m_animator, GetFacingParamFromFacing(facing), true);
		if (m_facingHandledInAnimation && m_facingUsesFloatDirection)
			AnimationSystem.SetParamFloat(m_animator, AnimParams.direction, GetFacingFloatFromFacing(facing));

		if (!m_facingHandledInAnimation)
			SetFacingFromAngle(Util.ConvertFacingToEulerAngles(facing).z);
	}

	/// <summary>
	/// Only exact unit vectors match; any other facing, including diagonals, falls back to right.
	/// </summary>
	public AnimParams GetFacingParamFromFacing(FVector2 facing)
	{
		if (facing == FVector2.up)
			return AnimParams.up;
		else if (facing == FVector2.down)
			return AnimParams.down;
		else if (facing == FVector2.left)
			return AnimParams.left;
		else
			return AnimParams.right;
	}

	public float GetFacingFloatFromFacing(FVector2 facing)
	{
		// Codes run clockwise from up: up 0, right 1, down 2, left 3.
		if (facing == FVector2.up)
			return 0;
		else if (facing == FVector2.down)
			return 2;
		else if (facing == FVector2.left)
			return 3;
		else
			return 1;
	}

	public virtual void SetFacingFromAngle(FixedPoint angle)
	{
		// A negative remainder is shifted up by 360, so -90 becomes 270.
		angle %= 360;

		if (angle < 0)
			angle += 360;

		transform.eulerAngles = new Vector3(0, 0, (float)angle);

		Vector3 scale = transform.localScale;

		float HPScale = 1.0f;

		//Flip unit over
		if (angle > 90 && angle <= 270)
		{
			// Taking the absolute value first means repeated calls set the sign instead of
			// toggling it.
			transform.localScale = new Vector3(scale.x, Mathf.Abs(scale.y) * -1.0f, scale.z);
			HPScale *= -1.0f;
		}
		else
		{
			transform.localScale = new Vector3(scale.x, Mathf.Abs(scale.y), scale.z);
		}

		//Flip status bar over as well to counteract the unit
		if (m_HPBar)
		{
			Vector3 HPBarScale = m_HPBar.transform.localScale;
			// The bar's x is negated while the unit is flipped, so the bar still reads the same
			// way.
			HPBarScale.x = Mathf.Abs(HPBarScale.x) * HPScale;
			m_HPBar.transform.localScale = HPBarScale;
		}

	}

	public void SetDeactivationTime(float time)
	{
		m_deactivationTime = time;
	}

	public void TakeDamage(int amount)
	{
		TakeDamage(amount, null, DamageType.normal);
	}

	/// <summary>
	/// A negative amount heals, and invulnerability only blocks positive amounts.
	/// </summary>
	public virtual void TakeDamage(int amount, Unit caster, DamageType dmgType, bool ignoreInvulnerable = false)
	{
		if (!m_isAlive)
			return;

		if (amount == 0)
			return;

		if (amount > 0 && m_invulnerable && !ignoreInvulnerable)
			return;

		// Positive damage is capped at the HP left, so a structure caster is credited at most
		// that: 50 damage on 30 HP credits 30.
		if (amount > 0)
			amount = Mathf.Min(amount, m_currentHP);

		if (caster && caster is StructureUnit)
			(caster as StructureUnit).AddDamageDealt(amount, dmgType);

		// The clamp also caps healing: -20 at 90 of 100 HP gives 100.
		m_currentHP = Mathf.Clamp(m_currentHP - amount, 0, m_maxHP);
		UpdateHP();
	}

	public void SetHP(int hp)
	{
		// Setting 0 reaches Die through UpdateHP.
		m_currentHP = Mathf.Clamp(hp, 0, m_maxHP);
		UpdateHP();
	}

	public void SetMaxHP(int hp)
	{
		this.m_maxHP = hp;
		// Lowering the max pulls current HP down with it; raising it leaves current HP unchanged.
		this.m_currentHP = Mathf.Min(m_maxHP, m_currentHP);

		if (m_HPBar)
			m_HPBar.SetMaxValue(m_maxHP, m_overlayHP);

		UpdateHP();
	}

	protected virtual void UpdateHP()
	{
		if (m_HPBar)
			m_HPBar.SetCurrentValue(m_currentHP);

		if (m_currentHP == 0)
			Die();
	}

	public virtual void ApplyBuff(Buff buff) { }

	public virtual void RemoveBuff(Buff buff) { }

	public virtual void RefreshBuff(Buff buff) { }

	public virtual void TransitionToDay()
	{
		StopFlashing();
	}

	public virtual void TransitionToNight() { }

	public void StartFlashing()
	{
		if (m_flashing)
			return;

		// A zero flash time is nudged up so the percent divisions in UpdateFlashingState never
		// divide by zero.
		if (m_flashTime == 0)
			m_flashTime += 0.001f;

		m_flashing = true;
		m_flashTimer = 0;
		m_flashForward = true;
	}

	public void StopFlashing()
	{
		if (!m_flashing)
			return;

		m_flashing = false;
		// The layer is set to white, which subtracts nothing in GetTintColor, rather than being
		// removed.
		SetTintColor(Color.white, "Flashing");
	}

	private void UpdateFlashingState()
	{
		m_flashTimer += Time.deltaTime;

		// Each time the timer passes m_flashTime it wraps and the direction flips, so the tint
		// swings white to flash color and back; with 0.125, 0.05 forward gives 0.4.
		if (m_flashTimer > m_flashTime)
		{
			m_flashTimer -= m_flashTime;
			m_flashForward = !m_flashForward;
		}

		float percent;

		if (m_flashForward)
			percent = m_flashTimer / m_flashTime;
		else
			percent = (m_flashTime - m_flashTimer) / m_flashTime;

		SetTintColor(Color.Lerp(Color.white, m_flashColor, percent), "Flashing");
	}

	public virtual void SetSelected(bool selected)
	{
		m_selected = selected;
	}

	public void UpdateInvulnerability()
	{
		// Rebuilt from the current buffs, so the flag reflects m_buffs only as of the last call;
		// UpdateStunned works the same way.
		m_invulnerable = false;

		for (int i = 0; i < m_buffs.Count; i++)
		{
			if (m_buffs[i].m_invulnerable)
			{
				m_invulnerable = true;
				break;
			}
		}
	}

	public void UpdateStunned()
	{
		m_stunned = false;

		for (int i = 0; i < m_buffs.Count; i++)
		{
			if (m_buffs[i].m_stunned)
			{
				m_stunned = true;
				break;
			}
		}
	}

	/// <summary>
	/// Returns the first buff with a matching id, or null when none matches.
	/// </summary>
	public Buff GetBuff(string id)
	{
		for (int i = 0; i < m_buffs.Count; i++)
		{
			if (m_buffs[i].m_id == id)
			{
				return m_buffs[i];
			}
		}
		return null;
	}

	public void AttachVFXToUnit(VisualFX vfx)
	{
		// SetParent with worldPositionStays false keeps this zero local position, so the effect
		// sits on the unit's origin.
		vfx.transform.localPosition = new Vector2(0, 0);
		vfx.transform.SetParent(transform, false);

		m_attachedVFX.Add(vfx);
	}

	public void SetTintColor(Color color, string name)
	{
		m_tintColors[name] = color;
		SetRendererTintColor();
	}

	public void ClearTintColor(string name)
	{
		m_tintColors.Remove(name);
		SetRendererTintColor();
	}

	public void ClearAllTintColors()
	{
		// A fresh dictionary replaces the old one, which drops every layer including "Flashing".
		m_tintColors = new Dictionary<string, Color>();
		SetRendererTintColor();
	}

	private void SetRendererTintColor()
	{
		Color c = GetTintColor();

		if (m_meshes.Count > 0)
		{
			for (int i = 0; i < m_meshes.Count; i++)
			{
				// Reading material gives each renderer its own material instance, so the tint does
				// not reach other objects sharing the material.
				m_meshes[i].material.SetColor("_Tint", c);
			}
		}

		if (m_spriteRenderer)
		{
			m_spriteRenderer.color = c;
		}
	}

	/// <summary>
	/// Starting from white, each layer subtracts its shortfall from 1 per channel: layers (1, 0.5,
	/// 1, 1) and (0.8, 1, 1, 1) give (0.8, 0.5, 1, 1). Channels are not clamped, so stacked layers
	/// can drive them below zero.
	/// </summary>
	public Color GetTintColor()
	{
		Color color = Color.white;

		foreach (KeyValuePair<string, Color> pair in m_tintColors)
		{
			Color subtractedColor = pair.Value;
			color.r -= 1 - subtractedColor.r;
			color.g -= 1 - subtractedColor.g;
			color.b -= 1 - subtractedColor.b;
			color.a -= 1 - subtractedColor.a;
		}

		return color;
	}

	/// <summary>
	/// Hands out attach points in order and returns null once all are used; InitializeProperties
	/// restarts the count at 0.
	/// </summary>
	public Transform NextCakeAttachPoint()
	{
		Transform ret = null;
		if (m_currentCakeAttachIndex < m_cakeAttachPoints.Count)
		{
			ret = m_cakeAttachPoints[m_currentCakeAttachIndex];
			++m_currentCakeAttachIndex;
		}
		return ret;
	}
}

public class RangeIndicator : MonoBehaviour
{
	public RangeIndicatorType m_type;

	private float m_range;

	/// <summary>
	/// A circle scales x and y by the range, while a box stretches only x.
	/// </summary>
	public void SetRange(FixedPoint range)
	{
		m_range = (float)range;

		switch (m_type)
		{
			case RangeIndicatorType.circle:
				transform.localScale = new Vector3(m_range, m_range, 1);
				break;
			case RangeIndicatorType.box:
				transform.localScale = new Vector3(m_range, 1, 1);
				break;
		}
	}

	public void SetVisible(bool visible)
	{
		gameObject.SetActive(visible);
	}

	public bool GetVisible()
	{
		// activeInHierarchy is false under an inactive parent even after SetVisible(true).
		return gameObject.activeInHierarchy;
	}
}
