// Stand-in for UnityEngine's Component and Behaviour (enabled; Engine keeps each Behaviour's lifecycle state here).
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject.m_transform;
		public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
		public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

		internal override string GetName() => m_gameObject.name;
		internal override void SetName(string value) { m_gameObject.name = value; }

		public T GetComponent<T>() => m_gameObject.GetComponent<T>();
		public Component GetComponent(System.Type type) => m_gameObject.GetComponent(type);
		public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_gameObject.GetComponentsInChildren(includeInactive, result);
		public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true, m_awoken, m_onEnabled, m_started, m_listed;
		MethodInfo[] m_messages;

		public bool enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled != value)
				{
					m_enabled = value;
					Engine.SyncBehaviour(this);
				}
			}
		}

		internal MethodInfo[] Messages => m_messages ??= Engine.MessagesOf(GetType());
	}
}
