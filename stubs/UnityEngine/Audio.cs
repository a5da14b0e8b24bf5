// Stand-in for Unity's audio (AudioSource, AudioClip, UnityEngine.Audio's mixer), and for UnityEngine.Assertions:
// nothing plays here; a source keeps its settings and counts as playing for its clip's length, so the game's choices
// can be seen. A clip asset is a blank placeholder of its length in seconds ("m_Length").
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] private float m_Length = 1f;

        public float length { get => m_Length; private set => m_Length = value; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 1;
        public int samples => (int)(length * frequency);

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        private float startedAt = float.NegativeInfinity;
        private bool paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying => !paused && clip != null && (loop || Time.time < startedAt + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f));
        public float time => isPlaying ? Time.time - startedAt : 0f;

        public void Play() { startedAt = Time.time; paused = false; }
        public void PlayDelayed(float delay) { startedAt = Time.time + delay; paused = false; }
        public void Stop() => startedAt = float.NegativeInfinity;
        /// <summary>
        /// Pausing doesn't hold the position here: startedAt stays the same, so time spent paused
        /// counts toward the clip's end, whereas Unity resumes from where it paused.
        /// </summary>
        public void Pause() => paused = true;
        public void UnPause() => paused = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : System.Exception
    {
        public AssertionException(string message) : base(message) { }
    }

    public static class Assert
    {
        /// <summary>
        /// This stub always throws on failure. In Unity these calls are left out of builds without
        /// UNITY_ASSERTIONS, and by default a failure is logged, not thrown, unless
        /// Assert.raiseExceptions is set.
        /// </summary>
        public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException(message ?? "Value was False"); }
    }
}
