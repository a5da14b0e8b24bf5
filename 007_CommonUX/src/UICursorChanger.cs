/*
 * Sets the shared cursor kind while the pointer or keyboard navigation is over this element, and
 * puts back the saved kind on exit or disable. Choosing NON leaves the cursor alone.
 */
using Common.Ext;
using Common.Input;
using Common.Unity.Components;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Common.UX {
  public class UICursorChanger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IMoveHandler {
    [SerializeField] private CursorKind cursorKind = CursorKind.CLICK;
    public CursorKind CursorKind { get => cursorKind; set => cursorKind = value; }
    
    private CursorKind oldCursor;
    private bool      isPointOver;

    public void OnPointerEnter(PointerEventData eventData) {
      if (cursorKind != CursorKind.NON) {
        // The previous kind is saved only on pointer enter, so exit and disable restore whatever
        // was current at the last enter.
        oldCursor                = CursorSystem.CursorKind;
        isPointOver              = true;
        CursorSystem.CursorKind = cursorKind;
        // Sets the cursor again after 0.05 seconds if the pointer is still here, so a change made
        // just after entry cannot stick.
        StartCoroutine(Utils.SetTimeout(() => {
          if (isPointOver) CursorSystem.CursorKind = cursorKind;
        }, .05f));
      }
    }

    public void OnPointerExit(PointerEventData eventData) {
      if (cursorKind != CursorKind.NON) {
        CursorSystem.CursorKind = oldCursor;
        isPointOver             = false;
      }
    }
    public void OnMove(AxisEventData eventData) {
      if (cursorKind != CursorKind.NON) {
        isPointOver             = true;
        CursorSystem.CursorKind = cursorKind;
      }
    }

    /// <summary>
    /// A disabled element gets no exit event, so its cursor is put back here.
    /// </summary>
    private void OnDisable() {
      if(isPointOver && cursorKind != CursorKind.NON) {
        CursorSystem.CursorKind = oldCursor;
        isPointOver             = false;
      }
    }
  }
}
