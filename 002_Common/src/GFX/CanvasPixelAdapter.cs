/*
 * Fits the Canvas's scaler to a PixelPerfectCamera so that UI and world pixels share one scale. On
 * Start it takes the camera from the inspector or, if that is unset, from Inject. It then copies
 * the camera's assets PPU and reference resolution into the CanvasScaler and makes it scale with
 * screen size. If no camera is found, the scaler is left as it is.
 */
using Common.DI;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.UI;

namespace Common.GFX
{
    [DisallowMultipleComponent, RequireComponent(typeof(CanvasScaler), typeof(Canvas))]
    public class CanvasPixelAdapter : MonoBehaviour
    {
        [SerializeField]
        private bool pixelPerfect;

        [SerializeField]
        private PixelPerfectCamera pixelPerfectCamera;

        private Canvas canvas;
        private CanvasScaler canvasScaler;

        private void Awake()
        {
            canvas = GetComponent<Canvas>();
            canvasScaler = GetComponent<CanvasScaler>();
        }

        private void Start()
        {
            if (pixelPerfectCamera == null)
            {
                new Inject<PixelPerfectCamera>().Try(out pixelPerfectCamera);
            }
            if (pixelPerfectCamera != null)
            {
                canvasScaler.referencePixelsPerUnit = pixelPerfectCamera.assetsPPU;
                canvasScaler.referenceResolution = new Vector2(pixelPerfectCamera.refResolutionX, pixelPerfectCamera.refResolutionY);
                canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // Expand keeps the whole reference resolution inside the canvas at any aspect
                // ratio.
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            }

            // Turned off whether or not a camera was found.
            canvas.pixelPerfect = false;
        }
    }
}
