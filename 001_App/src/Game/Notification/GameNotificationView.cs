/*
 * List row that shows one GameNotification and fades itself out once that notification is marked
 * deleted. Start wraps the row's notification in an observable. Update feeds the current value to
 * it, so Render runs only when the value changes, and Render calls Remove when the notification is
 * flagged.
 */
using Common.Ext;
using Common.GFX;
using Common.DI;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.UX;
using Common.Unity.Views;
using DG.Tweening;
using UnityEngine;

namespace App.Game.Notification
{
    [UseInjectionOnlyInEditor(WithoutEventBinding = false)]
    public class GameNotificationView : ListViewItemView
    {
        private ObservableValue<GameNotification> notification;
        
        private Inject<GameIcons> icons;

        [OnAction("CloseBtn")]
        public void Close()
        {
            // Closing flags the notification and renders it at once, which starts the fade-out.
            if ((Item?.Value as GameNotification) is { } notification)
            {
                notification.Deleted = true;
                Render(notification);
            }
        }

        /// <summary>
        /// With a CanvasGroup, the row waits 0.5 s, fades over 0.35 s and is then destroyed, and
        /// the return keeps base.Remove from also running. Without a CanvasGroup, base.Remove
        /// handles removal.
        /// </summary>
        public override void Remove()
        {
            if (TryGetComponent(out CanvasGroup group))
            {
                group.DOFade(0, 0.35f)
                    .SetDelay(0.5f)
                    .OnComplete(() =>
                    {
                        Object.DestroyImmediate(gameObject);
                    });
                return;
            }

            base.Remove();
        }

        #region Unity Routine

        private void Start()
        {
            if((Item?.Value as GameNotification) is { } notification)
            {
                this.notification = new ObservableValue<GameNotification>(notification);
            }
        }

        private void Update()
        {
            // This stays null until Start finds a GameNotification, so rows without one are never
            // rendered from here.
            if (notification == null)
            {
                return;
            }

            if (Item?.Value is GameNotification gameNotification)
            {
                notification.IfNewValue(gameNotification, Render);
            }
        }

        #endregion

        private void Render(GameNotification gameNotification)
        {
            Text = gameNotification.Message;
            // Icon packs are tried first, and the injected GameIcons are used only as a fallback.
            Icon = IconPacks.Get(gameNotification?.Icon) ?? icons.Get.Get(gameNotification?.Icon);

            if (gameNotification.Deleted)
            {
                Remove();
            }
        }
    }
}
