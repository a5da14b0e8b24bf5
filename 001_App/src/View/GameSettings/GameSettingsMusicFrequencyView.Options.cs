using System;
using System.Linq;
using App.Game;
using Common.Ext;

namespace App.View.GameSettings
{
    /// <summary>
    /// Music playback frequency picker; option order follows GameMusicPlaybackFrequency values, so
    /// the index casts straight to the enum.
    /// </summary>
    public partial class GameSettingsMusicFrequencyView
    {
        private void Start()
        {
            // Options are filled under the flag so setting the stored value does not write it back.
            updating = true;
            try
            {
                dropdown.ClearOptions();
                Enum.GetValues(typeof(GameMusicPlaybackFrequency))
                    .Cast<GameMusicPlaybackFrequency>()
                    .ForEach(AddFrequencyOption);
                dropdown.value = (int) GameMusicOptions.PlaybackFrequency.Value;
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

            // The music controller watches the option and follows it.
            GameMusicOptions.PlaybackFrequency.Value = (GameMusicPlaybackFrequency) index;
            GameMusicOptions.PlaybackFrequency.SaveOptionPrefs();
            dropdown.captionText.text = dropdown.options[index].text;
        }
    }
}
