// Stand-in for UnityEngine's Camera: orthographic, looking down +z, unrotated; screen mapping from position, orthographicSize and Screen (or targetTexture) size.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> s_enabled = new List<Camera>();

		public float orthographicSize = 5f;
		public int targetDisplay;
		public RenderTexture targetTexture;
		public TransparencySortMode transparencySortMode;

		public static Camera main
		{
			get
			{
				s_enabled.RemoveAll(c => !c);
				return s_enabled.Find(c => c.gameObject.CompareTag("MainCamera")) ?? (s_enabled.Count > 0 ? s_enabled[0] : null);
			}
		}

		void OnEnable() => s_enabled.Add(this);
		void OnDisable() => s_enabled.Remove(this);

		/// <summary>
		/// This draws nothing, whereas Unity's Render renders the camera's view immediately.
		/// </summary>
		public void Render() { }

		float UnitsPerPixel => 2f * orthographicSize / (targetTexture ? targetTexture.height : Screen.height);

		Vector2 ScreenCentre => targetTexture ? new Vector2(targetTexture.width, targetTexture.height) * 0.5f : new Vector2(Screen.width, Screen.height) * 0.5f;

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			Vector2 d = ((Vector2)p - ScreenCentre) * UnitsPerPixel;
			return new Vector3(c.x + d.x, c.y + d.y, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			Vector2 s = ScreenCentre + new Vector2(p.x - c.x, p.y - c.y) / UnitsPerPixel;
			return new Vector3(s.x, s.y, p.z - c.z);
		}
	}
}
