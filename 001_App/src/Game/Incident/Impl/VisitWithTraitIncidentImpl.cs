/*
 * Gives listed traits to randomly chosen visitors. Prepare picks up to "Amount" eligible visits
 * that have none of the "Traits" yet, and stores their uids as a comma-separated "_Visits" string
 * along with display strings of their names, existing traits and races. Begin reads "_Visits"
 * back, resolves each uid, and adds every listed trait to each visit found, so Prepare must run
 * before Begin for anything to happen. The title lists the resolved trait titles, or a localized
 * unknown-person label when no story universe exists.
 */
using System;
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using UnityEngine;
using Utils = Common.Ext.Utils;

namespace App.Game.Incident.Impl {
    [GameIncidentInfo("VisitWithTraits", "Traits", "Amount")]
    public class VisitWithTraitIncidentImpl : AbstractIncidentImpl {

        public VisitWithTraitIncidentImpl(GameIncident incident) : base(incident) { }

        public override string GetTitleInfoText() {

            string GetResolvedValue(StoryUniverse universe) {
            
                // Trait names that GetTrait cannot resolve are dropped by the truthiness filter
                // before their titles are joined.
                var traits = GetStrings("Traits").Select(universe.GetTrait).Where(it => it).Select(it => it.Title);
            
                return string.Join(", ", traits);
            }

            return Deps.StoryUniverse.Apply(instance => GetResolvedValue(instance), L18N.T("gm.unknown.person.label"));
        }

        public override void Prepare() {
            base.Prepare();

            // Defaults to 1 when "Amount" is missing or not an int.
            var amount = GetInt("Amount", 1);
            
            Deps.StoryUniverse.OnExists(instance => {
                
                var traits = GetStrings("Traits").Select(instance.GetTrait).ToArray();
                
                // With no listed traits, Prepare stores nothing, so Begin later finds no "_Visits"
                // and changes nothing.
                if(traits.Length == 0) return;

                // Eligible visits are ongoing, not free, visitors without a work contract and not
                // characters, and they must lack every listed trait. The randomized order is then
                // cut to the first Amount entries, so fewer are taken when fewer qualify.
                var visits = Deps.Universe.Get.Migration.Visits
                    .Where(visit => !visit.IsOver && !visit.IsFree)
                    .Where(visit => visit.IsVisitor && visit.WorkContract == null && visit.IsCharacter == false)
                    .Where(visit => traits.All(it => !visit.Nature.HasTrait(it))).Randomized().Take(amount).ToArray();

                incident.Arguments["_Visits"] = visits.Select(it => it.Uid).JoinToString(",");
                incident.Arguments["_FullName"] =
                    string.Join(", ", visits.Select(visit => visit.FullName));
                // These are the traits the chosen visits already have, collected before the new
                // traits are added, with duplicates removed.
                incident.Arguments["_Traits"] = string.Join(", ",
                    visits.SelectMany(visit => visit.Nature.Traits)
                        .Distinct()
                        .Select(trait => trait.Title));
                incident.Arguments["_Race"] = string.Join(", ",
                    visits
                        .Select(visit => visit.Race)
                        .Distinct()
                        .Select(race => race.Title));
            });
        }

        public override void Begin(GameIncidentAnswer gameIncidentAnswer) {
            base.Begin(gameIncidentAnswer);

            if(incident.Arguments.TryGetValue("_Visits", out var objToVisits)) {
                if(objToVisits is string visitsStr) {
                    var traits = GetStrings("Traits").Select(Deps.StoryUniverse.Get.GetTrait).ToArray();
                    // Uids whose visits no longer exist, or that cannot be looked up because no
                    // universe is available, resolve to null and are skipped.
                    foreach(var visit in visitsStr.Split(",")
                        .Select(uid => Deps.Universe.Apply(it =>
                            it.Migration.TryGetVisitByUid(uid, out var foundVisit) ? foundVisit : null,
                            default(GamePersonaVisit)))
                        .Where(it => it != null)) {
                        traits.ForEach(trait => {
                            // Every trait from the list is added, including any that was still
                            // unresolved here.
                            visit.Nature.AddTrait(trait, visit);
                        });
                    }
                }
            }
        }
    }
}
