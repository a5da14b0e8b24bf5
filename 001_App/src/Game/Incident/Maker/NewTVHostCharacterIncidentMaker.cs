/*
 * Replaces the story character "TV-Host" with a persona of another visiting race and announces the
 * change on TV news. Make fetches or creates the host's current visit. With a 35% chance it first
 * radios the player, offering a "no" answer plus two to five candidate races; otherwise it
 * publishes the news at once. Both paths end in MakeSimpleNews, which a radio choice or an ignored
 * call reaches later, and a race picked on the radio is passed in as targetRace.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Act;
using App.Game.Radio;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "NewTVHostCharacterIncidentMaker",
        menuName = "Game/IncidentMaker/NewTVHostCharacterIncidentMaker")]
    public class NewTVHostCharacterIncidentMaker : AbstractIncidentMaker
    {
        public override int AmountPer100Days => 8;

        private IncidentMakerResult MakeSimpleNews(
            GamePersonaVisit currentTVHost, AlienRace targetRace = null)
        {
            var storyCharacter = StoryCharacter.ByName("TV-Host");
            // Without a target, this takes a random visiting race that differs from the current
            // host's and is marked CAN_BE_TV_HOST; a given target is used unchanged.
            var race = targetRace == null
                ? Deps.Universe.GetOrDefault.VisitRaces.Where(it => it != currentTVHost.Race)
                    .Where(it => it.Species.Data.IsGuestType(StoryEvent.GuestType.CAN_BE_TV_HOST))
                    .Randomized().FirstOrDefault()
                : targetRace;

            // With no eligible race there is no replacement and no news.
            if (race == null)
            {
                return IncidentMakerResult.NotMade();
            }

            // The replacement persona supplies the new name; if the universe is missing or returns
            // null, nothing is announced.
            var replaced = Deps.Universe.GetOrDefault?.ReplaceCharacter(storyCharacter, race);
            if (replaced is null)
            {
                return IncidentMakerResult.NotMade();
            }

            // The news lines name the old host first and then the new one; the whitespace-only
            // strings sit between the localized lines.
            var incident = new GameIncident
            {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = L18N.T("gm.incident.new.tv.host.title"),
                Description = replaced.FullName,
                NewsText = new[]
                {
                    L18N.T_RandomOfSerial("gm.incident.new.tv.host.news"),
                    "      ",
                    L18N.T_RandomOfSerial("gm.incident.new.tv.host.what.news", 1, currentTVHost.FullName),
                    "  ",
                    L18N.T_RandomOfSerial("gm.incident.new.tv.host.replaced.news", 1, replaced.FullName)
                }
            };
            Deps.Storyteller.GetOrDefault?.NewIncident(incident);

            return IncidentMakerResult.Made(-0.1f);
        }

        private IncidentMakerResult MakeRadioCall(GamePersonaVisit currentTVHost)
        {
            // This uses the same filter as MakeSimpleNews, capped at a rolled count of 2 to 5
            // races, where 5 appears three times among the seven entries.
            var pickRaces =
                Deps.Universe.GetOrDefault.VisitRaces.Where(it => it != currentTVHost.Race)
                    .Where(it => it.Species.Data.IsGuestType(StoryEvent.GuestType.CAN_BE_TV_HOST))
                    .Randomized().Take(GameRandom.Default.OneOf(2, 3, 4, 4, 5, 5, 5)).ToArray();
            // The call needs at least two candidate races; with fewer, the maker reports NotMade.
            if (pickRaces.Length <= 1)
            {
                return IncidentMakerResult.NotMade();
            }

            // The call comes from TV-Host with three additional call tries; if the player ignores
            // it, the news still runs with a random race.
            var incident = new GameIncident
            {
                BeginAction = new GameAction
                {
                    RadioSignal = new GameActionRadioSignal
                    {
                        Character = StoryCharacter.ByName("TV-Host"),
                        AdditionalCallTryCount = 3,
                        IgnoreAction = new GameAction { CustomAction = () => { MakeSimpleNews(currentTVHost); } },
                        Messages = new[]
                        {
                            L18N.T_RandomOfSerial("gm.incident.new.tv.host.radio.call.intro"),
                            L18N.T_RandomOfSerial("gm.incident.new.tv.host.radio.call.what")
                        },
                        Options = pickRaces
                            .Select(
                                race => new GameRadioSignalScriptOption
                                {
                                    Text = RichTexts.Icon(race.Icon) + " " + race.Title,
                                    CustomAction = context =>
                                    {
                                        // The connection closes first, and the replacement with
                                        // the picked race runs afterwards through the universe's
                                        // After with 1, not during the call.
                                        context.Disconnect();
                                        Deps.Universe.GetOrDefault?.After(1, () => { MakeSimpleNews(currentTVHost, race); });
                                    }
                                }
                            ).Prepend(
                                new GameRadioSignalScriptOption
                                {
                                    Text = L18N.T("gm.incident.new.tv.host.radio.call.option.no"),
                                    Script = new GameRadioSignalScript
                                    {
                                        Messages = new[] { L18N.T_RandomOfSerial("gm.incident.new.tv.host.radio.call.no") },
                                        Options = new[] { GameRadioOptions.OkayAndDisconnect() }
                                    }
                                }
                            ).ToArray()
                    }
                }
            };
            // The prepended "no" option, listed first, only plays a reply and disconnects, so the
            // host stays; Made is still reported right away.
            Deps.Storyteller.Get.NewIncident(incident);

            return IncidentMakerResult.Made(-0.1f);
        }

        public override IncidentMakerResult Make()
        {
            var storyCharacter = StoryCharacter.ByName("TV-Host");
            if (storyCharacter == null)
            {
                return IncidentMakerResult.NotMade();
            }

            var visitResult = Deps.Universe.GetOrDefault.GetOrCreateCharacterVisit(storyCharacter);
            if (visitResult == null) return IncidentMakerResult.NotMade();

            // If the radio call returns NotMade here, Make does not fall back to plain news.
            if (GameRandom.Default.IsTrue(0.35f))
            {
                return MakeRadioCall(visitResult);
            }

            return MakeSimpleNews(visitResult);
        }

        public override RangeFloatValue PossibleNegativeScore { get; } = new() { min = -0.1f, max = -0.1f };
    }
}
