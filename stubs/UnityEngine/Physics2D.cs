// Stand-in for UnityEngine's 2D physics queries: Physics2D.LinecastAll over enabled box/circle colliders in world space, RaycastHit2D, LayerMask with the project's layer table.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"Grid", "Projectile", "Wall", "Structure", "RollingPin", "Cake", "Worker", "Spice" };

		public static int NameToLayer(string name) => name == null ? -1 : Array.IndexOf(s_layers, name);
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public float distance, fraction;
		public Transform transform => collider ? collider.transform : null;
	}

	public abstract class Collider2D : Behaviour
	{
		internal static readonly List<Collider2D> s_enabled = new List<Collider2D>();

		public Vector2 offset;

		void OnEnable() => s_enabled.Add(this);
		void OnDisable() => s_enabled.Remove(this);

		// Entry fraction along start->end (0 when start is inside), or -1 when the segment misses.
		internal abstract float Cast(Vector2 start, Vector2 end);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		internal override float Cast(Vector2 start, Vector2 end)
		{
			Vector2 h = size * 0.5f, c = transform.TransformPoint(offset);
			Vector2[] p =
			{
				transform.TransformPoint(offset + new Vector2(-h.x, -h.y)), transform.TransformPoint(offset + new Vector2(h.x, -h.y)),
				transform.TransformPoint(offset + new Vector2(h.x, h.y)), transform.TransformPoint(offset + new Vector2(-h.x, h.y)),
			};
			float tIn = 0, tOut = 1;
			Vector2 d = end - start;
			for (int i = 0; i < 4; i++)
			{
				Vector2 e = p[(i + 1) % 4] - p[i], n = new Vector2(e.y, -e.x);
				if (Dot(n, c - p[i]) > 0)
				{
					n = -n;
				}
				float num = Dot(n, p[i] - start), den = Dot(n, d);
				if (den == 0)
				{
					if (num < 0)
					{
						return -1;
					}
				}
				else if (den < 0)
				{
					tIn = Math.Max(tIn, num / den);
				}
				else
				{
					tOut = Math.Min(tOut, num / den);
				}
			}
			return tIn <= tOut ? tIn : -1;
		}

		static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal override float Cast(Vector2 start, Vector2 end)
		{
			Vector2 c = transform.TransformPoint(offset);
			float scale = Math.Max(((Vector2)transform.TransformPoint(offset + new Vector2(1, 0)) - c).magnitude,
				((Vector2)transform.TransformPoint(offset + new Vector2(0, 1)) - c).magnitude);
			float r2 = radius * scale * radius * scale;
			Vector2 f = start - c, d = end - start;
			float cc = f.sqrMagnitude - r2;
			if (cc <= 0)
			{
				return 0;
			}
			float a = d.sqrMagnitude, b = f.x * d.x + f.y * d.y, disc = b * b - a * cc;
			if (a == 0 || disc < 0)
			{
				return -1;
			}
			float t = (-b - MathF.Sqrt(disc)) / a;
			return t >= 0 && t <= 1 ? t : -1;
		}
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5;

		public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			float length = (end - start).magnitude;
			foreach (Collider2D col in Collider2D.s_enabled)
			{
				float t;
				if (col && (layerMask & (1 << col.gameObject.layer)) != 0 && (t = col.Cast(start, end)) >= 0)
				{
					hits.Add(new RaycastHit2D { collider = col, fraction = t, distance = t * length, point = Vector2.Lerp(start, end, t) });
				}
			}
			hits.Sort((a, b) => a.fraction.CompareTo(b.fraction));
			return hits.ToArray();
		}
	}
}
