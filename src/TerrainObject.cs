using UnityEngine;

/// <summary>
/// A piece of terrain from the Tiled map, standing on its footprint's cells with its lowest cell at
/// its position. Ground units cannot cross it; some pieces take a mounted tower.
/// </summary>
public class TerrainObject : MonoBehaviour
{
	public GridCoords m_footprint = new GridCoords(1, 1);
	public bool m_towerConstructionAllowed;

	public GridCoords m_gridPosition { get; private set; }

	public void Initialize()
	{
		// Read at the centre of the lowest cell, so a corner a hair off the cell edge still lands
		// in it.
		FVector2 cellCentre = (FVector2)transform.position + new FVector2((FixedPoint)0.5f, (FixedPoint)0.5f);
		m_gridPosition = Grid.Get().GetGridCoordsFromWorldPosition(cellCentre);
	}
}
