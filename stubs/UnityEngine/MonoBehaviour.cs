// Stand-in for Unity's MonoBehaviour: game scripts. Their messages (Awake, Start, Update, ...)
// are found by reflection and called by EngineLoop; coroutines run on the loop.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
    }
}
