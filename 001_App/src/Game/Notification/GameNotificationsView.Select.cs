/*
 * Turns a click on a notification into the window for whatever it links to, looking the target up
 * by uid in the universe or in a service reached through Deps.
 */
using App.Game.Incident;
using Common.UX;
using Common.View;
using UnityEngine;

namespace App.Game.Notification
{
    public partial class GameNotificationsView
    {
        /// <summary>
        /// A selected notification opens the window of what it links to (LinkType and LinkUid, as
        /// the notifiers set them); a link whose target is gone opens nothing.
        /// </summary>
        private void WhenSelect(ListViewItem item, Transform tr)
        {
            // Stops for an item that holds no GameNotification, and also whenever the universe is
            // not there, even for the cases below that do not read it.
            if (item?.Value is not GameNotification notification || !universe.Exists) return;

            var uid = notification.LinkUid;
            // A LinkType that matches no case opens nothing.
            switch (notification.LinkType)
            {
                case "review":
                    if (universe.Get.Rating?.GetByUid(uid) is { } review) Windows.ShowByTemplate("Review", review);
                    break;
                case "email":
                    if (universe.Get.Emailbox?.FindEmail(uid) is { } email) Windows.ShowByTemplate("Email", email);
                    break;
                case "tech":
                    // For tech the uid holds a spec name, not a record uid.
                    if (universe.Get.Tech?.FindTechBySpecName(uid) is { } tech) Windows.ShowByTemplate("Tech", tech);
                    break;
                case "incident":
                    if (Deps.Storyteller.GetOrDefault is { } storyteller && storyteller.TryFindByUid(uid, out GameIncident incident))
                        Windows.ShowByTemplate("Incident", incident);
                    break;
                case "violatorCrime":
                    // The Wanted window opens with no argument; the lookup only checks that the
                    // crime still exists.
                    if (Deps.ViolatorManager.GetOrDefault?.GetByUid(uid) != null) Windows.ShowByTemplate("Wanted");
                    break;
            }
        }
    }
}
