/*
 * Turns a visitor's low Mood into a hostile radio exchange before inspection. Make fires only when
 * the visit has a Mood resource below 0.48 of its value factor. It then passes a chance roll that
 * grows as mood falls. The check option usually lowers mood further and then inspects the visit.
 * Sometimes it ends the visit for lost patience instead. Apologising raises mood and just closes.
 * A successful Make marks the visit through the base class flag.
 */
using App.BehaviourX;
using App.Game.Radio;
using Common;
using Common.DI;
using Common.Types;
using UnityEngine;
using App.DataTypes.Story;

namespace App.Game.Incident.TryingInspection
{
    [CreateAssetMenu(
        fileName = "MadMoodTryingInspectionIncidentMaker",
        menuName = "Game/TryingInspectionIncidentMaker/MadMood")]
    public class MadMoodTryingInspectionIncidentMaker : AbstractTryingInspectionIncidentMaker
    {
        public override bool Make(GamePersonaVisit visit)
        {
            // Rolled on every call, before the mood checks, with a 20% chance of choosing the
            // branch that ends the visit rather than inspecting.
            var noneInvalidDocument = GameRandom.Default.IsTrue(0.2f);
            
            var mood = StoryResource.Mood;
            if (visit.Resources.TryGet(mood, out var resource))
            {
                // A factor of 0.48 or higher means mood is high enough that nothing happens.
                var factor = visit.Resources.GetValueFactor(resource);
                if (factor >= 0.48f)
                    return false;
                
                // Chance grows as mood drops: factor 0.2 gives 0.8 / 3.2 = 0.25, and factor 0
                // gives the maximum of 0.3125.
                var k = (1 - factor) / 3.2f;
                if (!GameRandom.Default.IsTrue(k))
                    return false;

                var question = new GameRadioSignal
                {
                    AutoFastAnswer = true,
                    Visit = visit,
                    SendMailRecord = false,
                    Script = new GameRadioSignalScript
                    {
                        Messages = 
                            new[]
                            {
                                L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.mad.phrase") + " " +
                                L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.mad.end.phrase")
                            },
                        Options = new[]
                        {
                            !noneInvalidDocument
                                ? new GameRadioSignalScriptOption
                                    {
                                        Icon = "papers-your-welcome",
                                        Text = L18N.T("gm.visitor.talk.inspection.on.mad.check"),
                                        CustomAction = context =>
                                        {
                                            // Checking costs the visitor between 30 and 60 Mood
                                            // before the follow-up message whose OK button
                                            // inspects the visit.
                                            var wasted = GameResources.Of(mood, GameRandom.Default.Range(-60, -30));
                                            context.GiveResourcesForVisitor(wasted);
                                        },
                                        Script = new GameRadioSignalScript
                                        {
                                            Messages = new[]
                                            {
                                                L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.mad.check.phrase")
                                            },
                                            Options = new[]
                                            {
                                                GameRadioOptions.OkayAndDisconnect(
                                                    context =>
                                                    {
                                                        context.Disconnect();
                                                        visit.Inspect();
                                                    })
                                            }
                                        }
                                    }
                                : new GameRadioSignalScriptOption
                                {
                                    Icon = "papers-your-welcome",
                                    Text = L18N.T("gm.visitor.talk.inspection.on.mad.check"),
                                    Script = new GameRadioSignalScript
                                    {
                                        Messages = new[]
                                        {
                                            L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.mad.check.exit.phrase")
                                        },
                                        Options = new[]
                                        {
                                            GameRadioOptions.OkayAndDisconnect(
                                                context =>
                                                {
                                                    // Here the visit is ended with PATIENCE_OVER and no
                                                    // inspection takes place.
                                                    visit.ToOver(GameVisitOverReason.PATIENCE_OVER);
                                                    context.Disconnect();
                                                })
                                        }
                                    }
                                },
                            new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.visitor.talk.inspection.on.mad.sorry"),
                                CustomAction = context =>
                                {
                                    // Apologising restores between 30 and 60 Mood; the follow-up
                                    // OK passes a null action, so it only closes.
                                    var wasted = GameResources.Of(mood, GameRandom.Default.Range(30, 60));
                                    context.GiveResourcesForVisitor(wasted);
                                },
                                Script = new GameRadioSignalScript
                                {
                                    Messages = new[]
                                    {
                                        L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.mad.sorry.phrase")
                                    },
                                    Options = new[]
                                    {
                                        GameRadioOptions.OkayAndDisconnect(null)
                                    }
                                }
                            },
                        }
                    }
                };

                Deps.Radio.GetOrDefault?.SendSignal(question);
                if (Dependency.TryGet(out GameRadioController radioController))
                    radioController.ExtractNextSignal();
                // Recorded only after the signal has been sent, so a visit with no Mood resource,
                // or one that fails a roll, stays unmarked.
                MarkAsUsed(visit);
                return true;
            }

            return false;
        }
    }
}
