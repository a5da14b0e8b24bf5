/*
 * Keeps a set of registered Tooltip components and an ordered list of TooltipCanvas objects, and
 * every 0.15 seconds of unscaled time picks the tooltip under the cursor and shows it through a
 * single instantiated TooltipView. Update throttles the polling, and Refresh collects the enabled
 * tooltips that contain the cursor, sorts them by SortingOrder and takes the highest. When the
 * chosen tooltip changes, the old view is destroyed and a new one is created under the most
 * recently registered canvas, or under the tooltip's own Canvas if none is registered. Start must
 * run before Refresh, because Refresh relies on the cached main camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.DI;
using Common.Unity.Ext;
using UnityEngine;

namespace Common.UX
{
    /// <summary>
    /// Hold registered tooltip targets and display tooltip when it's necessary.
    /// </summary>
    public class TooltipSystem : MonoBehaviour
    {

        [SerializeField] private float timeToDisplay = 0.5f;
        [SerializeField] private TooltipView tooltipView;

        /// <summary>
        /// A set, so registering the same tooltip twice has no effect and AddTooltip returns false.
        /// </summary>
        private readonly ISet<Tooltip> tooltips = new HashSet<Tooltip>();
        /// <summary>
        /// Registration order matters: CurrentCanvas is the last canvas added and is null when the
        /// list is empty.
        /// </summary>
        private readonly LinkedList<TooltipCanvas> tooltipCanvases = new LinkedList<TooltipCanvas>();

        private Tooltip currentTooltip;
        private TooltipView currentTooltipView;

        public TooltipCanvas CurrentCanvas => tooltipCanvases.LastOrDefault();

        private float time;

        /// <summary>
        /// Reused buffer that is cleared on each Refresh, so no new list is allocated per poll; 100
        /// is only its starting capacity.
        /// </summary>
        private readonly List<Tooltip> foundTooltips = new List<Tooltip>(100);

        private Camera mainCamera;
        private void Start()
        {
            mainCamera = Camera.main;
        }

        private Tooltip lastFoundToDisplayTooltip;
        private float timeToDisplayLeft;

        private void Refresh()
        {
            var cursorPosition = Input.UniInput.CursorPosition;
            foundTooltips.Clear();
            // Both the screen position and its world point are handed to each tooltip's Contains
            // test.
            var cameraPosition = mainCamera.ScreenToWorldPoint(cursorPosition);

            foreach (var tooltip in tooltips)
            {
                if (tooltip.enabled
                    && tooltip.Contains(cursorPosition, mainCamera, cameraPosition))
                {
                    foundTooltips.Add(tooltip);
                }
            }

            // Ascending sort, so the last element has the greatest SortingOrder. For example,
            // orders 1, 5, 3 become 1, 3, 5 and the tooltip with 5 wins. List.Sort is not stable,
            // so which of several tied tooltips wins is not fixed.
            foundTooltips.Sort((a, b) => a.SortingOrder - b.SortingOrder);
            var foundTooltipToDisplay = foundTooltips.Count == 0 ? null : foundTooltips[foundTooltips.Count - 1];

            // A tooltip whose text is null, empty or whitespace counts as no hit and hides any
            // current tooltip.
            if (foundTooltipToDisplay != null && !String.IsNullOrWhiteSpace(foundTooltipToDisplay.Text))
            {
                foundTooltipToDisplay.Showing = true;
                // Reference comparison: a new view is built only when the hovered tooltip changes.
                if (currentTooltip == null
                    || foundTooltipToDisplay != currentTooltip)
                {
                    if (currentTooltip != null)
                    {
                        currentTooltip.Showing = false;
                    }
                    if (currentTooltipView)
                    {
                        // DestroyImmediate removes the old view before its replacement is created
                        // in the same call.
                        DestroyImmediate(currentTooltipView.gameObject);
                    }

                    var currentCanvas = CurrentCanvas;
                    var parentTransform = currentCanvas ? currentCanvas.transform : null;
                    if (parentTransform == null)
                    {
                        parentTransform = foundTooltipToDisplay.Canvas.transform;
                    }
                    currentTooltipView = Instantiate(tooltipView, parentTransform);
                    currentTooltipView.Tooltip = foundTooltipToDisplay;
                    var tooltipText = foundTooltipToDisplay.Text;
                    currentTooltipView.Text = tooltipText;
                    currentTooltipView.Icon = foundTooltipToDisplay.Icon;
                    // The callback runs after the text and icon are assigned but before the view
                    // is shown.
                    foundTooltipToDisplay.OnBeforeShow?.Invoke(foundTooltipToDisplay);
                    // Placed far off-screen; the view's own watchers align it once they see its
                    // Tooltip.
                    currentTooltipView.Show(new Vector2(-9999, -9999));
                    currentTooltipView.Tooltip = foundTooltipToDisplay;
                    currentTooltip = foundTooltipToDisplay;
                }
                else
                {
                    currentTooltipView.Tooltip = foundTooltipToDisplay;
                }
            }
            else
            {
                // No hit: clear the Showing flag, forget the tooltip and destroy its view.
                if (currentTooltip != null)
                {
                    currentTooltip.Showing = false;
                }
                currentTooltip = null;
                if (currentTooltipView)
                {
                    DestroyImmediate(currentTooltipView.gameObject);
                    currentTooltipView = null;
                }
            }
        }

        private void Update()
        {
            // Unscaled time, so polling continues while Time.timeScale is zero.
            time += Time.unscaledDeltaTime;

            if (time < 0.15f)
            {
                return;
            }

            time = 0;
            Refresh();
        }

        /// <summary>
        /// Duplicates are ignored; Contains walks the linked list linearly.
        /// </summary>
        public void RegisterCanvas(TooltipCanvas tooltipCanvas)
        {
            if (!tooltipCanvases.Contains(tooltipCanvas))
            {
                tooltipCanvases.AddLast(tooltipCanvas);
            }
        }

        public void UnregisterCanvas(TooltipCanvas tooltipCanvas)
        {
            tooltipCanvases.Remove(tooltipCanvas);
        }

        public bool AddTooltip(Tooltip tooltip)
        {
            return tooltips.Add(tooltip);
        }

        public bool RemoveTooltip(Tooltip tooltip)
        {
            return tooltips.Remove(tooltip);
        }
    }
}
