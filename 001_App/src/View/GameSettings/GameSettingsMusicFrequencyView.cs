/*
 * Fills a dropdown with localized music playback frequency options; the localization version
 * observer, polled every frame in Update, calls Start again so the options are rebuilt with
 * current texts.
 */
using System;
using App.Game;
using Common.Ext;
using Common.Types;
using Common.Unity.Views;
using TMPro;
using UnityEngine;

namespace App.View.GameSettings
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public partial class GameSettingsMusicFrequencyView : MonoBehaviour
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

        private void AddFrequencyOption(GameMusicPlaybackFrequency frequency)
        {
            // The key is built from the lowercased enum name, so renaming a
            // GameMusicPlaybackFrequency member changes which text is looked up.
            dropdown.options.Add(new TMP_Dropdown.OptionData(
                L18N.T("menu.setting.music.frequency." + frequency.ToString().ToLower())
            ));
        }
    }
}
