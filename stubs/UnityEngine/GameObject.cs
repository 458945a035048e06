// Stand-in for UnityEngine's GameObject: components (Transform first), tag, layer, active state; lifecycle changes go through Engine.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal string m_tag = "Untagged";
		internal bool m_activeSelf = true, m_prefab, m_dontDestroy, m_dying;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			Attach(m_transform);
			Engine.s_objects.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any int is kept here, while Unity rejects a layer outside 0 to 31 with an error.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is stored here; Unity throws when the tag is not defined in the project's tag
		/// list.
		/// </summary>
		public string tag { get => m_tag; set => m_tag = value; }
		/// <summary>
		/// A tag that is not defined just compares unequal here, while Unity logs an error for it.
		/// </summary>
		public bool CompareTag(string tag) => m_tag == tag;

		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy => m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (m_activeSelf != value)
			{
				m_activeSelf = value;
				Engine.Sync(this);
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes<RequireComponent>(true))
			{
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
				{
					if (t != null && GetComponent(t) == null)
					{
						AddComponent(t);
					}
				}
			}
			if (componentType == typeof(RectTransform))
			{
				return m_transform as RectTransform ?? MakeRectTransform();
			}
			if (componentType.IsDefined(typeof(DisallowMultipleComponent), false) && GetComponent(componentType) != null)
			{
				Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
				return null;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (c is Behaviour b)
			{
				Engine.SyncBehaviour(b);
			}
			return c;
		}

		internal void Attach(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
		}

		// Unity's RectTransform takes the place of the Transform, keeping its values, parent and children.
		internal RectTransform MakeRectTransform()
		{
			Transform old = m_transform;
			RectTransform rt = new RectTransform
			{
				m_gameObject = this,
				m_localPosition = old.m_localPosition,
				m_localRotation = old.m_localRotation,
				m_localScale = old.m_localScale,
				m_parent = old.m_parent,
			};
			rt.m_children.AddRange(old.m_children);
			foreach (Transform child in rt.m_children)
			{
				child.m_parent = rt;
			}
			if (old.m_parent != null)
			{
				List<Transform> siblings = old.m_parent.m_children;
				siblings[siblings.FindIndex(s => ReferenceEquals(s, old))] = rt;
			}
			m_components[0] = rt;
			m_transform = rt;
			old.m_destroyed = true;
			return rt;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in m_components)
			{
				if (c is T t)
				{
					found.Add(t);
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return default;
			}
			if (GetComponent(typeof(T)) is T mine)
			{
				return mine;
			}
			foreach (Transform child in m_transform.m_children)
			{
				T found = child.m_gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null)
				{
					return found;
				}
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			GetComponentsInChildren(includeInactive, found);
			return found.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			result.Clear();
			Collect(includeInactive, result);
		}

		void Collect<T>(bool includeInactive, List<T> result)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in m_components)
			{
				if (c is T t)
				{
					result.Add(t);
				}
			}
			foreach (Transform child in m_transform.m_children)
			{
				child.m_gameObject.Collect(includeInactive, result);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (t.m_gameObject.activeInHierarchy && t.m_gameObject.GetComponent(typeof(T)) is T found)
				{
					return found;
				}
			}
			return default;
		}
	}
}
