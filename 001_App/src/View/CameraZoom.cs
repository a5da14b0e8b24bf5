/*
 * Zooms an orthographic 2D camera between discrete levels chosen by screen height. Screen.height /
 * 360 picks a row of scale factors. ZoomTo uses one factor to set the orthographic size, the
 * camera Z, the scale of dependency transforms and UniInput.CameraScaleFactor, either animated or
 * at once. ZoomIn and ZoomOut step the index, and LateUpdate maps the scroll wheel and the "zoom"
 * binding onto them.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using Common.Input;
using Common.Unity.Ext;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace App.View{
public class CameraZoom : MonoBehaviour{
    
    private const int BASE_RESOLUTION_HEIGHT = 360;
    
    [SerializeField] private Camera camera = null;
    [SerializeField] private PixelPerfectCamera pixelPerfectCamera = null;
    [SerializeField] private CinemachineVirtualCamera cinemachineVirtualCamera = null;
    [SerializeField] private float zCameraFactor = 1.0f;
    
    [SerializeField] private Transform[] dependencies = null;
    
    /// <summary>
    /// Starts at 1, which is the 1.0 factor in every row; OnDisable returns to it.
    /// </summary>
    private int zoomIndex = 1;
    private Vector3[] dependencyScales = null;
    /// <summary>
    /// Keyed by Screen.height / 360 with integer division: 720 gives 2, and 1080 gives 3 (factors
    /// 0.5, 1, 1.5, 3). Rows cover keys 0 to 6.
    /// </summary>
    private readonly IDictionary<int, float[]> scaleFactors = null;
    private Tweener zoomTweener = null;
    /// <summary>
    /// Direction of the last ZoomIn or ZoomOut request; together with zoomTweener, it lets a
    /// running tween be reversed but not repeated in the same direction.
    /// </summary>
    private bool zoomTweenerOut = false;
    private bool _lockedInput = false;
    /// <summary>
    /// The Z used for factors up to 1; -1 when no camera is assigned.
    /// </summary>
    private float initialCameraZ = 0.0f;

    public int ZoomIndex => zoomIndex;

    public float CurrentScaleFactor => this.scaleFactors[Screen.height / BASE_RESOLUTION_HEIGHT][this.zoomIndex];

    public CameraZoom()
    {
        this.scaleFactors = new Dictionary<int, float[]>
        {
            // By resolution
            {0, new[] { 0.5f, 1f }},
            {1, new[] { 0.5f, 1f }},
            {2, new[] { 0.5f, 1f, 2f }},
            {3, new[] { 0.5f, 1f, 1.5f, 3f }},
            {4, new[] { 0.5f, 1f, 2f }},
            {5, new[] { 0.5f, 1f, 2.5f, 5f }},
            {6, new[] { 0.5f, 1f, 2f }}
        };
    }

    private void Awake()
    {
        if (camera)
        {
            initialCameraZ = camera.transform.position.z;
        }
        else
        {
            initialCameraZ = -1.0f;
        }
    }

    private void Update()
    {
    }

    private void OnDisable()
    {
        if (Application.isPlaying)
        {
            // Snaps back to index 1 without animation when the component is disabled in play mode.
            ZoomTo(1, null, false);
        }
    }

    private void Start()
    {
        // Captures the authored scales once; ZoomTo multiplies these, so repeated zooms never
        // compound.
        dependencyScales = new  Vector3[dependencies.Length];
        for (int i = 0; i < dependencies.Length; i++)
        {
            dependencyScales[i] = dependencies[i].localScale;
        }
    }

    public bool ZoomTo(int zIndex, Action onDone = null, bool animated = true)
    {
        int resolutionHeightScale = Screen.height / BASE_RESOLUTION_HEIGHT;
        float[] zoomScales = scaleFactors[resolutionHeightScale];

        // Large indices clamp to the last level (ZoomOutMax relies on this with 100); negative
        // indices fall through and return false.
        if (zIndex >= zoomScales.Length)
        {
            zIndex = zoomScales.Length - 1;
        }

        if (zIndex >= 0 && zIndex < zoomScales.Length)
        {
            UniInput.CameraScaleFactor = zoomScales[zIndex];

            zoomIndex = zIndex;

            for (int i = 0; i < dependencies.Length; i++)
            {
                if (dependencies[i] != null && dependencies[i].gameObject.activeInHierarchy)
                {
                    // Null or inactive dependencies keep their current scale on this call.
                    dependencies[i].localScale = dependencyScales[i] * zoomScales[zIndex];
                }
            }

            // Orthographic size is half the view height in world units, and 180 is half of the
            // 360-pixel base height. With assetsPPU 16 and factor 2, the size is 180 / 16 * 2 =
            // 22.5.
            float pixelPerfectOrthographicSize = (180.0f / this.pixelPerfectCamera.assetsPPU) * this.scaleFactors[resolutionHeightScale][zoomIndex];

            // An instant zoom kills the running tween with completion, so it ends first; an
            // animated zoom just replaces it.
            zoomTweener?.Kill(!animated);

            if (camera != null && camera.gameObject.activeInHierarchy)
            {
                camera.transform.SnapToPixel();
            }

            // Factors up to 1 keep the initial Z; above 1, Z moves by (factor - 1) *
            // zCameraFactor. For example, factor 3 with zCameraFactor 2 gives initialCameraZ + 4.
            float nextZ = initialCameraZ + (Mathf.Max(zoomScales[zIndex], 1.0f) - 1.0f) * this.zCameraFactor;

            if (animated)
            {
                // Z is tweened only when zCameraFactor differs from 1.
                if (Math.Abs(zCameraFactor - 1.0f) > 0.01f)
                {
                    if (camera.gameObject.activeInHierarchy)
                    {
                        camera.transform.DOMoveZ(nextZ, 0.35f);
                    }
                    if (cinemachineVirtualCamera)
                    {
                        cinemachineVirtualCamera.transform.DOMoveZ(nextZ, 0.35f);
                    }
                }

                // Cinemachine's pixel-perfect extension is off during the size tween and is
                // switched back on in OnComplete.
                if (cinemachineVirtualCamera && cinemachineVirtualCamera.TryGetComponent(out CinemachinePixelPerfect cinemachinePixelPerfect))
                {
                    cinemachinePixelPerfect.enabled = false;
                }

                // Tweens from the current size to the target over 0.35 s, writing to the virtual
                // camera's lens when one exists and otherwise to the camera.
                zoomTweener = DOTween.To((value) =>
                        {
                            if (cinemachineVirtualCamera)
                            {
                                LensSettings finalLens = this.cinemachineVirtualCamera.m_Lens;
                                finalLens.OrthographicSize = value;
                                cinemachineVirtualCamera.m_Lens = finalLens;
                            }
                            else
                            {
                                this.camera.orthographicSize = value;
                            }
                        }, (cinemachineVirtualCamera ? cinemachineVirtualCamera.m_Lens.OrthographicSize : this.camera.orthographicSize), pixelPerfectOrthographicSize, 0.35f)
                        .SetEase(Ease.Linear)
                        .OnComplete(() =>
                        {
                            if (cinemachineVirtualCamera 
                                && cinemachineVirtualCamera.TryGetComponent(out CinemachinePixelPerfect cinemachinePixelPerfect))
                            {
                                cinemachinePixelPerfect.enabled = true;
                            }

                            onDone?.Invoke();

                            zoomTweener = null;
                        });
            }
            else
            {
                // With a virtual camera, the size goes only to its lens, and the real camera just
                // gets the new Z.
                if (camera.gameObject.activeInHierarchy)
                {
                    camera.transform.position = camera.transform.position.WithZ(nextZ);
                    if (!cinemachineVirtualCamera)
                    {
                        camera.orthographicSize = pixelPerfectOrthographicSize;
                    }
                }

                if (cinemachineVirtualCamera && cinemachineVirtualCamera.gameObject.activeInHierarchy)
                {
                    cinemachineVirtualCamera.transform.position = cinemachineVirtualCamera.transform.position.WithZ(nextZ);
                    LensSettings finalLens = this.cinemachineVirtualCamera.m_Lens;
                    finalLens.OrthographicSize = pixelPerfectOrthographicSize;
                    cinemachineVirtualCamera.m_Lens = finalLens;
                }

                onDone?.Invoke();
            }

            return true;
        }

        return false;
    }

    public bool ZoomOut()
    {
        // Refused only while a tween started by another ZoomOut is running; the direction flag is
        // set even when ZoomTo fails.
        if ((this.zoomTweener == null) || (this.zoomTweenerOut == false))
        {
            bool result = ZoomTo(this.zoomIndex + 1);

            this.zoomTweenerOut = true;

            return result;
        }

        return false;
    }

    public bool ZoomIn()
    {
        if ((this.zoomTweener == null) || (this.zoomTweenerOut == true))
        {
            bool result = ZoomTo(this.zoomIndex - 1);

            this.zoomTweenerOut = false;

            return result;
        }

        return false;
    }

    public void ZoomOutMax()
    {
        if ((this.zoomTweener == null) || (this.zoomTweenerOut == false))
        {
            // ZoomTo clamps 100 to the largest factor for the current resolution.
            this.ZoomTo(100);
        }
    }

    private void LateUpdate()
    {
        if (!_lockedInput && !App.Game.GameController.IsLockedHotKeys)
        {
            // A wheel step must exceed 0.65 in either direction; scrolling up zooms in.
            if (Input.mouseScrollDelta.y > 0.65f)
            {
                ZoomIn();
            }
            if (Input.mouseScrollDelta.y < -0.65f)
            {
                ZoomOut();
            }

            // The binding zooms in one step. When ZoomIn is refused, for example at index 0 where
            // ZoomTo(-1) returns false, it jumps to the widest level, so repeated presses cycle
            // through the levels.
            if (UniInput.IsBindingDown("zoom"))
            {
                if (!ZoomIn())
                {
                    this.ZoomOutMax();
                }
            }
        }
    }

    public void LockInput()
    {
        _lockedInput = true;
    }

    public void UnlockInput()
    {
        _lockedInput = false;
    }
}
}
