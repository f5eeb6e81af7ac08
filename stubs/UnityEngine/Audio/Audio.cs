// Stand-in for the Unity engine (UnityEngine): audio clips, sources and the listener, with play time kept in real time (no sound).
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    // Audio runs on the real clock, as Unity's does: a source stays playing for the clip's length over its pitch
    // (for ever when looping), counted from Time.unscaledTime.
    public class AudioSource : Behaviour
    {
        bool caliyor;
        float basZaman, basKonum, perde = 1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;

        float Konum => basKonum + (Time.unscaledTime - basZaman) * Mathf.Abs(perde);

        public float pitch
        {
            get => perde;
            set { if (caliyor) { basKonum = Konum; basZaman = Time.unscaledTime; } perde = value; }
        }

        public bool isPlaying => caliyor && clip && enabled && gameObject.activeInHierarchy && (loop || Konum < clip.length);

        // The play position in seconds; set while stopped, it is where Play starts.
        public float time
        {
            get => !clip ? 0f : caliyor ? (loop && clip.length > 0f ? Konum % clip.length : Mathf.Min(Konum, clip.length)) : basKonum;
            set { basKonum = Mathf.Max(0f, value); basZaman = Time.unscaledTime; }
        }

        // From the start, or from the time set while stopped.
        public void Play()
        {
            if (caliyor) basKonum = 0f;
            caliyor = true;
            basZaman = Time.unscaledTime;
        }

        public void Stop() { caliyor = false; basKonum = 0f; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
