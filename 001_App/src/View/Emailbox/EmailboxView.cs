/*
 * Lists emails one page at a time from the game universe's emailbox, showing either the inbox or
 * the archive. The archived flag and the row offset are shared state. ShowInbox and ShowArchived
 * reset the offset to the first page, and a page change in the paginator converts the page to an
 * offset and redraws only the list. A version observable polled in Update redraws both the list
 * and the paginator when the emailbox version changes. Selecting an email opens it through a
 * registered GameEmailController, or otherwise through the "Email" window template.
 */
using System.Linq;
using App.Game;
using App.Game.EmailBox;
using Common.DI;
using Common.GFX;
using Common.Types;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.UX;
using Common.View;
using UnityEngine;

namespace App.View.Emailbox {
    public class EmailboxView : Common.Unity.AbstractComponent {
        /// <summary>
        /// The page size, used both to fetch rows and to compute page count, offset and current
        /// page.
        /// </summary>
        [SerializeField] private int limit = 20;

        [Member("Inbox")] private ListView inbox;
        [Member("Paginator")] private PaginationView paginator;

        private readonly InjectHolder<GameUniverse> universe = Deps.Universe;

        private ObservableValue<uint> version;
        private bool archived;
        private int offset;

        private void Start() {
            version = ObservableValue<uint>.Create(
                () => universe.Apply(it => it.Emailbox.Version, 0U),
                i => {
                    Render();
                    RenderPaginator();
                });
            inbox.OnSelected.AddListener(Select);

            // Unity calls OnEnable before Start, so the first show renders in both places, and
            // every later re-enable goes back to the first inbox page.
            ShowInbox();
        }

        private void Select(ListViewItem item, Transform tr) {
            if (item.Value is not GameEmail email) {
                return;
            }

            // A registered controller takes precedence; the window template is only the fallback.
            if (Dependency.TryGet<GameEmailController>(out var controller)) {
                controller.ShowEmail(email);
                return;
            }

            Windows.ShowByTemplate("Email", email);
        }

        private void OnEnable() {
            ShowInbox();
        }

        private void Render() {
            // Without a universe the list keeps whatever items it already has.
            if (!universe) {
                return;
            }

            var emailbox = universe.Get.Emailbox;

            // Rows are fetched by offset and limit from the inbox or the archive, as the page count
            // is.
            inbox.Items = emailbox.FindAll(offset, limit, archived)
                .Select(email => new ListViewItem(email))
                .ToArray();
        }

        private void RenderPaginator() {
            if (!paginator) {
                return;
            }

            var emailbox = universe.Get.Emailbox;

            // Replacing rather than adding the listener keeps repeated paginator renders from
            // stacking handlers.
            paginator.OnPageChanged.SetSingleListener(page => {
                offset = emailbox.GetOffset(page, limit);
                Render();
            });
            paginator.PageCount = emailbox.GetPagesCount(limit, archived);
            // The current page is derived back from the offset, so after ShowInbox or ShowArchived
            // reset the offset to 0 the paginator shows the first page.
            paginator.CurrentPage = emailbox.GetPage(offset, limit);
        }

        public void ShowArchived() {
            archived = true;
            offset = 0;
            Render();
            RenderPaginator();
        }

        public void ShowInbox() {
            archived = false;
            offset = 0;
            Render();
            RenderPaginator();
        }

        private void Update() {
            version?.Update();
        }
    }
}
