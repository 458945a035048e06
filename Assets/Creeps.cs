// The creeps: an EnemyUnit prefab for each creep class (Prefabs/Units/<id>), a swarm pattern of one (<id>) and of three
// (<id>3) for each (Prefabs/SwarmPatterns), their buffs, projectiles, the queen's egg spawn point and cake poof, and the
// almanac pages (Almanac/Creeps/<id>, in page order) with the swarms each tower's page lists. Each creep's sprite child holds
// its animator, whose parameters, states and clip events are the ones its script sets, triggers and receives (DestroyUnit,
// SpawnSpice, TriggerSound, TriggerSpiceSound).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.AnimatorConditionMode;
using static UnityEngine.AnimatorControllerParameterType;

/// <summary>
/// Builds every creep asset in code and registers it under a resource path; all of it runs from
/// Register, whose steps depend on one another's order.
/// </summary>
public static class Creeps
{
	/// <summary>
	/// Tower prefabs must already load from Prefabs/Units, because the centipede's shared buffs,
	/// each creep page's tower list and each tower page's swarm list read them. The swarm patterns
	/// are looked up by path only after the loop that registers them.
	/// </summary>
	internal static void Register()
	{
		// One stun prefab serves the centipede's and the queen's death stun and the bro ant's
		// self-stun after a throw.
		EnemyBuff stun = Buff<EnemyBuff>("Stun", b => b.m_stunned = true);
		// Dazed stuns with duration 1. It is shared by the rocket snail losing its rocket and the
		// queen dropping eggs.
		EnemyBuff dazed = Buff<EnemyBuff>("Dazed", b => (b.m_stunned, b.m_duration) = (true, 1));
		// Takes the impact buff of each tower prefab's projectile and keeps only EnemyBuffs. A
		// tower without projectile props yields null, which the type test drops. Duplicates are
		// removed, and the list becomes the centipede's m_buffsToShare.
		List<Buff> towerBuffs = UnityEngine.Resources.LoadAll<Tower>("Prefabs/Units").Select(t => (Buff)t.m_projectileProps?.m_impactBuff).Where(b => b is EnemyBuff).Distinct().ToList();

		// The ant has a second walk, walkB, used while the useB bool is set. walkB also switches
		// to carrying on hasCake, so a cake pickup works from either walk.
		CreepAnim anim = new CreepAnim("Ant").Params(Bool, "useB");
		AnimatorState walkB = anim.State("walkB", 0.5f, true);
		CreepAnim.On(anim.Move, walkB, "useB");
		CreepAnim.On(walkB, anim.Move, "useB", false);
		CreepAnim.On(walkB, anim.Carry, "hasCake");
		// m_hasAnimVariant goes with the walkB variant above. useB is the one bool that Creep
		// leaves out of the unit's bools to reset.
		EnemyUnit ant = Creep<EnemyUnit>("Ant", 20, EnemySpeedTiers.tier3Medium, anim, u => u.m_hasAnimVariant = true);

		// The fly's moving state is named fly. It paths as a flyer, and its animation handles
		// facing through the float direction parameter.
		EnemyUnit fly = Creep<EnemyUnit>("Fly", 15, EnemySpeedTiers.tier4Fast, new CreepAnim("Fly", "fly").Params(Float, "direction"), u =>
			(u.m_pathingType, u.m_facingHandledInAnimation, u.m_facingUsesFloatDirection) = (PathingType.flyer, true, true));

		// The web trigger, added by Enter, plays a looping web state until the webDone trigger
		// returns the spider to walking.
		anim = new CreepAnim("Spider").Params(Trigger, "webDone");
		CreepAnim.On(anim.Enter("web", anim.State("web", 0.5f, true)), anim.Move, "webDone");
		Spider spider = Creep<Spider>("Spider", 40, EnemySpeedTiers.tier2Slow, anim, u =>
		{
			u.m_initialWebCooldown = 1;
			u.m_webCooldown = 6;
			u.m_webRange = 3;
			u.m_webStartTime = u.m_webFinishTime = 0.5f;
			// Webs leave from a point 0.2 above the spider's origin.
			u.m_webLaunchPoint = Child(u, "LaunchPoint", new Vector3(0, 0.2f)).transform;
			u.m_webProjectile = Projectile("SpiderWeb");
			// Webs fly at speed 8, deal no damage and stun the structure they hit for 4.
			u.m_webProjectileProps = Props(8, Buff<StructureBuff>("Webbed", b => (b.m_stunned, b.m_duration) = (true, 4)));
			u.m_webProjectileMarker = Buff<Buff>("WebMarker", b => (b.m_projectileMarker, b.m_duration) = (true, 1));
		});

		// The jumpStart trigger enters a looping jumpPrep, jumpExecute moves it to the looping
		// jump, and jumpEnd moves it to a 0.25-long land clip. Land falls back to walking once it
		// has played.
		anim = new CreepAnim("Grasshopper").Params(Trigger, "jumpExecute", "jumpEnd");
		AnimatorState jump = anim.State("jump", 0.5f, true), land = anim.State("land", 0.25f, false);
		CreepAnim.On(anim.Enter("jumpStart", anim.State("jumpPrep", 0.5f, true)), jump, "jumpExecute");
		CreepAnim.On(jump, land, "jumpEnd");
		CreepAnim.Then(land, anim.Move);
		Grasshopper grasshopper = Creep<Grasshopper>("Grasshopper", 30, EnemySpeedTiers.tier3Medium, anim, u =>
		{
			u.m_pathingType = PathingType.grasshopper;
			u.m_jumpPrepTime = 0.5f;
			u.m_jumpSound = Art.Sound("Jump");
		});

		// The worm's moving state is named burrowed. Its animator also takes a wiggle bool and
		// three speed floats.
		anim = new CreepAnim("Worm", "burrowed").Params(Bool, "wiggle").Params(Float, "worm_rise_speed", "worm_dive_speed", "worm_taunt_speed");
		// The dead clip calls SpawnSpice at 0.1 and TriggerSpiceSound at 0.2. Both come before the
		// DestroyUnit event that CreepAnim put at 0.45, so the spice drops while the unit still
		// exists.
		anim.Dead.motion.AddEvent(CreepAnim.Event(0.1f, nameof(SpawnSpiceFromAnim.SpawnSpice)));
		anim.Dead.motion.AddEvent(CreepAnim.Event(0.2f, nameof(TriggerSoundFromAnim.TriggerSpiceSound)));
		AnimatorState taunt = anim.State("taunt", 0.5f, true);
		// The up trigger plays rise once, then taunt loops; the wiggle bool moves taunt into a
		// looping wiggle state.
		CreepAnim.Then(anim.Enter("up", anim.State("rise", 0.5f, false)), taunt);
		CreepAnim.On(taunt, anim.State("wiggle", 0.5f, true), "wiggle");
		// The move trigger plays dive once and returns to the burrowed moving state.
		CreepAnim.Then(anim.Enter("move", anim.State("dive", 0.5f, false)), anim.Move);
		Worm worm = Creep<Worm>("Worm", 20, EnemySpeedTiers.tier1Slowest, anim, u =>
		{
			// The worm never carries cake: no pickup, zero slices.
			u.m_picksUpCake = false;
			u.m_maxSlicesCarried = 0;
			u.m_moveBurrowedTime = 2;
			u.m_emergeTime = u.m_burrowDownTime = 0.5f;
			u.m_wiggleTime = 1;
			u.m_burrowBuff = Buff<EnemyBuff>("Burrowed", b => b.m_invulnerable = true);
			u.m_unburrowSound = Art.Sound("Unburrow");
			// Entry and exit points sit 0.75 to either side of the worm's origin.
			u.m_enterPoint = Child(u, "EnterPoint", new Vector3(-0.75f, 0)).transform;
			u.m_exitPoint = Child(u, "ExitPoint", new Vector3(0.75f, 0)).transform;
			u.m_spiceTransforms.Add(Child(u.m_spriteRenderer, "SpicePoint", new Vector3(0, 0.25f)).transform);
			// Animation events reach components on the Animator's own GameObject. The receivers
			// for the dead clip's events therefore go on the sprite child, not the root.
			Build.Add<SpawnSpiceFromAnim>(u.m_spriteRenderer.gameObject);
			Build.Add<TriggerSoundFromAnim>(u.m_spriteRenderer.gameObject).m_sounds.Add(Art.Sound("SpiceDrop"));
		});

		// Crab apple parameters are two floats, bites and cakeSliceType, and four direction bools;
		// facing is left to the animation.
		anim = new CreepAnim("CrabApple").Params(Float, "bites", "cakeSliceType").Params(Bool, "up", "down", "left", "right");
		CrabApple crab = Creep<CrabApple>("CrabApple", 90, EnemySpeedTiers.tier1Slowest, anim, u =>
		{
			u.m_facingHandledInAnimation = true;
			u.m_initialSpeedTier = EnemySpeedTiers.tier1Slowest;
			// Two HP thresholds under the 90 max and two speed tiers, listed in the same order: 60
			// with slow, 30 with fast.
			u.m_transformHPThresholds = new List<int> { 60, 30 };
			u.m_transformSpeedTiers = new List<EnemySpeedTiers> { EnemySpeedTiers.tier2Slow, EnemySpeedTiers.tier4Fast };
			u.m_cakeSpeedTier = EnemySpeedTiers.tier2Slow;
			u.m_loseAppleSound = Art.Sound("LoseApple");
		});

		// The loseRocket trigger plays that clip once and then crawls. Crawling switches to
		// carrying on hasCake, as the default walk does.
		anim = new CreepAnim("RocketSnail");
		AnimatorState crawl = anim.State("crawl", 0.5f, true);
		CreepAnim.Then(anim.Enter("loseRocket", anim.State("loseRocket", 0.5f, false)), crawl);
		CreepAnim.On(crawl, anim.Carry, "hasCake");
		RocketSnail snail = Creep<RocketSnail>("RocketSnail", 60, EnemySpeedTiers.tier5Fastest, anim, u =>
		{
			// Overlay HP is 20 on top of the 60 max.
			u.m_overlayHP = 20;
			u.m_initialSpeedTier = EnemySpeedTiers.tier5Fastest;
			u.m_transformSpeedTier = EnemySpeedTiers.tier1Slowest;
			u.m_loseRocketStunBuff = dazed;
			u.m_loseRocketSound = Art.Sound("LoseRocket");
		});

		// cocoonStart enters a looping cocoon, and cocoonEnd plays a 1-long emerge. The butterfly
		// loop follows and switches to carrying on hasCake.
		anim = new CreepAnim("Caterpillar").Params(Trigger, "cocoonEnd");
		AnimatorState emerge = anim.State("emerge", 1, false), butterfly = anim.State("butterfly", 0.5f, true);
		CreepAnim.On(anim.Enter("cocoonStart", anim.State("cocoon", 0.5f, true)), emerge, "cocoonEnd");
		CreepAnim.Then(emerge, butterfly);
		CreepAnim.On(butterfly, anim.Carry, "hasCake");
		CaterpillarButterfly caterpillar = Creep<CaterpillarButterfly>("Caterpillar", 40, EnemySpeedTiers.tier2Slow, anim, u =>
		{
			u.m_caterpillarSpeedTier = EnemySpeedTiers.tier2Slow;
			u.m_butterflySpeedTier = EnemySpeedTiers.tier4Fast;
			// Cocoon HP is 30, with a cocoon time of 4 and a transform time of 1.
			u.m_cocoonStartingHP = u.m_cocoonMaxHP = 30;
			u.m_cocoonTime = 4;
			u.m_cocoonTransformTime = 1;
			u.m_butterflyEmergeSoundDelay = 3.5f;
			// The cocoon buff sets speed factor 0 and incoming damage multiplier 0.5 for 4, the
			// same length as m_cocoonTime.
			u.m_cocoonBuff = Buff<EnemyBuff>("Cocoon", b => (b.m_speedFactor, b.m_incomingDamageMultiplier, b.m_duration) = (0, 0.5f, 4));
			// The path line object is created, then set inactive at once.
			u.m_lineRenderer = Child(u, "PathLine").AddComponent<LineRenderer>();
			u.m_lineRenderer.gameObject.SetActive(false);
			u.m_caterpillarCocoonSound = Art.Sound("Cocoon");
			u.m_butterflyEmergeSound = Art.Sound("ButterflyEmerge");
		}, pool: false);

		// Setting the damaged bool moves walking into a looping damaged state.
		anim = new CreepAnim("TrojanHorse").Params(Bool, "damaged", "reachedCake");
		CreepAnim.On(anim.Move, anim.State("damaged", 0.5f, true), "damaged");
		// Dying now also needs reachedCake to be off. With it on, the any-state transition below
		// plays open instead, and open's own DestroyUnit at 0.45 removes the horse without the
		// dead clip.
		anim.ToDead.AddCondition(IfNot, 0, "reachedCake");
		AnimatorStateTransition open = anim.C.AddAnyStateTransition(anim.State("open", 0.5f, false, CreepAnim.Event(0.45f, nameof(DestroyOnAnimCallback.DestroyUnit))));
		open.canTransitionToSelf = false;
		open.AddCondition(If, 0, "reachedCake");
		TrojanHorse horse = Creep<TrojanHorse>("TrojanHorse", 80, EnemySpeedTiers.tier2Slow, anim, u =>
		{
			// m_transformHP is 40 of the 80 max; Limping halves speed.
			u.m_transformHP = 40;
			u.m_transformBuff = Buff<EnemyBuff>("Limping", b => b.m_speedFactor = 0.5f);
			u.m_transformSound = Art.Sound("TrojanCrack");
		});

		// Segments have 1 HP, are not pooled and have no HP bar of their own. This prefab becomes
		// the centipede's m_segmentPrefab below.
		CentipedeSegment segment = Creep<CentipedeSegment>("CentipedeSegment", 1, EnemySpeedTiers.tier2Slow, new CreepAnim("CentipedeSegment"), u =>
		{
			// This replaces the Creeps/CentipedeSegment/Name key that Creep set. It works because
			// build runs after all of Creep's defaults.
			u.m_displayName = "Creeps/Centipede/Name";
			(u.m_picksUpCake, u.m_maxSlicesCarried, u.m_countsTowardsEnemiesKilled) = (false, 0, false);
		}, pool: false, hpBar: false);
		// destroyOnDeath false leaves the dead clip without DestroyUnit. The centipede gets 16
		// death-delay loops and the shared stun instead.
		Centipede centipede = Creep<Centipede>("Centipede", 300, EnemySpeedTiers.tier2Slow, new CreepAnim("Centipede", destroyOnDeath: false), u =>
		{
			(u.m_customHPPerBar, u.m_hpBarSegmentAmount, u.m_hpBarTicksPerLargeSegment) = (300, 50, 2);
			u.m_segmentPrefab = segment;
			// At most 6 segments, spaced 0.5 apart.
			u.m_maxSegmentCount = 6;
			u.m_distancePerSegment = 0.5f;
			u.m_buffsToShare = towerBuffs;
			u.m_upgradedDoughballKnockbackDistance = 1;
			u.m_deathDelayLoops = 16;
			u.m_deathStunBuff = stun;
		}, pool: false, hpBar: false);

		// The walk bool defaults to true, so the ant starts walking; clearing walk moves it to
		// stand, and setting walk again resumes walking.
		anim = new CreepAnim("BroAnt").Params(Bool, "walk", "drink");
		anim.C.parameters.Find(p => p.name == "walk").defaultBool = true;
		AnimatorState stand = anim.State("stand", 0.5f, true);
		CreepAnim.On(anim.Move, stand, "walk", false);
		CreepAnim.On(stand, anim.Move, "walk");
		// Enter finds the existing drink bool and adds no trigger. Drink is entered while the bool
		// is set and drops back to stand when it clears.
		CreepAnim.On(anim.Enter("drink", anim.State("drink", 0.5f, true)), stand, "drink", false);
		// throwRock is a new trigger. Its 1-long clip fires TriggerSound at 0.5 and returns to
		// stand once played.
		CreepAnim.Then(anim.Enter("throwRock", anim.State("throwRock", 1, false, CreepAnim.Event(0.5f, nameof(TriggerSoundFromAnim.TriggerSound)))), stand);
		BroAnt bro = Creep<BroAnt>("BroAnt", 400, EnemySpeedTiers.tier1Slowest, anim, u =>
		{
			(u.m_customHPPerBar, u.m_hpBarSegmentAmount, u.m_hpBarTicksPerLargeSegment) = (400, 50, 2);
			// Rocks leave from a point 0.5 above the origin.
			u.m_launchPointTransform = Child(u, "LaunchPoint", new Vector3(0, 0.5f)).transform;
			u.m_rockPickUpTime = u.m_rockThrowTime = 0.5f;
			u.m_throwableScanRadius = 1.5f;
			u.m_throwProjectile = Projectile("BroAntRock");
			// Rocks fly at speed 6, deal no damage and stun the structure they hit for 5.
			u.m_throwProjectileProps = Props(6, Buff<StructureBuff>("Rocked", b => (b.m_stunned, b.m_duration) = (true, 5)));
			u.m_throwSelfStun = stun;
			u.m_drinkTimeInterval = 10;
			// m_drinkTimeInterval is 10. The drink buff stuns for 2 and restores 1 HP per game
			// loop.
			u.m_drinkBuff = Buff<EnemyBuff>("Drink", b => (b.m_stunned, b.m_duration, b.m_hpRestoredPerGameLoop) = (true, 2, 1));
			// The RockThrow clip goes on the sprite child, where the throw clip's TriggerSound
			// event arrives.
			Build.Add<TriggerSoundFromAnim>(u.m_spriteRenderer.gameObject).m_sounds.Add(Art.Sound("RockThrow"));
		}, pool: false, hpBar: false);

		// The queen's moving state is fly, and her dead clip carries no DestroyUnit.
		anim = new CreepAnim("QueenAnt", "fly", destroyOnDeath: false);
		// Each trigger plays its state once for the given length, then returns to flying. For
		// example, grabCake lasts 2, the same as m_grabCakeTime below.
		foreach ((string trigger, float length) in new[] { ("layEggs", 1f), ("grabCake", 2f), ("grabSlice", 0.5f) })
		{
			CreepAnim.Then(anim.Enter(trigger, anim.State(trigger, length, false)), anim.Move);
		}
		QueenAnt queen = Creep<QueenAnt>("QueenAnt", 500, EnemySpeedTiers.antQueen, anim, u =>
		{
			(u.m_customHPPerBar, u.m_hpBarSegmentAmount, u.m_hpBarTicksPerLargeSegment) = (500, 50, 2);
			u.m_pathingType = PathingType.flyer;
			u.m_spawnPointPrefab = EggSpawnPoint();
			// The inline spawn data has one spawn point, QueenAntEggs, index 0, with ten nights, n
			// = 0 to 9. Each night is one wave of 2 from the Ant swarm with delays of 1.5. For n =
			// 0 the text is <SpawnNight index="0"><SpawnWave count="2" .../></SpawnNight>.
			u.m_spawnDataFile = new TextAsset("<SpawnPoints><SpawnPoint name=\"QueenAntEggs\" index=\"0\">" + string.Concat(Enumerable.Range(0, 10).Select(n =>
				"<SpawnNight index=\"" + n + "\"><SpawnWave count=\"2\" spawnDelay=\"1.5\" waveDelay=\"1.5\" swarmPattern=\"Ant\"/></SpawnNight>")) +
				"</SpawnPoint></SpawnPoints>") { name = "QueenAntEggs" };
			u.m_eggDropSound = Art.Sound("EggDrop");
			u.m_eggDropBuff = dazed;
			u.m_eggDropSpawnDelay = 1;
			u.m_grabCakeTime = 2;
			u.m_grabCakeTimeTilPoof = 1;
			u.m_cakePoofLoops = 8;
			u.m_cakePoof = Poof();
			u.m_deathDelayLoops = 16;
			u.m_deathStunBuff = stun;
		}, pool: false, hpBar: false);

		// For each creep, in this array's order, this builds its one- and three-creep swarm
		// patterns and its almanac page. The page lists the towers named here.
		foreach ((EnemyUnit creep, string[] towers) in new (EnemyUnit, string[])[]
		{
			(ant, new[] { "StrawberryShooter", "Cleaver" }), (fly, new[] { "StrawberryShooter" }), (spider, new[] { "WatermelonCatapult" }),
			(grasshopper, new[] { "CarrotTower" }), (worm, new[] { "Cleaver" }), (crab, new[] { "Frosting" }), (snail, new[] { "Frosting" }),
			(caterpillar, new[] { "StrawberryShooter" }), (horse, new[] { "WatermelonCatapult" }), (centipede, new[] { "RollingPin" }),
			(bro, new[] { "CarrotTower" }), (queen, new[] { "StrawberryShooter" }),
		})
		{
			Swarm(creep.m_id, creep);
			// The three points form a triangle: one 0.25 above the origin, and two 0.25 to either
			// side and 0.125 below.
			Swarm(creep.m_id + "3", creep, new Vector2(0, 0.25f), new Vector2(-0.25f, -0.125f), new Vector2(0.25f, -0.125f));
			CreepAlmanacData page = ScriptableObject.CreateInstance<CreepAlmanacData>();
			page.name = creep.m_id;
			page.m_creep = creep;
			page.m_name = creep.m_displayName;
			// The description key follows the same Creeps/<id>/ form as the Name key set in Creep.
			page.m_description = "Creeps/" + creep.m_id + "/Description";
			page.m_image = Art.Sprite(creep.m_id + "Page");
			// Tower names that load nothing drop out through Unity's null test.
			page.m_effectiveTowers = towers.Select(t => UnityEngine.Resources.Load<Tower>("Prefabs/Units/" + t)).Where(t => t).ToList();
			creep.m_almanacPage = page;
			Engine.RegisterResource("Almanac/Creeps/" + creep.m_id, page);
		}
		// Each tower page lists the swarms its damage suits, as the creep pages above name that tower.
		foreach ((StructureUnit tower, string[] swarms) in new (StructureUnit, string[])[]
		{
			(Units.StrawberryShooter, new[] { "Ant", "Fly" }), (Units.Frosting, new[] { "CrabApple", "RocketSnail" }),
			(Units.WatermelonCatapult, new[] { "Spider", "TrojanHorse" }), (Units.Cleaver, new[] { "Ant", "Worm" }),
			(Units.CarrotTower, new[] { "Grasshopper", "BroAnt" }), (Units.RollingPin, new[] { "Centipede" }),
		})
		{
			// Each listed tower must already have an almanac page, or this line throws a
			// NullReferenceException.
			tower.m_almanacPage.m_mostEffectiveAgainstList = swarms.Select(s => UnityEngine.Resources.Load<SwarmPattern>("Prefabs/SwarmPatterns/" + s)).ToList();
		}
		// This runs after the loop so that the Ant3 pattern it loads has been registered.
		horse.m_swarmToSpawnOnDeath = UnityEngine.Resources.Load<SwarmPattern>("Prefabs/SwarmPatterns/Ant3");
	}

	/// <summary>
	/// u is assigned inside the BuildPrefab callback, so the unit returned is the one that callback
	/// built. Build runs last and can read or override every default set before it.
	/// </summary>
	static T Creep<T>(string id, int hp, EnemySpeedTiers tier, CreepAnim anim, Action<T> build, bool pool = true, bool hpBar = true) where T : EnemyUnit
	{
		T u = null;
		Engine.RegisterResource("Prefabs/Units/" + id, Engine.BuildPrefab(id, go =>
		{
			// The defaults include a death time of 0.5, equal to the dead clip's length in
			// CreepAnim.
			u = Build.Add<T>(go);
			(u.m_id, u.m_displayName, u.m_maxHP, u.m_speedTier, u.m_poolUnit, u.m_deathTime) = (id, "Creeps/" + id + "/Name", hp, tier, pool, 0.5f);
			u.m_circleCollider = Build.Add<SyncColliderCircle>(go);
			u.m_circleCollider.m_radius = 0.3f;
			// The sprite child holds the renderer, the Animator and DestroyOnAnimCallback
			// together, so DestroyUnit events from its clips reach that callback.
			GameObject sprite = Child(u, "Sprite");
			u.m_spriteRenderer = sprite.AddComponent<SpriteRenderer>();
			u.m_spriteRenderer.sprite = Art.Sprite(id);
			u.m_animator = sprite.AddComponent<Animator>();
			u.m_animator.runtimeAnimatorController = anim.C;
			Build.Add<DestroyOnAnimCallback>(sprite);
			// Every Bool parameter except useB is parsed into AnimParams. Each bool a creep's
			// animator declares must therefore name an AnimParams member, or Enum.Parse throws.
			// For the trojan horse this yields dead, hasCake, damaged and reachedCake.
			u.m_animBoolsToReset = anim.C.parameters.Where(p => p.type == Bool && p.name != nameof(AnimParams.useB)).Select(p => Enum.Parse<AnimParams>(p.name)).ToList();
			u.m_cakeAttachPoints.Add(Child(u, "CakeAttachPoint", new Vector3(0, 0.35f)).transform);
			// Creeps built with hpBar false get no bar here. Those are the segment, the centipede,
			// the bro ant and the queen, and the last three set custom per-bar values instead.
			if (hpBar)
			{
				(u.m_statusBarOffset, u.m_statusBarSize) = (new Vector3(0, 0.6f), new Vector2(60, 10));
				GameObject barObject = Child(u, "HPBar");
				// The world-space canvas is scaled by 0.01, so 100 canvas units span one world
				// unit.
				barObject.AddComponent<RectTransform>().localScale = new Vector3(0.01f, 0.01f, 1);
				barObject.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
				HPBar bar = Build.Add<HPBar>(barObject);
				bar.m_segmented = false;
				bar.m_rectTransform = (RectTransform)bar.transform;
				bar.m_sliders.Add(Build.Node(bar, "Bar").AddComponent<Slider>());
				bar.m_overlaySlider = Build.Node(bar, "Overlay").AddComponent<Slider>();
			}
			// Build runs last, after the collider, sprite, animator and HP bar exist, so it can
			// add children to the sprite object.
			build(u);
		}));
		return u;
	}

	/// <summary>
	/// Creates a new object under parent, keeping local coordinates, at a local position that is
	/// the origin by default.
	/// </summary>
	static GameObject Child(Component parent, string name, Vector3 at = default)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = at;
		return go;
	}

	/// <summary>
	/// With no points given, the pattern gets one point at the origin. Every point gets the same
	/// creep, so a three-point pattern holds three of it.
	/// </summary>
	static void Swarm(string id, EnemyUnit creep, params Vector2[] points)
	{
		Engine.RegisterResource("Prefabs/SwarmPatterns/" + id, Engine.BuildPrefab(id, go =>
		{
			SwarmPattern s = Build.Add<SwarmPattern>(go);
			s.m_id = id;
			s.m_debugTexture = Art.Sprite(id);
			// Points are numbered from 1, so the triangle gives Point1, Point2 and Point3.
			s.m_swarmPoints = (points.Length > 0 ? points : new[] { Vector2.zero }).Select((p, i) => Child(s, "Point" + (i + 1), p).transform).ToList();
			s.m_creeps = s.m_swarmPoints.Select(p => creep).ToList();
		}));
	}

	/// <summary>
	/// Builds a one-component prefab and sets its id before set runs. It returns that component
	/// from the built prefab.
	/// </summary>
	static T Buff<T>(string id, Action<T> set) where T : Buff => Engine.BuildPrefab(id, go =>
	{
		T b = Build.Add<T>(go);
		b.m_id = id;
		set(b);
	}).GetComponent<T>();

	/// <summary>
	/// A pooled projectile on the Projectile layer, with a 0.1 collider and its own blank sprite.
	/// It is registered under Prefabs/Units like the creeps.
	/// </summary>
	static ProjectileUnit Projectile(string id)
	{
		GameObject prefab = Engine.BuildPrefab(id, go =>
		{
			go.layer = LayerMask.NameToLayer("Projectile");
			ProjectileUnit p = Build.Add<ProjectileUnit>(go);
			(p.m_id, p.m_poolUnit) = (id, true);
			p.m_circleCollider = Build.Add<SyncColliderCircle>(go);
			p.m_circleCollider.m_radius = 0.1f;
			p.m_spriteRenderer = Child(p, "Sprite").AddComponent<SpriteRenderer>();
			p.m_spriteRenderer.sprite = Art.Sprite(id);
		});
		Engine.RegisterResource("Prefabs/Units/" + id, prefab);
		return prefab.GetComponent<ProjectileUnit>();
	}

	// A harmless shot at a tower: it only lands the buff.
	static ProjectileProps Props(float speed, Buff impactBuff) => new ProjectileProps
	{
		m_speed = speed, m_damage = 0, m_projectileType = ProjectileType.homing, m_impactBuff = impactBuff,
	};

	/// <summary>
	/// A sprite and a VisualFX whose animator has one 0.5-long poof state.
	/// </summary>
	static VisualFX Poof() => Engine.BuildPrefab("CakePoof", go =>
	{
		go.AddComponent<SpriteRenderer>().sprite = Art.Sprite("CakePoof");
		VisualFX fx = Build.Add<VisualFX>(go);
		fx.m_animator = go.AddComponent<Animator>();
		fx.m_animator.runtimeAnimatorController = new RuntimeAnimatorController { name = "CakePoof" };
		fx.m_animator.runtimeAnimatorController.AddState("poof", new AnimationClip { name = "poof", length = 0.5f });
	}).GetComponent<VisualFX>();

	// Where the queen lays eggs: a dynamic spawn point (no path lines) whose eggs hatch one by one as its creeps come out.
	static SpawnPoint EggSpawnPoint() => Engine.BuildPrefab("QueenAntEggSpawnPoint", go =>
	{
		SpawnPoint spawn = Build.Add<SpawnPoint>(go);
		spawn.m_displayPathingVisuals = false;
		spawn.m_spriteRenderer = go.AddComponent<SpriteRenderer>();
		spawn.m_spriteRenderer.sprite = Art.Sprite("QueenAntEggs");
		// Each line is a PathingLine child with its LineRenderer. Unlike the level spawn point's
		// lines, none gets a material, width or depth offset.
		PathingLine Line(string name)
		{
			PathingLine line = Build.Add<PathingLine>(Child(spawn, name));
			line.m_lineRenderer = line.gameObject.AddComponent<LineRenderer>();
			return line;
		}
		(spawn.m_pathingLine, spawn.m_flyerPathingLine, spawn.m_grasshopperPathingLine) = (Line("PathingLine"), Line("FlyerPathingLine"), Line("GrasshopperPathingLine"));
		Canvas canvas = Child(spawn, "UI").AddComponent<Canvas>();
		canvas.gameObject.AddComponent<RectTransform>().localScale = new Vector3(0.01f, 0.01f, 1);
		canvas.renderMode = RenderMode.WorldSpace;
		// The path length label starts hidden; the spawn point UI here is left visible.
		spawn.m_pathLengthLabel = Build.Hide(Build.Control<UILabel>(canvas, "PathLength"));
		spawn.m_spawnPointUI = Build.Control<SpawnPointUI>(canvas, "SpawnPointUI");
		spawn.m_spawnPointUI.m_previewWave = UnityEngine.Object.Instantiate(Prefabs.SpawnPreviewWave, spawn.m_spawnPointUI.transform);
		spawn.m_spawnPointUI.m_previewWave.name = "PreviewWave";
		spawn.m_queenEggs = Build.Add<QueenAntEggs>(go);
		// One egg controller: egg loops until the eggHatch trigger, hatch plays once, then hatched
		// loops.
		RuntimeAnimatorController egg = new RuntimeAnimatorController { name = "QueenAntEgg" };
		egg.AddParameter(nameof(AnimTriggers.eggHatch), Trigger);
		AnimatorState unhatched = egg.AddState("egg", new AnimationClip { name = "egg", length = 0.5f, isLooping = true });
		AnimatorState hatch = egg.AddState("hatch", new AnimationClip { name = "hatch", length = 0.5f });
		unhatched.AddTransition(hatch).AddCondition(If, 0, nameof(AnimTriggers.eggHatch));
		CreepAnim.Then(hatch, egg.AddState("hatched", new AnimationClip { name = "hatched", length = 0.5f, isLooping = true }));
		// Two eggs, i = 1 and 2, sit at x = 0.25·i − 0.375, that is −0.125 and 0.125. Both share
		// the one controller.
		spawn.m_queenEggs.m_eggAnimators = Enumerable.Range(1, 2).Select(i =>
		{
			GameObject e = Child(spawn, "Egg" + i, new Vector3(0.25f * i - 0.375f, 0));
			e.AddComponent<SpriteRenderer>().sprite = Art.Sprite("QueenAntEgg");
			Animator a = e.AddComponent<Animator>();
			a.runtimeAnimatorController = egg;
			return a;
		}).ToList();
	}).GetComponent<SpawnPoint>();
}

// A creep's animator controller: the moving state (the default), carrying cake (hasCake) and dying (dead, from any state; its
// clip ends with DestroyUnit unless the creep's death is delayed), plus the creep's own states.
sealed class CreepAnim
{
	public readonly RuntimeAnimatorController C;
	public readonly AnimatorState Move, Carry, Dead;
	/// <summary>
	/// ToDead is exposed so that a creep can add conditions to dying, as the trojan horse does with
	/// reachedCake.
	/// </summary>
	public readonly AnimatorStateTransition ToDead;

	/// <summary>
	/// dead and hasCake are declared first, so every creep's animator has them. Move and Carry
	/// switch on hasCake both ways, and dead reaches Dead from any state except Dead itself.
	/// </summary>
	public CreepAnim(string name, string move = "walk", bool destroyOnDeath = true)
	{
		C = new RuntimeAnimatorController { name = name };
		Params(Bool, "dead", "hasCake");
		Move = State(move, 0.5f, true);
		Carry = State("carry", 0.5f, true);
		// With destroyOnDeath set, DestroyUnit fires at 0.45, just before the 0.5 clip ends.
		Dead = State("dead", 0.5f, false, destroyOnDeath ? new[] { Event(0.45f, nameof(DestroyOnAnimCallback.DestroyUnit)) } : new AnimationEvent[0]);
		On(Move, Carry, "hasCake");
		On(Carry, Move, "hasCake", false);
		ToDead = C.AddAnyStateTransition(Dead);
		ToDead.canTransitionToSelf = false;
		ToDead.AddCondition(If, 0, "dead");
	}

	/// <summary>
	/// Adds each name as a parameter of one type and returns this, so calls chain.
	/// </summary>
	public CreepAnim Params(AnimatorControllerParameterType type, params string[] names)
	{
		foreach (string n in names)
		{
			C.AddParameter(n, type);
		}
		return this;
	}

	/// <summary>
	/// Each state gets its own new clip named after it, with the given length, looping and events.
	/// </summary>
	public AnimatorState State(string name, float length, bool loop, params AnimationEvent[] events)
	{
		AnimationClip clip = new AnimationClip { name = name, length = length, isLooping = loop };
		foreach (AnimationEvent e in events)
		{
			clip.AddEvent(e);
		}
		return C.AddState(name, clip);
	}

	// Entered from any state but dying when `param` (a trigger, added here, or a bool) is set.
	public AnimatorState Enter(string param, AnimatorState state)
	{
		// A trigger is added only when no parameter has this name, so an existing bool, such as
		// the bro ant's drink, is reused as it is.
		if (!C.parameters.Exists(p => p.name == param))
		{
			Params(Trigger, param);
		}
		AnimatorStateTransition t = C.AddAnyStateTransition(state);
		t.canTransitionToSelf = false;
		t.AddCondition(If, 0, param);
		// The IfNot dead condition keeps a dying creep from being pulled into this state.
		t.AddCondition(IfNot, 0, "dead");
		return state;
	}

	/// <summary>
	/// The transition is taken when the parameter is on, or off when value is false; If and IfNot
	/// ignore the 0 threshold.
	/// </summary>
	public static void On(AnimatorState from, AnimatorState to, string param, bool value = true) => from.AddTransition(to).AddCondition(value ? If : IfNot, 0, param);
	/// <summary>
	/// The transition has no conditions and leaves on exit time only, once the clip has played.
	/// </summary>
	public static void Then(AnimatorState from, AnimatorState to) => from.AddTransition(to).hasExitTime = true;
	/// <summary>
	/// Makes an event that calls the function by name at the given time into the clip.
	/// </summary>
	public static AnimationEvent Event(float time, string function) => new AnimationEvent { time = time, functionName = function };
}
