/*
 * Drives the cake button and the structure buttons of the build bar, forwarding per-frame updates
 * and enabled-state refreshes to each. Structures are handed out in m_buildingButtonUseOrder
 * order, and buttons beyond the structure count get null. A books flag blocks showing the recipe
 * cards while it is off, though hiding them always works.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingPanel : UIControl
{
	public float m_mobileYPosition;
	public UIControl m_buildingButtonsContainer;
	public UIControl m_recipeCardsContainer;
	public BuildingButton m_cakeButton;
	public List<BuildingButton> m_buildingButtons;
	public List<BuildingButton> m_buildingButtonUseOrder;

	protected override void Start()
	{
		base.Start();
		// On mobile only the y position changes, to m_mobileYPosition; x is kept.
		if(GameSystem.GetPlatformType()==PlatformType.mobile)
		{
			Vector2 pos=m_rectTransform.anchoredPosition;
			pos.y=m_mobileYPosition;
			SetAnchoredPositionRaw(pos);
		}
	}

	public void FrameUpdate()
	{
		m_cakeButton.FrameUpdate();
		for(int i=0;i<m_buildingButtons.Count;i++)
			m_buildingButtons[i].FrameUpdate();
	}

	public void SetCakeUnit(StructureUnit cakeUnit)
	{
		m_cakeButton.SetStructure(cakeUnit);
	}

	public void SetAvailableStructures(List<StructureUnit> structures)
	{
		// Button i in use order gets structures[i]. With 5 buttons and 3 structures, the last 2
		// buttons get null.
		for(int i=0;i<m_buildingButtonUseOrder.Count;i++)
		{
			if(i<structures.Count)
				m_buildingButtonUseOrder[i].SetStructure(structures[i]);
			else
				m_buildingButtonUseOrder[i].SetStructure(null);
		}

		// A second pass walks m_buildingButtons in their own order. It hands the structures out
		// again, in sequence, to each button whose m_structureUnit is non-null. The number of such
		// buttons must not exceed structures.Count, or the index runs past the list.
		int structIndex=0;
		for(int i=0;i<m_buildingButtons.Count;i++)
		{
			if(m_buildingButtons[i].m_structureUnit!=null)
			{
				m_buildingButtons[i].SetStructure(structures[structIndex]);
				structIndex++;
			}
		}
	}

	public void SetCakeButtonVisible(bool visible)
	{
		m_cakeButton.SetVisible(visible);
	}

	public void SetBooksEnabled(bool enabled)
	{
		m_booksEnabled=enabled;
	}

	public void SetBooksVisible(bool visible)
	{
		// While books are disabled a show request is ignored.
		if(visible && !m_booksEnabled)
			return;
		m_recipeCardsContainer.SetVisible(visible);
	}

	public void SetBuildingButtonsVisible(bool visible)
	{
		m_buildingButtonsContainer.SetVisible(visible);
	}

	public void UpdateButtonEnabledStates()
	{
		m_cakeButton.UpdateEnabledState();
		for(int i=0;i<m_buildingButtons.Count;i++)
			m_buildingButtons[i].UpdateEnabledState();
	}

	bool m_booksEnabled=true;
}
