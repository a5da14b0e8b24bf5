/*
 * Reacts when a visitor's active session is at an object whose type name contains "toilet", in any
 * letter case. In 75% of such cases it sends a radio signal that lets the player either apologize
 * or check on the visitor. Checking costs the visitor Patience and Mood, ends the session, and
 * leads to a follow-up message whose okay option calls visit.Inspect. Make returns true only when
 * the signal has been sent.
 */
using System;
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Radio;
using Common;
using Common.DI;
using Common.Types;
using UnityEngine;


namespace App.Game.Incident.TryingInspection
{
    [CreateAssetMenu(fileName = "ToiletTryingInspectionIncidentMaker",
        menuName = "Game/TryingInspectionIncidentMaker/Toilet")]
    public class ToiletTryingInspectionIncidentMaker : AbstractTryingInspectionIncidentMaker
    {
        public override bool Make(GamePersonaVisit visit)
        {
            // The "!= true" form rejects both a null Session and an inactive one.
            if (visit.Session?.Activated != true)
            {
                return false;
            }

            // Session is known to be non-null here because of the check above.
            if (visit.Session?.Object == null)
            {
                return false;
            }

            if (visit.Session.Object.Type.Name.Contains("toilet", StringComparison.OrdinalIgnoreCase))
            {
                // This returns without a signal in 25% of cases, so the call goes out 75% of the
                // time.
                if (GameRandom.Default.IsTrue(0.25f))
                {
                    return false;
                }

                var radioSignal = new GameRadioSignal
                {
                    AutoFastAnswer = true,
                    Visit = visit,
                    SendMailRecord = false,
                    Script = new GameRadioSignalScript
                    {
                        Messages = new[]
                        {
                            L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.toilet.phrase") + " " +
                            L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.toilet.end.phrase")
                        },
                        Options = new[]
                        {
                            new GameRadioSignalScriptOption
                            {
                                // Apologizing only disconnects and leaves the visit untouched.
                                Text = L18N.T("gm.visitor.talk.inspection.on.toilet.sorry"),
                                CustomAction = context =>
                                {
                                    context.Disconnect();
                                },
                            },
                            new GameRadioSignalScriptOption
                            {
                                Icon = "papers-your-welcome",
                                Text = L18N.T("gm.visitor.talk.inspection.on.toilet.check"),
                                CustomAction = context =>
                                {
                                    // Facet takes (value, weight) over a total weight of 6, so -30
                                    // comes up half the time, -20 a third and -10 a sixth (mean
                                    // about -23.3).
                                    var rewards = GameResources.Of("Patience", new GameDice<int>()
                                        .Facet(-10, 1)
                                        .Facet(-20, 2)
                                        .Facet(-30, 3)
                                        .Roll());
                                    // Mood takes a further random penalty from the -75 to -40
                                    // range, added to the same rewards set.
                                    rewards.Inc(StoryResource.ByName("Mood"), GameRandom.Default.Range(-75, -40));
                                    // The session is ended before the resources are handed over.
                                    visit.EndSession(true, true);
                                    context.GiveResourcesForVisitor(rewards);
                                },
                                Script = new GameRadioSignalScript
                                {
                                    Messages = new[]
                                    {
                                        L18N.T_RandomOfSerial("gm.visitor.talk.inspection.on.toilet.check.phrase")
                                    },
                                    Options = new[]
                                    {
                                        GameRadioOptions.OkayAndDisconnect(context =>
                                        {
                                            // Inspect runs only when the player confirms the
                                            // follow-up okay, not when the check option is first
                                            // chosen.
                                            visit.Inspect();
                                        })
                                    }
                                }
                            }
                        }
                    },
                }; 

                // If no radio service exists the signal is dropped, but Make still returns true.
                Deps.Radio.GetOrDefault?.SendSignal(radioSignal);

                // ExtractNextSignal is called only when a GameRadioController is registered.
                if (Dependency.TryGet<GameRadioController>(out GameRadioController controller))
                {
                    controller.ExtractNextSignal();
                }

                return true;
            }

            return false;
        }
    }
}
