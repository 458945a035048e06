// Prefabs the UI and the systems instantiate: list items, leaderboard rows, spawn previews, tooltip, text kickers, radial menu,
// egg-carton birds, HP-bar ticks, placement/targeting sprites, the footprint visual, and the platform plugins' objects.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Each field holds one prefab that Create builds; all stay null until Create has run, so any
/// reader must come after it.
/// </summary>
public static class Prefabs
{
	public static LeaderboardEntry LeaderboardEntry;
	public static UIListItemButton ListButton;
	public static SpawnPreviewWave SpawnPreviewWave;
	public static TowerAlmanacButton TowerAlmanacButton;
	public static ChallengeLevelListButton ChallengeLevelListButton;
	public static WaveConfig WaveConfig;
	public static AllWavesSpawnWave AllWavesSpawnWave;
	public static TextKicker FlourKicker, SpiceKicker;
	public static UIImage CartonEggbird, FloatingEggbird, HPBarSegment;
	public static GameObject Tooltip, RadialMenu, BouncingArrow, PlacementImage, TargetingSprite, FootprintVisual, Steamworks, JumpPlugin;

	internal static void Create()
	{
		// The rank, name and score labels each get a Shadow component on their own object.
		LeaderboardEntry = Prefab<LeaderboardEntry>("LeaderboardEntry", e =>
		{
			foreach (UILabel label in new[] { e.m_rankLabel, e.m_nameLabel, e.m_scoreLabel })
			{
				label.gameObject.AddComponent<Shadow>();
			}
		});
		ListButton = Prefab<UIListItemButton>("ListButton", b => Click(b, b.OnListItemClick));
		// The prefab is built around a UIButton, the SpawnPreviewWave component is added inside
		// the callback, and GetComponent then fetches it from the returned button, so the field
		// holds the added component rather than the button.
		SpawnPreviewWave = Prefab<UIButton>("SpawnPreviewWave", b =>
		{
			SpawnPreviewWave wave = b.gameObject.AddComponent<SpawnPreviewWave>();
			wave.m_spawnButton = b;
			Fill(wave);
			Hide(wave.m_newCreepImage);
			Click(b, wave.SpawnPreviewWaveButtonClick);
		}).GetComponent<SpawnPreviewWave>();
		TowerAlmanacButton = Prefab<UIButton>("TowerAlmanacButton", b =>
		{
			TowerAlmanacButton tower = b.gameObject.AddComponent<TowerAlmanacButton>();
			tower.m_button = b;
			Fill(tower);
			Click(b, tower.TowerAlmanacButtonClick);
		}).GetComponent<TowerAlmanacButton>();
		ChallengeLevelListButton = Prefab<ChallengeLevelListButton>("ChallengeLevelListButton", b =>
		{
			Hide(b.m_selectedBacking);
			Click(b, b.OnListItemClick);
		});
		WaveConfig = Prefab<WaveConfig>("WaveConfig", w =>
		{
			// The three edit boxes and the swarm dropdown are wired through Bound, which finds
			// each static handler below by nameof, so renaming a handler keeps the binding in
			// step.
			Edited(w.m_countEditBox, Bound<UnityAction<string>>(w, typeof(Prefabs), nameof(CountEdited)));
			Edited(w.m_spawnDelayEditBox, Bound<UnityAction<string>>(w, typeof(Prefabs), nameof(SpawnDelayEdited)));
			Edited(w.m_waveDelayEditBox, Bound<UnityAction<string>>(w, typeof(Prefabs), nameof(WaveDelayEdited)));
			Picked(w.m_swarmPatternDropdown, Bound<UnityAction<int>>(w, typeof(Prefabs), nameof(SwarmPatternPicked)));
		});
		// SpawnPreviewWave is read here, so it must be assigned earlier in Create; moved below
		// this line, the spawn-wave prefab would get null.
		AllWavesSpawnWave = Prefab<AllWavesSpawnWave>("AllWavesSpawnWave", w => w.m_spawnWavePrefab = SpawnPreviewWave.gameObject);
		FlourKicker = Kicker("FlourKicker");
		SpiceKicker = Kicker("SpiceKicker");
		CartonEggbird = Prefab<UIImage>("CartonEggbird");
		FloatingEggbird = Prefab<UIImage>("FloatingEggbird");
		HPBarSegment = Prefab<UIImage>("HPBarSegment");
		// Root has already added a RectTransform, which is why the cast below holds; the tooltip
		// is 300 by 80 with its Text on a child node, and it starts inactive.
		Tooltip = Root("Tooltip", go =>
		{
			go.AddComponent<Image>();
			UITooltip tooltip = go.AddComponent<UITooltip>();
			tooltip.m_rect = (RectTransform)go.transform;
			tooltip.m_rect.sizeDelta = new Vector2(300, 80);
			tooltip.m_textComponent = Node(go.transform, "Text").AddComponent<Text>();
			go.SetActive(false);
		});
		RadialMenu = Root("RadialMenu", go =>
		{
			go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
			RadialMenu menu = go.AddComponent<RadialMenu>();
			menu.m_offset = new Vector3(0, 0.5f, -1);
			// Eight CommandButton controls are made under the menu; each gets its click wired to
			// its own handler and is listed in the menu in creation order.
			foreach (CommandButton b in Controls<CommandButton>(go.transform, "CommandButton", 8))
			{
				Click(b, b.CommandButtonClick);
				menu.m_commandButtons.Add(b);
			}
		});
		BouncingArrow = Engine.BuildPrefab("BouncingArrow", go => go.AddComponent<SpriteRenderer>().sprite = Art.Sprite("Arrow"));
		PlacementImage = Engine.BuildPrefab("PlacementImage", go => go.AddComponent<SpriteRenderer>());
		TargetingSprite = Engine.BuildPrefab("TargetingSprite", go => go.AddComponent<SpriteRenderer>());
		// The FootprintVisual is given the SpriteRenderer added on the same object.
		FootprintVisual = Engine.BuildPrefab("FootprintVisual", go =>
			go.AddComponent<FootprintVisual>().m_spriteRenderer = go.AddComponent<SpriteRenderer>());
		Steamworks = Engine.BuildPrefab("Steamworks", go => go.AddComponent<SteamManager>());
		JumpPlugin = Engine.BuildPrefab("JumpPlugin", go =>
		{
			go.AddComponent<JumpPlugin>();
			go.AddComponent<PlayFabManager>();
		});
	}

	/// <summary>
	/// Adds a RectTransform before the caller's build step, so that components added there, and
	/// casts of transform, find a RectTransform.
	/// </summary>
	static GameObject Root(string name, System.Action<GameObject> build) => Engine.BuildPrefab(name, go =>
	{
		go.AddComponent<RectTransform>();
		build(go);
	});

	/// <summary>
	/// A text kicker is a world-space canvas carrying a TextKicker; the component, not the object,
	/// is returned.
	/// </summary>
	static TextKicker Kicker(string name) => Root(name, go =>
	{
		go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		Fill(go.AddComponent<TextKicker>());
	}).GetComponent<TextKicker>();

	/// <summary>
	/// The handlers take the config first so that Bound can tie each one to a single WaveConfig;
	/// the text and index arguments only match the event signatures and are ignored.
	/// </summary>
	static void CountEdited(WaveConfig w, string text) => w.CountEditConfirm();
	static void SpawnDelayEdited(WaveConfig w, string text) => w.SpawnDelayEditConfirm();
	static void WaveDelayEdited(WaveConfig w, string text) => w.WaveDelayEditConfirm();
	static void SwarmPatternPicked(WaveConfig w, int index) => w.SwarmPatternDropdownValueChanged();
}
