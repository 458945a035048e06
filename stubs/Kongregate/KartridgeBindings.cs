// Stand-in for the Kongregate Kartridge SDK bindings: the game was not started from the Kartridge launcher, so a restart through it
// is needed and the SDK gives no session (no user, no stats).
namespace Kongregate
{
	public static class KartridgeBindings
	{
		public static bool KongregateAPI_RestartWithKartridgeIfNeeded(uint gameId) => true;
		public static bool KongregateAPI_Initialize(uint gameId) => false;
		public static void KongregateAPI_Update() { }
		public static string KongregateAPI_GetUsername() => null;
		public static void KongregateAPI_SubmitStat(string statName, long value) { }
	}
}
