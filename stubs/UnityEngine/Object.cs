// Stand-in for UnityEngine.Object: instance ids, Unity's fake null (destroyed compares == null), Destroy, FindObjectsOfType, and
// Instantiate, which clones a hierarchy: new components, then every serialised field copied (public or [SerializeField], not
// static/readonly/[NonSerialized]; arrays, List<T> and [Serializable] classes deep-copied; Object references into the clone remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		readonly int m_id = ++s_nextId;
		string m_name = "";
		internal bool m_destroyed;

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => m_name;
		internal virtual void SetName(string value) { m_name = value; }

		public int GetInstanceID() => m_id;
		public override int GetHashCode() => m_id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = (object)x == null || x.m_destroyed, yNull = (object)y == null || y.m_destroyed;
			return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => (object)exists != null && !exists.m_destroyed;

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) => Engine.DestroyLater(obj, t);
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null)
			{
				return;
			}
			if (go.transform.parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.m_dontDestroy = true;
		}

		public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type) is Object[] all && all.Length > 0 ? all[0] : null;

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.s_objects)
			{
				if (go.m_destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.m_components)
				{
					if (type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			Array typed = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				typed.SetValue(found[i], i);
			}
			return (Object[])typed;
		}

		public static Object Instantiate(Object original) => Clone(original, null, true);
		public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace);
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays);

		static Object Clone(Object original, Transform parent, bool worldStays)
		{
			if ((object)original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)New(original.GetType());
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject root;
			Engine.s_defer++;
			try
			{
				root = CloneTree(source, map);
				foreach (KeyValuePair<object, object> pair in map)
				{
					if (pair.Key is Component c && !(c is Transform))
					{
						CopyFields(c, pair.Value, map);
					}
				}
				root.name = source.name + "(Clone)";
				Transform t = root.transform, st = source.transform;
				if (st.parent != null && (worldStays || parent == null))
				{
					t.position = st.position;
					t.rotation = st.rotation;
				}
				if (parent != null)
				{
					t.SetParent(parent, worldStays);
				}
			}
			finally
			{
				Engine.s_defer--;
			}
			Engine.Sync(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name) { m_tag = source.m_tag, layer = source.layer, m_activeSelf = source.m_activeSelf };
			map[source] = go;
			foreach (Component c in source.m_components)
			{
				if (c is Transform st)
				{
					Transform t = st is RectTransform ? go.MakeRectTransform() : go.transform;
					t.m_localPosition = st.m_localPosition;
					t.m_localRotation = st.m_localRotation;
					t.m_localScale = st.m_localScale;
					if (st is RectTransform sr)
					{
						((RectTransform)t).m_sizeDelta = sr.m_sizeDelta;
					}
					map[st] = t;
				}
				else
				{
					Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
					if (c is Behaviour b)
					{
						((Behaviour)copy).m_enabled = b.m_enabled;
					}
					go.Attach(copy);
					map[c] = copy;
				}
			}
			foreach (Transform child in source.transform.m_children)
			{
				Transform t = CloneTree(child.gameObject, map).transform;
				t.m_parent = go.transform;
				go.transform.m_children.Add(t);
			}
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> s_plain = new Dictionary<Type, bool>();

		static void CopyFields(object source, object copy, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Fields(source.GetType()))
			{
				f.SetValue(copy, Copy(f.GetValue(source), map, 0));
			}
		}

		static object Copy(object value, Dictionary<object, object> map, int depth)
		{
			switch (value)
			{
				case null:
					return null;
				case Object o:
					return map.TryGetValue(o, out object mapped) ? mapped : o;
				case string _:
				case Delegate _:
					return value;
				case Array a:
					if (Plain(a.GetType().GetElementType()))
					{
						return a.Clone();
					}
					Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++)
					{
						array.SetValue(Copy(a.GetValue(i), map, depth), i);
					}
					return array;
			}
			Type t = value.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (Plain(t.GetGenericArguments()[0]))
				{
					return Activator.CreateInstance(t, value);
				}
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
				{
					list.Add(Copy(item, map, depth));
				}
				return list;
			}
			if (Plain(t))
			{
				return value;
			}
			if (depth >= 7)
			{
				return t.IsValueType ? value : null;
			}
			object copy = t.IsValueType ? value : New(t);
			foreach (FieldInfo f in Fields(t))
			{
				f.SetValue(copy, Copy(f.GetValue(value), map, depth + 1));
			}
			return copy;
		}

		static object New(Type t) =>
			t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

		// Value types holding only primitives, enums and strings are copied as they are.
		static bool Plain(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string))
			{
				return true;
			}
			if (!t.IsValueType)
			{
				return false;
			}
			if (!s_plain.TryGetValue(t, out bool plain))
			{
				s_plain[t] = true;
				plain = true;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					plain &= Plain(f.FieldType);
				}
				s_plain[t] = plain;
			}
			return plain;
		}

		static FieldInfo[] Fields(Type type)
		{
			if (!s_fields.TryGetValue(type, out FieldInfo[] fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					{
						bool marked = f.IsDefined(typeof(SerializeField), false);
						if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || marked) && Serialisable(f.FieldType, marked))
						{
							list.Add(f);
						}
					}
				}
				s_fields[type] = fields = list.ToArray();
			}
			return fields;
		}

		// Unity's rules; a delegate (the UI stand-in's listener) is kept when its field is marked [SerializeField].
		static bool Serialisable(Type t, bool marked)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(t))
			{
				return marked;
			}
			Type item = t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : typeof(void))
				: t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			if (item != null)
			{
				return !item.IsArray && !(item.IsGenericType && item.GetGenericTypeDefinition() == typeof(List<>)) && Serialisable(item, marked);
			}
			string ns = t.Namespace ?? "";
			if (ns == "System" || ns.StartsWith("System."))
			{
				return false;
			}
			return !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0 || t.IsValueType && (ns == "UnityEngine" || ns.StartsWith("UnityEngine."));
		}
	}
}
