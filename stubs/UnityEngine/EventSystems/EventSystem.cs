// Stand-in for UnityEngine.EventSystems' EventSystem, event data and input modules. Stand-in member: EventSystem.pointerOverObject,
// set by the host to the UI object under the pointer; raycasts answer from it and its parents instead of from screen positions.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
	}

	public class EventSystem : UIBehaviour
	{
		public static GameObject pointerOverObject;
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();
		GameObject m_CurrentSelected;

		public static EventSystem current => s_Systems.Count > 0 ? s_Systems[0] : null;
		public GameObject currentSelectedGameObject => m_CurrentSelected;

		public void SetSelectedGameObject(GameObject selected)
		{
			if (selected == m_CurrentSelected)
				return;
			BaseEventData data = new BaseEventData(this);
			ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.deselectHandler);
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.selectHandler);
		}

		/// <summary>
		/// Unity answers from the pointer data its input module kept from the last processed event,
		/// while this stub raycasts afresh from pointerOverObject when called.
		/// </summary>
		public bool IsPointerOverGameObject()
		{
			List<RaycastResult> results = new List<RaycastResult>();
			RaycastAll(null, results);
			return results.Count > 0;
		}

		// Graphics that take raycasts on pointerOverObject and its parents, topmost first, under an enabled Canvas.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			GameObject go = pointerOverObject;
			if (go == null || !go.activeInHierarchy)
				return;
			Canvas canvas = go.transform.GetComponentInParent<Canvas>();
			if (canvas == null || !canvas.enabled)
				return;
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				Graphic graphic = t.GetComponent<Graphic>();
				if (graphic != null && graphic.enabled && graphic.raycastTarget)
					raycastResults.Add(new RaycastResult { gameObject = t.gameObject });
			}
		}

		protected override void OnEnable() { s_Systems.Add(this); }
		protected override void OnDisable() { s_Systems.Remove(this); }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		public virtual void DeactivateModule() { }
	}

	public class StandaloneInputModule : BaseInputModule
	{
		/// <summary>
		/// Unity's standalone module also sends pointer-exit events for the pointers it tracks
		/// before it clears the selection; this one only clears the selection.
		/// </summary>
		public override void DeactivateModule()
		{
			base.DeactivateModule();
			EventSystem eventSystem = GetComponent<EventSystem>();
			if (eventSystem != null)
				eventSystem.SetSelectedGameObject(null);
		}
	}
}
