/*
 * Persona result states: new, accepted, rejected or destroyed.
 */
namespace App.BehaviourX
{
    public enum PersonaResultState
    {
        NEW,
        ACCEPTED,
        REJECTED,
        DESTROYED,
    }
}
