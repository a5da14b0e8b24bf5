/*
 * Serializable data for one answer an incident offers: title parts, action names, a result text, a
 * resource cost range, a probability that defaults to 1 and a cancel flag.
 */
using System;
using App.BehaviourX;
using App.Game.Context;
using Common.Ext;
using UnityEngine;

namespace App.DataTypes.Incident {
    /// <summary>
    /// Spec of the incident answer
    /// </summary>
    [Serializable]
    public class IncidentSpawnerAnswerSpec {
        public GameContext Context;
        public string[] Title;
        public string[] Actions = Array.Empty<string>();
        public string ResultText;
        public GameResourceRanges Cost;
        public float Probability = 1.0f;
        [Space] public bool Cancel;
    }
}
