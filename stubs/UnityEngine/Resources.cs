// Stand-in for UnityEngine's Resources and TextAsset: text files under Engine.ResourcesRoot (path without extension,
// case-insensitive) and the assets registered with Engine.RegisterResource (a prefab answers for its components).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_bytes;
		string m_text;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_text = text; m_bytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			m_bytes = bytes;
			using (StreamReader r = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
			{
				m_text = r.ReadToEnd();
			}
		}

		public string text => m_text;
		public byte[] bytes => m_bytes;
		public override string ToString() => m_text;
	}

	public static class Resources
	{
		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type systemTypeInstance)
		{
			path = Engine.ResourcePath(path);
			if (Engine.s_assets.TryGetValue(path, out Object asset) && As(asset, systemTypeInstance) is Object found)
			{
				return found;
			}
			return systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) ? Engine.LoadText(path) : null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			path = Engine.ResourcePath(path);
			List<T> all = new List<T>();
			foreach (KeyValuePair<string, Object> a in Engine.s_assets)
			{
				if (Under(a.Key, path) && As(a.Value, typeof(T)) is T found)
				{
					all.Add(found);
				}
			}
			if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && Engine.ResourcesRoot is string root)
			{
				string dir = Path.Combine(root, path);
				IEnumerable<string> files = Directory.Exists(dir) ? Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories) : Enumerable.Empty<string>();
				foreach (string file in files.OrderBy(f => f, StringComparer.Ordinal))
				{
					string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
					all.Add((T)(Object)Engine.LoadText(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length)));
				}
			}
			return all.ToArray();
		}

		static bool Under(string path, string folder) =>
			folder.Length == 0 || path.Equals(folder, StringComparison.OrdinalIgnoreCase) || path.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);

		static Object As(Object asset, Type type) =>
			type.IsInstanceOfType(asset) ? asset : asset is GameObject go && !typeof(GameObject).IsAssignableFrom(type) ? go.GetComponent(type) : null;
	}
}
