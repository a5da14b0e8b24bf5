/*
 * Plays the TV news screen as a timed script of queued actions. OnNavigate sets up the host, a
 * random background and an optional intro pane, then queues an intro step and a "next news" step.
 * Update waits out each action's delay and then carries it out. An action can speak a line, show
 * the intro, show the next TV-news incident or the goodbye, or apply an incident; the script
 * pauses while an incident with answers waits on its window. Showing an incident queues its lines
 * and an apply step, and applying it queues another "next" step, so the queue runs through pending
 * TV-news incidents. Skip empties the queue, applying incidents at once, and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game;
using App.Game.Achievement;
using App.Game.Incident;
using App.GFX;
using App.View;
using Common;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.UX;
using Common.View;
using DG.Tweening;
using Debug = UnityEngine.Debug;
using Ease = DG.Tweening.Ease;
using Random = UnityEngine.Random;
using Sequence = DG.Tweening.Sequence;
using L18N = Common.Types.L18N;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.Systems {
    /// <summary>
    /// One script step, run after waiting Delay seconds. Update handles whatever fields are set in
    /// this order: message, intro, next, incident.
    /// </summary>
    public class GameOnTVControllerScriptAction {
        public string Message;
        public float Delay;
        public bool Intro;
        public bool Next;
        public GameIncident Incident;
    }

    public class GameOnTVController : AbstractGameScreenController {
        [SerializeField]
        private Transform tvHostPosition;

        [SerializeField]
        private StoryCharacter tvHostCharacter;

        [SerializeField]
        private DialogueView dialogueView;

        [SerializeField]
        private RectTransform newsCard;
        
        [SerializeField]
        private RectTransform newsTitle;
        
        [SerializeField]
        private RectTransform introPane;

        [SerializeField]
        private SFX introSound;

        [SerializeField]
        private Button skipButton;
        
        [SerializeField, Space]
        private GameObject[] backgrounds;

        private GamePersonaVisit tvHostVisit;
        /// <summary>
        /// The ShowTypeOption of the incident found on arrival, or "" when there is none. It is
        /// searched for "silent", "random", "short" and "no_skip".
        /// </summary>
        private string option;

        private readonly Queue<GameOnTVControllerScriptAction> script = new();

        /// <summary>
        /// Update does nothing while this is false; it is cleared during incident windows, on skip
        /// and on leave.
        /// </summary>
        private bool active;
        private float delayTime = 0;
        
        /// <summary>
        /// The dequeued action waiting for delayTime to run out.
        /// </summary>
        private GameOnTVControllerScriptAction scriptAction;

        /// <summary>
        /// Set only by a user skip, not by the automatic Skip(false) after the goodbye, and reset
        /// on each arrival.
        /// </summary>
        private bool skipped = false;
        
        public override bool UniversePaused => true;

        public override bool ExitOnCancelHotKey => false;

        public bool Skipped => skipped;

        [OnAction("SkipButton")]
        private void SkipButton() {
            Skip();
        }
        
        private void Skip(bool withFlag=true) {
            // The screen-name check turns a late call into a no-op, for example the delayed
            // Skip(false) after the user already skipped, so navigation back happens only once.
            if (!IsShowing()) {
                return;
            }

            if (withFlag) {
                skipped = true;
            }
            
            active = false;
            introPane.DOKill();
            // Draining runs only the incident and next actions and drops queued lines, so each
            // remaining incident is begun without its broadcast. Actions that ApplyIncident adds
            // during the loop are picked up by the same loop.
            ShowNextNews();
            while (script.TryDequeue(out var action)) {
                if (action.Incident != null) {
                    ApplyIncident(action.Incident);
                }
                else if (action.Next) {
                    ShowNextNews();
                }
            }
            script.Clear();
            
            Navigator.Current.NavigatePrevious();
        }

        private bool IsShowing() {
            return Navigator.Current.CurrentScreen.Name == "tv";
        }

        /// <summary>
        /// Example: an action with Delay 1.5 is dequeued and sets delayTime to 1.5; once frame
        /// times add up to 1.5 s it runs, and the next action is dequeued in the same frame. Any
        /// overshoot is dropped, because delayTime is reassigned rather than added to.
        /// </summary>
        private void Update() {
            if (!active)
                return;

            delayTime -= Time.deltaTime;
            if (delayTime <= 0) {
                if (scriptAction != null) {
                    string message = scriptAction.Message;
                    if (message != null) {
                        message = L18N.Expr(message);
                        // The host's name is substituted after localization, so translated lines
                        // can use the placeholder too.
                        message = message.Replace("[[Reporter.FullName]]", tvHostVisit.FullName);
                        if (!string.IsNullOrWhiteSpace(message)) {
                            tvHostVisit.Speech.Say(message, null, dialogueView);
                        }
                    }

                    if (scriptAction.Intro) {
                        ShowNewsIntro();
                    }
                    
                    if (scriptAction.Next) {
                        // When no TV-news incident is left, the host says goodbye.
                        if (!ShowNextNews()) {
                            ShowNewsBye();
                        }
                    }
                    
                    if (scriptAction.Incident != null) {
                        var incident = scriptAction.Incident;
                        // An incident with answers stops the script until the "Incident" window
                        // returns. It is then applied and the script resumes; the chosen result is
                        // not read here.
                        if (incident.Answers != null && incident.Answers.Length > 0) {
                            active = false;
                            
                            Windows.ShowByTemplate("Incident", incident)
                                .OnResult(result => {
                                    ApplyIncident(incident);
                                    active = true;
                                });
                        }
                        else {
                            ApplyIncident(incident);
                        }
                    }
                    
                    scriptAction = null;
                }

                // Also starts the script: on the first active frame scriptAction is null and
                // delayTime is 0, so the first action is dequeued at once.
                if (script.TryDequeue(out var action)) {
                    delayTime = action.Delay;
                    scriptAction = action;
                }
            }
        }

        public override void OnNavigate(NavigatorScreen previous) {
            base.OnNavigate(previous);
            skipped = false;

            // Also stores tvHostVisit, which the script methods and Staring read.
            var visit = DeterminateTvHostVisit();

            // Every background is hidden and then one random one is shown.
            backgrounds.ForEach(it => it.SetActive(false));
            GameRandom.Default.OneOf(backgrounds).SetActive(true);

            if (dialogueView) {
                dialogueView.Clear();
            }

            if (newsCard) {
                newsCard.gameObject.GetComponentOrCreate<CanvasGroup>().alpha = 0;
            }
            
            if (newsTitle) {
                newsTitle.gameObject.GetComponentOrCreate<CanvasGroup>().alpha = 0;
            }

            visit.Result.ShowAt(tvHostPosition.position);
            visit.Controller.Idle(true);
            
            // This incident drives the sound choice, the intro title and the options for the whole
            // show.
            var incident = GameStoryteller.Get().NextNewIncident();
            this.option = incident?.ShowTypeOption ?? "";

            string pane = this.option;
            
            bool playSound = true;

            // "silent" takes priority over "random"; "random" gives a 50% chance. Without sound
            // the intro pane is not shown either.
            if (pane.Contains("silent")) {
                playSound = false;
            } else if (pane.Contains("random")) {
                playSound = GameRandom.Default.IsTrue(0.5f);
            }

            float showIntroDelay = 0;

            if (skipButton != null) {
                skipButton.gameObject.SetActive(false);
            }
            
            if (introSound && playSound) {
                GM.AfterSeconds(0.25f, () => {
                    introSound.Play(gameObject);
                });
            }

            if (introPane && playSound) {
                if (introPane.TryFindDeepChild<TMP_Text>("SubTitle", out var subTitle)) {
                    // The date is the default subtitle and is replaced by the incident's title
                    // when there is one.
                    subTitle.text = GameDate.Now.ToString("yyyy-MM-dd");
                    if (incident != null && !string.IsNullOrWhiteSpace(incident.Title)) {
                        subTitle.text = incident.Title.ExprOrT();
                        LayoutRebuilder.ForceRebuildLayoutImmediate(
                            subTitle.transform.parent.GetComponent<RectTransform>());
                    }
                }

                CanvasGroup cg = introPane.GetComponent<CanvasGroup>();
                cg.alpha = 1;
                introPane.gameObject.SetActive(true);
                // showIntroDelay becomes the latest end (duration plus delay) of the child tweens.
                // For tweens ending at 1.2 s and 2.0 s it is 2.0; the pane fades over 2 s starting
                // at 2.5 s, and showIntroDelay rises to 4.5, so staring starts 6 to 7 s in.
                var animations = introPane.GetComponentsInChildren<DOTweenAnimation>();
                foreach (var animation in animations) {
                    animation.DORewind();
                    animation.DOPlay();

                    var maxDelay = animation.duration + animation.delay;
                    if (maxDelay > showIntroDelay) {
                        showIntroDelay = maxDelay;
                    }
                }

                cg.DOFade(0, 2f)
                    .SetDelay(showIntroDelay + 0.5f)
                    .OnComplete(() => {
                        introPane.gameObject.SetActive(false);
                    });

                showIntroDelay += 2.5f;
            }

            Invoke(nameof(Staring), showIntroDelay + Random.Range(1.500f, 2.500f));

            // Short shows leave out the intro step and show the first news after 1.5 s instead of
            // 0.3 s.
            var showShortType = option.Contains("short");

            if (!showShortType) {
                this.script.Enqueue(new GameOnTVControllerScriptAction() {
                    Intro = true,
                    Delay = UnityEngine.Random.Range(1.500f, 2.500f)
                });
            }

            this.script.Enqueue(new GameOnTVControllerScriptAction()
                {Next = true, Delay = showShortType ? 1.5f : 0.3f});

            active = true;
        }

        private void Say(string phrase, float delay = 0) {
            script.Enqueue(new GameOnTVControllerScriptAction() {Message = phrase, Delay = delay});
        }

        private void ShowNewsIntro() {
            // A short show has no welcome delay.
            var shortType = option.Contains("short");
            
            if (skipButton != null) {
                // The skip button appears only once the intro runs, and never with "no_skip".
                skipButton.gameObject.SetActive(!option.Contains("no_skip"));
            }

            Say(L18N.T_RandomOfSerial("gm.news.welcome.phrase", 1, tvHostVisit.FullName), shortType ? 0f : 1.5f);
        }

        /// <summary>
        /// Short shows drop the farewell lines and close after 0.5 s; others close 3.8 to 4.5 s
        /// after the lines are queued, measured from this call.
        /// </summary>
        private void ShowNewsBye() {
            var shortType = option.Contains("short");

            if (!shortType) {
                Say(L18N.T_RandomOfSerial("gm.news.no-news.phrase", 1, tvHostVisit.FullName), 0f);
                Say(L18N.T_RandomOfSerial("gm.news.bye.phrase", 1), GameRandom.Default.OneOf(2f, 1.7f, 1.6f, 1.5f, 2.1f, 2.2f));   
            }
            
            float delaySec = GameRandom.Default.OneOf(4.5f, 4f, 4.25f, 3.8f);

            if (shortType) {
                delaySec = 0.5f;
            }
            
            GM.AfterSeconds(delaySec, () => {
                // Passing false leaves skipped unset, so Skipped reports only user skips.
                Skip(false);
            });
        }

        private void ShowNewsIncident(GameIncident incident) {
            var messages = incident.NewsText
                .Select(L18N.Expr)
                .Select(incident.ReplaceVars)
                .ToArray();

            var image = IconPacks.Get(incident.Image, null);
            var title = incident.ReplaceVars(L18N.Expr(incident.Title));
            var description = incident.ReplaceVars(incident.Impl?.GetTitleInfoText() ?? L18N.Expr(incident.Description));
            
            if (newsTitle) {
                newsTitle.DOKill();
                // The title strip is shown only when the incident's icon is found.
                newsTitle.gameObject.SetActive(image);
                if (image) {
                    var cg = newsTitle.gameObject.GetComponentOrCreate<CanvasGroup>();
                    cg.alpha = 0;
                    cg.DOFade(1, 0.5f).SetDelay(0.5f).Play();
                    if (newsTitle.TryFindDeepChild<TMP_Text>("Title", out var titleText)) {
                        titleText.DOKill();
                        // The text is reset to a space so DOText types the new title from empty
                        // over 0.5 s, after a 1 s delay.
                        titleText.text = " ";
                        titleText
                            .DOText(title, 0.5f)
                            .SetDelay(1)
                            .SetEase(Ease.Linear);
                    }
                    
                    if (newsTitle.TryFindDeepChild<TMP_Text>("Description", out var descriptionText)) {
                        descriptionText.DOKill();
                        descriptionText.text = " ";
                        descriptionText
                            .DOText(description, 0.5f)
                            .SetDelay(1)
                            .SetEase(Ease.Linear);
                    }
                }
            }

            if (newsCard) {
                newsCard.DOKill();
                var cg = newsCard.gameObject.GetComponentOrCreate<CanvasGroup>();
                cg.alpha = 0;
                // The card fades in after 1 s, or after 2.5 s when there is an image, so the title
                // strip appears first.
                cg.DOFade(1, 1).SetDelay(1 + (image ? 1.5f : 0)).Play();
                if (newsCard.TryFindDeepChild<TMP_Text>("Text", out var text)) {
                    // The card shows either the text or the image, never both.
                    text.gameObject.SetActive(!image);
                    text.text = title.Bolded().Sized(14);
                    if (!string.IsNullOrWhiteSpace(description)) {
                        text.text += "\n\n" + description;
                    }
                }
                
                if (newsCard.TryFindDeepChild<Image>("Image", out var image1)) {
                    image1.gameObject.SetActive(image);
                    image1.sprite = image;
                    image1.SetNativeSize();
                }
            }

            foreach (var message in messages) {
                var delay = 0f;
                
                // A blank line acts as a pause scaled by its length: three spaces give 0.5 + 3 ×
                // 0.5 = 2 s. Any other line waits 1.75 s.
                if (message.Trim() == "") {
                    delay = (0.5f + (message.Length * 0.5f));
                }
                else {
                    delay = 1.75f;
                }
                
                Say(L18N.Expr(message), delay);
            }

            // The period line is added only for incidents lasting more than one unit.
            if (incident.Duration > 1) {
                Say(L18N.T("gm.news.period.phrase", incident.Duration.Bolded()), 2f);
            }

            // The apply step waits 3.5 s after the last queued line.
            script.Enqueue(new GameOnTVControllerScriptAction {Delay = 3.5f, Incident = incident});
        }

        private void ApplyIncident(GameIncident incident) {
            if (newsCard) {
                newsCard.gameObject.GetComponentOrCreate<CanvasGroup>().DOFade(0, 1).Play();
            }
            
            // The title strip is faded only if it was shown.
            if (newsTitle && newsTitle.gameObject.activeInHierarchy) {
                newsTitle.gameObject.GetComponentOrCreate<CanvasGroup>().DOFade(0, 1).Play();
            }

            // Only incidents still new are begun; ones that were canceled instead trigger the
            // fake-news lines.
            if (incident.State == GameIncidentState.NEW) {
                GameStoryteller.Get().BeginIncident(incident);
            }

            if (incident.State == GameIncidentState.CANCELED) {
                Say(L18N.T("gm.news.fake.phrase1"), 0.75f);

                tvHostVisit.Controller.EachEye(view => {
                    view.LookAtTemporarily(new Vector2Int(1, -1), 0.75f);
                });
                
                Say(L18N.T("gm.news.fake.phrase2"), 2);
            }

            // When another TV-news incident follows, the host announces it and the next step waits
            // 3 s. Otherwise the next step runs at once, finds no news and leads to the goodbye.
            var next = GameStoryteller.Get().NextNewIncident();
            if (next != null && next.ShowType == GameIncidentShowType.TV_NEWS) {
                Say(L18N.T("gm.news.next.phrase1"), 1);
                script.Enqueue(new GameOnTVControllerScriptAction {Next = true, Delay = 3});
            }
            else {
                script.Enqueue(new GameOnTVControllerScriptAction {Next = true});
            }
        }

        private bool ShowNextNews() {
            // Returns false once the screen is no longer showing, which also stops the drain in
            // Skip from showing more cards.
            if (!IsShowing()) {
                return false;
            }
            
            var incident = GameStoryteller.Get().NextNewIncident();
            if (incident != null && incident.ShowType == GameIncidentShowType.TV_NEWS) {
                ShowNewsIncident(incident);
                return true;
            }

            return false;
        }

        public override void OnLeave(NavigatorScreen next) {
            base.OnLeave(next);
            active = false;
            scriptAction = null;
            delayTime = 0;
            script.Clear();
            tvHostVisit?.Controller.StopIdle();
            // Stops the Staring loop, which otherwise keeps rescheduling itself.
            CancelInvoke(nameof(Staring));
        }

        private void Staring() {
            // Each glance lasts lt seconds (0.7 to 1.5), and the next one starts lt + 2.5 to 4 s
            // later, so glances begin 3.2 to 5.5 s apart.
            var lt = Random.Range(0.7f, 1.5f);
            tvHostVisit.Controller.EachEye(view => {
                view.LookAtTemporarily(new Vector2Int(1, -1), lt);
            });
            Invoke(nameof(Staring), lt + Random.Range(2.5f, 4f));
        }

        protected override void ToExit() {
            Navigator.Current.NavigatePrevious();
        }

        /// <summary>
        /// Assigning tvHostVisit here means every script method relies on OnNavigate having run
        /// first.
        /// </summary>
        private GamePersonaVisit DeterminateTvHostVisit() {
            return this.tvHostVisit =
                Deps.Universe.Get.GetOrCreateCharacterVisit(tvHostCharacter, null);
        }
    }
}
