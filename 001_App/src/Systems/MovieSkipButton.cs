/*
 * Handles pointer events on the movie's skip button. Hovering sets the controller's CursorBusy so
 * input does not advance steps, leaving clears it, and a click ends the movie as skipped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace App.Systems {

    public class MovieSkipButton : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler {
        [SerializeField]
        private MovieController controller;

        public void OnPointerEnter(PointerEventData eventData) {
            controller.CursorBusy = true;
        }

        public void OnPointerClick(PointerEventData eventData) {
            controller.Finish(true);
        }

        public void OnPointerExit(PointerEventData eventData) {
            controller.CursorBusy = false;
        }
    }
}
