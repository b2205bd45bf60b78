// Stand-in for the Unity engine: objects, game objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum Space { World, Self }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    /// <summary>
    /// The attribute is declared here, but AddComponent never reads it, so a second copy of such a
    /// component is added. Unity refuses the duplicate.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    public class Object
    {
        string _name;
        internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        /// <summary>A destroyed object equals null and tests false, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        /// <summary>A copy of an asset such as a material, shader or texture.</summary>
        internal virtual Object Clone()
        {
            var copy = (Object)MemberwiseClone();
            copy.name = name + "(Clone)";
            return copy;
        }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null) return (T)original.Clone();
            var map = new Dictionary<Object, Object>();
            var clone = GameObject.CloneTree(go, map);
            clone.name = go.name + "(Clone)";
            clone.EnterScene();
            return (T)map[original];
        }

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) PlayerLoop.toDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Unity warns and ignores a GameObject that is not a root. This stub marks the root of
            // its hierarchy as persistent instead.
            var go = target as GameObject ?? (target as Component).gameObject;
            go.transform.root.gameObject.persistent = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene, persistent;
        bool activeSelfValue = true;

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            this.inScene = inScene;
            if (inScene) PlayerLoop.roots.Add(this);
        }

        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (!inScene || transform.parent != null && !transform.parent.gameObject.activeInHierarchy) return;
            if (!was) PlayerLoop.Activate(this);
            else PlayerLoop.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            // Graphics require a RectTransform, which takes the place of the plain Transform.
            if (typeof(RectTransform).IsAssignableFrom(type) || typeof(UI.Graphic).IsAssignableFrom(type))
            {
                UseRectTransform();
                if (type == typeof(RectTransform)) return transform;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (inScene && activeInHierarchy && component is Behaviour b) PlayerLoop.Wake(b);
            return component;
        }

        void UseRectTransform()
        {
            if (transform is RectTransform) return;
            var old = transform;
            var rect = new RectTransform
            {
                gameObject = this, parentTransform = old.parentTransform, children = old.children,
                localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale,
            };
            foreach (var child in rect.children) child.parentTransform = rect;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
            components[components.IndexOf(old)] = rect;
            transform = rect;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            found.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children)
            {
                if (includeInactive || child.gameObject.activeSelf) Collect(child.gameObject, found, includeInactive);
            }
        }

        public static GameObject Find(string name)
        {
            // The whole name is compared. Unity also accepts a slash-separated path of parent and
            // child names, which finds nothing here.
            return PlayerLoop.ActiveObjects().FirstOrDefault(go => go.name == name);
        }

        /// <summary>Calls the method of that name on every script of this object, with the value when it takes one.</summary>
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                var method = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
                if (method == null) continue;
                received = true;
                PlayerLoop.Invoke(behaviour, method, method.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>Copies the object with its children and components; references inside the copy point into the copy.</summary>
        internal static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var root = Copy(original, map);
            foreach (var component in map.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        if (value is Object o && map.TryGetValue(o, out var copy)) field.SetValue(component, copy);
                        else if (value is UnityEventBase e) field.SetValue(component, e.Copy());
                    }
                }
            }
            root.transform.parentTransform = null;
            return root;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name, false) { layer = original.layer, activeSelfValue = original.activeSelfValue };
            map[original] = go;
            go.components.Clear();
            foreach (var component in original.components)
            {
                var copy = (Component)component.ShallowCopy();
                copy.gameObject = go;
                if (copy is Behaviour b) b.awoken = b.started = false;
                go.components.Add(copy);
                map[component] = copy;
            }
            go.transform = (Transform)map[original.transform];
            go.transform.children = new List<Transform>();
            foreach (var child in original.transform.children)
            {
                var childCopy = Copy(child.gameObject, map);
                childCopy.transform.parentTransform = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        /// <summary>Puts a copy or a loaded object into the scene and wakes its scripts.</summary>
        internal void EnterScene()
        {
            foreach (var go in GetComponentsInChildren<Transform>(true).Select(t => t.gameObject)) go.inScene = true;
            PlayerLoop.roots.Add(this);
            if (activeSelfValue) PlayerLoop.Activate(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awoken, started;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue) return;
                enabledValue = value;
                if (gameObject.inScene && gameObject.activeInHierarchy && awoken) PlayerLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return enabledValue && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine); }
        public void StopAllCoroutines() { PlayerLoop.coroutines.RemoveAll(c => c.owner == this); }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            var q = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        /// <summary>Keeps the world position, rotation and scale by default, as Unity does.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else PlayerLoop.roots.Remove(gameObject);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            else if (gameObject.inScene) PlayerLoop.roots.Add(gameObject);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
            }
            if (!gameObject.inScene) return;
            if (!wasActive && gameObject.activeInHierarchy) PlayerLoop.Activate(gameObject);
            else if (wasActive && !gameObject.activeInHierarchy) PlayerLoop.Deactivate(gameObject);
        }

        public void Translate(float x, float y, float z) { position += rotation * new Vector3(x, y, z); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        List<Transform> Siblings { get { return parentTransform != null ? parentTransform.children : PlayerLoop.roots.Select(g => g.transform).ToList(); } }
        public int GetSiblingIndex() { return Siblings.IndexOf(this); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void SetSiblingIndex(int index)
        {
            // The method returns at once for a root object, so root objects keep their order.
            // Unity reorders them among the scene's root objects.
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// Setting anchorMin or anchorMax here is a plain field write that leaves localPosition
        /// unchanged. In Unity, anchoredPosition is kept and localPosition moves with the anchors.
        /// </summary>
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        Vector2 anchored;

        /// <summary>Moves the object by the change, the anchors being fixed.</summary>
        public Vector2 anchoredPosition
        {
            get { return anchored; }
            set { localPosition += (Vector3)(value - anchored); anchored = value; }
        }

        /// <summary>Relative to the parent's rect between the anchors, plus sizeDelta, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                var size = sizeDelta;
                if (parent is RectTransform p)
                {
                    var parentRect = p.rect;
                    size += Vector2.Scale(anchorMax - anchorMin, new Vector2(parentRect.width, parentRect.height));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Casts the camera's ray through the screen point onto the rectangle's plane.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            // A null camera throws here. Unity treats null as a Screen Space Overlay canvas and
            // uses the screen point directly.
            var origin = cam.ViewportToWorldPoint(new Vector3(screenPoint.x / Screen.width, screenPoint.y / Screen.height, 0));
            Vector3 direction = cam.transform.forward, normal = rect.forward;
            float facing = Vector3.Dot(direction, normal);
            if (Mathf.Abs(facing) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - origin, normal) / facing;
            localPoint = rect.InverseTransformPoint(origin + direction * distance);
            return true;
        }
    }
}
