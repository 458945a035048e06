using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns copies of effect prefabs and destroys them when they expire. Destroyed copies test
/// false, which is how units tell their attached effects are gone.
/// </summary>
public class VFXManager : MonoBehaviour
{
	private List<VisualFX> m_activeVFX = new List<VisualFX>();
	private static VFXManager m_instance;

	public static VFXManager Get() => m_instance;

	private void Awake()
	{
		m_instance = this;
	}

	public void CreateAtPoint(VisualFX fx, FVector2 point)
	{
		if (!fx)
			return;

		VisualFX vfx = Spawn(fx);
		vfx.transform.position = new Vector3((float)point.x, (float)point.y, fx.transform.position.z);
	}

	public void AttachToUnit(VisualFX fx, Unit unit)
	{
		if (!fx || !unit)
			return;

		unit.AttachVFXToUnit(Spawn(fx));
	}

	/// <summary>
	/// The effect stays where it is and plays out on its own.
	/// </summary>
	public void DetachVFXFromUnit(VisualFX fx)
	{
		fx.transform.SetParent(null, true);
	}

	public void DeactivateAllVFX()
	{
		for (int i = 0; i < m_activeVFX.Count; i++)
		{
			if (m_activeVFX[i])
				Destroy(m_activeVFX[i].gameObject);
		}
		m_activeVFX.Clear();
	}

	public void Think()
	{
		for (int i = m_activeVFX.Count - 1; i >= 0; i--)
		{
			VisualFX vfx = m_activeVFX[i];
			if (!vfx)
			{
				m_activeVFX.RemoveAt(i);
			}
			else if (vfx.IsExpired())
			{
				Destroy(vfx.gameObject);
				m_activeVFX.RemoveAt(i);
			}
		}
	}

	private VisualFX Spawn(VisualFX fx)
	{
		VisualFX vfx = Instantiate(fx);
		vfx.Initialize();
		m_activeVFX.Add(vfx);
		return vfx;
	}
}
