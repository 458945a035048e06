// Stand-in for the Kongregate Kartridge SDK bindings: the game was not started from the Kartridge launcher, so a restart through it is needed.
namespace Kongregate
{
	public static class KartridgeBindings
	{
		public static bool KongregateAPI_RestartWithKartridgeIfNeeded(uint gameId) => true;
	}
}
