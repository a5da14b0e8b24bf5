// Stand-in for Cinemachine: the enabled virtual camera places the main camera at its position with its lens, each frame, as the camera's brain does.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float OrthographicSize;

        public static LensSettings Default => new LensSettings { OrthographicSize = 10f };
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = LensSettings.Default;

        protected virtual void LateUpdate()
        {
            var camera = Camera.main;
            if (camera == null || camera.gameObject == gameObject) return;
            camera.transform.position = transform.position;
            camera.orthographicSize = m_Lens.OrthographicSize;
        }
    }

    /// <summary>Keeps the virtual camera's view on whole pixels; nothing is drawn here, so it only marks the camera.</summary>
    public class CinemachinePixelPerfect : MonoBehaviour { }
}
