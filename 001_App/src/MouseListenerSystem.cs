/*
 * Sends pointer input to world-space MouseListener components when the pointer is not over UI. On
 * press or release it raycasts at the cursor and forwards the event to the listener that was hit.
 * Otherwise, every 0.05 seconds, it sets the system cursor from the hovered listener's CursorKind,
 * with Finger as the default.
 */
using Common.Input;
using Common.Unity.Components;
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseListenerSystem : MonoBehaviour
{
    private RaycastHit2D[] found;
    private float timeLeft;

    void Awake()
    {
        // One reused buffer of 100 hits avoids allocating per query; hits beyond 100 are dropped.
        found = new RaycastHit2D[100];
    }

    private MouseListener FindListener()
    {
        var cam = UnityEngine.Camera.main;
        
        if (cam == null)
            return null;

        var size = Physics2D.GetRayIntersectionNonAlloc(cam.ScreenPointToRay(UniInput.CursorPosition), found);
        if (size > 0)
        {
            Transform msl = null;
            // Picks the hit collider with the largest z; only that transform is checked for a
            // listener, so it returns null if that one has none.
            for (int i = 0; i < size; i++)
                if (msl == null || msl.transform.position.z < found[i].collider.transform.position.z)
                    msl = found[i].collider.transform;

            if (msl != null && msl.TryGetComponent(out MouseListener mouseListener))
                return mouseListener;
        }

        return null;
    }

    // Update is called once per frame
    void Update()
    {
        var eventSystem = EventSystem.current;

        // Without an EventSystem nothing is handled, including cursor updates.
        if (eventSystem != null && !eventSystem.IsPointerOverGameObject())
        {
            if (UniInput.IsActionDown())
            {
                FindListener()?.TriggerMouseDown(UniInput.CursorPosition);
            }
            else if (UniInput.IsActionUp())
            {
                FindListener()?.TriggerMouseUp(UniInput.CursorPosition);
            }
            else
            {
                timeLeft += Time.deltaTime;
                if (timeLeft > 0.05f)
                {
                    var targetListener = FindListener();

                    Common.Unity.Components.CursorKind targetCursor = Common.Unity.Components.CursorKind.Finger;

                    // A listener with CursorKind None falls back to Finger.
                    if (targetListener != null && targetListener.CursorKind != Common.Unity.Components.CursorKind.None)
                    {
                        targetCursor = targetListener.CursorKind;
                    }

                    CursorSystem.CursorKind = targetCursor;
                    timeLeft = 0f;
                }
            }
        }
    }
}
