/*
 * Moves the camera in each LateUpdate a fraction of the way toward the target position plus
 * offset, scaling that fraction by the universe time scale when enabled.
 */
using App.Game;
using Common.DI;
using Common.Unity.Ext;
using UnityEngine;

namespace App.View
{
    [RequireComponent(typeof(Camera))]
    public class CameraFollowTo : MonoBehaviour
    {
        [SerializeField] Transform target;
        [SerializeField] float smoothSpeed = 3.5f;
        [SerializeField] Vector3 offset;

        [SerializeField] bool universeTimeScaled = true;

        public Transform Target
        {
            get => target;
            set => target = value;
        }

        public float SmoothSpeed
        {
            get => smoothSpeed;
            set => smoothSpeed = value;
        }

        public Vector3 Offset
        {
            get => offset;
            set => offset = value;
        }

        public bool UniverseTimeScaled
        {
            get => universeTimeScaled;
            set => universeTimeScaled = value;
        }

        void LateUpdate()
        {
            if (!target)
            {
                return;
            }

            // Falls back to 1 when no universe is available; a time scale of 0 freezes the camera.
            var universeTimeScaling =
                universeTimeScaled ? Deps.Universe.GetOrDefault?.TimeScale ?? 1f : 1f;
            var targetPos = target.position + offset;
            // Lerp clamps the factor to 0..1. With speed 3.5, a 0.02 s frame and a scale of 1, the
            // camera covers 7% of the remaining distance.
            var interpolatedCamPos = Vector3.Lerp(
                transform.position, targetPos, smoothSpeed * Time.deltaTime * universeTimeScaling);
            transform.MoveTo(interpolatedCamPos);
        }
    }
}
