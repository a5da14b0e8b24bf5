namespace App.View
{
    using UnityEngine.EventSystems;

    public partial class UXTextWithHints
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            RefreshHint();
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            RefreshHint();
        }

        /// <summary>
        /// A click on a link browses it through the handler registered for its id type; a click
        /// beside the links does nothing.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (DeterminateLink() && textLinkSystem.Try(out var system))
            {
                system.Browse(highlightLinkInfo.Value);
            }
        }

        /// <summary>
        /// The tooltip is on only while the cursor is over a link, and its text is refilled only
        /// when the cursor moves to another link.
        /// </summary>
        private void RefreshHint()
        {
            var previousLinkId = highlightLinkInfo?.GetLinkID();
            if (!DeterminateLink() || !textLinkSystem.Try(out var system))
            {
                tooltip.enabled = false;
                return;
            }

            if (!tooltip.enabled || previousLinkId != highlightLinkInfo.Value.GetLinkID())
            {
                system.ApplyTooltip(highlightLinkInfo.Value, tooltip);
            }
            tooltip.enabled = true;
        }
    }
}
