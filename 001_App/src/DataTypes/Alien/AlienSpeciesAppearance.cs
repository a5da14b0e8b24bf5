/*
 * Groups a species' appearance settings: a height range, the variability flags, the similarity
 * weights, the configurability flag, and the movement and idle kinds. Each nested object is
 * created by its field initializer, so a new instance starts with non-null parts unless a setter
 * replaces them with null.
 */
using Common.Types;
using System;
using UnityEngine;

namespace App.DataTypes.Alien
{
    [Serializable]
    public class AlienSpeciesAppearance
    {
        /// <summary>
        /// Both bounds default to 0, which gives a zero-width range until it is set in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private RangeValue height = new RangeValue()
        {
            min = 0,
            max = 0
        };

        [SerializeField]
        private AlienRaceVariability variability = new AlienRaceVariability();
        [SerializeField]
        private AlienRaceSimilarity similarity = new AlienRaceSimilarity();

        [SerializeField]
        private AlienRaceConfigurability configurability = new AlienRaceConfigurability();

        [SerializeField]
        private AlienRaceMovementKind movementKind;
        /// <summary>
        /// Defaults to BREATHING, whereas movementKind takes the enum's default value.
        /// </summary>
        [SerializeField]
        private AlienRaceIdleKind idleKind = AlienRaceIdleKind.BREATHING;

        public RangeValue Height { get => this.height; set => this.height = value; }
        public AlienRaceVariability Variability { get => this.variability; set => this.variability = value; }
        public AlienRaceSimilarity Similarity { get => this.similarity; set => this.similarity = value; }
        public AlienRaceConfigurability Configurability { get => this.configurability; set => this.configurability = value; }
        public AlienRaceMovementKind MovementKind { get => this.movementKind; set => this.movementKind = value; }
        public AlienRaceIdleKind IdleKind { get => this.idleKind; set => this.idleKind = value; }
    }
}
