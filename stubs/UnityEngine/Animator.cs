// Stand-in for Unity's Animator: no clips play; it holds the parameters the game sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly HashSet<int> triggers = new HashSet<int>();

        /// <summary>A stable id for a parameter name (the same name always gives the same id).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetTrigger(int id) => triggers.Add(id);
    }
}
