// Stand-in for UnityEngine.UI's Selectable, Button, Toggle, Slider, Dropdown and InputField: values in serialised fields,
// onValueChanged only when a different value is set, pointer and selection handlers as Unity's.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler
	{
		static readonly List<Selectable> s_List = new List<Selectable>();
		public static List<Selectable> allSelectables => s_List;

		public bool interactable = true;

		public virtual bool IsInteractable() => interactable;

		public Selectable FindSelectableOnLeft() => FindSelectable(-1, 0);
		public Selectable FindSelectableOnRight() => FindSelectable(1, 0);
		public Selectable FindSelectableOnUp() => FindSelectable(0, 1);
		public Selectable FindSelectableOnDown() => FindSelectable(0, -1);

		// Unity's automatic navigation: the interactable selectable ahead in that direction with the best dot / distance^2.
		Selectable FindSelectable(float dx, float dy)
		{
			// Distances here run between transform positions; Unity measures from this rect's edge
			// toward each candidate's rect centre and skips selectables with navigation mode None.
			Vector3 from = transform.position;
			float bestScore = 0;
			Selectable best = null;
			foreach (Selectable s in s_List)
			{
				if (s == this || !s.IsInteractable())
					continue;
				Vector3 to = s.transform.position;
				float x = to.x - from.x, y = to.y - from.y, dot = x * dx + y * dy;
				if (dot <= 0)
					continue;
				float score = dot / (x * x + y * y);
				if (score > bestScore)
				{
					bestScore = score;
					best = s;
				}
			}
			return best;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// Any pointer button selects here; Unity reacts only to the left button.
			if (IsInteractable() && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		protected override void OnEnable() { s_List.Add(this); }
		protected override void OnDisable() { s_List.Remove(this); }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Any pointer button clicks here, as in Toggle and InputField; Unity's versions ignore
			// all but the left button.
			if (IsActive() && IsInteractable())
				onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;

		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable())
				isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		public SliderEvent onValueChanged = new SliderEvent();
		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1;
		[SerializeField] float m_Value;

		public float minValue { get => m_MinValue; set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); } } }
		public float maxValue { get => m_MaxValue; set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); } } }
		public float value { get => m_Value; set => Set(value); }

		void Set(float input)
		{
			float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_Value == newValue)
				return;
			m_Value = newValue;
			onValueChanged.Invoke(newValue);
		}
	}

	/// <summary>
	/// Clicks open no option list here; Unity's Dropdown shows its options on click.
	/// </summary>
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text;
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		public Text captionText;
		public List<OptionData> options = new List<OptionData>();
		public DropdownEvent onValueChanged = new DropdownEvent();
		[SerializeField] int m_Value;

		public int value
		{
			get => m_Value;
			set
			{
				if (value == m_Value || options.Count == 0)
					return;
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				RefreshShownValue();
				onValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue()
		{
			if (captionText != null)
				captionText.text = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)].text : "";
		}

		void Start() { RefreshShownValue(); }
	}

	// Focused from selection or a click until Return/KeypadEnter, deselection or disabling ends the edit and fires onEndEdit.
	public class InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();
		[SerializeField] string m_Text = "";
		bool m_AllowInput;

		public string text
		{
			get => m_Text;
			set
			{
				value = value ?? "";
				if (m_Text == value)
					return;
				m_Text = value;
				onValueChanged.Invoke(m_Text);
			}
		}

		public bool isFocused => m_AllowInput;

		public virtual void OnSelect(BaseEventData eventData) { ActivateInputField(); }
		public virtual void OnDeselect(BaseEventData eventData) { DeactivateInputField(); }
		public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }

		public void ActivateInputField()
		{
			if (IsActive() && IsInteractable())
				m_AllowInput = true;
		}

		public void DeactivateInputField()
		{
			if (!m_AllowInput)
				return;
			m_AllowInput = false;
			onEndEdit.Invoke(m_Text);
		}

		void LateUpdate()
		{
			// Only Return and KeypadEnter are read here: typed characters never reach text, unlike
			// Unity's field.
			if (m_AllowInput && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
				DeactivateInputField();
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}
	}
}
