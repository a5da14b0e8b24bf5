/*
 * Builds the same persona configuration by searching the child hierarchy for fixed names, each
 * time a property is read. Single parts and face-part patterns are cached by name after their
 * first lookup. Eye patterns are rebuilt from the hierarchy on every read. Each lookup runs
 * through Dispatcher.Apply, and its result is returned. PersonaConstructorConfigurationItem
 * markers on children can rename a pattern or mark a leaf as empty.
 */
using System.Collections.Generic;
using App.DataTypes.Generator;
using Common.Unity;
using Common.Unity.Ext;
using UnityEngine;

namespace View {
    public class PersonaConstructorConfigurationAuto : MonoBehaviour, IPersonaConstructorConfiguration {
        public Transform Head => this.FindPart("Head");
        public Transform Neck => this.FindPart("Neck");
        public Transform Body => this.FindPart("Body");
        public Transform PhotoPoint => this.FindPart("PhotoPoint");

        private PersonaConstructorConfiguration.EyePattern[] eyePatterns = null;

        public PersonaConstructorConfiguration.EyePattern[] EyePatterns => this.FindEyePatterns();

        public PersonaConstructorConfiguration.ConstructPattern[] Nose => this.FindPattern("Nose");
        public PersonaConstructorConfiguration.ConstructPattern[] Mouth => this.FindPattern("Mouth");
        public PersonaConstructorConfiguration.ConstructPattern[] Ears => this.FindPattern("Ear-Pattern");
        public PersonaConstructorConfiguration.ConstructPattern[] Limbs => this.FindPattern("Limb-Pattern");
        public PersonaConstructorConfiguration.ConstructPattern[] HairFacials => this.FindPattern("Hair-Facial");
        public PersonaConstructorConfiguration.ConstructPattern[][] Pieces => this.FindPatterns("Piece");

        /// <summary>
        /// These caches are keyed by the searched name, and entries are never removed, so hierarchy
        /// changes after a lookup are not seen.
        /// </summary>
        private readonly Dictionary<string, Transform> cache = new Dictionary<string, Transform>();

        private readonly Dictionary<string, PersonaConstructorConfiguration.ConstructPattern[]> cachePatterns =
            new Dictionary<string, PersonaConstructorConfiguration.ConstructPattern[]>();

        private Transform FindPart(string nm) {
            if (this.cache.TryGetValue(nm, out var _part)) {
                return _part;
            }

            return Dispatcher.Apply(() => this.cache[nm] = this.transform.FindDeepChild(nm));
        }

        /// <summary>
        /// Collects numbered groups until the first name that yields nothing. For example, with
        /// Piece-0, Piece-1 and Piece-3 present, there are two groups, and Piece-3 is never
        /// reached.
        /// </summary>
        private PersonaConstructorConfiguration.ConstructPattern[][] FindPatterns(string nm) {
            var _result = new List<PersonaConstructorConfiguration.ConstructPattern[]>();
            for (var _i = 0; _i < int.MaxValue; _i++) {
                var _items = this.FindPattern(nm + "-" + _i);
                if (_items == null || _items.Length == 0) {
                    break;
                }

                _result.Add(_items);
            }

            return _result.ToArray();
        }

        private PersonaConstructorConfiguration.ConstructPattern[] FindPattern(string nm) {
            if (this.cachePatterns.TryGetValue(nm, out var _part)) {
                return _part;
            }

            return Dispatcher.Apply(() => {
                var _items = this.transform.FindDeepChildAll(nm, true);
                var _pieces = new PersonaConstructorConfiguration.ConstructPattern[_items.Count];
                var _index = 0;
                foreach (var _piece in _items) {
                    var _config = new PersonaConstructorConfiguration.ConstructPattern();
                    _pieces[_index++] = _config;
                    // Without a marker component, a new item with default fields is used: not
                    // empty, and with no custom uid.
                    var _item = _piece.GetComponent<PersonaConstructorConfigurationItem>();
                    if (_item == null) {
                        _item = new PersonaConstructorConfigurationItem();
                    }

                    // A leaf match becomes a one-point pattern aimed at itself, or a pattern with
                    // no points if it is marked empty. A match with children gets one point per
                    // direct child.
                    if (_piece.childCount == 0) {
                        if (!_item.Empty) {
                            _config.Points = new[] {
                                new PersonaConstructorConfiguration.ConstructPatternPoint() { target = _piece }
                            };
                        }
                        else {
                            _config.Points = new PersonaConstructorConfiguration.ConstructPatternPoint[0];
                        }
                    }
                    else {
                        _config.Points = new PersonaConstructorConfiguration.ConstructPatternPoint[_piece.childCount];
                        for (var _i = 0; _i < _piece.childCount; _i++) {
                            var _pt = _piece.GetChild(_i);
                            var _extra = -1;
                            // The number after the last '-' becomes extra: "-Extra-2" gives 2. A
                            // text that fails to parse leaves 0, and names without "-Extra-" keep
                            // -1.
                            if (_pt.name.Contains("-Extra-")) {
                                int.TryParse(_pt.name.Substring(_pt.name.LastIndexOf('-') + 1), out _extra);
                            }

                            _config.Points[_i] = new PersonaConstructorConfiguration.ConstructPatternPoint() {
                                target = _pt,
                                uid = _pt.GetComponent<PersonaConstructorConfigurationItem>()?.CustomUid,
                                extra = _extra
                            };
                        }
                    }

                    // _index was already incremented, so the numbering starts at pattern_1. A
                    // non-empty custom uid replaces it.
                    _config.Uid = "pattern_" + _index;
                    if (!string.IsNullOrEmpty(_item.CustomUid)) {
                        _config.Uid = _item.CustomUid;
                    }
                }

                return this.cachePatterns[nm] = _pieces;
            });
        }

        private PersonaConstructorConfiguration.EyePattern[] FindEyePatterns() {
            return Dispatcher.Apply(() => {
                var _eyePatterns = this.transform.FindDeepChildAll("Eye-Pattern", true);
                var _items = new PersonaConstructorConfiguration.EyePattern[_eyePatterns.Count];
                var _index = 0;
                foreach (var _eyePattern in _eyePatterns) {
                    var _item = _items[_index++] = new PersonaConstructorConfiguration.EyePattern();
                    _item.Eyes = _eyePattern.FindDeepChildAll("Eye", false)
                        .ToArray();
                    _item.Brows = new Transform[_item.Eyes.Length];
                    _item.MonoBrows = _eyePattern.FindDeepChildAll("Brow-Mono", false)
                        .ToArray();

                    // There is one brow slot per eye, each holding the "Brow" found under that
                    // eye. This keeps the index pairing that AllEyes relies on.
                    for (var _i = 0; _i < _item.Brows.Length; _i++) {
                        _item.Brows[_i] = _item.Eyes[_i].FindDeepChild("Brow");
                    }

                    var _eyesExtra = _eyePattern.FindDeepChildAll("Eye-Extra", true);
                    _item.EyesExtra = new PersonaConstructorConfiguration.EyePatternItem[_eyesExtra.Count];
                    for (var _i = 0; _i < _eyesExtra.Count; _i++) {
                        var _pt = _eyesExtra[_i];
                        // Extras default to 0 here, not the -1 that FindPattern uses.
                        var _extra = 0;
                        if (_pt.name.Contains("-Extra-")) {
                            int.TryParse(_pt.name.Substring(_pt.name.LastIndexOf('-') + 1), out _extra);
                        }

                        _item.EyesExtra[_i] = new PersonaConstructorConfiguration.EyePatternItem() {
                            Point = _pt,
                            Extra = _extra,
                            Brow = _pt.FindDeepChild("Brow")
                        };
                    }

                    // Uids run from pattern_1, and eye patterns take no custom override.
                    _item.Uid = "pattern_" + _index;
                }

                return this.eyePatterns = _items;
            });
        }
    }
}
