/*
 * Integer layer values per persona part, spaced so that other parts can fit between them: HAIR
 * -2000, NECK -1000, BODY -200, HEAD 0, BROW 205, LIMB 290, NOSE 1400.
 */
namespace App.Systems
{
    public enum PersonaSpawnerSpriteLayer
    {
        HAIR = -200 * 10,
        NECK = -200 * 5,
        BODY_WITHOUT_NECK = -150 * 5,
        BODY = -2 * 100,
        HAIR_FRONT = -1 * 100,
        HEAD = 0,
        MOUTH = 2 * 100,
        BROW = 2 * 100 + 5,
        EAR = 2 * 100 + 10,
        LIMB = 10 * 29,
        ARM = 10 * 110,
        HAIR_FACIAL =  10 * 130,
        NOSE = 10 * 140,
        BODY_FRONTEND = 10 * 200
    }
}
