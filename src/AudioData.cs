using UnityEngine;

/// <summary>
/// A sound asset: each play picks one of its clips. Music plays through the mixer's music group.
/// </summary>
public class AudioData : ScriptableObject
{
	public AudioClip[] sources;
	public float volume = 1f;
	public bool loop;
	public bool music;
}
