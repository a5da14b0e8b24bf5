using UnityEngine;

namespace App.DataTypes.Story.StationObject
{
    /// <summary>
    /// A ScriptableObject that keeps its asset name, so code running off the main thread (target
    /// search, background systems) can read it without touching the engine.
    /// </summary>
    public abstract class EnhancedScriptableObject : ScriptableObject
    {
        private string cachedName;

        /// <summary>
        /// The asset name, read on first use and cached from then on.
        /// </summary>
        public string Name => cachedName ??= name;
    }
}
