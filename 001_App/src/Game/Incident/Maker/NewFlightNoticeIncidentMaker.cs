/*
 * Turns a random new flight from the flight board into a radio notice from its pilot, and can pay
 * the player for accepting it. Make gives the flight a request signal and has the migration flow
 * prepare the outgoing signal. When the flight carries personas, Make adds a money award to the
 * script and ties the payout to the "accept" option. The signal then goes to the radio.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Act;
using App.Game.Context;
using App.Game.Flight;
using App.Game.Radio;
using App.Game.World;
using App.Game.World.Component;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "NewFlightNoticeIncidentMaker", menuName = "Game/IncidentMaker/NewFlightNoticeIncidentMaker")]
    public class NewFlightNoticeIncidentMaker : AbstractIncidentMaker
    {
        public override int AmountPer100Days => 15;

        public override IncidentMakerResult Make()
        {
            // This is null when the universe or flight board is absent or there are no new
            // flights; shuffling first makes the pick random instead of always the first one
            // listed.
            var newFlight = Deps.Universe.GetOrDefault?.FlightBoard?.NewFlights.Randomized().FirstOrDefault();
            // A flight that already carries a request signal is left alone, and the maker reports
            // NotMade.
            if (newFlight is not null && newFlight.RequestRadioSignal is null)
            {
                if (newFlight.RequestRadioSignal is null)
                {
                    // The pilot race comes from the flight's personas, otherwise from any visiting
                    // race; 0 additional call tries appears three times among the six entries, 1
                    // twice and 2 once.
                    newFlight.RequestRadioSignal = new GameFlightRadioSignal
                    {
                        Messages = new[] { L18N.T_RandomOfSerial("gm.incidents.flight.new.hello") },
                        PilotRace = newFlight.Personas?.SelectMany(it => it.Races).Randomized().FirstOrDefault() ??
                                    Deps.Universe.GetOrDefault?.VisitRaces.Randomized().FirstOrDefault(),
                        PilotOnStation = GameRandom.Default.IsTrue(0.2f),
                        AutoAnswer = GameRandom.Default.IsTrue(0.2f),
                        AdditionalCallTryCount = GameRandom.Default.OneOf(0, 0, 0, 1, 1, 2),
                        ReCallMessages = new[] { L18N.T_RandomOfSerial("gm.incidents.flight.new.re-hello") }
                    };
                }

                var migrationFlow = Deps.Universe.GetOrDefault?.MigrationFlow;
                var signal = migrationFlow?.PrepareSignal(newFlight);
                var personaCount = newFlight.PersonaCount;
                if (signal is not null && personaCount > 0)
                {
                    var nowVisitorCapacity = migrationFlow?.NowVisitorCapacity ?? 0;
                    var interestCapacity = migrationFlow?.InterestCapacity ?? 0f;
                    // This is visitor capacity after arrival minus interest, truncated and clamped
                    // at 0: now 3, personas 2 and interest 1.5 give 3.5, which becomes 3.
                    var capacity = (int) (nowVisitorCapacity + personaCount - interestCapacity);
                    capacity = capacity < 0 ? 0 : capacity;

                    // A per-day rate is multiplied by the flight days and then scaled by 0.85 to
                    // 1.15: a rate of 100 over 3 days is 300, ending between 255 and 345.
                    var commissionPer = GameRandom.Default.OneOf(50, 70, 70, 100, 100, 100, 150, 150, 150, 150,
                        200, 200, 200, 250, 250, 300) * newFlight.FlightDays;
                    commissionPer = (int) (commissionPer * GameRandom.Default.Range(0.85f, 1.15f));
                    // The award is max(50, personas × commission + capacity × commission × 0.1): 2
                    // personas, commission 300 and capacity 3 give 600 + 90 = 690 money.
                    var award = GameResources.Of(StoryResource.Money,
                        (int) Mathf.Max(50, personaCount * commissionPer + capacity * commissionPer * 0.1f));

                    // The script is rebuilt so the award phrase follows the prepared messages,
                    // while the options and recall messages stay the same.
                    signal.Script = new GameRadioSignalScript
                    {
                        Messages = signal.Script.Messages.Append(
                            L18N.T_RandomOfSerial("gm.incidents.flight.new.award.phrase", 1, award.Links())).ToArray(),
                        Options = signal.Script.Options,
                        ReCallMessages = signal.Script.ReCallMessages
                    };
                    signal.Script.Options.ForEach(option =>
                    {
                        if (option.Uid == "accept")
                        {
                            // The payout happens only when the player picks accept; it credits the
                            // protagonist and flashes the award as a focus message.
                            option.CustomAction += _ =>
                            {
                                Deps.Protagonist.GetOrDefault?.Earn(award);
                                GameWorld.Get().CreateEntity(
                                    new GameFocusMessage
                                    {
                                        Text = award.Links(insertBreaking: true),
                                        Flashing = true
                                    });
                            };
                        }
                    });
                }

                // The signal is sent whether or not an award was attached.
                Deps.Radio.GetOrDefault?.SendSignal(signal);

                return IncidentMakerResult.Made(-0.2f);
            }

            return IncidentMakerResult.NotMade();
        }

        public override GameIncidentShowTime[] ShowTimes { get; } =
            { GameIncidentShowTime.MORNING, GameIncidentShowTime.EVERY_HOUR };

        public override RangeFloatValue PossibleNegativeScore { get; } = new() { min = -0.2f, max = -0.2f };
    }
}
