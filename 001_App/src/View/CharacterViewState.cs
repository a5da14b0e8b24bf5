/*
 * Character view states: idle, step, interact, shooting, flying.
 */
namespace View
{
    public enum CharacterViewState
    {
        IDLE,
        STEP,
        INTERACT,
        SHOOTING,
        FLYING,
    }
}
