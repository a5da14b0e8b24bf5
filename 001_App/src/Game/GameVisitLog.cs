/*
 * Keeps a short history of persona results per alien race, each race in its own FixedSizedQueue.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using Common;

namespace App.Game
{
    public class GameVisitLog
    {
        private readonly IDictionary<AlienRace, FixedSizedQueue<PersonaResult>> log = 
            new Dictionary<AlienRace, FixedSizedQueue<PersonaResult>>();

        public void Log(AlienRace race, PersonaResult result)
        {
            if (!log.TryGetValue(race, out FixedSizedQueue<PersonaResult> queue))
            {
                // The capacity comes from the race's species similarity settings when the first
                // result for that race is logged; later changes to that setting do not resize an
                // existing queue.
                queue = new FixedSizedQueue<PersonaResult>(race.Species.Appearance.Similarity.DiversityQueueSize);
                log[race] = queue;
            }

            queue.Enqueue(result);
        }

        /// <summary>
        /// Returns a copy of the race's queue, or an empty array when nothing was logged for that
        /// race.
        /// </summary>
        public PersonaResult[] GetLog(AlienRace race)
        {
            if (log.TryGetValue(race, out FixedSizedQueue<PersonaResult> queue))
            {
                return queue.ToArray();
            }

            return new PersonaResult[0];
        }
    }
}
