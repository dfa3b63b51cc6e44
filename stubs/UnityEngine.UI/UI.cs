// Stand-in for UnityEngine.UI and UnityEngine.EventSystems: UI components keep what is set on them
// (nothing is drawn); a Button's onClick and the pointer handlers run when the host taps an object.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public Material material;
		public RectTransform rectTransform => transform as RectTransform;
		/// <summary>
		/// Sets the alpha at once and for good. Unity's CrossFadeAlpha fades the canvas renderer's
		/// alpha over the duration and leaves color untouched.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { color.a = alpha; }
		public void SetAllDirty() { }
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite;
		public Sprite overrideSprite;
		public Type type;
		public float fillAmount = 1f;
		public bool preserveAspect;
		public void SetNativeSize() { }
	}

	public class RawImage : MaskableGraphic { public Texture texture; }

	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		/// <summary>
		/// Ignores CanvasGroup.interactable on parent objects, which Unity's IsInteractable also
		/// heeds.
		/// </summary>
		public bool IsInteractable() => interactable && isActiveAndEnabled;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		/// <summary>
		/// Reacts to any pointer button. Unity's Button responds only to the left button.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
	}

	public class LayoutGroup : UIBehaviour { public RectOffset padding = new RectOffset(); }
	public class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing; public bool childForceExpandWidth = true, childForceExpandHeight = true; }
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
		public Constraint constraint;
		public int constraintCount = 2;
	}
	public class RectOffset { public int left, right, top, bottom; }
	public class CanvasScaler : UIBehaviour { }
	public class GraphicRaycaster : UIBehaviour { }
	public class ScrollRect : UIBehaviour { public RectTransform content; public Vector2 normalizedPosition; }
	public class Mask : UIBehaviour { }
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public Vector2 position, delta, pressPosition;
		public int pointerId;
		public GameObject pointerPress, pointerEnter;
		public PointerEventData(EventSystem eventSystem) { }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

	public class EventSystem : UIBehaviour
	{
		/// <summary>
		/// Unity's EventSystem.current is null while the scene has no event system. The getter
		/// below makes one instead.
		/// </summary>
		static EventSystem s_Current;
		/// <summary>The scene's event system (made on first use, as the scene would hold one).</summary>
		public static EventSystem current => s_Current ? s_Current : (s_Current = new GameObject("EventSystem").AddComponent<EventSystem>());
		public GameObject currentSelectedGameObject { get; private set; }
		/// <summary>Stand-in: set by the host while a finger presses a UI object rather than the world.</summary>
		public static bool PointerOverUI;
		/// <summary>
		/// No raycast is made: for any pointer, over anything, the answer is the flag the host
		/// sets.
		/// </summary>
		public bool IsPointerOverGameObject() => PointerOverUI;
		public bool IsPointerOverGameObject(int pointerId) => PointerOverUI;
		public void SetSelectedGameObject(GameObject go) { currentSelectedGameObject = go; }
	}
}
