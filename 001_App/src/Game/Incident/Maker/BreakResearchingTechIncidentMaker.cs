/*
 * Interrupts the tech that is currently being researched and tells the player about it in three
 * incidents: a TV news item, a storyteller message, and a radio call from the "Chief Scientist".
 * The radio options are chosen by the first matching case. If the protagonist can still unlock the
 * broken tech with its fee, the player is offered a paid continue option. If several techs can be
 * researched, they are listed. If exactly one can, the player can start it or open its window. If
 * none can, only the lab and an okay option remain. Make returns Made(0.2), which matches
 * PossibleNegativeScore.
 */
using System.Linq;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Act;
using App.Game.Radio;
using App.Game.Support;
using App.Game.Tech;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.View;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "BreakResearchingTechIncidentMaker",
        menuName = "Game/IncidentMaker/BreakResearchingTechIncidentMaker")]
    public class BreakResearchingTechIncidentMaker : AbstractIncidentMaker
    {
        public override Common.Types.RangeFloatValue PossibleNegativeScore { get; } =
            new Common.Types.RangeFloatValue
            {
                min = 0.2f,
                max = 0.2f
            };


        public override int AmountPer100Days => 5;

        public override IncidentMakerResult Make()
        {
            // A missing universe service and an idle lab both lead to NotMade before anything is
            // changed.
            GameTech researchingTech = Deps.Universe.GetOrDefault?.ResearchingTech;
            
            if (researchingTech == null)
            {
                return IncidentMakerResult.NotMade();
            }
            
            // The research is broken before the options are computed, so the checks below see the
            // tech's state after the interruption.
            researchingTech.BreakResearch();

            var breakIncident = new GameIncident
            {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = L18N.T("gm.incident.break.researching.tech.title"),
                Description = RichTexts.Link(researchingTech),
                NewsText = new[]
                {
                    L18N.T_RandomOfSerial("gm.incident.break.researching.tech.news"),
                    L18N.T_RandomOfSerial("gm.incident.break.researching.tech.what.news",
                        1, RichTexts.Bolded(researchingTech.Spec.Title))
                }
            };
            
            Deps.Storyteller.GetOrDefault
                ?.NewIncident(breakIncident);
            
            Deps.Storyteller.GetOrDefault
                ?.NewIncident(new GameIncident
                {
                    ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                    Title = L18N.T("gm.incident.break.researching.tech.message",
                        RichTexts.Colored(RichTexts.Link(researchingTech), Color.cyan))
                });

            // A missing Tech service gives an empty array, which sends the flow to the final else
            // branch.
            GameTech[] canBeResearchingTechs = Deps.Tech.GetOrDefault
                ?.FindCanBeResearchingAndUnlockWithFee().ToArray() ?? new GameTech[0];
            
            string radioPhrase = L18N.T_RandomOfSerial("gm.incident.break.researching.tech.awful.radio.phrase");
            // Baseline options. The first and last branches extend this array; the middle two
            // build new arrays from scratch.
            GameRadioSignalScriptOption[] options = new[]
            {
                GameRadioOptions.GoToLab()
            };
            
            // Resulting order: continue (paid with the tech's cost), GoToLab, Later.
            if (researchingTech.CanUnlockWithFee(Deps.Protagonist.Get)) 
            {
                radioPhrase = L18N.T_RandomOfSerial("gm.incident.break.researching.tech.great.radio.phrase",
                    1, RichTexts.Colored(RichTexts.Link(researchingTech), Color.cyan));
                options = options
                    .Prepend(new GameRadioSignalScriptOption
                    {
                        Text = L18N.T("gm.incident.break.researching.continue.option"),
                        Cost = GameCosts.Of(researchingTech),
                        CustomAction = (context) =>
                        {
                            context.Disconnect();
                            // Disconnect runs before Research, so the call closes even when the
                            // research action opens something else.
                            researchingTech.Research();
                        }
                    })
                    .Append(GameRadioOptions.Later())
                    .ToArray();
            }
            else if(canBeResearchingTechs.Length > 1) 
            {
                radioPhrase = L18N.T_RandomOfSerial("gm.incident.break.researching.tech.good.radio.phrase",
                    1, RichTexts.Colored(RichTexts.Link(researchingTech), Color.cyan));
                // Resulting order: one option per candidate tech, then GoToLab, then Later.
                options = GameRadioOptions.TechsToResearch(canBeResearchingTechs)
                        .Append(GameRadioOptions.GoToLab())
                        .Append(GameRadioOptions.Later())
                        .ToArray();
            }
            else if(canBeResearchingTechs.Length == 1) 
            {
                radioPhrase = L18N.T_RandomOfSerial("gm.incident.break.researching.tech.not.bad.radio.phrase",
                    1, RichTexts.Colored(RichTexts.Link(canBeResearchingTechs[0]), Color.cyan));
                // Each Prepend puts its option in front, so the final order is start new, about
                // tech, GoToLab, Later.
                var customOptions = options
                    .Prepend(new GameRadioSignalScriptOption
                    {
                        Text = L18N.T("gm.incident.break.researching.about.tech.option"),
                        CustomAction = (context) =>
                        {
                            Windows.ShowByTemplate("Tech", canBeResearchingTechs[0])
                                .OnResult((o) =>
                                {
                                    // The call is closed only if the player started that tech from
                                    // the window. Otherwise the radio stays open so another option
                                    // can still be picked.
                                    if (canBeResearchingTechs[0].IsResearching)
                                    {
                                        context.Disconnect();
                                    }
                                });
                        }
                    })
                    .Prepend(new GameRadioSignalScriptOption
                    {
                        Text = L18N.T("gm.incident.break.researching.start.new.option"),
                        Cost = GameCosts.Of(canBeResearchingTechs[0]),
                        CustomAction = (context) =>
                        {
                            context.Disconnect();
                            canBeResearchingTechs[0].Research();
                        }
                    })
                    .Append(GameRadioOptions.Later())
                    .ToArray();
                options = customOptions;
            }
            else
            {
                // Resulting order: GoToLab, OkayAndDisconnect.
                options = options
                    .Append(GameRadioOptions.OkayAndDisconnect())
                    .ToArray();
            }
            
            // The radio messages are a generic opening phrase followed by the phrase chosen for
            // the matching case above.
            Deps.Storyteller.GetOrDefault
                ?.NewIncident(new GameIncident
                {
                    BeginAction = new GameAction
                    {
                        RadioSignal = new GameActionRadioSignal 
                        {
                            Character = Deps.StoryUniverse.GetOrDefault.GetCharacter("Chief Scientist"),
                            AutoFastAnswer = true,
                            Messages = new[]
                            {
                                L18N.T_RandomOfSerial("gm.incident.break.researching.tech.radio.phrase"),
                                radioPhrase
                            },
                            Options = options
                        }
                    }
                });
            
            return IncidentMakerResult.Made(0.2f);
        }
    }
}
