/*
 * Serializable inspector data describing how a flight's radio signal is presented. Most settings
 * are arrays rather than single values, so one spec can hold several alternatives. The four flag
 * arrays with initializers start with one false entry, while the character, race, station,
 * retry-count, message and answer arrays stay null until assigned. Priority and FinishAction are
 * single values.
 */
using App.DataTypes.Story;
using App.Game.Act;
using App.Game.Radio;
using System;
using UnityEngine;
namespace App.DataTypes.Flight
{
    [Serializable]
    public class FlightSignalSpawnerSpec
    {
        [Tooltip("Signal priority level. Determines if it will always be played or MAIL_ONLY.")]
        public GameRadioSignalPriority Priority;
        /// <summary>
        /// Initialized to a single false element rather than null, so one entry exists without any
        /// inspector edits.
        /// </summary>
        [Tooltip("If unavailable, messages can be heard even without waiting for a call")]
        public bool[] Hidden = new bool[1];
        [Tooltip("If true, player will be notified that the flight has arrived")]
        public bool[] OnLanding = new bool[1];
        [Tooltip("Can the player reject the caller if the call channel is full")]
        public bool[] RejectDisabled = new bool[1];
        [Tooltip("Allow the player to read this signal in their communications mail after listening to the call.")]
        public bool[] SendMailRecord = new bool[1];
        [Tooltip("Character of the caller.")]
        public StoryCharacter[] PilotCharacter;
        [Tooltip("Character species.")]
        public AlienRace[] PilotRace;
        [Tooltip("Character station.")]
        public bool[] PilotOnStation;
        [Tooltip("Determine how many attempts (try counts) would be given related to 'CallTryCount' while messsage is not yet heard.")]
        public int[] AdditionalCallTryCount;
        /// <summary>
        /// Jagged, as an array of string arrays, and ReCallMessages and RejectMessages below use
        /// the same shape.
        /// </summary>
        [Tooltip("Main call speech variants. This speech can be rejected.")]
        public string[][] Messages;
        [Tooltip("If a channel was occupied or speech was dismissed, the caller makes another try to announce their arrival.")]
        public string[][] ReCallMessages;
        [Tooltip("Speech if rejected.")]
        public string[][] RejectMessages;
        [Tooltip("If true, speech will be heard even without channel answer.")]
        public bool[] AutoAnswer;
        [Tooltip("If true, speech heard even on incomming call.")]
        public bool[] AutoFastAnswer;
        [Tooltip("Actions after speech is over.")]
        public GameAction FinishAction;
    }
}
