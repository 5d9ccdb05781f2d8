// Stand-in for Unity's engine (UnityEngine) and Unity UI (UnityEngine.UI): only the members that
// src/ and the example call. Nothing is drawn. Engine plays the engine's loop: Awake when a
// component is added to an active object or its object is activated, and Update on each frame.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public override string ToString() { return "(" + x.ToString("0.00") + ", " + y.ToString("0.00") + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class Material { }

    public static class Mathf
    {
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Abs(float f) { return f < 0f ? -f : f; }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Enabled is a plain field here, so toggling it calls neither OnEnable nor OnDisable as it
        /// would in Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
    }

    public class GameObject
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;
        public string name;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here. In Unity, a plain new GameObject has a
            // Transform, and only UI objects carry a RectTransform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }

        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            _active = value;
            Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Engine.Wake(this);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
                if (component is T found) return found;
            return default(T);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount { get { return children.Count; } }
        /// <summary>World position of the pivot, set by the host. There is no rotation or scale.</summary>
        public Vector3 position;

        /// <summary>
        /// worldPositionStays is ignored, and position is a world value that no parent moves,
        /// unlike Unity, where children follow their parent.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays)
        {
            if (parent != null) parent.children.Remove(this);
            parent = value;
            if (value != null) value.children.Add(this);
        }

        /// <summary>
        /// Matches only direct children by exact name; Unity's Find also accepts a slash-separated
        /// path.
        /// </summary>
        public Transform Find(string name)
        {
            foreach (Transform child in children)
                if (child.gameObject.name == name) return child;
            return null;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return new Vector3(point.x - position.x, point.y - position.y, point.z - position.z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta, anchoredPosition, anchorMin, anchorMax;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Rect rect
        {
            // The size comes from sizeDelta alone. Unity also adds the span between the anchors in
            // the parent's rect, which this stub ignores.
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }

        /// <summary>Bottom left, top left, top right, bottom right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(position.x + r.x, position.y + r.y, position.z);
            corners[1] = new Vector3(position.x + r.x, position.y + r.yMax, position.z);
            corners[2] = new Vector3(position.x + r.xMax, position.y + r.yMax, position.z);
            corners[3] = new Vector3(position.x + r.xMax, position.y + r.y, position.z);
        }
    }

    /// <summary>The engine's loop, driven by the host.</summary>
    public static class Engine
    {
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        /// <summary>A new scene: behaviours added before it get no more frames.</summary>
        public static void Reset() { Behaviours.Clear(); }

        /// <summary>One frame: Update on each enabled behaviour whose object is active.</summary>
        public static void Step(float unscaledDeltaTime)
        {
            Time.unscaledDeltaTime = unscaledDeltaTime;
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy) Call(behaviour, "Update");
        }

        /// <summary>Awake, once, on each behaviour of an active object and its children.</summary>
        internal static void Wake(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy) return;
            foreach (Component component in gameObject.components.ToArray())
            {
                var behaviour = component as MonoBehaviour;
                if (behaviour == null || behaviour.awoken) continue;
                behaviour.awoken = true;
                Behaviours.Add(behaviour);
                Call(behaviour, "Awake");
            }
            foreach (Transform child in gameObject.transform.children.ToArray()) Wake(child.gameObject);
        }

        private static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null) info.Invoke(behaviour, null);
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>The small map's image.</summary>
    public class RawImage : MonoBehaviour
    {
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }
}
