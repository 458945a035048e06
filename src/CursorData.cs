/*
 * Pairs a cursor type with its texture and hotspot point.
 */
using UnityEngine;

[System.Serializable]
public class CursorData
{
	public CursorTypes m_type;
	public Texture2D m_texture;
	public Vector2 m_hotspot;
}
