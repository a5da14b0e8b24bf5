/*
 * Serializable state of one flight: its kind, request radio signal, origin planet, state and
 * spawner spec, a set of int times and day counts, the persona groups it may carry, a weight
 * limit, ship, cargo inventory and cost, the actions run on accept or reject, and a Silent flag.
 */
using System;
using App.BehaviourX;
using App.DataTypes.Flight;
using App.DataTypes.Story;
using App.Game.Act;
using App.Game.Flight;
using App.Game.Inventory;

namespace App.DB.Data {

    [Serializable]
    public class GameFlightData {
        public string Uid;
        public GameFlightKind Kind;
        public GameFlightRadioSignal RequestRadioSignal;
        public int FlightTime;
        public StoryPlanet From;
        public GameFlightState State;
        public FlightSpawnerSpec Spawner;
        public int DepartingTime;
        public int AvailableDuration;
        public int AvailableTime;
        public int FlyingTime;
        public int FlyingDay;
        public int FlightDays;
        public GameFlightPersonaData[] Personas;
        public int MaxWeight;
        public string SpaceShip;
        public GameInventoryData Inventory;
        public GameResources Cost;
        public GameAction RejectAction;
        public GameAction AcceptAction;
        public bool Silent;
    }
}
