/*
 * Holds only for a visiting persona passed as source; any other source is false. The visitor's
 * race name must be in Race, and it must have at least one of the traits in Trait.
 */
using System;
using System.Linq;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using Common.DI;

namespace App.Game.Context {
    [Serializable]
    public class GameContextPerson : IGameContextCondition {
        public System.Collections.Generic.List<string> Race;
        public System.Collections.Generic.List<string> Trait;

        public bool IsTrue(object source = null) {
            if (source is GamePersonaVisit visit) {
                // The race name comparison is ordinal and case-sensitive.
                if (Race != null && !Race.Any(it => String.Equals(it, visit.Race.Name))) {
                    return false;
                }

                // Trait names are resolved to PersonaTrait objects through the story universe, and
                // a null is used when that universe is absent.
                if (Trait != null && !Trait
                        .Select(nm => Deps.StoryUniverse.Apply(
                            new DependencyExistsApplyHandle<PersonaTrait, StoryUniverse>(it => it.GetTrait(nm)), null))
                        .Any(it => visit.Nature.HasTrait(it))) {
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
