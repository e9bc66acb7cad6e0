// Stand-in for the engine's UI and EventSystems: graphics, images, buttons, toggles, sliders,
// dropdowns, scroll views and the event system's selection hold the values set and raise their
// events. Nothing is drawn; pointer and navigation events come only from callers.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        /// <summary>
        /// Each read calls AddComponent, while Unity returns the object's existing RectTransform.
        /// </summary>
        public RectTransform rectTransform => (RectTransform)gameObject.AddComponent(typeof(RectTransform));
        public virtual void SetAllDirty() { }
        /// <summary>
        /// Sets the alpha of color at once and ignores duration and time scale; Unity tweens the
        /// canvas renderer's color over the duration and leaves color unchanged.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => color.a = alpha;
        public void CrossFadeColor(Color target, float duration, bool ignoreTimeScale, bool useAlpha) => color = target;
    }

    public class MaskableGraphic : Graphic { public bool maskable = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite, overrideSprite;
        public Type type;
        public FillMethod fillMethod;
        public float fillAmount = 1f;
        public bool preserveAspect, fillClockwise = true;
        /// <summary>
        /// Does nothing; Unity resizes the rect to the sprite's native size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class RawImage : MaskableGraphic { public Texture texture; }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white,
            selectedColor = Color.white, disabledColor = Color.white, colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IMoveHandler
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Navigation navigation;
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public bool IsInteractable() => interactable;
        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnMove(AxisEventData eventData) { }
        /// <summary>
        /// Returns the explicit link whatever the navigation mode is; in the other modes Unity
        /// searches for a neighbour instead.
        /// </summary>
        public Selectable FindSelectableOnUp() => navigation.selectOnUp;
        public Selectable FindSelectableOnDown() => navigation.selectOnDown;
        public Selectable FindSelectableOnLeft() => navigation.selectOnLeft;
        public Selectable FindSelectableOnRight() => navigation.selectOnRight;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// A click, as the pointer or the submit action would make it.
        public void Press() { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        public Graphic graphic;
        bool on;
        /// <summary>
        /// The group is never told, so turning this toggle on leaves the group's other toggles on,
        /// unlike Unity.
        /// </summary>
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => on = value;
    }

    public class ToggleGroup : UIBehaviour { public bool allowSwitchOff; }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        float current;
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (current == v) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
        public float normalizedValue { get => Mathf.InverseLerp(minValue, maxValue, value); set => this.value = Mathf.Lerp(minValue, maxValue, value); }
        /// <summary>
        /// Skips the wholeNumbers rounding that both the value setter and Unity apply.
        /// </summary>
        public void SetValueWithoutNotify(float v) => current = Mathf.Clamp(v, minValue, maxValue);
    }

    public class Scrollbar : Selectable { public float value, size; }

    public class Dropdown : Selectable
    {
        public class OptionData { public string text; public Sprite image; public OptionData(string text) { this.text = text; } }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        int current;
        /// <summary>
        /// Stored without clamping; Unity clamps the index to the options list.
        /// </summary>
        public int value { get => current; set { if (current == value) return; current = value; onValueChanged.Invoke(value); } }
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> names) { foreach (string n in names) options.Add(new OptionData(n)); }
        public void RefreshShownValue() { }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public string text = "";
        public bool isFocused { get; private set; }
        public virtual void OnPointerClick(PointerEventData eventData) => isFocused = true;
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content, viewport;
        public float verticalNormalizedPosition = 1f, horizontalNormalizedPosition;
        public Vector2 normalizedPosition { get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; } }
        public bool horizontal = true, vertical = true;
        public Scrollbar verticalScrollbar, horizontalScrollbar;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
    }

    public class CanvasScaler : UIBehaviour { public Vector2 referenceResolution = new Vector2(800, 600); }
    public class GraphicRaycaster : UIBehaviour { }
    public class LayoutGroup : UIBehaviour { }
    /// <summary>
    /// Does nothing; Unity recomputes the layout under the root at once.
    /// </summary>
    public class LayoutRebuilder { public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { } }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public bool overrideSorting;
        public float scaleFactor = 1f;
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        public EventSystem currentInputModule;
        public GameObject selectedObject { get => EventSystem.current?.currentSelectedGameObject; set => EventSystem.current?.SetSelectedGameObject(value); }
        public BaseEventData(EventSystem eventSystem) { currentInputModule = eventSystem; }
    }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position, delta;
        public GameObject pointerEnter, pointerPress;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
    public class AxisEventData : BaseEventData
    {
        public MoveDirection moveDir;
        public Vector2 moveVector;
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    /// The current selection; changing it sends OnDeselect and OnSelect to the handlers on the objects.
    public class EventSystem : UIBehaviour
    {
        static EventSystem currentField;
        public static EventSystem current
        {
            // Falls back to searching for an EventSystem; Unity's current is set when an
            // EventSystem enables.
            get => currentField != null ? currentField : currentField = FindObjectOfType<EventSystem>();
            set => currentField = value;
        }
        public GameObject firstSelectedGameObject;
        public bool sendNavigationEvents = true;
        GameObject selected;
        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject go) => SetSelectedGameObject(go, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject go, BaseEventData data)
        {
            // A nested call returns silently, where Unity logs an error and then returns.
            if (alreadySelecting || go == selected) return;
            alreadySelecting = true;
            if (selected != null) foreach (IDeselectHandler h in selected.GetComponents<IDeselectHandler>()) h.OnDeselect(data);
            selected = go;
            if (go != null) foreach (ISelectHandler h in go.GetComponents<ISelectHandler>()) h.OnSelect(data);
            alreadySelecting = false;
        }
        /// <summary>
        /// Always false, whereas Unity asks the input module whether the pointer is over an object.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
    }
}
