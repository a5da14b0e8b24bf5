/*
 * Exposes pointer click, down, up, enter and exit as serialized UnityEvents, which can be wired in
 * the inspector or from code. The When properties return those same event instances. Each handler
 * passes the EventSystem's PointerEventData on unchanged. Unity sends these events only when a
 * raycast hits this object, so the object needs a raycast target such as an Image.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Common.UX {
  public class UIMouseListener : MonoBehaviour,
    IPointerClickHandler,
    IPointerDownHandler,
    IPointerUpHandler,
    IPointerEnterHandler,
    IPointerExitHandler {

    [SerializeField] UnityEvent<PointerEventData> onClick     = new UnityEvent<PointerEventData>();
    [SerializeField] UnityEvent<PointerEventData> onMouseDown = new UnityEvent<PointerEventData>();
    [SerializeField] UnityEvent<PointerEventData> onMouseUp   = new UnityEvent<PointerEventData>();
    [SerializeField] UnityEvent<PointerEventData> onMouseEnter = new UnityEvent<PointerEventData>();
    [SerializeField] UnityEvent<PointerEventData> onMouseExit  = new UnityEvent<PointerEventData>();

    public UnityEvent<PointerEventData> WhenClick     => onClick;
    public UnityEvent<PointerEventData> WhenMouseDown => onMouseDown;
    public UnityEvent<PointerEventData> WhenMouseUp   => onMouseUp;
    public UnityEvent<PointerEventData> WhenMouseEnter => onMouseEnter;
    public UnityEvent<PointerEventData> WhenMouseExit => onMouseExit;

    /// <summary>
    /// Unity calls this only when press and release land on the same object.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
      onClick?.Invoke(eventData);
    }

    public void OnPointerDown(PointerEventData eventData) {
      onMouseDown?.Invoke(eventData);
    }

    public void OnPointerUp(PointerEventData eventData) {
      onMouseUp?.Invoke(eventData);
    }

    public void OnPointerEnter(PointerEventData eventData) {
      onMouseEnter?.Invoke(eventData);
    }

    public void OnPointerExit(PointerEventData eventData) {
      onMouseExit?.Invoke(eventData);
    }
  }
}
