/*
 * Defines an incident spawner asset, created from the Spawners/Incident Spawner menu, whose
 * settings are public inspector fields. These cover enabling, weight, show type and timing,
 * amounts, probability, levels, text variants, images, durations, delays, answers, contexts, begin
 * and end actions, and arguments. Several text and timing fields are arrays of alternatives with
 * one-element defaults. The asset also serves as a link target whose ID comes from its asset name
 * and whose display name is the first title entry.
 */
using Common.GFX;
using Common.Types;
using App.Game.Act;
using App.Game.Context;
using App.Game.Incident;
using System;
using UnityEngine;
using static UnityEngine.Color;
namespace App.DataTypes.Incident
{
    [CreateAssetMenu(fileName = "Incident Spawner", menuName = "Spawners/Incident Spawner", order = 0)]
    public class IncidentSpawnerSpec : ScriptableObject, ILinkable
    {
        #region inspector
        public bool Disabled = false;
        public int Weight = 1000;
        public GameIncidentShowType ShownType = GameIncidentShowType.ANY;
        public GameIncidentShowTime ShowTime = GameIncidentShowTime.EVERY_HOUR;
        public string[] ShownTypeOption = Array.Empty<string>();
        public IncidentSpawnerInitiatorSpec Initiator = null;
        public bool EndAfterShow = true;
        public int Amount = 1;
        public float Probability = 1f;
        public float DufficultLevel = 0.5f;
        public float WowEffectLevel = 0.5f;
        [Tooltip("Available implementations")]
        public string Impl;
        [Tooltip("Any path to star system window sprite or one of a predefined type (see our wiki)")]
        public string Icon;
        /// <summary>
        /// Title, SubTitle, Description and NewsText each default to a single placeholder entry
        /// rather than an empty array.
        /// </summary>
        [Space]
        [Tooltip("Phrase options")]
        public string[] Title = new string[] { "Incident" };
        [Space]
        [Tooltip("Phrase options")]
        public string[] SubTitle = new string[] { "Unknown incident" };
        [Tooltip("Phrase options")]
        [SerializeField]
        public string[] Description = new string[] { "Incident desc" };
        [Tooltip("Incident thrumbnails")]
        [SerializeField]
        public string[] Image = Array.Empty<string>();
        [Tooltip("When waiting a day, this text will be shown on news")]
        [SerializeField]
        public string[] NewsText = new string[] { "News text" };
        [Tooltip("Incident duration")]
        [SerializeField]
        public int[] Duration = new int[] { 1 };
        [Tooltip("Incident delay")]
        [SerializeField]
        public int[] Delay = new int[1] { 0 };
        [Space]
        public IncidentSpawnerAnswerSpec[] Answers;
        [Tooltip("General precondition")]
        [SerializeField]
        public GameContext Context;
        [Tooltip("General preresult")]
        [SerializeField]
        public GameContext EndContext;
        [Tooltip("Actions when incident is displayed")]
        public GameAction BeginAction;
        [Tooltip("Actions when incident is passed")]
        public GameAction EndAction;
        public int OncePerDays = 0;
        [Space]
        public IncidentSpawnerArgumentSpec[] Arguments = Array.Empty<IncidentSpawnerArgumentSpec>();
        #endregion

        #region ILinkable Members
        /// <summary>
        /// Uses the Unity asset name with an incidentSpawner: prefix, so an asset named Storm
        /// yields incidentSpawner:Storm.
        /// </summary>
        public string GetLinkID()
        {
            return $"incidentSpawner:{this.name}";
        }

        public string GetLinkName()
        {
            // Reads the first title option as it is, without localization. Title must have at
            // least one element, or this throws IndexOutOfRangeException.
            return this.Title[0];
        }

        public string GetLinkSignName()
        {
            return this.GetLinkName();
        }

        public Sprite GetLinkIcon()
        {
            return IconPacks.Get("star-sign");
        }

        public Color? GetLinkColor()
        {
            return Color.yellow;
        }
        #endregion ILinkable Implementation
    }
}
