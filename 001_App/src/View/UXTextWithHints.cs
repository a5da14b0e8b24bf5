/*
 * Finds which TextMeshPro link lies under the cursor, for a text that also carries a
 * cursor-aligned Tooltip. FindIntersectingLinks maps the screen point onto the text's plane. For
 * each link it builds one rectangle per line from the character bounds and tests the point with
 * PointIntersectRectangle. DeterminateLink keeps the chosen link in highlightLinkInfo, and
 * OnPointerExit refreshes it and hides the tooltip.
 */
namespace App.View
{
    using App.Systems;
    using Common;
    using Common.DI;
    using Common.Ext;
    using Common.Input;
    using Common.Unity.Ext;
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(TextMeshProUGUI))]
    public partial class UXTextWithHints : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler
    {
        private readonly Inject<TextLinkSystem> textLinkSystem;
        private TextMeshProUGUI pTextMeshPro;
        private Tooltip tooltip;
        /// <summary>
        /// Null when the cursor was over no link at the last check.
        /// </summary>
        private TMP_LinkInfo? highlightLinkInfo;

        private void Awake() {
            // Reuses an existing Tooltip or adds one, so the text always has a tooltip to enable
            // or disable.
            tooltip = gameObject.GetComponentOrCreate<Tooltip>();
            tooltip.AlignmentByCursor = true;
            pTextMeshPro = GetComponent<TextMeshProUGUI>();
        }

        private bool DeterminateLink()
        {
            Canvas canvas = gameObject.GetComponentInParent<Canvas>();
            // Overlay canvases need a null camera for TMP's screen-to-world conversion, while
            // other modes use the canvas camera.
            int[] linkIds = FindIntersectingLinks(pTextMeshPro, UniInput.CursorPosition,
                canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera);
            if (linkIds.Length > 0)
            {
                // With several hits the second index is used; for ids [2, 5] the link is 5.
                if (linkIds.Length > 1)
                {
                    highlightLinkInfo = pTextMeshPro.textInfo.linkInfo[linkIds[1]];
                    EditorDebug.Log($"!!!!!!!!!!!!!!! {string.Join(", ", linkIds.Select(it => it.ToString()))}");
                }
                else
                {
                    highlightLinkInfo = pTextMeshPro.textInfo.linkInfo[linkIds[0]];
                }

                return true;
            }
            else
            {
                highlightLinkInfo = null;
            }

            return false;
        }

        /// <summary>
        /// Point m is inside when its projection onto edge ab falls between 0 and |ab|², and
        /// likewise for edge bc. Callers pass bottomLeft, topLeft, topRight, bottomRight, so ab is
        /// the left edge and bc the top edge. With a=(0,0), b=(0,2), c=(4,2): m=(1,1) gives 2≤4 and
        /// 4≤16, so inside; m=(5,1) gives 20&gt;16, so outside. This holds only for right-angled
        /// corners.
        /// </summary>
        private static bool PointIntersectRectangle(Vector3 m, Vector3 a, Vector3 b, Vector3 c,
            Vector3 d) {
            // ABCD positioning m Image target positioning | using dot product |
            Vector3 ab = b - a; // b - a vector
            Vector3 am = m - a; // m - a vector
            Vector3 bc = c - b; // c - b vector
            Vector3 bm = m - b; // m - b vector
            // dot product of vectors
            float abam = Vector3.Dot(ab, am);
            float bcbm = Vector3.Dot(bc, bm);

            // point intersection check
            return 0 <= abam && abam <= Vector3.Dot(ab, ab) && 0 <= bcbm && bcbm <= Vector3.Dot(bc, bc);
        }
        
        /// <summary>
        /// Returns indices into text.textInfo.linkInfo for every link whose box on some line
        /// contains the point, or an empty array if none does.
        /// </summary>
        public static int[] FindIntersectingLinks(TMP_Text text, Vector3 position, Camera camera)
        {
            Transform textTransform = text.transform;

            List<int> linksIds = new();
            // Position is replaced by the matching world point on the text's plane, so the boxes
            // below are compared in world space.
            TMP_TextUtilities.ScreenPointToWorldPointInRectangle(textTransform, position, camera, out position);

            // Check if the position intersects any of the links.
            for (int linkIndex = 0; linkIndex < text.textInfo.linkCount; linkIndex++)
            {
                TMP_LinkInfo linkInfoL = text.textInfo.linkInfo[linkIndex];

                bool intersects = false;
                Vector3 bottomLeft = Vector3.zero;
                Vector3 topLeft = Vector3.zero;
                Vector3 bottomRight = Vector3.zero;
                Vector3 topRight = Vector3.zero;

                // A box opens at the first displayed character of the link, spanning descender to
                // ascender from its left edge. It closes at the link's last character or at the
                // last character before a line change, using that character's right edge.
                for (int linkCharacterIndex = 0; linkCharacterIndex < linkInfoL.linkTextLength; linkCharacterIndex++)
                {
                    int characterIndex = linkInfoL.linkTextfirstCharacterIndex + linkCharacterIndex;
                    TMP_CharacterInfo charInfo = text.textInfo.characterInfo[characterIndex];
                    int lineNumber = charInfo.lineNumber;

                    // Ignore characters on pages not currently being displayed
                    if (text.overflowMode == TextOverflowModes.Page && charInfo.pageNumber + 1 != text.pageToDisplay)
                    {
                        continue;
                    }

                    if (!intersects)
                    {
                        intersects = true;
                        bottomLeft = textTransform.TransformPoint(new Vector3(charInfo.bottomLeft.x, charInfo.descender, 0f));
                        topLeft = textTransform.TransformPoint(new Vector3(charInfo.bottomLeft.x, charInfo.ascender, 0f));
                        // A one-character link is tested at once, and intersects is reset so the
                        // checks below do not test it again.
                        if (linkInfoL.linkTextLength == 1)
                        {
                            intersects = false;
                            bottomRight = textTransform.TransformPoint(new Vector3(charInfo.topRight.x, charInfo.descender, 0f));
                            topRight = textTransform.TransformPoint(new Vector3(charInfo.topRight.x, charInfo.ascender, 0f));
                            if (PointIntersectRectangle(position, bottomLeft, topLeft, topRight, bottomRight))
                            {
                                linksIds.Add(linkIndex);
                            }
                        }
                    }
                    if (intersects && linkCharacterIndex == linkInfoL.linkTextLength - 1)
                    {
                        intersects = false;
                        bottomRight = textTransform.TransformPoint(new Vector3(charInfo.topRight.x, charInfo.descender, 0f));
                        topRight = textTransform.TransformPoint(new Vector3(charInfo.topRight.x, charInfo.ascender, 0f));
                        if (PointIntersectRectangle(position, bottomLeft, topLeft, topRight, bottomRight))
                        {
                            linksIds.Add(linkIndex);
                        }
                    }
                    // Check if Link characters spans more than one line. If so we need to create multiple bounding boxes.
                    else if (intersects && lineNumber != text.textInfo.characterInfo[characterIndex + 1].lineNumber)
                    {
                        intersects = false;
                        bottomRight = textTransform.TransformPoint(new Vector3(charInfo.topRight.x, charInfo.descender, 0f));
                        topRight = textTransform.TransformPoint(new Vector3(charInfo.topRight.x, charInfo.ascender, 0f));
                        if (PointIntersectRectangle(position, bottomLeft, topLeft, topRight, bottomRight))
                        {
                            linksIds.Add(linkIndex);
                        }
                    }
                }
            }

            return linksIds.ToArray();
        }

        /// <summary>
        /// Recomputes highlightLinkInfo for the current cursor, then hides the tooltip.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            DeterminateLink();
            tooltip.enabled = false;
        }
    }
}
