using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using ProtoClasses;

/// <summary>
/// Shared helpers. Geometry is FixedPoint so the simulation stays deterministic; angles are in
/// degrees, counterclockwise from +x.
/// </summary>
public static class Util
{
	private const float C_MIN_DB = -80f;

	public static FVector2 PointOnCircle(FVector2 center, FixedPoint angle, FixedPoint radius)
	{
		FixedPoint radians = angle * FixedPoint.Deg2Rad;
		return new FVector2(center.x + FixedPoint.Cos(radians) * radius, center.y + FixedPoint.Sin(radians) * radius);
	}

	/// <summary>
	/// Direction from one point to the other, in (-180, 180].
	/// </summary>
	public static FixedPoint AngleBetweenPoints(FVector2 from, FVector2 to)
	{
		return FixedPoint.Atan2(to.y - from.y, to.x - from.x) * FixedPoint.Rad2Deg;
	}

	/// <summary>
	/// Brings an angle into [0, 360).
	/// </summary>
	public static FixedPoint NormalizeAngle(FixedPoint angle)
	{
		angle %= 360;
		if (angle < 0) angle += 360;
		return angle;
	}

	public static FVector2 ClosestCardinalDirectionFromAngle(FixedPoint angle)
	{
		angle = NormalizeAngle(angle);
		if (angle < 45 || angle >= 315) return FVector2.right;
		if (angle < 135) return FVector2.up;
		if (angle < 225) return FVector2.left;
		return FVector2.down;
	}

	/// <summary>
	/// Turns a vector given for a unit facing right so it points the same way relative to facing.
	/// </summary>
	public static FVector2 RotateVectorBasedOnFacing(FVector2 vector, FVector2 facing)
	{
		FVector2 f = facing.Normalize();
		return new FVector2(vector.x * f.x - vector.y * f.y, vector.x * f.y + vector.y * f.x);
	}

	/// <summary>
	/// Rotation about z for a facing, in [0, 360); the four cardinal facings give exactly 0, 90, 180
	/// and 270.
	/// </summary>
	public static Vector3 ConvertFacingToEulerAngles(FVector2 facing)
	{
		FixedPoint angle;
		if (facing.y == 0) angle = facing.x < 0 ? 180 : 0;
		else if (facing.x == 0) angle = facing.y < 0 ? 270 : 90;
		else angle = NormalizeAngle(AngleBetweenPoints(FVector2.zero, facing));
		return new Vector3(0, 0, (float)angle);
	}

	public static bool CircleIntersectsWithAABB(FVector2 center, FixedPoint radius, FVector2 boxMin, FVector2 boxMax)
	{
		FVector2 closest = center.Clamp(boxMin, boxMax);
		return FVector2.SqrDistance(center, closest) <= radius * radius;
	}

	/// <summary>
	/// a, b, c and d are the corners of a rectangle in any order. The circle meets it when its
	/// center lies inside, or within radius of a side (the diagonals lie inside, so all six pairs
	/// of corners can be tested).
	/// </summary>
	public static bool CircleIntersectsWithArbitraryBox(FVector2 center, FixedPoint radius, FVector2 a, FVector2 b, FVector2 c, FVector2 d)
	{
		FVector2[] corners = { a, b, c, d };
		FixedPoint sqrRadius = radius * radius;
		for (int i = 0; i < 4; i++)
		{
			for (int j = i + 1; j < 4; j++)
			{
				if (SqrDistanceToSegment(center, corners[i], corners[j]) <= sqrRadius) return true;
			}
		}
		// A convex quadrilateral is the union of the four triangles made by any three of its corners.
		for (int skip = 0; skip < 4; skip++)
		{
			FVector2 p0 = corners[skip == 0 ? 1 : 0];
			FVector2 p1 = corners[skip <= 1 ? 2 : 1];
			FVector2 p2 = corners[skip <= 2 ? 3 : 2];
			FixedPoint s0 = Cross(p0, p1, center);
			FixedPoint s1 = Cross(p1, p2, center);
			FixedPoint s2 = Cross(p2, p0, center);
			if ((s0 >= 0 && s1 >= 0 && s2 >= 0) || (s0 <= 0 && s1 <= 0 && s2 <= 0)) return true;
		}
		return false;
	}

	private static FixedPoint Cross(FVector2 a, FVector2 b, FVector2 p)
	{
		return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
	}

	private static FixedPoint SqrDistanceToSegment(FVector2 p, FVector2 a, FVector2 b)
	{
		FVector2 ab = b - a;
		FixedPoint lengthSqr = ab.SqrMagnitude();
		if (lengthSqr == 0) return FVector2.SqrDistance(p, a);
		FixedPoint t = FixedPoint.Clamp(FVector2.DotProduct(p - a, ab) / lengthSqr, 0, 1);
		return FVector2.SqrDistance(p, a + ab * t);
	}

	/// <summary>
	/// Two circles moving in straight lines over the same step: true if they touch at any moment.
	/// </summary>
	public static bool CircleCircleSweepTest(FixedPoint radiusA, FVector2 startA, FVector2 endA, FixedPoint radiusB, FVector2 startB, FVector2 endB)
	{
		FVector2 offset = startB - startA;
		FVector2 relativeMove = (endB - startB) - (endA - startA);
		FixedPoint moveSqr = relativeMove.SqrMagnitude();
		FixedPoint t = 0;
		if (moveSqr > 0) t = FixedPoint.Clamp(-FVector2.DotProduct(offset, relativeMove) / moveSqr, 0, 1);
		FixedPoint radiusSum = radiusA + radiusB;
		return (offset + relativeMove * t).SqrMagnitude() <= radiusSum * radiusSum;
	}

	/// <summary>
	/// Number of ground-pathable cells in a row from start (not counted) along a cardinal direction;
	/// 0 when the first cell is blocked or off the grid.
	/// </summary>
	public static FixedPoint DistanceToLastPathablePointAlongLine(GridCoords start, FVector2 direction)
	{
		Grid grid = Grid.Get();
		GridCoords step = (GridCoords)direction;
		GridCoords cell = start + step;
		int cells = 0;
		while (grid.GroundPathingAllowed(cell))
		{
			cells++;
			cell += step;
		}
		return cells;
	}

	/// <summary>
	/// World points for a waypoint list: each cell's center plus offset.
	/// </summary>
	public static List<FVector2> ComputePathList(List<GridCoords> waypoints, FVector2 offset)
	{
		Grid grid = Grid.Get();
		List<FVector2> pathList = new List<FVector2>();
		for (int i = 0; i < waypoints.Count; i++)
		{
			pathList.Add(grid.WorldPositionForCenterOfGridBox(waypoints[i]) + offset);
		}
		return pathList;
	}

	/// <summary>
	/// The path's first and last cells and every cell where the step direction changes. A grasshopper
	/// jump in a straight line is no turn.
	/// </summary>
	public static List<GridCoords> GeneratePathWaypoints(Pathing pathing)
	{
		List<GridCoords> path = pathing.m_path;
		List<GridCoords> waypoints = new List<GridCoords>();
		if (path.Count == 0) return waypoints;
		waypoints.Add(path[0]);
		for (int i = 1; i < path.Count - 1; i++)
		{
			if (StepDirection(path[i - 1], path[i]) != StepDirection(path[i], path[i + 1]))
			{
				waypoints.Add(path[i]);
			}
		}
		if (path.Count > 1) waypoints.Add(path[path.Count - 1]);
		return waypoints;
	}

	private static GridCoords StepDirection(GridCoords from, GridCoords to)
	{
		return new GridCoords(Math.Sign(to.x - from.x), Math.Sign(to.y - from.y));
	}

	/// <summary>
	/// Index in save.m_gameStates of the state for that day (or night), or -1 if there is none.
	/// </summary>
	public static int StateIndexForSpecificState(SaveGameProto save, int day, bool isDay = true)
	{
		for (int i = 0; i < save.m_gameStates.Count; i++)
		{
			if (save.m_gameStates[i].m_currentDay == day && save.m_gameStates[i].m_isDay == isDay)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// A name made from the date and time: UTC for files sent to the server, local time otherwise.
	/// </summary>
	public static string GenerateSaveFileName(bool forUpload)
	{
		return (forUpload ? DateTime.UtcNow : DateTime.Now).ToString("yyyy-MM-dd_HH-mm-ss");
	}

	public static string CurrentTimeStampForFileName()
	{
		return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
	}

	/// <summary>
	/// Seconds as hh:mm:ss.
	/// </summary>
	public static string FormatTimestamp(float seconds)
	{
		int total = Mathf.FloorToInt(seconds);
		return string.Format("{0:00}:{1:00}:{2:00}", total / 3600, total / 60 % 60, total % 60);
	}

	/// <summary>
	/// Reads an optional minus sign and the digits; other characters are skipped.
	/// </summary>
	public static int IntParseFast(string value)
	{
		int result = 0;
		for (int i = 0; i < value.Length; i++)
		{
			char c = value[i];
			if (c >= '0' && c <= '9') result = result * 10 + (c - '0');
		}
		return value.Length > 0 && value[0] == '-' ? -result : result;
	}

	/// <summary>
	/// Every descendant of root, depth first; root itself is not included.
	/// </summary>
	public static List<GameObject> AllChildren(GameObject root)
	{
		List<GameObject> children = new List<GameObject>();
		foreach (Transform child in root.transform)
		{
			children.Add(child.gameObject);
			children.AddRange(AllChildren(child.gameObject));
		}
		return children;
	}

	/// <summary>
	/// Copies the files of a folder over those in another ("" is the working folder).
	/// </summary>
	public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
	{
		DirectoryInfo dir = new DirectoryInfo(sourceDirName);
		if (destDirName != "") Directory.CreateDirectory(destDirName);
		foreach (FileInfo file in dir.GetFiles())
		{
			file.CopyTo(Path.Combine(destDirName, file.Name), true);
		}
		if (!copySubDirs) return;
		foreach (DirectoryInfo subDir in dir.GetDirectories())
		{
			DirectoryCopy(subDir.FullName, Path.Combine(destDirName, subDir.Name), true);
		}
	}

	/// <summary>
	/// Volume 0..1 to mixer decibels; 0 gives the mixer's floor, C_MIN_DB.
	/// </summary>
	public static float PercentToDB(float percent)
	{
		if (percent <= 0) return C_MIN_DB;
		return Mathf.Max(C_MIN_DB, 20f * (float)Math.Log10(percent));
	}

	/// <summary>
	/// AES (CBC, PKCS7) with a base64 key and a new random IV, returned in base64 through iv.
	/// </summary>
	public static string Encrypt(string plainText, string base64Key, out string iv)
	{
		using (Aes aes = Aes.Create())
		{
			iv = Convert.ToBase64String(aes.IV);
		}
		return EncryptWithExistingIV(plainText, base64Key, iv);
	}

	public static string EncryptWithExistingIV(string plainText, string base64Key, string iv)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = Convert.FromBase64String(base64Key);
			aes.IV = Convert.FromBase64String(iv);
			using (ICryptoTransform encryptor = aes.CreateEncryptor())
			{
				byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
				return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
			}
		}
	}
}
