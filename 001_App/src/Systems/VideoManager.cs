/*
 * Wraps Unity's Screen settings for a video options menu: resolution, the fullscreen flag and the
 * fullscreen mode are read from and written straight to Screen. Setting a resolution also re-tunes
 * an OwnPixelPerfectCamera on the main camera when one is present. Awake restores the frame-rate
 * cap and vsync from OptionPrefs, falling back to the engine's current values.
 * GetAvailableResolutions filters Screen.resolutions to common aspect ratios, and
 * GetResolutionIndex finds the current resolution in such a list.
 */
using System;
using System.Collections.Generic;
using Common.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Systems
{
    public class VideoManager : MonoBehaviour
    {
        /// <summary>
        /// The frame-rate cap and vsync the settings stored: the engine keeps neither across a restart.
        /// </summary>
        private void Awake()
        {
            Application.targetFrameRate = OptionPrefs.GetInt("App.TargetFrameRate", Application.targetFrameRate);
            QualitySettings.vSyncCount = OptionPrefs.GetInt("App.vSync", QualitySettings.vSyncCount);
        }

        public Resolution Resolution
        {
            set => SetResolution(value);
            get => GetResolution();
        }

        public bool Fullscreen
        {
            set => Screen.fullScreen = value;
            get => Screen.fullScreen;
        }

        public FullScreenMode FullscreenMode
        {
            set => Screen.fullScreenMode = value;
            get => Screen.fullScreenMode;
        }

        private void SetResolution(Resolution resolution)
        {
            // Keeps the current fullscreen flag, so only size and refresh rate change.
            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen, resolution.refreshRate);
            if (Camera.main.TryGetComponent(out OwnPixelPerfectCamera pixelPerfectCamera))
                pixelPerfectCamera.OptimizeCameraForResolution(resolution.width, resolution.height);
        }

        private Resolution GetResolution()
        {
            // Screen.currentResolution is the display's mode, which in windowed mode can differ
            // from the window size.
            return Screen.currentResolution;
        }

        public int GetResolutionIndex(List<Resolution> resolutions)
        {
            var currentResolution = Resolution;

            for (int i = 0; i < resolutions.Count; i++)
            {
                Resolution resolution = resolutions[i];
                // A match needs equal width, height and refresh rate. The method returns -1 when
                // no entry matches, for example when GetAvailableResolutions filtered the current
                // mode out.
                if (resolution.width == currentResolution.width && resolution.height == currentResolution.height && resolution.refreshRate == currentResolution.refreshRate)
                    return i;
            }

            return -1;
        }

        public List<Resolution> GetAvailableResolutions()
        {
            Resolution[] availableResolutions = Screen.resolutions;
            List<Resolution> list = new List<Resolution>();

            foreach (var resolution in availableResolutions)
            {
                // Each ratio is accepted within 0.1 of its target. 1366x768 (1.779) passes as
                // 16:9, and 1280x1024 (1.25) is 0.083 from 4:3 (1.333), so it passes too.
                bool is16x9 = Math.Abs(resolution.width / (float)resolution.height - (16 / 9f)) < .1f;
                bool is16x10 = Math.Abs(resolution.width / (float)resolution.height - (16 / 10f)) < .1f;
                bool is4x3 = Math.Abs(resolution.width / (float)resolution.height - (4 / 3f)) < .1f;
                bool is21x9 = Math.Abs(resolution.width / (float)resolution.height - (21 / 9f)) < .1f;
                if (!is16x9 && !is16x10 && !is4x3 && !is21x9) continue;
                list.Add(resolution);
            }

            return list;
        }
    }
}
