/*
 * Renders one flight-board row for a GameFlight taken from the list item's value. Start fills the
 * fixed labels once and creates observables over the flight's state, flying time, flying day and
 * available time, each bound to a Render method. Update polls these every frame along with a
 * localization-version observable created in Awake, whose callback forces the flight observables
 * to update so localized text is rebuilt. The Accept, Reject and Detail actions pass through to
 * the flight or open its window. When the item's value is not a GameFlight, nothing is rendered
 * and the actions do nothing.
 */
using System;
using System.Linq;
using App.DataTypes;
using App.Game;
using App.Game.Flight;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.View;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace App.View.FlightBoard
{
    [UseInjectionOnlyInEditor(WithoutEventBinding = false)]
    public class FlightBoardItemView : ListViewItemView
    {
        [SerializeField]
        [Member("Spaceship")]
        private TMP_Text uiSpaceship = null;

        [SerializeField]
        [Member("Spawner")]
        private TMP_Text uiSpawner = null;

        [SerializeField]
        [Member("Duration")]
        private TMP_Text uiDuration = null;

        [SerializeField]
        [Member("From")]
        private TMP_Text uiFrom = null;

        [SerializeField]
        [Member("Races")]
        private TMP_Text uiRaces = null;

        [SerializeField]
        [Member("Count")]
        private TMP_Text uiCount = null;

        [SerializeField]
        [Member("Days")]
        private TMP_Text uiDays = null;

        [SerializeField]
        [Member("State")]
        private TMP_Text uiState = null;

        [SerializeField]
        [Member("Icon")]
        private Image uiIcon = null;

        [SerializeField]
        [Member("Progress")]
        private Image uiProgress = null;

        [SerializeField]
        [Member("AvailableProgress")]
        private Image uiAvailableProgress = null;

        [SerializeField]
        [Member("AcceptButton")]
        private Button acceptButton = null;

        [SerializeField]
        [Member("RejectButton")]
        private Button rejectButton = null;

        [SerializeField]
        [Autowired(AutowiredType.Self)]
        private Tooltip tooltip = null;

        /// <summary>
        /// Created in Start only when the item holds a GameFlight, so they stay null otherwise; the
        /// null-conditional calls in Update and the localization callback rely on that.
        /// </summary>
        private ObservableValue<GameFlightState> state;
        private ObservableValue<int> flyingTime;
        private ObservableValue<int> flyingDay;
        private ObservableValue<int> availableTime;
        private ObservableValue<ulong> obsL18N;

        protected override void Awake()
        {
            base.Awake();

            // The flight observables may still be null here, hence the null-conditional calls.
            obsL18N = L18N.VersionEffector(_ =>
            {
                state?.ForceUpdate();
                flyingTime?.ForceUpdate();
                flyingDay?.ForceUpdate();
                availableTime?.ForceUpdate();
            });
        }

        private void Start()
        {
            var flight = Item?.Value as GameFlight;
            if (flight == null) return;

            // RenderState also decides whether Accept and Reject are visible, so the buttons
            // follow state changes from here.
            state = ObservableValue<GameFlightState>
                .Create(() => flight.State, RenderState, true);

            if (uiSpaceship) uiSpaceship.text = flight.SpaceShip;
            // A missing spawner falls back to a dash and a missing origin to the localized unknown
            // label.
            if (uiSpawner) uiSpawner.text = flight.Spawner == null ? "---" : flight.Spawner.Title;
            if (uiDuration) uiDuration.text = $"{RichTexts.Icon("clock-classic")}{L18N.T("time.what.label", flight.FlightTime)}";
            if (uiFrom) uiFrom.text = flight.From == null ? L18N.T("flight.from.unknown.label") : flight.From.Title;

            if (uiCount)
            {
                // Personas mark a passenger flight, and counts are summed across them: MinCount 2
                // and 3 with MaxCount 4 and 3 give "5 - 7", while equal sums print one number.
                // Without personas the cargo label is shown.
                if (flight.Personas != null)
                {
                    var min = flight.Personas.Sum(persona => persona.MinCount);
                    var max = flight.Personas.Sum(persona => persona.MaxCount);
                    uiCount.text = min != max ? $"{min} - {max}" : $"{min}";
                }
                else uiCount.text = L18N.T("flight.cargo.label");
            }

            if (uiRaces)
            {
                if (flight.Personas != null)
                {
                    // Races are deduplicated across all personas, each becoming a key with an
                    // empty value for RichTexts.Links; a cargo flight shows its inventory count
                    // instead.
                    var dict = flight.Personas
                        .SelectMany(persona => persona.Races)
                        .Distinct()
                        .ToDictionary(race => race, _ => "");

                    uiRaces.text = RichTexts.Links(dict);
                }
                else
                    uiRaces.text = flight.Inventory == null ? "---" 
                        : L18N.T("game.pcs.what.label", flight.Inventory.Count);
            }

            // A NEW flight shows only the total, e.g. "10", and any other state shows flown day
            // over total, e.g. "3 / 10". RenderFlyingDay repeats this format later.
            if (uiDays) uiDays.text = $"{(flight.State == GameFlightState.NEW ? "" : $"{flight.FlyingDay} / ")}{flight.FlightDays}";

            flyingTime = ObservableValue<int>
                .Create(() => flight.FlyingTime, RenderFlyingTime, true);
            flyingDay = ObservableValue<int>
                .Create(() => flight.FlyingDay, RenderFlyingDay, true);
            availableTime = ObservableValue<int>
                .Create(() => flight.AvailableTime, RenderAvailableTime, true);

            if (tooltip)
            {
                // The getter runs when the tooltip asks for text, so it is built from the flight
                // at that moment and not at Start.
                tooltip.TextGetter = () => flight.ToRichText();
            }
        }

        /// <summary>
        /// Bound by name to the AcceptButton member. Like Reject and Detail, it re-reads the item
        /// and ignores rows without a flight.
        /// </summary>
        [OnAction("AcceptButton")]
        private void Accept()
        {
            var flight = (Item?.Value as GameFlight);
            if (flight == null) return;
            flight.Accept();
        }

        [OnAction("RejectButton")]
        private void Reject()
        {
            var flight = (Item?.Value as GameFlight);
            if (flight == null) return;
            flight.Reject();
        }

        [OnAction("DetailButton")]
        private void Detail()
        {
            var flight = (Item?.Value as GameFlight);
            if (flight == null) return;
            Windows.ShowByTemplate("Flight", flight);
        }

        private void RenderAvailableTime(int time)
        {
            var flight = (Item?.Value as GameFlight);
            if (flight == null) return;

            if (uiAvailableProgress)
            {
                // The availability bar is visible only while time is above zero and the flight is
                // still NEW.
                uiAvailableProgress.gameObject.SetActive(time > 0 && flight.State == GameFlightState.NEW);
                // Fill is one minus the time fraction: time 25 with AvailableDuration 100 fills
                // 0.75, and the tooltip gets 100 - 25 = 75.
                uiAvailableProgress.fillAmount = 1 - (float)time / (float)flight.AvailableDuration;
                // Adds a Tooltip to the bar on the first render if it lacks one.
                uiAvailableProgress.gameObject.GetComponentOrCreate<Tooltip>().Text = L18N.T("time.what.label", flight.AvailableDuration - time);
            }
        }

        private void RenderFlyingDay(int value)
        {
            var flight = (Item?.Value as GameFlight);
            if (flight == null) return;

            if (uiDays)
            {
                uiDays.text = $"{(flight.State == GameFlightState.NEW ? "" : $"{value} / ")}{flight.FlightDays}";
            }
        }

        private void RenderFlyingTime(int time)
        {
            var flight = (Item?.Value as GameFlight);
            if (flight == null) return;

            if (uiProgress)
            {
                // Hidden until flying time is positive. Fill is time over FlightTime, e.g. 30 of
                // 120 gives 0.25.
                uiProgress.gameObject.SetActive(time > 0);
                uiProgress.fillAmount = (float)time / (float)flight.FlightTime;
            }
        }

        /// <summary>
        /// Before Start, or for a non-flight item, the flight observables are null and skipped.
        /// </summary>
        private void Update()
        {
            state?.Update();
            flyingTime?.Update();
            flyingDay?.Update();
            availableTime?.Update();
            obsL18N?.Update();
        }

        private void RenderState(GameFlightState newState, GameFlightState oldState)
        {
            // Everything below runs only when the state label is assigned, and that includes
            // Accept/Reject visibility.
            if (uiState)
            {
                var stateString = "Unknown";

                // Leaving NEW hides the availability bar here as well.
                if (newState != GameFlightState.NEW && uiAvailableProgress)
                    uiAvailableProgress.gameObject.SetActive(false);

                if (newState == GameFlightState.NEW)
                    stateString = L18N.T("flight.state.landing.request");
                else
                    stateString = L18N.T($"flight.state.{newState.ToString().ToLowerInvariant()}");

                uiState.text = stateString;

                if (acceptButton)
                    acceptButton.gameObject.SetActive(newState == GameFlightState.NEW);
                if (rejectButton)
                    rejectButton.gameObject.SetActive(newState == GameFlightState.NEW);

            }
        }
    }
}
