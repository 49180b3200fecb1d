// Stand-in for Unity's audio: no sound device. An AudioSource records what it was asked to play.
namespace UnityEngine
{
    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;

        /// <summary>Stand-in only: the last clip PlayOneShot played, its volume, and how many it played.</summary>
        public AudioClip lastOneShotClip { get; private set; }
        public float lastOneShotVolume { get; private set; }
        public int oneShotCount { get; private set; }

        /// <summary>A null clip plays nothing.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            lastOneShotClip = clip;
            lastOneShotVolume = volumeScale;
            oneShotCount++;
        }
    }
}
