/*
 * Keeps this object at a fixed offset from a camera, measured once at Start, and can snap it to
 * pixels.
 */
using Common.Unity.Ext;
using UnityEngine;

namespace View {
    public class LinkedToCamera : MonoBehaviour {
        [SerializeField] private Camera camera;
        [SerializeField] private bool snapToPixel = false;
        private Vector3 offset;

        void Start() {
            if (this.camera) {
                this.offset = this.transform.position - this.camera.transform.position;
            }
        }

        /// <summary>
        /// LateUpdate runs after all Update calls, so the camera's move for this frame is already
        /// applied.
        /// </summary>
        void LateUpdate() {
            var _position = this.camera.transform.position;
            this.transform.position = _position + this.offset;
            if (this.snapToPixel) {
                this.transform.SnapToPixel();
            }
        }
    }
}
