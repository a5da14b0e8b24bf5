/*
 * Offers every FullScreenMode as a localized dropdown option and applies the chosen one to
 * Screen.fullScreenMode. Start builds the list, and the localization version observer, polled in
 * Update, reruns Start so labels follow a language change.
 */
using System;
using System.Linq;
using Common.Ext;
using Common.Types;
using Common.Unity.Views;
using TMPro;
using UnityEngine;

namespace App.View.GameSettings
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class GameSettingsFullscreenModeView : MonoBehaviour
    {
        private TMP_Dropdown dropdown;
        private bool updating;
        private ObservableValue<ulong> obsL18N;
        
        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            dropdown.onValueChanged.AddListener(OnValueChanged);
            
            obsL18N = L18N.VersionEffector(version => Start());
        }

        private void Update()
        {
            obsL18N?.Update();
        }

        private void Start()
        {
            updating = true;
            try
            {
                dropdown.ClearOptions();
                // Options follow Enum.GetValues order, ascending by underlying value; since
                // FullScreenMode values run 0..3 without gaps, dropdown index and enum value
                // coincide, which the cast below and the one in OnValueChanged rely on.
                Enum.GetValues(typeof(FullScreenMode))
                    .Cast<FullScreenMode>()
                    .ForEach(it => {
                        dropdown.options.Add(new TMP_Dropdown.OptionData(
                            L18N.T("menu.setting.fullscreen.mode." + it.ToString().ToLower())
                        ));
                    });
                dropdown.value = (int) Screen.fullScreenMode;
                dropdown.captionText.text = dropdown.options[dropdown.value].text;
            }
            finally
            {
                updating = false;
            }
        }

        private void OnValueChanged(int index)
        {
            if (updating)
            {
                return;
            }
            
            Screen.fullScreenMode = (FullScreenMode) index;
            dropdown.captionText.text = dropdown.options[index].text;
        }
    }
}
