using System.Linq;
using App.DB;
using App.View.Game;
using Common.UX;

namespace App.View.UX
{
    public partial class LoadGameView
    {
        /// <summary>
        /// Lists the filled save slots, the last played first: name, then day and play time.
        /// Choosing one loads it and closes the window; a save that can't be read is answered by an
        /// error message and stays listed.
        /// </summary>
        private void Render()
        {
            if (!selectSave || !saveManager.Try(out var manager)) return;

            selectSave.Items = manager.Slots.Values
                .Where(save => save != null)
                .OrderByDescending(save => save.PlayedAt)
                .Select(save => new ListViewItem(save.Name, null, $"{save.Stats?.Date} {save.PlayedAt:g}") { Value = save })
                .ToArray();

            selectSave.OnSelected.RemoveAllListeners();
            selectSave.OnSelected.AddListener((item, _) =>
            {
                if (item?.Value is not SaveGame save) return;
                if (!manager.Load(save))
                    GameSlotsView.ShowCorrupted(save);
                else if (windowContentTemplate)
                    windowContentTemplate.WindowView.Hide();
            });
        }
    }
}
