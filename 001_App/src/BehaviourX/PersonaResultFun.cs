/*
 * Fun grades for a persona result, from ANY (zero) up to VERY_HIGH.
 */
namespace App.BehaviourX
{
    public enum PersonaResultFun
    {
        ANY,
        LOW,
        MEDIUM,
        HIGH,
        VERY_HIGH,
    }
}
