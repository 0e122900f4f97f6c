// Plain stand-in of Unity's UI (not the real engine): UnityEngine.Events, UnityEngine.EventSystems and
// UnityEngine.UI. Graphics, selectables and layout components hold their values; nothing is drawn or laid out.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase {
		internal readonly List<System.Delegate> calls = new List<System.Delegate>();
		public void RemoveAllListeners() => calls.Clear();
	}

	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) => calls.Add(call);

		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> call in calls.ToArray()) call?.Invoke(arg0);
		}
	}

	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) => calls.Add(call);

		// Over a copy: a listener may change the listeners. An exception goes to the caller.
		public void Invoke() {
			foreach (UnityAction call in calls.ToArray()) call?.Invoke();
		}
	}
}

namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		protected virtual void Start() { }
	}

	public class EventSystem : UIBehaviour {
		public int pixelDragThreshold { get; set; } = 10;
	}

	public class PointerEventData {
		public PointerEventData(EventSystem eventSystem) { }
	}

	public interface IPointerClickHandler {
		void OnPointerClick(PointerEventData eventData);
	}
}

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		public Color color { get; set; } = Color.white;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic {
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1;
	}

	public class Text : MaskableGraphic {
		public string text { get; set; } = "";
		public Font font { get; set; }
		public FontStyle fontStyle { get; set; }
		public int resizeTextMaxSize { get; set; } = 40;
	}

	public class Selectable : UIBehaviour {
		public bool interactable { get; set; } = true;

		// Interactable, and no enclosing CanvasGroup forbids it (up to one that ignores its parent groups).
		public bool IsInteractable() {
			for (Transform t = transform; t is object; t = t.parent) {
				CanvasGroup[] groups = t.gameObject.GetComponents<CanvasGroup>().Where(g => g.enabled).ToArray();
				if (groups.Any(g => !g.interactable)) return false;
				if (groups.Any(g => g.ignoreParentGroups)) break;
			}
			return interactable;
		}
	}

	public class Button : Selectable, IPointerClickHandler {
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData) {
			if (enabled && gameObject.activeInHierarchy && IsInteractable()) onClick.Invoke();
		}
	}

	// Like Unity's, a change of isOn or value, by the code or the user, raises onValueChanged; a tap flips a toggle.
	public class Toggle : Selectable, IPointerClickHandler {
		public class ToggleEvent : UnityEvent<bool> { }

		private bool on;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }

		public void OnPointerClick(PointerEventData eventData) {
			if (enabled && gameObject.activeInHierarchy && IsInteractable()) isOn = !isOn;
		}
	}

	public class Slider : Selectable {
		public class SliderEvent : UnityEvent<float> { }

		private float at;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		// From 0 to 1, Unity's default range.
		public float value { get => at; set { value = System.Math.Clamp(value, 0f, 1f); if (at == value) return; at = value; onValueChanged.Invoke(value); } }
	}

	public class Scrollbar : Selectable {
		public float value { get; set; }
	}

	public class ScrollRect : UIBehaviour {
		public float verticalNormalizedPosition { get; set; } = 1;
	}

	public class LayoutElement : UIBehaviour {
		public float minHeight { get; set; } = -1;
		public float preferredHeight { get; set; } = -1;
	}

	public abstract class LayoutGroup : UIBehaviour {
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public class GridLayoutGroup : LayoutGroup {
		public Vector2 cellSize { get; set; } = new Vector2(100, 100);
		public Vector2 spacing { get; set; }
		public int constraintCount { get; set; } = 2;
	}
}
