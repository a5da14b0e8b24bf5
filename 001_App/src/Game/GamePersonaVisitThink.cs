/*
 * Holds one thought for a persona visit: an optional icon and phrase, a fixed lifetime in seconds,
 * and two values callers can change later, the elapsed time and the Light flag.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using UnityEngine;

namespace App.Game
{
    public class GamePersonaVisitThink
    {
        public readonly Sprite Icon;
        public readonly string Text;
        public readonly int Lifetime;

        /// <summary>
        /// Starts at zero; only callers change it.
        /// </summary>
        public int PassedTime;
        public bool Light;

        public GamePersonaVisitThink(Sprite icon = null, string phrase = null, int timeInSeconds = 15)
        {
            this.Icon = icon;
            this.Text = phrase;
            this.Lifetime = timeInSeconds;
        }

        /// <summary>
        /// Icon-only form: Text stays null, and the lifetime defaults to 15 as in the other
        /// constructor.
        /// </summary>
        public GamePersonaVisitThink(Sprite icon, int lifetime = 15)
        {
            this.Icon = icon;
            this.Lifetime = lifetime;
        }
    }
}
