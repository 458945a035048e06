/*
 * Plays AudioData assets through one scene instance reached by static calls. Each play picks a
 * random clip and builds a child GameObject with an AudioSource and an AudioInstance handle, which
 * is added to a list. FrameUpdate and Think both sweep that list and kill handles whose source has
 * stopped, so non-looping sounds are destroyed once they end. A kill stops the source, removes the
 * handle from the list and destroys its object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioEngine : MonoBehaviour
{
	public AudioMixer m_masterMixer;

	private List<AudioInstance> m_instances = new List<AudioInstance>();
	// Clip picks stay off UnityEngine.Random, whose state the game keeps deterministic.
	private System.Random m_random = new System.Random();
	/// <summary>
	/// Set in Awake, so the last engine to wake is the one used; static calls do nothing or return
	/// null without one.
	/// </summary>
	private static AudioEngine m_instance;

	public static AudioEngine Get() => m_instance;

	private void Awake()
	{
		m_instance = this;
	}

	/// <summary>
	/// Returns null when there is nothing to play.
	/// </summary>
	public static AudioInstance Play(AudioData data)
	{
		if (!m_instance || !data || data.sources == null || data.sources.Length == 0)
			return null;

		return m_instance.StartInstance(data);
	}

	public static void KillInstance(AudioInstance instance)
	{
		if (!instance)
			return;

		instance.m_source.Stop();
		if (m_instance)
			m_instance.m_instances.Remove(instance);
		Destroy(instance.gameObject);
	}

	public static void KillAllInstances(bool includeMusic)
	{
		if (!m_instance)
			return;

		List<AudioInstance> instances = m_instance.m_instances;
		// Walks backwards because KillInstance removes the entry at i.
		for (int i = instances.Count - 1; i >= 0; i--)
		{
			if (instances[i] && (includeMusic || !instances[i].m_music))
				KillInstance(instances[i]);
		}
	}

	public static bool IsInstancePlaying(AudioInstance instance)
	{
		return instance && instance.m_source.isPlaying;
	}

	public void FrameUpdate()
	{
		CleanUpFinishedInstances();
	}

	public void Think()
	{
		CleanUpFinishedInstances();
	}

	private AudioInstance StartInstance(AudioData data)
	{
		// Next(n) yields 0 to n-1, so with 3 clips any of indices 0, 1 or 2. An empty slot returns
		// null before any object is made.
		AudioClip clip = data.sources[m_random.Next(data.sources.Length)];
		if (!clip)
			return null;

		GameObject instanceObject = new GameObject(clip.name);
		instanceObject.transform.SetParent(transform, false);
		AudioSource source = instanceObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = data.volume;
		source.loop = data.loop;
		source.Play();

		AudioInstance instance = instanceObject.AddComponent<AudioInstance>();
		instance.m_source = source;
		instance.m_music = data.music;
		m_instances.Add(instance);
		return instance;
	}

	private void CleanUpFinishedInstances()
	{
		for (int i = m_instances.Count - 1; i >= 0; i--)
		{
			// A destroyed handle is only unlisted, since it has no source left to stop.
			if (!m_instances[i])
				m_instances.RemoveAt(i);
			else if (!m_instances[i].m_source.isPlaying)
				KillInstance(m_instances[i]);
		}
	}
}
