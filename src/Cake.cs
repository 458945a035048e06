using UnityEngine;

/// <summary>
/// The cake's own part of its structure: one HP per slice, a sprite per damage state, and the
/// count of slices never taken (the lowest HP it has had).
/// </summary>
public class Cake : MonoBehaviour
{
	public Sprite[] m_damageStates = new Sprite[0];
	public AnimTriggers m_cakeSliceTrigger;
	public int m_crabCakeType;

	public int m_untouchedSlices { get; private set; }

	private StructureUnit m_structureUnit;
	private Sprite m_wholeSprite;

	void Awake()
	{
		m_structureUnit = GetComponent<StructureUnit>();
		m_untouchedSlices = m_structureUnit.m_maxHP;
		if (m_structureUnit.m_spriteRenderer)
			m_wholeSprite = m_structureUnit.m_spriteRenderer.sprite;
	}

	/// <summary>
	/// 0 for the least damage up to numDamageStates - 1 for the most. Example: 12 HP and 3 states
	/// give 0 for 9 to 12 HP left, 1 for 5 to 8 and 2 for 0 to 4.
	/// </summary>
	public static int CakeDamageStateIndex(int maxHP, int currentHP, int numDamageStates)
	{
		if (maxHP <= 0 || numDamageStates <= 0)
			return 0;

		return Mathf.Clamp((maxHP - currentHP) * numDamageStates / maxHP, 0, numDamageStates - 1);
	}

	public void SetUntouchedSlices(int slices)
	{
		m_untouchedSlices = slices;
	}

	public void UpdateSprite()
	{
		SpriteRenderer spriteRenderer = m_structureUnit.m_spriteRenderer;
		if (!spriteRenderer)
			return;

		int maxHP = m_structureUnit.m_maxHP;
		int currentHP = m_structureUnit.m_currentHP;
		if (currentHP >= maxHP || m_damageStates.Length == 0)
			spriteRenderer.sprite = m_wholeSprite;
		else
			spriteRenderer.sprite = m_damageStates[CakeDamageStateIndex(maxHP, currentHP, m_damageStates.Length)];
	}

	/// <summary>
	/// Dropped slices lying on the cake's cells rejoin it, one HP each. The chunks leave the active
	/// list at the next clean-up, so callers compare counts against the number returned.
	/// </summary>
	public int AbsorbCakeSlicesWithinFootprint()
	{
		UnitSystem unitSystem = UnitSystem.Get();
		Grid grid = Grid.Get();
		int absorbed = 0;

		for (int i = 0; i < unitSystem.m_activeCakeChunks.Count; i++)
		{
			CakeChunkUnit chunk = unitSystem.m_activeCakeChunks[i];
			GridCoords chunkCoords = grid.GetGridCoordsFromWorldPosition(chunk.GetPosition());
			if (chunk.m_isAlive && chunk.m_carrierUnit == null && chunk.m_claimedByWorker == null
				&& m_structureUnit.GridCoordIsOnFootprint(chunkCoords))
			{
				chunk.Remove(false);
				m_structureUnit.TakeDamage(-1);
				absorbed++;
			}
		}

		return absorbed;
	}
}
