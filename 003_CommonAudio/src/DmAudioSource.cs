/*
 * A component that lazily adds a Unity AudioSource, configures it from an SFX asset, and routes it
 * to the AudioManager mixer group picked by the asset's group and this component's subGroup. Both
 * SetSFX and FetchAudioSource create the AudioSource if it is missing, but FetchAudioSource
 * configures it only at creation and returns it unchanged afterwards. Play(DmPlayRequest) applies
 * the per-request overrides and picks a clip. It then plays at once or delayed, and schedules the
 * OnPlayed callbacks and optional self-destruction after clip length plus delay plus 0.5 s. The
 * Fade coroutine drives SmoothPlay and SmoothStop.
 */
namespace Common.Audio {
    using Common.DI;
    using Common.Ext;
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.Events;

    public class DmAudioSource : MonoBehaviour {

        [SerializeField]
        private UnityEvent onPlayed = new UnityEvent();

        [SerializeField]
        private SFX sfx;

        /// <summary>
        /// When non-empty, one entry is picked at random when the AudioSource is created, and its
        /// clip, group and priority replace those of sfx for as long as that AudioSource exists.
        /// </summary>
        [SerializeField]
        private SFX[] randomSFX;

        /// <summary>
        /// Added to the request's own delay in Play; a total above 0.01 s plays delayed unless the
        /// request disables it.
        /// </summary>
        [SerializeField]
        private float delay;

        [SerializeField]
        private bool loop = false;

        [SerializeField]
        private bool playOnAwake = false;

        /// <summary>
        /// Destroys only this component, not its GameObject, after playback ends or at once if
        /// there is nothing to play.
        /// </summary>
        [SerializeField]
        private bool autoDestroy = false;

        /// <summary>
        /// SetSFX uses a spatial blend of 1 for this flag but FetchAudioSource uses 0.8, so the
        /// value depends on which one created the AudioSource; Play then overrides it from the
        /// request anyway.
        /// </summary>
        [SerializeField]
        private bool effect3d = false;

        [SerializeField]
        private string subGroup;

        private AudioSource _audioSource = null;

        private Inject<AudioManager> audioManager;

        public bool Loop {
            get { return loop; }
            set { loop = value; }
        }
        public string SubGroup {
            get { return subGroup; }
            set { subGroup = value; }
        }
        public float Delay {
            get { return delay; }
            set { delay = value; }
        }

        public bool PlayOnAwake {
            get { return playOnAwake; }
            set { playOnAwake = value; }
        }

        public bool Effect3d {
            get { return effect3d; }
            set { effect3d = value; }
        }

        /// <summary>Returns true if we're currently playing the clip</summary>
        public bool IsPlaying => FetchAudioSource().isPlaying;

        /// <summary>Returns the current sfx</summary>
        public SFX SFX => sfx;
        public UnityEvent OnPlayed => onPlayed;

        void Start() {
            if (playOnAwake)
                Play();
        }

        /// <summary>
        /// Unlike FetchAudioSource, this reconfigures an existing AudioSource each time, so loop
        /// and subGroup must be set before calling it. With a null sfx, the previous mixer group
        /// stays in place.
        /// </summary>
        public void SetSFX(SFX sfx) {
            this.sfx = sfx;
            if (!_audioSource)
                _audioSource = gameObject.AddComponent<AudioSource>();

            if (_audioSource) {
                _audioSource.loop = loop;
                _audioSource.volume = sfx ? sfx.Volume : 1f;
                _audioSource.clip = sfx ? sfx.Clip : null;
                _audioSource.spatialBlend = effect3d ? 1f : 0f;
                _audioSource.playOnAwake = false;
                // A null sfx falls back to the default priority, as the lines above allow for null.
                _audioSource.priority = sfx ? (int)sfx.DefaultPriority : 128;
                if (sfx) {
                    _audioSource.outputAudioMixerGroup = audioManager.Get.GetGroup(sfx.Group, subGroup);
                }
            }
        }

        /// <summary>
        /// For a Multiple asset, a random clip is drawn from Clips on each call; Random.Range
        /// excludes its upper bound, so 3 clips give index 0 to 2, and an empty array leaves no
        /// clip.
        /// </summary>
        private void UpdateClip() {
            if (!sfx) return;

            if (sfx.Multiple) {
                _audioSource.clip = sfx.Clips.Length == 0 ? null : sfx.Clips[UnityEngine.Random.Range(0, sfx.Clips.Length)];
                return;
            }

            _audioSource.clip = sfx.Clip;
        }

        /// <summary>
        /// The configuration below runs only on the first call. Later calls return the cached
        /// source, so a randomSFX pick is made once per AudioSource and not once per play.
        /// </summary>
        private AudioSource FetchAudioSource() {
            if (_audioSource)
                return _audioSource;

            _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.loop = loop;
            _audioSource.volume = sfx ? sfx.Volume : 1f;
            _audioSource.spatialBlend = effect3d ? 0.8f : 0f;
            _audioSource.playOnAwake = false;
            _audioSource.priority = 128;
            UpdateClip();
            SFX src = sfx;
            if (randomSFX != null && randomSFX.Length > 0) {
                src = randomSFX[UnityEngine.Random.Range(0, randomSFX.Length)];
                _audioSource.clip = src.Clip;
            }
            if (src) {
                _audioSource.outputAudioMixerGroup = audioManager.Get.GetGroup(src.Group, subGroup);
                _audioSource.priority = (int)src.DefaultPriority;
            }
            return _audioSource;
        }

        /// <summary>
        /// Interpolates linearly from the current volume, using frame time, and sets the exact
        /// target at the end. A duration of 0 sets the target at once. If the object is disabled
        /// before the end, the coroutine stops and onDone is never called.
        /// </summary>
        IEnumerator Fade(float duration, float targetVolume, Action onDone = null) {
            var currentTime = 0f;
            var audio = FetchAudioSource();
            var start = audio.volume;
            while (currentTime < duration) {
                currentTime += Time.deltaTime;
                audio.volume = Mathf.Lerp(start, targetVolume, currentTime / duration);
                yield return null;
            }
            audio.volume = targetVolume;
            onDone?.Invoke();
        }

        public void Stop() {
            FetchAudioSource().Stop();
        }

        public void Pause() {
            FetchAudioSource().Pause();
        }

        public void UnPause() {
            FetchAudioSource().UnPause();
        }

        /// <summary>
        /// StartCoroutine needs an active object, so an inactive object or a source that is not
        /// playing just calls onDone at once. After the 1 s fade, the old volume is restored so the
        /// next play is not silent.
        /// </summary>
        public void SmoothStop(Action onDone = null) {
            if (gameObject.activeSelf) {
                var audioSource = FetchAudioSource();
                if (audioSource.isPlaying) {
                    var orVolume = audioSource.volume;
                    StartCoroutine(Fade(1, 0, () => {
                        audioSource.volume = orVolume;
                        audioSource.Stop();
                        onDone?.Invoke();
                    }));
                    return;
                } else if (onDone != null) {
                    onDone();
                    return;
                }
            } else if (onDone != null) {
                onDone();
                return;
            }
        }

        /// <summary>
        /// Only ramps the volume from 0 back to its current value over 1 s and does not start
        /// playback; on an inactive object nothing happens and onDone is not called.
        /// </summary>
        public void SmoothPlay(Action onDone = null) {
            if (gameObject.activeSelf) {
                var audioSource = FetchAudioSource();
                var volume = audioSource.volume;
                audioSource.volume = 0f;
                StartCoroutine(Fade(1, volume, onDone));
            }
        }

        public void Play(DmPlayRequest request) {
            // Playback requires a clip list or a single clip; otherwise the else branch logs an
            // error and, with autoDestroy, removes this component at once.
            if (sfx && ((sfx.Clips != null && sfx.Clips.Length > 0) || sfx.Clip != null)) {
                var _audioSource = FetchAudioSource();
                _audioSource.spatialBlend = request.Effect3d ? (request.Effect3dLevel ?? 1f) : 0f;

                if (request.MinDistance.HasValue)
                    _audioSource.minDistance = request.MinDistance.Value;
                if (request.MaxDistance.HasValue)
                    _audioSource.maxDistance = request.MaxDistance.Value;
                if (request.Loop.HasValue)
                    _audioSource.loop = request.Loop.Value;
                if (request.Priority.HasValue)
                    _audioSource.priority = (int)request.Priority.Value;
                else
                    _audioSource.priority = (int)sfx.DefaultPriority;

                // A clip picked from randomSFX is kept; otherwise the clip of sfx is set.
                if (randomSFX == null || randomSFX.Length == 0)
                    UpdateClip();

                // Pitch is given in percent, so 150 gives 1.5 and an unset value gives 1.0; it is
                // applied only when audioManager evaluates true.
                if (audioManager)
                    _audioSource.pitch = (request.Pitch ?? 100) / 100f;
                // For example, a component delay of 0.2 and a request delay of 0.3 give 0.5 s,
                // which plays delayed; 0.005 in total plays at once.
                var _delay = delay + request.Delay;
                if (!request.WithoutAutoDelay && _delay > 0.01f)
                    _audioSource.PlayDelayed(_delay);
                else {
                    // A volume left off target, for example 0 after SmoothPlay, is faded to the
                    // asset volume over 1 s; the check on activeSelf is needed because coroutines
                    // cannot start on an inactive object.
                    if (gameObject.activeSelf && Math.Abs(_audioSource.volume - sfx.Volume) > 0.01f)
                        StartCoroutine(Fade(1f, sfx.Volume));
                    _audioSource.Play();
                }
                var obj = gameObject;
                // Callbacks fire once, after clip length plus delay plus 0.5 s; a 2 s clip with a
                // 0.3 s delay fires at 2.8 s, even when looping. On an inactive object they are
                // not scheduled at all.
                if (obj != null && obj.activeSelf && obj.activeInHierarchy)
                    StartCoroutine(Utils.SetTimeout(() => {
                        request.OnPlayed?.Invoke(this);
                        onPlayed?.Invoke();
                    }, _audioSource.clip.length + _delay + 0.5f));

                if (autoDestroy) {
                    Destroy(this, _audioSource.clip.length + _delay + 0.5f);
                }
            } else {
                if (sfx)
                    UnityEngine.Debug.LogError($"SFX [{sfx.name}] hasn't any clips, cannot play sound");
                if (autoDestroy) {
                    Destroy(this);
                }
            }

        }

        /// <summary>
        /// Plays with the automatic delay allowed.
        /// </summary>
        public void Play() => Play(true);

        public void Play(bool withAutoDelay) => Play(new DmPlayRequest { WithoutAutoDelay = !withAutoDelay });

    }
}
