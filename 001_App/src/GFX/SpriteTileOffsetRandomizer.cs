/*
 * Gives a sprite a random texture offset between -1 and 1 on each enabled axis, using the
 * OFFSET_ON shader keyword and the _OffsetUvX and _OffsetUvY properties. Start pushes the same
 * offsets into every listed dependency, so linked sprites line up with this one.
 */
using Common.Ext;
using Common.Unity;
using Common.Unity.Attributes;
using UnityEngine;

namespace App.GFX {
    [UseInjectionOnlyInEditor, RequireComponent(typeof(SpriteRenderer))]
    public class SpriteTileOffsetRandomizer : AbstractComponent {
        [SerializeField, Autowired] private SpriteRenderer spriteRenderer;
        [SerializeField] private bool horizontal = true;
        [SerializeField] private bool vertical = true;
        /// <summary>
        /// Each dependency's own Awake must already have made its material before this Start writes
        /// into it.
        /// </summary>
        [SerializeField] private SpriteTileOffsetRandomizer[] dependencies;

        private Material material;

        protected override void Awake() {
            base.Awake();
            // The private copy keeps the offset off every other renderer that shares the original
            // material.
            material = new Material(spriteRenderer.material);

            spriteRenderer.sharedMaterial = material;
            
            material.EnableKeyword("OFFSET_ON");
        }

        private void OnDestroy() {
            // The copy made in Awake belongs to this component, so it is destroyed here.
            Destroy(material);
        }

        private void Start() {
            material.EnableKeyword("OFFSET_ON");

            if (horizontal) {
                var u = Random.Range(-1f, 1f);

                material.SetFloat("_OffsetUvX", u);

                dependencies?.ForEach(randomizer => {
                    randomizer.material.EnableKeyword("OFFSET_ON");
                    
                    randomizer.material.SetFloat("_OffsetUvX", u);
                });
            }

            if (vertical) {
                var v = Random.Range(-1f, 1f);

                material.SetFloat("_OffsetUvY", v);

                dependencies?.ForEach(randomizer => {
                    randomizer.material.EnableKeyword("OFFSET_ON");
                    
                    randomizer.material.SetFloat("_OffsetUvY", v);
                });
            }
        }
    }
}
