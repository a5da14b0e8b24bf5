/*
 * Holds a persona constructor layout filled in through the inspector. It has the head, neck, body
 * and photo-point transforms, plus arrays of variant patterns for each face part and for the
 * limbs. The nested serializable types describe those patterns. A ConstructPattern names a variant
 * and lists its point transforms. An EyePattern groups eyes with their brows, extra eye points and
 * mono-brows, and AllEyes flattens these into one list of items.
 */
using System;
using System.Collections.Generic;
using App.DataTypes.Generator;
using UnityEngine;

namespace View {
    public class PersonaConstructorConfiguration : MonoBehaviour, IPersonaConstructorConfiguration {
        [SerializeField] private Transform photoPoint;
        [SerializeField] private Transform head;
        [SerializeField] private ConstructPattern[] nose;
        [SerializeField] private ConstructPattern[] ears;
        [SerializeField] private ConstructPattern[] mouth;
        [SerializeField] private ConstructPattern[] hairFacials;
        [SerializeField] private EyePattern[] eyePatterns;

        [SerializeField] private ConstructPattern[] limbs;

        [SerializeField] private Transform neck;
        [SerializeField] private Transform body;
        public Transform Head => this.head;
        public Transform Neck => this.neck;
        public Transform Body => this.body;
        public Transform PhotoPoint => this.photoPoint;
        public EyePattern[] EyePatterns => this.eyePatterns;
        public ConstructPattern[] Nose => nose;
        public ConstructPattern[] Mouth => mouth;
        public ConstructPattern[] Ears => ears;
        public ConstructPattern[] Limbs => limbs;
        public ConstructPattern[] HairFacials => hairFacials;
        /// <summary>
        /// This is always empty, since this configuration has no piece groups. The auto
        /// configuration builds them from child names instead.
        /// </summary>
        public ConstructPattern[][] Pieces => global::System.Array.Empty<ConstructPattern[]>();
        
        /// <summary>
        /// Marked Serializable, so arrays of this type show in the inspector.
        /// </summary>
        [Serializable]
        public class EyePatternItem {
            [SerializeField]
            public Transform Point;

            [SerializeField]
            public Transform Brow;
            
            /// <summary>
            /// This is -1 for items that AllEyes builds from the plain eye list; extra items keep
            /// their own value.
            /// </summary>
            [SerializeField]
            public int Extra;
        }

        /// <summary>
        /// One eye layout: plain eyes paired with brows by index, extra eye points, and mono-brow
        /// transforms.
        /// </summary>
        [Serializable]
        public class EyePattern {
            [SerializeField] private string uid;

            [SerializeField] private Transform[] eyes;
            [SerializeField] private EyePatternItem[] eyesExtra;

            [SerializeField] private Transform[] brows;
            [SerializeField] private Transform[] monoBrows;

            public string Uid {
                get => this.uid;
                set => this.uid = value;
            }

            public Transform[] Eyes {
                get => eyes;
                set => eyes = value;
            }

            public Transform[] Brows {
                get => brows;
                set => brows = value;
            }

            public Transform[] MonoBrows {
                get => monoBrows;
                set => monoBrows = value;
            }

            public EyePatternItem[] EyesExtra {
                get => eyesExtra;
                set => eyesExtra = value;
            }

            /// <summary>
            /// Builds a new list on each read. It adds one item per non-null eye, paired with the
            /// brow at the same index, then appends every extra item. For example, eyes [A, null,
            /// B] with brows [a, b, c] give (A,a) and (B,c) before the extras. brows must be at
            /// least as long as eyes, and eyesExtra must not be null.
            /// </summary>
            public List<EyePatternItem> AllEyes {
                get {
                    
                    var _items = new List<EyePatternItem>();
                    for (int i = 0; i < this.eyes.Length; i++) {
                        if (this.eyes[i] != null) {
                            _items.Add(new EyePatternItem() {
                                Point = this.eyes[i],
                                Brow = this.brows[i],
                                Extra = -1
                            });
                        }
                    }
                    _items.AddRange(this.eyesExtra);
                    return _items;
                }
            }
        }

        [Serializable]
        public class ConstructPatternPoint {
            public Transform target;
            public string uid;
            /// <summary>
            /// The default of -1 is also what the auto configuration uses for points whose name has
            /// no "-Extra-" part.
            /// </summary>
            public int extra = -1;
        }

        /// <summary>
        /// A named variant of one face part; its point list may be empty.
        /// </summary>
        [Serializable]
        public class ConstructPattern {
            [SerializeField] private string uid;
            [SerializeField] private ConstructPatternPoint[] points;

            public string Uid {
                get => this.uid;
                set => this.uid = value;
            }

            public ConstructPatternPoint[] Points {
                get => this.points;
                set => this.points = value;
            }
        }
    }
}
