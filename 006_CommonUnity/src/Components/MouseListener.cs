/*
 * Relays mouse interaction on a GameObject with a 2D collider to UnityEvents configured in the
 * inspector. Enter and exit arrive through Unity's OnMouseEnter and OnMouseExit messages, but
 * press and release must be pushed in by calling TriggerMouseDown and TriggerMouseUp. Enabling or
 * disabling the component also switches all of the object's Collider2D components on or off, and
 * it carries a CursorKind setting.
 */
using Common.Ext;
using UnityEngine;
using UnityEngine.Events;

namespace Common.Unity.Components
{
  [RequireComponent(typeof(Collider2D))]
  public class MouseListener : MonoBehaviour
  {
    [SerializeField] private CursorKind cursorKind;
    [SerializeField] private UnityEvent onClick = new UnityEvent();
    [SerializeField] private UnityEvent onMouseDown = new UnityEvent();
    [SerializeField] private UnityEvent onMouseUp = new UnityEvent();
    [SerializeField] private UnityEvent onMouseEnter = new UnityEvent();
    [SerializeField] private UnityEvent onMouseExit = new UnityEvent();
    private CursorKind previousCursorKind = CursorKind.DEFAULT;

    public UnityEvent WhenClick { get { return onClick; } }
    public UnityEvent WhenMouseDown { get { return onMouseDown; } }
    public UnityEvent WhenMouseUp { get { return onMouseUp; } }
    public UnityEvent WhenMouseEnter { get { return onMouseEnter; } }
    public UnityEvent WhenMouseExit { get { return onMouseExit; } }
    public CursorKind CursorKind { get { return cursorKind; } set { cursorKind = value; } }

    public void TriggerMouseDown(Vector2 position)
    {
      // A press fires the click event first and then the mouse-down event, so no click is raised
      // on release.
      var click = onClick;
      if (click != null)
      {
        click.Invoke();
      }
      var mouseDown = onMouseDown;
      if (mouseDown != null)
      {
        mouseDown.Invoke();
      }
    }

    void OnMouseEnter()
    {
      var mouseEnter = onMouseEnter;
      if (mouseEnter != null)
      {
        mouseEnter.Invoke();
      }
    }

    void OnMouseExit()
    {
      var mouseExit = onMouseExit;
      if (mouseExit != null)
      {
        mouseExit.Invoke();
      }
    }

    public void TriggerMouseUp(Vector2 position)
    {
      var mouseUp = onMouseUp;
      if (mouseUp != null)
      {
        mouseUp.Invoke();
      }
    }

    void OnEnable()
    {
      // Switching the colliders off along with the component stops the object from receiving mouse
      // hits while it is disabled.
      GetComponents<Collider2D>().ForEach(collider2D1 =>  collider2D1.enabled = true );
    }

    void OnDisable()
    {
      GetComponents<Collider2D>().ForEach(collider2D1 =>  collider2D1.enabled = false );
    }
  }

  public enum CursorKind
  {
    /// <summary>
    /// Only five distinct values exist, and every other name is an alias of one of them.
    /// </summary>
    UNKNOWN, NONE, DEFAULT, HAND, BUSY,
    Default = DEFAULT, None = NONE, NON = NONE, Busy = BUSY,
    Finger = HAND, Hand = HAND, Pointer = HAND, CLICK = HAND, ACTION = HAND, Goto = HAND, HandToPoint = HAND
  }
}
