/*
 * Makes the player oversleep: a rolled number of hours from 1 to 6 is added to the clock through a
 * storyteller message. Each extra hour raises the chance of a second incident, a radio call from
 * the Inspector. That call charges a money penalty or lets the player pay in Report or Software
 * instead, and every amount grows with DayLeft. The reported score is 0.03 per missed hour.
 */
using App.BehaviourX;
using App.Game.Act;
using App.Game.Context;
using App.Game.Radio;
using App.Game.World;
using App.Game.World.Component;
using Common;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "OversleptIncidentMaker", menuName = "Game/IncidentMaker/OversleptIncidentMaker")]
    public class OversleptIncidentMaker : AbstractIncidentMaker
    {
        public override int AmountPer100Days => 5;

        public override IncidentMakerResult Make()
        {
            // Every amount below uses DayLeft + 1, so a missing universe counts as 0 and still
            // gives a factor of 1.
            var universeDay = Deps.Universe.GetOrDefault?.DayLeft ?? 0;
            // This rolls one hour count from 1 to 6; the second numbers, 30, 50, 15, 5, 2 and 1,
            // are the facets' weights, so 2 hours carries the largest weight.
            var missAddHours = new GameDice<int>()
                .Facet(1, 30)
                .Facet(2, 50)
                .Facet(3, 15)
                .Facet(4, 5)
                .Facet(5, 2)
                .Facet(6, 1)
                .Roll();

            // The title shows the hours in bold yellow beside a clock icon, and BeginAction is
            // what actually moves time forward.
            var incident = new GameIncident
            {
                Title = L18N.T("gm.incident.overslept.title",
                    RichTexts.Icon("clock-classic") + " " + RichTexts.Colored(RichTexts.Bolded(missAddHours), Color.yellow)),
                Description = L18N.T("gm.incident.overslept.description", missAddHours),
                ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                BeginAction = new GameAction
                {
                    Time = new GameActionTime
                    {
                        AddHours = missAddHours
                    }
                }
            };
            Deps.Storyteller.GetOrDefault?.NewIncident(incident);

            // The argument is 0.3 per hour: 0.3 for 1 hour, 0.6 for 2, 0.9 for 3, and above 1 from
            // 4 hours on.
            if (GameRandom.Default.IsTrue(0.3f * missAddHours))
            {
                // The penalty is 8, 16 or 32 per hour, weighted 1, 2 and 3, times (DayLeft +
                // 1)^1.2 and truncated: with 2 hours the roll is 16, 32 or 64, and 64 with DayLeft
                // 3 gives 64 × 4^1.2 ≈ 337.8, truncated to 337.
                var penalty = GameResources.Of("Money", (int) (
                    new GameDice<int>()
                        .Facet(8 * missAddHours, 1)
                        .Facet(16 * missAddHours, 2)
                        .Facet(32 * missAddHours, 3)
                        .Roll() * Mathf.Pow(universeDay + 1, 1.2f)
                ));

                // The Inspector's call answers itself and offers three replies: admit and pay the
                // money penalty, or pay a Report cost of 5, 10 or 15 or a Software cost of 8, 12
                // or 17, each times DayLeft + 1, so with DayLeft 2 a roll of 10 costs 30 Report.
                incident = new GameIncident
                {
                    BeginAction = new GameAction
                    {
                        RadioSignal = new GameActionRadioSignal
                        {
                            Character = Deps.StoryUniverse.Get.GetCharacter("Inspector"),
                            AutoAnswer = true,
                            Messages = new[]
                            {
                                L18N.T_RandomOfSerial("gm.incident.overslept.penalty.radio.phrase") + " " +
                                L18N.T_RandomOfSerial("gm.incident.overslept.penalty.what.radio.phrase"),
                            },
                            Options = new[]
                            {
                                new GameRadioSignalScriptOption
                                {
                                    // The money is spent only after the player confirms OK, and
                                    // the focus message shows the penalty inverted beside the OK
                                    // text.
                                    Text = L18N.T_RandomOfSerial("gm.incident.overslept.ans.idnk"),
                                    Script = new GameRadioSignalScript
                                    {
                                        Messages = new[]
                                        {
                                            L18N.T_RandomOfSerial("gm.incident.overslept.ans.idnk.radio.phrase",
                                                1, penalty.Links()),
                                        },
                                        Options = new[]
                                        {
                                            GameRadioOptions.OkayAndDisconnect(context =>
                                            {
                                                Deps.Protagonist.GetOrDefault.Spend(penalty);
                                                GameWorld.Get().CreateEntity(
                                                    new GameFocusMessage
                                                    {
                                                        Text = L18N.T("radio.button.ok") + "  " +
                                                               penalty.Inverted().Links(insertBreaking: true)
                                                    }
                                                );
                                            })
                                        }
                                    }
                                },
                                new()
                                {
                                    Text = L18N.T("gm.incident.overslept.ans.report"),
                                    Cost = GameResources.Of("Report",
                                        new GameDice<int>().Facet(5, 3).Facet(10, 2).Facet(15, 1).Roll() *
                                        (universeDay + 1)),
                                    Script = new GameRadioSignalScript
                                    {
                                        Messages = new[]
                                        {
                                            L18N.T_RandomOfSerial("gm.incident.overslept.ans.report.radio.phrase"),
                                        }
                                    }
                                },
                                new()
                                {
                                    Text = L18N.T("gm.incident.overslept.ans.software"),
                                    Cost = GameResources.Of("Software",
                                        new GameDice<int>().Facet(8, 3).Facet(12, 2).Facet(17, 1).Roll() *
                                        (universeDay + 1)),
                                    Script = new GameRadioSignalScript
                                    {
                                        Messages = new[]
                                        {
                                            L18N.T_RandomOfSerial("gm.incident.overslept.ans.software.radio.phrase"),
                                        }
                                    }
                                },
                            }
                        }
                    }
                };

                Deps.Storyteller.GetOrDefault?.NewIncident(incident);
            }

            // One hour gives 0.03 and five hours give 0.15; the penalty call does not change the
            // score.
            return IncidentMakerResult.Made(0.03f * missAddHours);
        }

        public override RangeFloatValue PossibleNegativeScore { get; } = new() { min = 0.03f, max = 0.15f };
    }
}
