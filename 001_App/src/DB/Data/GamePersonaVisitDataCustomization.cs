using System;
using App.BehaviourX;

namespace App.DB.Data {

    /// <summary>
    /// Appearance of a story character's visit.
    /// </summary>
    [Serializable]
    public class GamePersonaVisitDataCustomization {
        public PersonaResultParams ResultParams;
    }
}
