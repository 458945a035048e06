/*
 * Runs the player's side of play: placing a structure that follows the mouse, aiming an ability,
 * and tracking worker slots and a Resources tally. PlacementStart sets up a preview sprite and a
 * mode. FrameUpdate then re-checks that preview every frame until PlacementExecute spends the cost
 * and spawns the structure, or PlacementCancel tears the preview down; both paths end in
 * PlacementEnd. Ability targeting has the same start, update, confirm or cancel, end shape, with
 * its own sprites and enemy tints. Worker slots are claimed through NextFreeWorkerIndex and filled
 * by SpawnWorkerOnStructure, and CancelWork reverses each kind of job. Every resource change goes
 * through a setter that refreshes the resource and building panels.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chooses the branch of PlacementUpdate that positions and checks the preview; free, grid,
/// onTowerMount and rollingPin each have a branch there. none means no placement is in progress,
/// and the other methods test for it.
/// </summary>
public enum PlacementMode { none, free, grid, onTowerMount, rollingPin, any }

public class Player : MonoBehaviour
{
	/// <summary>
	/// Added to the position of a worker already on a structure, so that a second worker spawned
	/// there stands 0.35 units to the right instead of on top of it.
	/// </summary>
	public static FVector2 C_WORKER_SEPARATION_OFFSET = new FVector2((FixedPoint)0.35f, (FixedPoint)0f);
	public GameObject m_placementImagePrefab;
	public GameObject m_targetingSpritePrefab;
	/// <summary>
	/// Reused by ValidatePathingForStructure: it is given the candidate origin and footprint and
	/// added to the grid so Level.ArePathsValid sees those cells as blocked, then it is cleared
	/// again.
	/// </summary>
	public StructureUnit m_pathingTestUnit;
	public WorkerUnit m_workerPrefab;
	public AudioData m_errorSound;
	public AudioData m_errorSoundTowerActivation;
	public PlacementMode m_placementMode { get; private set; }
	public TargetTypes m_abilTargetingMode { get; private set; }
	/// <summary>
	/// Fixed array of C_MAX_WORKERS slots indexed by a worker's m_workerIndex; a null entry is a
	/// free slot. Unless the unlimited-resources debug setting is on, NextFreeWorkerIndex searches
	/// only the first Level.m_workerCount slots.
	/// </summary>
	public WorkerUnit[] m_activeWorkers { get; private set; }
	public Resources m_resources { get; private set; }
	/// <summary>
	/// The preview fields below only hold meaningful values while m_placementMode is not none;
	/// PlacementStart fills them and PlacementEnd resets the mode.
	/// </summary>
	private SpriteRenderer m_placementImage;
	private SpriteRenderer m_placementFootprintImage;
	private RangeIndicator m_placementRangeIndicator;
	private StructureUnit m_placementUnit;
	private Resources m_placementUnitCost;
	private bool m_placementValid;
	/// <summary>
	/// Holds the origin cell from the previous PlacementUpdate, so grid and rolling-pin checks
	/// rerun only when the cell under the mouse changes. PlacementEnd sets it back to null.
	/// </summary>
	private GridCoords m_lastPlacementCoords;
	private FVector2 m_placementPosition;
	private FVector2 m_placementFacing;
	/// <summary>
	/// Worker slot reserved at PlacementStart when the build cost needs workers.
	/// C_INVALID_WORKER_INDEX (-1) means no builder is spawned on execute.
	/// </summary>
	private int m_placementWorkerIndex = -1;
	private StructureUnit m_placementMountUnit;
	/// <summary>
	/// These three lists are filled by ValidateRollingPinPlacement and read by index as a group:
	/// facing i goes with range i and mount i.
	/// </summary>
	private List<FVector2> m_placementPotentialFacings = new List<FVector2>();
	private List<FixedPoint> m_placementPotentialRanges = new List<FixedPoint>();
	private List<StructureUnit> m_potentialPlacementMountUnits = new List<StructureUnit>();
	private AbilCommand m_abilToTarget;
	private SpriteRenderer m_pointTargetingSpriteImage;
	/// <summary>
	/// One sprite per explosion in the series, created in AbilTargetingStart and destroyed in
	/// AbilTargetEnd.
	/// </summary>
	private List<SpriteRenderer> m_seriesOfExplosionsTargetingSpriteImages = new List<SpriteRenderer>();
	/// <summary>
	/// Enemies tinted green under the "AbilityTargeting" key by line targeting; the tints are
	/// cleared before each recount and again in AbilTargetEnd.
	/// </summary>
	private List<EnemyUnit> m_enemiesToHighlightFromAbilityTargeting = new List<EnemyUnit>();
	public const int C_MAX_WORKERS = 99;
	public const int C_INVALID_WORKER_INDEX = -1;
	private static Player m_instance;

	/// <summary>
	/// Returns the instance set in the latest Awake; it is null until a Player has woken.
	/// </summary>
	public static Player Get() => m_instance;

	/// <summary>
	/// Sets up the singleton, both modes and the worker array here so that they exist before any
	/// other object calls Get.
	/// </summary>
	private void Awake()
	{
		m_instance = this;
		m_placementMode = PlacementMode.none;
		m_abilTargetingMode = TargetTypes.none;
		m_activeWorkers = new WorkerUnit[C_MAX_WORKERS];
		m_resources = new Resources();
	}

	public void Initialize()
	{
	}

	/// <summary>
	/// Driven from outside, since this class has no Update method. Both steps return at once when
	/// their mode is inactive.
	/// </summary>
	public void FrameUpdate()
	{
		PlacementUpdate();
		AbilTargetingUpdate();
	}

	/// <summary>
	/// Cancels any placement and empties every worker slot. It only nulls the slots; it does not
	/// call Remove on the worker units.
	/// </summary>
	public void ResetSystem()
	{
		PlacementCancel();
		for (int i = 0; i < C_MAX_WORKERS; i++)
		{
			m_activeWorkers[i] = null;
		}
	}

	/// <summary>
	/// Ignored without feedback when the type is null, when it is not day, or when the cost can't
	/// be paid. Any placement already in progress is replaced.
	/// </summary>
	public void PlacementStart(StructureUnit unitType)
	{
		if (!unitType) return;
		if (!GameSystem.Get().m_isDay) return;
		Resources buildCost = unitType.m_buildCost;
		if (!HasResources(buildCost)) return;
		// Order matters: the cancel and the slot search below both run before m_placementMode is
		// assigned. While a mode is set, NextFreeWorkerIndex returns the reserved index instead of
		// searching.
		if (m_placementMode != PlacementMode.none) PlacementCancel();
		UnitSelection.Get().ForceDeselect();
		UISystem.Get().m_cancelPlacementButton.SetVisible(true);
		// With no worker cost, the index keeps the -1 that PlacementEnd or the field initializer
		// left, so execute spawns no builder.
		if (buildCost.workers > 0) m_placementWorkerIndex = NextFreeWorkerIndex();
		m_placementUnit = unitType;
		m_placementUnitCost = buildCost;
		m_placementMode = unitType.m_placementMode;
		m_placementFacing = FVector2.right;
		m_placementValid = false;
		// Stays null until the first PlacementUpdate positions the preview.
		m_placementPosition = null;
		m_potentialPlacementMountUnits = new List<StructureUnit>();
		m_placementMountUnit = null;
		GameObject unitPlacementImageObject = Instantiate(m_placementImagePrefab);
		m_placementImage = unitPlacementImageObject.GetComponent<SpriteRenderer>();
		m_placementImage.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		m_placementImage.transform.localScale = unitType.transform.localScale;
		m_placementImage.sprite = unitType.m_spriteRenderer.sprite;
		// A footprint outline is shown for cakes, and for path-blocking structures unless they go
		// on a tower mount.
		if (unitType.m_cakeComponent || (unitType.m_blocksPathing && m_placementMode != PlacementMode.onTowerMount) )
		{
			GameObject footprintVisualObject = Instantiate(UnitSystem.Get().m_footprintVisualPrefab);
			footprintVisualObject.transform.SetParent(m_placementImage.transform, false);
			Vector3 imageScale = m_placementImage.transform.localScale;
			// The outline is parented with worldPositionStays false, so dividing by the parent's
			// scale cancels it. Example: a 2x2 footprint under an image scale of 0.5 gets a local
			// scale of 4x4, a world scale of 2x2.
			Vector3 footprintVisualScale = new Vector3(unitType.m_footprint.x / imageScale.x, unitType.m_footprint.y / imageScale.y, 1);
			footprintVisualObject.transform.localScale = footprintVisualScale;
			// As a child of the preview image, it is destroyed with it in PlacementEnd.
			m_placementFootprintImage = footprintVisualObject.transform.GetComponent<SpriteRenderer>();
		}
		Tower towerComponent = unitType.m_towerComponent;
		if (towerComponent)
		{
			m_placementRangeIndicator = towerComponent.CreateRangeIndicator();
			m_placementRangeIndicator.transform.SetParent(m_placementImage.transform, false);
			// The radius is the tower range plus the unit's inner radius. Rolling-pin placement
			// overwrites it every frame with the range it finds.
			m_placementRangeIndicator.SetRange(towerComponent.m_range + unitType.InnerRadius());
		}
		Grid grid = Grid.Get();
		grid.SetVisible(true);
		grid.ShowTerrainFootprintVisuals(unitType);
	}

	/// <summary>
	/// Does nothing when no placement is active. Grid mode also clears the path visuals its checks
	/// drew.
	/// </summary>
	public void PlacementCancel()
	{
		if (m_placementMode == PlacementMode.none) return;
		if (m_placementMode == PlacementMode.grid) Level.Get().ResetPathVisuals();
		PlacementEnd();
	}

	/// <summary>
	/// Teardown shared by cancel and execute. It destroys the preview without a check, so it
	/// expects a placement to have been started.
	/// </summary>
	public void PlacementEnd()
	{
		Destroy(m_placementImage.gameObject);
		UISystem.Get().m_cancelPlacementButton.SetVisible(false);
		m_placementMode = PlacementMode.none;
		m_placementWorkerIndex = C_INVALID_WORKER_INDEX;
		m_lastPlacementCoords = null;
		Grid grid = Grid.Get();
		grid.SetVisible(false);
		grid.HideTerrainFootprintVisuals();
		Level.Get().LevelScriptSpecialMessage("Level06StopFlashingRocks");
	}

	/// <summary>
	/// On an invalid spot, the error sound plays unless the UI reports a click-drag from a building
	/// button, and the placement stays active so the player can keep moving. HasResources ran in
	/// PlacementStart; the cost is only subtracted here, on success.
	/// </summary>
	public void PlacementExecute()
	{
		if (!m_placementValid)
		{
			if (!UISystem.Get().m_buildingButtonClickDrag) AudioEngine.Play(m_errorSound);
			return;
		}
		SubtractResources(m_placementUnitCost);
		if (m_placementUnitCost.gold > 0)
		{
			TextKicker.Create(UISystem.Get().m_flourTextKicker, "-" + m_placementUnitCost.gold.ToString(), m_placementPosition, Color.red);
		}
		// The structure starts under construction; the slot reserved at start, if any, gets a
		// build worker.
		StructureUnit placementStructureUnit = UnitSystem.Get().SpawnUnit(m_placementUnit, m_placementPosition, true) as StructureUnit;
		placementStructureUnit.TransitionToState(StructureStates.underConstruction);
		if (m_placementWorkerIndex != C_INVALID_WORKER_INDEX) SpawnWorkerOnStructure(placementStructureUnit, WorkerJob.build, m_placementWorkerIndex);
		placementStructureUnit.SetFacing(m_placementFacing);
		// A rolling pin is linked both ways to the mount chosen during update; CancelWork removes
		// it from the mount's list again.
		if (m_placementMode == PlacementMode.rollingPin)
		{
			placementStructureUnit.m_structureThisUnitIsAttachedTo = m_placementMountUnit;
			m_placementMountUnit.m_rollingPinsAttachedToThisStructure.Add(placementStructureUnit);
		}
		AudioEngine.Play(placementStructureUnit.m_placementSound);
		// Selecting the new structure happens only on desktop.
		if (GameSystem.GetPlatformType() == PlatformType.desktop) UnitSelection.Get().SelectUnit(placementStructureUnit);
		if (!Level.Get().m_tutorialLevel) Level.Get().UpdateWavePreviews();
		PlacementEnd();
	}

	private void PlacementUpdate()
	{
		if (m_placementMode == PlacementMode.none) return;
		Grid grid = Grid.Get();
		UnitSystem unitSystem = UnitSystem.Get();
		Level level = Level.Get();
		Vector3 mousePositionWorldSpace = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		mousePositionWorldSpace.z = 0;
		GridCoords newPlacementCoords = null;
		// Origin cell for the footprint under the mouse; it stays null if no unit type is set.
		if (m_placementUnit) newPlacementCoords = grid.CalculateOriginGridCoords(mousePositionWorldSpace, m_placementUnit.m_footprint);
		bool gridCoordsChanged = (newPlacementCoords != m_lastPlacementCoords);
		m_lastPlacementCoords = newPlacementCoords;
		switch (m_placementMode)
		{
			// Free placement has no checks: the preview follows the mouse and is always valid.
			case PlacementMode.free:
				m_placementImage.transform.position = mousePositionWorldSpace;
				m_placementValid = true;
				m_placementPosition = m_placementImage.transform.position;
				break;
			case PlacementMode.grid:
				m_placementPosition = grid.WorldPositionForStructure(newPlacementCoords, m_placementUnit.m_footprint);
				m_placementImage.transform.position = m_placementPosition;
				// Clearing the cells and testing the paths are per cell, so they run only when the
				// origin cell changes. The color code at the end still uses the last result.
				if (gridCoordsChanged)
				{
					if (ValidateGridClearForStructure(newPlacementCoords, m_placementUnit))
					{
						// Passing false leaves the path-testing unit on the grid. Each of the
						// three branches below removes it, some before and some after redrawing
						// the path.
						m_placementValid = ValidatePathingForStructure(newPlacementCoords, m_placementUnit, false);
						bool cakePlacement = (m_placementUnit.m_cakeComponent != null);
						// An invalid spot, or any cake, redraws the path with the candidate
						// footprint and starts or stops the spawn-point error flashing to match.
						if (!m_placementValid || cakePlacement)
						{
							grid.ClearGridOccupyingUnit(m_pathingTestUnit);
							level.UpdatePathVisualsWithNewPath(newPlacementCoords, m_placementUnit.m_footprint, cakePlacement);
							if (!m_placementValid)
							{
								level.StartSpawnPointPathErrorFlashing();
							}
							else
							{
								level.StopSpawnPointPathErrorFlashing();
							}
						}
						else if (unitSystem.m_cakeUnit)
						{
							level.UpdatePathVisualsWithNewPath(unitSystem.m_cakeUnit.m_gridPosition, unitSystem.m_cakeUnit.m_footprint, false);
							grid.ClearGridOccupyingUnit(m_pathingTestUnit);
							level.StopSpawnPointPathErrorFlashing();
						}
						else
						{
							grid.ClearGridOccupyingUnit(m_pathingTestUnit);
						}
					}
					else
					{
						// Occupied, out of bounds or no wall construction allowed: invalid, and
						// any path preview is reset.
						m_placementValid = false;
						level.ResetPathVisuals();
					}
				}
				break;
			case PlacementMode.onTowerMount:
				// Uses the cell under the mouse instead of the footprint origin. A valid preview
				// snaps to the mount structure's cell, or else to the terrain object's cell.
				GridCoords placementCoords = grid.GetGridCoordsFromWorldPosition(mousePositionWorldSpace);
				m_placementValid = ValidateMountedTowerPlacement(placementCoords);
				if (m_placementValid)
				{
					GridCoords mountPlacementGridPosition;
					StructureUnit towerMountStructure = grid.GetTowerMountUnit(placementCoords);
					if (towerMountStructure)
					{
						mountPlacementGridPosition = towerMountStructure.m_gridPosition;
					}
					else
					{
						mountPlacementGridPosition = grid.GetGridTerrainObject(placementCoords).m_gridPosition;
					}
					m_placementPosition = grid.WorldPositionForStructure(mountPlacementGridPosition, m_placementUnit.m_footprint);
					m_placementImage.transform.position = m_placementPosition;
				}
				else
				{
					m_placementImage.transform.position = mousePositionWorldSpace;
				}
				break;
			case PlacementMode.rollingPin:
				if (gridCoordsChanged)
				{
					// The out parameters replace all three candidate lists only when the origin
					// cell changes.
					m_placementValid = ValidateRollingPinPlacement(newPlacementCoords, out m_placementPotentialFacings, out m_placementPotentialRanges, out m_potentialPlacementMountUnits);
				}
				// Remains 0 while invalid, so the range indicator shrinks to the unit's inner
				// radius.
				FixedPoint placementRange = 0;
				if (m_placementValid)
				{
					// A valid result has one or two candidates. With two, the mouse's nearest
					// cardinal direction from the cell center picks the one on the same axis,
					// either sign. Example: candidates right and up, mouse to the left of center
					// gives left, which equals right * -1, so right is chosen.
					if (m_placementPotentialFacings.Count == 1)
					{
						m_placementFacing = m_placementPotentialFacings[0];
						placementRange = m_placementPotentialRanges[0];
						m_placementMountUnit = m_potentialPlacementMountUnits[0];
					}
					else
					{
						FixedPoint mouseAngle = Util.AngleBetweenPoints(grid.WorldPositionForCenterOfGridBox(newPlacementCoords), mousePositionWorldSpace);
						FVector2 cardinalDirectionFromMouse = Util.ClosestCardinalDirectionFromAngle(mouseAngle);
						if (cardinalDirectionFromMouse == m_placementPotentialFacings[0] || cardinalDirectionFromMouse == m_placementPotentialFacings[0] * -1)
						{
							m_placementFacing = m_placementPotentialFacings[0];
							placementRange = m_placementPotentialRanges[0];
							m_placementMountUnit = m_potentialPlacementMountUnits[0];
						}
						else
						{
							m_placementFacing = m_placementPotentialFacings[1];
							placementRange = m_placementPotentialRanges[1];
							m_placementMountUnit = m_potentialPlacementMountUnits[1];
						}
					}
				}
				m_placementRangeIndicator.SetRange(placementRange + m_placementUnit.InnerRadius());
				// Turns the preview to the chosen facing; an invalid spot keeps the previous
				// facing.
				m_placementImage.transform.eulerAngles = new Vector3(0, 0, Util.ConvertFacingToEulerAngles(m_placementFacing).z);
				m_placementPosition = grid.WorldPositionForStructure(newPlacementCoords, m_placementUnit.m_footprint);
				m_placementImage.transform.position = m_placementPosition;
				break;
		}
		// The preview and the footprint outline show white or the OK color when valid, red or the
		// block color when not.
		if (m_placementValid) m_placementImage.color = Color.white;
		else m_placementImage.color = Color.red;
		if (m_placementFootprintImage)
		{
			if (m_placementValid) m_placementFootprintImage.color = unitSystem.m_footprintOkColor;
			else m_placementFootprintImage.color = unitSystem.m_footprintBlockColor;
		}
	}

	/// <summary>
	/// True only if every footprint cell is inside the grid, unoccupied and allows wall
	/// construction. Example: origin (3,4) with footprint (2,2) gives last cell (4,5), which must
	/// be below the grid size, and checks (3,4), (3,5), (4,4) and (4,5).
	/// </summary>
	public bool ValidateGridClearForStructure(GridCoords origin, StructureUnit sUnit)
	{
		Grid grid = Grid.Get();
		if (!grid.GridCoordsValid(origin)) return false;
		GridCoords structureFootprint = sUnit.m_footprint;
		// A missing or false-converting footprint is rejected.
		if (!structureFootprint) return false;
		GridCoords lastPositionFootprint = origin + structureFootprint + new GridCoords(-1, -1);
		GridCoords gridSize = grid.m_size;
		if (origin.x < 0 || origin.y < 0 || lastPositionFootprint.x >= gridSize.x || lastPositionFootprint.y >= gridSize.y) return false;
		for (int x = 1; x <= structureFootprint.x; x++)
		{
			for (int y = 1; y <= structureFootprint.y; y++)
			{
				lastPositionFootprint = origin + new GridCoords(x - 1, y - 1);
				if (grid.HasOccupyingUnit(lastPositionFootprint) || !grid.WallConstructionAllowed(lastPositionFootprint))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Cakes are checked by the level's own rule. Path-blocking structures are tested by placing
	/// the test unit and asking whether the paths still hold. Anything else passes.
	/// </summary>
	public bool ValidatePathingForStructure(GridCoords origin, StructureUnit sUnit, bool clearTestUnit = true)
	{
		Grid grid = Grid.Get();
		bool pathingValid = false;
		if (sUnit.m_cakeComponent)
		{
			pathingValid = Level.Get().ValidatePlacementForCakePosition(origin, sUnit.m_footprint);
		}
		else if (sUnit.m_blocksPathing)
		{
			m_pathingTestUnit.m_gridPosition = origin;
			m_pathingTestUnit.m_footprint = sUnit.m_footprint;
			grid.AddGridOccupyingUnit(m_pathingTestUnit);
			pathingValid = Level.Get().ArePathsValid();
			// With clearTestUnit false the test unit stays on the grid, and the caller must clear
			// it.
			if (clearTestUnit) grid.ClearGridOccupyingUnit(m_pathingTestUnit);
		}
		else
		{
			pathingValid = true;
		}
		if (!pathingValid)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Valid on a mount structure that has nothing mounted, or on a terrain object that allows
	/// towers and has no occupying units at its own origin cell.
	/// </summary>
	public bool ValidateMountedTowerPlacement(GridCoords position)
	{
		Grid grid = Grid.Get();
		StructureUnit towerMountStructure = grid.GetTowerMountUnit(position);
		if (towerMountStructure && !towerMountStructure.m_unitMountedOnThisStructure) return true;
		TerrainObject terrainObject = grid.GetGridTerrainObject(position);
		if (terrainObject && terrainObject.m_towerConstructionAllowed && grid.GetGridOccupyingUnits(terrainObject.m_gridPosition).Count == 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The cell must allow ground pathing and be empty. Each neighbor holding a mount whose mounted
	/// unit is not itself counts as an open side. The pin faces away from its mount, and a facing
	/// is kept only if the distance to the last pathable point along it is above zero.
	/// </summary>
	public bool ValidateRollingPinPlacement(GridCoords position, out List<FVector2> potentialFacings, out List<FixedPoint> ranges, out List<StructureUnit> potentialMountUnits)
	{
		Grid grid = Grid.Get();
		List<FVector2> openDirections = new List<FVector2>();
		potentialFacings = new List<FVector2>();
		ranges = new List<FixedPoint>();
		List<StructureUnit> mountUnits = new List<StructureUnit>();
		potentialMountUnits = new List<StructureUnit>();
		if (!grid.GroundPathingAllowed(position) || grid.HasOccupyingUnit(position)) return false;
		GridCoords leftMountCoords = position + new GridCoords(-1, 0);
		StructureUnit leftMountState = grid.GetTowerMountUnit(leftMountCoords);
		if (leftMountState && leftMountState.m_unitMountedOnThisStructure != leftMountState)
		{
			openDirections.Add(FVector2.left);
			mountUnits.Add(leftMountState);
		}
		GridCoords rightMountCoords = position + new GridCoords(1, 0);
		StructureUnit rightMountState = grid.GetTowerMountUnit(rightMountCoords);
		if (rightMountState && rightMountState.m_unitMountedOnThisStructure != rightMountState)
		{
			openDirections.Add(FVector2.right);
			mountUnits.Add(rightMountState);
		}
		GridCoords downMountCoords = position + new GridCoords(0, -1);
		StructureUnit downMountState = grid.GetTowerMountUnit(downMountCoords);
		if (downMountState && downMountState.m_unitMountedOnThisStructure != downMountState)
		{
			openDirections.Add(FVector2.down);
			mountUnits.Add(downMountState);
		}
		GridCoords upMountCoords = position + new GridCoords(0, 1);
		StructureUnit upMountState = grid.GetTowerMountUnit(upMountCoords);
		if (upMountState && upMountState.m_unitMountedOnThisStructure != upMountState)
		{
			openDirections.Add(FVector2.up);
			mountUnits.Add(upMountState);
		}
		// Zero open sides: no mount to attach to.
		if (openDirections.Count == 0)
		{
			return false;
		}
		else if (openDirections.Count == 1)
		{
			potentialFacings.Add(openDirections[0] * -1);
			ranges.Add(Util.DistanceToLastPathablePointAlongLine(position, potentialFacings[0]));
			potentialMountUnits.Add(mountUnits[0]);
			if (ranges[0] > 0)
			{
				return true;
			}
			return false;
		}
		else if (openDirections.Count == 2)
		{
			// Two open sides on opposite sides sum to (0,0), for example left plus right, and are
			// rejected. Adjacent sides such as left and up give facings right and down.
			if ((openDirections[0] + openDirections[1]) == (FVector2)new GridCoords()) return false;
			potentialFacings.Add(openDirections[0] * -1);
			potentialFacings.Add(openDirections[1] * -1);
			ranges.Add(Util.DistanceToLastPathablePointAlongLine(position, potentialFacings[0]));
			ranges.Add(Util.DistanceToLastPathablePointAlongLine(position, potentialFacings[1]));
			potentialMountUnits.Add(mountUnits[0]);
			potentialMountUnits.Add(mountUnits[1]);
			// Runs backward so that dropping facings with no reach doesn't shift the entries still
			// to be checked.
			for (int i = ranges.Count - 1; i >= 0; i--)
			{
				if (ranges[i] <= 0)
				{
					potentialFacings.Remove(potentialFacings[i]);
					ranges.Remove(ranges[i]);
					potentialMountUnits.Remove(potentialMountUnits[i]);
				}
			}
			if (ranges.Count > 0)
			{
				return true;
			}
			return false;
		}
		else if (openDirections.Count == 3)
		{
			if (openDirections.Contains(FVector2.left))
			{
				if (openDirections.Contains(FVector2.right))
				{
					if (openDirections.Contains(FVector2.up))
					{
						potentialFacings.Add(FVector2.down);
						upMountCoords = position + new GridCoords(0, 1);
						potentialMountUnits.Add(grid.GetTowerMountUnit(upMountCoords));
					}
					else
					{
						potentialFacings.Add(FVector2.up);
						downMountCoords = position + new GridCoords(0, -1);
						potentialMountUnits.Add(grid.GetTowerMountUnit(downMountCoords));
					}
				}
				else
				{
					potentialFacings.Add(FVector2.right);
					leftMountCoords = position + new GridCoords(-1, 0);
					potentialMountUnits.Add(grid.GetTowerMountUnit(leftMountCoords));
				}
			}
			else
			{
				potentialFacings.Add(FVector2.left);
				rightMountCoords = position + new GridCoords(1, 0);
				potentialMountUnits.Add(grid.GetTowerMountUnit(rightMountCoords));
			}
			ranges.Add(Util.DistanceToLastPathablePointAlongLine(position, potentialFacings[0]));
			if (ranges[0] > 0)
			{
				return true;
			}
			return false;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Without a free slot nothing happens. Otherwise the resource value is added at once;
	/// CancelWork subtracts it again.
	/// </summary>
	public void BreakHarvestable(StructureUnit sUnit)
	{
		int workerIndex = NextFreeWorkerIndex();
		if (workerIndex == C_INVALID_WORKER_INDEX) return;
		SpawnWorkerOnStructure(sUnit, WorkerJob.harvest, workerIndex);
		Harvestable harvestableComp = sUnit.GetComponent<Harvestable>();
		harvestableComp.TransitionToState(HarvestableStates.workerAssigned);
		sUnit.TransitionToState(StructureStates.workerAssigned);
		AddResources(harvestableComp.m_resourceValue);
		if (GameSystem.GetPlatformType() == PlatformType.mobile)
		{
			UnitSelection.Get().SelectUnit(null);
		}
	}

	/// <summary>
	/// Unlike harvesting, chopping costs one worker from the tally right away; CancelWork returns
	/// it.
	/// </summary>
	public void BreakBreakable(StructureUnit sUnit)
	{
		int workerIndex = NextFreeWorkerIndex();
		if (workerIndex == C_INVALID_WORKER_INDEX) return;
		SpawnWorkerOnStructure(sUnit, WorkerJob.chop, workerIndex);
		Breakable breakableComp = sUnit.GetComponent<Breakable>();
		breakableComp.TransitionToState(BreakableStates.workerAssigned);
		sUnit.TransitionToState(StructureStates.workerAssigned);
		ModifyWorkers(-1);
		if (GameSystem.GetPlatformType() == PlatformType.mobile)
		{
			UnitSelection.Get().SelectUnit(null);
		}
	}

	/// <summary>
	/// Ends any earlier targeting first, then sets the cursor and builds the visuals for the
	/// ability's target type.
	/// </summary>
	public void AbilTargetingStart(AbilCommand abil)
	{
		if (!abil) return;
		if (m_abilToTarget != null) AbilTargetEnd();
		m_abilToTarget = abil;
		m_abilTargetingMode = abil.m_targetType;
		UISystem.Get().SetCursor(abil.m_targetingCursor);
		switch (m_abilTargetingMode)
		{
			case TargetTypes.point:
				if (abil.m_targetingSprite)
				{
					GameObject pointTargetingSpriteObject = Instantiate(m_targetingSpritePrefab);
					m_pointTargetingSpriteImage = pointTargetingSpriteObject.GetComponent<SpriteRenderer>();
					m_pointTargetingSpriteImage.transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					m_pointTargetingSpriteImage.transform.localScale = new Vector3((float)abil.m_targetingSpriteScale, (float)abil.m_targetingSpriteScale);
					m_pointTargetingSpriteImage.sprite = abil.m_targetingSprite;
				}
				break;
			case TargetTypes.structure:
				List<StructureUnit> structures = UnitSystem.Get().m_activeStructureUnits;
				for (int i = 0; i < structures.Count; i++)
				{
					structures[i].StartFlashing();
				}
				break;
			case TargetTypes.seriesOfExplosions:
				if (abil.m_targetingSprite)
				{
					FixedPoint mouseAngle = Util.AngleBetweenPoints(abil.m_caster.GetPosition(), Camera.main.ScreenToWorldPoint(Input.mousePosition));
					for (int i = 0; i < abil.m_seriesOfExplosionsCount; i++)
					{
						GameObject targetingSpriteObject = Instantiate(m_targetingSpritePrefab);
						SpriteRenderer targetingSpriteImage = targetingSpriteObject.GetComponent<SpriteRenderer>();
						// Sprites go along the ray from the caster toward the mouse at distances
						// d, 2d, 3d and so on. Example: d = 1.5 and a count of 3 gives 1.5, 3 and
						// 4.5.
						targetingSpriteImage.transform.position = Util.PointOnCircle(abil.m_caster.GetPosition(), mouseAngle, (FixedPoint)abil.m_seriesOfExplosionsDistancePerExplosion * ((FixedPoint)i + 1));
						targetingSpriteImage.transform.localScale = new Vector3((float)abil.m_targetingSpriteScale, (float)abil.m_targetingSpriteScale);
						targetingSpriteImage.sprite = abil.m_targetingSprite;
						m_seriesOfExplosionsTargetingSpriteImages.Add(targetingSpriteImage);
					}
				}
				break;
			case TargetTypes.line:
				if (abil.m_targetingSprite)
				{
					GameObject pointTargetingSpriteObject = Instantiate(m_targetingSpritePrefab);
					m_pointTargetingSpriteImage = pointTargetingSpriteObject.GetComponent<SpriteRenderer>();
					m_pointTargetingSpriteImage.transform.position = abil.m_caster.GetPosition();
					// The line sprite sits at the caster, is stretched to final range by line
					// width, and is rotated toward the mouse.
					m_pointTargetingSpriteImage.transform.localScale = new Vector3((float)abil.m_finalRange, (float)abil.m_currentLineTargetingWidth);
					m_pointTargetingSpriteImage.transform.localEulerAngles = new Vector3(0, 0, (float)Util.AngleBetweenPoints(abil.m_caster.GetPosition(), Camera.main.ScreenToWorldPoint(Input.mousePosition)));
					m_pointTargetingSpriteImage.sprite = abil.m_targetingSprite;
				}
				break;
		}
	}

	/// <summary>
	/// Point and series sprites follow the mouse. Line targeting also recounts and re-tints the
	/// enemies it would hit every frame.
	/// </summary>
	private void AbilTargetingUpdate()
	{
		if (!m_abilToTarget) return;
		switch (m_abilTargetingMode)
		{
			case TargetTypes.point:
				FVector2 mousePositionWorldSpace = (FVector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
				FVector2 mousePositionRangeClampedPosition = AbilGetRangeClampedPosition(mousePositionWorldSpace);
				if (m_pointTargetingSpriteImage) m_pointTargetingSpriteImage.transform.position = (Vector3)mousePositionRangeClampedPosition;
				break;
			case TargetTypes.seriesOfExplosions:
				FixedPoint mouseAngle = Util.AngleBetweenPoints(m_abilToTarget.m_caster.GetPosition(), Camera.main.ScreenToWorldPoint(Input.mousePosition));
				for (int i = 0; i < m_seriesOfExplosionsTargetingSpriteImages.Count; i++)
				{
					m_seriesOfExplosionsTargetingSpriteImages[i].transform.position = Util.PointOnCircle(m_abilToTarget.m_caster.GetPosition(), mouseAngle, (FixedPoint)m_abilToTarget.m_seriesOfExplosionsDistancePerExplosion * ((FixedPoint)i + 1));
				}
				break;
			case TargetTypes.line:
				mouseAngle = Util.AngleBetweenPoints(m_abilToTarget.m_caster.GetPosition(), Camera.main.ScreenToWorldPoint(Input.mousePosition));
				if (m_pointTargetingSpriteImage) m_pointTargetingSpriteImage.transform.localEulerAngles = new Vector3(0, 0, (float)mouseAngle);

				for (int i = 0; i < m_enemiesToHighlightFromAbilityTargeting.Count; i++)
				{
					m_enemiesToHighlightFromAbilityTargeting[i].ClearTintColor("AbilityTargeting");
				}
				m_enemiesToHighlightFromAbilityTargeting.Clear();

				// The hit box runs from the caster out to m_finalRange along the mouse angle, with
				// its corners set half the width away at ±90 degrees on each side.
				FixedPoint width = m_abilToTarget.m_currentLineTargetingWidth / 2;
				FVector2 collisionBoxFrontCenter = Util.PointOnCircle(m_abilToTarget.m_caster.GetPosition(), mouseAngle, m_abilToTarget.m_finalRange);
				FVector2 collisionBoxBackLeft = Util.PointOnCircle(m_abilToTarget.m_caster.GetPosition(), (mouseAngle - 90), width);
				FVector2 collisionBoxBackRight = Util.PointOnCircle(m_abilToTarget.m_caster.GetPosition(), (mouseAngle + 90), width);
				FVector2 collisionBoxFrontRight = Util.PointOnCircle(collisionBoxFrontCenter, (mouseAngle + 90), width);
				FVector2 collisionBoxFrontLeft = Util.PointOnCircle(collisionBoxFrontCenter, (mouseAngle - 90), width);
				List<EnemyUnit> enemiesAlive = UnitSystem.Get().m_activeEnemyUnits;
				// Only live, vulnerable enemies the projectile can hit are tested. The loop runs
				// backward so removals don't skip entries.
				enemiesAlive = TargetFilters.AreAlive(enemiesAlive);
				enemiesAlive = TargetFilters.NotInvulnerable(enemiesAlive);
				enemiesAlive = TargetFilters.CanHit(enemiesAlive, m_abilToTarget.m_projectileProps.m_hitsGround, m_abilToTarget.m_projectileProps.m_hitsFlying);
				for (int i = enemiesAlive.Count - 1; i >= 0; i--)
				{
					if (!Util.CircleIntersectsWithArbitraryBox(enemiesAlive[i].GetPosition(), enemiesAlive[i].m_circleCollider.m_radius, collisionBoxBackLeft, collisionBoxBackRight, collisionBoxFrontLeft, collisionBoxFrontRight))
					{
						enemiesAlive.Remove(enemiesAlive[i]);
					}
				}
				m_enemiesToHighlightFromAbilityTargeting = enemiesAlive;
				for (int i = 0; i < m_enemiesToHighlightFromAbilityTargeting.Count; i++)
				{
					m_enemiesToHighlightFromAbilityTargeting[i].SetTintColor(Color.green, "AbilityTargeting");
				}
				break;
		}
	}

	/// <summary>
	/// Needs targeting to be active, since it uses m_abilToTarget without a check. The point is
	/// clamped to range before the cast starts.
	/// </summary>
	public void AbilConfirmTargetPoint(FVector2 point)
	{
		m_abilToTarget.SetTargetPointAndStartCast(AbilGetRangeClampedPosition(point));
		AbilTargetEnd();
	}

	public void AbilConfirmTargetStructure(StructureUnit structure)
	{
		// A null structure is ignored and targeting stays active.
		if (!structure) return;
		m_abilToTarget.SetTargetStructureAndStartCast(structure);
		AbilTargetEnd();
	}

	public void AbilTargetCancel()
	{
		if (m_abilToTarget) m_abilToTarget.TargetingCancel();
		AbilTargetEnd();
	}

	/// <summary>
	/// Can be called when no targeting is active: the loops are empty and the sprite test fails,
	/// leaving only the cursor reset. Unity's bool check is false for a destroyed sprite, so a
	/// second call doesn't destroy it again.
	/// </summary>
	public void AbilTargetEnd()
	{
		if (m_abilTargetingMode == TargetTypes.structure)
		{
			List<StructureUnit> structures = UnitSystem.Get().m_activeStructureUnits;
			for (int i = 0; i < structures.Count; i++)
			{
				structures[i].StopFlashing();
			}
		}
		UISystem.Get().SetCursor(CursorTypes.normal);
		if (m_pointTargetingSpriteImage) Destroy(m_pointTargetingSpriteImage.gameObject);
		for (int i = m_seriesOfExplosionsTargetingSpriteImages.Count - 1; i >= 0; i--)
		{
			Destroy(m_seriesOfExplosionsTargetingSpriteImages[i].gameObject);
		}
		m_seriesOfExplosionsTargetingSpriteImages.Clear();
		for (int i = 0; i < m_enemiesToHighlightFromAbilityTargeting.Count; i++)
		{
			m_enemiesToHighlightFromAbilityTargeting[i].ClearTintColor("AbilityTargeting");
		}
		m_enemiesToHighlightFromAbilityTargeting.Clear();
		m_abilToTarget = null;
		m_abilTargetingMode = TargetTypes.none;
	}

	/// <summary>
	/// With no ability it returns the level's offscreen position. If m_range is above 0 and the
	/// target lies beyond m_finalRange, the target is pulled toward the caster by the excess.
	/// Example: caster (0,0), target (10,0), final range 6 gives a move of 4, to (6,0).
	/// </summary>
	private FVector2 AbilGetRangeClampedPosition(FVector2 targetPosition)
	{
		if (!m_abilToTarget) return Level.Get().GetOffscreenPosition();
		FVector2 startingPosition = m_abilToTarget.m_caster.GetPosition();
		FVector2 returnPosition = targetPosition;
		if (m_abilToTarget.m_range > 0)
		{
			FixedPoint distanceFromTargetPositionToCaster = FVector2.Distance(targetPosition, startingPosition);
			if (distanceFromTargetPositionToCaster > m_abilToTarget.m_finalRange)
			{
				returnPosition = FVector2.MoveTowardsClamped(targetPosition, startingPosition, distanceFromTargetPositionToCaster - m_abilToTarget.m_finalRange);
			}
		}
		return returnPosition;
	}

	/// <summary>
	/// During a placement it returns the slot reserved at PlacementStart, which may be -1.
	/// Otherwise it returns the lowest free slot within the day's worker count, or prints a warning
	/// and returns -1.
	/// </summary>
	public int NextFreeWorkerIndex()
	{
		if (m_placementMode != PlacementMode.none) return m_placementWorkerIndex;
		int totalWorkersForDay;
		if (GameSystem.Get().m_debugSettings.m_unlimitedResources)
		{
			totalWorkersForDay = C_MAX_WORKERS;
		}
		else
		{
			totalWorkersForDay = Level.Get().m_workerCount;
		}
		for (int i = 0; i < totalWorkersForDay; i++)
		{
			if (m_activeWorkers[i] == null)
			{
				return i;
			}
		}
		print("WARNING Invalid worker index");
		return C_INVALID_WORKER_INDEX;
	}

	public WorkerUnit SpawnWorkerOnStructure(StructureUnit sUnit, WorkerJob job)
	{
		int workerIndex = NextFreeWorkerIndex();
		return SpawnWorkerOnStructure(sUnit, job, workerIndex);
	}

	/// <summary>
	/// The worker spawns at the attach point if there is one, else at the structure; if a worker is
	/// already assigned, it spawns offset from that worker. The slot, the structure and the worker
	/// are then linked both ways, and the job picks the animation.
	/// </summary>
	public WorkerUnit SpawnWorkerOnStructure(StructureUnit sUnit, WorkerJob job, int workerIndex)
	{
		FVector2 workerSpawnPosition;
		if (sUnit.m_workerAttachPoint) workerSpawnPosition = sUnit.m_workerAttachPoint.transform.position;
		else workerSpawnPosition = sUnit.GetPosition();
		if (sUnit.m_workerAssigned) workerSpawnPosition = sUnit.m_workerAssigned.GetPosition() + C_WORKER_SEPARATION_OFFSET;
		WorkerUnit workerUnit = UnitSystem.Get().SpawnUnit(m_workerPrefab, workerSpawnPosition, true) as WorkerUnit;
		workerUnit.m_workerIndex = workerIndex;
		m_activeWorkers[workerIndex] = workerUnit;
		sUnit.SetAssignedWorker(workerUnit);
		workerUnit.m_structureAssignment = sUnit;
		workerUnit.m_job = job;
		UnitSystem.Get().PushUnitPositionToTransformWithInterpolation(workerUnit);
		switch (job)
		{
			case WorkerJob.ability:
				AnimationSystem.TriggerAnim(workerUnit.m_animator, AnimTriggers.peck);
				workerUnit.m_spriteRenderer.flipX = true;
				break;
			case WorkerJob.build:
				// Walls use the mallet animation; other builds use the hammer. Mount and
				// rolling-pin builds also flip the sprite.
				if (sUnit.m_id == UnitSystem.Get().m_wallUnit.m_id)
				{
					AnimationSystem.TriggerAnim(workerUnit.m_animator, AnimTriggers.mallet);
				}
				else
				{
					AnimationSystem.TriggerAnim(workerUnit.m_animator, AnimTriggers.hammer);
				}
				if (sUnit.m_placementMode == PlacementMode.onTowerMount || sUnit.m_placementMode == PlacementMode.rollingPin) workerUnit.m_spriteRenderer.flipX = true;
				break;
			case WorkerJob.chop:
				AnimationSystem.TriggerAnim(workerUnit.m_animator, AnimTriggers.sickle);
				break;
			case WorkerJob.harvest:
				AnimationSystem.TriggerAnim(workerUnit.m_animator, AnimTriggers.sickle);
		break;
			case WorkerJob.upgrade:
				AnimationSystem.TriggerAnim(workerUnit.m_animator, AnimTriggers.hammer);
				workerUnit.m_spriteRenderer.flipX = true;
				break;
		}
		return workerUnit;
	}

	public void CancelWork(StructureUnit sUnit)
	{
		UISystem ui = UISystem.Get();
		Level level = Level.Get();
		// The worker is read before any undo step, and removed last, after the job is reversed.
		WorkerUnit workerUnit = sUnit.m_workerAssigned;
		// Cancelling the cake resets the build panel. It also cancels the job of every other occupied
		// worker slot below the level's worker count.
		if (sUnit == UnitSystem.Get().m_cakeUnit)
		{
			ui.m_buildingPanel.SetCakeButtonVisible(true);
			ui.m_buildingPanel.SetBooksVisible(false);
			ui.m_readyDefendButton.ReadyButtonSetEnabled(false);
			for (int i = 0; i < level.m_workerCount; i++)
			{
				WorkerUnit workItem = m_activeWorkers[i];
				if (workItem && workItem.m_structureAssignment != sUnit) CancelWork(workItem.m_structureAssignment);
			}
		}
		Harvestable harvestableComp = sUnit.GetComponent<Harvestable>();
		Breakable breakableComp = sUnit.GetComponent<Breakable>();
		// Each branch reverses how the job was started: a harvest gives back its resource value,
		// and a chop gets its worker back.
		if (harvestableComp)
		{
			harvestableComp.TransitionToState(HarvestableStates.idle);
			sUnit.TransitionToState(StructureStates.active);
			SubtractResources(harvestableComp.m_resourceValue);
			if (GameSystem.GetPlatformType() == PlatformType.mobile)
			{
				UnitSelection.Get().SelectUnit(null);
			}
		}
		else if (breakableComp)
		{
			breakableComp.TransitionToState(BreakableStates.idle);
			sUnit.TransitionToState(StructureStates.active);
			ModifyWorkers(1);
			if (GameSystem.GetPlatformType() == PlatformType.mobile)
			{
				UnitSelection.Get().SelectUnit(null);
			}
		}
		else if (sUnit.m_state == StructureStates.underDeconstruction)
		{
			sUnit.TransitionToState(StructureStates.active);
			// Deconstruction is reversed by taking m_totalGoldInvestment back: an investment of 30
			// lowers gold by 30 and shows "-30". The worker is returned, the mount is re-linked,
			// and the structure is put back on the grid.
			ModifyGold(sUnit.m_totalGoldInvestment * -1);
			ModifyWorkers(1);
			if (sUnit.m_totalGoldInvestment > 0)
			{
				TextKicker.Create(UISystem.Get().m_flourTextKicker, "-" + sUnit.m_totalGoldInvestment.ToString(), sUnit.GetPosition(), Color.red);
			}
			if (sUnit.m_placementMode == PlacementMode.onTowerMount)
			{
				StructureUnit structureUnderUnitBeingDeconstructed = Grid.Get().GetTowerMountUnit(sUnit.m_gridPosition);
				if (structureUnderUnitBeingDeconstructed)
				{
					structureUnderUnitBeingDeconstructed.m_unitMountedOnThisStructure = sUnit;
				}
			}
			Grid.Get().AddGridOccupyingUnit(sUnit, true);
		}
		else if (sUnit.m_state == StructureStates.upgrading)
		{
            // An upgrade refunds its full cost and is removed from the structure.
            UpgradeData upgrade = sUnit.m_currentUpgrade;
            AddResources(upgrade.m_cost);
            sUnit.RemoveCurrentUpgrade();
        }
		else
		{
			// Any other state, such as under construction, refunds the whole build cost, workers
			// included. It also detaches a rolling pin from its mount and removes the structure.
			AddResources(sUnit.m_buildCost);
			if (sUnit.m_buildCost.gold > 0)
			{
				TextKicker.Create(UISystem.Get().m_flourTextKicker, "+" + sUnit.m_buildCost.gold.ToString(), sUnit.GetPosition());
			}
			if (sUnit.m_placementMode == PlacementMode.rollingPin)
			{
				sUnit.m_structureThisUnitIsAttachedTo.m_rollingPinsAttachedToThisStructure.Remove(sUnit);
			}
			AudioEngine.Play(sUnit.m_placementUndoSound);
			sUnit.Remove();
		}
		if (workerUnit) workerUnit.Remove();
	}

	/// <summary>
	/// At nightfall, each occupied slot's job is finished: harvestables die, breakables are done,
	/// deconstructions are removed, and all other structures become active.
	/// </summary>
	private void TransitionStructuresWithWorkerAssignedToNight()
	{
		for (int i = 0; i < C_MAX_WORKERS; i++)
		{
			WorkerUnit workItem = m_activeWorkers[i];
			if (workItem)
			{
				StructureUnit structureAssignment = workItem.m_structureAssignment;
				if (structureAssignment)
				{
					Harvestable harvestableComp = structureAssignment.GetComponent<Harvestable>();
					Breakable breakableComp = structureAssignment.GetComponent<Breakable>();
					if (harvestableComp)
					{
						harvestableComp.TransitionToState(HarvestableStates.dead);
					}
					else if (breakableComp)
					{
						breakableComp.TransitionToState(BreakableStates.done);
					}
					else if (structureAssignment.m_state == StructureStates.underDeconstruction)
					{
						structureAssignment.Remove();
					}
					else
					{
						structureAssignment.TransitionToState(StructureStates.active);
					}
				}
			}
		}
	}

	/// <summary>
	/// Removes every active worker unit and sets the worker tally back to the level's count.
	/// </summary>
	private void ResetWorkers()
	{
		List<WorkerUnit> allWorkers = UnitSystem.Get().m_activeWorkerUnits;
		for (int i = 0; i < allWorkers.Count; i++)
		{
			allWorkers[i].Remove();
		}
		SetWorkers(Level.Get().m_workerCount);
	}

	public void EndOfDayTransition()
	{
		if (m_placementMode != PlacementMode.none) PlacementCancel();
		// Records the unspent workers before ResetWorkers overwrites the tally. The jobs are
		// finished while their workers still exist.
		DataCollection.Get().resourceUsageData.unusedEggs += m_resources.workers;
		TransitionStructuresWithWorkerAssignedToNight();
		ResetWorkers();
	}

	public void TransitionToDay()
	{
		AbilTargetEnd();
		ResetWorkers();
	}

	public void SetResources(Resources resources)
	{
		m_resources = resources;
		UpdateUIFromResourceChange();
	}

	/// <summary>
	/// Every resource change goes through the UI refresh at the end.
	/// </summary>
	public void AddResources(Resources resources)
	{
		m_resources += resources;
		UpdateUIFromResourceChange();
	}

	public void SubtractResources(Resources resources)
	{
		m_resources -= resources;
		UpdateUIFromResourceChange();
	}

	/// <summary>
	/// The unlimited-resources debug setting makes every Has check true.
	/// </summary>
	public bool HasResources(Resources resources)
	{
		if (GameSystem.Get().m_debugSettings.m_unlimitedResources)
		{
			return true;
		}
		return m_resources >= resources;
	}
		/// <summary>
		/// Checks one field against the tally, with the same debug bypass as HasResources.
		/// </summary>
		public bool HasWorkers(int workers)
	{
		if (GameSystem.Get().m_debugSettings.m_unlimitedResources)
		{
			return true;
		}
		return m_resources.workers >= workers;
	}

	public bool HasGold(int gold)
	{
		if (GameSystem.Get().m_debugSettings.m_unlimitedResources)
		{
			return true;
		}
		return m_resources.gold >= gold;
	}

	public bool HasUpgradium(int upgradium)
	{
		if (GameSystem.Get().m_debugSettings.m_unlimitedResources)
		{
			return true;
		}
		return m_resources.upgradium >= upgradium;
	}

	public void SetWorkers(int amount)
	{
		m_resources.workers = amount;
		UpdateUIFromResourceChange();
	}

	public void SetGold(int amount)
	{
		m_resources.gold = amount;
		UpdateUIFromResourceChange();
	}

	public void SetUpgradium(int amount)
	{
		m_resources.upgradium = amount;
		UpdateUIFromResourceChange();
	}

	/// <summary>
	/// Adds through SetWorkers so the UI refreshes; nothing here clamps the result.
	/// </summary>
	public void ModifyWorkers(int amount)
	{
		SetWorkers(m_resources.workers + amount);
	}

	public void ModifyGold(int amount)
	{
		SetGold(m_resources.gold + amount);
	}

	public void ModifyUpgradium(int amount)
	{
		SetUpgradium(m_resources.upgradium + amount);
	}

	/// <summary>
	/// Refreshes the resource readout and the building buttons' enabled states, so affordability
	/// stays current after any change.
	/// </summary>
	private void UpdateUIFromResourceChange()
	{
		UISystem.Get().m_resourcesPanel.UpdateResourcesUI();
		UISystem.Get().m_buildingPanel.UpdateButtonEnabledStates();
	}
}
