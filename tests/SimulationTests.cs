/*
 * Builds a small game world by hand and checks the rules the simulation rests on: grid cells,
 * occupancy, pathing costs, sell, cancel and upgrade flows, target filters, angle and circle math,
 * volume conversion, encryption and save state lookup. World clears the engine and instantiates
 * prefabs of the game's singleton systems, setting only the fields those systems read. It then
 * generates a 10x6 grid and sets the player's workers, gold and one upgradium. Structure and Spawn
 * place structure units through UnitSystem at the world position the grid gives for their
 * footprint. Enemy starts an enemy on a straight route of a chosen length. Every fact that needs
 * the world calls World first, because Engine.Reset discards the previous test's objects.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using ProtoClasses;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The grid, pathing, structure work, targeting and geometry rules the simulation rests on.
public class SimulationTests
{
	// A prefab of one component, its inspector values set before any copy wakes.
	static T Prefab<T>(Action<T> set = null) where T : Component
	{
		T c = null;
		// c is assigned inside the callback, after AddComponent and before set runs, so set always
		// sees the new component; the method returns whatever the callback stored.
		Engine.BuildPrefab(typeof(T).Name, g => { c = g.AddComponent<T>(); set?.Invoke(c); });
		return c;
	}

	static StructureUnit Structure(string id, GridCoords footprint, bool blocks, PlacementMode mode, Action<StructureUnit> set = null)
	{
		// Every test structure is made selectable, and set runs last, so it can add components or
		// costs and can override any of the five fields.
		return Prefab<StructureUnit>(s =>
		{
			s.m_id = id;
			s.m_footprint = footprint;
			s.m_blocksPathing = blocks;
			s.m_placementMode = mode;
			s.m_selectable = true;
			set?.Invoke(s);
		});
	}

	// The systems of the master and level scenes on a 10x6 grid, with gold, eggs and worker slots.
	static Grid World(int gold = 0, int workers = 6)
	{
		// Reset has to come first: every Get() below must find only the singletons made by this
		// call.
		Engine.Reset();
		Object.Instantiate(Prefab<GameSystem>(g => { g.m_levelList = new List<LevelData>(); g.m_debugSettings = new DebugSettings(); }));
		// The wall prefab is built here because UnitSystem is handed it as its wall unit on the
		// UnitSystem line further down.
		StructureUnit wall = Structure("wall", new GridCoords(1, 1), true, PlacementMode.grid);
		Object.Instantiate(Prefab<UISystem>(u =>
		{
			u.m_tooltipPrefab = Prefab<UITooltip>().gameObject;
			u.m_tooltipCanvas = new GameObject("Canvas").AddComponent<Canvas>();
			u.m_cursorDataList = new List<CursorData>();
			u.m_canvases = new List<Canvas>();
			u.m_screenFader = new GameObject("Fader").AddComponent<UIImage>();
			// Text kickers are off, but a flour kicker with a label and text component is still
			// supplied.
			u.m_textKickersEnabled = false;
			// Chained assignment: the new UILabel becomes the kicker's amount label, and its text
			// component is a UI Text on the same object.
			u.m_flourTextKicker = Prefab<TextKicker>(k => (k.m_amountLabel = k.gameObject.AddComponent<UILabel>()).m_textComponent = k.gameObject.AddComponent<UnityEngine.UI.Text>());
			u.m_resourcesPanel = new GameObject("Resources").AddComponent<ResourcesPanel>();
			u.m_buildingPanel = new GameObject("Building").AddComponent<BuildingPanel>();
			u.m_buildingPanel.m_cakeButton = new GameObject("Cake").AddComponent<BuildingButton>();
			u.m_buildingPanel.m_buildingButtons = new List<BuildingButton>();
			u.m_radialMenuPrefab = Prefab<RadialMenu>().gameObject;
		}));
		Object.Instantiate(Prefab<Grid>(g => g.m_gridVisual = new GameObject("GridVisual")));
		Object.Instantiate(Prefab<UnitSystem>(u => u.m_wallUnit = wall));
		Object.Instantiate(Prefab<UnitSelection>());
		WorkerUnit worker = Prefab<WorkerUnit>(w => w.m_spriteRenderer = w.gameObject.AddComponent<SpriteRenderer>());
		Object.Instantiate(Prefab<Player>(p => p.m_workerPrefab = worker));
		Object.Instantiate(Prefab<Level>(l => { l.m_goldPerDay = new List<int> { gold }; l.m_workerCount = workers; }));
		// Creates the radial menu that SelectUnit opens in the sale test, which checks
		// RadialMenu.Get().m_structure.
		RadialMenu.Create();
		DataCollection.Reset(1);
		// A 10x6 grid has valid cells x 0..9 and y 0..5, which the edge tests below depend on.
		Grid.Get().GenerateGrid(new GridCoords(10, 6));
		// The field order is workers, gold, upgradium, as the upgrade test reads it back, so the
		// player starts with one upgradium.
		Player.Get().SetResources(new Resources(workers, gold, 1));
		return Grid.Get();
	}

	static StructureUnit Spawn(StructureUnit prefab, GridCoords origin, bool recalculatePaths = true)
	{
		// The world position depends on the footprint; for example, a 2x2 structure at origin
		// (3,2) lands at (4,3), the corner shared by its four cells.
		FVector2 at = Grid.Get().WorldPositionForStructure(origin, prefab.m_footprint);
		return (StructureUnit)UnitSystem.Get().SpawnUnit(prefab, at, recalculatePaths);
	}

	// An enemy sent from a spawn point whose ground and flyer routes run straight for pathLength cells.
	static EnemyUnit Enemy(int hp, PathingType type, int pathLength)
	{
		SpawnPoint spawn = Object.Instantiate(Prefab<SpawnPoint>(p =>
		{
			p.gameObject.AddComponent<RectTransform>();
			p.m_spawnPointUI = p.gameObject.AddComponent<SpawnPointUI>();
		}));
		// Initialize runs before the waypoint writes, which index m_pathWaypoints by pathing type.
		spawn.Initialize();
		// Every enemy spawns at the origin, so a shorter route leaves less distance to go; that is
		// why the length-2 enemy counts as farthest advanced in the targeting test.
		List<GridCoords> route = new List<GridCoords> { new GridCoords(0, 1), new GridCoords(pathLength, 1) };
		spawn.m_pathWaypoints[PathingType.ground] = route;
		spawn.m_pathWaypoints[PathingType.flyer] = route;
		EnemyUnit enemy = (EnemyUnit)UnitSystem.Get().SpawnUnit(Prefab<EnemyUnit>(e => { e.m_maxHP = hp; e.m_pathingType = type; e.m_deathTime = 1; }), new FVector2());
		enemy.SetPath(spawn, new FVector2());
		return enemy;
	}

	[Fact]
	public void WorldAndCellConversionsSplitAtCellEdges()
	{
		Grid grid = World();
		// 2.999 is still in cell 2, so the conversion drops the fraction.
		Assert.Equal(new GridCoords(2, 0), grid.GetGridCoordsFromWorldPosition(new FVector2(new FixedPoint(2999, 1000), 0)));
		// An exact integer coordinate belongs to the cell starting there, because lower edges are
		// inclusive.
		Assert.Equal(new GridCoords(3, 5), grid.GetGridCoordsFromWorldPosition(new FVector2(3, 5)));
		// -0.01 goes down to -1 rather than toward zero, so a point just left of the grid is off
		// it.
		GridCoords below = grid.GetGridCoordsFromWorldPosition(new FVector2(new FixedPoint(-1, 100), 0));
		Assert.Equal(new GridCoords(-1, 0), below);
		Assert.False(grid.GridCoordsValid(below));
		// x = 10 is one past the last column of the 10-wide grid.
		Assert.False(grid.GridCoordsValid(new GridCoords(10, 5)));
		Assert.True(grid.GridCoordsValid(new GridCoords(9, 5)));
		// The center of cell (3,2) is (3.5, 2.5), written as the fractions 7/2 and 5/2.
		Assert.Equal(new FVector2(new FixedPoint(7, 2), new FixedPoint(5, 2)), grid.WorldPositionForCenterOfGridBox(new GridCoords(3, 2)));
		GridCoords two = new GridCoords(2, 2);
		Assert.Equal(new FVector2(4, 3), grid.WorldPositionForStructure(new GridCoords(3, 2), two));
		// A 2x2 footprint snaps its center to the nearest cell corner, a 1x1 one to the cell center.
		Assert.Equal(new GridCoords(3, 2), grid.CalculateOriginGridCoords(new Vector3(4.49f, 3.49f, 0), two));
		// At (4.5, 3.5) the center rounds up to the corner (5,4), so the origin becomes (4,3).
		Assert.Equal(new GridCoords(4, 3), grid.CalculateOriginGridCoords(new Vector3(4.5f, 3.5f, 0), two));
		// A 1x1 footprint uses the cell containing the point: (4.99, 3.01) is in cell (4,3).
		Assert.Equal(new GridCoords(4, 3), grid.CalculateOriginGridCoords(new Vector3(4.99f, 3.01f, 0), new GridCoords(1, 1)));
	}

	[Fact]
	public void StructuresOccupyTheirFootprintAndBlockOnlyGroundPathing()
	{
		Grid grid = World();
		// The 2x2 wall at (3,2) covers cells x 3..4 and y 2..3.
		StructureUnit wall = Spawn(Structure("wall", new GridCoords(2, 2), true, PlacementMode.grid), new GridCoords(3, 2));
		// The tower sits on (4,3), one of the wall's cells, and does not block pathing itself.
		StructureUnit tower = Spawn(Structure("tower", new GridCoords(1, 1), false, PlacementMode.onTowerMount), new GridCoords(4, 3));
		Spawn(Structure("bush", new GridCoords(1, 1), true, PlacementMode.grid, s => s.gameObject.AddComponent<Harvestable>()), new GridCoords(0, 0));
		Assert.Equal(new GridCoords(3, 2), wall.m_gridPosition);
		Assert.True(grid.HasOccupyingUnit(new GridCoords(4, 3)));
		Assert.False(grid.HasOccupyingUnit(new GridCoords(5, 3)));
		// Both units share the cell, listed in spawn order.
		Assert.Equal(new[] { wall, tower }, grid.GetGridOccupyingUnits(new GridCoords(4, 3)));
		Assert.False(grid.GroundPathingAllowed(new GridCoords(3, 3)));
		Assert.True(grid.GroundPathingAllowed(new GridCoords(2, 3)));
		// Cells off the grid never allow ground pathing.
		Assert.False(grid.GroundPathingAllowed(new GridCoords(10, 0)));
		// The wall under the tower is its mount and knows what stands on it; a harvestable is no mount.
		Assert.Same(wall, grid.GetTowerMountUnit(new GridCoords(4, 3)));
		Assert.False(grid.GroundPathingAllowed(new GridCoords(0, 0)));
		Assert.Null(grid.GetTowerMountUnit(new GridCoords(0, 0)));
		Assert.Same(tower, wall.m_unitMountedOnThisStructure);

		// Re-adding moves the structure; a footprint hanging over the edge keeps its cells on the grid.
		wall.m_gridPosition = new GridCoords(9, 5);
		// Re-adding vacates the old four cells; at (9,5) only that one cell is on the grid, so
		// only it is covered.
		grid.AddGridOccupyingUnit(wall);
		Assert.Equal(new[] { tower }, grid.GetGridOccupyingUnits(new GridCoords(4, 3)));
		Assert.True(grid.GroundPathingAllowed(new GridCoords(3, 2)));
		Assert.False(grid.GroundPathingAllowed(new GridCoords(9, 5)));
		// Clearing removes the wall from its cells, so both occupancy and pathing report the cell
		// free again.
		grid.ClearGridOccupyingUnit(wall);
		Assert.True(grid.GroundPathingAllowed(new GridCoords(9, 5)));
		Assert.False(grid.HasOccupyingUnit(new GridCoords(9, 5)));
	}

	[Fact]
	public void PathToTheCakeIsLostWhenWallsCloseTheGapAndFoundWhenOneIsCleared()
	{
		Grid grid = World();
		// The 2x2 cake at (8,2) covers x 8..9 and y 2..3, so any of those cells ends the path.
		GridCoords spawn = new GridCoords(0, 2), cake = new GridCoords(8, 2), cakeSize = new GridCoords(2, 2);
		Pathing open = new Pathing(spawn, cake, cakeSize);
		Assert.True(open.m_pathFound);
		Assert.Equal(spawn, open.m_path[0]);
		Assert.Equal(cake, open.m_path[open.m_path.Count - 1]);
		// Each step costs one: eight steps along row 2 from x 0 to x 8.
		Assert.Equal(8, open.m_pathCost);
		// A straight path reduces to its two end waypoints.
		Assert.Equal(new[] { spawn, cake }, Util.GeneratePathWaypoints(open));

		StructureUnit wallPrefab = Structure("wall", new GridCoords(1, 1), true, PlacementMode.grid);
		List<StructureUnit> walls = new List<StructureUnit>();
		// A wall in every row of column 4 cuts the grid in two for ground units.
		for (int y = 0; y < 6; y++)
		{
			walls.Add(Spawn(wallPrefab, new GridCoords(4, y)));
		}
		Assert.False(new Pathing(spawn, cake, cakeSize).m_pathFound);
		// Flyers ignore walls and still find a way.
		Assert.True(new Pathing(spawn, cake, cakeSize, PathingType.flyer).m_pathFound);
		Pathing hop = new Pathing(spawn, cake, cakeSize, PathingType.grasshopper);
		Assert.True(hop.m_pathFound);
		// Grasshoppers cross the wall line, at a cost of 12 rather than the open 8.
		Assert.Equal(6 + 6, hop.m_pathCost);

		// Removing the top wall opens only (4,5).
		grid.ClearGridOccupyingUnit(walls[5]);
		Pathing reopened = new Pathing(spawn, cake, cakeSize);
		Assert.True(reopened.m_pathFound);
		Assert.Contains(new GridCoords(4, 5), reopened.m_path);
		// Eight steps east, three up from row 2 to row 5 to pass the gap, and two back down to row
		// 3, the cake's top row.
		Assert.Equal(8 + 3 + 2, reopened.m_pathCost);
		// With unit step costs, the cost equals the number of moves, which is one less than the
		// number of cells.
		Assert.Equal(reopened.m_path.Count - 1, reopened.m_pathCost);

		// A start already on the destination is a path of that one cell.
		Pathing there = new Pathing(cake + new GridCoords(1, 1), cake, cakeSize);
		Assert.True(there.m_pathFound);
		Assert.Equal(new[] { cake + new GridCoords(1, 1) }, there.m_path);
		Assert.Equal(0, there.m_pathCost);
		// A search that expands every cell of a large grid and finds no way still ends.
		grid.GenerateGrid(new GridCoords(150, 150));
		Assert.False(new Pathing(spawn, new GridCoords(-5, -5), cakeSize).m_pathFound);
	}

	[Fact]
	public void SaleRefundsTheInvestmentAndCancelUndoesItUnlessTheGoldIsSpent()
	{
		// Spawning does not charge the build cost, so gold stays at 100 until the sale refunds.
		Grid grid = World(gold: 100, workers: 2);
		StructureUnit wall = Spawn(Structure("wall", new GridCoords(1, 1), true, PlacementMode.grid, s =>
		{
			// The build cost is one worker and 20 gold.
			s.m_buildCost = new Resources(1, 20);
			s.gameObject.AddComponent<CommandSell>();
			s.gameObject.AddComponent<CommandCancel>();
		}), new GridCoords(2, 2));
		GridCoords cell = wall.m_gridPosition;
		Player player = Player.Get();
		// Selecting the structure opens the radial menu on it, which the commands below act
		// through.
		UnitSelection.Get().SelectUnit(wall);
		Assert.Same(wall, RadialMenu.Get().m_structure);
		CommandSell sell = wall.GetComponent<CommandSell>();
		CommandCancel cancel = wall.GetComponent<CommandCancel>();
		Assert.True(sell.IsVisible() && sell.IsEnabled());
		// Cancel is hidden while no sale or upgrade is pending.
		Assert.False(cancel.IsVisible());

		// The sale refunds the full 20 gold at once, takes a worker for the deconstruction and
		// frees the cell for ground pathing before nightfall.
		sell.Execute();
		Assert.Equal(120, player.m_resources.gold);
		Assert.Equal(1, player.m_resources.workers);
		Assert.Equal(StructureStates.underDeconstruction, wall.m_state);
		Assert.NotNull(wall.m_workerAssigned);
		Assert.True(grid.GroundPathingAllowed(cell));
		Assert.False(sell.IsVisible());
		Assert.True(cancel.IsVisible() && cancel.IsEnabled());
		// 120 - 101 leaves 19 gold, less than the 20 a cancel would take back, so cancel is
		// disabled.
		player.ModifyGold(-101);
		Assert.False(cancel.IsEnabled());
		player.ModifyGold(101);

		// Cancel takes the 20 gold back, returns the worker and blocks the cell again.
		cancel.Execute();
		Assert.Equal(100, player.m_resources.gold);
		Assert.Equal(2, player.m_resources.workers);
		Assert.Equal(StructureStates.active, wall.m_state);
		Assert.Null(wall.m_workerAssigned);
		Assert.False(grid.GroundPathingAllowed(cell));

		// A sale left standing completes at nightfall: the structure goes and the eggs are reset.
		sell.Execute();
		// Nightfall finishes the sale: the wall dies, the gold stays at 120 and the assigned
		// worker comes back, so workers return to 2.
		player.EndOfDayTransition();
		Assert.False(wall.m_isAlive);
		Assert.Equal(120, player.m_resources.gold);
		Assert.Equal(2, player.m_resources.workers);
	}

	[Fact]
	public void UpgradeTakesItsCostCancelRefundsItAndNightfallKeepsIt()
	{
		World(gold: 50, workers: 2);
		StructureUnit tower = Spawn(Structure("tower", new GridCoords(1, 1), false, PlacementMode.onTowerMount, s =>
		{
			// The build cost is never charged here, yet it counts toward the investment: 40 + 30 =
			// 70 after the upgrade.
			s.m_buildCost = new Resources(1, 40);
			UpgradeData data = s.gameObject.AddComponent<UpgradeData>();
			data.m_cost = new Resources(1, 30, 1);
			s.gameObject.AddComponent<UpgradeCommand>().m_upgrade = data;
			s.gameObject.AddComponent<CommandSell>();
			s.gameObject.AddComponent<CommandCancel>();
		}), new GridCoords(5, 1));
		Player player = Player.Get();
		UnitSelection.Get().SelectUnit(tower);
		UpgradeCommand upgrade = tower.GetComponent<UpgradeCommand>();
		CommandCancel cancel = tower.GetComponent<CommandCancel>();
		Assert.True(upgrade.IsVisible() && upgrade.IsEnabled());

		// The upgrade cost comes off each resource: workers 2 to 1, gold 50 to 20, upgradium 1 to
		// 0.
		upgrade.Execute();
		Assert.Equal(new[] { 1, 20, 0 }, new[] { player.m_resources.workers, player.m_resources.gold, player.m_resources.upgradium });
		Assert.Equal(StructureStates.upgrading, tower.m_state);
		Assert.Equal(70, tower.m_totalGoldInvestment);
		// While upgrading, neither the upgrade nor the sell command is shown, and the upgrade is
		// also disabled.
		Assert.False(upgrade.IsVisible());
		Assert.False(tower.GetComponent<CommandSell>().IsVisible());
		Assert.False(upgrade.IsEnabled());

		Assert.True(cancel.IsVisible() && cancel.IsEnabled());
		// Cancel refunds all three resources, drops the pending upgrade and takes the investment
		// back to 40.
		cancel.Execute();
		Assert.Equal(new[] { 2, 50, 1 }, new[] { player.m_resources.workers, player.m_resources.gold, player.m_resources.upgradium });
		Assert.Equal(StructureStates.active, tower.m_state);
		Assert.Empty(tower.m_upgrades);
		Assert.Equal(40, tower.m_totalGoldInvestment);

		upgrade.Execute();
		// Nightfall completes the upgrade: the tower is active again, keeps the 70 investment, and
		// offers neither this upgrade nor cancel.
		player.EndOfDayTransition();
		Assert.Equal(StructureStates.active, tower.m_state);
		Assert.Null(tower.m_currentUpgrade);
		Assert.Equal(70, tower.m_totalGoldInvestment);
		Assert.False(upgrade.IsVisible());
		Assert.False(cancel.IsVisible());
	}

	[Fact]
	public void TargetFiltersPickTheRightEnemiesAndTowers()
	{
		World();
		// Enemy a has 5 HP, walks, route 5; b has 9 HP, walks, route 2; c has 9 HP, flies, route
		// 5.
		EnemyUnit a = Enemy(5, PathingType.ground, 5);
		EnemyUnit b = Enemy(9, PathingType.ground, 2);
		EnemyUnit c = Enemy(9, PathingType.flyer, 5);
		List<EnemyUnit> all = new List<EnemyUnit> { a, b, c };

		Assert.Same(b, TargetFilters.TargetFarthestAdvanced(all));
		// a and c tie on route length and keep their input order after b.
		Assert.Equal(new[] { b, a, c }, TargetFilters.SortByFarthestAdvanced(all));
		// Every enemy tied at the highest HP, 9, is returned, not just the first.
		Assert.Equal(new[] { b, c }, TargetFilters.TargetHighestHP(all));
		// The two flags select ground and flying targets, so (true, false) keeps the walkers and
		// (false, true) the flyer.
		Assert.Equal(new[] { a, b }, TargetFilters.CanHit(all, true, false));
		Assert.Equal(new[] { c }, TargetFilters.CanHit(all, false, true));
		// With no enemy carrying cake, the preference leaves the list unchanged; once a carries a
		// chunk, only a remains.
		Assert.Equal(all, TargetFilters.PreferCreepsWithCake(all));
		a.m_cakeChunks.Add(new GameObject("Chunk").AddComponent<CakeChunkUnit>());
		Assert.Equal(new[] { a }, TargetFilters.PreferCreepsWithCake(all));

		Buff shield = Prefab<Buff>(s => { s.m_id = "shield"; s.m_invulnerable = true; });
		Buff.CreateBuff(shield, b, b);
		Assert.Equal(new[] { a, c }, TargetFilters.NotInvulnerable(all));
		// For a buff id, the enemies that lack it are preferred; once every enemy has it, all of
		// them are returned.
		Assert.Equal(new[] { a, c }, TargetFilters.TargetMaximizeBuffs(all, "shield"));
		Buff.CreateBuff(shield, a, a);
		Buff.CreateBuff(shield, c, c);
		Assert.Equal(all, TargetFilters.TargetMaximizeBuffs(all, "shield"));
		// A removed enemy fails the liveness filter.
		a.Remove();
		Assert.Equal(new[] { b, c }, TargetFilters.AreAlive(all));
		// An empty list gives null, not an exception.
		Assert.Null(TargetFilters.TargetFarthestAdvanced(new List<EnemyUnit>()));

		// Only living towers count; walls without a Tower are passed over however close.
		StructureUnit towerPrefab = Structure("tower", new GridCoords(1, 1), false, PlacementMode.free, s =>
		{
			Tower t = s.gameObject.AddComponent<Tower>();
			t.m_structureUnit = s;
			t.m_rotationEnabled = false;
			t.m_projectileProps = new ProjectileProps();
			t.m_splitProjectileProps = new ProjectileProps();
			t.m_rangeIndicatorPrefab = Prefab<RangeIndicator>().gameObject;
		});
		// Paths are not recalculated for these spawns, since no route matters for tower distance.
		StructureUnit t1 = Spawn(towerPrefab, new GridCoords(2, 2), false);
		StructureUnit t2 = Spawn(towerPrefab, new GridCoords(6, 2), false);
		StructureUnit wall = Spawn(Structure("wall", new GridCoords(1, 1), true, PlacementMode.grid), new GridCoords(3, 2), false);
		List<StructureUnit> structures = new List<StructureUnit> { wall, t2, t1 };
		// The point (3.5, 2.5) is the wall's own cell center: t1's center is 1 away and t2's is 3
		// away, while the wall at 0 is skipped.
		FVector2 point = new FVector2(new FixedPoint(7, 2), new FixedPoint(5, 2));
		Assert.Same(t1, TargetFilters.ClosestTowerToPoint(structures, point));
		// A range of exactly 1 still includes t1, so the range limit is inclusive.
		Assert.Same(t1, TargetFilters.ClosestTowerToPoint(structures, point, 1));
		// At 0.99, t1 falls out of range and nothing else is closer.
		Assert.Null(TargetFilters.ClosestTowerToPoint(structures, point, new FixedPoint(99, 100)));
		t1.Remove();
		// With t1 removed, the search moves on to t2 even though t1 stays in the list.
		Assert.Same(t2, TargetFilters.ClosestTowerToPoint(structures, point));
	}

	[Fact]
	public void AnglesAndCardinalDirectionsFollowTheCounterclockwiseConvention()
	{
		// Angles are in degrees, counterclockwise from +x; straight up is 90.
		Assert.Equal(90f, (float)Util.AngleBetweenPoints(new FVector2(1, 1), new FVector2(1, 3)), 1);
		Assert.Equal(180f, (float)Util.AngleBetweenPoints(new FVector2(), new FVector2(-2, 0)), 1);
		// Angles below the x-axis come out negative, so (-1,-1) gives -135 rather than 225.
		Assert.Equal(-135f, (float)Util.AngleBetweenPoints(new FVector2(), new FVector2(-1, -1)), 1);
		// Moving 90 degrees at radius 2 from (1,1) reaches (1,3).
		FVector2 p = Util.PointOnCircle(new FVector2(1, 1), 90, 2);
		Assert.Equal(1f, (float)p.x, 1);
		Assert.Equal(3f, (float)p.y, 1);
		// NormalizeAngle maps into [0, 360): -90 gives 270, 720 gives 0, and -1 gives 359.
		Assert.Equal(270f, (float)Util.NormalizeAngle(-90));
		Assert.Equal(0f, (float)Util.NormalizeAngle(720));
		Assert.Equal(359f, (float)Util.NormalizeAngle(-1));
		// Just under 45 degrees still rounds to right, but exactly 45 goes to up, 135 to left and
		// 315 to right, so a tie goes to the next direction counterclockwise.
		Assert.Equal(FVector2.right, Util.ClosestCardinalDirectionFromAngle(new FixedPoint(4499, 100)));
		Assert.Equal(FVector2.up, Util.ClosestCardinalDirectionFromAngle(45));
		Assert.Equal(FVector2.left, Util.ClosestCardinalDirectionFromAngle(135));
		Assert.Equal(FVector2.down, Util.ClosestCardinalDirectionFromAngle(-100));
		Assert.Equal(FVector2.right, Util.ClosestCardinalDirectionFromAngle(315));
	}

	[Fact]
	public void CircleTestsCountTouchingAndCatchCrossingsBetweenSteps()
	{
		FVector2 boxMin = new FVector2(0, 0), boxMax = new FVector2(2, 1);
		// The circle at x 3 with radius 1 just touches the box's right edge at x 2, and touching
		// counts as a hit.
		Assert.True(Util.CircleIntersectsWithAABB(new FVector2(3, new FixedPoint(1, 2)), 1, boxMin, boxMax));
		Assert.False(Util.CircleIntersectsWithAABB(new FVector2(new FixedPoint(31, 10), new FixedPoint(1, 2)), 1, boxMin, boxMax));
		// A small circle wholly inside the box counts too, with no edge crossing needed.
		Assert.True(Util.CircleIntersectsWithAABB(new FVector2(1, new FixedPoint(1, 2)), new FixedPoint(1, 10), boxMin, boxMax));

		// A diamond given with its corners out of order: center inside, then just short of and just over an edge.
		FVector2 top = new FVector2(0, 1), bottom = new FVector2(0, -1), right = new FVector2(1, 0), left = new FVector2(-1, 0);
		Assert.True(Util.CircleIntersectsWithArbitraryBox(new FVector2(new FixedPoint(2, 10), new FixedPoint(1, 10)), new FixedPoint(5, 100), top, bottom, right, left));
		// From (1,1) the distance to the edge x + y = 1 is 1/sqrt(2), about 0.707, so radius 0.70
		// misses and 0.72 hits.
		Assert.False(Util.CircleIntersectsWithArbitraryBox(new FVector2(1, 1), new FixedPoint(70, 100), top, bottom, right, left));
		Assert.True(Util.CircleIntersectsWithArbitraryBox(new FVector2(1, 1), new FixedPoint(72, 100), top, bottom, right, left));

		FixedPoint r = new FixedPoint(1, 2);
		// Both circles have radius 0.5; halfway through the step both are at (2,0), so the sweep
		// reports a hit that neither end position shows.
		Assert.True(Util.CircleCircleSweepTest(r, new FVector2(0, 0), new FVector2(4, 0), r, new FVector2(2, -2), new FVector2(2, 2)));
		// Parallel paths 2 apart never come within the combined radius of 1.
		Assert.False(Util.CircleCircleSweepTest(r, new FVector2(0, 0), new FVector2(4, 0), r, new FVector2(0, 2), new FVector2(4, 2)));
		// The second circle moves away from the first's path the whole time.
		Assert.False(Util.CircleCircleSweepTest(r, new FVector2(0, 0), new FVector2(4, 0), r, new FVector2(2, -2), new FVector2(2, -4)));
		// Two stationary circles whose centers are 1 apart exactly touch, and that counts.
		Assert.True(Util.CircleCircleSweepTest(r, new FVector2(0, 0), new FVector2(0, 0), r, new FVector2(1, 0), new FVector2(1, 0)));
	}

	[Fact]
	public void VolumesEncryptionAndSaveStateLookup()
	{
		// The result is 20 * log10(percent) with a floor of -80: 0.00001 would give -100 and is
		// clamped, 1 gives 0, and 0.5 gives about -6.02.
		Assert.Equal(-80f, Util.PercentToDB(0));
		Assert.Equal(-80f, Util.PercentToDB(0.00001f));
		Assert.Equal(0f, Util.PercentToDB(1));
		Assert.Equal(-6.02f, Util.PercentToDB(0.5f), 2);

		// Thirty-two ASCII bytes make a 256-bit AES key, passed to Encrypt as base64.
		string key = Convert.ToBase64String(Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef"));
		string cipher = Util.Encrypt("score=1234", key, out string iv);
		// Reusing the IV reproduces the ciphertext exactly, so the only randomness is the IV.
		Assert.Equal(cipher, Util.EncryptWithExistingIV("score=1234", key, iv));
		Util.Encrypt("score=1234", key, out string otherIV);
		Assert.NotEqual(iv, otherIV);
		// Decrypting with the standard AES CBC call and its default PKCS7 padding recovers the
		// UTF-8 text.
		using (Aes aes = Aes.Create())
		{
			aes.Key = Convert.FromBase64String(key);
			byte[] data = Convert.FromBase64String(cipher);
			Assert.Equal("score=1234", Encoding.UTF8.GetString(aes.DecryptCbc(data, Convert.FromBase64String(iv))));
		}

		SaveGameProto save = new SaveGameProto();
		save.m_gameStates.Add(new GameStateProto { m_currentDay = 1, m_isDay = true });
		save.m_gameStates.Add(new GameStateProto { m_currentDay = 1, m_isDay = false });
		save.m_gameStates.Add(new GameStateProto { m_currentDay = 2, m_isDay = true });
		// The states are day 1 day, day 1 night and day 2 day; the flag defaults to day, so day 2
		// is index 2 and the night of day 1 is index 1.
		Assert.Equal(2, Util.StateIndexForSpecificState(save, 2));
		Assert.Equal(1, Util.StateIndexForSpecificState(save, 1, false));
		// No night state exists for day 2, so the lookup returns -1.
		Assert.Equal(-1, Util.StateIndexForSpecificState(save, 2, false));
	}
}
