/*
 * Scrolls a sprite's texture every frame by advancing the _OffsetUvX and _OffsetUvY floats on a
 * per-instance copy of its material, with the OFFSET_ON keyword enabled. The rate on each axis is
 * the configured value scaled by the game universe's time scale, unless ignoreUniverseSpeed is
 * set, and each offset wraps back to 0 once its magnitude passes 1. The material is copied in
 * Awake from the SpriteRenderer or, failing that, the Image, and destroyed in OnDestroy.
 */
using System;
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace App.GFX
{
    [UseInjectionOnlyInEditor]
    public class SpriteTiledAnimation : AbstractComponent
    {
        [SerializeField]
        private int randomSeed = 100;

        [SerializeField]
        private float horizontalDuration;

        [SerializeField]
        private bool horizontalRandomizeInitial = false;
        
        [SerializeField]
        private float verticalDuration;

        [SerializeField]
        private bool verticalRandomizeInitial = false;

        [SerializeField]
        private bool ignoreUniverseSpeed;

        [SerializeField] [Autowired(AutowiredType.SelfChildren)]
        private SpriteRenderer spriteRenderer;
        
        [SerializeField] [Autowired(AutowiredType.SelfChildren)]
        private Image image;

        private int universeTimeIndex = -1;
        private float universeTimeScale = 1.0f;
        private Vector2 _currentScroll;
        private Material _material;
        private Unity.Mathematics.Random _random;

        protected override void Awake()
        {
            base.Awake();
            // The seed mixes the current UTC second with randomSeed; for example, second 7 and
            // seed 100 give 7100, so instances started in different seconds get different starting
            // offsets.
            _random = new Unity.Mathematics.Random((uint) (DateTime.UtcNow.Second * 1000 + randomSeed));
            if (spriteRenderer)
            {
                // A private copy lets this component change offsets without affecting other
                // renderers that share the material.
                _material = new Material(spriteRenderer.material);
                spriteRenderer.sharedMaterial = _material;
            } else if (image)
            {
                _material = new Material(image.material);
                image.material = _material;
            }
            if (_material != null)
            {
                _material.EnableKeyword("OFFSET_ON");
            }
        }
        
        void OnDestroy()
        {
            Destroy(_material);
        }

        private void Start()
        {
            if (!_material) return;
            if (horizontalRandomizeInitial)
            {
                _material.SetFloat("_OffsetUvX", _random.NextFloat(-1, 1));
            }
            if (verticalRandomizeInitial)
            {
                _material.SetFloat("_OffsetUvY", _random.NextFloat(-1, 1));
            }
        }

        private void Update()
        {
            if (!_material) return; 
            // The scale is read again only when the universe's time-scale index changes. When the
            // universe is ignored or none is registered, the last cached value, 1 at first, is
            // used.
            if (!ignoreUniverseSpeed && Dependency.TryGet(out Game.GameUniverse universe) && universeTimeIndex != universe.TimeScaleIndex)
            {
                universeTimeIndex = universe.TimeScaleIndex;
                universeTimeScale = universe.TimeScale;
            }
            var ox = _material.GetFloat("_OffsetUvX");
            var oy = _material.GetFloat("_OffsetUvY");
            var hDuration = horizontalDuration * universeTimeScale;
            // A larger horizontalDuration scrolls faster: with 5, scale 1 and a 0.02 s frame, the
            // offset grows by 0.001 a frame and wraps after about 1000 frames. Values at or below
            // 0.001, negatives included, stop scrolling on that axis.
            if (hDuration > 0.001f)
            {
                var nx = ox + hDuration * Time.deltaTime / 100;
                if (Mathf.Abs(nx) > 1)
                {
                    nx = 0;
                }
                _material.SetFloat("_OffsetUvX", nx);
            }
            var vDuration = verticalDuration * universeTimeScale;
            if (vDuration > 0.001f)
            {
                var ny = oy + vDuration * Time.deltaTime / 100;
                if (Mathf.Abs(ny) > 1)
                {
                    ny = 0;
                }
                _material.SetFloat("_OffsetUvY", ny);
            }
        }
    }
}
