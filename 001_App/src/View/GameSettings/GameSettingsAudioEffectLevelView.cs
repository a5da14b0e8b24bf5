/*
 * Keeps a 0..1 slider and the audio manager's effect volume in step: Start copies the stored
 * volume into the slider once, and every later user change is written back to EffectVolume.
 */
using Common;
using Common.DI;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.GameSettings
{
    [RequireComponent(typeof(Slider))]
    public class GameSettingsAudioEffectLevelView : MonoBehaviour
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
            // Assigning slider.value raises onValueChanged, so the flag suppresses that echo;
            // finally clears it even if reading the volume throws.
            updating = true;
            try
            {
                slider.value = audioManager.Get.EffectVolume;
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
            
            audioManager.Get.EffectVolume = value;
        }
    }
}
