/*
 * A data asset for a voice: clips, a mixer group, a default priority, a range for talk-part
 * length, a pitch range, and a volume stored as an amount of decrease. Values are only stored and
 * exposed here.
 */
namespace Common.Audio {
    using UnityEngine;
    using UnityEngine.Audio;

    [CreateAssetMenu(fileName = "Voice", menuName = "Sound/Voice", order = 0)]
    [System.Serializable]
    public class Voice : ScriptableObject {

        [SerializeField]
        private float minTalkPartLenght = .1f;
        [SerializeField]
        private float maxTalkPartLenght = .5f;
        /// <summary>
        /// With the defaults of 100 for both bounds, the range has a single value.
        /// </summary>
        [SerializeField]
        private int minPitch = 100;
        [SerializeField]
        private int maxPitch = 100;

        [Space, SerializeField]
        private DmAudioSourcePriority defaultPriority = DmAudioSourcePriority.Medium;

        [SerializeField]
        private AudioClip[] clips;
        [SerializeField]
        private SoundGroup group;
        [SerializeField]
        private float decreaseVolume;

        public SoundGroup Group => group;

        public AudioClip[] Clips => clips;

        public DmAudioSourcePriority DefaultPriority => defaultPriority;

        public float MinTalkPartLenght => minTalkPartLenght;

        public float MaxTalkPartLenght => maxTalkPartLenght;

        public int MinPitch => minPitch;

        public int MaxPitch => maxPitch;

        public float Volume {
            // Unlike SFX, there is no floor at 0: a decreaseVolume of 1.5 gives -0.5.
            get { return (1f - decreaseVolume); }
        }

        public override string ToString() {
            return name + " [" + group.ToString() + "]";
        }

    }
}
