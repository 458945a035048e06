// Stand-in for UnityEngine's audio: silent clips and sources (a source plays for its clip's length in real time), AudioListener, UnityEngine.Audio.AudioMixer (stores parameter values).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop;
		bool m_playing;
		float m_start;

		public bool isPlaying => m_playing && clip && (loop || (Time.unscaledTime - m_start) * Math.Abs(pitch) < clip.length);

		public void Play()
		{
			m_playing = clip;
			m_start = Time.unscaledTime;
		}

		public void Stop() => m_playing = false;

		void OnDisable() => m_playing = false;
	}

	public static class AudioListener
	{
		public static bool pause;
		public static float volume = 1f;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> m_values = new Dictionary<string, float>();

		/// <summary>
		/// Any name is stored and true returned here, whereas Unity's SetFloat returns false when
		/// the mixer exposes no parameter of that name.
		/// </summary>
		public bool SetFloat(string name, float value)
		{
			m_values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value) => m_values.TryGetValue(name, out value);
	}
}
