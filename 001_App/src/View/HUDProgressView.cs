/*
 * A HUD element holding one Slider. Its setters return this for chaining and do nothing when
 * uiProgress is not assigned. Create instantiates the configured prefab inactive and leaves
 * activating it to the caller.
 */
using Common.Ext;
using Common.View;
using UnityEngine;
using UnityEngine.UI;

namespace App.View
{
    public class HUDProgressView : HUDView
    {
        [SerializeField] protected Slider uiProgress;

        public HUDProgressView SetProgressValue(int value)
        {
            if (uiProgress)
            {
                uiProgress.value = value;
            }

            return this;
        }

        /// <summary>
        /// The range is set before the value so the slider clamps the value to the new bounds. For
        /// example, SetProgress(150) with the default 0–100 range shows a full bar at 100.
        /// </summary>
        public HUDProgressView SetProgress(int value, int min = 0, int max = 100)
        {
            if (uiProgress)
            {
                uiProgress.minValue = min;
                uiProgress.maxValue = max;
                uiProgress.value = value;
            }

            return this;
        }

        public HUDProgressView SetProgressWidth(int width)
        {
            if (uiProgress)
            {
                var rt = uiProgress.GetComponent<RectTransform>();
                // Only the width changes; the height keeps the current sizeDelta.y.
                rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
            }

            return this;
        }

        public static HUDProgressView Create()
        {
            var prefab = Deps.ViewConfiguration.Get.HUDProgressPrefab;
            if (prefab != null)
            {
                var newObj = Instantiate(prefab, new Vector3(0, 0, 0),
                    Quaternion.identity);
                newObj.gameObject.SetActive(false);
                // A component is added if the prefab lacks one. Create returns null when no prefab
                // is configured.
                return newObj.GetComponentOrCreate<HUDProgressView>();
            }

            return null;
        }
    }
}
