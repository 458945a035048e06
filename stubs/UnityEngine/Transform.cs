// Stand-in for UnityEngine's Transform and RectTransform: ordered children, local position/rotation/scale, world values through
// the parent chain. RectTransform: anchoredPosition is the local x/y (anchors and pivot at the centre), rect comes from sizeDelta.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = new Vector3(1, 1, 1);
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		protected internal Transform() { }

		public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
		public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
		public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
		public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
			set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
			set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

		public Transform parent { get => m_parent; set => SetParent(value); }
		public Transform root => m_parent == null ? this : m_parent.root;
		public int childCount => m_children.Count;
		public Transform GetChild(int index) => m_children[index];

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, position);
			return m_parent == null ? p : m_parent.TransformPoint(p);
		}

		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(m_localRotation) * ((m_parent == null ? position : m_parent.InverseTransformPoint(position)) - m_localPosition);
			return new Vector3(Divide(p.x, m_localScale.x), Divide(p.y, m_localScale.y), Divide(p.z, m_localScale.z));
		}

		static float Divide(float a, float b) => b == 0 ? 0 : a / b;

		public void SetParent(Transform parent) => SetParent(parent, true);

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_parent))
			{
				return;
			}
			Vector3 position = this.position, scale = lossyScale;
			Quaternion rotation = this.rotation;
			if (m_parent != null)
			{
				Engine.RemoveRef(m_parent.m_children, this);
			}
			m_parent = parent;
			parent?.m_children.Add(this);
			if (worldPositionStays)
			{
				this.position = position;
				this.rotation = rotation;
				Vector3 s = parent == null ? new Vector3(1, 1, 1) : parent.lossyScale;
				m_localScale = new Vector3(Divide(scale.x, s.x), Divide(scale.y, s.y), Divide(scale.z, s.z));
			}
			Engine.Sync(m_gameObject);
		}

		public int GetSiblingIndex() => m_parent == null ? Engine.Roots.IndexOf(m_gameObject) : m_parent.m_children.IndexOf(this);

		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place here; in Unity SetSiblingIndex also reorders root
			// objects within the scene.
			if (m_parent != null)
			{
				Engine.RemoveRef(m_parent.m_children, this);
				m_parent.m_children.Insert(System.Math.Clamp(index, 0, m_parent.m_children.Count), this);
			}
		}

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_children.Count; i++)
			{
				yield return m_children[i];
			}
		}
	}

	public sealed class RectTransform : Transform
	{
		internal Vector2 m_sizeDelta;

		public Vector2 anchoredPosition
		{
			get => new Vector2(m_localPosition.x, m_localPosition.y);
			set => m_localPosition = new Vector3(value.x, value.y, m_localPosition.z);
		}

		public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }
		public Rect rect => new Rect(-m_sizeDelta.x / 2, -m_sizeDelta.y / 2, m_sizeDelta.x, m_sizeDelta.y);
	}
}
