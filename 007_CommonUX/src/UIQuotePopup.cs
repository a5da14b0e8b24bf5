/*
 * Places and sizes a quote box beside a target point. UpdateUI moves the container to the target's
 * XY and, for bottom corners, pushes it sideways by targetRectSize.x. It then applies an
 * orientation-specific size and child alignment. Last, it offsets the anchored position by half
 * that size so the box sits beside, above or below the point. Start and both property setters call
 * UpdateUI, so each change re-lays the box out at once.
 */
using Common.Unity.Ext;
using UnityEngine;
using UnityEngine.UI;

public class UIQuotePopup : MonoBehaviour {

    public enum OrientationKind {
        LEFT_BOTTOM,
        RIGHT_BOTTOM,
        TOP_CENTER,
        BOTTOM_CENTER,
    }

    [SerializeField]
    private Vector2 targetPosition;
    [SerializeField]
    private Vector2 maxSizeAtCorners = new Vector2(164, 96);
    [SerializeField]
    private Vector2 maxSizeAtCenter = new Vector2(300, 96);
    [SerializeField]
    private Vector2 targetRectSize;
    [SerializeField]
    private OrientationKind orientation;
    [SerializeField]
    private VerticalLayoutGroup container;

    /// <summary>
    /// Setting the target or orientation re-runs the layout immediately, which needs container
    /// assigned.
    /// </summary>
    public Vector2 TargetPosition {
        get => targetPosition;
        set {
            targetPosition = value;
            UpdateUI();
        }
    }

    public OrientationKind Orientation {
        get => orientation;
        set {
            orientation = value;
            UpdateUI();
        }
    }

    // Use this for initialization
    void Start () {
        UpdateUI();
    }
	
    public void UpdateUI() {
        var rectTransform = container.GetComponent<RectTransform>();
        
        // Shifts by half the size away from the point, e.g. LEFT_BOTTOM with 164×96 gives (-82,
        // -48), RIGHT_BOTTOM (82, -48), TOP_CENTER (0, 48) and BOTTOM_CENTER (0, -48).
        void SetSize(Vector2 size, TextAnchor textAnchor) {
            rectTransform.sizeDelta = size;
            container.childAlignment = textAnchor;

            var offset = new Vector2(size.x / 2, size.y / 2);

            if (orientation == OrientationKind.LEFT_BOTTOM) {
                offset.x *= -1;
                offset.y *= -1;
            }

            if (orientation == OrientationKind.RIGHT_BOTTOM) {
                offset.y *= -1;
            }

            if (orientation == OrientationKind.TOP_CENTER) {
                offset.x = 0;
                offset.y *= 1;
            }

            if (orientation == OrientationKind.BOTTOM_CENTER) {
                offset.x = 0;
                offset.y *= -1;
            }
            
            // Adds to the position set just before SetSize, so offsets never build up across
            // repeated UpdateUI calls.
            rectTransform.anchoredPosition += offset;
        }

        // Resets the box to the target first; only Z is kept from the current position.
        rectTransform.position = rectTransform.position.WithXY(targetPosition);

        switch (orientation) {
            case OrientationKind.TOP_CENTER:
                SetSize(maxSizeAtCenter, TextAnchor.UpperCenter);
                break;
            case OrientationKind.BOTTOM_CENTER:
                SetSize(maxSizeAtCenter, TextAnchor.LowerCenter);
                break;
            case OrientationKind.LEFT_BOTTOM:
                // Corner layouts move the box a further targetRectSize.x left or right so it
                // clears the target's rectangle.
                rectTransform.position = rectTransform.position.WithX(
                    rectTransform.position.x - targetRectSize.x
                );
                SetSize(maxSizeAtCorners, TextAnchor.UpperRight);
                break;
            case OrientationKind.RIGHT_BOTTOM:
                rectTransform.position = rectTransform.position.WithX(
                    rectTransform.position.x + targetRectSize.x
                );
                SetSize(maxSizeAtCorners, TextAnchor.UpperLeft);
                break;
            // Unlisted orientation values get the corner size with an up-and-right half-size
            // offset.
            default:
                SetSize(maxSizeAtCorners, TextAnchor.UpperRight);
                break;
        }

        // Runs last, after every position change made above.
        rectTransform.transform.SnapToPixel();
    }
}
