/*
 * Shows the current or history list of GameNotifications in a ListView and rebuilds it when the
 * notifications' version or the language version changes. Start creates both observables and hooks
 * the list's selection and row-render events. Update polls the observables, which call Render on
 * change. Render replaces every list item and then restores the previous selection by value.
 */
using System.Linq;
using Common.DI;
using Common.Ext;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.UX;
using Common.Unity.Views;
using Common.Types;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.Game.Notification
{
    public partial class GameNotificationsView : AbstractComponent
    {
        [SerializeField]
        private bool history;

        /// <summary>
        /// Zero or below means no limit. With 5, only the first 5 notifications are shown.
        /// </summary>
        [SerializeField]
        private int limit = -1;

        [Member("Items", Required = true)]
        private ListView notificationItems;
        
        private ObservableValue<ulong> obsVersion;
        private ObservableValue<ulong> obsLangVersion;

        private Inject<GameIcons> icons;

        private readonly Inject<GameUniverse> universe = new();

        #region Unity Routine

        private void Start()
        {
            obsVersion = ObservableValue<ulong>.Create(() =>
                {
                    // Reads 0 while no GameNotifications dependency is available.
                    return Dependency.TryGet(out GameNotifications notifications) ? notifications.Version : 0UL;
                },
                (_) =>
                {
                    Render();
                },
                true, null);

            obsLangVersion = L18N.VersionEffector((value) =>
            {
                Render();
            });

            notificationItems.OnSelected.AddListener(WhenSelect);
            notificationItems.OnRenderItem.AddListener(RenderItem);
        }

        private void Update()
        {
            obsVersion?.Update();
            obsLangVersion?.Update();
        }

        #endregion

        /// <summary>
        /// Fills the row's CreatedAt text with date and time when the row holds a notification and
        /// has that child.
        /// </summary>
        private void RenderItem(ListViewItem item, Transform tr)
        {
            if (item.Value is GameNotification notification &&
                tr.TryFindDeepChild<TMP_Text>("CreatedAt", out var text))
            {
                text.text = notification.CreatedAt.ToStringWithTime();
            }
        }

        private void Render()
        {
            var notifications = Dependency.Get<GameNotifications>();

            var iter = history ? notifications.GetAllHistory() : notifications.GetAll();

            // Captured before Items is replaced, so the same notification can be reselected
            // afterwards.
            var selectedItem = notificationItems.SelectedItem?.Value;

            var gameIcons = icons.Get;

            notificationItems.Items = iter.Take(limit > 0 ? limit : int.MaxValue).Select((it) =>
            {
                var item = new ListViewItem(it.Message.ExprOrT(), gameIcons.Get(it.Icon))
                {
                    Value = it,
                    Uid = it.Uid
                };

                return item;

            }).ToArray();

            // triggerEvents: false restores the selection without raising OnSelected again.
            notificationItems.SelectByValue(selectedItem, triggerEvents: false);
        }
    }
}
