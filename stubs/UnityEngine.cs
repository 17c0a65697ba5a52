// A plain stand-in for the Unity engine, not the engine: only the members that the game's scripts
// and the start call, with just the behaviour that lets the scripts run as they would in a player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Takes the object and its children out of the scene at once, and ignores anything that is
        /// not a GameObject. Unity defers destruction to the end of the frame, also removes a
        /// component passed to it, and sends OnDestroy; none of that happens here.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null);
                gameObject.Leave();
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        /// <summary>
        /// No Awake or OnEnable is sent when a component is added, unlike Unity. A behaviour's
        /// first message here is Start, in the next Engine.Frame.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        // Active objects only; a path such as "Canvas/CashText" goes down through the children.
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject root in scene.Where(o => o.activeInHierarchy && o.name == path[0]))
            {
                Transform found = root.transform;
                for (int i = 1; found != null && i < path.Length; i++)
                {
                    found = found.children.FirstOrDefault(c => c.gameObject.activeSelf && c.name == path[i]);
                }
                if (found != null)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return scene.FirstOrDefault(o => o.activeInHierarchy && o.tag == tag);
        }

        /// <summary>
        /// A message that no component handles is dropped silently, whereas Unity's default
        /// SendMessage options report an error for a missing receiver.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in components.ToArray())
            {
                Engine.Call(component, methodName, value);
            }
        }

        internal void Leave()
        {
            scene.Remove(this);
            foreach (Transform child in transform.children)
            {
                child.gameObject.Leave();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        // The object itself first, then its children in order; active objects only.
        public T[] GetComponentsInChildren<T>()
        {
            return Tree(gameObject).SelectMany(o => o.components).OfType<T>().ToArray();
        }

        static IEnumerable<GameObject> Tree(GameObject root)
        {
            return root.activeSelf ? root.transform.children.SelectMany(c => Tree(c.gameObject)).Prepend(root) : Enumerable.Empty<GameObject>();
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// This is a plain world position: moving a parent leaves its children where they are,
        /// unlike Unity's Transform.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        /// <summary>
        /// This is an independent field: setting it does not change rotation. Unity derives forward
        /// from rotation and rotates the object when forward is set.
        /// </summary>
        public Vector3 forward = new Vector3(0, 0, 1);
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform parent)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, 0);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invocations.RemoveAll(i => i.target == this && i.methodName == methodName);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invocations.Add(new Engine.Invocation { target = this, methodName = methodName, due = Time.time + time, rate = repeatRate });
        }

        // Runs to the first yield at once; `yield return null` resumes it next frame.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Engine.coroutines.Add((this, routine));
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    /// <summary>Not Unity's: the engine's loop, which the start runs one frame at a time.</summary>
    public static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour target;
            public string methodName;
            public float due, rate;
        }

        internal static readonly List<Invocation> invocations = new List<Invocation>();
        internal static List<(MonoBehaviour behaviour, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();

        /// <summary>Empties the scene and sets time and the network state back to zero, as loading a scene does.</summary>
        public static void LoadEmptyScene()
        {
            GameObject.scene.Clear();
            invocations.Clear();
            coroutines.Clear();
            Time.frameCount = 0;
            NetworkServer.connections.Clear();
            NetworkManager.singleton = null;
            NetworkManager.networkSceneName = "";
            Application.isQuitting = false;
            Input.held.Clear();
        }

        public static void Frame()
        {
            Time.frameCount++;
            var waiting = coroutines;
            coroutines = new List<(MonoBehaviour, IEnumerator)>();
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                Call(behaviour, "FixedUpdate");
            }
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
            {
                body.transform.position += body.velocity * Time.fixedDeltaTime;
            }
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                Call(behaviour, "Update");
            }
            foreach (Invocation invocation in invocations.ToArray())
            {
                if (!GameObject.scene.Contains(invocation.target.gameObject))
                {
                    invocations.Remove(invocation);
                }
                else if (invocation.due <= Time.time)
                {
                    if (invocation.rate > 0)
                    {
                        invocation.due += invocation.rate;
                    }
                    else
                    {
                        invocations.Remove(invocation);
                    }
                    Call(invocation.target, invocation.methodName);
                }
            }
            foreach (var (behaviour, routine) in waiting.Where(w => GameObject.scene.Contains(w.behaviour.gameObject)))
            {
                Guard(() =>
                {
                    // Any yielded value, WaitForSeconds included, resumes the routine one frame
                    // later; Unity would wait the stated time.
                    if (routine.MoveNext())
                    {
                        coroutines.Add((behaviour, routine));
                    }
                });
            }
        }

        static MonoBehaviour[] Behaviours()
        {
            return Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
        }

        // Unity's messages are found by name, private or public.
        internal static void Call(object target, string methodName, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                Guard(() => method.Invoke(target, args.Take(method.GetParameters().Length).ToArray()));
            }
        }

        // An exception thrown in a message is logged and the frame goes on.
        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.Log(e is TargetInvocationException ? e.InnerException : e);
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1E-05f ? this / magnitude : new Vector3();

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1 };
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Time moves exactly 0.02 s a frame, so game time is deterministic. Unity's deltaTime is
        /// the measured frame time, and Unity may run FixedUpdate zero or several times in a frame
        /// rather than once.
        /// </summary>
        public static float time => frameCount * deltaTime;
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public enum KeyCode
    {
        X = 120
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        /// <summary>Not Unity's: holds a key down or lets it go, as the player's hand would.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                held.Add(key);
            }
            else
            {
                held.Remove(key);
            }
        }
    }

    public static class Debug
    {
        // A player build logs to a file, so the console stays readable.
        static readonly StreamWriter log = new StreamWriter("Player.log") { AutoFlush = true };

        public static void Log(object message)
        {
            log.WriteLine(message ?? "Null");
        }
    }

    public static class Application
    {
        /// <summary>Not Unity's: set by Quit, so that the start stops.</summary>
        public static bool isQuitting { get; internal set; }

        public static void Quit()
        {
            isQuitting = true;
        }
    }

    // Saved to a file in the working folder, which the next start reads back.
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        const string FileName = "PlayerPrefs.json";
        static Store store = File.Exists(FileName) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FileName)) : new Store();
        static string saved;

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            store.ints[key] = value;
        }

        public static int GetInt(string key)
        {
            return store.ints.GetValueOrDefault(key);
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            store.floats[key] = value;
        }

        public static float GetFloat(string key)
        {
            return store.floats.GetValueOrDefault(key);
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            store.strings[key] = value;
        }

        public static string GetString(string key)
        {
            return store.strings.GetValueOrDefault(key, "");
        }

        public static void DeleteKey(string key)
        {
            store.ints.Remove(key);
            store.floats.Remove(key);
            store.strings.Remove(key);
        }

        public static void DeleteAll()
        {
            store = new Store();
        }

        /// <summary>
        /// Only Save writes the file. Unity also writes prefs to disk when the application quits,
        /// which Quit here does not do.
        /// </summary>
        public static void Save()
        {
            string json = JsonSerializer.Serialize(store);
            if (json != saved)
            {
                File.WriteAllText(FileName, json);
                saved = json;
            }
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// There is no gravity, drag or collision here: velocity changes only by assignment or
        /// AddForce, and AddForce applies at once rather than in the next physics step.
        /// </summary>
        public Vector3 velocity;
        public bool isKinematic;
        public float mass = 1;

        public void AddForce(Vector3 force)
        {
            if (!isKinematic)
            {
                velocity += force / mass * Time.fixedDeltaTime;
            }
        }
    }

    /// <summary>
    /// This collider never raises trigger or collision messages; OnTriggerEnter reaches a script
    /// only through SendMessage.
    /// </summary>
    public class Collider : Component
    {
    }

    public class Camera : Behaviour
    {
    }

    public class TextMesh : Component
    {
        public string text;
        public Color color = Color.white;
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class AudioSource : Behaviour
    {
        // This stand-in has no clips: each sound plays for one second.
        float playingUntil = -1;

        public bool isPlaying => Time.time < playingUntil;

        public void Play()
        {
            playingUntil = Time.time + 1;
        }
    }
}
