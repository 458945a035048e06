// Stand-in for UnityEngine's Time: clocks advanced by Engine.Frame; inside FixedUpdate time/deltaTime answer fixedTime/fixedDeltaTime.
using System;

namespace UnityEngine
{
	public static class Time
	{
		internal static double s_time, s_unscaled, s_fixed;
		internal static float s_delta, s_unscaledDelta, s_timeScale = 1;
		internal static bool s_inFixed;
		internal static int s_frame;

		public static float time => (float)(s_inFixed ? s_fixed : s_time);
		public static float deltaTime => s_inFixed ? fixedDeltaTime : s_delta;
		public static float unscaledTime => (float)s_unscaled;
		public static float unscaledDeltaTime => s_unscaledDelta;
		public static float fixedTime => (float)s_fixed;
		/// <summary>
		/// Defaults to 1/16 s here; Unity's default fixed timestep is 0.02 s.
		/// </summary>
		public static float fixedDeltaTime { get; set; } = 1 / 16f;
		public static float timeScale { get => s_timeScale; set => s_timeScale = Math.Clamp(value, 0, 100); }

		internal static void Reset()
		{
			s_time = s_unscaled = s_fixed = 0;
			s_delta = s_unscaledDelta = 0;
			s_timeScale = 1;
			s_inFixed = false;
			s_frame = 0;
			fixedDeltaTime = 1 / 16f;
		}
	}
}
