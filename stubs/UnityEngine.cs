// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): only the
// members that src/, the start and the tests call. Engine is the host's side: Load builds a scene
// with the builder registered under its name, and Frame runs one frame of 1/60 s.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        private static bool Dead(Object o) => o is null || o.destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null ? Dead(b) : b is null && Dead(a));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Copies the GameObject (of a component) with its children, components and public fields;
        /// the copy has no parent and wakes at once if it is active.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = Copy(source, null);
            Engine.Wake(copy);
            return original is GameObject ? copy as T : copy.components[source.components.IndexOf(original as Component)] as T;
        }

        private static GameObject Copy(GameObject source, Transform parent)
        {
            GameObject copy = new GameObject(source.name);
            copy.transform.parent = parent;
            copy.active = source.active;
            foreach (Component component in source.components)
            {
                Component target = component is Transform ? copy.transform : copy.Add(component.GetType());
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Each public field value is assigned as is, so lists and references into the
                    // original's hierarchy stay shared with the original. Unity instead clones
                    // serialized lists, remaps such references to the copy and also copies private
                    // serialized fields.
                    field.SetValue(target, field.GetValue(component));
                }
            }
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity's Destroy also removes a single component; here obj is taken only as a
            // GameObject.
            Engine.toDestroy.Add(obj as GameObject);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public HideFlags hideFlags;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Add(typeof(Transform));
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Activation can lead to Awake, but OnEnable and OnDisable are never called here, unlike
        /// Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Add(typeof(T));
            Engine.Wake(this);
            return component;
        }

        internal Component Add(System.Type type)
        {
            Component component = (Component)System.Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Calls the named method, public or not, on every behaviour of this object.
        /// </summary>
        public void SendMessage(string method)
        {
            // A method that no behaviour has is skipped silently, while Unity's SendMessage by
            // default logs a no-receiver error.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Call(method);
            }
        }

        internal IEnumerable<GameObject> Tree()
        {
            return transform.children.SelectMany(child => child.gameObject.Tree()).Prepend(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// Inactive objects are searched too, while Unity's GetComponentsInChildren,
        /// GetComponentInChildren and GetComponentInParent skip inactive objects unless told
        /// otherwise.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => gameObject.Tree().SelectMany(o => o.components).OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t is not null; t = t.parent)
            {
                T component = t.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>
    /// Awake, Start, Update and OnDestroy are found by name, as the engine does.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(System.Type, string), MethodInfo> methods = new Dictionary<(System.Type, string), MethodInfo>();

        internal bool awoken;
        internal bool started;

        internal bool Running => awoken && enabled && !destroyed && gameObject.activeInHierarchy;

        internal void Call(string name)
        {
            if (!methods.TryGetValue((GetType(), name), out MethodInfo method))
            {
                for (System.Type type = GetType(); method == null && type != null; type = type.BaseType)
                {
                    method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                }
                methods[(GetType(), name)] = method;
            }
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    /// <summary>
    /// 2D: the rotation is an angle about z, and rotating a parent turns its children's world
    /// positions.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        /// <summary>
        /// Setting it keeps the world position.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                // Only the world position is kept; localEulerAngles and localScale stay as they
                // were, so the world angle changes with the new parent, whereas Unity keeps world
                // rotation and scale too.
                position = world;
            }
        }

        private float Angle => localEulerAngles.z + (parentTransform is null ? 0 : parentTransform.Angle);

        public Vector3 position
        {
            // localScale plays no part in positions here, whereas in Unity a parent's scale
            // stretches its children's offsets.
            get => parentTransform is null ? localPosition : parentTransform.position + Turn(localPosition, parentTransform.Angle);
            set => localPosition = parentTransform is null ? value : Turn(value - parentTransform.position, -parentTransform.Angle);
        }

        public void Rotate(float x, float y, float z)
        {
            // x and y are ignored, unlike Unity, which rotates about all three axes.
            localEulerAngles.z += z;
        }

        public void Translate(Vector3 translation)
        {
            position += Turn(translation, Angle);
        }

        private static Vector3 Turn(Vector3 v, float degrees)
        {
            double r = degrees * System.Math.PI / 180, c = System.Math.Cos(r), s = System.Math.Sin(r);
            return new Vector3((float)(v.x * c - v.y * s), (float)(v.x * s + v.y * c), v.z);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        private float playedAt = float.NegativeInfinity;

        public bool isPlaying => clip != null && Time.time < playedAt + clip.length;

        public void Play()
        {
            playedAt = Time.time;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1;
    }

    public enum HideFlags
    {
        HideInInspector
    }

    /// <summary>
    /// The numeric values count up from 0 in declaration order, not Unity's values, where A is 97.
    /// </summary>
    public enum KeyCode
    {
        A,
        D,
        S,
        Space,
        LeftArrow,
        RightArrow,
        DownArrow,
        LeftShift,
        RightShift
    }

    public class HeaderAttribute : System.Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class CreateAssetMenuAttribute : System.Attribute
    {
        public string fileName;
        public string menuName;
    }

    /// <summary>
    /// Editor-only drawing: OnDrawGizmos is never called here.
    /// </summary>
    public static class Gizmos
    {
        public static Color color;

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    public static class Mathf
    {
        /// <summary>
        /// Half to even, as in Unity: Round(-0.5f) is 0.
        /// </summary>
        public static float Round(float f) => (float)System.Math.Round(f);
        public static int FloorToInt(float f) => (int)System.Math.Floor(f);
        public static float Abs(float f) => System.Math.Abs(f);
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static void InitState(int seed)
        {
            // A seed gives System.Random's sequence, not the numbers Unity produces for the same
            // seed.
            random = new System.Random(seed);
        }

        /// <summary>
        /// A min above max makes System.Random.Next throw ArgumentOutOfRangeException; Unity's
        /// Range does not throw.
        /// </summary>
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (max - min) * random.Next(16777217) / 16777216f;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Input
    {
        internal static KeyCode[] held = { };
        internal static KeyCode[] heldBefore = { };

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);
    }

    /// <summary>
    /// The host: the scenes' builders, the objects of the current scene, and the frame.
    /// </summary>
    public static class Engine
    {
        public static readonly Dictionary<string, System.Action> Scenes = new Dictionary<string, System.Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> toDestroy = new List<GameObject>();
        internal static string activeScene;
        internal static string pendingScene;
        private static bool building;

        /// <summary>
        /// Destroys the current scene and its tweens, builds the named one, then wakes it.
        /// </summary>
        public static void Load(string scene)
        {
            objects.ToList().ForEach(Kill);
            DG.Tweening.Tween.running.Clear();
            activeScene = scene;
            building = true;
            Scenes[scene]();
            building = false;
            objects.Where(o => o.transform.parent is null).ToList().ForEach(Wake);
        }

        /// <summary>
        /// One frame with the given keys held: Start and Update of the live behaviours, the tweens,
        /// then the destroys and a pending scene load.
        /// </summary>
        public static void Frame(params KeyCode[] keys)
        {
            Time.deltaTime = 1f / 60;
            Time.time += Time.deltaTime;
            Input.heldBefore = Input.held;
            Input.held = keys;
            List<MonoBehaviour> behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.Running && !b.started).ToList())
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.Running && behaviour.started)
                {
                    behaviour.Call("Update");
                }
            }
            DG.Tweening.Tween.Step(Time.deltaTime);
            toDestroy.ToList().ForEach(Kill);
            toDestroy.Clear();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                Load(scene);
            }
        }

        internal static void Wake(GameObject root)
        {
            if (building)
            {
                return;
            }
            foreach (GameObject go in root.Tree().ToList())
            {
                foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!behaviour.awoken && go.activeInHierarchy)
                    {
                        behaviour.awoken = true;
                        behaviour.Call("Awake");
                    }
                }
            }
        }

        private static void Kill(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            go.transform.parent?.children.Remove(go.transform);
            foreach (GameObject part in go.Tree().ToList())
            {
                part.destroyed = true;
                objects.Remove(part);
                foreach (Component component in part.components)
                {
                    component.destroyed = true;
                    if (component is MonoBehaviour behaviour && behaviour.awoken)
                    {
                        behaviour.Call("OnDestroy");
                    }
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    /// <summary>
    /// LoadScene takes effect at the end of the frame.
    /// </summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        public static void LoadScene(string name)
        {
            Engine.pendingScene = name;
        }
    }
}
