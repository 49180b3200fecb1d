// Stand-in for Unity's Object: name, Instantiate/Destroy/DontDestroyOnLoad/Find*, and Unity's
// "destroyed object equals null" rule (==, != and bool).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        string objectName = "";

        /// <summary>True once Destroy took effect (end of frame) or EngineLoop.Reset ran.</summary>
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        /// <summary>
        /// Gives the short type name, whereas Unity writes the full name, as in "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => instanceId;

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- Destroy -----------------------------------------------------------

        /// <summary>Deferred to the end of the frame (OnDisable and OnDestroy then run).</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // ---- Instantiate -------------------------------------------------------

        public static T Instantiate<T>(T original) where T : Object =>
            (T)Cloner.Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, false, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, false, (position, rotation));

        // ---- Find --------------------------------------------------------------

        public static T FindAnyObjectByType<T>() where T : Object
        {
            // Only components are searched, so asking for a GameObject always gives null here,
            // unlike in Unity.
            foreach (Component c in EngineLoop.LiveComponents(false))
                if (c is T t) return t;
            return null;
        }

        /// <summary>
        /// sortMode is ignored: results always come in the engine loop's order, even when
        /// InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var list = new List<T>();
            foreach (Component c in EngineLoop.LiveComponents(false))
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        /// <summary>Stand-in helper for the other engine parts (e.g. Camera.main): live components of T,
        /// in hierarchy order; active objects only unless includeInactive.</summary>
        internal static List<T> FindLive<T>(bool includeInactive) where T : class
        {
            var list = new List<T>();
            foreach (Component c in EngineLoop.LiveComponents(includeInactive))
                if (c is T t) list.Add(t);
            return list;
        }
    }
}
