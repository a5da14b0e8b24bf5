namespace App.BehaviourX
{
    public static class PersonaResults
    {
        /// <summary>
        /// The params to spawn the persona again with, or null for no persona (spawn with the
        /// spawner's own params).
        /// </summary>
        public static PersonaResultParams? ToParams(this PersonaResult result) => result?.Params;
    }
}
