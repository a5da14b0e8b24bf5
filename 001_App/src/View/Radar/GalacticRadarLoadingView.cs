/*
 * Animates a loading placeholder on the radar by rewriting the text with a short random string.
 * This happens only while the radar exists, reports more than zero hour iterations and is
 * available. A countdown throttles how often the string changes, and a longer computed length
 * widens the pool of characters.
 */
using System.Linq;
using Common.Ext;
using Common.DI;
using Game;
using TMPro;
using UnityEngine;

namespace App.View.Radar
{
    [RequireComponent(typeof(TMP_Text))]
    public class GalacticRadarLoadingView : MonoBehaviour
    {
        /// <summary>
        /// Counts down by frame time, so the first refresh happens once 0.1 seconds have passed.
        /// </summary>
        private float loadingRefreshInterval = 0.1f;
        private TMP_Text uiLoading;

        private void Awake()
        {
            uiLoading = GetComponent<TMP_Text>();
        }

        private void Update()
        {
            Deps.Radar.OnExists(instance =>
            {
                var iterations = Deps.Radar.Apply(it => it.GetHourIterationAmount(), 0);

                if (iterations > 0)
                {
                    var isRadarAvailable = Deps.Radar.Apply(it => it.IsAvailable, false);
                    if (isRadarAvailable)
                    {
                        loadingRefreshInterval -= Time.deltaTime;
                        if (loadingRefreshInterval <= 0)
                        {
                            var hoursLength = iterations;

                            int hourLengthBase = 2;
                            var hourLogarithm = Mathf.Log(hoursLength) / Mathf.Log(hourLengthBase);
                            // Raising 2 to the base-2 logarithm of the iteration count gives back
                            // that count, so the quotient is about 1. With 8 iterations it is 8 /
                            // 8 = 1, and textLength is 3.
                            var textLength = 2 + (int)(hoursLength / Mathf.Pow(hourLengthBase, hourLogarithm));

                            loadingRefreshInterval = 0.12f;

                            var randomArray = "abcdef";
                            if (textLength >= 3)
                            {
                                // At length 3 the next interval is 0.12 - 0.35 = -0.23, so the
                                // text refreshes again on the following frame.
                                loadingRefreshInterval -= 0.35f;
                                randomArray += "0123456789";
                            }

                            if (textLength >= 5)
                            {
                                loadingRefreshInterval -= 0.35f;
                                randomArray += "qwrtyuiopshjklzxvnm";
                            }

                            // Caps the random string at 7 characters.
                            textLength = Mathf.Min(textLength, 7);

                            uiLoading.text = GameFaker.RandomString(textLength, randomArray, Deps.Faker.Get.NewRandom);
                        }
                    }
                }
            });
        }
    }
}
