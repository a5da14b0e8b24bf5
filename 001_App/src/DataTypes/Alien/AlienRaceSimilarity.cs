/*
 * Stores serialized float weights for individual appearance features, an optional per-piece weight
 * array and two diversity settings, all exposed through plain get/set properties. Most weights
 * have nonzero defaults, but eyeColor, brow, mouth, nose, limb, earPattern and limbPattern start
 * at zero, and pieces stays null until assigned. The only computed member turns a subset of the
 * weights into a rounded percentage string.
 */
using System;
using UnityEngine;
namespace App.DataTypes.Alien
{
    [Serializable]
    public class AlienRaceSimilarity
    {
        [SerializeField]
        private float skin = 0.15f;
        [SerializeField]
        private float costume = 0.3f;
        [SerializeField]
        private float costumeSkin = 0.1f;
        [SerializeField]
        private float hair = 0.1f;
        [SerializeField]
        private float hairColor = 0.03f;
        [SerializeField]
        private float head = 0.1f;
        [SerializeField]
        private float eyeColor;
        [SerializeField]
        private float brow;
        [SerializeField]
        private float mouth;
        [SerializeField]
        private float nose;
        [SerializeField]
        private float limb;

        [SerializeField]
        private float eye = 0.02f;
        [SerializeField]
        private float ear = 0.01f;

        [SerializeField]
        private float earPattern;
        [SerializeField]
        private float eyePattern = 0.03f;
        [SerializeField]
        private float limbPattern;
        [SerializeField]
        private float[] pieces;
        /// <summary>
        /// Defaults to 0.35. This value and the queue size of 7 below are kept apart from the
        /// per-feature weights and do not enter the summed percentage.
        /// </summary>
        [SerializeField]
        private float diversityMaxSimilarity = 0.35f;
        [SerializeField]
        private int diversityQueueSize = 7;

        public float Skin { get => this.skin; set => this.skin = value; }
        public float Costume { get => this.costume; set => this.costume = value; }
        public float CostumeSkin { get => this.costumeSkin; set => this.costumeSkin = value; }
        public float Hair { get => this.hair; set => this.hair = value; }
        public float HairColor { get => this.hairColor; set => this.hairColor = value; }
        public float Head { get => this.head; set => this.head = value; }
        public float Limb { get => this.limb; set => this.limb = value; }
        public float Eye { get => this.eye; set => this.eye = value; }
        public float Brow { get => this.brow; set => this.brow = value; }
        public float Ear { get => this.ear; set => this.ear = value; }
        public float Mouth { get => this.mouth; set => this.mouth = value; }
        public float EyePattern { get => this.eyePattern; set => this.eyePattern = value; }
        public float EarPattern { get => this.earPattern; set => this.earPattern = value; }
        public float LimbPattern { get => this.limbPattern; set => this.limbPattern = value; }
        public float DiversityMaxSimilarity { get => this.diversityMaxSimilarity; set => this.diversityMaxSimilarity = value; }
        public int DiversityQueueSize { get => this.diversityQueueSize; set => this.diversityQueueSize = value; }
        public float EyeColor { get => this.eyeColor; set => this.eyeColor = value; }
        public float[] Pieces { get => this.pieces; set => this.pieces = value; }
        public float Nose { get => this.nose; set => this.nose = value; }

        /// <summary>
        /// Adds thirteen of the weights, leaving out eyeColor, brow, nose, pieces and the diversity
        /// settings, then scales by 100 and rounds to the nearest integer. With the defaults,
        /// 0.15+0.3+0.1+0.1+0.03+0.1+0.02+0.01+0.03 = 0.84, giving "84%".
        /// </summary>
        private string GetSum()
        {
            return Mathf.RoundToInt((this.skin + this.costume + this.costumeSkin + this.hair + this.hairColor + this.head + this.eye + this.ear + this.mouth + this.limb + this.eyePattern + this.earPattern + this.limbPattern) * 100f).ToString() + "%";
        }
    }
}
