// Stand-in for UnityEngine's Input, KeyCode, Touch, TouchPhase: state set by the host through SetButton/SetKey/SetMouseButton/SetMousePosition/SetAxis/SetTouch; one finger at most, mouse button 0 following it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None, Return, Tab, KeypadEnter, LeftShift, RightShift, LeftControl, LeftAlt }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly HashSet<string> s_held = new HashSet<string>(), s_down = new HashSet<string>(), s_up = new HashSet<string>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static readonly Dictionary<string, KeyCode> s_keyNames = new Dictionary<string, KeyCode>
		{
			{ "return", KeyCode.Return }, { "tab", KeyCode.Tab }, { "enter", KeyCode.KeypadEnter }, { "left shift", KeyCode.LeftShift },
			{ "right shift", KeyCode.RightShift }, { "left ctrl", KeyCode.LeftControl }, { "left alt", KeyCode.LeftAlt },
		};
		static readonly string[] s_mouseAxes = { "Mouse X", "Mouse Y", "Mouse ScrollWheel" };
		static Touch[] s_touches = Array.Empty<Touch>();

		public static Vector3 mousePosition { get; private set; }
		public static int touchCount => s_touches.Length;
		public static Touch[] touches => (Touch[])s_touches.Clone();
		public static Touch GetTouch(int index) => s_touches[index];

		static void Set(string id, bool down)
		{
			if (down == s_held.Contains(id))
			{
				return;
			}
			(down ? s_down : s_up).Add(id);
			if (down)
			{
				s_held.Add(id);
			}
			else
			{
				s_held.Remove(id);
			}
		}

		public static void SetButton(string name, bool down) => Set("b:" + name, down);
		public static void SetKey(KeyCode key, bool down) => Set("k:" + key, down);
		public static void SetMouseButton(int button, bool down) => Set("m:" + button, down);
		public static void SetAxis(string name, float value) => s_axes[name] = value;

		public static void SetMousePosition(Vector3 position)
		{
			s_axes["Mouse X"] = GetAxis("Mouse X") + (position.x - mousePosition.x) * 0.1f;
			s_axes["Mouse Y"] = GetAxis("Mouse Y") + (position.y - mousePosition.y) * 0.1f;
			mousePosition = position;
		}

		// A finger put down (Began) or lifted (Ended) at position; as Unity's simulated mouse, the pointer and mouse button 0 follow it.
		public static void SetTouch(Vector2 position, bool down)
		{
			SetMousePosition(position);
			SetMouseButton(0, down);
			s_touches = new[] { new Touch { position = position, phase = down ? TouchPhase.Began : TouchPhase.Ended } };
		}

		internal static void EndFrame()
		{
			// Touches that are not Ended keep the phase Began in later frames, where Unity would
			// report Moved or Stationary.
			s_touches = Array.FindAll(s_touches, t => t.phase != TouchPhase.Ended);
			s_down.Clear();
			s_up.Clear();
			foreach (string axis in s_mouseAxes)
			{
				s_axes.Remove(axis);
			}
		}

		/// <summary>
		/// An axis that was never set gives 0 here, and GetButtonDown gives false for an unknown
		/// button; Unity throws an ArgumentException for axes and buttons missing from its Input
		/// Manager.
		/// </summary>
		public static float GetAxis(string name) => s_axes.TryGetValue(name, out float v) ? v : 0f;
		public static bool GetButtonDown(string name) => s_down.Contains("b:" + name);
		public static bool GetKey(KeyCode key) => s_held.Contains("k:" + key);
		/// <summary>
		/// Only seven key names are known here; Unity accepts many more, and those throw here.
		/// </summary>
		public static bool GetKey(string name) => s_keyNames.TryGetValue(name, out KeyCode k) ? GetKey(k) : throw new ArgumentException("Input Key named: " + name + " is unknown");
		public static bool GetKeyDown(KeyCode key) => s_down.Contains("k:" + key);
		public static bool GetMouseButton(int button) => s_held.Contains("m:" + button);
		public static bool GetMouseButtonDown(int button) => s_down.Contains("m:" + button);
		public static bool GetMouseButtonUp(int button) => s_up.Contains("m:" + button);
	}
}
