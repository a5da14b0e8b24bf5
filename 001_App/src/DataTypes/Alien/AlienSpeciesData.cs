/*
 * Per-species generation data: planets, guest types, document sets, resource ranges, sexes, DNA
 * settings, name pools, age and weight ranges, generation attributes and the longest galaxy pass
 * validity period. The field initializers give inspector defaults. Guest-type checks are answered
 * from guestTypes and remembered in a dictionary and four nullable flags for the life of the
 * object; the GuestTypes setter does not reset them. FetchDocuments merges the documents of every
 * set into one array without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story;
using Common.Types;
using UnityEngine;

namespace App.DataTypes.Alien
{
    [Serializable]
    public class AlienSpeciesData
    {
        [SerializeField] List<StoryPlanet> planets = new List<StoryPlanet>();
        [SerializeField] List<StoryEvent.GuestType> guestTypes = new List<StoryEvent.GuestType>();
        [SerializeField] List<StoryDocumentSet> documentSets = new List<StoryDocumentSet>();

        [SerializeField] BehaviourX.GameResourceRanges resources = new BehaviourX.GameResourceRanges();
        /// <summary>
        /// Starts with one default sex entry, coded 'X'.
        /// </summary>
        [SerializeField] AlienSpeciesSex[] sexes = { new AlienSpeciesSex() };
        [SerializeField] AlienSpeciesDna dna = new AlienSpeciesDna();

        /// <summary>
        /// Fallback name pool for sex 'X', with "Unknown" as both the first and the last name.
        /// </summary>
        [SerializeField] AlienSpeciesName[] names =
            { new AlienSpeciesName {Sex = 'X', First = "Unknown", Last = "Unknown"} };

        /// <summary>
        /// Ages default to 18–125, weights to 40–100, and weight deviation to -2 to 2.
        /// </summary>
        [SerializeField] RangeValue age = new RangeValue { min = 18, max = 125 };
        [SerializeField] RangeValue weight = new RangeValue { min = 40, max = 100 };
        [SerializeField] RangeValue weightDeviation = new RangeValue { min = -2, max = 2 };

        /// <summary>
        /// Unlike the other fields, attributes has no initializer.
        /// </summary>
        [SerializeField] AlienRaceGenerationAttribute[] attributes;
        [SerializeField] int galaxyPassValidityPeriodMaximum = 5;

        public int GalaxyPassValidityPeriodMaximum
        {
            get => galaxyPassValidityPeriodMaximum;
            set => galaxyPassValidityPeriodMaximum = value;
        }

        public RangeValue Weight
        {
            get => weight;
            set => weight = value;
        }

        public RangeValue WeightDeviation
        {
            get => weightDeviation;
            set => weightDeviation = value;
        }

        public RangeValue Age
        {
            get => age;
            set => age = value;
        }

        public AlienRaceGenerationAttribute[] Attributes
        {
            get => attributes;
            set => attributes = value;
        }

        public AlienSpeciesSex[] Sexes
        {
            get => sexes;
            set => sexes = value;
        }

        public AlienSpeciesDna Dna
        {
            get => dna;
            set => dna = value;
        }

        public List<StoryEvent.GuestType> GuestTypes
        {
            get => guestTypes;
            set => guestTypes = value;
        }

        /// <summary>
        /// Remembers each guest type's membership after its first lookup, so later calls skip the
        /// list scan.
        /// </summary>
        readonly IDictionary<StoryEvent.GuestType, bool> cacheIsGuestType = new Dictionary<StoryEvent.GuestType, bool>();

        public bool IsGuestType(StoryEvent.GuestType guestType)
        {
            if (cacheIsGuestType.TryGetValue(guestType, out var result))
            {
                return result;
            }

            // The assignment stores and returns the result in one step.
            return cacheIsGuestType[guestType] = guestTypes.Contains(guestType);
        }

        /// <summary>
        /// True when any option matches; an empty array returns false.
        /// </summary>
        public bool IsGuestType(StoryEvent.GuestType[] options)
        {
            foreach (var guestType in options)
            {
                if (IsGuestType(guestType))
                {
                    return true;
                }
            }

            return false;
        }

        public AlienSpeciesName[] Names
        {
            get => names;
            set => names = value;
        }

        bool? isVisitor;
        /// <summary>
        /// Each flag is filled on first read from IsGuestType; the VISITER member name is used as
        /// declared.
        /// </summary>
        public bool IsVisitor => isVisitor ?? (isVisitor = IsGuestType(StoryEvent.GuestType.VISITER)).Value;

        bool? isWorker;
        public bool IsWorker => isWorker ?? (isWorker = IsGuestType(StoryEvent.GuestType.WORKER)).Value;

        bool? isParasite;
        public bool IsParasite => isParasite ?? (isParasite = IsGuestType(StoryEvent.GuestType.PARASITE)).Value;

        bool? isMonster;
        public bool IsMonster => isMonster ?? (isMonster = IsGuestType(StoryEvent.GuestType.MONSTER)).Value;

        public List<StoryPlanet> Planets
        {
            get => planets;
            set => planets = value;
        }

        public BehaviourX.GameResourceRanges Resources
        {
            get => resources;
            set => resources = value;
        }

        public List<StoryDocumentSet> DocumentSets
        {
            get => documentSets;
            set => documentSets = value;
        }

        /// <summary>
        /// A HashSet drops documents that appear in more than one set; the array's order follows
        /// the set's enumeration.
        /// </summary>
        public StoryDocument[] FetchDocuments()
        {
            var documents = new HashSet<StoryDocument>();
            documentSets.ForEach(set =>
            {
                set.Documents.ForEach(document => { documents.Add(document); });
            });
            return documents.ToArray();
        }
    }
}
