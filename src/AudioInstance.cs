using UnityEngine;

/// <summary>
/// Handle to one playing sound, named after its clip. It is destroyed when the sound ends or is
/// killed, so old handles test false.
/// </summary>
public class AudioInstance : MonoBehaviour
{
	public AudioSource m_source;
	public bool m_music;
}
