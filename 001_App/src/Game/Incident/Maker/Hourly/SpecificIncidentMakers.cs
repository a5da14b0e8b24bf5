/*
 * Three hourly incident makers decide whether to raise a radio conversation and, when they do,
 * build a GameRadioSignal and report its score through IncidentMakerResult. One checks station
 * objects for low stock of chosen resources and has the assistant character report how many
 * objects are short. The other two pick a random active, non-character visitor with a matching
 * trait, mark that visitor as used, and offer a money gift or a paid DNA deal. Each returns
 * NotMade whenever a precondition fails, so a caller can try another maker.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Common;
using Common.Ext;
using Common.UX;
using Common.Types;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using App.Game.Radio;
using App.Game.Act;

namespace App.Game.Incident.Maker.Hourly
{
    /// <summary>
    /// Marked Obsolete. Every hour it counts station objects running short of the configured cargo
    /// resources and, when stock is too thin to cover them, has the assistant announce the count.
    /// </summary>
    [Obsolete("Не использовать, вводит в заблуждение игрока.")]
    [CreateAssetMenu(fileName = "NotifyNotEnoughWorkersIncidentMaker", menuName = "Game/IncidentMaker/NotifyNotEnoughWorkersIncidentMaker")]
    public class NotifyNotEnoughWorkersIncidentMaker : AbstractIncidentMaker
    {
        /// <summary>
        /// Resources to watch. A null or empty array makes Make return NotMade immediately.
        /// </summary>
        [SerializeField] StoryResource[] cargoResources;

        override public GameIncidentShowTime[] ShowTimes { get; } = new[] { GameIncidentShowTime.EVERY_HOUR };

        /// <summary>
        /// Min and max are equal, and Make reports the same 0.01 when it fires.
        /// </summary>
        override public RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = 0.01f, max = 0.01f };

        override public IncidentMakerResult Make()
        {
            if (cargoResources == null || cargoResources.Length == 0)
            {
                return IncidentMakerResult.NotMade();
            }
            // The flag stored under this key acts as a cooldown. If it exists and was not updated
            // at least 48 * 60 = 2880 minutes ago, nothing is made.
            if (Deps.Universe.Get.HasValue("NotifyNotEnoughWorkersIncidentMaker") && !Deps.Universe.Get.IsValueUpdatedAtAfterMinutes("NotifyNotEnoughWorkersIncidentMaker", 48 * 60))
            {
                return IncidentMakerResult.NotMade();
            }
            // Attempts count object–resource pairs that are short, while objects count each object
            // once. For example, 4 objects each short of 3 resources give 12 attempts and 4
            // objects.
            var needCargoAttempts = 0;
            var needCargoObjects = 0;
            Dictionary<StoryResource, int> storageResourceValues = new Dictionary<StoryResource, int>();
            Dictionary<StoryResource, int> needResourceValues = new Dictionary<StoryResource, int>();
            Deps.SpaceStation.Get.AllObjects.ForEach((info) =>
            {
                bool hasNeed = false;
                foreach (var cargoResource in cargoResources)
                {
                    // Broken or disabled objects add nothing to either tally.
                    if (!info.IsBroken && !info.Disabled)
                    {
                        // Storage and producer objects add their current amount to the total
                        // stock. GetOrCreate puts the key in place so the += has an entry to add
                        // to.
                        if (info.IsStorageFor(cargoResource) || info.IsProducerFor(cargoResource))
                        {
                            storageResourceValues.GetOrCreate(cargoResource);
                            storageResourceValues[cargoResource] += info.Resources.Get(cargoResource).Value;
                        }
                        // A pair is short when its fill factor is below 0.25. The missing amount
                        // from GetNotEnoughValue adds to the total need.
                        if (
                            info.Resources.TryGet(cargoResource, out GameResource value) &&
                            info.Resources.GetValueFactor(value) < .25f
                        )
                        {
                            needResourceValues.GetOrCreate(cargoResource);
                            needResourceValues[cargoResource] += info.Resources.GetNotEnoughValue(value);
                            needCargoAttempts++;
                            hasNeed = true;
                        }
                    }
                }
                // Counted once per object however many resources it lacks. This is the number
                // shown in the message.
                if (hasNeed)
                {
                    needCargoObjects++;
                }
            });
            // Fewer than 10 short pairs across the station is treated as no problem. Reaching 10
            // also guarantees that needResourceValues is not empty for the check below.
            if (needCargoAttempts < 10)
            {
                return IncidentMakerResult.NotMade();
            }
            // Every resource in need must have stock below 30% of its need. For example, stock 20
            // against need 100 gives 0.2 and passes, while stock 40 gives 0.4 and stops the
            // incident.
            if (!needResourceValues.ToList().All((pair) =>
            {
                return ((float)storageResourceValues.GetOrCreate(pair.Key) / (float)pair.Value) < .3f;
            }))
            {
                return IncidentMakerResult.NotMade();
            }
            var signal = new GameRadioSignal
            {
                Priority = GameRadioSignalPriority.LOW,
                Visit = Deps.Universe.Get.GetCharacterVisit(StoryCharacter.ByName("Assistent")),
                SendMailRecord = false,
                Script = new GameRadioSignalScript
                {
                    Messages = new[] {
                        L18N.T_RandomOfSerial("gm.notify.not.enough.workers.talk")
                            + " "
                            + L18N.T("gm.notify.not.enough.workers.talk.what", RichTexts.Bolded(needCargoObjects))
                    },
                }
            };
            // If no radio service is available the signal is dropped, but Made is still returned.
            Deps.Radio.GetOrDefault?.SendSignal(signal);
            return IncidentMakerResult.Made(.01f);
        }
    }

    /// <summary>
    /// Every hour it picks a rich visitor who offers the player money for free. Accepting adds the
    /// money as income, and declining only plays a reply.
    /// </summary>
    [CreateAssetMenu(fileName = "RichCallIncidentMaker", menuName = "Game/IncidentMaker/RichCallIncidentMaker")]
    public class RichCallIncidentMaker : AbstractIncidentMaker
    {
        /// <summary>
        /// A visitor qualifies by having any one of these traits. A null or empty array means
        /// NotMade.
        /// </summary>
        [SerializeField] PersonaTrait[] richTraits;

        override public GameIncidentShowTime[] ShowTimes { get; } = new[] { GameIncidentShowTime.EVERY_HOUR };

        override public RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = .08f, max = .08f };

        override public IncidentMakerResult Make()
        {
            if (richTraits == null || richTraits.Length == 0)
            {
                return IncidentMakerResult.NotMade();
            }
            // The null-conditional chain yields null when the universe or its migration is absent,
            // and that becomes NotMade below. Visits already marked by this maker are skipped, so
            // each visitor calls at most once.
            GamePersonaVisit visit = Deps.Universe.GetOrDefault?.Migration?.Visits
                .Where(it => !it.IsOver)
                .Where(it => !it.IsCharacter)
                .Where(it => it.IsVisitor && it.Nature.HasOneOfTrait(richTraits))
                .Where(it => !IsMarkedAsUsed(it))
                .Randomized()
                .FirstOrDefault();
            if (visit == null)
            {
                return IncidentMakerResult.NotMade();
            }
            // Rolls one of five fixed amounts from 500 to 8000.
            int money = new GameDice<int>()
                .Facet(500, 1)
                .Facet(1000, 2)
                .Facet(2000, 3)
                .Facet(4000, 2)
                .Facet(8000, 1)
                .Roll();
            // Jitters the amount by ±15% and truncates to int. For example, a roll of 2000 ends
            // between 1700 and 2300.
            money = (int)(money * GameRandom.Default.Range(.85f, 1.15f));
            var signal = new GameRadioSignal
            {
                Priority = GameRadioSignalPriority.LOW,
                Visit = visit,
                SendMailRecord = false,
                Script = new GameRadioSignalScript
                {
                    Messages = new string[] {
                        L18N.T_RandomOfSerial("gm.visitor.talk.rich.hello", 1, RichTexts.Bolded(visit.FullName))
                            + " "
                            + L18N.T_RandomOfSerial("gm.visitor.talk.rich", 1, RichTexts.Links(GameResources.Of(StoryResource.Money, money))),
                    },
                    Options = new GameRadioSignalScriptOption[] {
                        new GameRadioSignalScriptOption {
                            // The same money value is shown in the message and granted here, so
                            // the offer and the payout match.
                            Text = L18N.T("gm.visitor.talk.rich.option.yes"),
                            Action = new GameAction {
                                Income = new GameActionIncome {
                                    Resources = GameResources.Of(StoryResource.Money, money),
                                },
                            },
                            Script = new GameRadioSignalScript{
                                Messages = new string[] {
                                    L18N.T_RandomOfSerial("gm.visitor.talk.rich.yes"),
                                },
                            },
                        },
                        new GameRadioSignalScriptOption {
                            Text = L18N.T("gm.visitor.talk.rich.option.no"),
                            Script = new GameRadioSignalScript{
                                Messages = new string[] {
                                    L18N.T_RandomOfSerial("gm.visitor.talk.rich.option.no"),
                                },
                            },
                        },
                    },
                },
            };
            // Marked before sending, so a later hourly run cannot pick this visitor even if the
            // radio is unavailable.
            MarkAsUsed(visit);
            Deps.Radio.GetOrDefault?.SendSignal(signal);
            return IncidentMakerResult.Made(.08f);
        }
    }

    /// <summary>
    /// Every hour it picks a visitor with the Scientist trait who offers DNA in exchange for money.
    /// The player pays the cost only by choosing yes.
    /// </summary>
    [CreateAssetMenu(fileName = "ScientistCallIncidentMaker", menuName = "Game/IncidentMaker/ScientistCallIncidentMaker")]
    public class ScientistCallIncidentMaker : AbstractIncidentMaker
    {
        override public RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = .02f, max = .02f };

        override public GameIncidentShowTime[] ShowTimes { get; } = new[] { GameIncidentShowTime.EVERY_HOUR };

        override public IncidentMakerResult Make()
        {
            // Looked up by name each run. If the lookup yields nothing, the maker does nothing.
            PersonaTrait trait = PersonaTrait.ByName("Scientist");
            if (!trait)
            {
                return IncidentMakerResult.NotMade();
            }
            // Same selection as the rich caller, filtered on the single Scientist trait and on
            // this maker's own used-mark.
            GamePersonaVisit visit = Deps.Universe.GetOrDefault?.Migration?.Visits
                .Where(it => !it.IsOver)
                .Where(it => !it.IsCharacter)
                .Where(it => it.IsVisitor && it.Nature.HasTrait(trait))
                .Where(it => !IsMarkedAsUsed(it))
                .Randomized()
                .FirstOrDefault();
            if (visit == null)
            {
                return IncidentMakerResult.NotMade();
            }
            // The DNA gift and the money price are rolled separately from their own five-value
            // tables, so a large gift can come with a small price.
            int dna = new GameDice<int>()
                .Facet(25, 1)
                .Facet(30, 2)
                .Facet(50, 3)
                .Facet(80, 2)
                .Facet(100, 1)
                .Roll();
            int money = new GameDice<int>()
                .Facet(1000, 1)
                .Facet(2000, 2)
                .Facet(4000, 3)
                .Facet(6000, 2)
                .Facet(12000, 1)
                .Roll();
            // Money is jittered ±10% and DNA ±15%, both truncated. For example, DNA 50 × 0.85 =
            // 42.5 becomes 42.
            money = (int)(money * GameRandom.Default.Range(.9f, 1.1f));
            dna = (int)(dna * GameRandom.Default.Range(.85f, 1.15f));
            var giftDNA = GameResources.Of(StoryResource.DNA, dna);
            var costMoney = GameResources.Of(StoryResource.Money, money);
            // The two messages greet the visitor and then state the gift and price. They reuse
            // giftDNA and costMoney, so the text matches what the option charges and grants.
            var signal = new GameRadioSignal
            {
                Priority = GameRadioSignalPriority.LOW,
                Visit = visit,
                SendMailRecord = false,
                Script = new GameRadioSignalScript
                {
                    Messages = new string[] {
                        L18N.T_RandomOfSerial("gm.visitor.talk.scientist.hello", 1, RichTexts.Bolded(visit.FullName))
                            + " "
                            + L18N.T_RandomOfSerial("gm.visitor.talk.scientist"),
                        L18N.T_RandomOfSerial("gm.visitor.talk.scientist.what", 1, RichTexts.Links(giftDNA), RichTexts.Links(costMoney)),
                    },
                    Options = new GameRadioSignalScriptOption[] {
                        new GameRadioSignalScriptOption {
                            // The yes option carries costMoney as its Cost and giftDNA as income.
                            // The no option has no action or follow-up script.
                            Text = L18N.T("gm.visitor.talk.scientist.option.yes"),
                            Cost = costMoney,
                            Action = new GameAction {
                                Income = new GameActionIncome {
                                    Resources = giftDNA,
                                },
                            },
                            Script = new GameRadioSignalScript{
                                Messages = new string[] {
                                    L18N.T_RandomOfSerial("gm.visitor.talk.scientist.yes"),
                                },
                            },
                        },
                        new GameRadioSignalScriptOption {
                            Text = L18N.T("gm.visitor.talk.scientist.option.no"),
                        },
                    },
                },
            };
            // Marking happens before sending, as in the rich caller, and the returned 0.02 matches
            // PossibleNegativeScore.
            MarkAsUsed(visit);
            Deps.Radio.GetOrDefault?.SendSignal(signal);
            return IncidentMakerResult.Made(.02f);
        }
    }
}
