// Stand-in for Steamworks.NET (the calls SteamManager makes): no Steam client is running and the game was not started through Steam,
// so RestartAppIfNecessary asks for a relaunch, SteamAPI.Init fails and the rest answers as an uninitialised API.
using System.Text;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
		public override string ToString() => m_SteamID.ToString();
	}

	public struct GameOverlayActivated_t { public byte m_bActive; }
	public struct UserStatsReceived_t { public ulong m_nGameID; }
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		// Without a client no callback is ever posted, so the handler is never dispatched.
		public static Callback<T> Create(DispatchDelegate func) => new Callback<T>();
	}

	public static class SteamAPI
	{
		public static bool Init() => false;
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => true;
		public static void RunCallbacks() { }
		public static void Shutdown() { }
	}

	public static class Packsize { public static bool Test() => true; }
	public static class DllCheck { public static bool Test() => true; }
	public static class SteamClient { public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { } }
	public static class SteamApps { public static string GetCurrentGameLanguage() => ""; }
	public static class SteamFriends { public static string GetPersonaName() => ""; }
	public static class SteamUser { public static CSteamID GetSteamID() => default; }

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats() => false;
		public static bool SetAchievement(string pchName) => false;
		public static bool SetStat(string pchName, int nData) => false;
		public static bool StoreStats() => false;
	}
}
