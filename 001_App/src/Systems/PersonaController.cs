/*
 * Drives one on-screen alien persona: idle breathing tweens, a periodic return to the idle
 * emotion, the eye, mouth and animator children, an entrance through an outline copy, shadows and
 * sorting, and the document items it spawns. PersonaResult has to be set first, because that
 * setter builds the speech controller, and StartBreath, Cycle, the emotion switches, ShowDocuments
 * and Dispose all read it. Idle starts a repeating Cycle call and the breath tweens, and StopIdle
 * and Dispose undo them. Once Dispose has run, the disposed flag turns the guarded entry points
 * and the Each helpers into no-ops.
 */
using System;
using System.Collections.Generic;
using App.View.Space;
using App.BehaviourX.Table;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game;
using App.GFX;
using App.View;
using App.View.Table;
using Common;
using Common.Audio;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.UX;
using Common.Unity.Ext;
using DataTypes;
using App.BehaviourX;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace Systems
{
    public class PersonaController : MonoBehaviour
    {
        [SerializeField] private Transform head;

        public Transform Head
        {
            get => head;
            set => head = value;
        }

        [SerializeField] private Transform body;

        public Transform Body
        {
            get => body;
            set => body = value;
        }

        [SerializeField] private Outliner outliner;

        [SerializeField] private SpeechView speechView;

        private Tweener bodyAnim;

        private Tweener headAnim;

        private PersonaResult personaResult;

        public PersonaResult PersonaResult
        {
            get => personaResult;
            set
            {
                personaResult = value;
                // Every assignment builds a new speech controller from the race language and the
                // seed, cast to int. Its onSay callback opens the mouths for 0.75 s through
                // Talk(duration) each time something is said. The value must be non-null, because
                // Race is read here.
                speech = new App.Systems.SpeechController(personaResult.Race.Language, false, 0.6f, (int)value.Seed, transform)
                {
                    onSay = _ => { Talk(0.75f); }
                };
            }
        }

        /// <summary>
        /// Set only by Dispose and never cleared, so a disposed persona cannot be restarted.
        /// </summary>
        private bool disposed;

        #region Speech

        public Outliner Outliner
        {
            get => outliner;
            set => outliner = value;
        }

        private App.Systems.SpeechController speech;

        public App.Systems.SpeechController Speech => speech;

        #endregion

        /// <summary>
        /// Holds the last emotion passed to SwitchToEmotion. Cycle compares it with the race's idle
        /// emotion to decide whether to re-roll the idle look.
        /// </summary>
        private DataTypes.AlienRaceEmotion currentEmotion;

        public DataTypes.AlienRaceEmotion CurrentEmotion => currentEmotion;

        /// <summary>
        /// Cycle first runs after 3 s and then every 3 s until StopIdle or Dispose cancels it. Pass
        /// withEyes false to leave the eye idling alone, as ComeIn does for the outline copy.
        /// </summary>
        public void Idle(bool withEyes = true)
        {
            if (disposed) return;
            
            InvokeRepeating(nameof(Cycle), 3f, 3f);
            
            StartBreath();

            if (withEyes)
            {
                IdleEyes();
            }
            
            EachAnimator(animator => { animator.Play(); });
        }

        /// <summary>
        /// No disposed check is needed here, because EachEye and EachAnimator already return early
        /// after Dispose.
        /// </summary>
        public void StopIdle()
        {
            StopBreath();
            
            CancelInvoke(nameof(Cycle));
            
            EachEye(view => { view.StopIdle(); });
            
            EachAnimator(animator => { animator.Stop(); });
        }

        public void ShowAt(Transform parent)
        {
            this.gameObject.transform.parent = parent;
            // Only x and y are replaced. x becomes 0 and y becomes the persona height, converted
            // from pixels by PixelToRelative, while the local z is kept.
            this.gameObject.transform.localPosition = gameObject.transform.localPosition
                .WithXY(new Vector2(0, PersonaResult.Height).PixelToRelative());
            gameObject.SetActive(true);
        }

        /// <summary>
        /// With an outliner, the persona stays hidden while the outline copy starts at 0.6 scale at
        /// the persona's position. After the delay, the copy grows to full size over 2.5 s with a
        /// motion that depends on the movement kind. It then fades out over 1 s while the real
        /// persona appears where the copy ended, and onDone runs after that second. Without an
        /// outliner, the persona appears at once and onDone runs synchronously.
        /// </summary>
        public void ComeIn(float delay = 0f, Action onDone = null)
        {
            if (outliner)
            {
                gameObject.SetActive(false);

                // If the outline copy carries its own PersonaController, it is made to breathe
                // during the entrance, without eye idling.
                if (outliner.TryGetComponent(out PersonaController dummyPersonaController))
                {
                    dummyPersonaController.Idle(false);
                }

                outliner.gameObject.SetActive(true);
                outliner.transform.position = transform.position;
                outliner.transform.localScale = new Vector2(0.6f, 0.6f);

                IList<TweenerCore<Vector3, Vector3, VectorOptions>> tweenerCores = new List<TweenerCore<Vector3, Vector3, VectorOptions>>();
                
                switch (PersonaResult.Race.Species.Appearance.MovementKind)
                {
                    case AlienRaceMovementKind.FLOATING:
                        // Bobs up 0.2 units and back in 0.25 s steps. Six yoyo loops give three
                        // up-and-down trips, about 1.5 s, ending where they started.
                        tweenerCores.Add(outliner.transform.DOLocalMoveY(0.2f, 0.25f).SetRelative()
                            .SetEase(Ease.Linear).SetLoops(6, LoopType.Yoyo)
                            .SetDelay(delay));
                        break;
                    case AlienRaceMovementKind.CREEPING:
                        // Sways 0.5 units sideways over four 0.5 s yoyo loops, returning to the
                        // start x. The second tween sinks 1 unit over 2.5 s, matching the scale
                        // duration.
                        tweenerCores.Add(outliner.transform.DOLocalMoveX(0.5f, 0.5f).SetRelative()
                            .SetEase(Ease.InOutSine).SetLoops(4, LoopType.Yoyo)
                            .SetDelay(delay));
                        tweenerCores.Add(outliner.transform.DOLocalMoveY(-1f, 2.5f).SetRelative()
                            .SetEase(Ease.Linear)
                            .SetDelay(delay));
                        break;
                }

                // OnPlay runs when the tween actually starts, so the copy comes to the front only
                // once the delay has passed. On completion it moves to the "Face.Outline" layer.
                outliner.transform.DOScale(1f, 2.5f).SetDelay(delay).OnPlay(() => { outliner.ToFront(); }).OnComplete(
                    () =>
                    {
                        outliner.ToLayer("Face.Outline");

                        if (outliner.TryGetComponent(out PersonaController dummyPersonaController))
                        {
                            dummyPersonaController.StopBreath();
                            dummyPersonaController.StopIdle();
                        }

                        outliner.GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer =>
                        {
                            spriteRenderer.DOFade(0f, 1f).Play();
                        });

                        // Kill(false) stops any movement tween still running without jumping it to
                        // its end value. That leaves the copy where it is, and the next line
                        // reuses that position for the persona.
                        tweenerCores.ForEach(core =>
                        {
                            core.Kill(false);
                        });

                        this.gameObject.transform.position = outliner.transform.position;
                        this.gameObject.SetActive(true);

                        // The 1 s timeout matches the 1 s sprite fade, so the copy is deactivated
                        // only after it has faded out.
                        StartCoroutine(Utils.SetTimeout(() =>
                        {
                            outliner.gameObject.SetActive(false);

                            onDone?.Invoke();
                        }, 1f));
                    }).Play();
            }
            else
            {
                gameObject.SetActive(true);
                onDone?.Invoke();
            }
        }

        /// <summary>
        /// Does nothing without a PersonaResult. Each branch starts endless relative tweens on body
        /// and/or head, and StopBreath relies on the stored handles to undo them.
        /// </summary>
        public void StartBreath()
        {
            if (disposed)
            {
                return;
            }
            
            if (personaResult == null)
            {
                return;
            }

            switch (personaResult.Race.Species.Appearance.IdleKind)
            {
                case AlienRaceIdleKind.NONE:
                    break;
                case AlienRaceIdleKind.BREATHING:
                    // Breathing moves the body twice as far as the head (0.125 against 0.0625),
                    // while MOVING uses 0.0625 for both.
                    bodyAnim = body.DOLocalMoveY(0.125f, 1.5f).SetRelative().SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine)
                        .Play();
                    headAnim = head.DOLocalMoveY(0.0625f, 1.5f).SetRelative().SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine)
                        .Play();
                    break;
                case AlienRaceIdleKind.MOVING:
                    bodyAnim = body.DOLocalMoveY(0.0625f, 1.5f).SetRelative().SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine)
                        .Play();
                    headAnim = head.DOLocalMoveY(0.0625f, 1.5f).SetRelative().SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine)
                        .Play();
                    break;
                case AlienRaceIdleKind.HEAD_MOVING:
                    // The body handle is cleared so that StopBreath skips the body for head-only
                    // idles.
                    bodyAnim = null;
                    headAnim = head.DOLocalMoveY(0.0625f, 1.5f).SetRelative().SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine)
                        .Play();
                    break;
                case AlienRaceIdleKind.HEAD_FLYING:
                    bodyAnim = null;
                    // Shakes the head for 2 s with strength 0.4 and vibrato 1, then restarts the
                    // same shake endlessly.
                    headAnim = head.DOShakePosition(2f, 0.4f, 1, 180f).SetRelative().SetLoops(-1, LoopType.Restart)
                        .SetEase(Ease.Linear)
                        .Play();
                    break;
            }
        }

        /// <summary>
        /// Rewind returns head and body to their pre-tween positions before Kill. Without it, the
        /// relative offsets would pile up each time breathing restarts. The root is then snapped to
        /// whole pixels.
        /// </summary>
        public void StopBreath()
        {
            if (bodyAnim != null)
            {
                bodyAnim.Rewind();
                bodyAnim.Kill(false);
                bodyAnim = null;
            }

            if (headAnim != null)
            {
                headAnim.Rewind();
                headAnim.Kill(false);
                headAnim = null;
            }
            
            transform.SnapToPixel();
        }
        
        /// <summary>
        /// Re-applies the idle emotion only while the persona is already idle, which re-rolls its
        /// random eye pose and sprite. Any other emotion stays until something switches it.
        /// </summary>
        private void Cycle()
        {
            if (disposed)
            {
                return;
            }
            
            if (personaResult == null || personaResult.Race == null)
            {
                return;
            }

            if (personaResult.Race.Emotionality == null)
            {
                return;
            }

            if (currentEmotion != personaResult.Race.Emotionality.IdleEmotion)
            {
                return;
            }
            
            SwitchToIdle();
        }

        #region Sprites

        /// <summary>
        /// Only child renderers that are active are visited. Textures are destroyed only for
        /// sprites whose names start with "[recolored", and other textures are left alone. Every
        /// visited renderer then has its sprite cleared.
        /// </summary>
        public void ClearSprites()
        {
            GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer =>
            {
                if (spriteRenderer.sprite != null && spriteRenderer.sprite.name.StartsWith("[recolored"))
                {
                    UnityEngine.Object.DestroyImmediate(spriteRenderer.sprite.texture);
                }
                
                spriteRenderer.sprite = null;
            });
        }

        #endregion
        
        #region Shadows
        
        /// <summary>
        /// An existing SpriteShadow is reused instead of adding a second one, so repeated calls are
        /// harmless. RemoveShadows only disables them, and this method turns them back on.
        /// </summary>
        public void AddShadows()
        {
            GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer =>
            {
                if (!spriteRenderer.TryGetComponent(out SpriteShadow shadow))
                {
                    shadow = spriteRenderer.gameObject.AddComponent<SpriteShadow>();
                }
                
                shadow.Offset = new Vector2(0f, 0.15f);
                shadow.SortingOrderOffset = -15000;
                shadow.enabled = true;
            });
        }

        public void SetSortingLayer(string sortingLayer)
        {
            GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer =>
            {
                spriteRenderer.sortingLayerName = sortingLayer;
            });
        }

        public void RemoveShadows()
        {
            GetComponentsInChildren<SpriteShadow>().ForEach(shadow =>
            {
                shadow.enabled = false;
            });
        }
        
        #endregion
        
        #region Eyes

        public void IdleEyes()
        {
            EachEye(view => { view.Idle(); });
        }

        public void StopIdleEyes()
        {
            EachEye(view => { view.StopIdle(); });
        }

        public void CloseEyes(float speed=0.1f)
        {
            EachEye(view => { view.Blink(speed); });
        }
        
        /// <summary>
        /// Sets each lid straight to UP rather than running a blink.
        /// </summary>
        public void OpenEyes(float speed=0.1f)
        {
            EachEye(view => { view.State = FaceEyeView.LidState.UP; });
        }

        #endregion

        #region Utils
        
        /// <summary>
        /// Looks up the active eye children again on every call, so eyes added or enabled later are
        /// included. The same pattern is used for animators and mouths.
        /// </summary>
        public void EachEye(Action<FaceEyeView> action)
        {
            if (disposed)
            {
                return;
            }
            
            foreach (FaceEyeView view in GetComponentsInChildren<FaceEyeView>())
            {
                action.Invoke(view);
            }
        }
        
        public void EachAnimator(Action<ProcedureSpriteAnimator> action)
        {
            if (disposed)
            {
                return;
            }
            
            foreach (ProcedureSpriteAnimator animator in GetComponentsInChildren<ProcedureSpriteAnimator>())
            {
                action.Invoke(animator);
            }
        }

        public void EachMouth(Action<MouthAnimation> action)
        {
            if (disposed)
            {
                return;
            }
            
            foreach (MouthAnimation mouthAnimation in GetComponentsInChildren<MouthAnimation>())
            {
                action.Invoke(mouthAnimation);
            }
        }
        
        #endregion
        
        #region Mouth

        public void Talk()
        {
            EachMouth(mouthAnimation => { mouthAnimation.Talk(); });
        }

        /// <summary>
        /// Mouths are shut at once, even when there is a delay. They then open after the delay and
        /// shut again after the duration. For example, onSay's Talk(0.75f) opens them now and
        /// closes them 0.75 s later. A pending ShutUp from an earlier call still fires and can
        /// close a newer talk early.
        /// </summary>
        public void Talk(float duration, float delay = 0f)
        {
            if (disposed)
            {
                return;
            }
            
            ShutUp();

            void TalkAndShutUpAfterDuration()
            {
                Talk();
                GM.AfterSeconds(duration, () =>
                {
                    // The persona may have been disposed during the wait, so the mouths are only
                    // touched while it is still alive.
                    if (!disposed)
                    {
                        ShutUp();   
                    }
                });
            }

            if (delay > 0f)
            {
                GM.AfterSeconds(delay, TalkAndShutUpAfterDuration);
            }
            else
            {
                TalkAndShutUpAfterDuration();
            }
        }

        public void ShutUp()
        {
            EachMouth(mouthAnimation => { mouthAnimation.ShutUp(); });
        }

        #endregion

        #region Registry
        
        public void SwitchToAngry()
        {
            SwitchToEmotion(personaResult.Race.Emotionality.AngryEmotion);
        }

        /// <summary>
        /// Picks angry when the roll returns 0 and discontent for any other result.
        /// </summary>
        public void SwitchToAngryOrDiscontent()
        {
            if (GameRandom.Default.Range(0, 2) == 0)
            {
                SwitchToAngry();
            }
            else
            {
                SwitchToDiscontent();
            }
        }

        public void SwitchToJoy()
        {
            SwitchToEmotion(personaResult.Race.Emotionality.JoyEmotion);
        }

        public void SwitchToDiscontent()
        {
            SwitchToEmotion(personaResult.Race.Emotionality.DiscontentEmotion);
        }

        public void SwitchToSuspicion()
        {
            SwitchToEmotion(personaResult.Race.Emotionality.SuspicionEmotion);
        }

        public void SwitchToIdle()
        {
            SwitchToEmotion(personaResult.Race.Emotionality.IdleEmotion);
        }

        /// <summary>
        /// One eye entry is picked at random and applied to every eye, so all eyes show the same
        /// lid state and gaze. Eye sprites are chosen the same way. Eyes must be a non-null list,
        /// while EyeSprites may be null or empty. When MouthEnabled is false, the mouths keep their
        /// previous default sprite.
        /// </summary>
        public void SwitchToEmotion(AlienRaceEmotion emotion)
        {
            currentEmotion = emotion;
            
            if (emotion.Eyes.Count > 0)
            {
                AlienRaceEmotionEye randomEmotionEye = emotion.Eyes[GameRandom.Default.Range(0, emotion.Eyes.Count)];
                EachEye(view =>
                {
                    view.State = randomEmotionEye.LidState;
                    view.LookAt(randomEmotionEye.LookAt);
                });
            }


            if (emotion.EyeSprites != null && emotion.EyeSprites.Length > 0)
            {
                Sprite emotionEyeSprite =
                    emotion.EyeSprites[GameRandom.Default.Range(0, emotion.EyeSprites.Length)];

                EachEye(view => { view.Sprite = emotionEyeSprite; });
            }

            if (emotion.MouthEnabled)
            {
                EachMouth(mouthAnimation => { mouthAnimation.SetDefault(emotion.Mouth.Sprite); });
            }
        }

        #endregion

        #region Documents

        /// <summary>
        /// Holds both instances made for each document, and HideDocuments disposes of them.
        /// </summary>
        private readonly List<TableItem> tableItems = new();

        public void HideDocuments()
        {
            foreach (TableItem item in tableItems)
            {
                item.Dispose();
            }
            
            tableItems.Clear();
        }

        /// <summary>
        /// Clears earlier items first, so repeated calls do not stack copies. For each visit
        /// document it makes a full "surface" view and a small "table" preview, using the race's
        /// custom prefabs where they are set. The two are linked to each other and to the
        /// PersonaDocument. Only the preview goes to transferView, when one is given.
        /// </summary>
        public void ShowDocuments(TableHatchView transferView = null)
        {
            HideDocuments();

            foreach (PersonaDocument personaDocument in personaResult.Visit.Documents)
            {
                StoryDocument doc = personaDocument.Type;
                // Both instances are spawned far off-screen until something places them.
                Vector2 placeholderPos = new(-9999f, -9999f);

                GameObject implementation = doc.Implementation;
                GameObject implementationPreview = doc.ImplementationPreview;
                if (personaResult.Race.TryFindDocumentCustom(doc, out AlienRaceDocumentCustom custom))
                {
                    if (custom.Implementation)
                    {
                        implementation = custom.Implementation;
                    }
                    if (custom.ImplementationPreview)
                    {
                        implementationPreview = custom.ImplementationPreview;
                    }
                }
                
                TableItem view = Instantiate(implementation, placeholderPos, Quaternion.identity)
                    .GetComponent<TableItem>();
                TableItem tableView = Instantiate(implementationPreview, placeholderPos, Quaternion.identity)
                    .GetComponent<TableItem>();

                // Both views share the document asset's name as their Id and differ only by Group.
                view.Id = doc.name;
                view.Group = "surface";
                personaDocument.View = view;
                
                if (view.TryGetComponent(out DocumentRenderer documentRenderer))
                {
                    documentRenderer.StoryDocument = doc;
                    documentRenderer.Apply(personaDocument);
                }

                tableView.Id = doc.name;
                tableView.Group = "table";
                personaDocument.ViewSmall = tableView;
                
                view.AddReference(tableView);
                tableView.AddReference(view);
                
                if (transferView)
                {
                    transferView.Add(tableView);
                }

                view.Document = personaDocument.Type;
                tableView.Document = personaDocument.Type;
                tableItems.Add(view);
                tableItems.Add(tableView);
            }
        }

        #endregion
        
        public void Hide()
        {
            gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Does nothing when called again. The flag is set first, so Cycle and any timers that
        /// check it do nothing from here on. It needs PersonaResult to have been set, because both
        /// speech and personaResult are disposed without null checks. The persona result is
        /// released last, after the documents, outline copy and tweens are torn down.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            
            disposed = true;
            speech.Dispose();
            
            "To OUT persona".Log();
            
            HideDocuments();
            
            if (outliner)
            {
                UnityEngine.Object.DestroyImmediate(outliner.gameObject);
            }

            StopBreath();

            CancelInvoke(nameof(Cycle));

            gameObject.SetActive(false);
            
            personaResult.Dispose();
        }
    }
}
