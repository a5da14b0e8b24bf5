/*
 * Mouth animation states: none or talking.
 */
namespace App.GFX
{
    public enum MouthAnimationState
    {
        NONE,
        TALK
    }
}
