/*
 * Picks a random visiting alien race and queues an incident that opens with a radio call from that
 * race offering five replies: one refusal and four gifts of money, DNA, software or reports. Each
 * gift option costs the player's whole current stock of that resource. Each also carries a context
 * with probability 0.7 and a greater-or-equal resource check, and leads to one shared reply script
 * that ends the call. Only the refusal reply calls Disconnect, which locks the race's tech, drops
 * its flights and non-character visits, and may queue a resource penalty built from the race's
 * traits.
 */
using System;
using System.Linq;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using App.BehaviourX;
using App.DataTypes;
using App.Game.Act;
using App.Game.Radio;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    /// <summary>
    /// Exists as a Unity asset created from the Create menu; the score range and rate below are
    /// code constants, not serialized fields.
    /// </summary>
    [CreateAssetMenu(fileName = "DisconnectOfRaceIncidentMaker", menuName = "Game/IncidentMaker/DisconnectOfRaceIncidentMaker")]
    public class DisconnectOfRaceIncidentMaker : AbstractIncidentMaker
    {
        /// <summary>
        /// Fixed at 0.15 on both ends, the same value Make reports when it queues the incident.
        /// </summary>
        public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = 0.15f, max = 0.15f };

        /// <summary>
        /// Rate of 4 per 100 days; the two economical makers that follow do not override this
        /// member.
        /// </summary>
        public override int AmountPer100Days => 4;

        public override IncidentMakerResult Make()
        {
            // Only races whose species is of guest type ALIEN qualify; taking the first of the
            // randomized sequence picks one of them at random, or null when there is none.
            var targetRace = Deps.Universe.GetOrDefault.VisitRaces.Where(it => it.Species.Data.IsGuestType(DataTypes.Story.StoryEvent.GuestType.ALIEN)).Randomized().FirstOrDefault();
            // With no qualifying race nothing is queued and the maker reports NotMade.
            if (targetRace == null) return IncidentMakerResult.NotMade();

            // Reply shared by all four gift options; its OkayAndDisconnect has no callback, so
            // choosing a gift ends the call without running Disconnect on the race.
            var noRadio = new GameRadioSignalScript
            {
                Messages = new[]
                {
                    L18N.T_RandomOfSerial("gm.incident.disconnect.of.race.call.yes.gift.ans"),
                },
                Options = new[]
                {
                    GameRadioOptions.OkayAndDisconnect(),
                }
            };

            // The incident starts with a radio call from the chosen race; each of the three
            // opening messages takes one random variant of its key and links the race.
            var incident = new GameIncident
            {
                BeginAction = new GameAction
                {
                    RadioSignal = new GameActionRadioSignal
                    {
                        Race = targetRace,
                        AutoAnswer = true,
                        IncomeName = L18N.T("gm.incident.disconnect.of.race.income.name"),
                        Messages = new[]
                        {
                            L18N.T_RandomOfSerial("gm.incident.disconnect.of.race.call.intro", 1, RichTexts.Link(targetRace)),
                            L18N.T_RandomOfSerial("gm.incident.disconnect.of.race.call.what", 1, RichTexts.Link(targetRace)),
                            L18N.T_RandomOfSerial("gm.incident.disconnect.of.race.call.why", 1, RichTexts.Link(targetRace)),
                        },
                        Options = new[]
                        {
                            new GameRadioSignalScriptOption
                            {
                                // Refusal option: its reply's only button runs the callback below,
                                // which is the one path in this file that reaches Disconnect.
                                Text = L18N.T("gm.incident.disconnect.of.race.no.gift.option"),
                                Script = new GameRadioSignalScript
                                {
                                    Messages = new[]
                                    {
                                        L18N.T_RandomOfSerial("gm.incident.disconnect.of.race.call.no.gift.ans"),
                                    },
                                    Options = new[]
                                    {
                                        GameRadioOptions.OkayAndDisconnect((context) =>
                                        {
                                            context.Disconnect();
                                            // The lambda captures targetRace, so the race cut off
                                            // is the one that called, whatever happens to the
                                            // visiting races before the player answers.
                                            Disconnect(targetRace);
                                        }),
                                    }
                                }
                            },
                            new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.incident.disconnect.of.race.money.gift.option"),
                                Cost = GameResources.Of(DataTypes.Story.StoryResource.Money, Deps.Protagonist.Get.Resources.Get(DataTypes.Story.StoryResource.Money).Value),
                                Context = new Game.Context.GameContext
                                {
                                    Random = new Game.Context.GameContextRandom {Probability = 0.7f},
                                    Resource = new Game.Context.GameContextResource { Type = DataTypes.Story.StoryResource.Money, Compare = Game.Context.GameContextCompareKind.GT_EQ, Value = 5000 },
                                },
                                Script = noRadio,
                            },
                            new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.incident.disconnect.of.race.dna.gift.option"),
                                Cost = GameResources.Of(DataTypes.Story.StoryResource.DNA, Deps.Protagonist.Get.Resources.Get(DataTypes.Story.StoryResource.DNA).Value),
                                Context = new Game.Context.GameContext
                                {
                                    Random = new Game.Context.GameContextRandom {Probability = 0.7f},
                                    Resource = new Game.Context.GameContextResource { Type = DataTypes.Story.StoryResource.DNA, Compare = Game.Context.GameContextCompareKind.GT_EQ, Value = 200 },
                                },
                                Script = noRadio,
                            },
                            new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.incident.disconnect.of.race.soft.gift.option"),
                                Cost = GameResources.Of(DataTypes.Story.StoryResource.Software, Deps.Protagonist.Get.Resources.Get(DataTypes.Story.StoryResource.Software).Value),
                                Context = new Game.Context.GameContext
                                {
                                    Random = new Game.Context.GameContextRandom {Probability = 0.7f},
                                    Resource = new Game.Context.GameContextResource { Type = DataTypes.Story.StoryResource.Software, Compare = Game.Context.GameContextCompareKind.GT_EQ, Value = 200 },
                                },
                                Script = noRadio,
                            },
                            new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.incident.disconnect.of.race.report.gift.option"),
                                Cost = GameResources.Of(DataTypes.Story.StoryResource.Report, Deps.Protagonist.Get.Resources.Get(DataTypes.Story.StoryResource.Report).Value),
                                Context = new Game.Context.GameContext
                                {
                                    Random = new Game.Context.GameContextRandom {Probability = 0.7f},
                                    Resource = new Game.Context.GameContextResource { Type = DataTypes.Story.StoryResource.Report, Compare = Game.Context.GameContextCompareKind.GT_EQ, Value = 200 },
                                },
                                Script = noRadio,
                            },
                        },
                    },
                }
            };

            // Queued before returning, so the incident counts as made whatever the player later
            // chooses.
            Deps.Storyteller.Get.NewIncident(incident);

            // 0.15 is reported now, independent of the reply, and matches PossibleNegativeScore.
            return IncidentMakerResult.Made(0.15f);
        }

        /// <summary>
        /// Cuts the race off in a fixed order: tech, scheduled daily flights, pending flights,
        /// current visits, then storyteller messages; it runs only from the refusal reply.
        /// </summary>
        private void Disconnect(AlienRace race)
        {
            // The tech is looked up by the race's name; if none matches, the null-conditional
            // skips locking.
            Deps.Tech.Get.FindTechBySpecName(race.Name)?.Lock();

            // Removes every daily flight spec whose UseRaces contains this race, compared with ==.
            Deps.Universe.Get.Migration.UnregisterDailyFlight(spec => spec.UseRaces.Any(alienRace => alienRace == race));

            // Pending flights carrying any persona of this race are rejected; flights with no
            // persona list, and personas with no race list, are skipped.
            foreach (var flight in Deps.Universe.Get.FlightBoard.NewFlights)
            {
                if (flight.Personas == null) continue;
                if (flight.Personas.Any((persona) => persona.Races != null && persona.Races.Contains(race)))
                {
                    flight.Reject();
                }
            }

            foreach (var visit in Deps.Universe.Get.Migration.Visits)
            {
                // Character visits stay even when they belong to this race; every other visit of
                // the race ends with reason KICK.
                if (visit.IsCharacter) continue;
                if (visit.Race != race) continue;
                visit.ToOver(GameVisitOverReason.KICK);
            }

            // Announces the cut-off; GetOrDefault with ?. skips the message when no storyteller is
            // available.
            Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident
            {
                ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                Title = L18N.T("gm.incident.disconnect.of.race.story.message", RichTexts.Link(race)),
            });

            // Sums, per resource, the values of every NEGATIVE_REVIEW_EFFECT across the race's
            // species traits; effects of other kinds add nothing.
            var negativeEffects = new GameResources();
            foreach (var personaTrait in race.Species.Nature.Traits)
            {
                foreach (var effect in personaTrait.Effects)
                {
                    if (effect.EffectKind == DataTypes.Trait.PersonaTraitEffectKind.NEGATIVE_REVIEW_EFFECT)
                    {
                        negativeEffects.Inc(effect.EffectResource, effect.EffectValue);
                    }
                }
            }

            // Scales the sums by one of 10, 15, 15 or 20, with 15 listed twice; for example one
            // effect of 2 on a resource with multiplier 15 becomes 30.
            negativeEffects.Mul(GameRandom.Default.OneOf(10, 15, 15, 20));

            // If no trait contributed, there is no penalty and no second message.
            if (negativeEffects.IsNotEmpty())
            {
                // The totals go to Earn inside BeginAction, so they are applied when the
                // storyteller runs this incident, not at this point.
                Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident
                {
                    ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                    Title = L18N.T("gm.incident.disconnect.of.race.story.message2", RichTexts.Links(negativeEffects), RichTexts.Link(race)),
                    BeginAction = new GameAction
                    {
                        CustomAction = () => Deps.Protagonist.Get.Earn(negativeEffects),
                    }
                });
            }
        }
    }
}
