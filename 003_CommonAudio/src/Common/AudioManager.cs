/*
 * Keeps the UI, effect and music volumes and a mute flag, and writes them to exposed AudioMixer
 * parameters as decibels. When saveSettings is on, it also stores them in PlayerPrefs. Start loads
 * the saved values, falling back to the serialized ones, and then syncs. Each property setter
 * re-syncs and saves immediately. Sound groups and sub-group names are mapped to the serialized
 * mixer groups. SwitchToSubGroup silences the cabin, home and space effect parameters and then
 * opens one of them.
 */
namespace Common {

    using Common.Audio;
    using System;
    using UnityEngine;
    using UnityEngine.Audio;

    public class AudioManager : MonoBehaviour {

        [SerializeField]
        private float uiVolume = 1f;
        [SerializeField]
        private float effectVolume = 1f;
        [SerializeField]
        private float musicVolume = .25f;
        [SerializeField]
        private bool saveSettings = true;

        [SerializeField]
        private AudioMixer audioMixer;
        [SerializeField]
        private AudioMixerGroup uiSoundGroup;

        [Space]
        [SerializeField]
        private AudioMixerGroup effectSoundGroup;
        [SerializeField]
        private AudioMixerGroup effectSpeechSoundGroup;
        [SerializeField]
        private AudioMixerGroup effectSpeechSoundGroupAlt;

        [Space]
        [SerializeField]
        private AudioMixerGroup musicSoundGroup;
        [SerializeField]
        private AudioMixerGroup effectInCabinSoundGroup;
        [SerializeField]
        private AudioMixerGroup effectInSpaceSoundGroup;
        [SerializeField]
        private AudioMixerGroup effectInHomeSoundGroup;

        [SerializeField]
        private bool muted = false;

        public float UiVolume {
            get => uiVolume;
            set {
                uiVolume = value;
                SyncVolumes();
            }
        }
        public float EffectVolume {
            get => effectVolume;
            set {
                effectVolume = value;
                SyncVolumes();
            }
        }
        public float MusicVolume {
            get => musicVolume;
            set {
                musicVolume = value;
                SyncVolumes();
            }
        }
        public bool Muted {
            get => muted;
            set {
                muted = value;
                SyncVolumes();
            }
        }

        public AudioMixer AudioMixer => audioMixer;

        public AudioMixerGroup UiSoundGroup => uiSoundGroup;

        public AudioMixerGroup EffectSoundGroup => effectSoundGroup;
        public AudioMixerGroup EffectSpeechSoundGroup => effectSpeechSoundGroup;
        public AudioMixerGroup EffectSpeechSoundGroupAlt => effectSpeechSoundGroupAlt;

        public AudioMixerGroup MusicSoundGroup => musicSoundGroup;
        public AudioMixerGroup EffectInCabinSoundGroup => effectInCabinSoundGroup;
        public AudioMixerGroup EffectInSpaceSoundGroup => effectInSpaceSoundGroup;
        public AudioMixerGroup EffectInHomeSoundGroup => effectInHomeSoundGroup;

        /// <summary>
        /// Saved values must be read before SyncVolumes, because SyncVolumes writes PlayerPrefs and
        /// would otherwise overwrite them with the serialized defaults.
        /// </summary>
        void Start() {
            if (saveSettings) {
                uiVolume = PlayerPrefs.GetFloat("AudioV2.UIVolume", uiVolume);
                musicVolume = PlayerPrefs.GetFloat("AudioV2.MusicVolume", musicVolume);
                effectVolume = PlayerPrefs.GetFloat("AudioV2.EffectVolume", effectVolume);
                // The mute flag is stored as an int, 1 for muted and 0 otherwise.
                muted = PlayerPrefs.GetInt("AudioV2.Muted", muted ? 1 : 0) == 1;
            }
            SyncVolumes();
        }

        /// <summary>
        /// The match ignores case because the name is lowercased first, so "Cabin" and "cabin" give
        /// the same group; a null or unknown name gives effectSoundGroup.
        /// </summary>
        public AudioMixerGroup GetSubGroup(string subGroup) {
            switch (subGroup?.ToLower()) {
                case "cabin": return effectInCabinSoundGroup;
                case "home": return effectInHomeSoundGroup;
                case "space": return effectInSpaceSoundGroup;
                default: return effectSoundGroup;
            }
        }

        /// <summary>
        /// Any SoundGroup other than the four listed goes through the sub-group lookup, so subGroup
        /// only matters for those.
        /// </summary>
        public AudioMixerGroup GetGroup(SoundGroup soundGroup, string subGroup = null) {
            switch (soundGroup) {
                case SoundGroup.UI: return UiSoundGroup;
                case SoundGroup.MUSIC: return MusicSoundGroup;
                case SoundGroup.SPEECH: return EffectSpeechSoundGroup;
                case SoundGroup.SPEECH_ALT: return EffectSpeechSoundGroupAlt;
                default: return GetSubGroup(subGroup);
            }
        }

        /// <summary>
        /// The name is concatenated as given, with case kept, so "Cabin" targets
        /// "EffectCabinVolume". A null subGroup yields "EffectVolume", which sets the main effect
        /// parameter to 0 dB.
        /// </summary>
        public void SwitchToSubGroup(string subGroup) {
            SetVolume("EffectCabinVolume", 0f);
            SetVolume("EffectHomeVolume", 0f);
            SetVolume("EffectSpaceVolume", 0f);

            SetVolume("Effect" + subGroup + "Volume", 1f);
        }

        /// <summary>
        /// Converts a linear level with the natural log times 10, after clamping to 0.001. For
        /// example, 1 gives 0 dB and 0.5 gives about -6.9 dB, while 0 or any negative value gives
        /// ln(0.001)*10, about -69 dB.
        /// </summary>
        private void SetVolume(string name, float volumeLevel)
            => audioMixer.SetFloat(name, Mathf.Log(Mathf.Max(volumeLevel, 0.001f)) * 10);

        private void SyncVolumes() {
            SetVolume("UIVolume", uiVolume);
            SetVolume("MusicVolume", musicVolume);
            SetVolume("EffectVolume", effectVolume);
            // Muting keeps the per-channel levels and drives only the master parameter: 0 maps to
            // about -69 dB and 1 to 0 dB.
            SetVolume("AllVolume", muted ? 0 : 1);
            if (saveSettings) {
                PlayerPrefs.SetFloat("AudioV2.UIVolume", uiVolume);
                PlayerPrefs.SetFloat("AudioV2.MusicVolume", musicVolume);
                PlayerPrefs.SetFloat("AudioV2.EffectVolume", effectVolume);
                PlayerPrefs.SetInt("AudioV2.Muted", muted ? 1 : 0);
                // Save runs on every setter call, so dragging a slider writes the settings once
                // per change.
                PlayerPrefs.Save();
            }
        }

    }

}
