/*
 * Follows the same pattern as the effect slider but for MusicVolume: Awake sets a continuous 0..1
 * range and subscribes, Start loads the current volume, and user changes after that are stored
 * back.
 */
using Common;
using Common.DI;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.GameSettings
{
    [RequireComponent(typeof(Slider))]
    public class GameSettingsAudioMusicLevelView : MonoBehaviour
    {
        private Slider slider;
        private bool updating;
        private Inject<AudioManager> audioManager;
        
        private void Awake()
        {
            slider = GetComponent<Slider>();
            slider.minValue = 0;
            slider.maxValue = 1;
            slider.wholeNumbers = false;
            slider.onValueChanged.AddListener(OnValueChanged);
        }

        private void Start()
        {
            // Guards the programmatic load so OnValueChanged does not write the value straight
            // back to MusicVolume.
            updating = true;
            try
            {
                slider.value = audioManager.Get.MusicVolume;
            }
            finally
            {
                updating = false;
            }
        }

        private void OnValueChanged(float value)
        {
            if (updating)
            {
                return;
            }
            
            audioManager.Get.MusicVolume = value;
        }
    }
}
