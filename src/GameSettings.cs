using UnityEngine;

//Holds the settings for the player such as sound
[System.Serializable]
public class GameSettings
{

	//Sound and music
	public bool m_sfxOn = true;
	public float m_sfxVolume = 1.0f;	//0.0f-1.0f
	public bool m_musicOn = true;
	public float m_musicVolume = 1.0f;	//0.0f-1.0f

	//Display mode that the player last used
	//Each bit denotes a simple flag (examples, full screen, resolution index detected
	//Bit 1 (0 or 1): Full screen (0), Windowed (1)
	//Bits 2 to 16: Resolution Index detected
    //Used on main menu, returns player to last played screen
	public int m_lastDisplayUsed;
	public string m_lastReleasePatcherDownloaded = "";
	public int m_lastReleasePatcherDownloadedInt;
	public string m_lastDebugPatcherDownloaded = "";
	public int m_lastDebugPatcherDownloadedInt;

	//THIS IS DEPRECATED
	private float m_volume = 0.0f;

	//Autosave
	public bool m_autosave = true;

	//Mailing list
	public string m_emailAddress = "";

    public GameSettings()
    {
		m_sfxOn = true;
		m_sfxVolume = 1.0f;
		m_musicOn = true;
		m_musicVolume = 1.0f;
		m_lastDisplayUsed = 0;
		m_lastReleasePatcherDownloadedInt = 0;
		m_lastDebugPatcherDownloadedInt = 0;
	}

	/// <summary>
	/// Only the sound settings and the two patcher ints are written. The display mode, patcher
	/// strings, autosave flag and email are not carried into the proto.
	/// </summary>
	public ProtoClasses.GameSettingsProto ConvertToProto()
	{

		ProtoClasses.GameSettingsProto proto = new ProtoClasses.GameSettingsProto ();

		proto.m_sfxOn = m_sfxOn;
		proto.m_sfxVolume = m_sfxVolume;
		proto.m_musicOn = m_musicOn;
		proto.m_musicVolume = m_musicVolume;
		proto.m_lastReleasePatcherDownloadedInt = m_lastReleasePatcherDownloadedInt;
		proto.m_lastDebugPatcherDownloadedInt = m_lastDebugPatcherDownloadedInt;

		return proto;
	}
	
}
