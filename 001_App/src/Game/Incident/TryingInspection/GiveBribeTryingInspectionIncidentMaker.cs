/*
 * Makes a visitor offer a bribe over the radio to avoid inspection. Make requires the visit to
 * hold one of the configured resources and the visit not to have been deferred earlier. A chance
 * roll is then scaled by the document invalidity and violator status. MakeBribe picks one resource
 * from the inspect reward and scales it by a random multiplier. Accepting marks the visit
 * inspected, tops up its required resources and spawns a rating. It may pay the bribe and may
 * schedule a delayed penalty. Refusing inspects the visit, or sometimes ends it for invalid
 * documents. Deferring sets a flag that blocks this maker for the rest of the visit.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Command;
using App.Game.Radio;
using App.Game.World;
using App.Game.World.Component;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;
using Object = UnityEngine.Object;

namespace App.Game.Incident.TryingInspection
{
    [CreateAssetMenu(fileName = "GiveBribeTryingInspectionIncidentMaker", menuName = "Game/TryingInspectionIncidentMaker/GiveBribe")]
    public class GiveBribeTryingInspectionIncidentMaker : AbstractTryingInspectionIncidentMaker
    {
        /// <summary>
        /// At least one of these must be present in the visit's resources for a bribe to be
        /// attempted; an empty array means Make always returns false.
        /// </summary>
        [SerializeField]
        private StoryResource[] mustHasOneOfResources;

        /// <summary>
        /// Money gets weight 3 and every other reward resource weight 1, so money is the likeliest
        /// bribe when present. An empty reward yields an empty bundle.
        /// </summary>
        private GameResources MakeBribe(GamePersonaVisit visit)
        {
            var resources = visit.GetInspectReward();
            var generator = new GameDice<GameResource>();
            
            if (resources.TryGet(StoryResource.Money, out var money))
                generator.Facet(money, 3);
            foreach (var resource in resources)
                if (resource.Type != StoryResource.Money)
                    generator.Facet(resource, 1);

            if (generator.IsEmpty())
                return new GameResources();
            
            // Multiplier weights 5, 5, 15, 40, 25 and 10 add up to 100, so 1.25 is the most
            // frequent value.
            var k = new GameDice<float>()
                .Facet(0.5f, 5)
                .Facet(0.75f, 5)
                .Facet(1f, 15)
                .Facet(1.25f, 40)
                .Facet(1.5f, 25)
                .Facet(2f, 10)
                .Roll();

            var bribe = new GameResources { AutoFix = false };
            var original = generator.Roll();
            // The rolled value is scaled and truncated, with a floor of 1: for example 200 money
            // times 1.25 gives 250, and 1 item times 0.5 gives 1.
            bribe.GetOrCreate(original).Set(Mathf.Max(1, (int)(original.Value * k)));
            return bribe;
        }

        public override bool Make(GamePersonaVisit visit)
        {
            var ok = false;
            // Stops at the first matching resource; the order of the array does not affect the
            // result.
            for (int i = 0; i < mustHasOneOfResources.Length; i++)
            {
                if (visit.Resources.Has(mustHasOneOfResources[i]))
                {
                    ok = true;
                    break;
                }   
            }

            if (!ok)
                return false;
             
            var invalidLevel = visit.InvalidLevel;
            // This flag is set by the "later" option and uses the short class name as its key, not
            // the full-name key of the base class helpers.
            if ((bool) visit.GetData(nameof(GiveBribeTryingInspectionIncidentMaker), false))
                return false;
            
            // With a 7.5% chance, the refusal option ends the visit for invalid documents instead
            // of inspecting it.
            var noneInvalidDocument = GameRandom.Default.IsTrue(.075f);

            // Chance is 0.1, rising to 0.15 for any invalid level; a violator adds 0.2, so an
            // invalid violator triggers with 0.35.
            var k = 0.1f;
            if (invalidLevel != PersonaRequestInvalidLevel.NONE)
                k = 0.15f;

            if (visit.IsViolator)
                k += 0.2f;
            
            if (!GameRandom.Default.IsTrue(k))
                return false;
            
            var bribe = MakeBribe(visit);
            var text = L18N.T_RandomOfSerial("gm.visitor.talk.inspection.bribe.phrase", 1, RichTexts.Links(bribe));

            // DNA, Software and Report bribes replace the generic phrase, checked in that order,
            // so only the first match is used.
            if (bribe.Has(StoryResource.DNA))
                text = L18N.T_RandomOfSerial("gm.visitor.talk.inspection.bribe.dna.phrase", 1, RichTexts.Links(bribe));
            else if (bribe.Has(StoryResource.Software))
                text = L18N.T_RandomOfSerial("gm.visitor.talk.inspection.bribe.software.phrase", 1, RichTexts.Links(bribe));
            else if (bribe.Has(StoryResource.Report))
                text = L18N.T_RandomOfSerial("gm.visitor.talk.inspection.bribe.report.phrase", 1, RichTexts.Links(bribe));

            // With a 20% chance the visitor asks for a review instead, and the phrase then drops
            // the bribe links.
            var reviewBribe = GameRandom.Default.IsTrue(0.2f);
            if (reviewBribe)
                text = L18N.T_RandomOfSerial("gm.visitor.talk.inspection.bribe.review.phrase");
            
            var messages = new[]
            {
                L18N.T_RandomOfSerial("gm.visitor.talk.inspection.phrase") + " " +
                L18N.T_RandomOfSerial("gm.visitor.talk.inspection.end.phrase"),
                text
            };

            var question = new GameRadioSignal
            {
                AutoFastAnswer = true,
                Visit = visit,
                SendMailRecord = false,
                Script = new GameRadioSignalScript
                {
                    Messages = messages,
                    Options = new[]
                    {
                        new GameRadioSignalScriptOption
                        {
                            Icon = "like-classic",
                            Text = L18N.T("gm.visitor.talk.inspection.bribe.yes"),
                            CustomAction = (context) =>
                            {
                                // Accepting sets each Required resource of the visit to its
                                // maximum, so the visit carries full required resources.
                                visit.Inspected = true;
                                Utils.ForEach(visit.Resources, resource =>
                                {
                                    if (resource.Type.Required)
                                        resource.Set(visit.Resources.GetMax(resource.Type));
                                });
                                context.Disconnect();

                                // A "Bribe" rating is spawned first; a "ReviewBribe" one is tried
                                // only when that returned null.
                                var rating = Deps.Universe.GetOrDefault?.Rating?.SpawnByReasonAndAdd(visit, "Bribe");
                                if (reviewBribe)
                                {
                                    if (rating == null)
                                         Deps.Universe.GetOrDefault?.Rating?.SpawnByReasonAndAdd(visit, "ReviewBribe");
                                }
                                else
                                {
                                    // Only a non-review bribe pays the protagonist and shows a
                                    // flashing focus message listing the bribe.
                                    Deps.Protagonist.GetOrDefault?.Earn(bribe);
                                    GameWorld.Get().CreateEntity(new IGameWorldComponent[]
                                    {
                                        new GameFocusMessage
                                        {
                                            Text = L18N.T("gm.visitor.talk.inspection.bribe.yes") + "  " +
                                                   RichTexts.Links(bribe, "  ", true),
                                            Flashing = true
                                        }
                                    });
                                }
                                 
                                // One time in five, an inspector penalty follows after a delay of
                                // 10, 15 or 5 units.
                                if (GameRandom.Default.IsTrue(0.2f))
                                {
                                    Deps.Universe.GetOrDefault?.After(
                                        GameRandom.Default.OneOf(10, 15, 5), 
                                        () =>
                                        {
                                            var penaltyBribe = new GameResources(bribe);
                                            // The penalty defaults to a copy of the bribe. If it
                                            // has no money, or this was a review bribe, it becomes
                                            // the reward's money value, or 400 when the reward has
                                            // no money.
                                            if (!penaltyBribe.Has(StoryResource.Money) | reviewBribe)
                                            {
                                                var gondolaBribe = visit.GetInspectReward();
                                                penaltyBribe = GameResources.Of(StoryResource.Money,
                                                    gondolaBribe.Has(StoryResource.Money)
                                                        ? gondolaBribe.Get(StoryResource.Money).Value
                                                        : 400);
                                            }

                                            GameCommands.InspectorBribePenalty(penaltyBribe)
                                                .Invoke();
                                        });    
                                }
                            }
                        },
                        !noneInvalidDocument
                            ? new GameRadioSignalScriptOption
                            {
                                Icon = "papers-your-welcome",
                                Text        = L18N.T("gm.visitor.talk.inspection.bribe.no"),
                                CustomAction = context =>
                                {
                                    context.Disconnect();
                                    visit.Inspect();
                                }
                            }
                            : new GameRadioSignalScriptOption
                            {
                                Icon = "papers-your-welcome",
                                Text        = L18N.T("gm.visitor.talk.inspection.bribe.no"),
                                Script = new GameRadioSignalScript
                                {
                                    Messages = new[]
                                    {
                                        L18N.T_RandomOfSerial("gm.visitor.talk.inspection.bribe.no.phrase")
                                    },
                                    Options = new[]
                                    {
                                        GameRadioOptions.OkayAndDisconnect(
                                            context =>
                                            {
                                                visit.ToOver(GameVisitOverReason.INVALID_DOCUMENTS);
                                                context.Disconnect();
                                            })
                                    }
                                }
                            },
                        new GameRadioSignalScriptOption
                        {
                            Text = L18N.T("gm.visitor.talk.inspection.bribe.later"),
                            CustomAction = context =>
                            {
                                // Makes later Make calls for this visit return false at the flag
                                // check.
                                visit.SetData(nameof(GiveBribeTryingInspectionIncidentMaker), true);
                                context.Disconnect();
                            }
                        }
                    }
                }
            };

            // Queues the signal if a radio exists and, when a GameRadioController is registered,
            // pulls the next signal from it.
            Deps.Radio.GetOrDefault?.SendSignal(question);
            if (Dependency.TryGet(out GameRadioController radioController))
                radioController.ExtractNextSignal();
            return true;
        }
    }
}
