/*
 * Sex options for a persona result; ANY is the zero default.
 */
namespace App.BehaviourX
{
    public enum PersonaResultSex
    {
        ANY,
        MALE,
        FEMALE,
        NEUTRAL,
    }
}
