// The play levels' scenes, one builder each (scene name = level id): the camera, and the Level with its Tiled map root (map bounds,
// terrain objects, preplaced units and spawn points as Tiled objects), doodad roots, flour per day (its length = the days), the
// structures on offer (their almanac pages unlocked), the spawn XML (Resources/SpawnData/<id>), the shared endless XML and the
// level script. Maps are 12x8 cells; spawn points stand just off the left edge, the cake goes middle-right (cells 8-9, 3-4).
using System.Collections.Generic;
using System.Linq;
using Tiled2Unity;
using UnityEngine;

/// <summary>
/// Builds each level's scene entirely in code and registers the builders by level id.
/// </summary>
public static class LevelScenes
{
	/// <summary>
	/// Built once in Register and shared by every level.
	/// </summary>
	static SpawnPoint s_spawnPoint;
	static TerrainObject s_boulder, s_pond;
	/// <summary>
	/// Make sets these to the current map's groups. Terrain, Spawn and Unit add to whatever Make
	/// created last, so each builder calls them after Make.
	/// </summary>
	static Transform s_terrain, s_units, s_spawns;

	/// <summary>
	/// The creep almanac pages must already be registered, because five levels get their new
	/// creep's page here.
	/// </summary>
	internal static void Register()
	{
		s_spawnPoint = SpawnPointPrefab();
		s_boulder = Terrain("Boulder", true);
		s_pond = Terrain("Pond", false);
		foreach ((LevelData level, string creep) in new[] { (Levels.Level04, "Spider"), (Levels.Level05Demo, "Grasshopper"), (Levels.Level06, "BroAnt"),
			(Levels.Level07, "Caterpillar"), (Levels.Level08, "QueenAnt") })
		{
			level.m_newCreep = Load<CreepAlmanacData>("Almanac/Creeps/" + creep);
		}
		Engine.Scenes[Levels.Tutorial02.m_id] = Tutorial02;
		Engine.Scenes[Levels.Level01.m_id] = Level01;
		Engine.Scenes[Levels.Level04.m_id] = Level04;
		Engine.Scenes[Levels.Level05Demo.m_id] = Level05Demo;
		Engine.Scenes[Levels.Level06.m_id] = Level06;
		Engine.Scenes[Levels.Level07.m_id] = Level07;
		Engine.Scenes[Levels.Level08.m_id] = Level08;
		Engine.Scenes[Levels.BalanceTest.m_id] = BalanceTest;
	}

	static void Tutorial02()
	{
		// Four workers and two days, of 30 then 20. Walls and the strawberry shooter are offered.
		Level level = Make(Levels.Tutorial02.m_id, 4, new[] { 30, 20 }, "Wall", "StrawberryShooter");
		level.m_tutorialLevel = true;
		level.m_placeCakeHint = false;
		// Spawn point 0 stands at x −1, one cell left of the map, on row 4.
		Spawn(0, -1, 4);
		// The preplaced shooter at (5, 5) is the same cell the script gets as
		// m_strawberryTowerPosition.
		Unit("StrawberryShooter", 5, 5);
		Terrain(s_pond, 3, 1);
		Terrain(s_boulder, 6, 6);
		Tutorial02 t = Script<Tutorial02>(level);
		t.m_strawberryTowerPrefab = Load<StructureUnit>("Prefabs/Units/StrawberryShooter");
		t.m_strawberryTowerPosition = new GridCoords(5, 5);
		t.m_wallPosition1 = new GridCoords(6, 4);
		// Hints stand at world points. The cake hint is at (9, 4), and the wall hint is at the
		// centre of cell (6, 4), the same cell as m_wallPosition1.
		t.m_cakePlacementSprite = Marker(level, "CakePlacementHint", 9, 4);
		t.m_wallPlacementSprite = Marker(level, "WallPlacementHint", 6.5f, 4.5f);
		t.m_strawberryHoverHintSprite = Marker(level, "StrawberryHoverHint", 5.5f, 5.5f);
		t.m_strawberryArrow = Marker(level, "StrawberryArrow", 5.5f, 6.5f);
		t.m_spawnArrow = Marker(level, "SpawnArrow", 0, 5.5f);
		t.m_pathArrows = Marker(level, "PathArrows", 4, 4.5f);
		// x = 1, 4, 7 puts three arrows at 1.5, 4.5 and 7.5 along the middle of row 4. Each is
		// active but stays unseen until its hidden PathArrows parent is shown.
		for (int x = 1; x < 8; x += 3)
		{
			Marker(t.m_pathArrows.transform, "PathArrow", x + 0.5f, 4.5f).SetActive(true);
		}
	}

	static void Level01()
	{
		// Four days of flour: 25, 10, 10 and 15.
		Level level = Make(Levels.Level01.m_id, 4, new[] { 25, 10, 10, 15 }, "Wall", "StrawberryShooter");
		Spawn(0, -1, 4);
		Unit("Wheat", 4, 1);
		Unit("Wheat", 5, 1);
		Unit("Wheat", 4, 6);
		Terrain(s_pond, 2, 6);
		Terrain(s_boulder, 6, 2);
		Script<Level01>(level).m_wheatArrow = Marker(level, "WheatArrow", 4.5f, 2.5f);
	}

	static void Level04()
	{
		// Two spawn points, indices 0 and 1, on rows 1 and 6; the two boulders stack at (4, 3) and
		// (4, 4).
		Level level = Make(Levels.Level04.m_id, 6, new[] { 30, 15, 20 }, "Wall", "StrawberryShooter", "Frosting");
		Spawn(0, -1, 1);
		Spawn(1, -1, 6);
		Terrain(s_boulder, 4, 3);
		Terrain(s_boulder, 4, 4);
		Terrain(s_pond, 10, 7);
		Unlock(level, "Frosting");
		Script<Level04>(level);
	}

	static void Level05Demo()
	{
		Level level = Make(Levels.Level05Demo.m_id, 6, new[] { 40, 20, 20 }, "Wall", "StrawberryShooter", "Frosting", "WatermelonCatapult");
		Spawn(0, -1, 3);
		Unit("Wheat", 5, 6);
		Unit("Wheat", 6, 6);
		Terrain(s_pond, 3, 1);
		Terrain(s_boulder, 3, 5);
		Script<Level05Demo>(level);
	}

	static void Level06()
	{
		Level level = Make(Levels.Level06.m_id, 6, new[] { 40, 25, 30 }, "Wall", "StrawberryShooter", "Frosting", "WatermelonCatapult");
		Spawn(0, -1, 4);
		// Three preplaced Rock structures.
		Unit("Rock", 2, 4);
		Unit("Rock", 5, 4);
		Unit("Rock", 3, 1);
		Terrain(s_boulder, 5, 6);
		Terrain(s_pond, 6, 1);
		Unlock(level, "WatermelonCatapult");
		Script<Level06>(level);
	}

	static void Level07()
	{
		Level level = Make(Levels.Level07.m_id, 6, new[] { 40, 25, 25 }, "Wall", "StrawberryShooter", "Frosting", "WatermelonCatapult", "Cleaver");
		Spawn(0, -1, 2);
		Spawn(1, -1, 6);
		Terrain(s_boulder, 4, 4);
		Terrain(s_pond, 2, 0);
		Unit("Wheat", 6, 7);
		Unlock(level, "Cleaver");
		Script<Level07>(level);
	}

	static void Level08()
	{
		// The first level to offer every tower, with CarrotTower unlocked here.
		Level level = Make(Levels.Level08.m_id, 6, new[] { 50, 30, 30 }, "Wall", "StrawberryShooter", "Frosting", "WatermelonCatapult", "Cleaver",
			"CarrotTower", "RollingPin");
		Spawn(0, -1, 4);
		Unit("Carrot", 4, 5);
		Unit("Carrot", 4, 2);
		Unit("Carrot", 6, 6);
		Terrain(s_pond, 2, 7);
		Terrain(s_boulder, 6, 3);
		Unlock(level, "CarrotTower");
		Script<Level08>(level);
	}

	static void BalanceTest()
	{
		// Four days of 100 each, every tower, the test flag set and no cake hint.
		Level level = Make(Levels.BalanceTest.m_id, 6, new[] { 100, 100, 100, 100 }, "Wall", "StrawberryShooter", "Frosting", "WatermelonCatapult",
			"Cleaver", "CarrotTower", "RollingPin");
		level.m_testLevel = true;
		level.m_placeCakeHint = false;
		Spawn(0, -1, 4);
		Script<BalanceTest>(level);
	}

	// The camera (the whole map in view, so locked) and a 12x8 level: the Tiled map's top-left corner at (0, 8), the map bounds
	// object on its last cell, its object groups, doodad roots, sounds and the level's data.
	static Level Make(string id, int workers, int[] gold, params string[] structures)
	{
		const int w = 12, h = 8;
		GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
		// The camera sits over the map centre, (6, 4), 10 units back.
		camera.transform.position = new Vector3(w / 2f, h / 2f, -10);
		MainCamera main = camera.AddComponent<MainCamera>();
		main.m_camera = camera.AddComponent<Camera>();
		(main.m_mouseSpeed, main.m_touchSpeed, main.m_edgeBuffer) = (0.5f, 0.02f, 1);
		// Every aspect size is 8 / 2 + 1 = 5: half the map's height plus one.
		main.m_5_4_Size = main.m_4_3_Size = main.m_16_10_Size = main.m_16_9_Size = main.m_default_Size = h / 2f + 1;

		GameObject root = new GameObject(id);
		Level level = root.AddComponent<Level>();
		level.m_mainCamera = main;
		level.m_cameraLocked = true;
		level.m_workerCount = workers;
		// The length of this list sets the number of days.
		level.m_goldPerDay = gold.ToList();
		level.m_cakeUnit = Load<StructureUnit>("Prefabs/Units/Cake");
		// Structure names that load no prefab drop out through Unity's null test, and names
		// without a tower page drop out of the page list the same way.
		level.m_structuresAvailable = structures.Select(s => Load<StructureUnit>("Prefabs/Units/" + s)).Where(s => s).ToList();
		level.m_towerPagesUnlocked = structures.Select(s => Load<TowerAlmanacData>("Almanac/Towers/" + s)).Where(p => p).ToList();
		level.m_spawnPointPrefab = s_spawnPoint;
		level.m_terrainObjectPrefabs = new List<TerrainObject> { s_boulder, s_pond };
		// Each level's spawn XML is found by its id under SpawnData; the two endless files are
		// shared by all levels.
		level.m_spawnDataFile = Load<TextAsset>("SpawnData/" + id);
		level.m_endlessModeSpawnDataFile = Load<TextAsset>("Endless/EndlessSpawnData");
		level.m_endlessBlockMasterFile = Load<TextAsset>("Endless/EndlessSpawnBlocks");
		level.m_dayTransitionSound = Art.Sound("DayTransition", 2);
		level.m_nightTransitionSound = Art.Sound("NightTransition", 2);
		level.m_dayAmbience = Art.Sound("DayAmbience", 30);
		level.m_nightAmbience = Art.Sound("NightAmbience", 30);
		// Art.Sound loops only music, so the ambience clips are made to loop here.
		level.m_dayAmbience.loop = level.m_nightAmbience.loop = true;
		level.m_borderDoodads = Child(root, "BorderDoodads");
		level.m_blockerDoodads = Child(root, "BlockerDoodads");
		level.m_sandDoodads = Child(root, "SandDoodads");
		level.m_extraWideDoodads = Child(root, "ExtraWideDoodads");

		TiledMap map = level.m_tiledMap = Child(root, "Map").gameObject.AddComponent<TiledMap>();
		// The map root stands at (0, 8), the top-left corner of the 12x8 map.
		map.transform.position = new Vector3(0, h, 0);
		(map.NumTilesWide, map.NumTilesHigh) = (w, h);
		Child(map, "Ground").gameObject.AddComponent<MeshRenderer>();
		// With w = 12 and h = 8, the MapBounds marker lands at (11.5, 7.5).
		Tagged(map.transform, "MapBounds", "MapBounds", w - 0.5f, h - 0.5f);
		// These groups are kept in the statics for the Terrain, Spawn and Unit calls that follow.
		s_terrain = Child(map, "TerrainObjects");
		s_units = Child(map, "Units");
		s_spawns = Child(map, "SpawnPoints");
		return level;
	}

	// Tiled objects stand at their top-left corner, spawn points at their cell's bottom-left; x, y below are the lowest cell.
	// Preplaced units are all structures.
	static void Terrain(TerrainObject prefab, int x, int y) => Tagged(s_terrain, prefab.name, "TerrainObjects", x, y + prefab.m_footprint.y);

	/// <summary>
	/// A spawn point takes its cell as given, with no footprint lift, and is named by its index.
	/// </summary>
	static void Spawn(int index, int x, int y) => Tagged(s_spawns, index.ToString(), "SpawnPoints", x, y);

	/// <summary>
	/// Loads the structure prefab to lift y by its footprint height. A unit one cell high placed at
	/// (5, 5) stands at (5, 6).
	/// </summary>
	static void Unit(string id, int x, int y) => Tagged(s_units, id, "Units", x, y + Load<StructureUnit>("Prefabs/Units/" + id).m_footprint.y);

	/// <summary>
	/// Sets the world position, not the local one. The tag must be defined in the project, or Unity
	/// rejects it.
	/// </summary>
	static void Tagged(Transform parent, string name, string tag, float x, float y)
	{
		Transform t = Child(parent, name);
		t.gameObject.tag = tag;
		t.position = new Vector3(x, y, 0);
	}

	/// <summary>
	/// Adds the script component, stores it as the level's optional script and returns it as T.
	/// </summary>
	static T Script<T>(Level level) where T : Component => (T)(level.m_optionalLevelSpecificScript = level.gameObject.AddComponent<T>());

	// A hint sprite of the level script's, hidden until the script shows it.
	static GameObject Marker(Component parent, string name, float x, float y)
	{
		Transform t = Child(parent, name);
		// z −1 puts the hint between the camera at z −10 and the map at z 0.
		t.position = new Vector3(x, y, -1);
		t.gameObject.AddComponent<SpriteRenderer>().sprite = Art.Sprite(name);
		t.gameObject.SetActive(false);
		return t.gameObject;
	}

	/// <summary>
	/// Only one panel per level exists, so a second call would replace m_unlock. Name and tooltip
	/// come from the tower prefab and the ability text from its page. Each field is empty when its
	/// asset does not load.
	/// </summary>
	static void Unlock(Level level, string tower)
	{
		StructureUnit unit = Load<StructureUnit>("Prefabs/Units/" + tower);
		UnlockData u = level.m_unlock = ScriptableObject.CreateInstance<UnlockData>();
		u.name = tower;
		u.m_panelTitle = "Unlocks/NewTower";
		u.m_image = Art.Sprite(tower);
		u.m_almanacPage = Load<TowerAlmanacData>("Almanac/Towers/" + tower);
		u.m_name = unit ? unit.m_displayName : "";
		u.m_tooltip = unit ? unit.m_description : "";
		u.m_abilityTooltip = u.m_almanacPage ? u.m_almanacPage.m_abilityDescription : "";
	}

	// A level's spawn point: its sprite, ground/flyer/grasshopper path lines, path length label and the next wave's timer and count.
	static SpawnPoint SpawnPointPrefab() => Engine.BuildPrefab("SpawnPoint", go =>
	{
		SpawnPoint spawn = go.AddComponent<SpawnPoint>();
		spawn.m_spriteRenderer = go.AddComponent<SpriteRenderer>();
		spawn.m_spriteRenderer.sprite = Art.Sprite("SpawnPoint");
		spawn.m_creepSpawnSound = Art.Sound("CreepSpawn");
		spawn.m_wormPatterns = new List<SwarmPattern> { Load<SwarmPattern>("Prefabs/SwarmPatterns/Worm") };
		// z −0.1, −0.2 and −0.3 keep the three lines at separate depths. Each line gets its own
		// colored material, the Sprites sorting layer and width 0.15.
		PathingLine Line(string name, float z, Color color)
		{
			Transform t = Child(spawn, name);
			t.localPosition = new Vector3(0, 0, z);
			PathingLine line = t.gameObject.AddComponent<PathingLine>();
			line.m_lineRenderer = t.gameObject.AddComponent<LineRenderer>();
			line.m_lineRenderer.sharedMaterial = new Material { name = name, color = color };
			line.m_lineRenderer.sortingLayerName = "Sprites";
			line.m_lineRenderer.widthMultiplier = 0.15f;
			return line;
		}
		spawn.m_pathingLine = Line("PathingLine", -0.1f, Color.white);
		spawn.m_flyerPathingLine = Line("FlyerPathingLine", -0.2f, new Color(0.4f, 0.8f, 1));
		spawn.m_grasshopperPathingLine = Line("GrasshopperPathingLine", -0.3f, Color.green);
		Canvas canvas = Build.Node(spawn, "UI").AddComponent<Canvas>();
		canvas.renderMode = RenderMode.WorldSpace;
		canvas.transform.localScale = new Vector3(0.01f, 0.01f, 1);
		spawn.m_pathLengthLabel = Build.Hide(Build.Control<UILabel>(canvas, "PathLength"));
		// Both UI pieces start hidden here, unlike the egg spawn point's, whose SpawnPointUI stays
		// visible.
		spawn.m_spawnPointUI = Build.Hide(Build.Control<SpawnPointUI>(canvas, "SpawnPointUI"));
		spawn.m_spawnPointUI.m_previewWave = Object.Instantiate(Prefabs.SpawnPreviewWave, spawn.m_spawnPointUI.transform);
		spawn.m_spawnPointUI.m_previewWave.name = "PreviewWave";
	}).GetComponent<SpawnPoint>();

	// A piece of terrain on one cell that ground creeps cannot cross; a boulder takes a tower on top, a pond does not.
	static TerrainObject Terrain(string name, bool towers) => Engine.BuildPrefab(name, go =>
	{
		go.AddComponent<TerrainObject>().m_towerConstructionAllowed = towers;
		Transform sprite = Child(go.transform, "Sprite");
		// The sprite sits half a cell right and up from the object's origin.
		sprite.localPosition = new Vector3(0.5f, 0.5f, 0);
		sprite.gameObject.AddComponent<SpriteRenderer>().sprite = Art.Sprite(name);
	}).GetComponent<TerrainObject>();

	/// <summary>
	/// SetParent with false keeps local coordinates, so the child starts at its parent's origin.
	/// </summary>
	static Transform Child(Component parent, string name)
	{
		Transform t = new GameObject(name).transform;
		t.SetParent(parent.transform, false);
		return t;
	}

	static Transform Child(GameObject parent, string name) => Child(parent.transform, name);

	/// <summary>
	/// Resources.Load returns null when nothing is at the path, which the Where filters and the
	/// checks in Unlock rely on.
	/// </summary>
	static T Load<T>(string path) where T : Object => UnityEngine.Resources.Load<T>(path);
}
