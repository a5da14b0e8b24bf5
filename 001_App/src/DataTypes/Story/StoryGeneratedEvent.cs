/*
 * Unity asset with settings for a generated event: a pool of persona traits with a count, races to
 * include and exclude, and a duration. All values are exposed read-only, and the count and
 * duration both default to 1.
 */
using App.DataTypes.Trait;
using UnityEngine;

namespace App.DataTypes.Story {
    [CreateAssetMenu(fileName = "Event", menuName = "Story/Generated Event", order = 11)]
    public class StoryGeneratedEvent : ScriptableObject {
        [SerializeField] private PersonaTrait[] personaTraits;
        [SerializeField] private int personaTraitsCount = 1;
        [SerializeField] private AlienRace[] includeRaces;
        [SerializeField] private AlienRace[] excludeRaces;
        [SerializeField] private int duration = 1;
        
        public PersonaTrait[] PersonaTraits => personaTraits;

        public int PersonaTraitsCount => personaTraitsCount;
        
        public AlienRace[] IncludeRaces => includeRaces;

        public AlienRace[] ExcludeRaces => excludeRaces;
        
        public int Duration => duration;
    }
}
