/*
 * The menu is instantiated once and hidden, then Open binds it to a structure. SetVisible hands
 * each button one of that structure's non-ability Command components. FrameUpdate then keeps the
 * menu at the structure's position plus m_offset and updates every button. It hides itself once
 * the structure is gone or dead. IsPointerOver lets callers tell whether the mouse is over the
 * menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// World-space ring of CommandButtons that follows the selected structure by day, one button for
/// each of its commands. Abilities are left out: selecting the tower at night casts them.
/// </summary>
public class RadialMenu : MonoBehaviour
{
	public List<CommandButton> m_commandButtons = new List<CommandButton>();
	public Vector3 m_offset;

	public StructureUnit m_structure { get; private set; }

	private static RadialMenu m_instance;

	public static RadialMenu Get() => m_instance;

	public static void Create()
	{
		GameObject radialMenuObject = Instantiate(UISystem.Get().m_radialMenuPrefab);
		radialMenuObject.GetComponent<RadialMenu>().SetVisible(false);
	}

	private void Awake()
	{
		m_instance = this;
	}

	public void Open(StructureUnit structure)
	{
		m_structure = structure;
		SetVisible(true);
	}

	public void SetVisible(bool visible)
	{
		// With no structure it stays hidden. m_structure is kept when hiding, so a later
		// SetVisible(true) shows the same structure again.
		gameObject.SetActive(visible && m_structure);
		if (!gameObject.activeSelf)
			return;

		List<Command> commands = new List<Command>();
		foreach (Command command in m_structure.GetComponentsInChildren<Command>())
		{
			if (!(command is AbilCommand))
				commands.Add(command);
		}

		// Buttons beyond the structure's commands get none and hide.
		for (int i = 0; i < m_commandButtons.Count; i++)
			m_commandButtons[i].SetCommand(i < commands.Count ? commands[i] : null);

		FrameUpdate();
	}

	public void FrameUpdate()
	{
		if (!gameObject.activeSelf)
			return;

		// SetVisible(false) returns before reaching FrameUpdate, so this cannot recurse.
		if (!m_structure || !m_structure.m_isAlive)
		{
			SetVisible(false);
			return;
		}

		transform.position = m_structure.transform.position + m_offset;
		for (int i = 0; i < m_commandButtons.Count; i++)
			m_commandButtons[i].FrameUpdate();
	}

	public bool IsPointerOver()
	{
		if (!gameObject.activeInHierarchy)
			return false;

		PointerEventData pointer = new PointerEventData(EventSystem.current);
		pointer.position = Input.mousePosition;
		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(pointer, results);
		for (int i = 0; i < results.Count; i++)
		{
			// A hit on the menu's own object or on any of its children counts as over the menu.
			if (results[i].gameObject.GetComponentInParent<RadialMenu>() == this)
				return true;
		}
		return false;
	}
}
