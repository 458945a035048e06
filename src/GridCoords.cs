using System;
using UnityEngine;

/// <summary>
/// A cell on the build grid, or a size in cells. Compared by value, so it works as a dictionary key.
/// </summary>
[Serializable]
public class GridCoords
{
	public int x;
	public int y;

	public GridCoords()
	{
	}

	public GridCoords(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public static GridCoords operator +(GridCoords a, GridCoords b)
	{
		return new GridCoords(a.x + b.x, a.y + b.y);
	}

	public static GridCoords operator -(GridCoords a, GridCoords b)
	{
		return new GridCoords(a.x - b.x, a.y - b.y);
	}

	public static bool operator ==(GridCoords a, GridCoords b)
	{
		if (ReferenceEquals(a, b)) return true;
		if ((object)a == null || (object)b == null) return false;
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(GridCoords a, GridCoords b)
	{
		return !(a == b);
	}

	/// <summary>
	/// True when there is no size to speak of: null, or a footprint that covers no cells.
	/// </summary>
	public static bool operator !(GridCoords c)
	{
		return (object)c == null || c.x <= 0 || c.y <= 0;
	}

	public override bool Equals(object obj)
	{
		return this == obj as GridCoords;
	}

	public override int GetHashCode()
	{
		return (x * 397) ^ y;
	}

	public static explicit operator Vector2(GridCoords c)
	{
		return new Vector2(c.x, c.y);
	}

	public static int ManhattanDistance(GridCoords a, GridCoords b)
	{
		return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);
	}
}
