using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws one spawn point's path. Grasshopper paths come as separate pieces (ground runs and hops
/// at m_grasshopperFlyZ), each drawn by its own renderer copied from m_lineRenderer. Flashes
/// m_errorColor while a placement would block the path.
/// </summary>
public class PathingLine : MonoBehaviour
{
	public LineRenderer m_lineRenderer;
	public float m_grasshopperFlyZ = -1f;
	public Color m_errorColor = Color.red;
	public float m_flashTime = 0.125f;

	private List<LineRenderer> m_pieceRenderers = new List<LineRenderer>();
	// Hidden lines stay hidden when new points arrive; SpawnPoint also deactivates lines while
	// there is no cake, and new points bring them back.
	private bool m_visible = true;
	private bool m_errorFlashing;
	private bool m_flashForward;
	private float m_flashTimer;
	private Color m_color;

	public void SetVisible(bool visible)
	{
		m_visible = visible;
		gameObject.SetActive(visible);
	}

	public void SetPoints(List<Vector3> points)
	{
		SetRendererPoints(m_lineRenderer, points);
		for (int i = 0; i < m_pieceRenderers.Count; i++)
			m_pieceRenderers[i].gameObject.SetActive(false);

		gameObject.SetActive(m_visible);
	}

	public void SetGrasshopperPoints(List<List<Vector3>> pieces)
	{
		SetPoints(pieces.Count > 0 ? pieces[0] : new List<Vector3>());
		for (int i = 1; i < pieces.Count; i++)
		{
			LineRenderer pieceRenderer = PieceRenderer(i - 1);
			SetRendererPoints(pieceRenderer, pieces[i]);
			pieceRenderer.gameObject.SetActive(true);
		}
	}

	public void FrameUpdate()
	{
		if (!m_errorFlashing)
			return;

		// Fades to the error colour and back, m_flashTime each way.
		m_flashTimer += Time.deltaTime;
		if (m_flashTimer > m_flashTime)
		{
			m_flashTimer -= m_flashTime;
			m_flashForward = !m_flashForward;
		}

		float percent = m_flashTimer / m_flashTime;
		if (!m_flashForward)
			percent = 1f - percent;

		SetColor(Color.Lerp(m_color, m_errorColor, percent));
	}

	public void StartErrorFlashing()
	{
		if (m_errorFlashing)
			return;

		m_color = m_lineRenderer.material.color;
		m_errorFlashing = true;
		m_flashForward = true;
		m_flashTimer = 0;
	}

	public void StopErrorFlashing()
	{
		if (!m_errorFlashing)
			return;

		m_errorFlashing = false;
		SetColor(m_color);
	}

	private void SetRendererPoints(LineRenderer lineRenderer, List<Vector3> points)
	{
		lineRenderer.positionCount = points.Count;
		for (int i = 0; i < points.Count; i++)
			lineRenderer.SetPosition(i, points[i]);
	}

	private LineRenderer PieceRenderer(int index)
	{
		while (m_pieceRenderers.Count <= index)
		{
			LineRenderer pieceRenderer = new GameObject("PathPiece").AddComponent<LineRenderer>();
			pieceRenderer.transform.SetParent(m_lineRenderer.transform, false);
			pieceRenderer.sharedMaterial = m_lineRenderer.sharedMaterial;
			pieceRenderer.sortingLayerName = m_lineRenderer.sortingLayerName;
			pieceRenderer.widthMultiplier = m_lineRenderer.widthMultiplier;
			pieceRenderer.material.color = m_lineRenderer.material.color;
			m_pieceRenderers.Add(pieceRenderer);
		}
		return m_pieceRenderers[index];
	}

	private void SetColor(Color color)
	{
		m_lineRenderer.material.color = color;
		for (int i = 0; i < m_pieceRenderers.Count; i++)
			m_pieceRenderers[i].material.color = color;
	}
}
