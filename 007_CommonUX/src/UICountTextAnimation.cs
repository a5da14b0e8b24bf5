/*
 * Counts a TextMeshPro label up or down to a new integer whenever other code writes a number into
 * it. Update watches for text that differs from the last formatted value and hands it to Animate.
 * Animate parses the old and new text, puts the old text back and starts the count. Update then
 * steps the count with elapsed time, writes each step through the format string, and settles on
 * the target.
 */
using Common.Ext;

public class UICountTextAnimation : UnityEngine.MonoBehaviour
{
public UICountTextAnimation()
{
}
    
    [UnityEngine.SerializeField]
    private float duration;
    [UnityEngine.SerializeField]
    private float delay;
    [UnityEngine.SerializeField]
    private string format = "{0}";
    [UnityEngine.SerializeField]
    private TMPro.TextMeshProUGUI uiText;
    [UnityEngine.SerializeField]
    private UnityEngine.Color animationColor = UnityEngine.Color.black.WithAlpha(0);
    
    /// <summary>
    /// Raw, unformatted text last accepted; its integer becomes startValue of the next count.
    /// </summary>
    private string lastText;
    /// <summary>
    /// Formatted text this component last wrote or accepted; any other label text counts as a new
    /// external change.
    /// </summary>
    private string lastTextFormatted;
    private UnityEngine.Color lastColor;
    private int startValue;
    private int toValue;
    private int diffValue;
    private int value;
    private bool animating;
    private float time;
    private float iterationTime;
    
    private void Awake()
    {
        if (!uiText)
        {
            uiText = GetComponentInChildren<TMPro.TextMeshProUGUI>();
        }
        // Seeds both baselines so the label's initial text does not start a count on the first
        // frame.
        lastText = uiText.text;
        lastTextFormatted = string.Format(format, uiText.text);
    }

    private void Update()
    {
        if (!animating && lastTextFormatted != uiText.text)
        {
            Animate();
        }
        else if (animating)
        {
            time += UnityEngine.Time.deltaTime;
            iterationTime += UnityEngine.Time.deltaTime;
            // Refreshes the text at most about every 0.03 seconds rather than on every frame.
            if (iterationTime > 0.03f)
            {
                iterationTime = 0;
                // For example, counting from 10 to 50 over 2 seconds gives 10 + (int)(1 * 40 / 2)
                // = 30 after one second.
                value = startValue + (int)(time * diffValue / duration);
                uiText.text = string.Format(format, value);

                // Stops once the target is reached or passed in either direction; if both values
                // are equal the count stops at once.
                if (value >= toValue && diffValue >= 0 ||
                    value <= toValue && diffValue < 0)
                {
                    animating = false;
                    // Snaps to the exact target, because the stepped value can overshoot it.
                    value = toValue;
                    uiText.text = lastTextFormatted = string.Format(format, toValue);
                    if (!animationColor.IsEqualTo(UnityEngine.Color.black.WithAlpha(0)))
                    {
                        uiText.color = lastColor;
                    }
                }
            }
        }
    }
    
    private void Animate()
    {
        if (!animating)
        {
            // A count starts only when both the new and previous text parse as integers.
            if (int.TryParse(uiText.text, out toValue) &&
                int.TryParse(lastText, out startValue))
            {
                time = 0;
                var previousText = lastText;
                lastText = uiText.text;
                // Restores the old number so the label counts up from it instead of jumping to the
                // target.
                uiText.text = previousText;
                value = startValue;
                diffValue = toValue - startValue;

                animating = true;

                // Transparent black marks "no tint"; any other colour replaces the label colour
                // during the count and is undone at the end.
                if (!animationColor.IsEqualTo(UnityEngine.Color.black.WithAlpha(0)))
                {
                    lastColor = uiText.color;
                    uiText.color = animationColor;
                }
            }
            else
            {
                // Accepts non-numeric text as-is so Update does not retry it every frame.
                lastTextFormatted = uiText.text;
            }
        }
    }
}
