/*
 * Pushes the settings now in force into the options screen: language, video, audio, music playback
 * frequency and pixel font. A control that is null or destroyed is skipped, by Unity's object bool
 * test, and each group of controls is filled only when its manager resolves through Try, so a
 * screen missing some controls or services still fills the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Types;
using TMPro;
using UnityEngine;

namespace App.Systems
{
    public partial class OptionsController
    {
        /// <summary>
        /// Fills every control with its choices and the setting in force now. The option order of
        /// each dropdown is the one RefreshBindings reads its index in.
        /// </summary>
        public void RefreshValues()
        {
            if (uiLanguage)
            {
                // The index is where the current language's code sits in L18N.Languages; with no
                // current language it is 0, and a code not in the list gives -1, which Fill turns
                // into 0.
                Fill(uiLanguage, L18N.Languages.Select(code => L18N.GetLanguage(code).Title),
                    L18N.CurrentLanguage == null ? 0 : Array.IndexOf(L18N.Languages, L18N.CurrentLanguage.Code));
            }

            if (videoManager.Try(out var video))
            {
                var resolutions = video.GetAvailableResolutions();
                if (uiResolution)
                    Fill(uiResolution, resolutions.Select(it => $"{it.width} x {it.height} @ {it.refreshRate}Hz"), video.GetResolutionIndex(resolutions));
                if (uiWindowMode)
                    Fill(uiWindowMode, Enum.GetValues(typeof(FullScreenMode)).Cast<FullScreenMode>()
                        .Select(it => L18N.T("menu.setting.fullscreen.mode." + it.ToString().ToLower())), (int) video.FullscreenMode);
                if (uiFullscreen) uiFullscreen.isOn = video.Fullscreen;
            }

            if (audioManager.Try(out var audio))
            {
                if (uiMusicVolume) uiMusicVolume.value = audio.MusicVolume;
                if (uiEffectsVolume) uiEffectsVolume.value = audio.EffectVolume;
                if (uiInterfaceVolume) uiInterfaceVolume.value = audio.UiVolume;
                if (uiMute) uiMute.isOn = audio.Muted;
            }

            if (uiMusicPlaybackFrequency)
            {
                // The same rule as the window mode: labels follow the enum order, each keyed by
                // the lowercased value name, and the index is the stored value cast to int.
                Fill(uiMusicPlaybackFrequency, Enum.GetValues(typeof(App.Game.GameMusicPlaybackFrequency))
                        .Cast<App.Game.GameMusicPlaybackFrequency>()
                        .Select(it => L18N.T("menu.setting.music.frequency." + it.ToString().ToLower())),
                    (int) App.Game.GameMusicOptions.PlaybackFrequency.Value);
            }

            if (uiPixelFont && fontSystem.Try(out var fonts)) uiPixelFont.isOn = fonts.Pixel;
        }

        /// <summary>
        /// A value outside the options (-1 for none found) leaves the first one chosen.
        /// </summary>
        private static void Fill(TMP_Dropdown dropdown, IEnumerable<string> options, int value)
        {
            // Clearing first makes a repeated refresh replace the options instead of adding to
            // them.
            dropdown.ClearOptions();
            dropdown.options.AddRange(options.Select(text => new TMP_Dropdown.OptionData(text)));
            dropdown.value = Math.Max(0, value);
        }
    }
}
