/*
 * Fills a resolution dropdown with the distinct width and height pairs the screen reports, largest
 * first, and applies the one the user picks. Awake builds the list once. Start refills the options
 * and selects the current resolution. Start runs again on enable and whenever the localisation
 * version changes, which Update polls each frame.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Unity;
using Common.Unity.Views;
using TMPro;
using UnityEngine;

namespace App.View.GameSettings
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class GameSettingsResolutionView : MonoBehaviour
    {
        // Fields

        private TMP_Dropdown dropdown;
        /// <summary>
        /// True while options are rebuilt, so the value change that Start causes is not taken as a
        /// user pick.
        /// </summary>
        private bool updating;

        private List<KeyValuePair<int, int>> resolutions = new List<KeyValuePair<int, int>>();

        private ObservableValue<ulong> obsL18N;

        // MonoBehaviour

        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            dropdown.onValueChanged.AddListener(OnValueChanged);

            // Screen.resolutions can list one size several times, e.g. at different refresh rates,
            // so Distinct on the pair keeps one. Sorting by width, then height, both descending,
            // puts 1920x1080 before 1280x1024.
            resolutions = Screen.resolutions
                                .Select(it => new KeyValuePair<int, int>(it.width, it.height))
                                .Distinct()
                                .OrderByDescending(it => it.Key)
                                .ThenByDescending(it => it.Value)
                                .ToList();

            this.obsL18N = Common.Types.L18N.VersionEffector(new ObservableOneValueChange<ulong>(value => Start()));
        }

        void Update()
        {
            obsL18N?.Update();
        }

        private void Start()
        {
            updating = true;

            try
            {
                dropdown.ClearOptions();

                foreach (var pair in resolutions)
                {
                    dropdown.options.Add(new TMP_Dropdown.OptionData(string.Format("{0} x {1}", pair.Key, pair.Value)));
                }

                var res = Screen.currentResolution;
                // IndexOf compares pairs by value; if the current resolution isn't in the list,
                // the first and largest entry is selected.
                var item = resolutions.IndexOf(new KeyValuePair<int, int>(res.width, res.height));

                dropdown.value = item == -1 ? 0 : item;
                dropdown.captionText.text = dropdown.options[dropdown.value].text;
            }
            finally
            {
                updating = false;
            }
        }

        private void OnEnable()
        {
            Start();
        }

        // Methods

        private void OnValueChanged(int index)
        {
            if (updating)
            {
                return;
            }

            // A negative index means no option is selected, so nothing is applied.
            if (index < 0)
            {
                return;
            }

            var resolution = resolutions[index];

            // The new size keeps the present full-screen mode and refresh rate.
            Screen.SetResolution(resolution.Key, resolution.Value, Screen.fullScreenMode, Screen.currentResolution.refreshRateRatio);
            dropdown.captionText.text = dropdown.options[index].text;
        }
    }
}
