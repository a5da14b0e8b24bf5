/*
 * Shows vSync as off, on or half in a dropdown and keeps it in step with
 * QualitySettings.vSyncCount, which Update polls each frame along with the localisation version.
 * The option index equals the vSync count. A pick in the dropdown and a change to the count both
 * run OnValueChanged. That method applies the count, stores it under App.vSync, and clears the
 * target frame rate when vSync is on.
 */
using System.Linq;
using Common.Unity;
using Common.Unity.Views;
using TMPro;
using UnityEngine;

namespace App.View.GameSettings
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class GameSettingsVSyncView : MonoBehaviour
    {
        // Fields

        private TMP_Dropdown dropdown;
        /// <summary>
        /// True while Render rebuilds the options, so setting dropdown.value there isn't treated as
        /// a choice.
        /// </summary>
        private bool updating;
        private ObservableValue<ulong> obsL18N;
        private ObservableValue<int> obsVSyncCount;
        private bool rendered;

        // MonoBehaviour

        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            dropdown.onValueChanged.AddListener(OnValueChanged);

            this.obsL18N = Common.Types.L18N.VersionEffector(new ObservableOneValueChange<ulong>(value => Start()));

            this.obsVSyncCount = ObservableValue<int>.Create(
                () => QualitySettings.vSyncCount,
                new ObservableOneValueChange<int>(OnValueChanged),
                true
            );
        }

        void Update()
        {
            obsL18N?.Update();
            obsVSyncCount?.Update();
        }

        private void Render()
        {
            if (updating)
            {
                return;
            }

            updating = true;

            try
            {
                dropdown.ClearOptions();

                dropdown.options.Add(new TMP_Dropdown.OptionData(Common.Types.L18N.T("options.off")));
                dropdown.options.Add(new TMP_Dropdown.OptionData(Common.Types.L18N.T("options.on")));
                dropdown.options.Add(new TMP_Dropdown.OptionData(Common.Types.L18N.T("options.vsync.half")));
                // The option order matches vSyncCount: 0 is off, 1 syncs every vertical blank, and
                // 2 syncs every second one.
                dropdown.value = QualitySettings.vSyncCount;
                dropdown.captionText.text = dropdown.options[QualitySettings.vSyncCount].text;
            }
            finally
            {
                updating = false;
            }
        }

        private void Start()
        {
            Render();
        }

        // Methods

        private void OnValueChanged(int value)
        {
            if (updating)
            {
                return;
            }

            // A negative value is treated as off.
            if (value < 0)
            {
                value = 0;
            }

            QualitySettings.vSyncCount = value;
            // The stored value is capped at 4, the highest vSyncCount Unity accepts.
            OptionPrefs.SetInt("App.vSync", Mathf.Min(value, 4));

            // Если вкл вертикальная синхронизация, то проигнорировать настройку "Target FPS"
            if (value > 0)
            {
                Application.targetFrameRate = 0;
            }

            // Counts 3 and 4 have no option, so the dropdown is left unchanged for them.
            if (value < dropdown.options.Count)
            {
                dropdown.SetValueWithoutNotify(value);
                dropdown.captionText.text = dropdown.options[value].text;
            }
        }
    }
}
