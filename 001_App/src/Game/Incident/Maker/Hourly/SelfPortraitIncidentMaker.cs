/*
 * Runs hourly to have one current visitor offer the player a portrait object over the radio. Make
 * throttles itself through a universe value keyed by its own name. It then picks a random
 * unfinished, unused visit that satisfies the configured visit context, rolls a price multiplier
 * and two alternative prices, and sends a low-priority radio signal. The signal's nested options
 * let the player buy at full price, pay reports for a discounted offer, or refuse. The visit is
 * marked as used before the signal goes out, and the returned score scales with the rolled price
 * multiplier.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Act;
using App.Game.Radio;
using App.Game.Support;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker.Hourly
{
    [CreateAssetMenu(fileName = "SelfPortraitIncidentMaker", menuName = "Game/IncidentMaker/SelfPortraitIncidentMaker")]
    public class SelfPortraitIncidentMaker : AbstractIncidentMaker
    {
        /// <summary>
        /// This filter is applied to each candidate visit and is dereferenced without a null check,
        /// so it must be assigned in the asset.
        /// </summary>
        [SerializeField]
        private Game.Context.Visit.GameVisitContext? visitContext;

        /// <summary>
        /// These are the station object types the visitor may offer; one is picked at random for
        /// each incident.
        /// </summary>
        [SerializeField]
        private StoryStationObject[] portraitObjects = default!;

        public override RangeFloatValue PossibleNegativeScore { get; } = new()
        {
            min = 0.03f,
            max = 0.08f
        };

        public override GameIncidentShowTime[] ShowTimes { get; } = {
            GameIncidentShowTime.EVERY_HOUR,
        };

        public override IncidentMakerResult Make()
        {
            // If the value was ever set and IsValueUpdatedAtAfterMinutes returns false when given
            // 24 * 60 * 2 / 3 = 960 minutes (sixteen hours), no incident is made.
            if (Deps.Universe.Get.HasValue("SelfPortraitIncidentMaker")
                && !Deps.Universe.Get.IsValueUpdatedAtAfterMinutes("SelfPortraitIncidentMaker", 24 * 60 * 2 / 3)
            )
            {
                return IncidentMakerResult.NotMade();
            }

            // An assigned but empty list stops here, since there would be nothing to offer.
            if (portraitObjects != null && portraitObjects.Length == 0)
            {
                return IncidentMakerResult.NotMade();
            }

            // Randomized followed by FirstOrDefault takes one random matching visit; if there is
            // no universe, no migration or no match, the result is null and the method declines.
            var visit = Deps.Universe.GetOrDefault
                ?.Migration
                ?.Visits
                .Where(it => !it.IsOver)
                .Where(it => !IsMarkedAsUsed(it))
                .Where(it => visitContext!.IsTrue(it))
                .Randomized()
                .FirstOrDefault();

            if (visit == null)
            {
                return IncidentMakerResult.NotMade();
            }

            var obj = GameRandom.Default.OneOfEnumerable(portraitObjects);

            // This is kept as a dice rather than rolled at once because it is rolled twice: once
            // for the portrait price and again, independently, to scale the report alternative.
            // Its values run from 0.5 to 1.7 around 1.0.
            var randomPayPriceMulDice = new GameDice<float>()
                .Facet(0.5f, 1)
                .Facet(0.6f, 3)
                .Facet(0.7f, 5)
                .Facet(0.9f, 8)
                .Facet(1.0f, 10)
                .Facet(1.1f, 8)
                .Facet(1.3f, 5)
                .Facet(1.5f, 3)
                .Facet(1.7f, 1)
                ;

            var payMulPrice = randomPayPriceMulDice.Roll();

            var cost = GameCosts.Of(obj);

            // The result of Mul is not kept, so it acts on cost itself, and the displayed price,
            // the full-price options and the discounted base all include the multiplier; an object
            // costing 100 money with a roll of 1.3 ends at 130.
            cost.Mul(payMulPrice);

            var otherWayPriceMul = new GameDice<float>()
                .Facet(0.5f, 1)
                .Facet(0.6f, 2)
                .Facet(0.7f, 3)
                .Facet(0.8f, 4)
                .Facet(0.9f, 5)
                .Roll();

            // Muled's result is kept as a separate discounted set: continuing the example, 130
            // money at 0.7 gives 91, and the message shows the discount as (1 - 0.7) * 100 = 30
            // percent.
            var otherWayManyCosts = cost.Muled(otherWayPriceMul);

            // The report alternative starts at 10 Report plus one per 35 money in the price: 700
            // money adds 20 for a total of 30, and a second roll of 1.1 then makes it 33.
            var otherWayRealCost = new GameResources();

            otherWayRealCost.Inc(StoryResource.Report, 10);

            if (cost.Has(StoryResource.Money))
            {
                otherWayRealCost.Inc(StoryResource.Report, cost.Get(StoryResource.Money).Value / 35);
            }

            otherWayRealCost.Mul(randomPayPriceMulDice.Roll());


            // This ending is shared by every purchase branch: after the okay-and-disconnect
            // option, there is a 0.4 chance of adding a review with a value of 5 and a random
            // positive text for the visit.
            var script = new GameRadioSignalScript
            {
                Messages = new[]
                {
                    L18N.T_RandomOfSerial("gm.visitor.talk.self.portrait.buy", 1),
                },
                Options = new[]
                {
                    GameRadioOptions.OkayAndDisconnect(context =>
                    {
                        if (GameRandom.Default.IsTrue(0.4f))
                        {
                            Deps.Universe.GetOrDefault?.Rating.AddReview(visit, 5,
                                L18N.T_RandomOfSerial("gm.visitor.talk.self.portrait.positive.review", 1));
                        }
                    })
                }
            };

            // The dialog tree works like this: the greeting offers buying at cost or refusing.
            // Refusing leads to three choices: pay otherWayRealCost to hear the discounted offer
            // at otherWayManyCosts, buy the object at cost through a second option, or decline for
            // good.
            var signal = new GameRadioSignal
            {
                Priority = GameRadioSignalPriority.LOW,
                Visit = visit,
                SendMailRecord = false,
                Script = new GameRadioSignalScript
                {
                    Messages = new[]
                    {
                        L18N.T_RandomOfSerial("gm.visitor.talk.self.portrait.hello", 1,
                            RichTexts.Bolded(visit.FullName),
                            RichTexts.Link(obj),
                            RichTexts.Links(cost)),
                        L18N.T_RandomOfSerial("gm.visitor.talk.self.portrait.ask", 1,
                            visit.FullName,
                            RichTexts.Link(obj),
                            RichTexts.Links(cost)) + " " +
                        L18N.T_RandomOfSerial("gm.visitor.talk.self.portrait.ask.what", 1,
                            RichTexts.Link(obj),
                            RichTexts.Links(cost))
                    },
                    Options = new[]
                    {
                        new GameRadioSignalScriptOption
                        {
                            // Each buy option carries the same station object action, which places
                            // one object of the chosen type with a notification and then continues
                            // into the shared closing script.
                            Text = "gm.visitor.talk.self.portrait.option.buy".T(),
                            Cost = cost,
                            Action = new GameAction
                            {
                                StationObject = new GameActionStationObject
                                {
                                    Count = 1,
                                    Notification = true,
                                    Type = obj.Name!
                                }
                            },
                            Script = script
                        },
                        new GameRadioSignalScriptOption
                        {
                            Text = "gm.visitor.talk.self.portrait.option.no".T(),
                            Script = new GameRadioSignalScript
                            {
                                Messages = new[]
                                {
                                    L18N.T_RandomOfSerial("gm.visitor.talk.self.portrait.no", 1)
                                },
                                Options = new[]
                                {
                                    new GameRadioSignalScriptOption
                                    {
                                        // Paying this cost only reveals the discounted offer
                                        // below; the object is granted only if that offer is then
                                        // bought.
                                        Cost = otherWayRealCost,
                                        Text = "gm.visitor.talk.self.portrait.option.other.way".T(),
                                        Script = new GameRadioSignalScript
                                        {
                                            Messages = new[]
                                            {
                                                L18N.T_RandomOfSerial("gm.visitor.talk.self.portrait.other.way", 1,
                                                    RichTexts.Links(otherWayManyCosts),
                                                    RichTexts.Links(cost),
                                                    RichTexts.Bolded(Mathf.RoundToInt((1f - otherWayPriceMul) * 100))),
                                            },
                                            Options = new[]
                                            {
                                                new GameRadioSignalScriptOption
                                                {
                                                    // The discounted purchase uses otherWayManyCosts, so
                                                    // the player can get the portrait for 50 to 90
                                                    // percent of the rolled price after already paying
                                                    // the report cost.
                                                    Text = "gm.visitor.talk.self.portrait.option.buy".T(),
                                                    Cost = otherWayManyCosts,
                                                    Action = new GameAction
                                                    {
                                                        StationObject = new GameActionStationObject
                                                        {
                                                            Count = 1,
                                                            Notification = true,
                                                            Type = obj.Name
                                                        }
                                                    },
                                                    Script = script
                                                },
                                                new GameRadioSignalScriptOption
                                                {
                                                    Text = "gm.visitor.talk.self.portrait.option.no".T(),
                                                    Script = new GameRadioSignalScript
                                                    {
                                                        Messages = new[]
                                                        {
                                                            L18N.T_RandomOfSerial(
                                                                "gm.visitor.talk.self.portrait.no.no",
                                                                1)
                                                        },

                                                        Options = new[]
                                                        {
                                                            GameRadioOptions.OkayAndDisconnect()
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    },
                                    new GameRadioSignalScriptOption
                                    {
                                        Cost = cost,
                                        Text = "gm.visitor.talk.self.portrait.option.buy.other.way".T(),
                                        Action = new GameAction
                                        {
                                            StationObject = new GameActionStationObject
                                            {
                                                Count = 1,
                                                Notification = true,
                                                Type = obj.Name
                                            }
                                        },
                                        Script = script
                                    },

                                    new GameRadioSignalScriptOption
                                    {
                                        Text = "gm.visitor.talk.self.portrait.option.no".T(),
                                        Script = new GameRadioSignalScript
                                        {
                                            Messages = new[]
                                            {
                                                L18N.T_RandomOfSerial("gm.visitor.talk.self.portrait.no.no",
                                                    1)
                                            },

                                            Options = new[]
                                            {
                                                GameRadioOptions.OkayAndDisconnect()
                                            }
                                        }
                                    },
                                }
                            }
                        },
                    }
                }
            };

            // Marking the visit before sending keeps it out of the candidate filter on later
            // hours, even if the player never answers.
            MarkAsUsed(visit);

            Deps.Radio.GetOrDefault?.SendSignal(signal);

            // The score is 0.05 times the price multiplier, so a roll of 1.0 gives 0.05, and the
            // extremes 0.5 and 1.7 give 0.025 and 0.085.
            return IncidentMakerResult.Made(0.05f * payMulPrice);
        }
    }
}
