/*
 * ScriptableObject asset that bundles a species' name and plural name with its nature, visit
 * script, generation data and appearance. Each nested section starts as a new instance.
 */
using System;
using Common.Types;
using UnityEngine;

namespace App.DataTypes.Alien
{
    [Serializable]
    public class AlienSpeciesSpec : ScriptableObject
    {
        [SerializeField] string _name;
        [SerializeField] string pluralName;
        [SerializeField] AlienSpeciesNature nature = new AlienSpeciesNature();
        [SerializeField] string visitScript;
        [SerializeField] AlienSpeciesData data = new AlienSpeciesData();
        [SerializeField] AlienSpeciesAppearance appearance = new AlienSpeciesAppearance();
        public string Name
        {
            // The getters pass the stored text through L18N.T on each read while the setters store
            // raw text, so reading back a value just set can return its translation.
            get => L18N.T(_name);
            set => _name = value;
        }

        public string PluralName
        {
            get => L18N.T(pluralName);
            set => pluralName = value;
        }

        public AlienSpeciesData Data
        {
            get => data;
            set => data = value;
        }

        public AlienSpeciesAppearance Appearance
        {
            get => appearance;
            set => appearance = value;
        }

        public AlienSpeciesNature Nature
        {
            get => nature;
            set => nature = value;
        }

        public string VisitScript
        {
            get => visitScript;
            set => visitScript = value;
        }
    }
}
