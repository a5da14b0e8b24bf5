/*
 * Offers a dropdown of target frame rates, where 0 is shown as the localised maximum, and keeps it
 * in step with Application.targetFrameRate. Update polls the localisation version, which
 * re-renders the options, and the frame rate itself. A frame-rate change is routed through
 * OnValueChanged. That method applies the rate, stores it under App.TargetFrameRate, and turns
 * vSync off for any non-zero rate.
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
    public class GameSettingsTargetFPSView : MonoBehaviour
    {
        // Fields

        [SerializeField]
        private List<int> possibleValues = new List<int>() { 0, 30, 45, 60, 90, 120, 144, 240 };

        private TMP_Dropdown dropdown;
        private bool updating;
        private ObservableValue<ulong> obsL18N;
        private ObservableValue<int> obsTargetFrameRate;
        /// <summary>
        /// Lets the frame-rate observer build the options first, even if a change reaches it before
        /// Start has rendered.
        /// </summary>
        private bool rendered;

        // MonoBehaviour

        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            dropdown.onValueChanged.AddListener(OnValueChanged);

            this.obsL18N = Common.Types.L18N.VersionEffector(new ObservableOneValueChange<ulong>(value => Start()));

            this.obsTargetFrameRate = ObservableValue<int>.Create(
                () => Application.targetFrameRate,
                new ObservableOneValueChange<int>(value =>
                {
                    // A negative rate (the platform default) maps to index 0. A rate not in the
                    // list gives -1, which OnValueChanged also turns into 0, so with the default
                    // list a rate of 50 ends as the maximum entry and targetFrameRate becomes 0.
                    var index = value < 0 ? 0 : possibleValues.IndexOf(value);

                    if (!rendered)
                    {
                        Render();
                    }

                    OnValueChanged(index);
                }),
                true
            );
        }

        void Update()
        {
            obsL18N?.Update();
            obsTargetFrameRate?.Update();
        }

        private void Render()
        {
            // The updating flag stops re-entry here and also makes OnValueChanged ignore the
            // dropdown.value set below.
            if (updating)
            {
                return;
            }

            updating = true;

            try
            {
                dropdown.ClearOptions();

                possibleValues.ForEach(it =>
                {
                    dropdown.options.Add(new TMP_Dropdown.OptionData(it == 0 ? Common.Types.L18N.T("options.target.fps.max") : it.ToString()));
                });

                var current = Application.targetFrameRate;
                var index = possibleValues.IndexOf(current);

                if (index < 0)
                {
                    index = 0;
                }

                dropdown.value = index;
                dropdown.captionText.text = dropdown.options[index].text;

                this.rendered = true;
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

        private void OnValueChanged(int index)
        {
            if (updating)
            {
                return;
            }

            if (index < 0)
            {
                index = 0;
            }

            Application.targetFrameRate = possibleValues[index];
            OptionPrefs.SetInt("App.TargetFrameRate", possibleValues[index]);

            // If the options aren't built yet, the caption shows the raw number instead.
            if (index < dropdown.options.Count)
            {
                dropdown.SetValueWithoutNotify(index);
                dropdown.captionText.text = dropdown.options[index].text;
            }
            else
            {
                dropdown.captionText.text = possibleValues[index].ToString();
            }
            // Any fixed rate turns vSync off, since Unity ignores targetFrameRate while vSync is
            // on; 0, the maximum, leaves vSync alone.
            if (index != 0)
            {
                QualitySettings.vSyncCount = 0;
            }
        }
    }
}
