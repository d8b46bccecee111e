// Stand-in for the Unity engine (headless): AudioClip and AudioSource as data holders.
namespace UnityEngine
{
    /// <summary>
    /// Plays no sound: Play and Stop only set isPlaying, and PlayOneShot only records LastOneShot.
    /// </summary>
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool isPlaying { get; private set; }
        public AudioClip LastOneShot { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => LastOneShot = clip;
        public void PlayOneShot(AudioClip clip, float volumeScale) => LastOneShot = clip;
    }
}
