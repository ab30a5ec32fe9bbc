// Stand-in for the parts of the Unity engine (UnityEngine, UnityEngine.UI) that the plug-in and the
// game stand-in call. Not the engine: objects are plain C# objects, nothing is rendered, and the
// host in Host/ runs the frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        UpArrow, DownArrow, RightArrow, LeftArrow, RightShift, LeftShift, RightControl, LeftControl,
        RightAlt, LeftAlt, LeftCommand, LeftWindows, RightCommand, RightWindows,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4
    }

    public class Object
    {
        /// <summary>Destroys at once: children first, then each component, whose OnDestroy runs.</summary>
        public static void Destroy(Object target)
        {
            // Destruction is immediate, unlike Unity, which waits until the end of the frame.
            if (target is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.children.ToArray()) Destroy(child.gameObject);
                gameObject.transform.SetParent(null);
                foreach (var component in gameObject.components.ToArray()) Destroy(component);
            }
            else if (target is Component component && component.gameObject.components.Remove(component)
                && component is MonoBehaviour behaviour && MonoBehaviour.all.Remove(behaviour))
                behaviour.SendMessage("OnDestroy");
        }
    }

    /// <summary>
    /// The constructor's name argument is not kept; these objects have no name.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public readonly Transform transform;
        // Every object gets a RectTransform, so UI objects and others need no separate case.
        public GameObject(string name) => transform = new RectTransform { gameObject = this };
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.all.Add(behaviour);
                behaviour.SendMessage("Awake");
            }
            return component;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;
        public T[] GetComponentsInChildren<T>()
            => gameObject.components.OfType<T>().Concat(transform.children.SelectMany(child => child.GetComponentsInChildren<T>())).ToArray();
        /// <summary>Calls this component's method of that name, public or not, if it has one.</summary>
        public void SendMessage(string methodName)
        {
            // Only this component's own method is called, and a missing one is passed over
            // silently. Unity's SendMessage instead reaches every behaviour on the object and by
            // default logs an error when none receives it.
            try { GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null); }
            catch (TargetInvocationException error) { throw error.InnerException!; }
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Every live behaviour, in the order they were added; the host updates them.</summary>
        public static readonly List<MonoBehaviour> all = new();
        /// <summary>
        /// A plain field here: setting it calls no OnEnable or OnDisable, unlike Unity's property.
        /// </summary>
        public bool enabled = true;
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        internal readonly List<Transform> children = new();
        public Transform? parent { get; private set; }
        public int childCount => children.Count;
        /// <summary>
        /// Parents only add their offsets; Unity's position also applies parent rotation and scale.
        /// </summary>
        public Vector3 position => parent == null ? localPosition : parent.position + localPosition;
        public void SetParent(Transform? newParent)
        {
            // localPosition is kept, so the world position changes, unlike Unity's default of
            // keeping the world position.
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>The size; the pivot is always the centre.</summary>
        public Vector2 sizeDelta;
        public Rect rect => new(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        /// <summary>Bottom left, top left, top right and bottom right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var area = rect;
            corners[0] = position + new Vector3(area.xMin, area.yMin);
            corners[1] = position + new Vector3(area.xMin, area.yMax);
            corners[2] = position + new Vector3(area.xMax, area.yMax);
            corners[3] = position + new Vector3(area.xMax, area.yMin);
        }
    }

    public struct Rect
    {
        public float xMin, yMin, xMax, yMax;
        public Rect(float x, float y, float width, float height) { xMin = x; yMin = y; xMax = x + width; yMax = y + height; }
        public float width => xMax - xMin;
        public float height => yMax - yMin;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>
        /// The comparison is exact, unlike Unity, whose == treats nearly equal vectors as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);
        public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object? other) => other is Vector3 vector && Equals(vector);
        public override int GetHashCode() => (x, y, z).GetHashCode();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Abs(float value) => Math.Abs(value);
        /// <summary>
        /// The tolerance is fixed, unlike Unity, which scales it with the size of the values.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-5f;
    }

    public static class Time
    {
        /// <summary>Seconds since the start; the host advances it each frame.</summary>
        public static float time { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class MaskableGraphic : MonoBehaviour
    {
        public RectTransform rectTransform => (RectTransform)transform;
        /// <summary>Builds the mesh anew, as the engine does before drawing a changed graphic.</summary>
        public VertexHelper Rebuild()
        {
            var mesh = new VertexHelper();
            OnPopulateMesh(mesh);
            return mesh;
        }
        protected virtual void OnPopulateMesh(VertexHelper mesh) => mesh.Clear();
    }

    public sealed class VertexHelper
    {
        public readonly List<Vector3> vertices = new();
        public readonly List<int> triangles = new();
        public int currentVertCount => vertices.Count;
        public void Clear() { vertices.Clear(); triangles.Clear(); }
        /// <summary>
        /// Colour and uv are dropped; only positions are kept.
        /// </summary>
        public void AddVert(Vector3 position, Color color, Vector2 uv0) => vertices.Add(position);
        public void AddTriangle(int a, int b, int c) => triangles.AddRange(new[] { a, b, c });
    }
}
