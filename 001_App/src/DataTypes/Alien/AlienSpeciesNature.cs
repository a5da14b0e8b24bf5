/*
 * Serializable species behaviour settings: a visit-day range that defaults to 10–20, a
 * VisitDaysInfinity flag, and lists of traits and invalid traits.
 */
using System;
using App.DataTypes.Trait;
using Common.Types;
using UnityEngine;

namespace App.DataTypes.Alien
{
    [Serializable]
    public class AlienSpeciesNature
    {
        [SerializeField] RangeValue visitDays = new RangeValue { min = 10, max = 20 };
        [SerializeField] bool visitDaysInfinity = false;
        /// <summary>
        /// Both trait lists start as empty arrays rather than null.
        /// </summary>
        [SerializeField] PersonaTrait[] traits = Array.Empty<PersonaTrait>();
        [SerializeField] PersonaTrait[] invalidTraits = Array.Empty<PersonaTrait>();

        public PersonaTrait[] Traits
        {
            get => traits;
            set => traits = value;
        }

        public RangeValue VisitDays
        {
            get => visitDays;
            set => visitDays = value;
        }

        public bool VisitDaysInfinity
        {
            get => visitDaysInfinity;
            set => visitDaysInfinity = value;
        }

        public PersonaTrait[] InvalidTraits
        {
            get => invalidTraits;
            set => invalidTraits = value;
        }
    }
}
