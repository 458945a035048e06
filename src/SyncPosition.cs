using UnityEngine;

/// <summary>
/// Position in the deterministic simulation, plus where it was at the previous game loop so the
/// drawn position can be interpolated between the two. Vectors are shared, never changed in place.
/// </summary>
public class SyncPosition : MonoBehaviour
{
	private FVector2 m_position = new FVector2();
	private FVector2 m_lastPosition = new FVector2();

	public FVector2 GetPosition()
	{
		return m_position;
	}

	/// <summary>
	/// For callers that change the vector in place (FVector2.SqrDistanceFast).
	/// </summary>
	public FVector2 GetPositionCopy()
	{
		return m_position.Copy();
	}

	public void SetPosition(FVector2 position)
	{
		m_position = position;
	}

	public FVector2 GetLastPosition()
	{
		return m_lastPosition;
	}

	public void UpdateLastPosition()
	{
		m_lastPosition = m_position;
	}
}
