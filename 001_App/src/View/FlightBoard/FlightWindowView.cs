/*
 * Shows a flight offer taken from the window template's context. Awake fills the fixed details
 * once: flight time, ship, spawner, passenger count range, races, cargo, traits and day count. It
 * also sets up four observables, polled in Update, for state, visibility of the new-flight pane,
 * flying time and flying day; these drive the pane switching, the status text, the progress bar
 * and the day counter. Accept and Reject forward to the flight and then hide the window. Most UI
 * members are checked for presence before use.
 */
using System;
using System.Linq;
using App.DataTypes.Trait;
using App.Game;
using App.Game.Flight;
using Common.DI;
using Common.GFX;
using Common.Types;
using Common.UX;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.View;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.FlightBoard {
    public class FlightWindowView : Common.Unity.AbstractComponent {
        /// <summary>
        /// Supplies both the flight, as Context, and the hosting window, which is hidden after
        /// accepting or rejecting.
        /// </summary>
        [Autowired] private WindowContentTemplate template;

        private readonly Inject<GameUniverse> universe;

        [Member("FlightTime.Value")] private TMPro.TMP_Text uiFlightTime;
        [Member("Spaceship.Value")] private TMPro.TMP_Text uiSpaceShip;
        [Member("Spawner.Value")] private TMPro.TMP_Text uiSpawner;
        [Member("Count.Value")] private TMPro.TMP_Text uiCount;
        [Member("Races.Value")] private TMPro.TMP_Text uiRaces;
        [Member("Inventory.Value")] private TMPro.TMP_Text uiInventory;
        [Member("Traits.Value")] private TMPro.TMP_Text uiTraits;
        [Member("Status.Value")] private TMPro.TMP_Text uiStatus;
        [Member("FlightDays.Value")] private TMPro.TMP_Text uiFlightDays;
        [Member("NewPane")] private RectTransform uiNewPane;
        [Member("FlyingPane")] private RectTransform uiFlyingPane;
        [Member("FlyingPane.Progress")] private Slider uiFlyingSlider;
        [Member("FlyingPane.ProgressText")] private TMPro.TMP_Text uiFlyingProgressText;

        private ObservableValue<GameFlightState> state;
        private ObservableValue<int> flyingTime;
        private ObservableValue<int> flyingDay;
        private ObservableValue<bool> buttonShown;

        protected override void Awake() {
            base.Awake();

            var context = template.Context;

            // Without a GameFlight context the observables stay null, and Update's
            // null-conditionals then do nothing.
            if (context is not GameFlight flight) {
                return;
            }


            if (uiFlightTime) {
                uiFlightTime.text = L18N.T("time.what.label", flight.FlightTime);
            }

            if (uiSpaceShip) {
                uiSpaceShip.text = flight.SpaceShip;
            }

            if (uiSpawner) {
                uiSpawner.text = flight.Spawner == null ? "---" : flight.Spawner.Title;
            }

            if (uiCount) {
                if (flight.Personas != null) {
                    // Counts are summed over all personas; for example, ranges 1–3 and 2–2 give "3
                    // - 5", while equal sums such as 3 and 3 show just "3".
                    var min = flight.Personas.Sum(persona => persona.MinCount);
                    var max = flight.Personas.Sum(persona => persona.MaxCount);
                    uiCount.text = min != max
                        ? min + " - " + max
                        : "" + min;
                }
                else {
                    // A flight without personas is shown as a cargo flight.
                    uiCount.text = L18N.T("flight.cargo.label");
                }
            }

            if (uiRaces) {
                if (flight.Personas != null) {
                    // Each persona becomes its linked races followed by its formatted count, and
                    // the personas are separated by commas.
                    uiRaces.text = string.Join(", ",
                        from persona in flight.Personas
                        select RichTexts.Links(persona.Races) + " " + persona.CountFormatted);
                }
                else {
                    uiRaces.text = "---";
                }
            }
            
            if (uiInventory) {
                uiInventory.text = flight.Inventory == null
                    ? L18N.T("flight.cargo.empty.label")
                    : flight.Inventory.ToRichText();
            }

            if (uiTraits) {
                if (flight.Personas == null) {
                    uiTraits.text = "---";
                }
                else {
                    // Traits of all personas are flattened, limited to PersonaTrait instances and
                    // deduplicated; an empty result is shown as "---".
                    uiTraits.text = RichTexts.Links(flight.Personas
                        .SelectMany(it => it.Traits)
                        .Where(it => (it as PersonaTrait) != null)
                        .Distinct());
                    if (uiTraits.text == "") {
                        uiTraits.text = "---";
                    }
                }
            }

            if (uiFlyingSlider) {
                uiFlyingSlider.minValue = 0f;
                // The slider's maximum is the total flight time, so the flying time can be
                // assigned to it directly.
                uiFlyingSlider.maxValue = flight.FlightTime;
            }

            if (uiFlightDays) {
                // The day counter is shown only for multi-day flights here, but RenderState also
                // sets its visibility from the flight state.
                uiFlightDays.gameObject.SetActive(flight.FlightDays > 1);
                uiFlightDays.text = "" + flight.FlightDays;
            }

            state = ObservableValue<GameFlightState>.Create(() => flight.State, RenderState);
            // The new-flight pane is offered only while the flight is NEW and no radio signal has
            // been requested.
            buttonShown = ObservableValue<bool>.Create(() => flight.RequestRadioSignal == null && flight.State == GameFlightState.NEW, RenderRadioSignal);
            flyingTime = ObservableValue<int>.Create(() => flight.FlyingTime, RenderFlyingTime);
            flyingDay = ObservableValue<int>.Create(() => flight.FlyingDay, RenderFlyingDay);
        }

        [OnAction("AcceptButton")]
        private void Accept() {
            // Accept and Reject do nothing when the context is not a flight.
            if (template.Context is not GameFlight flight) {
                return;
            }

            flight.Accept();

            template.WindowView.Hide();
        }

        [OnAction("RejectButton")]
        private void Reject() {
            if (template.Context is not GameFlight flight) {
                return;
            }

            flight.Reject();

            template.WindowView.Hide();
        }

        private void RenderFlyingTime(int value) {
            if (uiFlyingSlider) {
                uiFlyingSlider.value = value;
            }
            if (uiFlyingProgressText) {
                // Progress is the flying time as a share of the slider maximum; for example, 30 of
                // 120 rounds to 25, shown as "25%".
                var percent = Mathf.RoundToInt((value / uiFlyingSlider.maxValue) * 100);
                uiFlyingProgressText.text = string.Format("{0}%", percent);
            }
        }

        private void Update() {
            // State is polled before the radio-signal flag, so when both change in one frame the
            // flag's visibility for the new-flight pane is applied last.
            state?.Update();
            flyingTime?.Update();
            flyingDay?.Update();
            buttonShown?.Update();
        }

        private void RenderFlyingDay(int value) {
            if (template.Context is not GameFlight flight) {
                return;
            }

            // Day 0 leaves the plain day count from Awake; a positive day is shown against the
            // total, for example day 2 of 3 days.
            if (uiFlightDays && value > 0) {
                uiFlightDays.text = L18N.T("flight.day.of.days.what.label", value, flight.FlightDays);
            }
        }

        private void RenderRadioSignal(bool value) {
            uiNewPane.gameObject.SetActive(value);
        }

        private void RenderState(GameFlightState newState, GameFlightState oldState) {
            if (uiNewPane) {
                uiNewPane.gameObject.SetActive(newState == GameFlightState.NEW);
            }
            
            if (uiFlyingPane) {
                uiFlyingPane.gameObject.SetActive(newState == GameFlightState.FLYING);
            }

            if (uiFlightDays) {
                uiFlightDays.gameObject.SetActive(newState != GameFlightState.CANCELED);
            }

            if (uiStatus) {
                string state = "Unknown";
                // Waiting for the planet size has its own landing-request key; any other state
                // uses its lowercased enum name, so FLYING looks up "flight.state.flying".
                if (newState == GameFlightState.WAITING_PLANET_SIZE) {
                    state = L18N.T("flight.state.landing.request");
                }
                else {
                    state = L18N.T("flight.state." + newState.ToString().ToLowerInvariant());
                }

                uiStatus.SetText(state);
            }
        }
    }
}
