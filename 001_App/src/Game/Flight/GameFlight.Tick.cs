namespace App.Game.Flight
{
    public partial class GameFlight
    {
        /// <summary>
        /// Minutes a departing ship keeps its gate before it leaves the board.
        /// </summary>
        private const int DepartureDuration = 60;

        private GameDate tickDate = GameDate.Empty;

        /// <summary>
        /// One call per game minute, or once with the minutes slept. A NEW flight is rejected when
        /// nobody answers it within AvailableDuration; a FLYING one arrives after FlightTime, which
        /// counts a flying day; a DEPARTING one leaves after DepartureDuration, for good once it
        /// has flown its FlightDays, else to come again the next day. Skipped flights fly again
        /// the next day.
        /// </summary>
        public void Tick(int times = 1)
        {
            var now = universe.Try(out var current) ? current.Now : GameDate.Now;
            if (tickDate.IsNotEmpty() && !tickDate.EqualsByDate(now) &&
                State is GameFlightState.PLANNED or GameFlightState.SKIPPED)
            {
                // A skipped day counts as one of the flight's days, as SkipToday added one.
                if (State == GameFlightState.SKIPPED) flyingDay++;
                flyingTime = 0;
                departingTime = 0;
                State = GameFlightState.FLYING;
            }
            tickDate = now;

            for (var i = 0; i < times; i++)
            {
                switch (State)
                {
                    case GameFlightState.NEW:
                        if (++availableTime >= AvailableDuration) Reject();
                        break;
                    case GameFlightState.FLYING:
                        if (++flyingTime >= FlightTime)
                        {
                            flyingDay++;
                            State = GameFlightState.ARRIVED;
                        }
                        break;
                    case GameFlightState.DEPARTING:
                        if (++departingTime >= DepartureDuration)
                        {
                            State = flyingDay < FlightDays ? GameFlightState.PLANNED : GameFlightState.DELETED;
                        }
                        break;
                }
            }
        }
    }
}
