// Stand-in for Unity's event system (UnityEngine.EventSystems): EventSystem, pointer events, ExecuteEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler {}
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

	public class EventSystem : MonoBehaviour {
		public static EventSystem current;

		void OnEnable() {
			current = this;
		}

		void OnDisable() {
			if (current == this) current = null;
		}

		// No graphic raycaster in the stand-in: nothing is hit.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
			raycastResults.Clear();
		}
	}

	public class BaseEventData {
		public EventSystem eventSystem;

		public BaseEventData(EventSystem eventSystem) {
			this.eventSystem = eventSystem;
		}
	}

	public class PointerEventData : BaseEventData {
		public enum InputButton { Left, Right, Middle }
		public Vector2 position;
		public InputButton button;
		public int clickCount;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
		}
	}

	public struct RaycastResult {
		public GameObject gameObject;
	}

	public static class ExecuteEvents {
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
		public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
		public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
		public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter((PointerEventData)e);
		public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, e) => h.OnPointerExit((PointerEventData)e);

		// Calls the handler on every active and enabled component of target implementing T.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
			if (target == null) return false;
			int count = 0;
			foreach (Component c in target.GetComponents<Component>()) {
				if (!(c is T) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
				count++;
				try {
					functor((T)(object)c, eventData);
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
			return count > 0;
		}
	}
}
