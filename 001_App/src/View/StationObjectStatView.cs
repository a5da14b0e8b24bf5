/*
 * Panel that shows the details of one space-station object. It hides itself at Start and whenever
 * cancel input arrives. A repeating 0.2-second UpdateUI tick rewrites each labelled child it can
 * find by deep name search: name, resources, session effects, cost, time, progress and grid
 * position. Every child is optional, and each one missing is silently skipped. While objectInfo is
 * null the tick changes nothing, so the panel keeps whatever it last showed.
 */
namespace App.View
{
    using App.Game;
    using App.Game.Support;
    using Common.DI;
    using Common.Unity.Ext;
    using System.Linq;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class StationObjectStatView : MonoBehaviour
    {
        private readonly Inject<GameUniverse> gameUniverse;
        private GameSpaceStation.StationObjectInfo objectInfo;

        /// <summary>
        /// Deactivating in Start makes the panel begin hidden even if it is active in the scene.
        /// </summary>
        private void Start() {
            Uninspect();
            // First refresh after 0.2 seconds, then every 0.2 seconds. Children are looked up anew
            // on each tick.
            InvokeRepeating(nameof(UpdateUI), 0.2f, 0.2f);
        }

        private void Update()
        {
            if (Common.Input.UniInput.IsCancelDown())
            {
                Uninspect();
            }
        }

        public void Uninspect()
        {
            gameObject.SetActive(false);
        }

        private void UpdateUI()
        {
            if (objectInfo != null)
            {
                if (transform.TryFindDeepChild("Name", out TMP_Text nameText))
                {
                    nameText.text = objectInfo.Type.name;
                }

                transform.TryFindDeepChild("Image.Source", out Image sourceImage);

                if (transform.TryFindDeepChild("Resources", out TMP_Text resourcesText))
                {
                    resourcesText.text = objectInfo.Resources.ToString();
                }

                if (transform.TryFindDeepChild("SessionResourceEffects", out TMP_Text sessionResourceText))
                {
                    sessionResourceText.text = objectInfo.GetSessionResourceEffects().ToString(emptyText: "Nothing.");
                }

                if (transform.TryFindDeepChild("SessionCost", out TMP_Text sessionCostText))
                {
                    sessionCostText.text = GameCosts.OfSession(objectInfo).ToString(false, "Free.");
                }

                if (transform.TryFindDeepChild("SessionTime", out TMP_Text sessionTimeText))
                {
                    sessionTimeText.text = $"{objectInfo.GetSessionTime()} min.";
                }

                if (transform.TryFindDeepChild("SessionInfo", out TMP_Text sessionInfoText))
                {
                    // Combined summary of the time and cost labels. A session time of 30 gives "30
                    // min., cost: " followed by the cost text, or "Free." when there is none.
                    sessionInfoText.text = $"{objectInfo.GetSessionTime()} min., cost: {GameCosts.OfSession(objectInfo).ToString(false, "Free.")}";
                }

                if (transform.TryFindDeepChild("SessionProgress", out Slider sessionProgressBar))
                {
                    // Only the first visit in SessionVisits drives the bar, and the bar is hidden
                    // when there is none. With length 30 and elapsed 12, the slider runs 0–30 at
                    // 12, about 40% full.
                    GamePersonaVisit activeVisit = objectInfo.SessionVisits.FirstOrDefault();
                    sessionProgressBar.gameObject.SetActive(activeVisit != null);
                    if (activeVisit != null)
                    {
                        sessionProgressBar.minValue = 0;
                        sessionProgressBar.maxValue = activeVisit.Session.SessionTimeLength;
                        sessionProgressBar.value = activeVisit.Session.SessionTimeElapsed;
                    }
                }

                if (transform.TryFindDeepChild("Sys_GridPosition", out TMP_Text gridPositionText))
                {
                    gridPositionText.text = $"{objectInfo.ViewPosition.ToString()} at {objectInfo.ViewPlaceKind.ToString()}";
                }
            }
        }
    }
}
