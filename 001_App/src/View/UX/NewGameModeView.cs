/*
 * List item for a story on the new-game screen. At Start it shows the story's public initial
 * protagonist resources as links, and shows the locked label only when the story reports itself
 * locked. An item whose value is not a Story leaves both texts untouched.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity.Attributes;
using Common.UX;
using Common.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.UX
{
    [UseInjectionOnlyInEditor(WithoutEventBinding = true)]
    public class NewGameModeView : ListViewItemView
    {
        [SerializeField][Member("InitialResources")] private TMP_Text initialResources;
        [SerializeField][Member("LockedText")] private TMP_Text lockedText;

        private void Start()
        {
            var story = Item?.Value as Story;
            if (story != null)
            {
                if (initialResources)
                {
                    initialResources.text = RichTexts.Links(story.Initial.ProtagonistResources.GetAllPublic());
                }
                
                if (lockedText)
                {
                    lockedText.gameObject.SetActive(story.IsLocked());
                }

            }
        }
        
    }
}
