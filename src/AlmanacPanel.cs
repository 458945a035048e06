/*
 * Pages through an almanac of unlocked tower entries followed by unlocked creep entries, with
 * creep entries shown two per spread. Showing the panel rebuilds the unlocked lists from the
 * ordered asset lists, pauses the game and redraws whichever side was last open; hiding it
 * unpauses only once every pause panel is closed. Previous and next walk tower pages one at a
 * time, then cross into creep spreads stepping by two, and back again. Both indexes and the
 * showing flag persist between showings until ResetPageIndexes clears them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AlmanacPanel : UIControl
{
	public UIButton m_creepListPrefab;
	/// <summary>
	/// Horizontal gap in local units between successive effective-creep buttons on the tower page.
	/// </summary>
	public int m_creepListSpacing = 70;
	public int m_maxCreepsToShow = 6;

	/// <summary>
	/// Gamestring path shown instead of a number when a tower's range depends on pathing.
	/// </summary>
	public string m_variableRangeString;

	public UIButton m_previousPageButton;
	public UIButton m_nextPageButton;
	public UIControl m_towerPanel;
	public UILabel m_towerNameLabel;
	public UIImage m_towerImage;
	public UILabel m_towerDPSValueLabel;
	public UILabel m_towerRangeValueLabel;
	public UILabel m_towerPerTargetHitLabel;
	public UILabel m_towerDescriptionLabel;
	public UIImage m_towerAbilityImage;
	public UILabel m_towerAbilityDescriptionLabel;
	public UILabel m_towerUpgrade1NameLabel;
	public UIImage m_towerUpgrade1Image;
	public UILabel m_towerUpgrade1DescriptionLabel;
	public UILabel m_towerUpgrade2NameLabel;
	public UIImage m_towerUpgrade2Image;
	public UILabel m_towerUpgrade2DescriptionLabel;
	public UILabel m_mostEffectiveAgainstLabel;
	public UIImage m_mostEffectiveAgainstBacking;
	public UIControl m_creepListStartPosition;
	public UIControl m_creepPanel;
	public AlmanacCreepPage m_creepPage1;
	public AlmanacCreepPage m_creepPage2;

	/// <summary>
	/// Full ordered lists; only the unlocked subsets below are paged through.
	/// </summary>
	public List<TowerAlmanacData> m_towerPageOrder;
	public List<CreepAlmanacData> m_creepPageOrder;

	public List<TowerAlmanacData> m_towerPages {get; private set;}
	public List<CreepAlmanacData> m_creepPages {get; private set;}

	private List<UIButton> m_towerPanelCreepList = new List<UIButton>();

	private int m_towerPageIndex = 0;
	/// <summary>
	/// Left page of the current creep spread; every assignment in this class keeps it even.
	/// </summary>
	private int m_creepPageIndex = 0;
	private bool m_towersShowing = true;


	protected override void Awake()
	{
		base.Awake();
		m_towerPages = new List<TowerAlmanacData>();
		m_creepPages = new List<CreepAlmanacData>();
	}

    public override void OnControlShow()
	{
		// Rebuilt on every show so pages unlocked since the last show appear in order.
		m_towerPages.Clear();
		m_creepPages.Clear();
		for (int i = 0; i < m_towerPageOrder.Count; i++)
		{
			if (PlayerProgress.TowerPageUnlocked(m_towerPageOrder[i].name))
			{
				m_towerPages.Add(m_towerPageOrder[i]);
			}
		}
		for (int i = 0; i < m_creepPageOrder.Count; i++)
		{
			if (PlayerProgress.CreepPageUnlocked(m_creepPageOrder[i].name))
			{
				m_creepPages.Add(m_creepPageOrder[i]);
			}
		}

		if (m_towersShowing && m_towerPageIndex == 0)
		{
			m_previousPageButton.SetVisible(false);
		}
		// Next hides on the last spread: with 5 creep pages, index 4 satisfies 4 >= 3, and with 4
		// pages, index 2 satisfies 2 >= 2.
		if (!m_towersShowing && m_creepPageIndex >= m_creepPages.Count - 2)
		{
			m_nextPageButton.SetVisible(false);
		}

		if (m_towersShowing)
		{
			PopulateTowerPanel();
		}
		else
		{
			PopulateCreepPanel();
		}

		PlayerProgress.IncrementAlmanacUsage();

		GameSystem.Get().SetPaused(true);
	}

    public override void OnControlHide()
    {
		// The game resumes only if no other pause panel is still open.
		if (UISystem.Get().AllPausePanelsClosed())
		{
			GameSystem.Get().SetPaused(false);
		}
    }

	public void CloseButtonClicked()
	{
		SetVisible(false);
	}

	public void PreviousPageButtonClicked()
	{
		if (m_towersShowing)
		{
			m_towerPageIndex--;
			PopulateTowerPanel();
			if (m_towerPageIndex == 0)
			{
				m_previousPageButton.SetVisible(false);
			}
		}
		else
		{
			// Going back from the first creep spread returns to the last tower page.
			if (m_creepPageIndex == 0)
			{
				m_towersShowing = true;
				m_towerPageIndex = m_towerPages.Count - 1;
				PopulateTowerPanel();
				if (m_towerPageIndex == 0)
				{
					m_previousPageButton.SetVisible(false);
				}
			}
			else
			{
				m_creepPageIndex -= 2;
				PopulateCreepPanel();
			}
		}
		// Any backward move leaves a later page to return to, so next is shown.
		m_nextPageButton.SetVisible(true);
	}

	public void NextPageButtonClicked()
	{
		if (m_towersShowing)
		{
			if (m_towerPageIndex < m_towerPages.Count - 1)
			{
				m_towerPageIndex++;
				PopulateTowerPanel();
			}
			else
			{
				// Moving past the last tower page switches to the first creep spread.
				m_towersShowing = false;
				m_creepPageIndex = 0;
				PopulateCreepPanel();
				if (m_creepPageIndex >= m_creepPages.Count - 2)
				{
					m_nextPageButton.SetVisible(false);
				}
			}
		}
		else
		{
			m_creepPageIndex += 2;
			PopulateCreepPanel();
			if (m_creepPageIndex >= m_creepPages.Count - 2)
			{
				m_nextPageButton.SetVisible(false);
			}
		}
		m_previousPageButton.SetVisible(true);
	}

	public void TowersButtonClicked()
	{
		m_towerPageIndex = 0;
		PopulateTowerPanel();
		m_previousPageButton.SetVisible(false);
		m_nextPageButton.SetVisible(true);
	}

	public void CreepsButtonClicked()
	{
		m_creepPageIndex = 0;
		PopulateCreepPanel();
		// Previous stays visible because it leads back into the tower pages.
		m_previousPageButton.SetVisible(true);
		m_nextPageButton.SetVisible(m_creepPageIndex < m_creepPages.Count - 2);
	}

	public void JumpToTower(StructureUnit tower)
	{
		TowerAlmanacData towerAlmanacPage = tower.m_almanacPage;
		// Pages are matched by reference; if the tower's page is not unlocked, nothing changes.
		for (int i = 0; i < m_towerPages.Count; i++)
		{
			if (m_towerPages[i] == towerAlmanacPage)
			{
				m_towersShowing = true;
				m_towerPageIndex = i;
				PopulateTowerPanel();
				if (m_towerPageIndex == 0)
				{
					m_previousPageButton.SetVisible(false);
				}
				else
				{
					m_previousPageButton.SetVisible(true);
				}
				m_nextPageButton.SetVisible(true);
			}
		}
	}

	public void JumpToCreep(EnemyUnit creep)
	{
		CreepAlmanacData creepAlmanacPage = creep.m_almanacPage;
		for (int i = 0; i < m_creepPages.Count; i++)
		{
			if (m_creepPages[i] == creepAlmanacPage)
			{
				m_towersShowing = false;
				m_creepPageIndex = i;
				// An odd index is rounded down so the creep appears on the right of its spread,
				// e.g. index 3 opens the spread showing pages 2 and 3.
				if (m_creepPageIndex % 2 == 1)
				{
					m_creepPageIndex--;
				}
				PopulateCreepPanel();
				if (m_creepPageIndex >= m_creepPages.Count - 2)
				{
					m_nextPageButton.SetVisible(false);
				}
				else
				{
					m_nextPageButton.SetVisible(true);
				}
				m_previousPageButton.SetVisible(true);
			}
		}		
	}

	public void PopulateTowerPanel()
	{
		m_towersShowing = true;
		TowerAlmanacData towerAlmanacPage = m_towerPages[m_towerPageIndex];
		m_towerNameLabel.SetTextFromGamestringPath(towerAlmanacPage.m_name);
		m_towerImage.SetImage(towerAlmanacPage.m_image);
		m_towerPerTargetHitLabel.SetVisible(towerAlmanacPage.m_splashDamage);
		m_towerDescriptionLabel.SetTextFromGamestringPath(towerAlmanacPage.m_description);
		m_towerAbilityImage.SetImage(towerAlmanacPage.m_abilityImage);
		m_towerAbilityDescriptionLabel.SetTextFromGamestringPath(towerAlmanacPage.m_abilityDescription);
		m_towerUpgrade1NameLabel.SetTextFromGamestringPath(towerAlmanacPage.m_upgrade1Name);
		m_towerUpgrade1Image.SetImage(towerAlmanacPage.m_upgrade1Image);
		m_towerUpgrade1DescriptionLabel.SetTextFromGamestringPath(towerAlmanacPage.m_upgrade1Description);
		m_towerUpgrade2NameLabel.SetTextFromGamestringPath(towerAlmanacPage.m_upgrade2Name);
		m_towerUpgrade2Image.SetImage(towerAlmanacPage.m_upgrade2Image);
		m_towerUpgrade2DescriptionLabel.SetTextFromGamestringPath(towerAlmanacPage.m_upgrade2Description);

		// DPS is damage times attacks per second in fixed point, rounded; 12 damage at 1.5 attacks
		// per second gives 18.
		int dps = FixedPoint.RoundToInt((FixedPoint)towerAlmanacPage.m_tower.m_projectileProps.m_damage * towerAlmanacPage.m_tower.m_attacksPerSecond);
		// "N0" prints no decimals with the culture's group separator.
		m_towerDPSValueLabel.SetText(dps.ToString("N0", GameStrings.m_cultureInfo));

		if (towerAlmanacPage.m_tower.m_rangeAffectedByPathing)
		{
			m_towerRangeValueLabel.SetTextFromGamestringPath(m_variableRangeString);
		}
		else
		{
			m_towerRangeValueLabel.SetText(towerAlmanacPage.m_tower.m_range.ToString(GameStrings.m_cultureInfo));
		}

		// Buttons from the previously shown tower are destroyed before the new list is built.
		for (int i = 0; i < m_towerPanelCreepList.Count; i++)
		{
			Destroy(m_towerPanelCreepList[i].gameObject);
		}
		m_towerPanelCreepList.Clear();

		int effectiveCreepListIndex = 0;
		for (int i = 0; i < towerAlmanacPage.m_mostEffectiveAgainstList.Count; i++)
		{
			// A swarm is listed only when the almanac page of its first creep is unlocked, and
			// locked swarms don't count toward the cap.
			if (m_creepPages.Contains(towerAlmanacPage.m_mostEffectiveAgainstList[i].m_creeps[0].m_almanacPage))
			{
				if (m_towerPanelCreepList.Count >= m_maxCreepsToShow)
				{
					break;
				}

				GameObject creepListObject = Instantiate(m_creepListPrefab.gameObject) as GameObject;
				// The parent keeps the world position here, so scale and local position are set
				// explicitly right after.
				creepListObject.transform.SetParent(m_towerPanel.transform, true);
				creepListObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				Vector2 creepPosition = m_creepListStartPosition.transform.localPosition;
				// Buttons run rightward from the start marker; the third one, index 2, with
				// spacing 70 sits 140 units right.
				creepPosition += new Vector2(m_creepListSpacing * effectiveCreepListIndex, 0.0f);
				creepListObject.transform.localPosition = creepPosition;

				SwarmPattern effectiveCreep = towerAlmanacPage.m_mostEffectiveAgainstList[i];
				SpawnPreviewWave spawnWave = creepListObject.GetComponent<SpawnPreviewWave>();
				UIButton creepButton = creepListObject.GetComponent<UIButton>();
				spawnWave.SetImage(effectiveCreep.GetPreviewImage());
				spawnWave.SetCreep(effectiveCreep.m_creeps[0]);
				spawnWave.SetCountVisible(false);
				// The swarm's own display name is preferred, falling back to that of its first
				// creep.
				if (effectiveCreep.m_displayName != "")
				{
					spawnWave.SetTooltip(GameStrings.String(effectiveCreep.m_displayName));
				}
				else
				{
					spawnWave.SetTooltip(GameStrings.String(effectiveCreep.m_creeps[0].m_displayName));
				}

				effectiveCreepListIndex++;
				m_towerPanelCreepList.Add(creepButton);
			}
		}

		// The heading and its backing show only when at least one button was created.
		if (m_towerPanelCreepList.Count > 0)
		{
			m_mostEffectiveAgainstLabel.SetVisible(true);
			m_mostEffectiveAgainstBacking.SetVisible(true);
		}
		else
		{
			m_mostEffectiveAgainstLabel.SetVisible(false);
			m_mostEffectiveAgainstBacking.SetVisible(false);
		}

		m_creepPanel.SetVisible(false);
		m_towerPanel.SetVisible(true);
	}

	public void PopulateCreepPanel()
	{
		m_towersShowing = false;
		CreepAlmanacData creepAlmanacPage1 = m_creepPages[m_creepPageIndex];
		// Both pages of the spread are recorded as viewed when displayed.
		PlayerProgress.SetCreepPageViewed(creepAlmanacPage1.name);
		CreepAlmanacData creepAlmanacPage2;
		if (m_creepPageIndex + 1 < m_creepPages.Count)
		{
			creepAlmanacPage2 = m_creepPages[m_creepPageIndex + 1];
			PlayerProgress.SetCreepPageViewed(creepAlmanacPage2.name);
		}
		else
		{
			// On an odd page count the last spread has no right-hand entry, and null is passed for
			// it.
			creepAlmanacPage2 = null;
		}

		m_creepPage1.PopulateCreepPage(creepAlmanacPage1);
		m_creepPage2.PopulateCreepPage(creepAlmanacPage2);

		m_towerPanel.SetVisible(false);
		m_creepPanel.SetVisible(true);

		// Other visible panels listing creep types are redrawn after the pages are marked viewed.
		WorldMapPanel worldMapPanel = WorldMapPanel.Get();
		if (worldMapPanel && worldMapPanel.m_mapNodePopupPanel.GetVisibleInHierarchy())
		{
			worldMapPanel.m_mapNodePopupPanel.UpdateCreepTypes();
		}

		if (UISystem.Get().m_spawnPreviewPanel.GetVisibleInHierarchy())
		{
			UISystem.Get().m_spawnPreviewPanel.RedrawPanel();
		}
	}

	/// <summary>
	/// Makes the next show open on the first tower page.
	/// </summary>
	public void ResetPageIndexes()
	{
		m_towersShowing = true;
		m_towerPageIndex = 0;
		m_creepPageIndex = 0;
	}
}
