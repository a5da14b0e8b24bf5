/*
 * Shows the available languages in a dropdown and keeps it in step with L18N both ways: picking an
 * entry calls SetLanguage, and a language change made elsewhere is caught by the observable polled
 * in Update and moves the selection. One updating flag stops each side from re-triggering the
 * other.
 */
using Common.Ext;
using Common.Types;
using Common.Unity.Views;
using TMPro;
using UnityEngine;

namespace App.View.GameSettings
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class GameSettingsLanguageView : MonoBehaviour
    {
        private TMP_Dropdown dropdown;
        private bool updating;
        private ObservableValue<L18NLanguage> obsLanguage;
        
        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            dropdown.onValueChanged.AddListener(OnValueChanged);
        }

        private void Update()
        {
            obsLanguage?.Update();
        }

        private void Start()
        {
            // Created in Start rather than Awake, so Update polls nothing before then; the
            // callback is skipped while a programmatic update is already running.
            obsLanguage = ObservableValue<L18NLanguage>.Create(() => L18N.CurrentLanguage, value => {
                if (updating)
                {
                    return;
                }
                
                updating = true;
                try
                {
                    // Changing dropdown.value raises onValueChanged; with the flag set,
                    // OnValueChanged returns without calling SetLanguage again.
                    dropdown.value = System.Array.IndexOf(L18N.Languages, value.Code);
                }
                finally
                {
                    updating = false;
                }
            });
            
            updating = true;
            try
            {
                dropdown.ClearOptions();
                L18N.Languages.ForEach(it => {
                    L18NLanguage lang = L18N.GetLanguage(it);
                    
                    dropdown.options.Add(new TMP_Dropdown.OptionData(
                        lang.Title
                    ));
                });
                // Option order matches L18N.Languages, so the current language code's position
                // there is the dropdown index.
                dropdown.value = System.Array.IndexOf(L18N.Languages, L18N.CurrentLanguage.Code);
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
            
            L18N.SetLanguage(L18N.Languages[index]);
        }
    }
}
