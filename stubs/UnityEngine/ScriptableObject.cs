// Stand-in for Unity's ScriptableObject: data assets (Resources) and CreateInstance.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = Create(type);
            Awaken(so);
            return so;
        }

        /// <summary>Constructed only (the loader fills fields before Awaken).</summary>
        internal static ScriptableObject Create(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }

        /// <summary>Awake then OnEnable, as Unity calls them on a new or loaded asset.</summary>
        internal static void Awaken(ScriptableObject so)
        {
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
        }
    }
}
