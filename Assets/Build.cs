// Builders for the plainest UI objects: a GameObject with a RectTransform, the stand-in UI components, the project's UIControl
// subclass, and EventTrigger entries reaching UIControl.MouseDown/MouseUp/MouseEnter/MouseExit. Fill gives a control a child
// for each empty leaf-control field it declares (named after the field), blank sprites, silent sounds, transforms, layout
// elements and, for string fields named like gamestring paths, the path "UI/<Class>/<Field>". Handlers are bound to their
// component (not to a closure) wherever a prefab is cloned, so the copy's events call the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Build
{
	/// <summary>
	/// Fill builds a full control only when a field's declared type is exactly one of these types,
	/// since Array.IndexOf compares types by identity; a field typed as a subclass of one of them
	/// falls through to the later branches.
	/// </summary>
	static readonly Type[] s_leaves = { typeof(UIControl), typeof(UIButton), typeof(UILabel), typeof(UIImage), typeof(UICheckbox), typeof(UISlider),
		typeof(UIDropdown), typeof(UIEditBox), typeof(UIRadioButton), typeof(TutorialPanel), typeof(UILeaderboard) };
	/// <summary>
	/// Fill tests these against the field name after its m_ prefix is stripped, so m_titleString,
	/// seen as TitleString, ends with String and gets the path UI/&lt;Class&gt;/TitleString.
	/// </summary>
	static readonly string[] s_pathSuffixes = { "String", "Tooltip", "Link", "Hint", "Message", "Name" };
	/// <summary>
	/// Key checks paths against this set, and Setup.Register replaces it with the keys read from
	/// the GameStrings text resource.
	/// </summary>
	internal static HashSet<string> s_keys = new HashSet<string>();

	public static GameObject Node(Component parent, string name)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		// A null or destroyed parent fails Unity's bool test and leaves the node at the root;
		// SetParent with false keeps the node's local transform at its defaults.
		if (parent)
		{
			go.transform.SetParent(parent.transform, false);
		}
		return go;
	}

	public static T Control<T>(Component parent, string name, string text = null) where T : UIControl => (T)Make(Node(parent, name), typeof(T), text);

	/// <summary>
	/// Names are numbered from one, so ("Slot", 3) gives Slot1, Slot2 and Slot3.
	/// </summary>
	public static T[] Controls<T>(Component parent, string name, int count) where T : UIControl =>
		Enumerable.Range(1, count).Select(i => Control<T>(parent, name + i)).ToArray();

	public static T Prefab<T>(string name, Action<T> build = null) where T : UIControl
	{
		// c is assigned only inside the callback, so the method returns whatever the callback has
		// stored by the time BuildPrefab returns.
		T c = null;
		Engine.BuildPrefab(name, go =>
		{
			go.AddComponent<RectTransform>();
			c = (T)Make(go, typeof(T), null);
			build?.Invoke(c);
		});
		return c;
	}

	public static T Hide<T>(T c) where T : UIControl
	{
		// Only the m_visible flag changes, and c is returned so a Control call can be wrapped
		// inline.
		c.m_visible = false;
		return c;
	}

	public static void Hide(params UIControl[] controls)
	{
		foreach (UIControl c in controls)
		{
			c.m_visible = false;
		}
	}

	// The UI components a control of type t works through, then its own fields.
	static UIControl Make(GameObject go, Type t, string text)
	{
		// Labels get a Text as their graphic and every other control gets an Image; the cases
		// below cast this one component to the type they expect.
		Graphic graphic = typeof(UILabel).IsAssignableFrom(t) ? go.AddComponent<Text>() : go.AddComponent<Image>();
		UIControl c = (UIControl)go.AddComponent(t);
		// Each entry calls a static relay bound to c itself, not a closure, so a clone of a prefab
		// raises the events on its own control.
		EventTrigger trigger = go.AddComponent<EventTrigger>();
		Trigger(trigger, EventTriggerType.PointerDown, c, nameof(Down));
		Trigger(trigger, EventTriggerType.PointerUp, c, nameof(Up));
		Trigger(trigger, EventTriggerType.PointerEnter, c, nameof(Enter));
		Trigger(trigger, EventTriggerType.PointerExit, c, nameof(Exit));
		switch (c)
		{
			case UILabel label:
				label.m_textComponent = (Text)graphic;
				label.m_textComponent.text = text ?? "";
				break;
			case UIImage image:
				image.m_imageComponent = (Image)graphic;
				break;
			case UIButton button:
				button.m_buttonComponent = go.AddComponent<Button>();
				button.m_imageComponent = (Image)graphic;
				// The button's child label is kept in m_buttonLabel, while the checkbox's child
				// label below is created but not stored.
				button.m_buttonLabel = Control<UILabel>(go.transform, "Label", text);
				break;
			case UICheckbox checkbox:
				checkbox.m_toggle = go.AddComponent<Toggle>();
				Control<UILabel>(go.transform, "Label", text);
				break;
			case UISlider slider:
				slider.m_slider = go.AddComponent<Slider>();
				break;
			case UIDropdown dropdown:
				dropdown.m_dropdown = go.AddComponent<Dropdown>();
				dropdown.m_dropdown.captionText = Node(go.transform, "Caption").AddComponent<Text>();
				break;
			case UIEditBox edit:
				edit.m_inputField = go.AddComponent<InputField>();
				edit.m_textComponent = Node(go.transform, "Text").AddComponent<Text>();
				break;
			case UILeaderboard leaderboard:
				leaderboard.m_entryCount = 8;
				leaderboard.m_entriesReservedForPlayerScore = 3;
				leaderboard.m_entryPrefab = Prefabs.LeaderboardEntry;
				break;
		}
		// Fill runs after the switch, so fields the cases have already set count as filled and are
		// skipped.
		Fill(c);
		if (c is UILeaderboard board)
		{
			// Click reads m_retryButton.m_buttonComponent, so this call must come after Fill has
			// had its chance to create the button.
			Click(board.m_retryButton, board.RetryButtonClicked);
		}
		return c;
	}

	public static void Into(Component parent, params Component[] children)
	{
		foreach (Component c in children)
		{
			c.transform.SetParent(parent.transform, false);
		}
	}

	// Fills the empty serialised fields of c's own classes (below UIControl/MonoBehaviour) that plain objects can stand for.
	public static void Fill(MonoBehaviour c)
	{
		// The walk starts at the concrete type and stops before UIControl or MonoBehaviour, so
		// UIControl's own fields are never filled.
		for (Type t = c.GetType(); t != typeof(UIControl) && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// This skips the fields Unity would not serialise: (non-public and without
				// [SerializeField]), readonly, or [NonSerialized].
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)))
				{
					continue;
				}
				object value = f.GetValue(c);
				Type ft = f.FieldType;
				// m_retryButton becomes RetryButton, and a name without the m_ prefix is kept as
				// it is.
				string name = f.Name.StartsWith("m_") ? char.ToUpperInvariant(f.Name[2]) + f.Name.Substring(3) : f.Name;
				if (ft == typeof(string) && string.IsNullOrEmpty((string)value))
				{
					// Strings are checked before the filled test, so any null or empty string is
					// rewritten: to its path when the name has a listed suffix, and to ""
					// otherwise.
					f.SetValue(c, Array.Exists(s_pathSuffixes, name.EndsWith) ? "UI/" + t.Name + "/" + name : "");
				}
				else if ((value is Object o ? (bool)o : value != null) || name.EndsWith("Prefab"))
				{
					continue;
				}
				else if (Array.IndexOf(s_leaves, ft) >= 0)
				{
					// The child node takes the field's name, and its text is the gamestring path
					// when the English strings contain it, and empty otherwise.
					f.SetValue(c, Make(Node(c, name), ft, Key("UI/" + t.Name + "/" + name)));
				}
				else if (ft == typeof(Sprite))
				{
					f.SetValue(c, Art.Sprite(name));
				}
				else if (ft == typeof(AudioData))
				{
					f.SetValue(c, Art.Sound(name));
				}
				else if (ft == typeof(Transform) || ft == typeof(RectTransform))
				{
					f.SetValue(c, Node(c, name).transform);
				}
				else if (ft == typeof(LayoutElement))
				{
					f.SetValue(c, Node(c, name).AddComponent<LayoutElement>());
				}
				else if (typeof(IList).IsAssignableFrom(ft) && !ft.IsArray || ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(ft))
				{
					f.SetValue(c, Activator.CreateInstance(ft));
				}
			}
		}
	}

	// The path itself when the English strings have it, else no text.
	public static string Key(string path) => s_keys.Contains(path) ? path : "";

	public static void Click(UIButton b, UnityAction action) => b.m_buttonComponent.onClick.AddListener(action);
	public static UIButton Button(Component parent, string name, UnityAction action, string text = null)
	{
		// The default path uses the type of the component passed as parent, so a parent of type
		// PauseMenu with the name Resume gives Key("UI/PauseMenu/Resume"), and a Transform parent
		// gives UI/RectTransform/Resume.
		UIButton b = Control<UIButton>(parent, name, text ?? Key("UI/" + parent.GetType().Name + "/" + name));
		Click(b, action);
		return b;
	}
	public static void Toggled(UICheckbox c, UnityAction<bool> action) => c.m_toggle.onValueChanged.AddListener(action);
	public static void Slid(UISlider s, UnityAction<float> action) => s.m_slider.onValueChanged.AddListener(action);
	public static void Picked(UIDropdown d, UnityAction<int> action) => d.m_dropdown.onValueChanged.AddListener(action);
	public static void Edited(UIEditBox e, UnityAction<string> onEndEdit) => e.m_inputField.onEndEdit.AddListener(onEndEdit);
	public static void Typed(UIEditBox e, UnityAction<string> onValueChanged) => e.m_inputField.onValueChanged.AddListener(onValueChanged);

	// A handler made of a static method of `holder` whose first parameter is bound to target (kept by clones of target).
	public static T Bound<T>(Object target, Type holder, string method) where T : Delegate =>
		(T)Delegate.CreateDelegate(typeof(T), target, holder.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));

	static void Trigger(EventTrigger trigger, EventTriggerType id, UIControl c, string relay)
	{
		EventTrigger.Entry entry = new EventTrigger.Entry { eventID = id };
		// Delegate creation with a target binds the relay's first parameter to c, which leaves the
		// BaseEventData as the delegate's only argument.
		entry.callback.AddListener(Bound<UnityAction<BaseEventData>>(c, typeof(Build), relay));
		trigger.triggers.Add(entry);
	}

	/// <summary>
	/// Trigger looks these relays up by name among static methods, so each must stay static and
	/// keep the (UIControl, BaseEventData) signature.
	/// </summary>
	static void Down(UIControl c, BaseEventData e) => c.MouseDown();
	static void Up(UIControl c, BaseEventData e) => c.MouseUp();
	static void Enter(UIControl c, BaseEventData e) => c.MouseEnter();
	static void Exit(UIControl c, BaseEventData e) => c.MouseExit();

	// Adds a component with its serialised lists and [Serializable] fields made, as Unity does for a component in an asset.
	public static T Add<T>(GameObject go) where T : MonoBehaviour
	{
		T c = go.AddComponent<T>();
		// Unlike Fill, this walk also covers UIControl's fields and makes only null List<> fields
		// and [Serializable] classes from FixedPoint's assembly; arrays, strings and Unity object
		// references stay null.
		for (Type t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type ft = f.FieldType;
				if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && f.GetValue(c) == null
					&& (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) || ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.Assembly == typeof(FixedPoint).Assembly))
				{
					f.SetValue(c, Activator.CreateInstance(ft));
				}
			}
		}
		return c;
	}
}
