/*
 * Stores an editor-created costume asset: a title, base and frontend sprites, neck and arm sprites
 * including an angry arm variant, a female value, and color data made of input colors, skin
 * variants and a default variant for the mini form.
 */
using System.Collections.Generic;
using static App.DataTypes.AlienRace;
using UnityEngine;

namespace DataTypes {
    [CreateAssetMenu(fileName = "Costume", menuName = "Alien Race/Costume", order = 31)]
    public class AlienRaceCostume : ScriptableObject {
        [SerializeField] private string title;
        /// <summary>
        /// The @ prefix lets the C# keyword base serve as the field name; Base reads it.
        /// </summary>
        [SerializeField] private Sprite @base;
        [SerializeField] private Sprite baseFrontend;
        [SerializeField] private bool openedNeck;
        [SerializeField] private Sprite neck;
        [SerializeField] private Sprite arms;
        [SerializeField] private Sprite angryArms;
        [SerializeField] private float female;

        [SerializeField] private List<Color> colorIn;
        [SerializeField] private List<SkinSpec> colorVariants;
        [SerializeField] private SkinSpec miniColorDefaultVariant;

        public string Title => title;
        public Sprite Base => @base;
        public Sprite BaseFrontend => baseFrontend;
        public bool OpenedNeck => openedNeck;
        public Sprite Neck => neck;
        public Sprite Arms => arms;
        public Sprite AngryArms => angryArms;

        public List<Color> ColorIn => colorIn;
        public List<SkinSpec> ColorVariants => colorVariants;
        public SkinSpec MiniColorDefaultVariant => miniColorDefaultVariant;

        public float Female => female;
    }
}
