/*
 * Sets up the new-game window: Start lists the serialized stories with title and description,
 * storing each Story as its item value. It selects the first story and fills a default player
 * name. Play, bound to the StartButton action, hands the selected story, a save slot and the typed
 * name to the SaveManager.
 */
using System;
using System.Linq;
using App.DataTypes.Story;
using App.DB.Support;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using Common.Unity.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace App.View.UX
{
    [UseInjectionOnlyInEditor]
    public class NewGameView : AbstractComponent
    {
        [SerializeField][Autowired(AutowiredType.Self)] private WindowContentTemplate template;
        [SerializeField] private Story[] stories;
        [SerializeField][Member(null)] private ListView selectStory;
        [SerializeField][Member(null)] private TMP_InputField yourName;
        [SerializeField][Member(null)] private Toggle tutorialToggle;
        [SerializeField][Member(null)] private Toggle mainStoryToggle;
        private readonly Inject<SaveManager> saveManager;

        private void Start()
        {
            if (selectStory)
            {
                // The Story is stored as the item value so Play can read it back from the
                // selection.
                selectStory.Items = stories.Select(it => new ListViewItem(it.Title, null, it.Description) {Value = it}).ToArray();
                selectStory.Select(selectStory.Items[0]);

                // Plain concatenation with no padding: day 5, month 3 and second 42 give
                // "Co-worker #5342".
                yourName.text = "Co-worker #" + DateTime.Now.Day + DateTime.Now.Month + DateTime.Now.Second;
            }
        }

        /// <summary>
        /// Starts the selected story in the slot the window was opened for; opened without one (the
        /// menu's New game), it takes the first empty slot.
        /// </summary>
        [OnAction("StartButton")]
        public void Play()
        {
            // Leaves without starting when there is no list or the selected value is not a Story.
            if (!selectStory || selectStory.SelectedItem?.Value is not Story story) return;
            // An int context wins; otherwise the first slot whose value is null is used, and with
            // none empty FirstOrDefault returns a default pair whose Key is used.
            var slot = template.Context as int? ?? saveManager.Get.Slots.FirstOrDefault(it => it.Value == null).Key;
            // A null name is passed when there is no input field.
            saveManager.Get.NewGame(story, slot, yourName ? yourName.text : null);
        }
    }
}
