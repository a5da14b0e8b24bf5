/*
 * Shows flights on a ListView board and opens the Flight window when a row is selected. Awake
 * wraps GetFlights in an enumerable observable whose change callback rebuilds the board, and
 * Update polls it every frame. IsShownState treats a null or empty onlyStates array as showing
 * every state.
 */
using App.Game;
using App.Game.Flight;
using Common.DI;
using Common.Types;
using Common.UX;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace App.View.FlightBoard
{
    [UseInjectionOnlyInEditor]
    public partial class FlightBoardView : AbstractComponent
    {
        /// <summary>
        /// Optional state filter read by IsShownState.
        /// </summary>
        [SerializeField]
        private GameFlightState[] onlyStates = null;

        [SerializeField]
        [Member("Board")]
        private ListView board = null;

        private readonly Inject<GameUniverse> universe;

        private ObservableValueEnumerable<GameFlight> flights;

        protected override void Awake()
        {
            base.Awake();

            flights = ObservableValueEnumerable<GameFlight>.Create(
                () => GetFlights(),
                change => Render(change)
            );

            board.OnSelected.AddListener((item, tr) =>
            {
                var flight = item.Value as GameFlight;
                if (flight != null) 
                    Common.View.Windows.ShowByTemplate("Flight", flight);
            });
        }

        private void Update()
        {
            flights?.Update();
        }

        private void Render(IEnumerable<GameFlight> value)
        {
            // Each change replaces the whole item array with one ListViewItem per flight.
            board.Items = value.Select(flight => new ListViewItem(flight)).ToArray();
        }

        bool IsShownState(GameFlight flight)
        {
            return (onlyStates == null || onlyStates.Length == 0
                    || onlyStates.Contains(flight.State));
        }
    }
}
