/*
 * Moves this object by a fraction of the camera's movement each frame, measured from the previous
 * frame's camera position.
 */
using Common.Unity.Ext;
using UnityEngine;

namespace Common.GFX
{
    public class ParallaxEffect : MonoBehaviour
    {
        [SerializeField] private GameObject camera;
        [SerializeField] private float parallaxEffect;
        private Vector2 initialPos;
        private Vector2 prevCameraPos;
        
        public float Value
        {
            get => parallaxEffect;
            set
            {
                // The object is reset to where it started before the factor changes, so motion
                // under the new factor begins from the origin.
                transform.position = transform.position.WithXY(initialPos);
                parallaxEffect = value;
            }
        }

        private void Start()
        {
            initialPos = transform.position;
            prevCameraPos = camera.transform.position;
        }

        private void Update()
        {
            var delta = (Vector2)camera.transform.position - prevCameraPos;
            transform.position = transform.position
                .WithXY((Vector2)transform.position + delta * parallaxEffect);
            prevCameraPos = camera.transform.position;
        }
    }
}
