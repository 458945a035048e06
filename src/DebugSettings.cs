/// <summary>
/// Five serializable boolean debug switches, all off by default.
/// </summary>
[System.Serializable]
public class DebugSettings
{
	public bool m_unlimitedResources;
	public bool m_freeAbils;
	public bool m_cakeInvulnerable;
	public bool m_debugOverlaysEnabled;
	public bool m_debugGameStrings;
}
