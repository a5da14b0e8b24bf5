/*
 * Records for each appearance feature whether it may vary, as serialized booleans with get/set
 * properties, plus two per-piece flag arrays. Costume, costume skin, hair color and head style
 * default to true, all other single flags default to false, and both arrays stay null until
 * assigned. GetInversion builds a complementary instance by negating the flags.
 */
using System;
using UnityEngine;

namespace App.DataTypes.Alien
{
    [Serializable]
    public class AlienRaceVariability
    {
        [SerializeField]
        private bool skin;
        [SerializeField]
        private bool costume = true;
        [SerializeField]
        private bool costumeSkin = true;
        [SerializeField]
        private bool hair;
        [SerializeField]
        private bool hairColor = true;
        [SerializeField]
        private bool head;
        [SerializeField]
        private bool headStyle = true;
        [SerializeField]
        private bool limb;
        [SerializeField]
        private bool eye;
        [SerializeField]
        private bool ear;
        [SerializeField]
        private bool earPattern;
        [SerializeField]
        private bool nose;
        [SerializeField]
        private bool mouth;

        /// <summary>
        /// Indexed per piece rather than per feature, and GetInversion does not read it.
        /// </summary>
        [SerializeField]
        private bool[] pieces;
        [SerializeField]
        private bool[] piecePatterns;

        public bool Skin { get => this.skin; set => this.skin = value; }
        public bool Costume { get => this.costume; set => this.costume = value; }
        public bool CostumeSkin { get => this.costumeSkin; set => this.costumeSkin = value; }
        public bool Hair { get => this.hair; set => this.hair = value; }
        public bool HairColor { get => this.hairColor; set => this.hairColor = value; }
        public bool Head { get => this.head; set => this.head = value; }
        public bool HeadStyle { get => this.headStyle; set => this.headStyle = value; }
        public bool Limb { get => this.limb; set => this.limb = value; }
        public bool Eye { get => this.eye; set => this.eye = value; }
        public bool Ear { get => this.ear; set => this.ear = value; }
        public bool EarPattern { get => this.earPattern; set => this.earPattern = value; }
        public bool Nose { get => this.nose; set => this.nose = value; }
        public bool Mouth { get => this.mouth; set => this.mouth = value; }
        public bool[] Pieces { get => this.pieces; set => this.pieces = value; }
        public bool[] PiecePatterns { get => this.piecePatterns; set => this.piecePatterns = value; }

        /// <summary>
        /// Creates a new instance in which each of the thirteen scalar flags is the negation of
        /// this one's. Pieces and piecePatterns are not carried over, so the result keeps them
        /// null. With the defaults, the inverse has skin, hair, head and the other default-false
        /// flags set to true, and costume, costumeSkin, hairColor and headStyle set to false. This
        /// instance is left unchanged.
        /// </summary>
        public AlienRaceVariability GetInversion()
        {
            AlienRaceVariability ret = new AlienRaceVariability
            {
                skin = !this.skin,
                costume = !this.costume,
                costumeSkin = !this.costumeSkin,
                hair = !this.hair,
                hairColor = !this.hairColor,
                head = !this.head,
                headStyle = !this.headStyle,
                limb = !this.limb,
                eye = !this.eye,
                ear = !this.ear,
                earPattern = !this.earPattern,
                nose = !this.nose,
                mouth = !this.mouth
            };
            return ret;
        }
    }
}
