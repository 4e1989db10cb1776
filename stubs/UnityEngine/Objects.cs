// Stand-in for the engine's (UnityEngine's) objects: Object with the engine's null for destroyed
// objects, GameObject and Transform hierarchy with local and world position, rotation and scale,
// components and the look-ups the mod makes. Only the members the mod calls, plus what the host
// (the loader's frame loop and the stand-in world) needs to drive them.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    /// <summary>
    /// Every game object is kept in the static GameObject.Live list and holds its Transform as
    /// component 0. Transforms combine the local values of their parent chain to give world
    /// position, rotation and scale. Destroying an object cascades to its children and components.
    /// A delayed destroy waits in the Doomed list until the host's per-frame DestroyDue reaches its
    /// time.
    /// </summary>
    [Flags] public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum Space { World, Self }

    public class Object : Il2CppObjectBase
    {
        private static int _nextId;
        private static readonly List<(Object obj, float at)> Doomed = new();
        private readonly int _id = ++_nextId;
        private string _name = "";
        internal bool Destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;
        public override string ToString() => name;

        public static bool operator ==(Object a, Object b)
        {
            var an = a is null || a.Destroyed;
            var bn = b is null || b.Destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o is null && Destroyed);
        public override int GetHashCode() => _id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroys now, or once the delay has passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj is null) return;
            // A zero delay destroys the object at once here, so it already compares equal to null
            // on the next line. Unity defers every Destroy until after the current frame's
            // updates.
            if (t > 0f) { Doomed.Add((obj, Time.time + t)); return; }
            obj.OnDestroy();
        }

        internal virtual void OnDestroy() { Destroyed = true; }

        /// <summary>Carries out the delayed destroys that are due; the loader calls it each frame.</summary>
        internal static void DestroyDue()
        {
            for (var i = Doomed.Count - 1; i >= 0; i--)
            {
                if (Doomed[i].at > Time.time) continue;
                var o = Doomed[i].obj;
                Doomed.RemoveAt(i);
                o.OnDestroy();
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.Kept = true;
        }

        /// <summary>Components of type T on active objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Live.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new();
        internal readonly List<Component> Components = new();
        internal bool Kept;
        private bool _active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.Attach(this);
            Components.Add(t);
            Live.Add(this);
        }

        public Transform transform => (Transform)Components[0];
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            c.Attach(this);
            Components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>() where T : class
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent<T>();
            if (c != null) return c;
            foreach (var child in transform.Children)
                if ((c = child.gameObject.GetComponentInChildren<T>(includeInactive)) != null) return c;
            return null;
        }

        public static GameObject Find(string name) => Live.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        /// <summary>A primitive with a renderer and, as every primitive here, a box collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            var box = go.AddComponent<BoxCollider>();
            // Every primitive gets a box sized like its mesh here. Unity gives a BoxCollider only
            // to the cube: spheres and capsules get their own collider types, and planes and quads
            // get a MeshCollider. Unity also adds a MeshFilter, which this stub does not.
            box.size = type switch
            {
                PrimitiveType.Quad => new Vector3(1f, 1f, 0f),
                PrimitiveType.Plane => new Vector3(10f, 0f, 10f),
                PrimitiveType.Capsule or PrimitiveType.Cylinder => new Vector3(1f, 2f, 1f),
                _ => Vector3.one,
            };
            return go;
        }

        internal override void OnDestroy()
        {
            if (Destroyed) return;
            foreach (var child in transform.Children.ToList()) child.gameObject.OnDestroy();
            foreach (var c in Components) c.Destroyed = true;
            transform.SetParent(null, false);
            Live.Remove(this);
            base.OnDestroy();
        }
    }

    public class Component : Object
    {
        private GameObject _go;
        internal void Attach(GameObject go) { _go = go; }
        public GameObject gameObject => _go;
        public Transform transform => _go.transform;
        public override string name { get => _go.name; set => _go.name = value; }
        public T GetComponent<T>() where T : class => _go.GetComponent<T>();
        public T GetComponentInParent<T>() where T : class => _go.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class => _go.GetComponentInChildren<T>(includeInactive);

        internal override void OnDestroy()
        {
            // In this stub, destroying a Transform takes down its whole game object. Unity refuses
            // to destroy a Transform and logs an error instead.
            if (this is Transform) { _go.OnDestroy(); return; }
            _go.Components.Remove(this);
            base.OnDestroy();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => _parent;
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => Children.Count;
        public Transform GetChild(int i) => Children[i];

        public Vector3 position
        {
            get => TransformPoint(Vector3.zero);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            var inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent == null ? inParent : _parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var inParent = _parent == null ? p : _parent.InverseTransformPoint(p);
            var q = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            var rot = rotation;
            _parent?.Children.Remove(this);
            _parent = p;
            p?.Children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            var ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot) { position = pos; rotation = rot; }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.World) rotation = q * rotation;
            else localRotation = localRotation * q;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t._parent)
                if (t == p) return true;
            return false;
        }
    }
}
