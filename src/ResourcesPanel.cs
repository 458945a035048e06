/*
 * Shows the player's workers as eggbird images in a carton, plus floating eggbirds that drift
 * during a night rest and return the worker when it ends, along with flour and spice counts and
 * the spice tutorials. InitializeResourcesUI builds one carton image and one floating image per
 * worker, up to the number of attach points, and sets the flag that UpdateResourcesUI waits for.
 * At night EggbirdBeginRest records a rest in three parallel lists; FrameUpdate moves each
 * floating bird and, once the game loop reaches the stored wake loop, hides it and adds the worker
 * back. Reset destroys the images and clears that state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourcesPanel : UIControl
{
	/// <summary>
	/// Length of a night rest; converted to game loops for the wake check and used as seconds for
	/// the drift animation.
	/// </summary>
	public FixedPoint m_eggbirdRestTime;

	public GameObject m_cartonEggbirdPrefab;

	public GameObject m_floatingEggbirdPrefab;

	public GameObject m_tutorialBouncingArrow;

	public Sprite m_cartonOpenSprite;

	public Sprite m_cartonOpen4EggSprite;

	public Sprite m_cartonOpen1EggSprite;

	public Sprite m_cartonClosedSprite;

	public List<Transform> m_eggAttachPoints;

	public string m_flourTooltip;

	public string m_flourTomorrowString;

	public float m_eggWakeAnimTime;

	public float m_eggbirdFidgetDelay;

	public float m_eggbirdFidgetDelayRand;

	public float m_iPhoneXEggbirdXPos;

	public UIControl m_eggCarton;

	public RectTransform m_eggCartonBackRow;

	public RectTransform m_eggCartonFrontRow;

	public RectTransform m_floatingEggTopAnchor;

	public RectTransform m_floatingEggBottomAnchor;

	public UIButton m_cartonButton;

	public UIImage m_eggCartonBG;

	public UIControl m_flourPanel;

	public UILabel m_flourLabel;

	public UIControl m_spicePanel;

	public UILabel m_spiceLabel;

	public TutorialPanel m_spiceTutorialPanel;

	public AudioData m_cartonOpenSound;

	public AudioData m_cartonCloseSound;

	public const float C_FLASH_TIME = 0.3125f;

	private bool m_initialized;

	/// <summary>
	/// Toggled only by EggCartonOpen and EggCartonClose.
	/// </summary>
	private bool m_cartonOpen = true;

	private float m_nextFidgetTime;

	/// <summary>
	/// Carton images, one per worker slot; index i is shown when the player has more than i
	/// workers.
	/// </summary>
	private List<UIImage> m_cartonEggbirds = new List<UIImage>();

	private List<UIImage> m_floatingEggbirds = new List<UIImage>();

	/// <summary>
	/// These three lists are parallel: entry n holds the wake game loop, the wake time in seconds
	/// and the index into m_floatingEggbirds of one resting worker, so every add and remove must
	/// touch all three.
	/// </summary>
	private List<int> m_sleepingWorkerWakeUpLoops = new List<int>();

	private List<float> m_sleepingWorkerWakeUpTimes = new List<float>();

	private List<int> m_sleepingWorkerIndexes = new List<int>();

	private bool m_playingNoticeMeAnim;

	private int m_eggbirdRestLoops;

	/// <summary>
	/// Next floating image to use for a new rest; it wraps to zero, so images are reused in a ring.
	/// </summary>
	private int m_sleepingWorkerNextAvailableIndex;

	/// <summary>
	/// Spice count seen by the previous UpdateResourcesUI, used to detect an increase.
	/// </summary>
	private int m_lastUpgradiumCount;

	private GameObject m_spiceTutorialBouncingArrow;

	public static Color C_FLASH_COLOR = new Color(0.35f, 1f, 0.35f, 1f);

	public override void LanguageChanged()
	{
		base.LanguageChanged();
		if (GameSystem.Get().m_levelLoaded && GetVisibleInHierarchy())
		{
			UpdateResourcesUI();
		}
	}

	public void Reset()
	{
		// Clearing the flag makes UpdateResourcesUI do nothing until InitializeResourcesUI
		// rebuilds the images destroyed below.
		m_initialized = false;
		m_cartonOpen = true;
		for (int i = 0; i < m_cartonEggbirds.Count; i++)
		{
			UnityEngine.Object.Destroy(m_cartonEggbirds[i].gameObject);
		}
		m_cartonEggbirds.Clear();
		for (int j = 0; j < m_floatingEggbirds.Count; j++)
		{
			UnityEngine.Object.Destroy(m_floatingEggbirds[j].gameObject);
		}
		m_floatingEggbirds.Clear();
		m_sleepingWorkerWakeUpLoops.Clear();
		m_sleepingWorkerWakeUpTimes.Clear();
		m_sleepingWorkerIndexes.Clear();
		m_sleepingWorkerNextAvailableIndex = 0;
		m_playingNoticeMeAnim = false;
		HideSpiceTutorial2();
	}

	public void InitializeResourcesUI()
	{
		m_spicePanel.SetVisible(visible: false);
		// Stored once so each EggbirdBeginRest can add a whole number of loops to the current game
		// loop.
		m_eggbirdRestLoops = m_eggbirdRestTime.ToGameLoops();
		// On wider than 16:9 iPhone screens both floating anchors get the same configured x, so
		// the drift path runs straight up and down at that position.
		if (Application.platform == RuntimePlatform.IPhonePlayer && GameSystem.Get().m_widerThan16by9)
		{
			Vector2 anchoredPosition = m_floatingEggTopAnchor.anchoredPosition;
			anchoredPosition.x = m_iPhoneXEggbirdXPos;
			m_floatingEggTopAnchor.anchoredPosition = anchoredPosition;
			anchoredPosition = m_floatingEggBottomAnchor.anchoredPosition;
			anchoredPosition.x = m_iPhoneXEggbirdXPos;
			m_floatingEggBottomAnchor.anchoredPosition = anchoredPosition;
		}
		int workerCount = Level.Get().m_workerCount;
		// One carton image and one floating image per worker, capped by the attach points; with 6
		// workers and 4 points only 4 pairs exist.
		for (int i = 0; i < m_eggAttachPoints.Count && i < workerCount; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(m_cartonEggbirdPrefab);
			// Even indexes go in the back row and odd ones in the front row, so the birds
			// alternate rows across the carton.
			if (i % 2 == 0)
			{
				gameObject.transform.SetParent(m_eggCartonBackRow, worldPositionStays: false);
			}
			else
			{
				gameObject.transform.SetParent(m_eggCartonFrontRow, worldPositionStays: false);
			}
			gameObject.transform.SetSiblingIndex(i + 1);
			gameObject.transform.localPosition = m_eggAttachPoints[i].transform.localPosition;
			UIImage uIImage = gameObject.GetComponent<UIImage>();
			m_cartonEggbirds.Add(uIImage);
			gameObject = UnityEngine.Object.Instantiate(m_floatingEggbirdPrefab);
			gameObject.transform.SetParent(m_floatingEggTopAnchor, worldPositionStays: false);
			UIImage component = gameObject.GetComponent<UIImage>();
			m_floatingEggbirds.Add(component);
			component.SetVisible(visible: false);
		}
		// Opens silently so the carton sprite and visible birds match the worker count before the
		// first update.
		EggCartonOpen(playSound: false);
		m_initialized = true;
	}

	public void FrameUpdate()
	{
		if (!GetVisibleInHierarchy())
		{
			return;
		}
		GameSystem gameSystem = GameSystem.Get();
		Level level = Level.Get();
		m_spiceTutorialPanel.FrameUpdate();
		if (m_spiceTutorialPanel.m_hasBeenClicked)
		{
			m_spiceTutorialPanel.SetVisible(visible: false);
		}
		// Fidgets run only by day, in a loaded level, while the current day is within the gold
		// list, while the notice-me animation is off and once the random delay has passed.
		if (gameSystem.m_isDay && (bool)level && gameSystem.m_currentDay <= level.m_goldPerDay.Count && !m_playingNoticeMeAnim && Time.time >= m_nextFidgetTime)
		{
			int workers = Player.Get().m_resources.workers;
			if (workers > 0)
			{
				int num = 0;
				// Picks one of three fidgets: a single or double blink, a happy animation, or a
				// hop.
				switch (UnityEngine.Random.Range(0, 3))
				{
				case 0:
				{
					num = UnityEngine.Random.Range(0, workers);
					int num2 = UnityEngine.Random.Range(0, 2);
					AnimationSystem.TriggerAnim(m_cartonEggbirds[num].m_animator, (num2 == 0) ? AnimTriggers.blinkSingle : AnimTriggers.blinkDouble);
					break;
				}
				case 1:
					num = UnityEngine.Random.Range(0, workers);
					AnimationSystem.TriggerAnim(m_cartonEggbirds[num].m_animator, AnimTriggers.happy);
					break;
				case 2:
				{
					int num3 = UnityEngine.Random.Range(0, 2);
					// Fewer than three workers always gives a single hop; otherwise half the time
					// num4 comes from Random.Range(0, workers - 3) and bird num4 hops right while
					// bird num4 + 2 hops left, so with 5 workers the pair is 0 and 2 or 1 and 3.
					if (workers < 3 || num3 == 0)
					{
						num = UnityEngine.Random.Range(0, workers);
						AnimationSystem.TriggerAnim(m_cartonEggbirds[num].m_animator, AnimTriggers.hop);
					}
					else
					{
						int num4 = UnityEngine.Random.Range(0, workers - 3);
						AnimationSystem.TriggerAnim(m_cartonEggbirds[num4].m_animator, AnimTriggers.hopRight);
						AnimationSystem.TriggerAnim(m_cartonEggbirds[num4 + 2].m_animator, AnimTriggers.hopLeft);
					}
					break;
				}
				}
			}
			// The next fidget is scheduled even with no workers, so this branch is not retried
			// every frame.
			m_nextFidgetTime = Time.time + m_eggbirdFidgetDelay + UnityEngine.Random.Range(0f, m_eggbirdFidgetDelayRand);
		}
		else
		{
			// Reached by day when no fidget is due; the rest handling below runs only at night.
			if (gameSystem.m_isDay)
			{
				return;
			}
			int gameLoop = gameSystem.m_gameLoop;
			// Walks backward so RemoveAt does not shift entries not yet checked; each finished
			// rest hides its bird and returns one worker to the player.
			for (int num5 = m_sleepingWorkerWakeUpLoops.Count - 1; num5 >= 0; num5--)
			{
				if (gameLoop >= m_sleepingWorkerWakeUpLoops[num5])
				{
					int index = m_sleepingWorkerIndexes[num5];
					m_floatingEggbirds[index].SetVisible(visible: false);
					m_sleepingWorkerWakeUpLoops.RemoveAt(num5);
					m_sleepingWorkerWakeUpTimes.RemoveAt(num5);
					m_sleepingWorkerIndexes.RemoveAt(num5);
					Player.Get().ModifyWorkers(1);
				}
			}
			// Without any created images there is nothing to move or show.
			if (m_cartonEggbirds.Count <= 0 || m_floatingEggbirds.Count <= 0)
			{
				return;
			}
			// Only as many rests as there are carton images are animated.
			int num6 = Mathf.Min(m_sleepingWorkerWakeUpLoops.Count, m_cartonEggbirds.Count);
			for (int i = 0; i < num6; i++)
			{
				// t falls from 1 at rest start to 0 at wake time, so the bird moves from the
				// bottom anchor to the top; with a 4 second rest and 1 second left, t is 0.25, a
				// quarter of the way down from the top.
				float t = (m_sleepingWorkerWakeUpTimes[i] - Time.time) / (float)m_eggbirdRestTime;
				Vector2 anchoredPosition = Vector2.Lerp(m_floatingEggTopAnchor.anchoredPosition, m_floatingEggBottomAnchor.anchoredPosition, t);
				int index2 = m_sleepingWorkerIndexes[i];
				m_floatingEggbirds[index2].SetAnchoredPosition(anchoredPosition);
				// The wake-up trigger is fired every frame during the last m_eggWakeAnimTime
				// seconds before the wake time.
				if (Time.time >= m_sleepingWorkerWakeUpTimes[i] - m_eggWakeAnimTime)
				{
					AnimationSystem.TriggerAnim(m_floatingEggbirds[index2].m_animator, AnimTriggers.wakeUp);
				}
			}
			// Visible carton birds equal the worker count clamped to the level's worker count and
			// the images made; 5 workers with 4 of each shows birds 0 to 3.
			int num7 = Mathf.Clamp(Player.Get().m_resources.workers, 0, Mathf.Min(Level.Get().m_workerCount, m_cartonEggbirds.Count));
			for (int j = 0; j < num7; j++)
			{
				m_cartonEggbirds[j].SetVisible(visible: true);
			}
			for (int k = num7; k < m_cartonEggbirds.Count; k++)
			{
				m_cartonEggbirds[k].SetVisible(visible: false);
			}
		}
	}

	private void EggCartonOpen(bool playSound = true)
	{
		// Picks the open sprite for one-worker and four-worker levels, otherwise the general one,
		// then shows one bird per current worker.
		m_cartonOpen = true;
		if (Level.Get().m_workerCount == 1)
		{
			m_eggCartonBG.SetImage(m_cartonOpen1EggSprite);
		}
		else if (Level.Get().m_workerCount == 4)
		{
			m_eggCartonBG.SetImage(m_cartonOpen4EggSprite);
		}
		else
		{
			m_eggCartonBG.SetImage(m_cartonOpenSprite);
		}
		for (int i = 0; i < m_cartonEggbirds.Count; i++)
		{
			if (i < Player.Get().m_resources.workers)
			{
				m_cartonEggbirds[i].SetVisible(visible: true);
			}
			else
			{
				m_cartonEggbirds[i].SetVisible(visible: false);
			}
		}
		if (playSound)
		{
			AudioEngine.Play(m_cartonOpenSound);
		}
	}

	private void EggCartonClose(bool playSound = true)
	{
		// Hides every bird whatever the worker count; the carton stays closed until
		// UpdateResourcesUI or a click reopens it.
		m_cartonOpen = false;
		m_eggCartonBG.SetImage(m_cartonClosedSprite);
		for (int i = 0; i < m_cartonEggbirds.Count; i++)
		{
			m_cartonEggbirds[i].SetVisible(visible: false);
		}
		if (playSound)
		{
			AudioEngine.Play(m_cartonCloseSound);
		}
	}

	public void EggCartonClick()
	{
		Level level = Level.Get();
		// Toggling is allowed only by day after cake retrieval, the same conditions under which
		// UpdateResourcesUI closes the carton itself.
		if (GameSystem.Get().m_isDay && level.m_cakeRetrievalComplete)
		{
			if (m_cartonOpen)
			{
				EggCartonClose();
			}
			else
			{
				EggCartonOpen();
			}
		}
	}

	public void UpdateResourcesUI()
	{
		Level level = Level.Get();
		Player player = Player.Get();
		GameSystem gameSystem = GameSystem.Get();
		UnitSystem unitSystem = UnitSystem.Get();
		// Returns until InitializeResourcesUI has built the images the loops below index.
		if (!m_initialized)
		{
			return;
		}
		Resources resources = player.m_resources;
		if (gameSystem.m_isDay)
		{
			for (int i = 0; i < m_cartonEggbirds.Count; i++)
			{
				if (i < resources.workers)
				{
					m_cartonEggbirds[i].SetVisible(visible: true);
				}
				else
				{
					m_cartonEggbirds[i].SetVisible(visible: false);
				}
			}
		}
		// By day, with no workers left and retrieval done, the carton closes and the ready button
		// flashes; once workers are back it reopens and the flashing stops.
		if (m_cartonOpen && resources.workers == 0 && gameSystem.m_isDay && level.m_cakeRetrievalComplete)
		{
			EggCartonClose();
			UISystem.Get().m_readyDefendButton.StartFlashingReadyButton();
		}
		else if (!m_cartonOpen && resources.workers > 0)
		{
			EggCartonOpen();
			UISystem.Get().m_readyDefendButton.StopFlashingReadyButton();
		}
		// The spice panel is shown once spice is above zero outside endless mode; nothing here
		// hides it again.
		if (resources.upgradium > 0 && !gameSystem.m_endlessMode)
		{
			m_spicePanel.SetVisible(visible: true);
		}
		m_flourLabel.SetText(resources.gold.ToString("N0", GameStrings.m_cultureInfo));
		// Compared with the previous count before it is updated below, so the tutorial check fires
		// only on a daytime increase.
		if (gameSystem.m_isDay && resources.upgradium > m_lastUpgradiumCount)
		{
			ShowSpiceTutorial2();
		}
		m_spiceLabel.SetText(resources.upgradium.ToString("N0", GameStrings.m_cultureInfo));
		m_lastUpgradiumCount = resources.upgradium;
		// Each active structure refreshes its ability-ready state after resources change.
		for (int j = 0; j < unitSystem.m_activeStructureUnits.Count; j++)
		{
			unitSystem.m_activeStructureUnits[j].UpdateStructureUIAbilityReadyState();
		}
	}

	public void TransitionToDay()
	{
		// Schedules the first fidget and drops any unfinished rests, hiding every floating bird;
		// those workers are not returned here.
		m_nextFidgetTime = Time.time + m_eggbirdFidgetDelay + UnityEngine.Random.Range(0f, m_eggbirdFidgetDelayRand);
		m_sleepingWorkerWakeUpLoops.Clear();
		m_sleepingWorkerWakeUpTimes.Clear();
		m_sleepingWorkerIndexes.Clear();
		m_sleepingWorkerNextAvailableIndex = 0;
		for (int i = 0; i < m_floatingEggbirds.Count; i++)
		{
			m_floatingEggbirds[i].SetVisible(visible: false);
		}
		int num = 0;
		// m_goldPerDay is read at index m_currentDay; a value of 50 adds a new line with +50 and
		// the tomorrow string, while zero or an index past the list's end adds nothing.
		int currentDay = GameSystem.Get().m_currentDay;
		if (currentDay < Level.Get().m_goldPerDay.Count)
		{
			num = Level.Get().m_goldPerDay[currentDay];
		}
		string text = GameStrings.String(m_flourTooltip);
		if (num > 0)
		{
			text = text + "\n+" + num + " " + GameStrings.String(m_flourTomorrowString);
		}
		m_flourPanel.SetTooltipText(text);
		// Shows the second spice tutorial at dawn if spice was gained before the player was marked
		// as having found it.
		if (!PlayerProgress.HasFoundFirstSpice() && Player.Get().m_resources.upgradium > 0)
		{
			ShowSpiceTutorial2();
		}
	}

	public void TransitionToNight()
	{
		StopNoticeMeEyes();
	}

	public void EggbirdBeginRest()
	{
		if (!GameSystem.Get().m_isDay)
		{
			// Only at night: records the wake loop, the matching wake time and the next floating
			// image, then starts that bird at the bottom anchor, drawn above its siblings.
			m_sleepingWorkerWakeUpLoops.Add(GameSystem.Get().m_gameLoop + m_eggbirdRestLoops);
			m_sleepingWorkerWakeUpTimes.Add(Time.time + (float)m_eggbirdRestTime);
			m_sleepingWorkerIndexes.Add(m_sleepingWorkerNextAvailableIndex);
			m_floatingEggbirds[m_sleepingWorkerNextAvailableIndex].SetAnchoredPosition(m_floatingEggBottomAnchor.anchoredPosition);
			m_floatingEggbirds[m_sleepingWorkerNextAvailableIndex].transform.SetAsLastSibling();
			m_floatingEggbirds[m_sleepingWorkerNextAvailableIndex].SetVisible(visible: true);
			// Clears any wake-up trigger left from the image's last use and picks one of two
			// animation variants at random.
			AnimationSystem.ResetTrigger(m_floatingEggbirds[m_sleepingWorkerNextAvailableIndex].m_animator, AnimTriggers.wakeUp);
			AnimationSystem.SetParamBool(m_floatingEggbirds[m_sleepingWorkerNextAvailableIndex].m_animator, AnimParams.useB, UnityEngine.Random.Range(0, 2) == 1);
			m_sleepingWorkerNextAvailableIndex++;
			// Wraps the ring; with 4 images the fifth rest uses image 0 again.
			if (m_sleepingWorkerNextAvailableIndex >= m_floatingEggbirds.Count)
			{
				m_sleepingWorkerNextAvailableIndex = 0;
			}
		}
	}

	public void ShowSpiceTutorial1()
	{
		// Skipped once the first spice has been clicked or when no spice unit exists, since the
		// arrow points at the first active one.
		if (PlayerProgress.HasClickedOnFirstSpice() || UnitSystem.Get().m_activeSpiceUnits.Count == 0)
		{
			return;
		}
		m_spiceTutorialPanel.SetVisible(visible: true);
		m_spiceTutorialPanel.SetTutorialText("Tutorial/Spice1");
		m_spiceTutorialPanel.SetMaxWidth(800f);
		m_spiceTutorialPanel.SetAnchoredPosition(new Vector2(1080f, -853f));
		Vector2 vector = UnitSystem.Get().m_activeSpiceUnits[0].transform.position;
		m_spiceTutorialBouncingArrow = UnityEngine.Object.Instantiate(m_tutorialBouncingArrow);
		// The arrow sits 0.75 units below the spice unit in world space, rotated 90 degrees about
		// z.
		m_spiceTutorialBouncingArrow.transform.position = vector + new Vector2(0f, -0.75f);
		m_spiceTutorialBouncingArrow.transform.eulerAngles = new Vector3(0f, 0f, 90f);
	}

	public void HideSpiceTutorial1()
	{
		// Destroys the arrow created by ShowSpiceTutorial1 and hides the shared tutorial panel.
		UnityEngine.Object.Destroy(m_spiceTutorialBouncingArrow);
		m_spiceTutorialPanel.SetVisible(visible: false);
	}

	private void ShowSpiceTutorial2()
	{
		// Marks the first spice as found, so later calls do nothing while that progress flag stays
		// set.
		if (!PlayerProgress.HasFoundFirstSpice())
		{
			m_spiceTutorialPanel.SetVisible(visible: true);
			m_spiceTutorialPanel.SetTutorialText("Tutorial/Spice2");
			m_spiceTutorialPanel.SetMaxWidth(1100f);
			m_spiceTutorialPanel.SetAnchoredPosition(new Vector2(1185f, -853f));
			UISystem.Get().m_tutorialGraphicsPanel.m_upgradiumArrow.SetVisible(visible: true);
			PlayerProgress.SetFoundFirstSpice();
		}
	}

	public void HideSpiceTutorial2()
	{
		// The tutorial panel is shared by the spice and worm tutorials, so hiding here hides
		// whichever one is shown.
		m_spiceTutorialPanel.SetVisible(visible: false);
		UISystem.Get().m_tutorialGraphicsPanel.m_upgradiumArrow.SetVisible(visible: false);
	}

	public void ShowWormGotAwayTutorial()
	{
		// Uses click-to-continue; FrameUpdate hides the panel once it reports a click.
		m_spiceTutorialPanel.SetVisible(visible: true);
		m_spiceTutorialPanel.SetTutorialText("Tutorial/WormGotAway", clickToContinue: true);
		m_spiceTutorialPanel.SetMaxWidth(800f);
		m_spiceTutorialPanel.SetAnchoredPosition(new Vector2(1080f, -853f));
		PlayerProgress.SetHasSeenWormGotAwayTutorial();
	}

	public void StartNoticeMeEyes()
	{
		// Only visible birds get the flag; m_playingNoticeMeAnim pauses fidgets in FrameUpdate
		// until StopNoticeMeEyes clears it.
		for (int i = 0; i < m_cartonEggbirds.Count; i++)
		{
			if (m_cartonEggbirds[i].GetVisibleInHierarchy())
			{
				AnimationSystem.SetParamBool(m_cartonEggbirds[i].m_animator, AnimParams.noticeMe, boolVal: true);
			}
		}
		m_playingNoticeMeAnim = true;
	}

	public void StopNoticeMeEyes()
	{
		for (int i = 0; i < m_cartonEggbirds.Count; i++)
		{
			if (m_cartonEggbirds[i].GetVisibleInHierarchy())
			{
				AnimationSystem.SetParamBool(m_cartonEggbirds[i].m_animator, AnimParams.noticeMe, boolVal: false);
			}
		}
		m_playingNoticeMeAnim = false;
	}

	public void StartScared()
	{
		// As with the notice-me pair, only birds visible at the time get the scared flag.
		for (int i = 0; i < m_cartonEggbirds.Count; i++)
		{
			if (m_cartonEggbirds[i].GetVisibleInHierarchy())
			{
				AnimationSystem.SetParamBool(m_cartonEggbirds[i].m_animator, AnimParams.scared, boolVal: true);
			}
		}
	}

	public void StopScared()
	{
		for (int i = 0; i < m_cartonEggbirds.Count; i++)
		{
			if (m_cartonEggbirds[i].GetVisibleInHierarchy())
			{
				AnimationSystem.SetParamBool(m_cartonEggbirds[i].m_animator, AnimParams.scared, boolVal: false);
			}
		}
	}

	public void PlayVictory()
	{
		// Victory and defeat are triggered on every carton bird, hidden or not.
		for (int i = 0; i < m_cartonEggbirds.Count; i++)
		{
			AnimationSystem.TriggerAnim(m_cartonEggbirds[i].m_animator, AnimTriggers.victory);
		}
	}

	public void PlayDefeat()
	{
		for (int i = 0; i < m_cartonEggbirds.Count; i++)
		{
			AnimationSystem.TriggerAnim(m_cartonEggbirds[i].m_animator, AnimTriggers.defeat);
		}
	}
}
