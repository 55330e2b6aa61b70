// Unity engine stand-in (headless, written for this project): events, the UI components (plain state plus
// their events) and the event system's pointer interfaces. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase { }
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_Calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { m_Calls.Add(call); }
		public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }
		public void RemoveAllListeners() { m_Calls.Clear(); }
		public void Invoke() { foreach (UnityAction a in m_Calls.ToArray()) a(); }
	}
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { m_Calls.Remove(call); }
		public void RemoveAllListeners() { m_Calls.Clear(); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in m_Calls.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}
	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 delta { get; set; }
		public int pointerId { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public GameObject pointerEnter { get; set; }
	}
	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
		void Awake() { current = this; }
		/// <summary>
		/// Always false in this stub, whatever the pointer, unlike Unity, which reports whether the
		/// pointer is over an object hit by the event system's raycasts.
		/// </summary>
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }
	}
	public class BaseRaycaster : UIBehaviour { }
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		Material m_Material;
		public Material material { get { return m_Material ?? (m_Material = new Material((Shader)null)); } set { m_Material = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public void SetNativeSize() { }
	}
	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool richText { get; set; } = true;
		/// <summary>A width that grows with the text, as the layout would measure it.</summary>
		public float preferredWidth { get { return (text ?? "").Length * fontSize * 0.6f; } }
		/// <summary>
		/// One line of height from the font size alone (size 14 gives 16.8), whatever the text;
		/// Unity measures the laid-out text, so wrapped or multi-line text is taller there.
		/// </summary>
		public float preferredHeight { get { return fontSize * 1.2f; } }
	}
	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public float fillAmount { get; set; } = 1f;
	}
	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}
	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}
	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		bool m_IsOn;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public ToggleGroup group { get; set; }
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				// allowSwitchOff is never read in this stub, so the last toggle of a group can be
				// turned off; in Unity a group that disallows switch-off keeps one toggle on.
				if (value && group != null) group.TurnOthersOff(this);
				onValueChanged.Invoke(value);
			}
		}
	}
	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff { get; set; }
		internal void TurnOthersOff(Toggle on)
		{
			foreach (Toggle t in transform.root.GetComponentsInChildren<Toggle>(true)) if (t != on && t.group == this) t.isOn = false;
		}
	}
	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }
		string m_Text = "";
		Graphic m_Placeholder;
		/// <summary>On a placeholder layout, a blank "Placeholder" Text child, as Unity's default InputField has.</summary>
		public Graphic placeholder { get { if (m_Placeholder == null && gameObject.IsPlaceholder) m_Placeholder = transform.Find("Placeholder").GetComponent<Text>(); return m_Placeholder; } set { m_Placeholder = value; } }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		/// <summary>
		/// Fires onValueChanged on every set, even when the text is unchanged; Unity's InputField
		/// returns early when the new text equals the current one.
		/// </summary>
		public string text { get { return m_Text; } set { m_Text = value ?? ""; onValueChanged.Invoke(m_Text); } }
	}
	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
	}
	public class Slider : Selectable
	{
		public float value { get; set; }
		public float maxValue { get; set; } = 1f;
	}

	public class LayoutGroup : UIBehaviour { public TextAnchor childAlignment { get; set; } }
	public class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing { get; set; } }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class GridLayoutGroup : LayoutGroup { public Vector2 cellSize { get; set; } public Vector2 spacing { get; set; } }
	public class LayoutElement : UIBehaviour
	{
		public float minWidth { get; set; } = -1f;
		public float minHeight { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
	}
	public class ContentSizeFitter : UIBehaviour { }
	public class Shadow : UIBehaviour { public Color effectColor { get; set; } }
	public class Outline : Shadow { }

	/// <summary>Finds the raycast targets under a screen point: active Graphics whose rect holds it, topmost first.</summary>
	public class GraphicRaycaster : BaseRaycaster
	{
		public bool ignoreReversedGraphics { get; set; } = true;
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			Graphic[] all = GetComponentsInChildren<Graphic>();
			// Order here is only the reverse of child order, and ignoreReversedGraphics, canvases
			// and cameras are not consulted; Unity sorts hits by graphic depth.
			for (int i = all.Length - 1; i >= 0; i--)
				if (all[i].raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(all[i].rectTransform, eventData.position))
					resultAppendList.Add(new RaycastResult { gameObject = all[i].gameObject });
		}
	}
}

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
	}

	public static class RectTransformUtility
	{
		/// <summary>True when the screen point lies in the rect's corners as placed on the screen.</summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
		}
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			return true;
		}
	}
}
