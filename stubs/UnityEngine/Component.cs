// Stand-in for Unity's Component: attached to one GameObject; GetComponent* forward to it.
// Also holds the stand-in's per-component lifecycle state (Awake/OnEnable/Start delivered).
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] static GameObject constructingFor;

        GameObject m_gameObject;
        internal bool awoken, enableDelivered, started;

        public Component() { m_gameObject = constructingFor; }

        internal static Component Create(Type type, GameObject go)
        {
            GameObject prev = constructingFor;
            constructingFor = go;
            try { return (Component)Activator.CreateInstance(type, true); }
            finally { constructingFor = prev; }
        }

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.m_transform;

        public override string name
        {
            get => m_gameObject.name;
            set => m_gameObject.name = value;
        }

        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
    }
}
