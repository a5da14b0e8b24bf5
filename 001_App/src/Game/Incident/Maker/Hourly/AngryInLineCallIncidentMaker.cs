/*
 * Hourly incident that picks a waiting, non-character visitor not yet used by this maker and sends
 * it a low-priority radio call complaining about the line. The call offers two choices. Paying a
 * Money cost scaled by the days left raises the visit's Patience. Refusing lowers Patience and may
 * add a rating entry. The visit is marked as used before the signal is sent, so later Make calls
 * filter it out, and each made call reports -0.025.
 */
using System.Linq;
using App.BehaviourX;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using App.DataTypes.Story;
using App.Game.Radio;
using App.Game.Visit.Goal;
using UnityEngine;

namespace App.Game.Incident.Maker.Hourly
{
    [CreateAssetMenu(fileName = "AngryInLineCallIncidentMaker", menuName = "Game/IncidentMaker/AngryInLineCallIncidentMaker")]
    public class AngryInLineCallIncidentMaker : AbstractIncidentMaker
    {
        public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = -0.025F, max = -0.025F};
        public override int AmountPer100Days => 4;
        public override GameIncidentShowTime[] ShowTimes { get; } = {GameIncidentShowTime.EVERY_HOUR};

        public override IncidentMakerResult Make()
        {
            // If the universe or its Migration is missing, the null-conditional chain yields null
            // and Make returns NotMade. Otherwise the first visit left after Randomized() is
            // taken, or null when no visitor is currently waiting.
            var visit = Deps.Universe.GetOrDefault?.Migration?.Visits
                .Where(it => !it.IsCharacter)
                .Where(it => it.IsVisitor)
                .Where(it => !IsMarkedAsUsed(it))
                .Where(it => it.CurrentTarget?.Goal == Goals.WAIT)
                .Randomized()
                .FirstOrDefault();

            if (visit is null)
                return IncidentMakerResult.NotMade();

            // The cost is one multiplier from the list (75 appears most often) times DayLeft, or
            // times 0 when no universe is present. For example, 75 with 4 days left gives 300
            // Money, attached below as the pay option's Cost.
            var parsec =
                GameResources.Of(StoryResource.Money, Common.GameRandom.Default
                                         .OneOf(new[] { 50, 60, 60, 75, 75, 75, 90, 90, 100 }) *
                                     Deps.Universe.Apply(it => it.DayLeft, 0));

            // MarkAsUsed runs in Also before Let hands the signal to the radio, so the visit is
            // excluded from future picks even when no radio is available.
            new GameRadioSignal {
                Priority = GameRadioSignalPriority.LOW,
                Visit = visit,
                SendMailRecord = false,
                Script = new GameRadioSignalScript {
                    Messages = new[] {
                        "gm.visitor.talk.angry.in.line.hello".T_RandomOfSerial() + " " +
                        "gm.visitor.talk.angry.in.line".T_RandomOfSerial()
                    },
                    Options = new GameRadioSignalScriptOption[] {
                        new GameRadioSignalScriptOption {
                            Text = "gm.visitor.talk.option.angry.in.line.pay".T(),
                            Cost = parsec,
                            CustomAction = (context) => {
                                // Paying adds between 10 and 50 Patience to the visit through the
                                // context.
                                context.GiveResourcesForVisitor(
                                    GameResources.Of(StoryResource.Patience, Common.GameRandom.Default.Range(10, 50))
                                );
                            },
                            Script = new GameRadioSignalScript {
                                Messages = new[] {
                                    "gm.visitor.talk.angry.in.line.pay".T_RandomOfSerial(parsec.Links())
                                },
                                Options = new[] {
                                    GameRadioOptions.OkayAndDisconnect((context) => { })
                                }
                            }
                        },
                        new GameRadioSignalScriptOption {
                            Text = "gm.visitor.talk.option.angry.in.line.leave".T(),
                            CustomAction = (context) => {
                                // Refusing takes away between 10 and 50 Patience.
                                context.GiveResourcesForVisitor(
                                    GameResources.Of(StoryResource.Patience, Common.GameRandom.Default.Range(-50, -10))
                                );
                            },
                            Script = new GameRadioSignalScript {
                                Messages = new[] {
                                    "gm.visitor.talk.angry.in.line.leave".T_RandomOfSerial(parsec.Links())
                                },
                                Options = new[] {
                                    GameRadioOptions.OkayAndDisconnect((context) => {
                                        // When the player closes the follow-up, a coin flip
                                        // decides whether a rating entry with reason AngryInLine
                                        // is spawned for the same captured visit.
                                        if (Common.GameRandom.Default.IsTrue(0.5F))
                                            Deps.Universe.GetOrDefault?.Rating?.SpawnByReasonAndAdd(
                                                visit, "AngryInLine"
                                            );
                                    })
                                }
                            }
                        }
                    }
                }
            }.Also(it => MarkAsUsed(visit)).Let(it => Deps.Radio.GetOrDefault?.SendSignal(it));

            return IncidentMakerResult.Made(-0.025F);
        }
    }
}
