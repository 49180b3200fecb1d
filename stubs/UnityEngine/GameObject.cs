// Stand-in for Unity's GameObject: components, activity, tags, Find and CreatePrimitive.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform m_transform;
        internal bool m_active = true;
        internal bool dontDestroyOnLoad;
        /// <summary>Part of a prefab template (Resources.Load): never live, never ticks.</summary>
        internal bool isTemplate;
        /// <summary>The prefab file this hierarchy root was built from (Instantiate rebuilds from it).</summary>
        internal string prefabPath;
        string m_tag = "Untagged";

        /// <summary>Set while the loader builds a hierarchy: no messages, no registration yet.</summary>
        [ThreadStatic] internal static bool building;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_transform = (Transform)Component.Create(typeof(Transform), this);
            this.components.Add(m_transform);
            if (!building) EngineLoop.AddRoot(this);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws for a tag that is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => m_tag == tag;

        public bool activeSelf => m_active;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isTemplate) return false;
                for (Transform t = m_transform; t != null; t = t.parent)
                    if (!t.gameObject.m_active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            EngineLoop.SyncHierarchy(this);
        }

        // ---- Components --------------------------------------------------------

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // One transform per object: a RectTransform replaces the plain one.
                if (type == typeof(RectTransform) && !(m_transform is RectTransform))
                    ReplaceTransformWithRect();
                return type.IsInstanceOfType(m_transform) ? m_transform : null;
            }

            foreach (RequireComponent rc in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);

            Component c = Component.Create(type, this);
            components.Add(c);
            if (!building) EngineLoop.Sync(c);
            return c;
        }

        internal void ReplaceTransformWithRect()
        {
            Transform old = m_transform;
            var rt = (RectTransform)Component.Create(typeof(RectTransform), this);
            rt.CopyFrom(old);
            m_transform = rt;
            components[components.IndexOf(old)] = rt;
            old.destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in GetComponentsInChildren<T>(includeInactive)) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(m_transform, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            GameObject go = t.gameObject;
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components)
                if (c is T x) list.Add(x);
            foreach (Transform child in t.children) Collect(child, includeInactive, list);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.components)
                    if (c is T x) return x;
            }
            return default;
        }

        // ---- Static ------------------------------------------------------------

        /// <summary>An active live object by name, or by path "A/B" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (GameObject root in EngineLoop.Roots())
            {
                if (slash >= 0)
                {
                    if (root.name != path.Substring(0, slash)) continue;
                    Transform t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                else
                {
                    GameObject found = FindByName(root.transform, path);
                    if (found != null) return found;
                }
            }
            return null;
        }

        static GameObject FindByName(Transform t, string name)
        {
            if (!t.gameObject.activeInHierarchy) return null;
            if (t.gameObject.name == name) return t.gameObject;
            foreach (Transform c in t.children)
            {
                GameObject g = FindByName(c, name);
                if (g != null) return g;
            }
            return null;
        }

        /// <summary>A primitive with a MeshFilter, a MeshRenderer and the matching collider (Plane/Quad: none).</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // Plane and Quad get no collider in this stub, unlike Unity, which gives both a
            // MeshCollider.
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
            }
            return go;
        }
    }
}
