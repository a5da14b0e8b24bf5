/*
 * Shows the save slots in a ListView and acts on the one picked. An empty slot opens the NewGame
 * window for that slot. A filled slot asks for confirmation, saves the running game, then loads
 * the picked save, and shows an error if loading fails. Awake wires the ListView's render and
 * select events before Start fills the items. Render reads the slots again after a delete so the
 * list reflects the change.
 */
using System.Linq;
using App.DB;
using Common.Types;
using Common.Unity.Ext;
using Common.UX;
using Common.View;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace App.View.Game
{
    [RequireComponent(typeof(ListView))]
    public class GameSlotsView : MonoBehaviour
    {
        /// <summary>
        /// When set, empty slots (null saves) are left out, so the list holds only saves that can
        /// be loaded.
        /// </summary>
        [SerializeField]
        private bool loadingOnly;
        private ListView listView;

        private void Awake()
        {
            listView = GetComponent<ListView>();
            listView.OnRenderItem.AddListener(RenderItem);
            listView.OnSelected.AddListener(Select);
        }

        void Start()
        {
            Render();
        }

        private void Render()
        {
            // Slots map a slot index to its save, with null for an empty slot; the empty
            // dictionary is the fallback Apply is given. Each pair is wrapped whole, so Select and
            // RenderItem get both key and save back from item.Value.
            listView.Items = Deps.SaveManager.Apply(
                it => it.Slots,
                new System.Collections.Generic.Dictionary<int, SaveGame>()
            )
            .Where(it => it.Value != null || !loadingOnly)
            .Select(it => new ListViewItem(it)).ToArray();
        }

        private void Select(ListViewItem item, Transform arg1)
        {
            // Items come from Render as KeyValuePair<int, SaveGame>; any other value is ignored.
            if (item.Value is System.Collections.Generic.KeyValuePair<int, SaveGame> kv)
            {
                if (kv.Value == null)
                {
                    // The slot key is passed on so the new game is created in that slot.
                    Windows.ShowByTemplate("NewGame", kv.Key);
                    return;
                }

                Deps.SaveManager.OnExists((instance) =>
                {
                    // Picking the save that is already running does nothing, and no confirm dialog
                    // opens.
                    if (kv.Value != null && Deps.SaveManager.Apply(it => it.CurrentSaveGame?.Slot) == kv.Value.Slot)
                    {
                        return;
                    }

                    Windows.Confirm(L18N.T("sure.load.game.config.msg"), "confirm.title", null, () =>
                    {
                        // The running game is saved to its slot before the chosen save replaces it.
                        if (Deps.Universe.Exists)
                        {
                            Deps.SaveManager.OnExists(manager => manager.TryToSave());
                        }

                        // By this point the running game has already been saved, so a failed load
                        // shows the error with nothing lost.
                        if (!instance.Load(kv.Value))
                        {
                            ShowCorrupted(kv.Value);
                        }
                    });
                });
            }
        }

        /// <summary>
        /// The error message for a save that Load can't take in; the Menu's Load game window shows it too.
        /// </summary>
        internal static void ShowCorrupted(SaveGame saveGame)
        {
            Windows.CreateMessage("Save game '" + saveGame.FileName + "' is corrupted", null)
                .SetTitle("Error")
                .SetButtons(new ListViewItem("Ok"))
                .ShowModal();
        }

        private void RenderItem(ListViewItem item, Transform itemTransform)
        {
            if (item.Value is System.Collections.Generic.KeyValuePair<int, SaveGame> kv)
            {
                SaveGame saveGame = kv.Value;
                // current marks the save now in play; an empty slot is never current.
                bool current = saveGame != null && Deps.SaveManager.Apply(it => it.CurrentSaveGame?.Slot) == saveGame?.Slot;
                if (itemTransform.TryFindDeepChild<Button>("RemoveButton", out var button))
                {
                    // The remove button shows only for a filled slot that isn't the running game,
                    // so the active save can't be deleted from here.
                    button.gameObject.SetActive(saveGame != null && !current);
                    // Clearing first keeps a single delete handler on the button even when the
                    // same transform is rendered more than once.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() =>
                    {
                        Deps.SaveManager.OnExists((instance) =>
                        {
                            Windows.Confirm(L18N.T("message.confirm.delete", RichTexts.Bolded(saveGame.Story.Title)), "confirm.title", null, () =>
                            {
                                instance.Delete(saveGame);
                                Render();
                            });
                        });
                    });
                }
                if (itemTransform.TryFindDeepChild<Image>("Stroke", out var image))
                {
                    if (saveGame == null)
                    {
                        // Empty slots get this fixed colour for their stroke, and filled slots get
                        // yellow.
                        ColorUtility.TryParseHtmlString("#14DBF8", out Color color);
                        image.color = color;
                    }
                    else
                    {
                        image.color = Color.yellow;
                    }
                }
                if (itemTransform.TryFindDeepChild<TMPro.TMP_Text>("Text", out var text))
                {
                    text.gameObject.SetActive(true);

                    if (saveGame == null)
                    {
                        text.text = L18N.T("menu.new.game");
                    }
                    else
                    {
                        text.text = saveGame.Story.Title;
                    }
                }
                if (itemTransform.TryFindDeepChild<TMPro.TMP_Text>("ExtraText", out text))
                {
                    text.gameObject.SetActive(true);

                    if (saveGame == null)
                    {
                        // Slot keys start at zero, so key 0 is labelled as slot 1.
                        text.text = L18N.T("menu.game.slot.label", kv.Key + 1);
                    }
                    else
                    {
                        // Local time formatted with the invariant culture keeps digits and
                        // separators the same whatever the system locale.
                        string datetime = saveGame.PlayedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        // DayLeft is shown plus one, so a stored 0 reads as 1.
                        string dow = L18N.T("game.working.day.label", RichTexts.Bolded(saveGame.Stats.DayLeft + 1));
                        text.text = datetime + " / " + dow;

                        if (current)
                        {
                            // The current-game label goes in front of the date and day parts; the
                            // story date, if set, is appended after them.
                            text.text = RichTexts.Bolded(L18N.T("current.game.label")) + " / " + text.text;
                        }

                        if (saveGame.Stats.Date.IsNotEmpty())
                        {
                            text.text += " / " + saveGame.Stats.Date.ToStringWithTime();
                        }
                    }
                }
            }
        }
    }
}
