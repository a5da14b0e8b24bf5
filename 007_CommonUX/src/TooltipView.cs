/*
 * Displays one tooltip's text and icon near the cursor and keeps the element inside its canvas.
 * Awake builds four ObservableValue watchers, and Update advances them every frame. Each watcher
 * pairs a source, which is the tooltip's text, its icon, the Tooltip reference or the cursor's
 * world position, with a callback that applies that source to the view. Show sets a position and
 * activates the object; TooltipSystem calls it with an off-screen point, so the visible placement
 * comes from AlignTo. AlignTo builds a point around the cursor from the tooltip's Alignment and
 * padding, maps it into canvas coordinates and clamps it inside the canvas.
 */
using System;
using Common.DI;
using Common.Input;
using Common.Types;
using Common.Unity.Ext;
using Common.Unity.Views;
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX
{
    /// <summary>
    /// Holds a Ui Text and an icon and shows them for a tooltip.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class TooltipView : MonoBehaviour
    {
        [SerializeField] private TMPro.TMP_Text uiText;
        [SerializeField] private Image uiIcon;
        [SerializeField] private RectTransform uiContent;

        private Tooltip tooltip;

        public Tooltip Tooltip
        {
            get => tooltip;
            set => tooltip = value;
        }

        /// <summary>
        /// Does nothing without a text component. Wrapping is applied only when the current tooltip
        /// asks for it, and the text object is deactivated when the final string is null or empty.
        /// </summary>
        public string Text
        {
            set
            {
                if (uiText)
                {
                    value = value.ExprOrT();
                    if (tooltip != null && tooltip.WordWrapped)
                        value = value.WordWrapped(tooltip.WordWrapLimit);
                    uiText.text = value;
                    uiText.gameObject.SetActive(
                        !String.IsNullOrEmpty(value)
                    );
                }
            }
        }

        /// <summary>
        /// SetActive(value) uses UnityEngine.Object's implicit bool conversion, so a null sprite
        /// hides the icon image.
        /// </summary>
        public Sprite Icon
        {
            set
            {
                if (uiIcon)
                {
                    uiIcon.sprite = value;
                    uiIcon.SetNativeSize();
                    uiIcon.gameObject.SetActive(value);
                }
            }
        }

        private ObservableValue<string> textUpdater;
        private ObservableValue<Sprite> iconUpdater;
        private ObservableValue<Tooltip> tooltipUpdater;
        private ObservableValue<Vector2> tooltipPositionUpdater;

        private RectTransform rectTransform;

        private void Awake()
        {
            // Cached first, because the watcher callbacks below reach AlignTo, which uses
            // rectTransform.
            rectTransform = GetComponent<RectTransform>();

            textUpdater = ObservableValue<string>.Create(
                () => Tooltip != null ? Tooltip.Text : null,
                value => Text = value);
            iconUpdater = ObservableValue<Sprite>.Create(
                () => Tooltip != null ? Tooltip.Icon : null,
                value => Icon = value);
            // A null Tooltip deactivates the whole view; a non-null one reactivates and realigns
            // it.
            tooltipUpdater = ObservableValue<Tooltip>.Create(
                () => Tooltip,
                value =>
                {
                    if (value != null)
                    {
                        gameObject.SetActive(true);
                        AlignTo(value);
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                }
            );
            
            // Realigns when the cursor's world position is the watched source; AlignTo returns at
            // once if Tooltip is null.
            tooltipPositionUpdater = ObservableValue<Vector2>.Create(
                () => UniInput.CursorWorldPosition,
                value =>
                {
                    AlignTo(Tooltip);
                }
            );
        }

        void Update()
        {
            // Null-conditional calls guard against Update running before Awake has built the
            // watchers.
            textUpdater?.Update();
            iconUpdater?.Update();
            tooltipUpdater?.Update();
            tooltipPositionUpdater?.Update();
        }

        public void Show(Vector2 position)
        {
            // Replaces x and y through WithXY, leaving the other component to that extension.
            // SetActive is called only when the object is inactive.
            rectTransform.transform.position = rectTransform.transform.position.WithXY(position);
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Moves the view off-screen and forces a layout and canvas rebuild first, so rect.size
        /// reflects the new text before it is measured.
        /// </summary>
        private void AlignTo(Tooltip tooltip)
        {
            if (tooltip == null)
                return;

            // Hide first
            rectTransform.transform.position = rectTransform.transform.position.WithXY(new Vector2(-9999, -9999));

            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            Canvas.ForceUpdateCanvases();

            var worldRect = tooltip.GetWorldRect();

            var x = worldRect.xMin;
            var y = worldRect.yMin;

            var width = worldRect.width;
            var height = worldRect.height;

            var (ttW, ttH) = rectTransform.rect.size.PixelToRelative();
            var cursorPosition = UniInput.CursorPosition;

            // Uses the main camera unless the TooltipSystem's current canvas supplies a UICamera.
            var camera = Camera.main;
            if (Dependency.TryGet<TooltipSystem>(out var tooltipSystem) && tooltipSystem.CurrentCanvas != null && tooltipSystem.CurrentCanvas.UICamera != null)
            {
                camera = tooltipSystem.CurrentCanvas.UICamera;
            }

            if (camera)
            {
                cursorPosition = camera.ScreenToWorldPoint(cursorPosition);
            }

            x = cursorPosition.x;
            y = cursorPosition.y;

            // The starting value covers Center and any alignment not listed. Top alignments use
            // less vertical padding than bottom ones.
            var minPadding = new Vector2(0, 4).PixelToRelative();
            switch (tooltip.Alignment)
            {
                case SpriteAlignment.TopCenter: minPadding = new Vector2(0, 4).PixelToRelative(); break;
                case SpriteAlignment.TopLeft:
                case SpriteAlignment.TopRight: minPadding = new Vector2(8, 4).PixelToRelative(); break;
                case SpriteAlignment.BottomCenter: minPadding = new Vector2(0, 20).PixelToRelative(); break;
                case SpriteAlignment.BottomLeft:
                case SpriteAlignment.BottomRight: minPadding = new Vector2(8, 20).PixelToRelative(); break;
                case SpriteAlignment.LeftCenter:
                case SpriteAlignment.RightCenter: minPadding = new Vector2(8, 20).PixelToRelative(); break;
            }

            width = minPadding.x;
            height = minPadding.y;

            x = x + width / 2;

            var leftX = x - width / 2 - ttW;
            var rightX = x + width / 2 + ttW;

            // Each side offset is the padding plus half the tooltip size. For example, with cursor
            // x = 10, padding 0.5 and tooltip width 2, leftX = 10 - 0.5 - 1 = 8.5 and rightX =
            // 11.5.
            x = cursorPosition.x;
            leftX = x - width - ttW / 2;
            rightX = x + width + ttW / 2;

            var topY = y + height + ttH;
            var centerY = y + height / 2;
            var botY = centerY - height / 2 - ttH;

            // Vertical offsets follow the same rule around the cursor's y: topY = y + padding +
            // half height and botY = y - padding - half height.
            centerY = y;
            topY = centerY + height + ttH / 2;
            botY = centerY - height - ttH / 2;

            // Stays on the cursor point for any alignment the switch does not match.
            var showPosition = new Vector2(cursorPosition.x, cursorPosition.y);

            switch (tooltip.Alignment)
            {
                case SpriteAlignment.TopLeft: showPosition = new Vector2(leftX, topY); break;
                case SpriteAlignment.TopCenter: showPosition = new Vector2(x, topY); break;
                case SpriteAlignment.TopRight: showPosition = new Vector2(rightX, topY); break;

                case SpriteAlignment.BottomLeft: showPosition = new Vector2(leftX, botY); break;
                case SpriteAlignment.BottomCenter: showPosition = new Vector2(x, botY); break;
                case SpriteAlignment.BottomRight: showPosition = new Vector2(rightX, botY); break;

                case SpriteAlignment.LeftCenter: showPosition = new Vector2(leftX, centerY); break;
                case SpriteAlignment.RightCenter: showPosition = new Vector2(rightX, centerY); break;
                
                case SpriteAlignment.Center: showPosition = new Vector2(x, centerY); break;
            }
            
            var canvas = GetComponentInParent<Canvas>();
            // The viewport result runs 0..1 and is mapped to coordinates centered on the canvas.
            // For example, viewport x 0.75 on a 1920-wide canvas gives 0.75 * 1920 - 960 = 480.
            var inCameraPosition = canvas.worldCamera.WorldToViewportPoint(showPosition.SnapToPixel());
            var size = canvas.GetComponent<RectTransform>().sizeDelta;

            var myCanvasSize = rectTransform.sizeDelta;

            var finalPosition =
                new Vector2(
                    inCameraPosition.x * size.x - size.x * 0.5f,
                    inCameraPosition.y * size.y - size.y * 0.5f);

            // The clamps keep half the view's own size inside each canvas edge. On a 1920-wide
            // canvas with a 300-wide view, x is limited to -810 through 810.
            if (finalPosition.x < -size.x * 0.5f + myCanvasSize.x / 2)
            {
                finalPosition.x = -size.x * 0.5f + myCanvasSize.x / 2;
            }

            if (finalPosition.x > size.x * 0.5f - myCanvasSize.x / 2)
            {
                finalPosition.x = size.x * 0.5f - myCanvasSize.x / 2;
            }
            
            if (finalPosition.y < -size.y * 0.5f + myCanvasSize.y / 2)
            {
                finalPosition.y = -size.y * 0.5f + myCanvasSize.y / 2;
            }

            if (finalPosition.y > size.y * 0.5f - myCanvasSize.y / 2)
            {
                finalPosition.y = size.y * 0.5f - myCanvasSize.y / 2;
            }

            rectTransform.anchoredPosition = finalPosition;

            // Applies the current font and rebuilds the layout again, so the size matches the text
            // as rendered with that font.
            uiText.font = L18N.GetCurrentFont();
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }
    }
}
