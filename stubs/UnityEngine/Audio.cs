// Stand-in for Unity's audio: no sound device. An AudioSource plays nothing.
namespace UnityEngine
{
    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;

        /// <summary>There is no sound device: nothing is heard.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }
}
