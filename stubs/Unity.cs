// Stand-in for the Unity engine: runs the game's scripts frame by frame in a console. Nothing is drawn or
// heard; Animator.Play and AudioSource.Play write a line instead. Engine is the host's side: scenes, frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public enum KeyCode { Space, E, Return, Escape, LeftShift }

    public static class Engine
    {
        internal static List<GameObject> all = new();
        internal static List<(double due, MonoBehaviour target, MethodInfo method)> invokes = new();
        internal static List<(double due, GameObject target)> destroys = new();
        internal static List<Func<bool>> tweens = new();
        static Dictionary<string, Action> scenes = new();
        internal static Action pending;
        internal static KeyCode[] keys = { };
        public static double time;
        public static bool running;

        public static void Register(string scene, Action build) => scenes[scene] = build;
        internal static void LoadNext(string scene) => pending = scenes[scene];

        public static void Load(string scene) => Build(scenes[scene]);

        public static IEnumerable<T> Objects<T>() => all.SelectMany(o => o.components).OfType<T>();

        public static void Frame(float deltaTime, params KeyCode[] down)
        {
            Time.deltaTime = deltaTime;
            time += deltaTime;
            keys = down;
            tweens.RemoveAll(t => !t()); // before the scripts: a tween made in a frame starts in the next
            var live = all.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in live.Where(b => !b.started)) { b.started = true; Call(b, "Start"); }
            // Update runs here on every live behaviour whatever its enabled flag, unlike Unity,
            // which skips disabled behaviours.
            foreach (var b in live.Where(b => b)) Call(b, "Update");
            foreach (var i in invokes.Where(i => i.due <= time).OrderBy(i => i.due).ToList())
            {
                invokes.Remove(i);
                if (i.target) i.method.Invoke(i.target, null);
            }
            foreach (var d in destroys.Where(d => d.due <= time).ToList()) { destroys.Remove(d); Kill(d.target); }
            if (pending != null) { var build = pending; pending = null; Build(build); }
        }

        // The real-time loop: about 60 frames a second, keys read from the terminal without echo.
        public static void Run(string scene)
        {
            var map = new Dictionary<ConsoleKey, KeyCode> { [ConsoleKey.Spacebar] = KeyCode.Space, [ConsoleKey.E] = KeyCode.E,
                [ConsoleKey.Enter] = KeyCode.Return, [ConsoleKey.Escape] = KeyCode.Escape, [ConsoleKey.Tab] = KeyCode.LeftShift };
            running = true;
            Load(scene);
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (running)
            {
                Thread.Sleep(16);
                var down = new List<KeyCode>();
                while (Console.KeyAvailable) if (map.TryGetValue(Console.ReadKey(true).Key, out var k)) down.Add(k);
                double now = clock.Elapsed.TotalSeconds;
                Frame((float)(now - last), down.ToArray());
                last = now;
            }
        }

        static void Build(Action build)
        {
            foreach (var o in all.ToList()) Kill(o);
            build();
        }

        internal static MethodInfo Method(object o, string name) =>
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        static void Call(object o, string name) => Method(o, name)?.Invoke(o, null);

        static void Kill(GameObject o)
        {
            foreach (var c in o.transform.children.ToList()) Kill(c.gameObject);
            o.transform.parent = null;
            o.destroyed = true;
            o.components.ForEach(c => c.destroyed = true);
            all.Remove(o);
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is { destroyed: false };

        /// <summary>
        /// Only a GameObject can be destroyed in this stub, since any other Object fails the cast.
        /// Unity, by contrast, also destroys components and assets.
        /// </summary>
        public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add((Engine.time + t, (GameObject)obj));

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<object, object>();
            var copy = Copy((GameObject)(Object)original, parent, map);
            foreach (var c in map.Values.OfType<Component>())
                for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is { } v && map.TryGetValue(v, out var to)) f.SetValue(c, to);
            return (T)(Object)copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Instantiate(original, null);
            ((GameObject)(Object)copy).transform.localPosition = position;
            return copy;
        }

        static GameObject Copy(GameObject o, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(o.name);
            copy.SetActive(o.activeSelf);
            copy.transform.parent = parent;
            copy.transform.localPosition = o.transform.localPosition;
            copy.transform.localScale = o.transform.localScale;
            map[o] = copy;
            map[o.transform] = copy.transform;
            foreach (var c in o.components.Skip(1))
            {
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour b) b.started = false;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (var child in o.transform.children) Copy(child.gameObject, copy.transform, map);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new();
        public Transform transform;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.all.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            // No Awake is called on an added component, unlike Unity, which calls Awake when a
            // component is added to an active object.
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public bool enabled = true;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        Transform up;
        internal List<Transform> children = new();
        public Vector3 localPosition, localScale = new(1, 1, 1);
        /// <summary>
        /// World position here is just the sum of local positions and ignores parent scale and
        /// rotation, which Unity applies.
        /// </summary>
        public Vector3 position => up == null ? localPosition : up.position + localPosition;

        public Transform parent
        {
            get => up;
            set { up?.children.Remove(this); up = value; value?.children.Add(this); }
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void Invoke(string methodName, float time) => Engine.invokes.Add((Engine.time + time, this, Engine.Method(this, methodName)));
    }

    public class Animator : Component
    {
        public float speed = 1;
        public Dictionary<string, object> parameters = new();
        public void Play(string stateName) => Console.WriteLine(gameObject.name + " plays " + stateName);
        public void SetFloat(string key, float value) => parameters[key] = value;
        public void SetBool(string key, bool value) => parameters[key] = value;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public bool flipX;
        public Color color = new() { r = 1, g = 1, b = 1, a = 1 };
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public void Play() => Console.WriteLine(gameObject.name + " plays " + clip.name);
    }

    public class BoxCollider2D : Component { }
    public class Sprite : Object { }
    public class AudioClip : Object { public float length; }
    public class TextAsset : Object { public string text; }

    public struct Color { public float r, g, b, a; }
    public struct Quaternion { public static Quaternion identity; }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static class Time { public static float deltaTime; }
    public static class Input { public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key); }
    public static class Application { public static void Quit() => Engine.running = false; }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class Random
    {
        static System.Random random = new();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> values = new();
        /// <summary>
        /// Values live only in memory and are lost when the program ends, unlike Unity, which
        /// stores them between runs.
        /// </summary>
        public static int GetInt(string key) => values.GetValueOrDefault(key);
        public static void SetInt(string key, int value) => values[key] = value;
    }

    // Resources.Load reads the file of that name from the Resources folder copied beside the program.
    public static class Resources
    {
        /// <summary>
        /// Every file found becomes a TextAsset whatever T is, so any other T gives null. Unity, by
        /// contrast, loads the asset as T.
        /// </summary>
        public static T Load<T>(string path) where T : Object =>
            Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*")
                .Select(f => new TextAsset { name = path, text = File.ReadAllText(f) }).FirstOrDefault() as T;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { public static void LoadScene(string sceneName) => Engine.LoadNext(sceneName); }
}
