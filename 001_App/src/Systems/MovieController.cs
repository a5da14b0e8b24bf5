/*
 * Plays a StoryMovie one step at a time. Each step first clears the previous one (prefab, cut
 * scene, image fade, text panel), then shows its visual object, then types its text. These phases
 * are chained through onDone/onShown callbacks, so each phase starts only when the tween or scene
 * transition before it has ended. Update turns input into finishing the running animation, and
 * advances only when nothing is animating. stepIndex tracks progress; after the last step the
 * movie's FinishAction loads a scene, chains another movie, or raises the MovieFinish events once.
 */
using System;
using System.Linq;
using App.DataTypes.Story;
using App.Game;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.GFX;
using Common.Input;
using Common.Types;
using Common.Unity.Ext;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace App.Systems {
    public class MovieController : MonoBehaviour {
        [SerializeField]
        private StoryMovie movie;

        /// <summary>
        /// Setting a movie resets the step position and finish flag through Rewind but does not
        /// start playback; ShowNextStep follows the assignment with Play.
        /// </summary>
        public StoryMovie Movie {
            get => movie;
            set {
                movie = value;
                Rewind();
            }
        }
        
        [SerializeField]
        private SFX typingSound;

        [SerializeField]
        private Canvas canvas;

        [SerializeField]
        private TextMeshProUGUI uiText;

        [SerializeField]
        private RectTransform uiTextBackground;

        [SerializeField]
        private Image uiImage;

        [SerializeField]
        private Button uiNextBtn;

        [SerializeField]
        private Transform personaSpawn;

        [SerializeField]
        private MovieSkipButton uiSkipBtn;

        /// <summary>
        /// Destroyed in Awake, and only when a MovieDirector supplies the movie to play.
        /// </summary>
        [SerializeField]
        private GameObject[] unloadOnStartPlay;

        /// <summary>
        /// Destroyed when this controller itself is destroyed, for example when the movie scene is
        /// unloaded.
        /// </summary>
        [SerializeField]
        private GameObject[] unloadOnFinishPlay;

        /// <summary>
        /// While true, Update ignores every key and action press; MovieSkipButton sets it while the
        /// pointer hovers the skip button, so clicking skip does not also advance a step.
        /// </summary>
        public bool CursorBusy { get; set; }

        /// <summary>
        /// -1 means no step has been shown yet; ShowNextStep pre-increments it, so the first step
        /// shown is index 0.
        /// </summary>
        private int stepIndex = -1;

        /// <summary>
        /// textAnim and imageAnim are non-null only while their tween runs, because the OnComplete
        /// callbacks reset them. Update uses them to decide whether input completes an animation or
        /// advances.
        /// </summary>
        private Tween textAnim;
        private Tween imageAnim;
        
        private global::Systems.CutScene lastCutScene;

        private GameObject prefabObject;

        private BehaviourX.PersonaResult persona;

        private bool skiped;

        /// <summary>
        /// Keeps the MovieFinish events from being raised again when input arrives after the last
        /// step with FinishAction NONE; Rewind clears it.
        /// </summary>
        private bool finishSignalled;
        
        protected void Awake() {
            MovieDirector md;
            // When a registered MovieDirector is showing a movie, that movie replaces the
            // serialized one and the start-play objects are removed; otherwise the movie set in
            // the inspector plays.
            if (Dependency.TryGet(out md) && md.CurrentMovie) {
                movie = md.CurrentMovie;
                unloadOnStartPlay?.ForEach(DestroyImmediate);
            }
        }

        protected void Start() {
            if (canvas) {
                Camera cc = canvas.worldCamera;
                // A camera registered through Dependency is preferred, with Camera.main as the
                // fallback; a child named "UiCamera" under it takes over the canvas when present.
                if (!Dependency.TryGet(out cc)) {
                    cc = Camera.main;
                }
                Camera canCam;
                if (cc && cc.transform.TryFindDeepChild("UiCamera", out canCam)) {
                    canvas.worldCamera = canCam;
                } else {
                    canvas.worldCamera = cc;
                }
            }
            
            if (uiImage) {
                uiImage.gameObject.SetActive(false);
                uiImage.sprite = null;
            }

            if (uiTextBackground) {
                // The text panel starts collapsed to zero height so ShowText can grow it with
                // DOScaleY.
                uiTextBackground.transform.localScale = new Vector3(1f, 0f, 1f);
            }

            if (uiNextBtn) {
                uiNextBtn.onClick.AddListener(() => {});
            }

            Play();
        }

        protected void OnDestroy() {
            unloadOnFinishPlay?.ForEach(DestroyImmediate);
        }

        protected void Update() {
            if (CursorBusy) {
                return;
            }
            // The order decides what one press does: finish the panel scale, then finish typing,
            // else the image fade, else open a pending cut scene, and only otherwise advance.
            // Completing with true runs OnComplete callbacks, so the onShown chain still fires and
            // a second press moves on.
            if (Input.anyKeyDown || UniInput.IsActionDown()) {
                if (uiTextBackground) {
                    uiTextBackground.DOComplete(true);
                }

                if (textAnim != null) {
                    textAnim?.Complete(true);
                } else if (imageAnim != null) {
                    imageAnim?.Complete(true);
                } else if (lastCutScene != null && lastCutScene.IsNotOpened()) {
                    lastCutScene.Complete();
                } else {
                    ShowNextStep();
                }
            }
        }

        /// <summary>
        /// Each branch ends by invoking onShown, either at once or when its fade, prefab Show or
        /// cut-scene opening finishes.
        /// </summary>
        private void ShowObject(StoryMovieStep step, Action onShown = null) {
            switch (step.Kind) {
                case StoryMovieStepKind.PREFAB: {
                    if (step.Prefab) {
                        // Spawned beside the image in the same UI parent, and kept in prefabObject
                        // so Clear can hide and destroy it.
                        prefabObject = Instantiate(step.Prefab, uiImage.transform.parent);
                        if (prefabObject.TryGetComponent(out StoryMovieStepObject smso)) {
                            smso.Show(onShown);
                        } else {
                            onShown?.Invoke();
                        }
                    } else {
                        onShown?.Invoke();
                    }
                    break;
                }
                case StoryMovieStepKind.IMAGE_TEXT: {
                    // When the step shows the sprite already on screen, the image is left as is
                    // with no fade, so the picture carries across steps.
                    if (step.Image != uiImage.sprite) {
                        // Alpha is zeroed before activation so the new sprite fades in from
                        // invisible over 0.75 s.
                        uiImage.color = uiImage.color.WithAlpha(0f);
                        uiImage.gameObject.SetActive(true);
                        uiImage.sprite = step.Image;
                        uiImage.SetNativeSize();

                        imageAnim = uiImage
                            .DOFade(1f, 0.75f)
                            .SetEase(Ease.OutQuad)
                            .OnComplete(() => {
                                imageAnim = null;
                                onShown?.Invoke();
                            })
                            .Play();
                    } else {
                        onShown?.Invoke();
                    }
                    break;
                }
                case StoryMovieStepKind.ANIMATION_TEXT: {
                    if (uiImage.TryGetComponent(out ProcedureSpriteAnimator animator)) {
                        // Frame lists are compared element by element; an identical animation
                        // keeps running untouched.
                        if (animator.Frames.SequenceEqual(step.Frames)) {
                            onShown?.Invoke();
                        } else {
                            animator.Stop();
                            uiImage.color = uiImage.color.WithAlpha(0f);
                            uiImage.gameObject.SetActive(true);
                            // The first frame is shown still during the fade, and the animator
                            // receives the frames and starts playing only once the fade completes.
                            uiImage.sprite = step.Frames[0];
                            uiImage.SetNativeSize();

                            imageAnim = uiImage
                                .DOFade(1f, 0.75f)
                                .SetEase(Ease.OutQuad)
                                .OnComplete(() => {
                                    imageAnim = null;
                                    animator.Frames = step.Frames;
                                    animator.FrameTime = step.FrameTime;
                                    animator.Play();
                                    onShown?.Invoke();
                                })
                                .Play();
                        }
                    } else {
                        onShown?.Invoke();
                    }

                    break;
                }
                case StoryMovieStepKind.SCENE_TEXT: {
                    if (step.CutScene != string.Empty) {
                        if (uiImage) {
                            uiImage.gameObject.SetActive(false);
                        }
                        
                        // The cut scene loads additively with its own 2D physics scene. Because
                        // loading finishes on a later frame, CutScene.Current is read after a 0.05
                        // s timeout.
                        SceneManager.LoadScene(step.CutScene, new LoadSceneParameters(LoadSceneMode.Additive, LocalPhysicsMode.Physics2D));
                        StartCoroutine(Utils.SetTimeout(() => {
                            lastCutScene = global::Systems.CutScene.Current;
                            lastCutScene.CleanUp();
                            // onShown is deferred until the cut scene reports it has opened.
                            lastCutScene.Open(() => onShown?.Invoke());
                        }, 0.05f));
                    } else {
                        onShown?.Invoke();
                    }
                    break;
                }
                // PREVIOUS keeps whatever the prior step displayed; Clear also leaves it in place
                // for this kind.
                case StoryMovieStepKind.PREVIOUS: {
                    onShown?.Invoke();
                    break;
                }
                default: {
                    // All other kinds hide the image.
                    if (uiImage) {
                        uiImage.gameObject.SetActive(false);
                    }
                    onShown?.Invoke();
                    break;
                }
            }
        }

        private void ShowText(StoryMovieStep step, Action onShown = null) {
            if (uiText && step.Text.Length > 0) {
                TweenCallback onComplete = () => {
                    string text = L18N.ExprOrT(step.Text);
                    // Typing takes 0.015 s per character of the localized text. For example, 200
                    // characters give 3 s of typing after a 0.25 s delay, and the same duration
                    // drives the persona's Talk.
                    float endValue = text.Length * 0.015f;
                    // A persona that exists but is not on screen is placed at personaSpawn and set
                    // idle before it starts talking.
                    if (persona != null && !persona.IsShown()) {
                        persona.ShowAt(personaSpawn.transform.position);
                        persona.Controller.Idle();
                    }
                    persona?.Controller.Talk(endValue);
                    uiText.text = " ";
                    // The looped typing sound is tied to the text object. Any playing instance is
                    // stopped first so loops do not stack, and it is stopped again when typing
                    // completes.
                    if(typingSound) {
                        SFX.StopPlaying(uiText.gameObject);
                        typingSound.Play(new DmPlayRequest {
                            Context = uiText.gameObject,
                            Loop = true
                        });
                    }
                    textAnim = uiText
                        .DOText(text, endValue)
                        .SetDelay(0.25f)
                        .SetEase(Ease.OutQuad)
                        .OnComplete(() => {
                            textAnim = null;
                            if (uiTextBackground) {
                                // The layout is rebuilt once the final text is in place so the
                                // panel fits it.
                                LayoutRebuilder.ForceRebuildLayoutImmediate(uiTextBackground);
                            }
                            SFX.StopPlaying(uiText.gameObject);
                            onShown?.Invoke();
                        })
                        .Play();
                };
                // The panel regrows from zero height except on PREVIOUS steps, which keep it open;
                // typing starts together with the scale tween, not after it.
                if (uiTextBackground && step.Kind != StoryMovieStepKind.PREVIOUS) {
                    uiTextBackground.transform.localScale = new Vector3(1f, 0f, 1f);
                    uiTextBackground
                        .DOScaleY(1f, 0.25f)
                        .SetEase(Ease.OutQuad)
                        .Play();
                    onComplete();
                } else {
                    onComplete();
                }
            } else {
                onShown?.Invoke();
            }
        }

        /// <summary>
        /// The text empties at once while the panel collapses over 0.35 s, and onDone runs when the
        /// collapse ends. Without a panel, onDone runs immediately.
        /// </summary>
        private void ClearText(Action onDone = null) {
            if (uiTextBackground) {
                uiTextBackground
                    .DOScaleY(0f, 0.35f)
                    .OnComplete(() => onDone?.Invoke())
                    .Play();
            }

            if (uiText) {
                uiText.text = "";
            }

            if (!uiTextBackground) {
                onDone?.Invoke();
            }
            // textAnim is dropped so Update no longer treats typing as in progress.
            textAnim = null;
        }
        
        /// <summary>
        /// forStep is the step about to be shown; Clear uses it to decide what may stay on screen.
        /// </summary>
        private void Clear(Action onDone = null, StoryMovieStep forStep = null) {
            if (uiNextBtn) {
                uiNextBtn.gameObject.SetActive(false);
            }

            if (uiSkipBtn) {
                uiSkipBtn.gameObject.SetActive(movie.SkipAvailable);
            }
            
            // For a PREVIOUS step only the text is emptied; the prefab, image, cut scene and panel
            // all stay, and onDone runs immediately.
            if (forStep != null && forStep.Kind == StoryMovieStepKind.PREVIOUS) {
                if (uiText) {
                    uiText.text = "";
                }
                onDone?.Invoke();
                return;
            }
            
            // The field is cleared before hiding so the next step can spawn its prefab while the
            // old one plays its hide; onDone does not wait for that hide.
            if (prefabObject != null) {
                var oldPrefab = prefabObject;
                prefabObject = null;
                if (oldPrefab.TryGetComponent(out StoryMovieStepObject smso)) {
                    smso.Hide(() => {
                        DestroyImmediate(oldPrefab);
                    });
                } else {
                    DestroyImmediate(oldPrefab);
                }
            }

            if (lastCutScene != null) {
                // A cut scene is closed and destroyed first, then the text panel collapses, and
                // only then does onDone run.
                lastCutScene.Close(() => {
                    Destroy(lastCutScene.gameObject);
                    lastCutScene = null;
                    ClearText(() => {
                        onDone?.Invoke();    
                    });
                });
            } else {
                // Any sprite animation is paused. The image fades out over 0.4 s unless the next
                // step shows the same sprite, in which case only the text is cleared.
                if (uiImage.sprite != null) {
                    if (uiImage.TryGetComponent(out ProcedureSpriteAnimator animator)) {
                        animator.Pause();
                    }
                    if (forStep == null || forStep.Image == null || forStep.Image != uiImage.sprite) {
                        imageAnim = uiImage
                            .DOFade(0f, 0.4f)
                            .SetEase(Ease.OutQuad)
                            .OnComplete(() => {
                                ClearText(() => {
                                    // imageAnim is reset only after the panel collapse, so Update
                                    // treats fade and collapse as one animation and does not
                                    // advance during it.
                                    imageAnim = null;
                                    onDone?.Invoke();
                                });
                            })
                            .Play();
                    } else {
                        ClearText(onDone);
                    }
                } else {
                    ClearText(onDone);
                }
            }
        }

        /// <summary>
        /// The sequence is Clear, then ShowObject, then ShowText, then the next button, then
        /// onShown; each stage runs only from the previous one's callback.
        /// </summary>
        private void Show(StoryMovieStep step, Action onShown = null) {
            Clear(() => {
                ShowObject(step, () => {
                    ShowText(step, () => {
                        if (uiNextBtn) {
                            uiNextBtn.gameObject.SetActive(true);
                        }
                        if (uiNextBtn && movie.FinishAction != StoryMoveFinishAction.NONE) {
                            uiNextBtn.gameObject.SetActive(true);
                        }
                        onShown?.Invoke();
                    });
                });
            }, step);
        }

        /// <summary>
        /// Called by the skip button with true. Finish records the flag on the movie, clears the
        /// current step and raises the finish events without showing the remaining steps.
        /// </summary>
        public void Finish(bool skipped = false) {
            movie.Skipped = skipped;
            Clear(() => {
                // The event carrying the movie's name lets listeners wait for one specific movie,
                // while the generic event is the one MovieDirector listens for.
                GM.Trigger("MovieFinish-"+movie.name, movie);
                GM.Trigger("MovieFinish", movie);
            });
        }

        private void ShowNextStep(Action onShown = null) {
            if (uiSkipBtn) {
                uiSkipBtn.gameObject.SetActive(movie.SkipAvailable);
            }
            
            if (HasNextStep()) {
                var step = movie.Steps[++stepIndex];
                Show(step, onShown);
            } else {
                // All steps have been shown, so the movie's FinishAction decides what follows.
                if (movie.FinishAction == StoryMoveFinishAction.LOAD_SCENE) {
                    Clear(() => {
                        SceneManager.LoadScene(movie.FinishScene);
                        onShown?.Invoke();
                    });
                } else if (movie.FinishAction == StoryMoveFinishAction.SHOW_MOVIE) {
                    Clear(() => {
                        // The Movie setter rewinds, so Play starts the chained movie from its
                        // first step.
                        Movie = movie.FinishMovie;
                        Play();
                        onShown?.Invoke();
                    });
                } else {
                    if (!finishSignalled) {
                        finishSignalled = true;
                        GM.Trigger("MovieFinish-"+movie.name, movie);
                        GM.Trigger("MovieFinish", movie);
                    }
                    onShown?.Invoke();
                }
            }
        }

        public void Rewind() {
            stepIndex = -1;
            finishSignalled = false;
        }

        public void Play() {
            bool tellerEnabled = movie.TellerEnabled;
            
            if (uiSkipBtn != null) {
                uiSkipBtn.gameObject.SetActive(true);
            }
            
            ShowNextStep();
        }

        public bool HasNextStep() {
            // Checks whether a step exists after stepIndex. With 3 steps, index 1 gives 2 <= 2 and
            // returns true, while index 2 returns false. An empty Steps array gives 0 <= -1, so
            // Play goes straight to the finish action.
            return stepIndex + 1 <= (movie.Steps.Length - 1);
        }
    }
}
