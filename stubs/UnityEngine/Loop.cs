// Stand-in for the Unity engine: the player loop (script messages, coroutines, destroys, scene
// loads), time, the application, the log and the resources folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>The host drives the engine one frame at a time through RunFrame.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static string levelToLoad;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static bool HasPendingCoroutines { get { return coroutines.Count > 0; } }

        /// <summary>Every object that is active in the scene, parents before children, in draw order.</summary>
        internal static IEnumerable<GameObject> ActiveObjects()
        {
            var stack = new Stack<GameObject>(roots.Where(g => g.activeSelf).Reverse());
            while (stack.Count > 0)
            {
                var go = stack.Pop();
                yield return go;
                for (int i = go.transform.children.Count - 1; i >= 0; i--)
                {
                    if (go.transform.children[i].gameObject.activeSelf) stack.Push(go.transform.children[i].gameObject);
                }
            }
        }

        static List<Behaviour> Behaviours()
        {
            return ActiveObjects().ToList().SelectMany(g => g.components.OfType<Behaviour>()).ToList();
        }

        public static void RunFrame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            // Time advances only by the deltaTime the host passes in, not by the real clock as in
            // Unity. A 1/32 frame time therefore adds up exactly, so the 32nd frame reads 1.
            Time.time += deltaTime;
            foreach (var b in Behaviours().Where(b => b.enabled && !b.started))
            {
                if (!b.isActiveAndEnabled || b.destroyed) continue;
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in Behaviours().Where(b => b.started))
            {
                if (b.isActiveAndEnabled && !b.destroyed) Send(b, "Update");
            }
            ResumeCoroutines(false);
            foreach (var graphic in Behaviours().OfType<UI.Graphic>().Where(g => g.enabled)) graphic.Rebuild();
            ResumeCoroutines(true);
            Input.EndFrame();
            var destroying = toDestroy.ToList();
            toDestroy.Clear();
            foreach (var obj in destroying) DestroyNow(obj);
            if (levelToLoad != null) LoadLevel();
        }

        /// <summary>
        /// Clears the whole engine, persistent objects included, for a fresh start. Time goes on, as
        /// the scripts' own classes keep the times they saw.
        /// </summary>
        public static void Reset()
        {
            foreach (var go in roots.ToList()) DestroyNow(go);
            coroutines.Clear();
            toDestroy.Clear();
            levelToLoad = null;
            Input.ReleaseTouches();
            Input.EndFrame();
        }

        static void LoadLevel()
        {
            string name = levelToLoad;
            levelToLoad = null;
            foreach (var go in roots.Where(g => !g.persistent).ToList()) DestroyNow(go);
            if (SceneManagement.SceneManager.scenes.TryGetValue(name, out var build)) build();
            else Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.inScene && go.activeInHierarchy) Deactivate(go);
                var all = go.GetComponentsInChildren<Component>(true);
                foreach (var b in all.OfType<Behaviour>().Where(b => b.awoken)) Send(b, "OnDestroy");
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
                foreach (var c in all)
                {
                    c.destroyed = c.gameObject.destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.awoken)
                {
                    if (b.isActiveAndEnabled) Send(b, "OnDisable");
                    Send(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
            coroutines.RemoveAll(co => co.owner.destroyed);
        }

        internal static void Activate(GameObject go) { Walk(go, b => Wake(b)); }
        /// <summary>
        /// Deactivating only sends OnDisable here. Coroutines of the object keep running, unlike
        /// Unity, which stops them when the GameObject is deactivated; only DestroyNow removes
        /// them.
        /// </summary>
        internal static void Deactivate(GameObject go) { Walk(go, b => { if (b.enabled && b.awoken) Send(b, "OnDisable"); }); }

        static void Walk(GameObject go, Action<Behaviour> action)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToList()) action(b);
            foreach (var child in go.transform.children.ToList())
            {
                if (child.gameObject.activeSelf) Walk(child.gameObject, action);
            }
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled) Send(b, "OnEnable");
        }

        /// <summary>Calls a script message such as Update, found by name as Unity does, private or not.</summary>
        internal static void Send(Behaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = b.GetType(); method == null && type != typeof(Behaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            if (method != null) Invoke(b, method, null);
        }

        /// <summary>An exception in a script is logged and the loop goes on, as in Unity.</summary>
        internal static void Invoke(object target, MethodInfo method, object[] args)
        {
            try
            {
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.endOfFrame != endOfFrame || !endOfFrame && co.frame >= Time.frameCount) continue;
                if (co.until == null || co.until()) Step(co);
            }
        }

        /// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
        static void Step(Coroutine co)
        {
            co.until = null;
            co.endOfFrame = false;
            co.frame = Time.frameCount;
            while (co.stack.Count > 0)
            {
                bool more;
                try
                {
                    more = co.stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                var current = co.stack.Peek().Current;
                switch (current)
                {
                    case WaitForSeconds wait:
                        float resumeAt = Time.time + wait.seconds;
                        co.until = () => Time.time >= resumeAt;
                        return;
                    case WaitForEndOfFrame _:
                        co.endOfFrame = true;
                        return;
                    case Coroutine other:
                        co.until = () => other.done;
                        return;
                    case CustomYieldInstruction custom:
                        co.until = () => !custom.keepWaiting;
                        return;
                    case AsyncOperation operation:
                        co.until = () => operation.isDone;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    default:
                        // Any other yielded value, null included, waits one frame, because
                        // ResumeCoroutines skips a coroutine until frameCount has passed the frame
                        // recorded for it.
                        return;
                }
            }
            co.done = true;
            coroutines.Remove(co);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> until;
        internal bool endOfFrame, done;
        internal int frame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        static readonly HashSet<UserAuthorization> granted = new HashSet<UserAuthorization>();

        /// <summary>A folder of the stand-in's, beside the program.</summary>
        public static string persistentDataPath { get { return Path.Combine(AppContext.BaseDirectory, "PersistentData"); } }

        /// <summary>Loads the scene at the end of the frame.</summary>
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }

        /// <summary>The stand-in device's user grants what is asked.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            granted.Add(mode);
            return new AsyncOperation { isDone = true };
        }

        public static bool HasUserAuthorization(UserAuthorization mode) { return granted.Contains(mode); }
    }

    public static class Debug
    {
        /// <summary>
        /// Every log goes to standard error, not to a player log as in Unity.
        /// </summary>
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    /// <summary>Reads the files under Resources/ beside the program; null where there is none.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            string key = typeof(T).Name + ":" + path;
            if (!loaded.TryGetValue(key, out var asset))
            {
                string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
                string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
                // A missing file is not cached, so every later Load of that path searches the
                // folder again.
                if (file == null) return null;
                asset = Read(typeof(T), file);
                if (asset != null) asset.name = Path.GetFileName(path);
                loaded[key] = asset;
            }
            return asset as T;
        }

        static Object Read(Type type, string file)
        {
            if (type == typeof(GameObject)) return Prefab(JObject.Parse(File.ReadAllText(file)));
            // The file's contents are ignored: the material gets a null shader and no properties,
            // unlike Unity, which loads its saved values.
            if (type == typeof(Material)) return new Material((Shader)null);
            if (type == typeof(Shader)) return new Shader();
            if (type == typeof(TextAsset)) return new TextAsset(File.ReadAllText(file));
            return null;
        }

        /// <summary>
        /// A prefab is JSON: name, layer, components (each a type with values for its members; a
        /// member that is a component names the child that holds it) and children.
        /// </summary>
        static GameObject Prefab(JObject json)
        {
            var go = new GameObject((string)json["name"], false) { layer = (int?)json["layer"] ?? 0 };
            foreach (JObject child in json["children"] ?? new JArray())
            {
                Prefab(child).transform.SetParent(go.transform, false);
            }
            foreach (JObject item in json["components"] ?? new JArray())
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType((string)item["type"])).First(t => t != null);
                var component = go.AddComponent(type);
                foreach (var property in item.Properties().Where(p => p.Name != "type"))
                {
                    var field = type.GetField(property.Name);
                    var prop = field == null ? type.GetProperty(property.Name) : null;
                    var memberType = field != null ? field.FieldType : prop.PropertyType;
                    object value = typeof(Component).IsAssignableFrom(memberType)
                        ? go.GetComponentsInChildren<Component>(true).First(c => c.name == (string)property.Value && memberType.IsInstanceOfType(c))
                        : property.Value.ToObject(memberType);
                    if (field != null) field.SetValue(component, value);
                    else prop.SetValue(component, value);
                }
            }
            return go;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The scenes of the build; the host registers each by name with the code that builds it.</summary>
    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        public static void Register(string name, Action build) { scenes[name] = build; }

        public static void LoadScene(string name) { PlayerLoop.levelToLoad = name; }
    }
}
