// Stand-in for the Unity engine: a plain frame loop, scenes, prefabs, transforms, 2D boxes with
// gravity, an audio log, animator states and file-backed PlayerPrefs. No renderer, no sound device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's side of the engine: scene builders, prefabs, the scene and the frame loop.</summary>
    public static class Engine
    {
        public const float Step = 1 / 60f;
        public static Dictionary<string, Action> Scenes = new();
        public static Dictionary<string, GameObject> Prefabs = new();
        public static List<GameObject> Objects = new();
        public static string Scene;
        public static int frameCount;
        static string pending;
        static double time, realTime;
        static List<(bool real, double at, Action run)> waits = new();
        static List<(GameObject gone, double at)> destroys = new();
        static HashSet<(BoxCollider2D, BoxCollider2D)> contacts = new();

        /// <summary>Replaces the whole scene; objects made before the first load (the prefabs) stay out of it.</summary>
        public static void Load(string name)
        {
            Objects.Clear(); waits.Clear(); destroys.Clear(); contacts.Clear();
            Scene = name;
            pending = null;
            Scenes[name]();
        }

        public static void Frame()
        {
            frameCount++;
            Time.deltaTime = Step * Time.timeScale;
            time += Time.deltaTime;
            realTime += Step;
            PhotonNetwork.Dispatch();
            var live = Behaviours();
            // Only Start, Update and OnGUI are driven per frame here. Unity would also call Awake,
            // OnEnable, FixedUpdate and LateUpdate, none of which this loop ever calls.
            foreach (var b in live.Where(b => !b.started)) { b.started = true; Call(b, "Start"); }
            foreach (var b in live.Where(b => b.enabled && b.gameObject.activeInHierarchy)) Call(b, "Update");
            foreach (var w in waits.ToArray()) if ((w.real ? realTime : time) + 1e-6 >= w.at && waits.Remove(w)) w.run();
            Physics();
            GUILayout.Labels.Clear();
            foreach (var b in Behaviours()) Call(b, "OnGUI");
            foreach (var d in destroys.ToArray()) if (time + 1e-6 >= d.at && destroys.Remove(d)) { d.gone.transform.SetParent(null); Remove(d.gone); }
            if (pending != null) Load(pending);
        }

        public static List<MonoBehaviour> Behaviours() => Objects.Where(o => o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        public static void Broadcast(string method, params object[] args) => Behaviours().ForEach(b => Call(b, method, args));

        /// <summary>Calls a method by name, private ones too, as Unity's messages do.</summary>
        public static object Call(object target, string method, params object[] args)
        {
            var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m?.Invoke(target, m.GetParameters().Length == 0 ? null : args);
        }

        internal static void LoadLater(string name) => pending = name;
        internal static void After(float delay, Action run) => waits.Add((false, time + delay, run));
        internal static void DestroyLater(GameObject gone, float delay) => destroys.Add((gone, time + delay));

        /// <summary>Runs a coroutine to its next yield: null waits a frame, WaitForSecondsRealtime real time.</summary>
        internal static void Run(IEnumerator routine)
        {
            if (routine.MoveNext()) waits.Add((true, routine.Current is WaitForSecondsRealtime w ? realTime + w.seconds : 0, () => Run(routine)));
        }

        static void Remove(GameObject gone)
        {
            Objects.Remove(gone);
            gone.transform.children.ForEach(c => Remove(c.gameObject));
        }

        /// <summary>Copies an object with its children; references inside the copy point into the copy.</summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>();
            var copy = Copy(original, parent, map);
            foreach (var c in map.Values.OfType<Component>())
                for (var t = c.GetType(); t != typeof(Transform) && t != null; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out var inCopy)) f.SetValue(c, inCopy);
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.SetParent(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            foreach (var c in original.components.Skip(1))
            {
                var k = (Component)c.Clone();
                if (k is MonoBehaviour b) b.started = false;
                copy.components.Add(k);
                map[c] = k;
            }
            original.transform.children.ForEach(c => Copy(c.gameObject, copy.transform, map));
            return copy;
        }

        static (Vector3 center, Vector2 half) Box(BoxCollider2D c) =>
            (c.transform.position + c.transform.rotation * c.offset, new Vector2(c.size.x / 2, c.size.y / 2));

        static bool Overlap(BoxCollider2D a, BoxCollider2D b)
        {
            var (p, h) = Box(a);
            var (q, k) = Box(b);
            return Math.Abs(p.x - q.x) <= h.x + k.x + 0.01f && Math.Abs(p.y - q.y) <= h.y + k.y + 0.01f;
        }

        static Rigidbody2D Body(Component c) => c.GetComponent<Rigidbody2D>() ?? (c.transform.parent == null ? null : Body(c.transform.parent));

        static Transform Root(Transform t) => t.parent == null ? t : Root(t.parent);

        /// <summary>Bodies fall and land on top of static boxes; boxes that begin to touch are told so.</summary>
        static void Physics()
        {
            // An object made during this frame takes part once it has started, as in Unity's next physics step.
            var live = Objects.Where(o => o.activeInHierarchy && o.components.OfType<MonoBehaviour>().All(b => b.started)).ToList();
            var boxes = live.SelectMany(o => o.components.OfType<BoxCollider2D>()).Where(c => c.enabled).ToList();
            foreach (var rb in live.Select(o => o.GetComponent<Rigidbody2D>()).Where(rb => rb != null))
            {
                rb.velocity.y -= 9.81f * Time.deltaTime;
                rb.transform.position += (Vector3)rb.velocity * Time.deltaTime;
                var own = rb.GetComponent<BoxCollider2D>();
                // Bodies only stop when falling onto the top of a box without a body. There is no
                // sideways blocking, friction or pushing between bodies, unlike Unity's 2D
                // physics.
                foreach (var ground in boxes.Where(g => own != null && Body(g) == null && Overlap(own, g)))
                {
                    float top = Box(ground).center.y + ground.size.y / 2, bottom = Box(own).center.y - own.size.y / 2;
                    if (bottom < top && Box(own).center.y > top)
                    {
                        rb.transform.position += new Vector3(0, top - bottom, 0);
                        rb.velocity.y = 0;
                    }
                }
            }
            var now = new HashSet<(BoxCollider2D, BoxCollider2D)>();
            foreach (var a in boxes)
                foreach (var b in boxes.SkipWhile(b => b != a).Skip(1))
                    if (Root(a.transform) != Root(b.transform) && (Body(a) ?? Body(b)) != null && Overlap(a, b) && now.Add((a, b)) && !contacts.Contains((a, b)))
                    {
                        Touch(a.gameObject, b.gameObject);
                        Touch(b.gameObject, a.gameObject);
                    }
            contacts = now;
        }

        static void Touch(GameObject o, GameObject other) =>
            o.components.OfType<MonoBehaviour>().ToList().ForEach(m => Call(m, "OnCollisionEnter2D", new Collision2D { gameObject = other }));
    }

    public class Object
    {
        public string name;

        internal Object Clone() => (Object)MemberwiseClone();

        /// <summary>
        /// The cast means destroying a component throws here. Unity's Destroy accepts components as
        /// well as GameObjects.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f) => Engine.DestroyLater((GameObject)obj, t);

        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Clone(original, parent);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = Engine.Clone(original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public bool activeSelf = true;
        public List<Component> components = new();
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here. Unity's SetActive also sends OnEnable or OnDisable to the
        /// object's behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => Engine.Objects.Find(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(string methodName) => Engine.Run((IEnumerator)Engine.Call(this, methodName));

        public void Invoke(string methodName, float time) => Engine.After(time, () => Engine.Call(this, methodName));
    }

    public class Transform : Component
    {
        public Transform parent;
        public List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 right => rotation * new Vector3(1, 0, 0);

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * MathF.PI / 360, s = MathF.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(half));
        }

        /// <summary>Turns about z, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, new Vector3(0, 0, 1));

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1;
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>What every source started, for the host to print.</summary>
        public static List<string> Log = new();
        public AudioClip clip;
        public bool isPlaying;

        public void Play() => PlayOneShot(clip);

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            Log.Add(clip.name);
            // isPlaying stays true until Stop is called. In Unity it turns false by itself when
            // the clip ends.
            isPlaying = true;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Log.Add(clip.name);
    }

    public enum AnimatorUpdateMode { Normal, UnscaledTime }

    public class Animator : Behaviour
    {
        public AnimatorUpdateMode updateMode;
        /// <summary>The controller's states, each current while its bool parameter is set.</summary>
        public Dictionary<string, string> states = new();
        HashSet<string> set;

        public void SetBool(string name, bool value)
        {
            set ??= new();
            if (value) set.Add(name); else set.Remove(name);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { name = states.FirstOrDefault(s => set?.Contains(s.Value) == true).Key };
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public bool IsName(string name) => this.name == name;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    public class BoxCollider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;
    }

    public class Collision2D
    {
        public GameObject gameObject;
    }

    /// <summary>Ints kept in a file, the device's storage.</summary>
    public static class PlayerPrefs
    {
        static string path;
        static Dictionary<string, int> ints;

        public static void Use(string file)
        {
            path = file;
            ints = null;
        }

        static Dictionary<string, int> Ints => ints = ints ?? (File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>());

        public static int GetInt(string key, int defaultValue) => Ints.TryGetValue(key, out var v) ? v : defaultValue;

        /// <summary>
        /// Values change only in memory, and only Save writes the file here. Unity also writes
        /// PlayerPrefs to disk when the application quits.
        /// </summary>
        public static void SetInt(string key, int value) => Ints[key] = value;

        public static void Save() => File.WriteAllLines(path, Ints.Select(p => p.Key + "=" + p.Value));
    }

    public class SerializeField : Attribute { }

    public static class GUILayout
    {
        /// <summary>The labels drawn this frame.</summary>
        public static List<string> Labels = new();
        public static void Label(string text) => Labels.Add(text);
    }

    public class WaitForSecondsRealtime
    {
        public float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadLater(sceneName);
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class InputField : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public float fillAmount = 1;
    }
}
