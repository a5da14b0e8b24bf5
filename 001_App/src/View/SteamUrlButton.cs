/*
 * URL button that opens links in the Steam overlay browser when Steam is initialised, and in the
 * system browser otherwise.
 */
namespace App.View
{
    using Common.View;
    using Steamworks;
    using UnityEngine;

    public class SteamUrlButton : UrlButton
    {
        protected override void Awake() {
            base.Awake();
            CustomOpenUrl = (url) => {
                if (SteamManager.Initialized) {
                    SteamFriends.ActivateGameOverlayToWebPage(url);
                }
                else {
                    Application.OpenURL(url);
                }
            };
        }
    }
}
