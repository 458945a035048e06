using UnityEngine;

/// <summary>
/// Drags the camera within the level bounds and picks an orthographic size from the screen aspect
/// ratio.
/// </summary>
public class MainCamera : MonoBehaviour
{
	public float m_mouseSpeed;
	public float m_touchSpeed;

	public float m_edgeBuffer;
	public float m_bottomOffset;

	public float m_5_4_Size;
	public float m_4_3_Size;
	public float m_16_10_Size;
	public float m_16_9_Size;
	public float m_default_Size;

	public Camera m_camera;

	bool m_dragging;
	bool m_dragged; // use w/ HasDragged() to know if we moved after releasing mouse/touch

	Vector2 m_cameraMin;
	Vector2 m_cameraMax;

	public void Initialize()
	{
		Bounds cameraBounds = Level.Get().m_cameraBounds;

		// Half-height of the view in world units. conSize is the matching half-width, for example
		// 5 × 1920 / 1080 ≈ 8.89.
		float camSize = gameObject.GetComponent<Camera>().orthographicSize;
		float conSize = camSize * Screen.width / Screen.height;

		if (m_edgeBuffer == 0f) { m_edgeBuffer = 0.001f; } // avoid divide by zero

		// Bounds are shrunk by the half-view so the view edge stays inside the level. The min is
		// divided and the max multiplied by m_edgeBuffer, so a value above 1 widens the range on
		// both sides.
		m_cameraMin.x = (conSize + cameraBounds.center.x - cameraBounds.extents.x) / m_edgeBuffer;
		m_cameraMin.y = (camSize + cameraBounds.center.y - cameraBounds.extents.y) / m_edgeBuffer - m_bottomOffset;

		m_cameraMax.x = (cameraBounds.center.x + cameraBounds.extents.x - conSize) * m_edgeBuffer;
		m_cameraMax.y = (cameraBounds.center.y + cameraBounds.extents.y - camSize) * m_edgeBuffer;
	}

	void Update()
	{
		if (GameSystem.Get().m_runMode == RunMode.jump)
		{
			UpdateCameraSize();	
		}
	}

	void LateUpdate()
    {
		if (!GameSystem.Get().m_levelLoaded)
		{
			return;
		}

		// yes, when they click on an object, we drag
		if (Input.GetMouseButtonDown(0) && (UISystem.Get().m_currentInputControl == null) && (Player.Get().m_placementMode == PlacementMode.none) && !Level.Get().m_cameraLocked)
		{
			StartDragging();
		}
		else if (Input.GetMouseButtonUp(0))
		{
			StopDragging();
		}

		// they've triggered a camera drag
		if (m_dragging)
		{
			// on a device for now assume touch
			if (Input.touches.Length != 0)
			{
				// A touch takes priority over the mouse. Only the first touch drives the drag.
				DoDrag(Input.touches[0].deltaPosition * m_touchSpeed);
			}
			// on a PC drag the mouse
			else if (Input.GetMouseButton(0))
			{
				DoDrag(new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")) * m_mouseSpeed);
			}
		}
    }

	// when camera is dragging we know to ignore all other normal presses GameSystem.GetMouseButton
	void StartDragging()
	{
		m_dragging = true;
		m_dragged = false;
	}

	void StopDragging()
	{
		m_dragging = false;
	}

	// a flag to tell anyone that cares that the mouse is dragging the camera
	public bool IsDragging()
	{
		return m_dragging;
	}
	
	// a flag to tell whoever checks it that we've moved the camera since the press (can be used after release)
	public bool HasDragged()
	{
		return m_dragged;
	}
	
	// move the main camera GameObject around
	void DoDrag(Vector2 delta)
	{
		// haven't moved, no need to kick off math (saves us from checking this everywhere it's called)
		if (delta.x == 0 && delta.y == 0) { return; }

		m_dragged = true;
		
		// have to find our actual camera here because we can't count on m_camera GameObject to be there!
		GameObject camera = UnityEngine.Camera.main.gameObject;

		Vector3 position = camera.transform.position;
		// Subtracted so that the world follows the finger or cursor.
		Vector3 newPosition = new Vector3(position.x - delta.x, position.y - delta.y, position.z);
		
		// With a level narrower than the view, the min exceeds the max and Clamp no longer keeps
		// the view inside.
		newPosition.x = Mathf.Clamp(newPosition.x, m_cameraMin.x, m_cameraMax.x);
		newPosition.y = Mathf.Clamp(newPosition.y, m_cameraMin.y, m_cameraMax.y);

		camera.transform.position = newPosition;
	}

	// this is called from all screen size changes (e.g. devices rotated that have portrait/landscape)
	public void UpdateCameraSize()
	{
		// jump level maintains the same size, but the sizes change between 5:4 (old ipad) and 16:9 (mobile default)
		if (m_camera == null)
		{
			return;
		}

		if (GameSystem.Get().m_runMode == RunMode.jump && Screen.height > 0)
		{
			// Jump mode has a continuous fit above 1.77, where size shrinks in proportion. For
			// example, 16:9 size 5 at ratio 2.0 gives 5 × 1.77 / 2 ≈ 4.43. Narrower screens use
			// fixed buckets.
			float ratio = (float)Screen.width/(float)Screen.height;

			if (ratio > 1.77f)
			{
				m_camera.orthographicSize = m_16_9_Size * 1.77f / ratio;
			}
			else if (ratio >= 1.6f)
			{
				m_camera.orthographicSize = m_16_10_Size;
			}
			else if (ratio >= 1.33f)
			{
				m_camera.orthographicSize = m_4_3_Size;
			}
			else
			{
				m_camera.orthographicSize = m_5_4_Size;
			}
		}
		// normal behavior, the screen resizes the parent main camera based on aspect ratio
		else 
		{
			// Compared as a two-decimal string, so only ratios that round exactly to a listed
			// value match. The "n2" format depends on the current culture's decimal separator, and
			// a zero height gives no match.
			string ratio = ((float)Screen.width/(float)Screen.height).ToString("n2");

			if (ratio == "1.25")
			{
				m_camera.orthographicSize = m_5_4_Size;
			}
			else if (ratio == "1.33")
			{
				m_camera.orthographicSize = m_4_3_Size;
			}
			else if (ratio == "1.60")
			{
				m_camera.orthographicSize = m_16_10_Size;
			}
			else if (ratio == "1.78")
			{
				m_camera.orthographicSize = m_16_9_Size;
			}
			else
			{
				m_camera.orthographicSize = m_default_Size;
			}
		}
	}

	public void SetDisplay(int display)
	{
		m_camera.targetDisplay = display;
	}
}
