/*
 * Runs the bedtime screen while the universe stays paused. Awake saves the lit room, blanket and
 * hand sprites so that TurnOn and HandsOn can put them back. PrepareSleeping shows a message and
 * starts raising the blanket. One second later it plays the hands animation and swaps in the dark
 * sprites, and at 1.2 seconds it calls StartSleeping by name. FinishSleeping then shows the
 * end-of-sleep buttons. The chill-zone button appears only while days remain, and the constructor
 * button only once the universe has the "constructor" element opened.
 */
using System;
using Common;
using Common.Unity.Attributes;
using App.Game;
using Common.DI;
using App.Game.Achievement;
using App.GFX;
using Common.Audio;
using Common.GFX;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace App.Systems {
    public partial class GameInSleepController : AbstractGameScreenController {
        /// <summary>
        /// Only this binding is marked Required; the renderers and buttons below are each
        /// null-checked before use.
        /// </summary>
        [Member("ProtagonistSpawn", Required = true)]
        private Transform protagonistSpawnPoint;
        [Member("room")]
        private SpriteRenderer room;
        [Member("blanket")]
        private SpriteRenderer blanket;
        [Member("hands")]
        private SpriteRenderer hands;
        /// <summary>
        /// These three fields all use the "hands" key and differ only in the component type they
        /// ask for.
        /// </summary>
        [Member("hands")]
        private SpriteRecolor handsRecolor;
        [Member("hands")]
        private SpriteAnimation handsAnimator;
        [Member("floor")]
        private SpriteRenderer floor;
        [Member("DailyReportButton")]
        private Button dailyReportButton;
        [Member("NextDayButton")]
        private Button nextDayButton;
        [Member("ChillZoneButton")]
        private Button chillZoneButton;
        [Member("ConstructorButton")]
        private Button constructorButton;

        /// <summary>
        /// Only the dark sprites are serialized; the lit ones are read from the scene in Awake.
        /// </summary>
        [SerializeField]
        private Sprite turnOffSprite;
        [SerializeField]
        private Sprite turnOffBlanketSprite;
        [SerializeField]
        private SFX turnOffSound;
        [SerializeField]
        private SFX blanketSound;

        private readonly Inject<GameUniverse> universe;
        private readonly Inject<GameProtagonist> protagonist;

        private Sprite handsSprite;
        private Sprite turnOnSprite;
        private Sprite turnOnBlanketSprite;
        private Vector2 blanketPosition;
        private bool _handRecolored;
        private Sprite originalHandSprite;
        private Sprite[] originalHandSprites;

        public override bool UniversePaused => true;

        protected override void Awake() {
            base.Awake();
            
            // Falls back to an empty array when there is no animator, so originalHandSprites is
            // never null.
            originalHandSprites = handsAnimator == null ? Array.Empty<Sprite>() : handsAnimator.Sprites;
            originalHandSprite = hands == null ? null : hands.sprite;

            // These captures must run before TurnOff replaces the sprites, or TurnOn would restore
            // the dark ones.
            if (blanket) {
                blanketPosition = blanket.transform.position;
                turnOnBlanketSprite = blanket.sprite;
            }

            if (room) {
                turnOnSprite = room.sprite;
            }
            
            if (hands) {
                handsSprite = hands.sprite;
            }
        }

        protected override void ToExit() {
            
        }

        public void PrepareSleeping() {
            ShowMessage();
            
            if (blanket) {
                // SetRelative makes 2.1 an offset, so a blanket at y = -3 ends at y = -0.9 after
                // 1.1 seconds.
                blanket.transform.DOMoveY(2.1f, 1.1f).SetRelative().Play();
                if (blanketSound) {
                    blanketSound.PlayOnce();
                }
            }
            
            // HandsOff and TurnOff both fire at one second, just before the 1.1 s blanket tween
            // ends, and StartSleeping 0.2 s after them.
            Invoke(nameof(HandsOff), 1);
            Invoke(nameof(TurnOff), 1);
            Invoke("StartSleeping", 1.2f);
        }

        public void HandsOff() {
            if (handsAnimator) {
                handsAnimator.Animate();
            }
        }
        
        /// <summary>
        /// Puts back the hand sprite captured in Awake, and only does so when an animator is bound.
        /// </summary>
        public void HandsOn() {
            if (handsAnimator) {
                hands.sprite = handsSprite;
            }
        }

        public void TurnOff() {
            // Each swap needs both the renderer and a replacement sprite; if either is missing,
            // that renderer stays lit.
            if (room && turnOffSprite) {
                room.sprite = turnOffSprite;
            }
            
            if (blanket && turnOffBlanketSprite) {
                blanket.sprite = turnOffBlanketSprite;
            }

            if (turnOffSound) {
                turnOffSound.PlayOnce();
            }
        }
        
        /// <summary>
        /// Reverses TurnOff's sprite swaps with the Awake captures, but plays no sound.
        /// </summary>
        public void TurnOn() {
            if (room && turnOnSprite) {
                room.sprite = turnOnSprite;
            }
            
            if (blanket && turnOnBlanketSprite) {
                blanket.sprite = turnOnBlanketSprite;
            }
        }
        
        [OnAction("ChillZoneButton")]
        public void ChillZone() {
            Navigator.Current.Navigate("home");
        }
        
        [OnAction("ConstructorButton")]
        public void Constructor() {
            Navigator.Current.Navigate("constructor");
        }
        
        public void FinishSleeping() {
            if (dailyReportButton) {
                dailyReportButton.gameObject.SetActive(true);
            }
            
            if (nextDayButton) {
                nextDayButton.gameObject.SetActive(true);
            }

            if (chillZoneButton) {
                // With DayLeft at 0 the chill-zone button stays hidden; with DayLeft at 2 it is
                // shown.
                chillZoneButton.gameObject.SetActive(Deps.Universe.Get.DayLeft > 0);
            }
            
            // Shown only when the universe reports the "constructor" element as opened.
            if (constructorButton) {
                constructorButton
                    .gameObject
                    .SetActive(
                        Deps.Universe
                            .Apply((it) => it.IsOpenedElement("constructor"), false));
            }
        }
    }
}
