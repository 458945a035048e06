using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The loaded level's build grid. Cell (x, y) covers world [x, x+1) x [y, y+1), so grid and world
/// share their origin. Keeps the structures standing on each cell and the level's terrain objects,
/// and answers placement and pathing questions from them.
/// </summary>
public class Grid : MonoBehaviour
{
	public GameObject m_gridVisual;
	public GridCoords m_size { get; private set; }
	private const float C_FOOTPRINT_PULSE_TIME = 0.5f;
	private static Grid m_instance;
	private List<StructureUnit>[,] m_occupyingUnits;
	private Dictionary<StructureUnit, List<GridCoords>> m_occupiedCells = new Dictionary<StructureUnit, List<GridCoords>>();
	private TerrainObject[,] m_terrainObjects;
	private bool m_terrainObjectsFound;
	private List<FootprintVisual> m_footprintVisuals = new List<FootprintVisual>();
	private float m_pulseTimer;
	private bool m_pulseForward;

	public static Grid Get()
	{
		return m_instance;
	}

	private void Awake()
	{
		m_instance = this;
	}

	public void GenerateGrid(GridCoords size)
	{
		m_size = size;
		m_occupyingUnits = new List<StructureUnit>[size.x, size.y];
		for (int x = 0; x < size.x; x++)
		{
			for (int y = 0; y < size.y; y++)
			{
				m_occupyingUnits[x, y] = new List<StructureUnit>();
			}
		}
		m_occupiedCells.Clear();
		// Terrain objects are made after the grid, so they are looked up on first use.
		m_terrainObjects = new TerrainObject[size.x, size.y];
		m_terrainObjectsFound = false;
		HideTerrainFootprintVisuals();
		m_gridVisual.transform.position = new Vector3(size.x / 2f, size.y / 2f, m_gridVisual.transform.position.z);
		m_gridVisual.transform.localScale = new Vector3(size.x, size.y, 1);
		SetVisible(false);
	}

	public void FrameUpdate()
	{
		if (m_footprintVisuals.Count == 0) return;
		m_pulseTimer += Time.deltaTime;
		if (m_pulseTimer >= C_FOOTPRINT_PULSE_TIME)
		{
			m_pulseTimer = Mathf.Min(m_pulseTimer - C_FOOTPRINT_PULSE_TIME, C_FOOTPRINT_PULSE_TIME);
			m_pulseForward = !m_pulseForward;
		}
		for (int i = 0; i < m_footprintVisuals.Count; i++)
		{
			m_footprintVisuals[i].UpdateColor(m_pulseTimer / C_FOOTPRINT_PULSE_TIME, m_pulseForward);
		}
	}

	public void SetVisible(bool visible)
	{
		m_gridVisual.SetActive(visible);
	}

	public GridCoords GetGridCoordsFromWorldPosition(FVector2 worldPosition)
	{
		return new GridCoords(worldPosition.x.FloorToInt(), worldPosition.y.FloorToInt());
	}

	public FVector2 WorldPositionForCenterOfGridBox(GridCoords coords)
	{
		return new FVector2(coords.x + new FixedPoint(1, 2), coords.y + new FixedPoint(1, 2));
	}

	/// <summary>
	/// A structure stands at the center of its footprint, whose lowest cell is origin.
	/// </summary>
	public FVector2 WorldPositionForStructure(GridCoords origin, GridCoords footprint)
	{
		return new FVector2(origin.x + new FixedPoint(footprint.x, 2), origin.y + new FixedPoint(footprint.y, 2));
	}

	/// <summary>
	/// The origin that puts a footprint's center on the cell center or cell corner nearest to
	/// worldPosition.
	/// </summary>
	public GridCoords CalculateOriginGridCoords(Vector3 worldPosition, GridCoords footprint)
	{
		FVector2 position = worldPosition;
		return new GridCoords((position.x - new FixedPoint(footprint.x - 1, 2)).FloorToInt(), (position.y - new FixedPoint(footprint.y - 1, 2)).FloorToInt());
	}

	public bool GridCoordsValid(GridCoords coords)
	{
		return coords.x >= 0 && coords.y >= 0 && coords.x < m_size.x && coords.y < m_size.y;
	}

	/// <summary>
	/// Puts the unit on every cell of its footprint (m_gridPosition, m_footprint), moving it if it was
	/// already on the grid. updatePathing recalculates the level's paths.
	/// </summary>
	public void AddGridOccupyingUnit(StructureUnit unit, bool updatePathing = false)
	{
		RemoveFromCells(unit);
		List<GridCoords> cells = new List<GridCoords>();
		for (int x = 0; x < unit.m_footprint.x; x++)
		{
			for (int y = 0; y < unit.m_footprint.y; y++)
			{
				GridCoords cell = unit.m_gridPosition + new GridCoords(x, y);
				if (!GridCoordsValid(cell)) continue;
				m_occupyingUnits[cell.x, cell.y].Add(unit);
				cells.Add(cell);
			}
		}
		m_occupiedCells[unit] = cells;
		if (updatePathing) UpdatePathing();
	}

	public void ClearGridOccupyingUnit(StructureUnit unit, bool updatePathing = false)
	{
		RemoveFromCells(unit);
		if (updatePathing) UpdatePathing();
	}

	private void RemoveFromCells(StructureUnit unit)
	{
		List<GridCoords> cells;
		if (!m_occupiedCells.TryGetValue(unit, out cells)) return;
		for (int i = 0; i < cells.Count; i++)
		{
			m_occupyingUnits[cells[i].x, cells[i].y].Remove(unit);
		}
		m_occupiedCells.Remove(unit);
	}

	private void UpdatePathing()
	{
		Level level = Level.Get();
		if (level) level.RecalculatePaths();
	}

	public bool HasOccupyingUnit(GridCoords coords)
	{
		return GridCoordsValid(coords) && m_occupyingUnits[coords.x, coords.y].Count > 0;
	}

	public List<StructureUnit> GetGridOccupyingUnits(GridCoords coords)
	{
		if (!GridCoordsValid(coords)) return new List<StructureUnit>();
		return new List<StructureUnit>(m_occupyingUnits[coords.x, coords.y]);
	}

	/// <summary>
	/// The structure on this cell that towers stand on: a path-blocking structure placed on the grid
	/// that is not a harvestable (walls; carrots, which count as mounted by themselves). Towers and
	/// rolling pins are placed in other modes, and the cake does not block paths.
	/// </summary>
	public StructureUnit GetTowerMountUnit(GridCoords coords)
	{
		if (!GridCoordsValid(coords)) return null;
		List<StructureUnit> units = m_occupyingUnits[coords.x, coords.y];
		for (int i = 0; i < units.Count; i++)
		{
			StructureUnit unit = units[i];
			if (unit.m_placementMode == PlacementMode.grid && unit.m_blocksPathing && !unit.GetComponent<Harvestable>())
			{
				return unit;
			}
		}
		return null;
	}

	public TerrainObject GetGridTerrainObject(GridCoords coords)
	{
		if (!GridCoordsValid(coords)) return null;
		return TerrainObjectAt(coords.x, coords.y);
	}

	private TerrainObject TerrainObjectAt(int x, int y)
	{
		if (!m_terrainObjectsFound)
		{
			m_terrainObjectsFound = true;
			TerrainObject[] terrainObjects = FindObjectsOfType(typeof(TerrainObject)) as TerrainObject[];
			for (int i = 0; i < terrainObjects.Length; i++)
			{
				TerrainObject terrainObject = terrainObjects[i];
				for (int fx = 0; fx < terrainObject.m_footprint.x; fx++)
				{
					for (int fy = 0; fy < terrainObject.m_footprint.y; fy++)
					{
						GridCoords cell = terrainObject.m_gridPosition + new GridCoords(fx, fy);
						if (GridCoordsValid(cell)) m_terrainObjects[cell.x, cell.y] = terrainObject;
					}
				}
			}
		}
		return m_terrainObjects[x, y];
	}

	/// <summary>
	/// Ground units walk on cells without terrain objects and without path-blocking structures.
	/// </summary>
	public bool GroundPathingAllowed(GridCoords coords)
	{
		return GridCoordsValid(coords) && GroundPathingAllowedFast(coords);
	}

	/// <summary>
	/// GroundPathingAllowed for a cell known to be on the grid.
	/// </summary>
	public bool GroundPathingAllowedFast(GridCoords coords)
	{
		if (TerrainObjectAt(coords.x, coords.y)) return false;
		List<StructureUnit> units = m_occupyingUnits[coords.x, coords.y];
		for (int i = 0; i < units.Count; i++)
		{
			if (units[i].m_blocksPathing) return false;
		}
		return true;
	}

	/// <summary>
	/// Flyers pass over terrain and structures alike, so every cell on the grid is open to them.
	/// </summary>
	public bool FlyerPathingAllowedFast(GridCoords coords)
	{
		return true;
	}

	/// <summary>
	/// Grid-placed structures can be built on any cell without a terrain object; occupancy is checked
	/// separately (HasOccupyingUnit).
	/// </summary>
	public bool WallConstructionAllowed(GridCoords coords)
	{
		return GridCoordsValid(coords) && !TerrainObjectAt(coords.x, coords.y);
	}

	/// <summary>
	/// While placing unitType, marks each terrain cell: ok where a tower being placed may stand on the
	/// terrain object, blocked everywhere else.
	/// </summary>
	public void ShowTerrainFootprintVisuals(StructureUnit unitType)
	{
		HideTerrainFootprintVisuals();
		UnitSystem unitSystem = UnitSystem.Get();
		for (int x = 0; x < m_size.x; x++)
		{
			for (int y = 0; y < m_size.y; y++)
			{
				TerrainObject terrainObject = TerrainObjectAt(x, y);
				if (!terrainObject) continue;
				bool ok = unitType.m_placementMode == PlacementMode.onTowerMount && terrainObject.m_towerConstructionAllowed && GetGridOccupyingUnits(terrainObject.m_gridPosition).Count == 0;
				FootprintVisual visual = Instantiate(unitSystem.m_footprintVisualPrefab).GetComponent<FootprintVisual>();
				visual.transform.SetParent(transform, false);
				visual.SetPosition(new GridCoords(x, y));
				visual.SetColor(ok ? unitSystem.m_footprintOkColor : unitSystem.m_footprintBlockColor);
				m_footprintVisuals.Add(visual);
			}
		}
		m_pulseTimer = 0;
		m_pulseForward = true;
	}

	public void HideTerrainFootprintVisuals()
	{
		for (int i = 0; i < m_footprintVisuals.Count; i++)
		{
			Destroy(m_footprintVisuals[i].gameObject);
		}
		m_footprintVisuals.Clear();
	}
}
