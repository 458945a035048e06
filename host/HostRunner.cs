using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// Does the engine player's part: loads the first scene, runs frames of 1/60 s and delivers typed commands (README.md "Start").
public class HostRunner : IDisposable
{
	public const float C_FRAME = 1f / 60f;
	public const string C_NO_SERVER = "http://127.0.0.1:9";
	static readonly string[] C_BUTTONS = { "Almanac", "Cancel", "DebugMenu", "DebugStep", "DemoReset", "Left", "Right", "Pause", "PlaceCake", "PreviewScreenshot", "TestScreenshot", "ToggleBalanceTestPanel", "ToggleDebugOverlays", "ToggleEditorMode", "ToggleFPSCounter", "ToggleUI" };
	static readonly string s_defaultData = Engine.PersistentDataPath;
	static readonly RunMode s_defaultRunMode = Setup.RunMode;
	static readonly bool s_defaultDebug = Setup.DebuggingEnabled;
	static readonly bool s_defaultCheckForUpdates = Setup.CheckForUpdates;

	/// Everything logged (Debug, errors) and printed by commands, in order; Errors holds the Error, Assert and Exception messages.
	public readonly StringBuilder Output = new StringBuilder();
	public readonly List<string> Errors = new List<string>();
	public bool Done => m_quit || Engine.QuitRequested;

	readonly string m_data, m_server, m_resources;
	readonly RunMode m_runMode;
	readonly RuntimePlatform m_platform;
	readonly bool m_debug, m_checkForUpdates;
	StringBuilder m_printed;
	GameObject m_hover;
	bool m_quit, m_quitSent;

	// Explicit, so the defaults above are read before the first run changes them.
	static HostRunner() { }

	public HostRunner(string data = null, string server = null, string runMode = null, bool debug = false, string resources = null, bool checkForUpdates = false, string platform = null)
	{
		m_data = data;
		m_server = server ?? C_NO_SERVER;
		m_runMode = runMode == null ? s_defaultRunMode : Enum.Parse<RunMode>(runMode, true);
		m_debug = debug || s_defaultDebug;
		m_checkForUpdates = checkForUpdates || s_defaultCheckForUpdates;
		m_platform = platform == null ? RuntimePlatform.LinuxPlayer : Enum.Parse<RuntimePlatform>(platform, true);
		m_resources = resources ?? FindResources(Directory.GetCurrentDirectory()) ?? FindResources(AppContext.BaseDirectory);
		Application.logMessageReceived += OnLog;
	}

	static string FindResources(string from)
	{
		for (DirectoryInfo d = new DirectoryInfo(from); d != null; d = d.Parent)
		{
			string p = Path.Combine(d.FullName, "Assets", "Resources");
			if (Directory.Exists(p))
			{
				return p;
			}
		}
		return null;
	}

	void OnLog(string condition, string stackTrace, LogType type)
	{
		string line = type == LogType.Log ? condition : type + ": " + condition;
		Output.AppendLine(line);
		if (type == LogType.Error || type == LogType.Assert || type == LogType.Exception)
		{
			Errors.Add(line + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace));
		}
	}

	public void Dispose() => Application.logMessageReceived -= OnLog;

	/// Fresh engine state, Assets registered, options applied, the first scene loaded and two frames run.
	public void Start()
	{
		Engine.Reset();
		EventSystem.pointerOverObject = null;
		Setup.Register(m_resources);
		Engine.PersistentDataPath = m_data ?? s_defaultData;
		WWW.BaseUrl = m_server;
		Setup.RunMode = m_runMode;
		Setup.DebuggingEnabled = m_debug;
		Setup.CheckForUpdates = m_checkForUpdates;
		Engine.Platform = m_platform;
		Engine.LoadFirstScene(Setup.C_FIRST_SCENE);
		Frames(2);
	}

	/// Runs one command line and returns what it printed (log output is in Output, and on the console).
	public string Run(string commandLine)
	{
		m_printed = new StringBuilder();
		string line = commandLine.Trim();
		if (line.Length > 0 && !line.StartsWith("#") && !Done)
		{
			try
			{
				Execute(line);
			}
			catch (Exception e) when (e is HostError || e is FormatException)
			{
				Print("error: " + e.Message);
			}
			catch (Exception e)
			{
				Print("error: " + e.GetType().Name + ": " + e.Message);
				Errors.Add(e.ToString());
			}
		}
		return m_printed.ToString();
	}

	class HostError : Exception
	{
		public HostError(string message) : base(message) { }
	}

	void Print(string text)
	{
		m_printed.AppendLine(text);
		Output.AppendLine(text);
	}

	void Execute(string line)
	{
		string[] words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
		string arg = words.Length > 1 ? words[1] : null;
		switch (words[0].ToLowerInvariant())
		{
			case "frames": Frames(int.Parse(Need(arg))); break;
			case "wait": Frames((int)Math.Round(Number(Need(arg)) / C_FRAME)); break;
			case "click": Click(Find(arg)); Frames(1); break;
			case "hover": Point(Find(arg)); Frames(1); break;
			case "type":
				InputField field = Get<InputField>(Find(arg));
				Click(field.gameObject);
				string text = Regex.Match(line, "^\\S+\\s+(\"[^\"]*\"|\\S+)\\s?(.*)$").Groups[2].Value;
				Deliver(() => field.text = text);
				Frames(1);
				break;
			case "enter":
				InputField entry = Find(arg).GetComponent<InputField>();
				if (entry != null && !entry.isFocused)
				{
					Click(entry.gameObject);
				}
				Press(down => Input.SetKey(KeyCode.Return, down));
				break;
			case "select":
				Dropdown dropdown = Get<Dropdown>(Find(arg));
				int item = int.Parse(Need(words.ElementAtOrDefault(2)));
				Deliver(() => dropdown.value = item);
				Frames(1);
				break;
			case "slide":
				Slider slider = Get<Slider>(Find(arg));
				float value = Number(Need(words.ElementAtOrDefault(2)));
				Deliver(() => slider.value = value);
				Frames(1);
				break;
			case "key": Key(Need(arg)); break;
			case "tap":
				Mouse(words);
				Press(GameSystem.GetPlatformType() == PlatformType.mobile ? down => Input.SetTouch(Input.mousePosition, down) : down => Input.SetMouseButton(0, down));
				break;
			case "mouse": Mouse(words); Frames(1); break;
			case "screen": PrintScreen(); break;
			case "units": Units(); break;
			case "quit":
				Application.Quit();
				Engine.Frame(C_FRAME);
				m_quit = true;
				break;
			default: throw new HostError("unknown command: " + words[0]);
		}
	}

	static string Need(string arg) => arg ?? throw new HostError("missing argument");

	static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	// A quit asked for between frames (a Quit button) still gets the frame that sends OnApplicationQuit.
	void Frames(int count)
	{
		for (int i = 0; i < count && !m_quitSent; i++)
		{
			Engine.Frame(C_FRAME);
			m_quitSent = Engine.QuitRequested;
		}
	}

	// Down for one frame, then up for the next.
	void Press(Action<bool> set)
	{
		set(true);
		Frames(1);
		set(false);
		Frames(1);
	}

	// NAME, or modifiers held with it: LeftControl+NAME.
	void Key(string name)
	{
		Action<bool>[] keys = name.Split('+').Select(KeySetter).ToArray();
		Press(down => Array.ForEach(keys, set => set(down)));
	}

	static Action<bool> KeySetter(string name)
	{
		if (C_BUTTONS.Contains(name) || Regex.IsMatch(name, "^Building[0-9]+$"))
		{
			return down => Input.SetButton(name, down);
		}
		if (Enum.TryParse(name, true, out KeyCode key) && key != KeyCode.None)
		{
			return down => Input.SetKey(key, down);
		}
		throw new HostError("unknown key: " + name);
	}

	// Moves the mouse onto the world at world coordinates X Y: the pointer leaves the UI.
	void Mouse(string[] words)
	{
		Camera camera = Camera.main;
		if (camera == null)
		{
			throw new HostError("no camera");
		}
		Point(null);
		Input.SetMousePosition(camera.WorldToScreenPoint(new Vector3(Number(Need(words.ElementAtOrDefault(1))), Number(Need(words.ElementAtOrDefault(2))), 0)));
	}

	static PointerEventData Pointer() => new PointerEventData(EventSystem.current);

	// The pointer moves over go (null: over no UI object): exit on the previous object, enter on the new.
	void Point(GameObject go)
	{
		if (m_hover != go)
		{
			if (m_hover != null)
			{
				Bubble(m_hover, ExecuteEvents.pointerExitHandler);
			}
			m_hover = go;
			if (go != null)
			{
				Bubble(go, ExecuteEvents.pointerEnterHandler);
			}
		}
		EventSystem.pointerOverObject = go;
	}

	// As Unity's ExecuteEvents.ExecuteHierarchy: the event goes to the nearest object from go upwards that handles it.
	static void Bubble<T>(GameObject go, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			bool handled = true;
			Deliver(() => handled = ExecuteEvents.Execute(t.gameObject, Pointer(), handler));
			if (handled)
			{
				return;
			}
		}
	}

	// As Unity's event system does, a handler's exception is logged and input goes on.
	static void Deliver(Action action)
	{
		try
		{
			action();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	void Click(GameObject go)
	{
		Point(go);
		Selectable selectable = go.GetComponentInParent<Selectable>();
		EventSystem system = EventSystem.current;
		if (system != null && (selectable == null || selectable.gameObject != system.currentSelectedGameObject))
		{
			system.SetSelectedGameObject(null);
		}
		Bubble(go, ExecuteEvents.pointerDownHandler);
		Bubble(go, ExecuteEvents.pointerUpHandler);
		Bubble(go, ExecuteEvents.pointerClickHandler);
	}

	static T Get<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? throw new HostError(PathOf(go) + " has no " + typeof(T).Name);

	// Root/Child/...; a name that siblings share gets its place among them, as Name[0], Name[1].
	static string PathOf(GameObject go)
	{
		Transform parent = go.transform.parent;
		List<GameObject> same = (parent == null ? Engine.Roots : parent.Cast<Transform>().Select(t => t.gameObject).ToList()).FindAll(g => g.name == go.name);
		string name = same.Count > 1 ? go.name + "[" + same.IndexOf(go) + "]" : go.name;
		return parent == null ? name : PathOf(parent.gameObject) + "/" + name;
	}

	static IEnumerable<GameObject> Active()
	{
		Stack<Transform> open = new Stack<Transform>(Engine.Roots.Select(g => g.transform).Reverse());
		while (open.Count > 0)
		{
			Transform t = open.Pop();
			if (t.gameObject.activeSelf)
			{
				yield return t.gameObject;
				for (int i = t.childCount - 1; i >= 0; i--)
				{
					open.Push(t.GetChild(i));
				}
			}
		}
	}

	// The active object at that hierarchy path, or the only one whose path ends with it.
	static GameObject Find(string path)
	{
		Need(path);
		List<GameObject> found = Active().Where(g => PathOf(g) == path).ToList();
		if (found.Count == 0)
		{
			found = Active().Where(g => PathOf(g).EndsWith("/" + path)).ToList();
		}
		if (found.Count != 1)
		{
			throw new HostError((found.Count == 0 ? "no active object at " : found.Count + " objects match ") + path);
		}
		return found[0];
	}

	// Each active object under an enabled Canvas that has a Text, Image or Selectable: path, label, sprite, state.
	void PrintScreen()
	{
		foreach (GameObject go in Active())
		{
			Canvas canvas = go.GetComponentInParent<Canvas>();
			Text text = go.GetComponent<Text>();
			Image image = go.GetComponent<Image>();
			Selectable selectable = go.GetComponent<Selectable>();
			if (canvas == null || !canvas.enabled || (text == null && image == null && selectable == null))
			{
				continue;
			}
			StringBuilder s = new StringBuilder(PathOf(go));
			if (text != null)
			{
				s.Append(" \"" + text.text.Replace("\n", "\\n") + "\"" + (text.enabled ? "" : " (hidden)"));
			}
			if (image != null)
			{
				s.Append(" image=" + (image.sprite != null ? image.sprite.name : "none") + (image.enabled ? "" : " (hidden)"));
			}
			if (selectable != null)
			{
				s.Append(" [" + selectable.GetType().Name);
				switch (selectable)
				{
					case Toggle toggle: s.Append(toggle.isOn ? " on" : " off"); break;
					case Slider slider: s.Append(" " + slider.value.ToString(CultureInfo.InvariantCulture)); break;
					case Dropdown dropdown: s.Append(" " + dropdown.value + "/" + dropdown.options.Count); break;
					case InputField field: s.Append(" \"" + field.text + "\""); break;
				}
				s.Append((selectable.IsInteractable() ? "" : " not interactable") + (selectable.enabled ? "" : " disabled") + "]");
			}
			Print(s.ToString());
		}
	}

	// UnitSystem's units (id, tag, position, HP, state), the player's resources, day or night and the game loop.
	void Units()
	{
		if (UnitSystem.Get() == null)
		{
			throw new HostError("no UnitSystem");
		}
		foreach (Unit u in UnitSystem.Get().m_activeUnits)
		{
			FVector2 p = u.GetPosition();
			string state = u is StructureUnit s ? s.m_state.ToString() : u is WorkerUnit w ? w.m_job.ToString() : u is EnemyUnit e ? "carrying " + (e.m_cakeChunks?.Count ?? 0) : "";
			Print(string.Format(CultureInfo.InvariantCulture, "{0} #{1} ({2:0.##}, {3:0.##}) hp {4}/{5} {6} {7}", u.m_id, u.m_tag, (float)p.x, (float)p.y, u.m_currentHP, u.m_maxHP, u.m_isAlive ? "alive" : "dead", state).TrimEnd());
		}
		if (Player.Get() != null && Player.Get().m_resources != null)
		{
			var r = Player.Get().m_resources;
			Print("resources: workers " + r.workers + " gold " + r.gold + " upgradium " + r.upgradium);
		}
		if (GameSystem.Get() != null)
		{
			GameSystem g = GameSystem.Get();
			Print((g.m_isDay ? "day " : "night ") + g.m_currentDay + " loop " + g.m_gameLoop);
		}
	}
}
