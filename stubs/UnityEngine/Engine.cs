// Stand-in member (no Unity counterpart): the player loop and the tables the host, the Assets and the tests drive.
//   Scenes[name] = builder; LoadFirstScene(name) loads at once, SceneManager.LoadScene at the end of the frame.
//   BuildPrefab(name, build) / Prefab(go): a hierarchy kept as an asset (no scene, no lifecycle, not found, not unloaded).
//   RegisterResource(path, asset) and ResourcesRoot (TextAssets) answer Resources.Load/LoadAll.
//   Frame(dt) runs one frame, once the web requests in flight are answered; Roots lists the live root GameObjects; PersistentDataPath, Platform (Application.platform), QuitRequested (set by Application.Quit;
//   at the end of that frame OnApplicationQuit is sent and everything destroyed), ApplicationPause(bool), Reset() for tests.
// While a scene builder, BuildPrefab or Instantiate runs, lifecycle messages wait until it ends (objects are set up first).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
		public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
		public static bool QuitRequested;

		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		internal static string s_scene = "", s_pendingScene;
		internal static int s_defer;
		static readonly List<Behaviour> s_behaviours = new List<Behaviour>(), s_toStart = new List<Behaviour>();
		static readonly List<(Object obj, double at)> s_toDestroy = new List<(Object, double)>();
		static readonly Dictionary<string, TextAsset> s_texts = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);
		static string s_resourcesRoot;
		static bool s_quitDone;

		public static string ResourcesRoot
		{
			get
			{
				for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); s_resourcesRoot == null && d != null; d = d.Parent)
				{
					string p = Path.Combine(d.FullName, "Assets", "Resources");
					if (Directory.Exists(p))
					{
						s_resourcesRoot = p;
					}
				}
				return s_resourcesRoot;
			}
			set
			{
				s_resourcesRoot = value;
				s_texts.Clear();
			}
		}

		public static List<GameObject> Roots => s_objects.FindAll(g => g.m_transform.m_parent == null);

		public static void LoadFirstScene(string name)
		{
			if (!Scenes.ContainsKey(name))
			{
				throw new ArgumentException("No scene builder named " + name);
			}
			LoadScene(name);
		}

		public static GameObject BuildPrefab(string name, Action<GameObject> build)
		{
			GameObject go = null;
			Deferred(() =>
			{
				go = new GameObject(name);
				build(go);
				Prefab(go);
			});
			return go;
		}

		public static GameObject Prefab(GameObject go)
		{
			MarkPrefab(go);
			s_objects.RemoveAll(g => g.m_prefab);
			return go;
		}

		static void MarkPrefab(GameObject go)
		{
			go.m_prefab = true;
			foreach (Transform child in go.m_transform.m_children)
			{
				MarkPrefab(child.m_gameObject);
			}
		}

		public static void RegisterResource(string path, Object asset) { s_assets[ResourcePath(path)] = asset; }

		public static void Frame(float dt)
		{
			WWW.WaitForRequests();
			Time.s_frame++;
			Time.s_unscaledDelta = dt;
			Time.s_unscaled += dt;
			// The scaled delta is dt times timeScale with no ceiling, and the loop below runs
			// every fixed step that is due. Unity caps both through Time.maximumDeltaTime.
			Time.s_delta = dt * Time.s_timeScale;
			Time.s_time += Time.s_delta;
			float step = Time.fixedDeltaTime;
			while (step > 0 && Time.s_fixed + step <= Time.s_time + 1e-6)
			{
				RunStarts();
				Time.s_fixed += step;
				Time.s_inFixed = true;
				try
				{
					Run(Message.FixedUpdate);
				}
				finally
				{
					Time.s_inFixed = false;
				}
			}
			RunStarts();
			Run(Message.Update);
			RunCoroutines(false);
			Animator.UpdateAll(Time.deltaTime);
			Run(Message.LateUpdate);
			RunDestroys();
			RunCoroutines(true);
			RunDestroys();
			if (s_pendingScene != null)
			{
				string scene = s_pendingScene;
				s_pendingScene = null;
				LoadScene(scene);
			}
			if (QuitRequested && !s_quitDone)
			{
				s_quitDone = true;
				Broadcast(Message.OnApplicationQuit, null);
				DestroyAll();
			}
			s_behaviours.RemoveAll(b => b.m_destroyed);
			Input.EndFrame();
		}

		public static void ApplicationPause(bool paused) => Broadcast(Message.OnApplicationPause, new object[] { paused });

		public static void Reset()
		{
			DestroyAll();
			s_objects.Clear();
			s_behaviours.Clear();
			s_toStart.Clear();
			s_toDestroy.Clear();
			s_coroutines.Clear();
			s_scene = "";
			s_pendingScene = null;
			s_defer = 0;
			QuitRequested = s_quitDone = false;
			Platform = RuntimePlatform.LinuxPlayer;
			Time.Reset();
			Screen.Reset();
			QualitySettings.Reset();
		}

		static void LoadScene(string name)
		{
			if (!Scenes.TryGetValue(name, out Action build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			foreach (GameObject go in Roots)
			{
				if (!go.m_dontDestroy)
				{
					DestroyNow(go);
				}
			}
			s_scene = name;
			Deferred(build);
		}

		/// <summary>
		/// Unity runs Awake and OnEnable inside AddComponent on an active object. Here, while a
		/// builder runs, they wait, and only the end of the outermost builder syncs the roots, so a
		/// builder sees the components it adds before they are woken.
		/// </summary>
		static void Deferred(Action build)
		{
			s_defer++;
			try
			{
				build();
			}
			finally
			{
				s_defer--;
			}
			if (s_defer == 0)
			{
				foreach (GameObject go in Roots)
				{
					Sync(go);
				}
			}
		}

		static void DestroyAll()
		{
			foreach (GameObject go in Roots)
			{
				DestroyNow(go);
			}
		}

		// Lifecycle messages, by index: found by name on the class chain below Behaviour, public or not.
		internal enum Message { Awake, OnEnable, Update, FixedUpdate, LateUpdate, Start, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationPause }
		static readonly string[] s_messageNames = Enum.GetNames(typeof(Message));
		static readonly Dictionary<Type, MethodInfo[]> s_messages = new Dictionary<Type, MethodInfo[]>();

		internal static MethodInfo[] MessagesOf(Type type)
		{
			if (!s_messages.TryGetValue(type, out MethodInfo[] found))
			{
				found = new MethodInfo[s_messageNames.Length];
				for (int i = 0; i < found.Length; i++)
				{
					Type[] args = i == (int)Message.OnApplicationPause ? new[] { typeof(bool) } : Type.EmptyTypes;
					for (Type t = type; found[i] == null && t != typeof(Behaviour); t = t.BaseType)
					{
						found[i] = t.GetMethod(s_messageNames[i], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
					}
				}
				s_messages[type] = found;
			}
			return found;
		}

		static void Send(Behaviour b, Message message, object[] args = null)
		{
			MethodInfo m = b.Messages[(int)message];
			if (m == null)
			{
				return;
			}
			try
			{
				object result = m.Invoke(b, args);
				// Here a coroutine is started whenever a message returns an IEnumerator, whereas
				// Unity allows a coroutine for Start but not for Awake or Update.
				if (result is System.Collections.IEnumerator routine && b is MonoBehaviour mb)
				{
					mb.StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		static void Run(Message message)
		{
			int count = s_behaviours.Count;
			for (int i = 0; i < count; i++)
			{
				Behaviour b = s_behaviours[i];
				if (b.m_onEnabled && b.m_started && !b.m_destroyed && b.Messages[(int)message] != null)
				{
					Send(b, message);
				}
			}
		}

		static void RunStarts()
		{
			for (int i = 0; i < s_toStart.Count; i++)
			{
				Behaviour b = s_toStart[i];
				if (b.m_onEnabled && !b.m_started && !b.m_destroyed)
				{
					b.m_started = true;
					Send(b, Message.Start);
				}
			}
			s_toStart.Clear();
		}

		static void Broadcast(Message message, object[] args)
		{
			foreach (GameObject go in s_objects.ToArray())
			{
				if (!go.m_destroyed && go.activeInHierarchy)
				{
					foreach (Component c in go.m_components.ToArray())
					{
						if (c is Behaviour b && b.m_awoken && !b.m_destroyed)
						{
							Send(b, message, args);
						}
					}
				}
			}
		}

		// Brings every Behaviour under go to the state its active/enabled flags ask for: Awake once, OnEnable/OnDisable on change.
		internal static void Sync(GameObject go)
		{
			if (s_defer > 0 || go.m_prefab || go.m_dying)
			{
				return;
			}
			foreach (Component c in go.m_components.ToArray())
			{
				if (c is Behaviour b)
				{
					SyncBehaviour(b);
				}
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				Sync(child.m_gameObject);
			}
		}

		internal static void SyncBehaviour(Behaviour b)
		{
			GameObject go = b.m_gameObject;
			if (s_defer > 0 || go.m_prefab || go.m_dying || b.m_destroyed)
			{
				return;
			}
			bool active = go.activeInHierarchy;
			if (active && !b.m_awoken)
			{
				b.m_awoken = true;
				Send(b, Message.Awake);
				if (b.m_destroyed || go.m_dying)
				{
					return;
				}
				active = go.activeInHierarchy;
			}
			if (active && b.m_enabled && !b.m_onEnabled)
			{
				b.m_onEnabled = true;
				if (!b.m_listed)
				{
					b.m_listed = true;
					s_behaviours.Add(b);
				}
				if (!b.m_started)
				{
					s_toStart.Add(b);
				}
				Send(b, Message.OnEnable);
			}
			else if (!(active && b.m_enabled) && b.m_onEnabled)
			{
				b.m_onEnabled = false;
				Send(b, Message.OnDisable);
			}
			if (!active && b is MonoBehaviour mb)
			{
				mb.StopAllCoroutines();
			}
		}

		internal static void DestroyLater(Object obj, float t)
		{
			if (obj)
			{
				s_toDestroy.Add((obj, Time.s_time + t));
			}
		}

		static void RunDestroys()
		{
			List<Object> due = new List<Object>();
			do
			{
				due.Clear();
				s_toDestroy.RemoveAll(d =>
				{
					if (d.at > Time.s_time)
					{
						return false;
					}
					due.Add(d.obj);
					return true;
				});
				foreach (Object o in due)
				{
					DestroyNow(o);
				}
			}
			while (due.Count > 0);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj)
			{
				return;
			}
			switch (obj)
			{
				case GameObject go:
					if (go.m_dying)
					{
						return;
					}
					List<GameObject> tree = new List<GameObject>();
					Collect(go, tree);
					foreach (GameObject g in tree)
					{
						g.m_dying = true;
					}
					foreach (GameObject g in tree)
					{
						foreach (Component c in g.m_components.ToArray())
						{
							Disable(c as Behaviour);
						}
					}
					foreach (GameObject g in tree)
					{
						foreach (Component c in g.m_components.ToArray())
						{
							Finish(c);
						}
						g.m_destroyed = true;
					}
					if (go.m_transform.m_parent != null)
					{
						RemoveRef(go.m_transform.m_parent.m_children, go.m_transform);
					}
					s_objects.RemoveAll(g => g.m_destroyed);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					Disable(c as Behaviour);
					Finish(c);
					RemoveRef(c.m_gameObject.m_components, c);
					break;
				default:
					obj.m_destroyed = true;
					break;
			}
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.m_transform.m_children)
			{
				Collect(child.m_gameObject, tree);
			}
		}

		static void Disable(Behaviour b)
		{
			if (b != null && b.m_onEnabled)
			{
				b.m_onEnabled = false;
				Send(b, Message.OnDisable);
			}
		}

		static void Finish(Component c)
		{
			if (c is Behaviour b && b.m_awoken && !b.m_destroyed)
			{
				Send(b, Message.OnDestroy);
			}
			(c as MonoBehaviour)?.StopAllCoroutines();
			c.m_destroyed = true;
		}

		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = list.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0)
			{
				list.RemoveAt(i);
			}
		}

		internal static string ResourcePath(string path) => path.Replace('\\', '/').Trim('/');

		// A TextAsset from the file at path (no extension) under ResourcesRoot, names matched case-insensitively.
		internal static TextAsset LoadText(string path)
		{
			if (s_texts.TryGetValue(path, out TextAsset cached))
			{
				return cached;
			}
			string dir = ResourcesRoot;
			string[] parts = path.Split('/');
			for (int i = 0; dir != null && i < parts.Length; i++)
			{
				string match = null;
				bool last = i == parts.Length - 1;
				if (Directory.Exists(dir))
				{
					foreach (string entry in last ? Directory.GetFiles(dir) : Directory.GetDirectories(dir))
					{
						string entryName = last ? Path.GetFileNameWithoutExtension(entry) : Path.GetFileName(entry);
						if (string.Equals(entryName, parts[i], StringComparison.OrdinalIgnoreCase) && (match == null || string.CompareOrdinal(entry, match) < 0))
						{
							match = entry;
						}
					}
				}
				dir = match;
			}
			if (dir == null)
			{
				return null;
			}
			return s_texts[path] = new TextAsset(parts[parts.Length - 1], File.ReadAllBytes(dir));
		}
	}
}
