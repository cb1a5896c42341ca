// Stand-in for UnityEngine.AudioClip and AudioSource: a clip has a name and a length; a playing source
// stays isPlaying for the clip's length of (unscaled) game time, or until stopped; loops play on.

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        float startedAt = -1;

        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool playOnAwake = true;

        public bool isPlaying
        {
            get { return startedAt >= 0 && clip != null && (loop || Time.unscaledTime - startedAt < clip.length); }
        }

        public void Play()
        {
            startedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            startedAt = -1;
        }
    }
}
