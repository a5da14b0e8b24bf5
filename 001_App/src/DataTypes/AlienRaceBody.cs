/*
 * Serializable data for an alien race's body, set in the Unity inspector and read through
 * read-only getters. The ScriptableObject holds neck height bounds, neck sprite pairs, costumes, a
 * main limb set and extra limb sets, plus parallel skin and hair tables of input colors, specs, a
 * display name and a default variant name. The list getters return the asset's own list instances,
 * so any change a caller makes to them changes the shared asset. New assets are made from the
 * editor's "Alien Race/Body" menu.
 */
using System;
using System.Collections.Generic;
using static App.DataTypes.AlienRace;
using Cinemachine;
using UnityEngine;

namespace DataTypes
{
    /// <summary>
    /// One neck option with a regular sprite and a seamless sprite variant.
    /// </summary>
    [Serializable] public class AlienRaceNeck
    {
        [SerializeField] Sprite sprite;
        [SerializeField] Sprite spriteSeamLess;

        public Sprite Sprite => sprite;
        public Sprite SpriteSeamLess => spriteSeamLess;
    }
    
    [CreateAssetMenu(fileName = "Body", menuName = "Alien Race/Body", order = 31)]
    public class AlienRaceBody : ScriptableObject 
    {
        [SerializeField] int minNeckHeight;
        /// <summary>
        /// A new asset starts with a neck height range of 0 to 10 until it is edited in the
        /// inspector.
        /// </summary>
        [SerializeField] int maxNeckHeight = 10;
        [SerializeField] List<AlienRaceNeck> necks;
        [SerializeField] List<AlienRaceCostume> costumes;

        [SerializeField] AlienRaceBodyParts limbs;
        [SerializeField] List<AlienRaceBodyParts> limbsExtra; 

        [SerializeField] List<Color> skinColorIn;
        [SerializeField] List<SkinSpec> skins;
        /// <summary>
        /// Skin and hair names default to "Skin" and "Hair" when not overridden in the inspector.
        /// </summary>
        [SerializeField] string skinName = "Skin";
        [SerializeField] string skinDefaultVariantName = "";

        [SerializeField] List<Color> hairColorIn;
        [SerializeField] List<SkinSpec> hairColors;
        [SerializeField] string hairName = "Hair";
        [SerializeField] string hairDefaultVariantName = "";


        public List<AlienRaceNeck> Necks => necks;
        public List<AlienRaceCostume> Costumes => costumes;
        
        public AlienRaceBodyParts Limbs => limbs;
        public List<AlienRaceBodyParts> LimbsExtra => limbsExtra;
        
        public int MaxNeckHeight => maxNeckHeight;
        public int MinNeckHeight => minNeckHeight;

        public List<Color> SkinColorIn => skinColorIn;
        public List<SkinSpec> Skins => skins;
        
        public string SkinName => skinName;
        public string HairName => hairName;

        public string SkinDefaultVariantName => skinDefaultVariantName;
        public string HairDefaultVariantName => hairDefaultVariantName;

        public List<Color> HairColorIn => hairColorIn;
        public List<SkinSpec> HairColors => hairColors;
    }
}
