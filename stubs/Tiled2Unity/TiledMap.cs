// Stand-in for Tiled2Unity's TiledMap: the component on an imported map's root object, with the map's size in tiles.
using UnityEngine;

namespace Tiled2Unity
{
	public class TiledMap : MonoBehaviour
	{
		public int NumTilesWide;
		public int NumTilesHigh;
	}
}
