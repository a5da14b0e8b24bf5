/*
 * Levels of how invalid a persona request is; None and VALID alias NONE.
 */
namespace App.BehaviourX
{
    public enum PersonaRequestInvalidLevel
    {
        NONE,
        LOW,
        MEDIUM,
        HIGH,
        None = NONE,
        VALID = NONE
    }
}
