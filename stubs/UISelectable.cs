// Stand-in for Unity UI (UnityEngine.UI) controls: Selectable, Button, Slider, InputField, ScrollRect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Selectable : MonoBehaviour {
		public bool interactable = true;

		// Interactable unless a CanvasGroup above (up to one that ignores its parents) is not.
		public bool IsInteractable() {
			if (!interactable) return false;
			for (Transform t = transform; t != null; t = t.parent) {
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled) {
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) break;
				}
			}
			return true;
		}
	}

	public class Button : Selectable, IPointerClickHandler {
		[Serializable] public class ButtonClickedEvent : UnityEvent {}
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Left) Press();
		}

		public void Press() {
			if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
		}
	}

	public class Slider : Selectable {
		[Serializable] public class SliderEvent : UnityEvent<float> {}
		public float minValue, maxValue = 1;
		public bool wholeNumbers;
		public SliderEvent onValueChanged = new SliderEvent();
		[SerializeField] float m_Value;

		public float value {
			get { return m_Value; }
			set {
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		public float normalizedValue {
			get { return minValue == maxValue ? 0 : Mathf.InverseLerp(minValue, maxValue, m_Value); }
			set { this.value = Mathf.Lerp(minValue, maxValue, value); }
		}
	}

	public class InputField : Selectable {
		[Serializable] public class OnChangeEvent : UnityEvent<string> {}
		[Serializable] public class SubmitEvent : UnityEvent<string> {}
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		/// <summary>
		/// Nothing in this stub invokes onEndEdit; in Unity it fires when editing ends.
		/// </summary>
		public SubmitEvent onEndEdit = new SubmitEvent();
		public int characterLimit;
		[SerializeField] string m_Text = "";

		public string text {
			get { return m_Text; }
			set {
				value = value ?? "";
				if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
				if (value == m_Text) return;
				m_Text = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class ScrollRect : MonoBehaviour {
		public RectTransform content;
		public bool horizontal = true, vertical = true;
		/// <summary>
		/// Plain fields here that scroll nothing; in Unity they are computed from the content's
		/// position, and setting them moves the content.
		/// </summary>
		public float horizontalNormalizedPosition, verticalNormalizedPosition;
	}
}
