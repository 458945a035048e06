// The units the code places, spawns and loads by id (Prefabs/Units/<id>): the cake, the wall, the six towers with their projectiles,
// abilities, upgrades and radial-menu commands, wheat, carrots, rocks, the workers, the cake-retrieval egg-bird, cake chunks and spice,
// with the animator controllers the code drives on them; each tower's almanac page (Almanac/Towers/<id>). Blank art, plain numbers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Units
{
	/// <summary>
	/// Assigned by Register and read by Assign; they are null before Register has run.
	/// </summary>
	public static StructureUnit Cake, Wall, StrawberryShooter, Frosting, WatermelonCatapult, Cleaver, CarrotTower, RollingPin, Wheat, Carrot, Rock, PathingTest;
	public static WorkerUnit Worker;
	public static CakeRetrievalWorkerUnit CakeRetrievalWorker;
	public static CakeChunkUnit CakeChunk;
	public static SpiceUnit Spice;
	/// <summary>
	/// Shared prefabs and a controller built once at the start of Register and reused by every
	/// tower.
	/// </summary>
	static GameObject s_circleRange, s_boxRange;
	static RuntimeAnimatorController s_tower;
	/// <summary>
	/// Read inside the Structure and Projectile build callbacks, which is why Register loads them
	/// first.
	/// </summary>
	static AudioData s_place, s_undo, s_fire, s_hit;

	internal static void Register()
	{
		s_place = Art.Sound("Place");
		s_undo = Art.Sound("Undo");
		s_fire = Art.Sound("Fire");
		s_hit = Art.Sound("Hit");
		// The circle indicator serves the rotating towers and the box one the lane tower; Tower
		// chooses between them by its lane flag.
		s_circleRange = Range("RangeIndicator", RangeIndicatorType.circle);
		s_boxRange = Range("LaneIndicator", RangeIndicatorType.box);
		// One controller for all towers: a fire trigger state of 0.25 s that returns to idle.
		s_tower = Controller("Tower", 0.25f, new[] { "fire" });
		// Built directly rather than through Make, so it is not registered under Prefabs/Units and
		// gets no id, sprite or collider here; it only blocks pathing.
		PathingTest = Engine.BuildPrefab("PathingTest", g => Build.Add<StructureUnit>(g).m_blocksPathing = true).GetComponent<StructureUnit>();

		// The cake is the one structure of size 2: Make gives it a collider radius of 2 / 2 = 1,
		// and Structure gives it a 2 by 2 footprint and box collider.
		Cake = Structure<StructureUnit>("Cake", PlacementMode.grid, false, "Cake", 0, 0, "", s =>
		{
			Cake cake = Build.Add<Cake>(s.gameObject);
			cake.m_damageStates = new[] { Art.Sprite("CakeBitten"), Art.Sprite("CakeHalf"), Art.Sprite("CakeCrumbs") };
			cake.m_cakeSliceTrigger = AnimTriggers.grabSlice;
			s.m_animator = Animate(s, Controller("Cake", 0, new string[0]));
			s.m_maxHP = 10;
			s.m_statusBarOffset = new Vector3(0, 1.2f, 0);
			// The cake's HP bar sits on a world-space UI child; it is unsegmented, with one slider
			// plus an overlay slider.
			HPBar bar = Build.Node(Canvas(s), "HPBar").AddComponent<HPBar>();
			bar.m_segmented = false;
			bar.m_sliders = new List<Slider> { Build.Node(bar, "Bar").AddComponent<Slider>() };
			bar.m_overlaySlider = Build.Node(bar, "Overlay").AddComponent<Slider>();
			Cancel(s);
		}, 2);
		// A wall costs 2 gold and 1 egg, blocks pathing and answers hotkey 1; unlike wheat and
		// carrots, it also gets a sell command.
		Wall = Structure<Wall>("Wall", PlacementMode.grid, true, "Wall", 2, 1, "1", s =>
		{
			s.m_animator = Animate(s, Controller("Wall", 0.5f, new[] { "start" }));
			Cancel(s);
			Sell(s);
		});
		// Wheat and carrots block pathing, cost nothing and have no hotkey; each carries a command
		// that breaks it, plus cancel.
		Wheat = Structure<StructureUnit>("Wheat", PlacementMode.grid, true, "Structure", 0, 0, "", s =>
		{
			Build.Add<Harvestable>(s.gameObject).m_resourceValue = new Resources(-1, 5);
			s.m_animator = Animate(s, Controller("Wheat", 0, new string[0]));
			Command<CommandBreakHarvestable>(s, "Commands/Harvest");
			Cancel(s);
		});
		Carrot = Structure<StructureUnit>("Carrot", PlacementMode.grid, true, "Wall", 0, 0, "", s =>
		{
			Build.Add<Breakable>(s.gameObject);
			s.m_animator = Animate(s, Controller("Carrot", 0, new string[0]));
			Command<CommandBreakCarrot>(s, "Commands/Chop");
			Cancel(s);
		});
		// A null layer leaves the rock unselectable and without a box collider; with
		// PlacementMode.none and zero cost it is never placed by the player.
		Rock = Structure<BroAntThrowable>("Rock", PlacementMode.none, false, null, 0, 0, "", s => s.m_animator = Animate(s, Controller("Rock", 0, new string[0])));

		// Tower arguments in order: hotkey, gold cost, projectile, attack props, range, attacks
		// per second, two upgrade buffs, and a callback that tunes the Tower and its ability after
		// the defaults.
		StrawberryShooter = Tower<AbilStrawberryShooter>("StrawberryShooter", "2", 8, Projectile<ProjectileUnit>("StrawberryProjectile"),
			Props(ProjectileType.homing, 8, 5), 3, 1.5f, Buff("BiggerBerries", b => b.m_damageMultiplier = 1.5f),
			Buff("QuickPicking", b => b.m_attacksPerSecondMultiplier = 1.5f), (t, a) => a.m_buffToApply = Buff("BerryRush", b => b.m_attacksPerSecondMultiplier = 2));
		// Each normal frosting hit applies Chilled (speed factor 0.6 for 1.5 s), while the ability
		// applies Frozen (factor 0.2 for 3 s) with an effect radius of 2.
		Frosting = Tower<AbilFrostingTower>("Frosting", "3", 10, Projectile<ProjectileUnit>("FrostingProjectile"),
			Props(ProjectileType.homing, 6, 2), 2.5f, 1, Buff("WideIcing", b => b.m_rangeMultiplier = 1.5f),
			Buff("SplashIcing", b => b.m_splashRadiusBonus = 0.75f), (t, a) =>
			{
				t.m_projectileProps.m_impactBuff = Slow("Chilled", 0.6f, 1.5f);
				t.m_targetPriority = TowerTargetPriority.maximizeBuffs;
				a.m_effectRadius = 2;
				a.m_buffToApply = Slow("Frozen", 0.2f, 3);
				a.m_cooldown = 12;
			});
		// The melon projectile is shared by the normal attack and the ability; the ability fires
		// it at a point with 20 damage and radius 1.5 instead of 8 and 1, and neither hits flying
		// units.
		ProjectileUnit melon = Projectile<ProjectileUnit>("WatermelonProjectile", 0.2f);
		WatermelonCatapult = Tower<AbilWatermelonCatapult>("WatermelonCatapult", "4", 14, melon, Props(ProjectileType.parabolic, 5, 8, 1, false),
			4.5f, 0.5f, Buff("BigSplash", b => b.m_splashRadiusBonus = b.m_abilitySplashRadiusBonus = 0.5f),
			Buff("MelonBarrage", b => b.m_abilityDamageBonus = 15), (t, a) =>
			{
				a.m_targetType = TargetTypes.point;
				a.m_range = 6;
				a.m_projectile = melon;
				a.m_projectileProps = Props(ProjectileType.parabolic, 6, 20, 1.5f, false, DamageType.ability);
				a.m_cooldown = 12;
			});
		ProjectileUnit cleaver = Projectile<ProjectileUnit>("CleaverProjectile");
		// Cleaver attacks are melee at range 1 and don't hit flying units; the ability reuses the
		// cleaver projectile with 30 damage.
		Cleaver = Tower<AbilCleaverTower>("Cleaver", "5", 12, cleaver, Props(ProjectileType.melee, 1, 10, 0, false), 1, 1,
			Buff("SharpEdge", b => b.m_damageMultiplier = 1.5f), Buff("HeavyChop", b => b.m_abilityDamageBonus = 25), (t, a) =>
			{
				t.m_targetPriority = TowerTargetPriority.highestHP;
				a.m_projectile = cleaver;
				a.m_projectileProps = Props(ProjectileType.melee, 1, 30, 0, false, DamageType.ability);
				a.m_cooldown = 8;
			});
		// The normal carrot shot homes and may bounce within 2 units; MoreMissiles and
		// BouncyCarrots add to the ability's missile count of 4 and to the bounce count.
		ProjectileProps carrot = Props(ProjectileType.homing, 7, 5);
		carrot.m_bounceRange = 2;
		CarrotTower = Tower<AbilCarrotTower>("CarrotTower", "6", 16, Projectile<ProjectileUnit>("CarrotProjectile"), carrot, 4, 1,
			Buff("MoreMissiles", b => b.m_abilityMissileCountBonus = 2), Buff("BouncyCarrots", b => b.m_bounceCountBonus = 1), (t, a) =>
			{
				a.m_targetType = TargetTypes.line;
				a.m_range = 6;
				a.m_lineTargetingWidth = 3;
				a.m_missileCount = 4;
				a.m_sideRelativeStartAngle = 30;
				a.m_sideRelativeEndAngle = 120;
				a.m_initialTargetDistance = 2;
				a.m_delayBetweenLaunches = 0.1f;
				a.m_projectile = Projectile<ProjectileUnit>("CarrotMissile");
				a.m_projectileProps = Props(ProjectileType.macrossHoming, 7, 8, 0, true, DamageType.ability);
				a.m_projectileProps.m_macrossFlightTimeBeforeRedirect = 0.25f;
				a.m_cooldown = 12;
			});
		// Both doughballs share Roll's settings; the upgraded one is slightly larger (0.35 against
		// 0.3) and adds three attach points.
		RollingPinDoughball doughball = Projectile<RollingPinDoughball>("Doughball", 0.3f, Roll);
		RollingPinDoughballUpgraded sticky = Projectile<RollingPinDoughballUpgraded>("DoughballUpgraded", 0.35f, d =>
		{
			Roll(d);
			for (int i = 0; i < 3; i++)
			{
				Transform point = Child(d, "CreepAttachPoint" + (i + 1));
				// The points sit 0.4 from the centre, 120 degrees apart: i = 0 gives (0, 0.4), i =
				// 1 about (-0.35, -0.2) and i = 2 about (0.35, -0.2).
				point.localPosition = Quaternion.Euler(0, 0, 120 * i) * new Vector3(0, 0.4f, 0);
				d.m_creepAttachPoints.Add(point);
			}
			// Rolled keeps a speed factor of 1 with zero duration but sets the stunned flag.
			d.m_creepPickupBuff = Slow("Rolled", 1, 0, true);
		});
		ProjectileProps lane = Props(ProjectileType.straightLine, 4, 4, 0, false);
		lane.m_dealDamageOnCollision = true;
		// With range 0 and lane = true, the rolling pin gets a box scan collider, no rotation and
		// a range shaped by the path; StickyDough swaps the ability's projectile for the upgraded
		// doughball.
		RollingPin = Tower<AbilRollingPinTrap>("RollingPin", "7", 10, doughball, lane, 0, 0.33f, Buff("StickyDough", b => b.m_abilityProjectileOverride = sticky),
			Buff("HeavyPin", b => b.m_damageMultiplier = 1.5f), (t, a) =>
			{
				a.m_projectile = doughball;
				a.m_projectileProps = Props(ProjectileType.straightLine, 5, 10, 0, false, DamageType.ability);
				a.m_projectileProps.m_dealDamageOnCollision = true;
				// One facing command per direction, with tooltip and icon keys Commands/FaceUp,
				// Commands/FaceRight and so on.
				foreach ((string name, FVector2 facing) in new[] { ("Up", FVector2.up), ("Right", FVector2.right), ("Down", FVector2.down), ("Left", FVector2.left) })
				{
					Command<CommandChangeFacing>(t, "Commands/Face" + name).m_facing = facing;
				}
			}, true);

		Worker = Make<WorkerUnit>("Worker", 0.25f, w =>
		{
			w.gameObject.layer = LayerMask.NameToLayer("Worker");
			w.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
			w.m_abilitySound = Art.Sound("Peck");
			// The job names are the worker controller's trigger names, and their order ties three
			// lists together: states[i + 1] is taken as jobs[i]'s state because idle was added
			// first, and the event's intParameter i picks the sound added at index i.
			string[] jobs = { "hammer", "mallet", "sickle", "peck" };
			RuntimeAnimatorController c = Controller("Worker", 0, jobs);
			TriggerSoundFromAnim sounds = Build.Add<TriggerSoundFromAnim>(w.gameObject);
			for (int i = 0; i < jobs.Length; i++)
			{
				sounds.m_sounds.Add(Art.Sound(jobs[i]));
				// The event fires 0.25 s into a clip that Controller made 0.5 s long and looping,
				// since once is 0.
				c.states[i + 1].motion.AddEvent(new AnimationEvent { time = 0.25f, functionName = nameof(TriggerSoundFromAnim.TriggerSound), intParameter = i });
			}
			w.m_animator = Animate(w, c);
		});
		CakeRetrievalWorker = Make<CakeRetrievalWorkerUnit>("CakeRetrievalWorker", 0.25f, e =>
		{
			e.m_speed = 3;
			e.m_carrySound = Art.Sound("Carry");
			e.m_soundTriggerDelay = 1;
			e.m_cakeAttachPoints.Add(Child(e, "CakeAttachPoint"));
			e.m_facingHandledInAnimation = true;
			// Facing comes from four bool states instead of rotation; Controller stops each from
			// re-entering itself while its bool stays set.
			e.m_animator = Animate(e, Controller("EggBird", 0, new string[0], "up", "down", "left", "right"));
		});
		// Trigger states for grabbing and for slices 0 to 3; once = 0 makes them loop instead of
		// returning to idle.
		CakeChunk = Make<CakeChunkUnit>("CakeChunk", 0.25f, c => c.m_animator = Animate(c, Controller("CakeChunk", 0, new[] { "grabSlice",
			"sliceWholeStrawberryCake0", "sliceWholeStrawberryCake1", "sliceWholeStrawberryCake2", "sliceWholeStrawberryCake3" })));
		Spice = Make<SpiceUnit>("Spice", 0.3f, s =>
		{
			s.gameObject.layer = LayerMask.NameToLayer("Spice");
			s.gameObject.AddComponent<CircleCollider2D>().radius = 0.4f;
			s.m_collectSpiceSound = Art.Sound("CollectSpice");
		});
	}

	/// <summary>
	/// Copies the built prefabs into the unit system and the player; called before Register, it
	/// would hand them nulls.
	/// </summary>
	public static void Assign(UnitSystem units, Player player)
	{
		units.m_wallUnit = Wall;
		units.m_strawberryUnit = StrawberryShooter;
		units.m_frostingUnit = Frosting;
		units.m_watermelonUnit = WatermelonCatapult;
		units.m_cleaverUnit = Cleaver;
		units.m_carrotUnit = CarrotTower;
		units.m_rollingPinUnit = RollingPin;
		units.m_cakeChunkPrefab = CakeChunk;
		units.m_spiceDropPrefab = Spice;
		player.m_workerPrefab = Worker;
		player.m_pathingTestUnit = PathingTest;
	}

	/// <summary>
	/// A new empty child parented with worldPositionStays false, so it starts at the parent's
	/// origin with no local offset.
	/// </summary>
	static Transform Child(Component parent, string name)
	{
		Transform t = new GameObject(name).transform;
		t.SetParent(parent.transform, false);
		return t;
	}

	static RectTransform Canvas(Component unit)
	{
		GameObject ui = Build.Node(unit, "UI");
		ui.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		return (RectTransform)ui.transform;
	}

	/// <summary>
	/// Builds a unit prefab and registers it under Prefabs/Units/&lt;id&gt;. The unit is captured
	/// inside the build callback, so the returned value is the component added there; the caller's
	/// build runs last, after the id, circle collider and a Sprite child showing the sprite named
	/// by id.
	/// </summary>
	static T Make<T>(string id, float radius, Action<T> build) where T : Unit
	{
		T unit = null;
		Engine.RegisterResource("Prefabs/Units/" + id, Engine.BuildPrefab(id, g =>
		{
			unit = Build.Add<T>(g);
			unit.m_id = id;
			unit.m_circleCollider = Build.Add<SyncColliderCircle>(g);
			unit.m_circleCollider.m_radius = radius;
			unit.m_spriteRenderer = Child(unit, "Sprite").gameObject.AddComponent<SpriteRenderer>();
			unit.m_spriteRenderer.sprite = Art.Sprite(id);
			build?.Invoke(unit);
		}));
		return unit;
	}

	// A structure of size x size cells; a layer makes it clickable (a collider on that layer) and selectable.
	static T Structure<T>(string id, PlacementMode mode, bool blocks, string layer, int gold, int eggs, string hotkey, Action<T> build, int size = 1)
		where T : StructureUnit => Make<T>(id, size / 2f, s =>
	{
		// Resources takes eggs before gold, the reverse of this method's parameter order.
		s.m_footprint = new GridCoords(size, size);
		s.m_placementMode = mode;
		s.m_blocksPathing = blocks;
		s.m_buildCost = new Resources(eggs, gold);
		s.m_hotkey = hotkey;
		s.m_displayName = "Units/" + id + "/Name";
		s.m_description = "Units/" + id + "/Description";
		s.m_placementSound = s_place;
		s.m_placementUndoSound = s_undo;
		if (layer != null)
		{
			s.m_selectable = true;
			s.gameObject.layer = LayerMask.NameToLayer(layer);
			s.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
		}
		// The caller's build runs last, so it can override any of these settings.
		build?.Invoke(s);
	});

	// A tower with its range, projectile, ability, cooldown display, commands (undo, sell, two upgrades) and almanac page. A lane tower
	// (the rolling pin) stands beside a mount and reaches along its facing as far as the path goes.
	static StructureUnit Tower<A>(string id, string hotkey, int gold, ProjectileUnit projectile, ProjectileProps props, float range, float rate,
		StructureBuff upgrade1, StructureBuff upgrade2, Action<Tower, A> build, bool lane = false) where A : AbilCommand
	{
		// Towers cost gold plus one egg and are placed on a tower mount, except the lane tower,
		// which uses rolling-pin placement and its own layer.
		StructureUnit tower = Structure<StructureUnit>(id, lane ? PlacementMode.rollingPin : PlacementMode.onTowerMount, false, lane ? "RollingPin" : "Structure",
			gold, 1, hotkey, s =>
		{
			Tower t = Build.Add<Tower>(s.gameObject);
			t.m_structureUnit = s;
			t.m_projectile = projectile;
			t.m_projectileProps = props;
			t.m_range = range;
			t.m_attacksPerSecond = rate;
			t.m_rotationEnabled = !lane;
			t.m_rangeAffectedByPathing = lane;
			t.m_rotationTransform = Child(s, "Turret");
			t.m_launchPointTransform = Child(t.m_rotationTransform, "LaunchPoint");
			t.m_launchPointTransform.localPosition = new Vector3(0, 0.25f, 0);
			GameObject scan = Child(s, "Scan").gameObject;
			t.m_scanCollider = lane ? Build.Add<SyncColliderBox>(scan) : Build.Add<SyncColliderCircle>(scan);
			t.m_rangeIndicatorPrefab = lane ? s_boxRange : s_circleRange;
			t.m_fireAnimationStartSound = s_fire;
			s.m_animator = Animate(s, s_tower);
			// The ability gets a cooldown of 10 that build can override, as Frosting,
			// WatermelonCatapult and CarrotTower (12) and Cleaver (8) do; the targeting sprite is
			// named <id>Targeting.
			A a = Build.Add<A>(s.gameObject);
			a.m_cooldown = 10;
			a.m_targetingCursor = CursorTypes.normal;
			a.m_targetingSprite = Art.Sprite(id + "Targeting");
			StructureUI ui = Build.Node(Canvas(s), "StructureUI").AddComponent<StructureUI>();
			Build.Fill(ui);
			Build.Into(ui.m_debugPanel, ui.m_debugDamageLabel, ui.m_debugDamagePerGoldPerNightLabel, ui.m_debugDamagePerGoldThisNightLabel, ui.m_abilDamagePercentLabel,
				ui.m_coverageLabel);
			Build.Hide(ui.m_debugPanel, ui.m_cooldownImage, ui.m_cooldownLabel, ui.m_noWorkerIcon, ui.m_noTargetIcon);
			Cancel(s);
			Sell(s);
			Upgrade(s, upgrade1, 1);
			Upgrade(s, upgrade2, 2);
			build(t, a);
		});
		// The almanac page is a ScriptableObject registered under Almanac/Towers/<id>; it reads
		// the name and description keys that the Structure callback set, so it has to come after
		// that call.
		TowerAlmanacData page = ScriptableObject.CreateInstance<TowerAlmanacData>();
		page.name = id;
		page.m_tower = tower.m_towerComponent;
		page.m_name = tower.m_displayName;
		page.m_description = tower.m_description;
		page.m_image = Art.Sprite(id + "Page");
		// Splash is judged from the normal attack props only: WatermelonCatapult (radius 1) gets
		// true, and the other towers, with radius 0, get false.
		page.m_splashDamage = props.m_damageRadius > 0;
		page.m_abilityDescription = "Almanac/" + id + "/Ability";
		page.m_abilityImage = Art.Sprite(id + "Ability");
		page.m_upgrade1Name = "Upgrades/" + upgrade1.m_id + "/Name";
		page.m_upgrade1Description = "Upgrades/" + upgrade1.m_id + "/Description";
		page.m_upgrade1Image = Art.Sprite(upgrade1.m_id);
		page.m_upgrade2Name = "Upgrades/" + upgrade2.m_id + "/Name";
		page.m_upgrade2Description = "Upgrades/" + upgrade2.m_id + "/Description";
		page.m_upgrade2Image = Art.Sprite(upgrade2.m_id);
		tower.m_almanacPage = page;
		Engine.RegisterResource("Almanac/Towers/" + id, page);
		return tower;
	}

	/// <summary>
	/// Every projectile plays the shared hit sound and has radius 0.1 unless one is given; its own
	/// build runs after that.
	/// </summary>
	static T Projectile<T>(string id, float radius = 0.1f, Action<T> build = null) where T : ProjectileUnit => Make<T>(id, radius, p =>
	{
		p.m_impactSound = s_hit;
		build?.Invoke(p);
	});

	/// <summary>
	/// Settings shared by both doughballs; the upgraded one applies them before adding its attach
	/// points.
	/// </summary>
	static void Roll(RollingPinDoughball d)
	{
		d.m_damageIncreasePerSquareTraveled = 2;
		d.m_spriteScalingPerDistanceTraveled = 0.05f;
		d.m_distanceCapForScaling = 6;
		d.m_rotationalVelocity = 360;
		d.m_minimumRotationalVelocity = 90;
		d.m_rotationalDecelerationPerLoop = 5;
	}

	/// <summary>
	/// Defaults are no damage radius, hitting flying units and normal damage; abilities pass
	/// DamageType.ability.
	/// </summary>
	static ProjectileProps Props(ProjectileType type, float speed, int damage, float radius = 0, bool flying = true, DamageType kind = DamageType.normal) => new ProjectileProps
	{
		m_projectileType = type, m_speed = speed, m_damage = damage, m_damageRadius = radius, m_hitsFlying = flying, m_damageType = kind,
	};

	/// <summary>
	/// Each buff is its own prefab named by id, and that id also names its upgrade's text keys and
	/// art.
	/// </summary>
	static StructureBuff Buff(string id, Action<StructureBuff> set) => Engine.BuildPrefab(id, g =>
	{
		StructureBuff b = Build.Add<StructureBuff>(g);
		b.m_id = id;
		set(b);
	}).GetComponent<StructureBuff>();

	static EnemyBuff Slow(string id, float speed, float seconds, bool stun = false) => Engine.BuildPrefab(id, g =>
	{
		EnemyBuff b = Build.Add<EnemyBuff>(g);
		b.m_id = id;
		b.m_speedFactor = speed;
		b.m_duration = seconds;
		b.m_stunned = stun;
	}).GetComponent<EnemyBuff>();

	static GameObject Range(string name, RangeIndicatorType type) => Engine.BuildPrefab(name, g =>
	{
		g.AddComponent<SpriteRenderer>().sprite = Art.Sprite(name);
		g.AddComponent<RangeIndicator>().m_type = type;
	});

	/// <summary>
	/// The tooltip key doubles as the icon's sprite name.
	/// </summary>
	static T Command<T>(Component on, string tooltip) where T : Command
	{
		T c = Build.Add<T>(on.gameObject);
		c.m_tooltip = tooltip;
		c.m_icon = Art.Sprite(tooltip);
		return c;
	}

	static void Cancel(StructureUnit s)
	{
		CommandCancel c = Command<CommandCancel>(s, "Commands/Cancel");
		c.m_cakeCancelTooltip = "Commands/CancelCake";
		c.m_harvestCancelTooltip = "Commands/CancelHarvest";
		c.m_upgradeCancelTooltip = "Commands/CancelUpgrade";
		c.m_notEnoughWheatError = "Error/NotEnoughFlour";
		c.m_wallInTheWayError = "Error/WallInTheWay";
		c.m_blocksThePathError = "Error/BlocksThePath";
		c.m_rollingPinAttachedError = "Error/RollingPinAttached";
	}

	static void Sell(StructureUnit s) => Command<CommandSell>(s, "Commands/Sell").m_structureAttachedError = "Error/StructureAttached";

	// An upgrade costs an egg (its worker) and spice.
	static void Upgrade(StructureUnit s, StructureBuff buff, int spice)
	{
		// The upgrade's data and command both live on the structure, so a tower holds two of each;
		// the spice cost is the slot number, 1 or 2.
		UpgradeData data = Build.Add<UpgradeData>(s.gameObject);
		data.m_id = buff.m_id;
		data.m_cost = new Resources(1, 0, spice);
		data.m_buff = buff;
		UpgradeCommand c = Command<UpgradeCommand>(s, "Upgrades/" + buff.m_id + "/Description");
		c.m_upgrade = data;
		c.m_notEnoughWheatError = "Error/NotEnoughFlour";
		c.m_notEnoughSpiceError = "Error/NotEnoughSpice";
	}

	static Animator Animate(Component unit, RuntimeAnimatorController controller)
	{
		Animator animator = unit.gameObject.AddComponent<Animator>();
		animator.runtimeAnimatorController = controller;
		return animator;
	}

	// State idle (the default), a state per trigger entered from any state, which returns to idle after `once` seconds or loops when
	// once is 0, and a state per bool entered while the bool is set.
	static RuntimeAnimatorController Controller(string name, float once, string[] triggers, params string[] bools)
	{
		RuntimeAnimatorController c = new RuntimeAnimatorController { name = name };
		AnimatorState idle = c.AddState("idle", new AnimationClip { name = "idle", length = 1, isLooping = true });
		foreach (string p in triggers)
		{
			c.AddParameter(p, AnimatorControllerParameterType.Trigger);
			// With once = 0.25, the tower's fire clip is 0.25 s, non-looping, and exits to idle;
			// with once = 0, each trigger clip is 0.5 s long, loops and has no exit.
			AnimatorState state = c.AddState(p, new AnimationClip { name = p, length = once > 0 ? once : 0.5f, isLooping = once == 0 });
			c.AddAnyStateTransition(state).AddCondition(AnimatorConditionMode.If, 0, p);
			if (once > 0)
			{
				state.AddTransition(idle).hasExitTime = true;
			}
		}
		foreach (string p in bools)
		{
			c.AddParameter(p, AnimatorControllerParameterType.Bool);
			AnimatorStateTransition to = c.AddAnyStateTransition(c.AddState(p, new AnimationClip { name = p, length = 0.5f, isLooping = true }));
			to.AddCondition(AnimatorConditionMode.If, 0, p);
			// Without this, the any-state transition would restart the state on every frame while
			// the bool stays set.
			to.canTransitionToSelf = false;
		}
		return c;
	}
}
