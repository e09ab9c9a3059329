// Stand-in for the Unity engine's runtime (UnityEngine), written for this project from the calls that
// the game's scripts make; it is not the engine. It keeps the engine's object model, messages,
// scene loads, coroutines and a game loop at a fixed 60 frames a second of game time, which the
// host drives with Engine. A parent carries its children's position and rotation, not their scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return destroyed ? "null" : name + " (" + GetType().Name + ")";
        }

        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, original.transform.position, original.transform.rotation);
        }

        /// <summary>
        /// Clones the object with its children and components. Public and [SerializeField] fields
        /// are copied, and references to parts of the original point at the clone's own parts.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(original, map);
            foreach (var pair in map.Where(p => p.Key is Component))
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            if (!GameObject.loading && clone.activeSelf)
                clone.Propagate(true);
            return clone;
        }

        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(map.Count == 0 ? original.name + "(Clone)" : original.name);
            clone.tag = original.tag;
            clone.activeSelf = original.activeSelf;
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (Component c in original.components.Skip(1))
            {
                Component copy = clone.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = copy;
                if (c is Behaviour b)
                    ((Behaviour)copy).enabled = b.enabled;
            }
            foreach (Transform child in original.transform.children)
                CloneTree(child.gameObject, map).transform.parent = clone.transform;
            return clone;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        public static void Destroy(GameObject obj)
        {
            if (obj.destroyed)
                return;
            if (obj.activeInHierarchy)
                obj.Propagate(false);
            // The object is removed at once, inside this call. In Unity, Destroy takes effect at
            // the end of the current frame.
            Kill(obj);
        }

        static void Kill(GameObject obj)
        {
            foreach (Transform child in obj.transform.children.ToList())
                Kill(child.gameObject);
            foreach (MonoBehaviour b in obj.components.OfType<MonoBehaviour>().Where(b => b.awoken).ToList())
                b.Send("OnDestroy");
            obj.destroyed = true;
            obj.components.ForEach(c => c.destroyed = true);
            GameObject.all.Remove(obj);
        }

        public static void DontDestroyOnLoad(GameObject target)
        {
            target.kept = true;
        }

        /// <summary>The components of type T on active objects.</summary>
        public static T[] FindObjectsOfType<T>()
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        /// <summary>Set while a scene is filled: its objects wake once it is all built.</summary>
        internal static bool loading;
        internal List<Component> components = new List<Component>();
        internal bool kept;

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = Attach(new Transform());
        }

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
        }

        public Transform transform { get; private set; }

        public GameObject gameObject
        {
            get { return this; }
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy && !loading)
                Propagate(value);
        }

        /// <summary>Awake and OnEnable, or OnDisable, down the active part of the hierarchy.</summary>
        internal void Propagate(bool active)
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
            {
                if (active)
                {
                    b.Wake();
                }
                else
                {
                    b.routines.Clear();
                    if (b.enabled)
                        b.Send("OnDisable");
                }
            }
            foreach (Transform child in transform.children.ToList())
                if (child.gameObject.activeSelf)
                    child.gameObject.Propagate(active);
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            T component = Attach((T)Activator.CreateInstance(typeof(T), true));
            // While a scene is being filled, Awake waits until the whole scene is built. Unity's
            // AddComponent runs Awake at once on an active object.
            if (!loading && activeInHierarchy && component is MonoBehaviour b)
                b.Wake();
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return components.OfType<T>().Concat(transform.children.Where(c => c.gameObject.activeSelf)
                .SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A message that no behaviour handles is silently dropped here. Unity's SendMessage
            // logs an error for a missing receiver by default.
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                b.Send(methodName, value);
        }

        public static GameObject Find(string name)
        {
            // Only an exact name matches here, whereas Unity's Find also accepts a path with
            // slashes.
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An unknown tag gives an empty array here, while Unity throws for a tag that is not
            // defined.
            return all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Component : Object
    {
        GameObject owner;

        /// <summary>Throws once the component is destroyed, as the engine's parts do.</summary>
        public GameObject gameObject
        {
            get { return destroyed ? throw new MissingReferenceException("The " + GetType().Name + " has been destroyed") : owner; }
            internal set { owner = value; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public string tag
        {
            get { return gameObject.tag; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition; }
            set { localPosition = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
        }

        public Quaternion rotation
        {
            get { return parentTransform is null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        /// <summary>Setting the parent keeps the world position and rotation.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public void Rotate(Vector3 eulers)
        {
            rotation = rotation * Quaternion.Euler(eulers);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (this is MonoBehaviour b && b.awoken && gameObject.activeInHierarchy)
                    b.Send(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal int frame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal List<Coroutine> routines = new List<Coroutine>();

        internal void Wake()
        {
            if (!gameObject.activeInHierarchy)
                return;
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (enabled && gameObject.activeInHierarchy)
                Send("OnEnable");
        }

        /// <summary>
        /// Calls the method of that name, private ones and those of base classes included, as the
        /// engine sends its messages; an exception is logged and the game goes on.
        /// </summary>
        internal void Send(string message, params object[] args)
        {
            MethodInfo method = Find(message);
            if (method == null)
                return;
            try
            {
                method.Invoke(this, args.Take(method.GetParameters().Length).ToArray());
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.GetType().Name + " in " + GetType().Name + "." + message + ": " + e.InnerException.Message);
            }
        }

        MethodInfo Find(string message)
        {
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                    return method;
            }
            return null;
        }

        /// <summary>Runs the routine to its first yield; the loop resumes it each later frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine, frame = Time.frameCount };
            if (routine.MoveNext())
                routines.Add(coroutine);
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine((IEnumerator)Find(methodName).Invoke(this, null));
        }

        internal void StepCoroutines()
        {
            foreach (Coroutine c in routines.ToList())
            {
                // Only WaitForSeconds holds a routine back. Any other yielded value, including a
                // nested coroutine, resumes it the next frame, unlike Unity, which waits on that
                // value.
                if (c.frame == Time.frameCount || !routines.Contains(c)
                    || c.routine.Current is WaitForSeconds wait && Time.time < wait.until)
                    continue;
                c.frame = Time.frameCount;
                bool running;
                try
                {
                    running = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.GetType().Name + " in a coroutine of " + GetType().Name + ": " + e.Message);
                    running = false;
                }
                if (!running)
                    routines.Remove(c);
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal float until;

        public WaitForSeconds(float seconds)
        {
            until = Time.time + seconds;
        }
    }

    /// <summary>
    /// The stand-in's game loop, driven by the host: each frame starts new behaviours, moves
    /// rigidbodies, sends trigger messages, then Update, coroutines and LateUpdate, and last applies
    /// a scene load.
    /// </summary>
    public static class Engine
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds * 60); i > 0; i--)
                Frame();
        }

        public static void Frame()
        {
            Time.frameCount++;
            // Bodies just move by their velocity, and no FixedUpdate is sent. Unity instead runs
            // physics and FixedUpdate on its own fixed step.
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
                body.position += body.velocity * Time.deltaTime;
            Triggers();
            List<MonoBehaviour> behaviours = Object.FindObjectsOfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Where(Live))
            {
                if (!b.started)
                {
                    b.started = true;
                    b.Send("Start");
                }
                if (Live(b))
                    b.Send("Update");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => !b.destroyed))
                b.StepCoroutines();
            foreach (MonoBehaviour b in behaviours.Where(Live))
                b.Send("LateUpdate");
            Input.pressed.Clear();
            SceneManager.Apply();
        }

        static bool Live(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        /// <summary>Two colliders that begin to overlap each send OnTriggerEnter to the other's object.</summary>
        static void Triggers()
        {
            Collider[] colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Any two enabled colliders on different objects count once their centres lie
                    // within the sum of their radii. Unity also requires a trigger collider and a
                    // rigidbody, and it sends OnTriggerStay and OnTriggerExit, which this loop
                    // never does.
                    if (a.gameObject == b.gameObject || (a.transform.position - b.transform.position).magnitude > a.Radius + b.Radius)
                        continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b)))
                        continue;
                    a.gameObject.SendMessage("OnTriggerEnter", b);
                    b.gameObject.SendMessage("OnTriggerEnter", a);
                }
            touching = now;
        }

        /// <summary>Destroys every object and clears time and input, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.all.Where(g => g.transform.parent is null).ToList())
                Object.Destroy(g);
            Time.frameCount = 0;
            Input.pressed.Clear();
            Input.acceleration = Vector3.zero;
        }
    }

    public static class Time
    {
        public static int frameCount;

        public static float deltaTime
        {
            get { return 1f / 60f; }
        }

        public static float time
        {
            get { return frameCount / 60f; }
        }
    }

    public enum KeyCode
    {
        Space,
        Escape,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
    }

    /// <summary>Input as the host sets it: the phone's tilt in g, and the keys and buttons down this frame.</summary>
    public static class Input
    {
        public static Vector3 acceleration;
        public static HashSet<string> pressed = new HashSet<string>();

        public static bool GetKey(KeyCode key)
        {
            return pressed.Contains(key.ToString());
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return GetKey(key);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("[" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + "] " + message);
        }

        public static void LogError(object message)
        {
            Log("error: " + message);
        }
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }

    public class Collider : Behaviour
    {
        internal virtual float Radius
        {
            get { return 0; }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override float Radius
        {
            get { return radius; }
        }
    }

    /// <summary>Its velocity moves it each frame; there is no other physics.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }
    }

    public class AudioClip : Object { }

    /// <summary>Plays no sound: it keeps its clip and whether it is playing.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop is called. In Unity it turns false when a
            // non-looping clip ends.
            isPlaying = true;
        }

        public void PlayOneShot(AudioClip clip)
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class Material : Object { }

    public class Renderer : Behaviour
    {
        public Material material;
    }

    public class ParticleSystem : Component { }
    public class Sprite : Object { }
    public class WWW { }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static string active = "", pending;

        /// <summary>The host's part: the scenes in the build, and what fills each one.</summary>
        public static string[] scenesInBuild = new string[0];
        public static Action<string> builder;

        public static Scene GetActiveScene()
        {
            return new Scene { name = active };
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName)
        {
            if (Array.IndexOf(scenesInBuild, sceneName) < 0)
                Debug.LogError("Scene '" + sceneName + "' is not in the build");
            else
                pending = sceneName;
        }

        /// <summary>Destroys every object not kept, fills the new scene, then wakes its objects.</summary>
        internal static void Apply()
        {
            if (pending == null)
                return;
            foreach (GameObject g in GameObject.all.Where(g => g.transform.parent is null && !g.kept).ToList())
                Object.Destroy(g);
            active = pending;
            pending = null;
            int first = GameObject.all.Count;
            GameObject.loading = true;
            builder(active);
            GameObject.loading = false;
            foreach (GameObject g in GameObject.all.Skip(first).Where(g => g.transform.parent is null && g.activeSelf).ToList())
                g.Propagate(true);
            if (Networking.NetworkManager.singleton != null)
                Networking.NetworkManager.singleton.SceneLoaded();
        }
    }
}
