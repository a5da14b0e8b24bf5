/*
 * Links the options menu controls to audio, video, language, font and music settings. Start first
 * calls RefreshValues and then RefreshBindings, so any change events raised while filling the
 * controls reach no handler from this class. Each bound control writes its new value straight into
 * the matching injected manager or static setting. Controls left unassigned in the inspector are
 * skipped.
 */
using Systems;

using Common;
using Common.DI;
using Common.Unity.Components;
using Common.Types;
using Common.View;
using Common.Ext;
using Common.UX;

using System;
using System.Linq;

using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Cysharp.Threading.Tasks;

namespace App.Systems
{
    public partial class OptionsController : SingletonPerScene<OptionsController>
    {
        [SerializeField] private TMP_Dropdown uiLanguage;
        [SerializeField] private TMP_Dropdown uiResolution;
        [SerializeField] private TMP_Dropdown uiWindowMode;
        [SerializeField] private Toggle uiFullscreen;
        [SerializeField] private Slider uiMusicVolume;
        [SerializeField] private TMP_Dropdown uiMusicPlaybackFrequency;
        [SerializeField] private Slider uiEffectsVolume;
        [SerializeField] private Slider uiInterfaceVolume;
        [SerializeField] private Toggle uiMute;
        [SerializeField] private Toggle uiPixelFont;

        private Inject<AudioManager> audioManager;
        private Inject<VideoManager> videoManager;
        private Inject<MouseListenerSystem> mouseListenerSystem;
        private Inject<FontSystem> fontSystem;

        private void Start()
        {
            // The values are refreshed before the bindings are made, so that filling the controls
            // does not re-apply settings through the listeners.
            RefreshValues();
            RefreshBindings();

            if (TryGetComponent<Canvas>(out var canvas))
            {
                // Gives a camera- or world-space canvas the main camera for rendering and input.
                canvas.worldCamera = Camera.main;
            }
        }

        /// <summary>
        /// Each call adds another set of listeners and removes none, so calling it again makes each
        /// change run multiple times.
        /// </summary>
        public void RefreshBindings()
        {
            if (uiLanguage)
            {
                uiLanguage.onValueChanged.AddListener(index =>
                {
                    // The dropdown index is used directly as a position in L18N.Languages, so the
                    // option order must match that list.
                    L18N.SetLanguage(L18N.Languages[index]);
                });
            }

            if (uiFullscreen)
            {
                uiFullscreen.onValueChanged.AddListener(value => { videoManager.Get.Fullscreen = value; });
            }

            if (uiResolution)
            {
                uiResolution.onValueChanged.AddListener(index =>
                {
                    // The resolution list is fetched again on every change, and the index is
                    // applied to it. This stays correct only while the list order matches the
                    // dropdown options.
                    var resolutions = videoManager.Get.GetAvailableResolutions();
                    videoManager.Get.Resolution = resolutions[index];
                });
            }

            if (uiWindowMode)
            {
                uiWindowMode.onValueChanged.AddListener(index =>
                {
                    // Enum.GetValues returns the FullScreenMode values sorted by their numeric
                    // value, so dropdown option n maps to the n-th value in that order.
                    var resolutions = Enum.GetValues(typeof(FullScreenMode)).Cast<FullScreenMode>().ToList();
                    videoManager.Get.FullscreenMode = resolutions[index];
                });
            }

            if (uiMute)
            {
                uiMute.onValueChanged.AddListener(value => { audioManager.Get.Muted = value; });
            }

            if (uiMusicVolume)
            {
                uiMusicVolume.onValueChanged.AddListener(value => { audioManager.Get.MusicVolume = value; });
            }

            if (uiMusicPlaybackFrequency)
            {
                uiMusicPlaybackFrequency.onValueChanged.AddListener((index) =>
                {
                    // The index is cast straight to the enum. For example, option 2 becomes the
                    // member whose value is 2, so the options must follow the enum's numeric
                    // order.
                    App.Game.GameMusicOptions.PlaybackFrequency.Value = (App.Game.GameMusicPlaybackFrequency) index;
                });
            }

            if (uiEffectsVolume)
            {
                uiEffectsVolume.onValueChanged.AddListener(value => { audioManager.Get.EffectVolume = value; });
            }

            if (uiInterfaceVolume)
            {
                uiInterfaceVolume.onValueChanged.AddListener(value => { audioManager.Get.UiVolume = value; });
            }

            if (uiPixelFont)
            {
                uiPixelFont.onValueChanged.AddListener(pixel =>
                {
                    // The font system may be absent. When it is present, Refresh is called after
                    // setting Pixel so the change takes effect.
                    if (fontSystem.Get)
                    {
                        fontSystem.Get.Pixel = pixel;
                        fontSystem.Get.Refresh();
                    }
                });
            }
        }

        /// <summary>
        /// Sets the music volume on the audio manager without moving the uiMusicVolume slider.
        /// </summary>
        public void SetMusicVolume(float volume)
        {
            audioManager.Get.MusicVolume = volume;
        }
    }
}
