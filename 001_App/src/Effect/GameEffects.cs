/*
 * Spawns dust particle effects from prefabs. The effect is sized from a sprite's pixel rectangle
 * or from a given area, with the particle count scaled by that size. CreateEffectFor places the
 * instance under a parent at the sprite's half-width and negative half-height offset. BigDust
 * spawns the configured big dust prefab at a world position, using the current game time scale
 * when a GameUniverse is registered.
 */
using App.Effect;
using App.Game;
using Common.DI;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Effect {
    public static class GameEffects {
        public static GameObject CreateEffectFor(Transform parent, Sprite baseSprite, GameObject prototype, float sizeFactor = 0.6f, float countFactor = 1.5f, float timeScale = 1f) {
            var instance = Object.Instantiate(prototype, parent);

            var effectPosition = Vector3.zero;
            
            // calc sprite size in pixel
            var spriteSize = new Vector2(1, 1).RelativeToPixel();
            // Without a sprite, the size is 1×1 relative units in pixels and the effect stays at
            // the parent's origin. A 32×16 pixel sprite gives the offset (16, -8) in pixels before
            // conversion.
            if (baseSprite) {
                spriteSize = baseSprite.rect.size;
                effectPosition.x = spriteSize.x / 2f;
                effectPosition.y = -(spriteSize.y / 2f);
            }

            instance.transform.localPosition = effectPosition.PixelToRelative();

            if (instance.TryGetComponent<DustParticles>(out var dustParticles)) {
                dustParticles.Size = spriteSize.PixelToRelative() * sizeFactor;
                // Count is area times countFactor, truncated, with a minimum of 1. For example, a
                // 2×1 relative sprite at sizeFactor 0.6 gives Size 1.2×0.6, and 0.72 × 1.5 = 1.08
                // truncates to 1.
                dustParticles.Count = Mathf.Max((int)(dustParticles.Size.x * dustParticles.Size.y * countFactor), 1);
                dustParticles.TimeScale = timeScale;
                dustParticles.Refresh();
            }

            return instance;
        }
        
        public static DustParticles BigDust(Vector3 position, Vector2 size, float sizeFactor = 0.6f, float countFactor = 1.5f) {
            var prototype = Deps.ViewConfiguration.Get.DustBigEffect;
            var timeScale = 1f;
            
            // timeScale stays at 1 when no GameUniverse is registered.
            Dependency.OnExists<GameUniverse>((instance) => { timeScale = instance.TimeScale; });
            
            var instance = Object.Instantiate(prototype, position, Quaternion.identity);
            
            size = size.RelativeToPixel();
            
            // Uses the same sizing rule as CreateEffectFor, but works from the size argument
            // instead of a sprite.
            if (instance.TryGetComponent<DustParticles>(out var dustParticles)) {
                dustParticles.Size = size.PixelToRelative() * sizeFactor;
                dustParticles.Count = Mathf.Max((int)(dustParticles.Size.x * dustParticles.Size.y * countFactor), 1);
                dustParticles.TimeScale = timeScale;
                dustParticles.Refresh();

                return dustParticles;
            }
            
            // A prefab without DustParticles is destroyed and null is returned, so callers must
            // check the result. CreateEffectFor, by contrast, returns its instance either way.
            Object.Destroy(instance);

            return null;
        }
    }
}
