/*
 * A data asset describing one sound: a clip or clip list, a mixer group, a priority, and a volume
 * stored as an amount of decrease. Play finds or creates a GameObject carrying a DmAudioSource,
 * configures it with this asset and starts it. Without a context, that object is a new temporary
 * one destroyed after playback; with a tag, it is a child named "SFX-<tag>" under the context. The
 * static helpers find the source by the same context and tag, and stop, pause, resume or fade it.
 * With a tag, stopping destroys the child object. The static SubGroup is shared by every asset and
 * copied into each source when it plays.
 */
namespace Common.Audio {
    using Common.Ext;
    using System;
    using UnityEngine;

    [CreateAssetMenu(fileName = "SFX", menuName = "Sound/SFX", order = 0)]
    [Serializable]
    public class SFX : ScriptableObject {

        [Space]
        [SerializeField]
        private DmAudioSourcePriority defaultPriority = DmAudioSourcePriority.Medium;
        [SerializeField]
        private bool multiple;
        [SerializeField]
        private AudioClip clip;
        [SerializeField]
        private AudioClip[] clips;
        [SerializeField]
        private SoundGroup group;
        /// <summary>
        /// Volume is 1 minus this, floored at 0: 0.3 gives 0.7 and 1.5 gives 0.
        /// </summary>
        [SerializeField]
        private float decreaseVolume;

        /// <summary>
        /// Static, so setting it affects every SFX asset on its next play, for example routing all
        /// effects to the cabin group.
        /// </summary>
        private static string subGroup = null;
        public static string SubGroup { get => subGroup; set => subGroup = value; }

        public bool Multiple => multiple;

        public AudioClip Clip {
            get { return clip; }
            set { clip = value; }
        }

        public AudioClip[] Clips => clips;

        public SoundGroup Group {
            get { return group; }
            set { group = value; }
        }

        public float Volume {
            get { return Mathf.Max((1f - decreaseVolume), 0f); }
            // The stored decrease is floored at 0, so a value of 0.7 stores 0.3, while 1.2 stores
            // 0 and reads back as 1.
            set { decreaseVolume = Mathf.Max((1f - value), 0f); }
        }

        public DmAudioSourcePriority DefaultPriority {
            get => defaultPriority; set => defaultPriority = value;
        }

        public override string ToString() {
            return name + " [" + group.ToString() + "]";
        }

        /// <summary>
        /// If a source already exists, this asset plays on the same context and tag only after the
        /// old sound has faded, and the old component is returned. If that source is idle or
        /// inactive, SmoothStop calls back at once and playback starts immediately.
        /// </summary>
        public DmAudioSource SmoothStopAndPlay(GameObject context, string contextTag = null, bool loop = false) {
            DmAudioSource obj = FindAudioSource(context, contextTag);

            if (obj) {
                obj.SmoothStop(() => {
                    Play(context, contextTag, loop);
                });
            } else {
                obj = Play(context, contextTag, loop);
            }

            return obj;
        }

        /// <summary>
        /// With a contextTag, the direct child "SFX-&lt;tag&gt;" is reused, or created if missing,
        /// and it is the lookup target afterwards.
        /// </summary>
        public DmAudioSource Play(GameObject context = null, string contextTag = null, bool loop = false) {
            // Only temporary objects are marked for destruction, and only when not looping, so a
            // looping temporary object stays until removed through the returned source.
            var destroy = false;
            if (context == null) {
                destroy = true;
                context = new GameObject($"[SFX '{name}' audioSource]");
            } else if (!string.IsNullOrEmpty(contextTag)) {
                context = TaggedChild(context, contextTag);
            }

            var audioSource = context.GetComponent<DmAudioSource>();

            if (!audioSource)
                audioSource = context.AddComponent<DmAudioSource>();

            if (destroy && !loop) {
                var host = context;
                audioSource.OnPlayed.AddListener(() => Destroy(host));
            }

            // Calling again for the same asset while it is already looping leaves it running
            // instead of restarting it.
            if (audioSource.Loop && loop && this == audioSource.SFX && audioSource.IsPlaying)
                return audioSource;

            audioSource.PlayOnAwake = false;
            audioSource.Loop = loop;
            // Loop and SubGroup are set before SetSFX because SetSFX reads both when configuring
            // the AudioSource.
            audioSource.SubGroup = SubGroup;
            audioSource.SetSFX(this);
            audioSource.Play();

            return audioSource;
        }

        public DmAudioSource Play(DmPlayRequest request) {

            GameObject context = request.Context;
            var destroy = false;

            if (context == null) {
                destroy = true;
                context = new GameObject($"[SFX '{name}' audioSource]");
            } else if (!string.IsNullOrEmpty(request.ContextTag)) {
                context = TaggedChild(context, request.ContextTag);
            }

            var audioSource = context.GetComponent<DmAudioSource>();

            if (!audioSource)
                audioSource = context.AddComponent<DmAudioSource>();

            audioSource.PlayOnAwake = false;
            audioSource.Loop = request.Loop ?? false;

            audioSource.SubGroup = SubGroup;

            // The listener destroys only an object created by this call; a passed context is never
            // destroyed.
            audioSource.OnPlayed.AddListener(() => {
                if (destroy) Destroy(context);
            });

            // With Cache set and this asset already assigned, the source is only reconfigured and
            // not played.
            if (request.Cache && audioSource.SFX == this) {
                audioSource.SetSFX(this);
            } else {
                audioSource.SetSFX(this);
                audioSource.Play(request);
            }

            return audioSource;
        }

        public DmAudioSource PlayOnce(GameObject context = null, string contextTag = null) =>
            Play(new DmPlayRequest {
                Context = context,
                ContextTag = contextTag
            });

        /// <summary>
        /// The direct child "SFX-&lt;tag&gt;" of the context, created if missing.
        /// </summary>
        static GameObject TaggedChild(GameObject context, string contextTag) {
            // Find by name looks only among direct children, and a new child is parented to the
            // context in the initializer.
            var child = context.transform.Find($"SFX-{contextTag}");
            return child ? child.gameObject : new GameObject($"SFX-{contextTag}") {
                transform = { parent = context.transform }
            };
        }

        /// <summary>
        /// With a tag, only the direct child "SFX-&lt;tag&gt;" is checked and a missing child gives
        /// null; without a tag, the component must be on the context itself.
        /// </summary>
        static DmAudioSource FindAudioSource(GameObject context, string contextTag = null) {
            if (context == null)
                return null;

            if (!string.IsNullOrEmpty(contextTag)) {
                var child = context.transform.Find($"SFX-{contextTag}");
                if (child)
                    return child.GetComponent<DmAudioSource>();
            } else
                return context.GetComponent<DmAudioSource>();

            return null;
        }

        public static void StopPlaying(GameObject context, string contextTag = null) {
            var audioSource = FindAudioSource(context, contextTag);
            if (audioSource) {
                audioSource.Stop();
                // A tagged child is removed entirely so the next tagged play creates a fresh one;
                // an untagged source is only stopped and kept.
                if (!string.IsNullOrEmpty(contextTag)) {
                    DestroyImmediate(audioSource.gameObject);
                }
            }
        }

        public static void PausePlaying(GameObject context, string contextTag = null) {
            var audioSource = FindAudioSource(context, contextTag);
            if (audioSource) {
                audioSource.Pause();
            }
        }

        public static void UnPausePlaying(GameObject context, string contextTag = null) {
            var audioSource = FindAudioSource(context, contextTag);
            if (audioSource) {
                audioSource.UnPause();
            }
        }

        public static void SmoothStopPlaying(GameObject context, string contextTag = null, Action onDone = null) {
            var audioSource = FindAudioSource(context, contextTag);
            if (audioSource) {
                audioSource.SmoothStop(() => {
                    onDone?.Invoke();
                    // onDone runs before the tagged child is destroyed.
                    if (!string.IsNullOrEmpty(contextTag)) {
                        DestroyImmediate(audioSource.gameObject);
                    }
                });
            } else onDone?.Invoke();
        }
    }
}
