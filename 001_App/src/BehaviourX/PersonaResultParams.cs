/*
 * Serializable value type holding a persona result's integer part selections, pattern indices,
 * sizes and two flip flags, plus five integer arrays for extra eye, ear and limb parts, pieces and
 * piece patterns. Because it is a struct, copying it copies only the array references, so editing
 * an element of eyeExtra or pieces through one copy shows up in every copy.
 */
using System;
using App.DataTypes.Generator;
using App.Game;
using Newtonsoft.Json;
using UnityEngine;
using View;

namespace App.BehaviourX
{
    [Serializable]
    public struct PersonaResultParams
    {
        public int skin;
        public int head;
        public int headStyle;
        public int costume;
        public int costumeSkin;
        public int limb;
        public int limbPattern;
        public int neck;
        public int hair;
        public int hairFront;
        public int hairFacial;
        public int hairColor;
        public int ear;
        public int earDistance;
        public int eye;
        public int eyeDistance;
        public int eyeColor;
        public int pupil;
        public int brow;
        public int nose;
        public int mouth;
        public int mouthAnim;
        public int eyePattern;
        public int nosePattern;
        public int mouthPattern;
        public int earPattern;
        public int hairFacialPattern;
        public int spaceStationView;
        /// <summary>
        /// A default-constructed value leaves these array fields null.
        /// </summary>
        public int[] eyeExtra;
        public int[] earExtra;
        public int[] limbExtra;
        public int[] pieces;
        public int[] piecePatterns;
        public int height;
        public int neckHeight;
        public int hairBaseOffset;
        public bool hairFrontFlipped;
        public bool hairBaseFlipped;
    }
}
