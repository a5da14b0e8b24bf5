/*
 * Lists every connected display in a dropdown, preselects the active one and activates whichever
 * display the user picks. Options are built in Start with the updating flag raised, so the
 * programmatic selection does not call Activate.
 */
using System.Linq;
using Common.Ext;
using Common.Types;
using TMPro;
using UnityEngine;

namespace App.View.GameSettings
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class GameSettingsDisplayView : MonoBehaviour
    {
        private TMP_Dropdown dropdown;
        private bool updating;
        
        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            dropdown.onValueChanged.AddListener(OnValueChanged);
        }

        private void Start()
        {
            updating = true;
            try
            {
                dropdown.ClearOptions();
                // Option index equals the index in Display.displays, labelled with a 1-based
                // number and the native size, e.g. index 0 at 1920x1080 gives the localized name
                // for 1 followed by " (1920x1080)".
                for (var i = 0; i < Display.displays.Length; i++)
                {
                    var display = Display.displays[i];
                    dropdown.options.Add(new TMP_Dropdown.OptionData(
                        L18N.T("option.display.name", i + 1) + " (" + display.systemWidth + "x" + display.systemHeight + ")"
                    ));
                }
                // Picks the index of the first display whose active flag is set, falling back to 0
                // when none is active.
                dropdown.value = Display.displays
                                     .Select((it, i) => new { it, i })
                                     .FirstOrDefault(it => it.it.active)?.i
                                 ?? 0;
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

            Display.displays[index].Activate();
            dropdown.captionText.text = dropdown.options[dropdown.value].text;
        }
    }
}
