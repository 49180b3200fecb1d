// Stand-in for Unity's Application: persistentDataPath from UNITY_PERSISTENT_DATA_PATH
// (tests point it at a temp folder), else a folder under the user's home.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".witherlight");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
