// Stand-in for the Unity engine: the UI (graphics, buttons, input fields), events and the event
// system with its touch input module.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (var call in listeners.ToList()) call(); }
        internal override UnityEventBase Copy() { var copy = (UnityEvent)MemberwiseClone(); copy.listeners = listeners.ToList(); return copy; }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (var call in listeners.ToList()) call(arg0); }
        internal override UnityEventBase Copy() { var copy = (UnityEvent<T0>)MemberwiseClone(); copy.listeners = listeners.ToList(); return copy; }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId;
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
    }

    /// <summary>
    /// Holds the selection and, as Unity's touch input module does, turns each finger into pointer
    /// events on the topmost object under it.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        class Pointer
        {
            public PointerEventData data;
            public GameObject press, drag, hover;
        }

        /// <summary>
        /// Unity's EventSystem.SetSelectedGameObject also sends deselect and select events to the
        /// old and new objects; this stub only stores the object and ignores the event data.
        /// </summary>
        readonly Dictionary<int, Pointer> pointers = new Dictionary<int, Pointer>();

        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { currentSelectedGameObject = selected; }

        protected override void OnEnable() { current = this; }

        /// <summary>
        /// Unity's EventSystem hands this work to its input module, which also sends enter,
        /// begin-drag and end-drag events and waits for a drag threshold; here OnDrag fires on
        /// every moved touch, and there is no enter event.
        /// </summary>
        protected virtual void Update()
        {
            foreach (var touch in Input.touches)
            {
                if (!pointers.TryGetValue(touch.fingerId, out var p))
                {
                    pointers[touch.fingerId] = p = new Pointer { data = new PointerEventData(this) { pointerId = touch.fingerId } };
                }
                var e = p.data;
                e.position = touch.position;
                e.delta = touch.deltaPosition;
                var over = Raycast(touch.position);
                if (touch.phase == TouchPhase.Began)
                {
                    e.pressPosition = touch.position;
                    p.hover = over;
                    p.press = Execute<IPointerDownHandler>(Handler<IPointerDownHandler>(over), h => h.OnPointerDown(e)) ?? Handler<IPointerClickHandler>(over);
                    p.drag = Handler<IDragHandler>(over);
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    Execute<IDragHandler>(p.drag, h => h.OnDrag(e));
                    if (Handler<IPointerExitHandler>(over) != Handler<IPointerExitHandler>(p.hover)) Execute<IPointerExitHandler>(Handler<IPointerExitHandler>(p.hover), h => h.OnPointerExit(e));
                    p.hover = over;
                }
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    Execute<IPointerUpHandler>(p.press, h => h.OnPointerUp(e));
                    if (p.press != null && p.press == Handler<IPointerClickHandler>(over)) Execute<IPointerClickHandler>(p.press, h => h.OnPointerClick(e));
                    Execute<IPointerExitHandler>(Handler<IPointerExitHandler>(p.hover), h => h.OnPointerExit(e));
                    pointers.Remove(touch.fingerId);
                }
            }
        }

        static IEnumerable<T> Handlers<T>(GameObject go)
        {
            return go.components.OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);
        }

        /// <summary>The first object up the parent chain that handles T.</summary>
        static GameObject Handler<T>(GameObject go)
        {
            for (var t = go ? go.transform : null; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Any()) return t.gameObject;
            }
            return null;
        }

        static GameObject Execute<T>(GameObject go, System.Action<T> call)
        {
            if (!go) return null;
            foreach (var handler in Handlers<T>(go).ToList()) call(handler);
            return go;
        }

        /// <summary>
        /// The topmost, in draw order, of the graphics that take raycasts and face the camera (each
        /// filter on them or their parents agreeing), as the default scene's graphic raycaster finds
        /// it; a 3D collider is hit only by a physics raycaster, which the scene has none of.
        /// </summary>
        static GameObject Raycast(Vector2 screenPoint)
        {
            var cam = Camera.allCameras.FirstOrDefault();
            GameObject hit = null;
            foreach (var go in PlayerLoop.ActiveObjects().ToList())
            {
                foreach (var component in go.components)
                {
                    if (component is UI.Graphic g && g.enabled && g.raycastTarget && Vector3.Dot(cam.transform.forward, g.transform.forward) > 0
                        && RectTransformUtility.ScreenPointToLocalPointInRectangle(g.rectTransform, screenPoint, cam, out var local)
                        && g.rectTransform.rect.Contains(local) && Filters(g.transform).All(f => f.IsRaycastLocationValid(screenPoint, cam)))
                    {
                        hit = go;
                    }
                }
            }
            return hit;
        }

        static IEnumerable<ICanvasRaycastFilter> Filters(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var filter in t.gameObject.components.OfType<ICanvasRaycastFilter>()) yield return filter;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        bool verticesDirty;

        protected static Texture2D s_WhiteTexture { get { return Texture2D.whiteTexture; } }

        public virtual Material material { get; set; }
        public virtual Texture mainTexture { get { return s_WhiteTexture; } }
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        /// <summary>The mesh that the UI rebuild fills, as the canvas would draw it.</summary>
        public Mesh workerMesh { get; private set; } = new Mesh();

        /// <summary>The renderer is not rebuilt, so a material change has nothing to redraw.</summary>
        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty() { verticesDirty = true; }

        protected override void OnEnable() { SetVerticesDirty(); }

        /// <summary>A quad over the rect: bottom left, top left, top right, bottom right.</summary>
        protected virtual void OnPopulateMesh(Mesh m)
        {
            var r = rectTransform.rect;
            m.vertices = new[] { new Vector3(r.xMin, r.yMin), new Vector3(r.xMin, r.yMax), new Vector3(r.xMax, r.yMax), new Vector3(r.xMax, r.yMin) };
            m.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        }

        internal void Rebuild()
        {
            if (!verticesDirty) return;
            verticesDirty = false;
            workerMesh = new Mesh();
            OnPopulateMesh(workerMesh);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// These bodies are empty in this stub, unlike Unity's Selectable, which on pointer down
        /// makes the object the selected one and updates its transition state.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    /// <summary>The phone keyboard edits the focused field; the host ends the edit with DeactivateInputField.</summary>
    public class InputField : Selectable, IPointerClickHandler
    {
        string textValue = "";

        public Text textComponent;
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
        public bool isFocused { get; private set; }

        public string text
        {
            get { return textValue; }
            set
            {
                textValue = value ?? "";
                if (textComponent) textComponent.text = textValue;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Unity's InputField also opens the touch screen keyboard when it activates; this stub
            // only sets the focus flag, and does so at once.
            if (interactable) isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(textValue);
        }
    }
}
