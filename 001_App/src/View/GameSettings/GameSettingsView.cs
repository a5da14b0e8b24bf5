/*
 * Switches a settings screen between panels. Each direct child of settings is a panel. Picking a
 * category hides them all, then shows the descendant found by the picked item's Uid.
 */
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.UX;
using UnityEngine;
using UnityEngine.Events;

namespace App.View.GameSettings
{
    [UseInjectionOnlyInEditor]
    public class GameSettingsView : AbstractComponent
    {
        // Fields

        [SerializeField]
        [Member("Categories")] private ListView categories;

        [SerializeField]
        [Member("Settings")] private RectTransform settings;

        // AbstractComponent

        protected override void Awake()
        {
            base.Awake();

            // Every panel starts hidden until a category is picked.
            foreach (Transform tr in settings)
            {
                tr.gameObject.SetActive(false);
            }

            categories.OnSelected.AddListener(SelectCategory);
        }

        // Methods

        private void SelectCategory(ListViewItem item, Transform tr)
        {
            foreach (Transform t in settings)
            {
                t.gameObject.SetActive(false);
            }

            // If no descendant matches the Uid, all panels stay hidden.
            if (settings.TryFindDeepChild<RectTransform>(item.Uid, out var rectTransform))
            {
                rectTransform.gameObject.SetActive(true);
            }
        }
    }
}
