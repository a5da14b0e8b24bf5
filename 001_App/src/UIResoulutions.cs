/*
 * Fills a dropdown with the screen's supported resolutions at 60 Hz whose aspect is close to 16:9,
 * 16:10, 4:3 or 21:9. It preselects the entry matching the current screen size and applies a
 * chosen entry to the screen and the pixel-perfect camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace App {
    [RequireComponent(typeof(Dropdown))]
    public class UIResoulutions : MonoBehaviour {
        Dropdown _dropdown;
        List<Resolution> _resolutions;

        void Start() {
            _dropdown = GetComponent<Dropdown>();
            _dropdown.options.Clear();
            var resolutions = Screen.resolutions;
            int i = 0;
            int currentIndex = -1;
            _resolutions = new List<Resolution>();
            foreach (var resolution in resolutions) {
                if(resolution.refreshRate != 60) continue;
                // Each ratio counts within 0.01. For example, 1920x1080 gives 1.7778 and matches
                // 16:9, while 1280x1024 gives 1.25, matches none and is skipped.
                bool is169 = Math.Abs((float)resolution.width / (float)resolution.height - 16f / 9f) < 0.01f;
                bool is1610 = Math.Abs((float)resolution.width / (float)resolution.height - 16f / 10f) < 0.01f;
                bool is43 = Math.Abs((float)resolution.width / (float)resolution.height - 4f / 3f) < 0.01f;
                bool is219 = Math.Abs((float)resolution.width / (float)resolution.height - 21f / 9f) < 0.01f;
                if(!is169 && !is1610 && !is43 && !is219) continue;
                _resolutions.Add(resolution);
            }
            foreach (var resolution in _resolutions) {
                _dropdown.options.Add(new Dropdown.OptionData($"{resolution.width} x {resolution.height} ({resolution.refreshRate} fps)"));
                if (resolution.width == Screen.width && resolution.height == Screen.height) 
                    currentIndex = i;
                i += 1;
            }
            // Stays -1 when no entry matches the current size. Dropdown indices line up with
            // _resolutions because both are filled in the same order.
            _dropdown.value = currentIndex;
            _dropdown.onValueChanged.AddListener(index => {
              Resolution resolution = _resolutions[index];
              Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen, resolution.refreshRate);
              FindObjectOfType<OwnPixelPerfectCamera>().OptimizeCameraForResolution(resolution.width, resolution.height);
            });
        }

        void Update() {

        }
    }
}
