/*
 * Serializable filter of who may start an incident spawner: story characters, alien races and
 * income names.
 */
using System;
using App.DataTypes.Story;

namespace App.DataTypes.Incident {
    /// <summary>
    /// Incident spawners initiator spec 
    /// </summary>
    [Serializable]
    public class IncidentSpawnerInitiatorSpec {
        public StoryCharacter[] Character;
        public AlienRace[] Race;
        public string[] IncomeName;
    }
}
