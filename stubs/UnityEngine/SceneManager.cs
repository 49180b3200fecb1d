// Stand-in for Unity's SceneManagement: scenes load on the loop from Scenes/<name>.json.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A pending scene load: progress 0.9 while activation is held back, isDone once loaded.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public static class SceneManager
    {
        internal static readonly List<AsyncOperation> pending = new List<AsyncOperation>();

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation { sceneName = sceneName };
            pending.Add(op);
            return op;
        }
    }
}
