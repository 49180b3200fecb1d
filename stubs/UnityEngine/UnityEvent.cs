// Stand-in for Unity's UnityEngine.Events: UnityAction and a UnityEvent that keeps its listeners
// in the order they were added and calls them on Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { if (call != null) listeners.Add(call); }


        public void RemoveAllListeners() { listeners.Clear(); }

        /// <summary>Calls every listener; a listener added or removed during the call takes effect next time.</summary>
        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }
}
