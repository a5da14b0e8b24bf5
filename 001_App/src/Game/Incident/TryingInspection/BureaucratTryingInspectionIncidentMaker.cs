/*
 * Creates a bureaucrat radio incident for an activated visit session whose resource effects
 * include a positive Document resource. A 25% roll can still skip it. The signal offers two
 * replies. Apologising just disconnects. Asking for a check rolls a Patience loss, applies a Mood
 * loss, ends the session and hands both losses to the visitor. It then continues with a follow-up
 * message whose OK button inspects the visit. Returning true tells the caller the incident was
 * issued.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Radio;
using Common.Types;
using UnityEngine;
using Common;
using Common.DI;

namespace App.Game.Incident.TryingInspection
{
    [CreateAssetMenu(
        fileName = "BureaucratTryingInspectionIncidentMaker", 
        menuName = "Game/TryingInspectionIncidentMaker/Bureaucrat")]
    public class BureaucratTryingInspectionIncidentMaker : AbstractTryingInspectionIncidentMaker
    {
        public override bool Make(GamePersonaVisit visit)
        {
            // Both checks use the null-conditional operator, so a missing session returns false
            // instead of throwing.
            if (visit.Session?.Activated != true)
                return false;
            if (visit.Session?.Object == null)
                return false;

            // Without a story resource named Document there is nothing to test, so no incident is
            // made.
            var documentResource = StoryResource.ByName("Document");
            if (documentResource == null)
                return false;

            // Only the session object's resource effects are consulted here, not the visit's own
            // resources.
            if (visit.Session.Object.GetSessionResourceEffects().TryGet(documentResource, out var resource)
                 && resource.Value > 0)
            {
                // Skips the incident one time in four even when all the conditions hold.
                if (GameRandom.Default.IsTrue(0.25f))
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
                            L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.bureaucrat.phrase") + " "
                            + L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.bureaucrat.end.phrase")
                        },
                        Options = new[]
                        {
                            new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.visitor.talk.inspection.on.bureaucrat.sorry"),
                                CustomAction = context =>
                                {
                                    context.Disconnect();
                                }
                            },
                            new GameRadioSignalScriptOption
                            {
                                Icon = "papers-your-welcome",
                                Text = L18N.T("gm.visitor.talk.inspection.on.bureaucrat.check"),
                                CustomAction = context =>
                                {
                                    // Patience penalty drawn from -20, -30 or -40 with weights 1,
                                    // 2 and 3, so -40 comes up half the time.
                                    var coefficient = new GameDice<int>()
                                        .Facet(-20, 1)
                                        .Facet(-30, 2)
                                        .Facet(-40, 3)
                                        .Roll();
                                    // The wasted bundle starts with Patience and also gets a
                                    // negative Mood change added before it is applied.
                                    var wasted = GameResources
                                        .Of("Patience", coefficient);
                                    wasted.Inc(StoryResource.ByName("Mood"), GameRandom.Default.Range(-75, -40));
                                    // The session is ended before the resources are given; the
                                    // follow-up script's OK button then inspects the visit.
                                    visit.EndSession(true, true);
                                    context.GiveResourcesForVisitor(wasted);
                                },
                                Script = new GameRadioSignalScript
                                {
                                    Messages = new[]
                                    {
                                        L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.bureaucrat.check.phrase")
                                    },
                                    Options = new[]
                                    {
                                        GameRadioOptions.OkayAndDisconnect(
                                            _ =>
                                            {
                                                visit.Inspect();
                                            })
                                    }
                                }
                            },
                        }
                    }
                };

                // Sends through the radio only if one is registered; then, if a
                // GameRadioController exists, it pulls the next signal.
                Deps.Radio.GetOrDefault?.SendSignal(question);
                if (Dependency.TryGet(out GameRadioController radioController))
                    radioController.ExtractNextSignal();
                return true;
            }

            return false;
        }

    }
}
