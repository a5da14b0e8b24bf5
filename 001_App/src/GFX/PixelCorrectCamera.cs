/*
 * Sets the attached orthographic camera's size at start so that each world unit spans PPU screen
 * pixels vertically.
 */
using UnityEngine;

namespace GFX
{
    [RequireComponent(typeof(Camera))]
    public class PixelCorrectCamera : MonoBehaviour
    {
        [SerializeField] private int PPU;
        
        private Camera _camera;
        
        private void Awake()
        {
            _camera = GetComponent<Camera>();
        }

        private void Start()
        {
            FixCameraSize();
        }

        public void FixCameraSize()
        {
            // Orthographic size is half the visible height, so 1080 pixels with PPU 16 gives
            // 33.75.
            float desiredSize = Screen.height / (float)PPU / 2;
            _camera.orthographicSize = desiredSize;
        }
    }
}
