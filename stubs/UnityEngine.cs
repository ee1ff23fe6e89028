// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): only the members that the plugin, the
// other stand-ins and the example call. Nothing is drawn; objects keep the state that is set on them,
// and a RectTransform lays itself out as the engine does, so that screen points can be hit.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public float sqrMagnitude { get { return x * x + y * y; } }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
        public override string ToString() { return "(" + x.ToString("0.0") + ", " + y.ToString("0.0") + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    /// <summary>Keeps the Euler angles it was made from; that is all the plugin reads back.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity { get { return new Quaternion(); } }
        /// <summary>
        /// Angles are kept exactly as given in this stub, so localEulerAngles can be negative or
        /// past 360; Unity reports Euler angles in the 0–360 range.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) { return new Quaternion { eulerAngles = new Vector3(x, y, z) }; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public Vector2 min { get { return new Vector2(x, y); } }
        public Vector2 size { get { return new Vector2(width, height); } }
    }

    public static class Mathf
    {
        public const float Rad2Deg = 57.29578f;
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Clamp01(float f) { return f < 0 ? 0 : f > 1 ? 1 : f; }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float DeltaAngle(float current, float target)
        {
            float d = (target - current) % 360f;
            if (d < 0) d += 360f;
            return d > 180f ? d - 360f : d;
        }
    }

    /// <summary>The stand-in's clock: the host advances it.</summary>
    public static class Time
    {
        public static float time;
    }

    public class Object
    {
        bool _destroyed;
        public string name;

        /// <summary>
        /// Destruction, including removal of a component, happens at once in this stub; Unity
        /// defers it to the end of the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                go.transform.SetParent(null);
                Kill(go);
            }
            else if (o is Component c)
            {
                c.gameObject.Remove(c);
                End(c);
            }
        }

        static void Kill(GameObject go)
        {
            go._destroyed = true;
            foreach (Component c in go.Components) End(c);
            foreach (Transform child in go.transform.Children.ToArray()) Kill(child.gameObject);
        }

        static void End(Component c)
        {
            c._destroyed = true;
            c.SendMessage("OnDestroy", c);
        }

        // The engine's rule: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a._destroyed, bn = (object)b == null || b._destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }

        /// <summary>Calls the named method, with no arguments, on every component of the object
        /// (or only on <paramref name="only"/>), the way the engine delivers Start or LateUpdate.</summary>
        public void SendMessage(string method, Component only = null)
        {
            // In Unity the second SendMessage argument is a value passed to the method, and a
            // missing receiver logs an error; here it picks the one component to call, and a
            // missing method is skipped silently.
            foreach (Component c in (object)only != null ? new[] { only } : gameObject.Components.ToArray())
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m == null) continue;
                    m.Invoke(c, null);
                    break;
                }
        }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        bool _active = true;

        /// <summary>A GameObject made with typeof(RectTransform) is a UI object.</summary>
        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            // Of the listed types, only RectTransform is honoured in this stub; Unity adds every
            // listed component.
            Transform t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            t.gameObject = this;
            Components.Add(t);
        }

        public Transform transform { get { return (Transform)Components[0]; } }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public void SetActive(bool on) { _active = on; }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in Components) if (c is T t) return t;
            return null;
        }

        /// <summary>Adds the component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            Components.Add(c);
            c.SendMessage("Awake", c);
            return c;
        }

        internal void Remove(Component c) { Components.Remove(c); }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        /// <summary>
        /// position and forward are plain fields here, so a child's position does not follow its
        /// parent and forward does not follow localRotation; in Unity both are derived.
        /// </summary>
        public Vector3 position;
        public Vector3 forward = new Vector3(0, 0, 1);
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } }
        public Transform parent { get; private set; }
        public int childCount { get { return Children.Count; } }
        public Transform GetChild(int i) { return Children[i]; }

        public void SetParent(Transform p)
        {
            if ((object)parent != null) parent.Children.Remove(this);
            parent = p;
            if ((object)p != null) p.Children.Add(this);
        }

        public void SetAsFirstSibling() { parent.Children.Remove(this); parent.Children.Insert(0, this); }
        public void SetAsLastSibling() { parent.Children.Remove(this); parent.Children.Add(this); }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);

        RectTransform Up { get { return parent as RectTransform; } }

        /// <summary>The local rect, relative to the pivot. With no parent this is the screen.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (Up != null) size += Vector2.Scale(anchorMax - anchorMin, Up.rect.size);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Where the pivot lies on the screen.</summary>
        internal Vector2 ScreenPivot
        {
            get
            {
                Rect r = rect;
                if (Up == null) return Vector2.Scale(pivot, r.size);
                Rect p = Up.rect;
                Vector2 anchor = new Vector2(anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x, anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y);
                return Up.ScreenPivot + p.min + Vector2.Scale(anchor, p.size) + anchoredPosition;
            }
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Camera : Behaviour { }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screen, Camera cam, out Vector2 local)
        {
            // The camera is ignored and the result is always true in this stub; Unity returns
            // false when the screen ray misses the rectangle's plane.
            local = screen - rect.ScreenPivot;
            return true;
        }
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Texture2D : Object
    {
        Color32[] _pixels;
        public int anisoLevel;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] pixels) { _pixels = (Color32[])pixels.Clone(); }
        public Color32[] GetPixels32() { return (Color32[])_pixels.Clone(); }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            // rect, pivot, pixelsPerUnit, extrude and meshType are ignored in this stub; Unity
            // builds the sprite from them.
            return new Sprite { texture = texture, name = texture.name };
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        /// <summary>The nearest Canvas up the parents.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) return c;
                }
                return null;
            }
        }
    }

    public sealed class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public sealed class RawImage : Graphic
    {
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }
}
