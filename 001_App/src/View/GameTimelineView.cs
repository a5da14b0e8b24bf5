/*
 * Shows a day-title banner when the game universe changes mode. Entering HOME shows the finish
 * hour with a closing message. Going from HOME to FREE shows the start hour with a morning
 * greeting. The banner fills its Title and SubTitle children, hides itself after three seconds,
 * and is also hidden on Awake and on the Launch trigger.
 */
using App.Game;
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity.Ext;
using TMPro;
using UnityEngine;

namespace View {
    public class GameTimelineView : SingletonPerScene<GameTimelineView> {
        [SerializeField] private RectTransform uiDayTitle;

        private Inject<GameUniverse> universe;

        private void Awake() {
            this.Bind();

            if (this.uiDayTitle) {
                this.uiDayTitle.gameObject.SetActive(false);
            }
        }

        private void OnUniverseLaunch() {
            if (this.uiDayTitle) {
                this.uiDayTitle.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// These subscribe to static events, and OnDestroy removes the same handlers. Without that,
        /// the static events would keep calling this object after it is destroyed.
        /// </summary>
        private void Bind() {
            GameUniverse.Triggers.On("Launch", this.OnUniverseLaunch);
            GameUniverse.OnSwitchMode += this.WhenChangeMode;
        }

        private void OnDestroy() {
            GameUniverse.Triggers.Off("Launch", this.OnUniverseLaunch);
            GameUniverse.OnSwitchMode -= this.WhenChangeMode;
        }

        private void SetTitle(string text, string subtitle) {
            if (this.uiDayTitle != null) {
                this.uiDayTitle.gameObject.SetActive(true);
                if (this.uiDayTitle.transform.TryFindDeepChild("Title", out TextMeshProUGUI _label)) {
                    _label.text = text;
                }

                if (this.uiDayTitle.transform.TryFindDeepChild("SubTitle", out TextMeshProUGUI _label2)) {
                    _label2.text = subtitle;
                }

                // Each call starts its own timer. So if two titles are shown 1 s apart, the banner
                // hides 3 s after the first one.
                StartCoroutine(Utils.SetTimeout(() => { this.uiDayTitle.gameObject.SetActive(false); }, 3f));
            }
        }

        /// <summary>
        /// Any switch into HOME shows the closing title, whatever the old mode was. The morning
        /// title needs the exact change from HOME to FREE.
        /// </summary>
        private void WhenChangeMode(GameUniverseMode mode, GameUniverseMode oldMode) {
            if (mode == GameUniverseMode.HOME) {
                this.SetTitle(this.universe.Get.Story.WorkDayFinishHour + ":00", "The station is closing.");
            }
            else if (oldMode == GameUniverseMode.HOME && mode == GameUniverseMode.FREE) {
                this.SetTitle(this.universe.Get.Story.WorkDayStartHour + ":00", "Good morning Earth.");
            }
        }
    }
}
