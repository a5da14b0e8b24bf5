/*
 * A data asset that holds an AudioMixer with its UI, effect and music groups, exposed read-only,
 * together with a serialized list of SFX assets.
 */
namespace Common.Audio {
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Audio;

    [CreateAssetMenu(fileName = "SoundManager", menuName = "Sound/Manager", order = 0)]
    public class SoundManager : ScriptableObject {

        [SerializeField]
        private AudioMixer audioMixer;

        [SerializeField]
        private AudioMixerGroup uiSoundGroup;

        [SerializeField]
        private AudioMixerGroup effectSoundGroup;

        [SerializeField]
        private AudioMixerGroup musicSoundGroup;

        /// <summary>
        /// SFX assets kept with this asset; no accessor for the list appears in this class.
        /// </summary>
        [SerializeField]
        private List<SFX> _sfx = new List<SFX>();

        public AudioMixer AudioMixer => audioMixer;

        public AudioMixerGroup UiSoundGroup => uiSoundGroup;

        public AudioMixerGroup EffectSoundGroup => effectSoundGroup;

        public AudioMixerGroup MusicSoundGroup => musicSoundGroup;

    }
}
