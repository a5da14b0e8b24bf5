/*
 * Runs an incoming radio-call panel: a signal passed to SendSignal rings, is answered or ignored
 * by the player or by a timeout, plays its script as a chain of typed messages with choice
 * buttons, and then disconnects back to idle. Methods only assign State; Update polls it every
 * frame, compares it with _shownState and does the one-time UI setup for each new state, so panel
 * changes show on the frame after the request. The current signal, the recalled and autoOkay flags
 * and the signal's optional mail record (a running transcript emailed on disconnect) are shared by
 * all paths. Button handlers defer their work by a frame through GM.AfterFrame.
 */
using System;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Trait;
using App.Game;
using App.Game.Command;
using App.Game.Content;
using App.Game.Radio;
using App.Game.World;
using App.Game.World.Component;
using App.Systems;
using Common;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.UX;
using Common.Unity.Attributes;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Action = System.Action;

namespace App.View {
[Common.Unity.Attributes.UseInjectionOnlyInEditor]
public class RadioRequestView : Common.Unity.AbstractComponent {
    /// <summary>
    /// Any real state change zeroes _stateTimeLeft, so timers that read it (such as the 0.9 s
    /// disconnect delay) count from the moment of the change. Setting the same state again leaves
    /// the timer running.
    /// </summary>
    public RadioRequestState State {
        get => _state;
        private set {
            if (_state != value) {
                _stateTimeLeft = 0;
            }

            _state = value;
        }
    }
    /// <summary>
    /// Removes the "TimeScale" handler that Awake registers, so the trigger no longer points at a
    /// destroyed view.
    /// </summary>
    void OnDestroy() {
        GameUniverse.Triggers.Off("TimeScale", OnChangeTimeScale);
    }
    /// <summary>
    /// Starts hidden and parked at y = 96, the point DoNotIdle slides in from. Falls back to this
    /// object's own RectTransform when no container is assigned.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        
        if (container == null) {
            container = Transform as RectTransform;
        }

        GameUniverse.Triggers.On("TimeScale", OnChangeTimeScale);
        
        if (container) {
            container.gameObject.SetActive(false);
            container.anchoredPosition = new Vector2(container.anchoredPosition.x, 96);
        }
        
        if (background) {
            background.enabled = false;
        }

        buttons.OnRenderItem.AddListener(RenderButton);
        // Clears any earlier OnSelected listeners first, so the Uid switch below is the only
        // handler for the list. Items with any other Uid, such as script options, act only through
        // their own listeners.
        buttons.OnSelected.RemoveAllListeners();
        buttons.OnSelected.AddListener((item, tr) => {
            GM.AfterFrame(() => {
                switch (item.Uid) {
                    case "connect":
                    case "connect_and_pause":
                        ConnectButtonCall();

                        break;
                    case "disconnect":
                        DisconnectButtonCall();

                        break;
                }
            });
        });
    }
    
    void ConnectButtonCall() {
        Connect();
    }

    /// <summary>
    /// Ignores the call, then may ring again. With a recall scheduled, OnDone runs with a fresh
    /// script context. Without one, the ignore action and OnIgnore run instead.
    /// </summary>
    void DisconnectButtonCall() {
        Disconnect();

        if (!TryReCall()) {
            (signal?.IgnoreAction)?.DoAction();
            signal?.OnIgnore();
            
            return;
        }
        
        signal?.OnDone?.Invoke(CreateScriptContext());
    }

    /// <summary>
    /// Wraps the view's Disconnect, ReCall and GiveVisitResources, so script code can end the call,
    /// ring again or give resources to the visitor.
    /// </summary>
    GameRadioSignalScriptContext CreateScriptContext() {
        return new GameRadioSignalScriptContext(
            Disconnect,
            ReCall,
            GiveVisitResources
        );
    }

    void OnChangeTimeScale() {
    }

    /// <summary>
    /// Per-frame state machine. The early checks handle the navigator being busy, the ring timeout
    /// and the delayed end of a disconnect. The rest runs only when State differs from _shownState.
    /// </summary>
    void Update() {
        bool navigatorActive = Navigator.Current.IsBusy;

        // Clears the visitor and buttons and shows the "disconnected" / "no signal" texts while
        // the panel is still visible.
        void DoDisconnect() {
            (signal?.Visit)?.Controller.StopIdle();
            (signal?.Visit)?.Controller.Hide();

            SetUpWho(default(GamePersonaVisit));
            SetUpButtons(Array.Empty<ListViewItem>());
            SetUpMessage("radio.disconnected.text".T(), true);
            SetUpCamera("radio.no.signal".T(), false);
            SetUpWho("radio.who.unknown".T(), default);
        }

        // Ends the call by returning to IDLE and then firing the signal's finish action and
        // OnDisconnected. The IDLE switch case then unlocks the next day on a later frame.
        void DoDisconnectFinish() {
            State = RadioRequestState.IDLE;
            
            (signal?.FinishAction)?.DoAction();
            signal?.OnDisconnected?.Invoke();
        }

        // Shows the panel and slides it from y = 96 down to -16 over 0.5 s. DOComplete and DOKill
        // first stop any earlier slide, so two tweens never fight over the position.
        void DoNotIdle() {
            container.gameObject.SetActive(true);
            container.DOComplete();
            container.DOKill();

            container.anchoredPosition = new Vector2(container.anchoredPosition.x, 96);
            container.DOAnchorPosY(-16, 0.5f)
               .SetEase(Ease.OutSine)
               .OnComplete(() => { })
               .Play();
        }
        
        // Resets every sub-view, hides the camera and hides the container at y = 92. The
        // disconnect path and the shown-state check below can both reach it.
        void DoIdle() {
            container.DOComplete();
            container.DOKill();
            
            SetUpCamera(null);
            SetUpWho(default(GamePersonaVisit));
            SetUpButtons(Array.Empty<ListViewItem>());
            SetUpMessage(null);
            HideCamera();

            container.anchoredPosition = new Vector2(container.anchoredPosition.x, 92);
            container.gameObject.SetActive(false);

            if (background) {
                background.enabled = false;
            }
        }

        // While the navigator is busy, a disconnect finishes at once instead of waiting for the
        // 0.9 s delay. All three steps run in one frame.
        if (
            State == RadioRequestState.DISCONNECTED & navigatorActive
        ) {
            DoDisconnect();
            DoDisconnectFinish();
            DoIdle();
            
            return;
        }
        
        // A ringing call is frozen while the navigator is busy. Returning before the timers keeps
        // both _stateTimeLeft and _ringTimeLeft from growing.
        if (
            State == RadioRequestState.RING && 
            SingletonPerScene<Navigator>.Exists && 
            navigatorActive
            ) {
            return;
        }
        
        _stateTimeLeft += Time.deltaTime;

        if (State == RadioRequestState.RING) {
            // The ring timeout only counts on the "space_station" screen. Example: AutoAnswer
            // gives a 5 s timeout and then connects. AutoFastAnswer sets it to 0, so the call
            // connects on the first counted frame. Otherwise the call is ignored after 12 s,
            // through the same path as the Ignore button.
            if (Navigator.Current.CurrentScreen?.Name == "space_station") {
                _ringTimeLeft += Time.deltaTime;

                float timeout = (signal?.AutoAnswer ?? false) ? 5 : 12;

                if (signal?.AutoFastAnswer ?? false) {
                    timeout = 0;
                }

                if (_ringTimeLeft >= timeout) {
                    _ringTimeLeft = 0;
                    
                    if ((signal?.AutoAnswer ?? false) || (signal?.AutoFastAnswer ?? false)) {
                        ConnectButtonCall();
                    } else {
                        DisconnectButtonCall();
                    }
                    
                    return;
                }
            }
        }

        // A disconnect stays on screen for 0.9 s after the state was set, then finishes.
        if (State == RadioRequestState.DISCONNECTED && _stateTimeLeft > 0.9f) {
            DoDisconnectFinish();
        }

        if (_shownState == State) {
            return;
        }

        // Leaving the zero state (the enum's default) slides the panel in. Entering it hides the
        // panel.
        if (_shownState == 0) {
            DoNotIdle();
        }
        
        else if (_shownState != 0 && State == 0) {
            DoIdle();
        }
        
        // Records the handled state and stops all sounds on this object, so a ring still playing
        // does not run into the next state.
        _shownState = State;
        _stateTimeLeft = 0;

        // Cleanup all.
        SFX.StopPlaying(gameObject, default);

        switch (State) {
            case RadioRequestState.IDLE:
                // Releases the "Radio" next-day lock that the CONNECTED case takes.
                Deps.Universe.Get.UnlockNextDayBy("Radio");
                break;

            case RadioRequestState.RING:
                _ringTimeLeft = 0;

                // A signal whose IsActual check now fails is dropped without ringing. _shownState
                // already reads RING, so the IDLE case runs on the next frame once State has
                // changed.
                if ((signal?.IsActual != null) && !signal.IsActual()) {
                    State = RadioRequestState.IDLE;
                    signal = default;

                    return;
                }

                if (background) {
                    background.enabled = true;
                }

                if (ringSound) {
                    ringSound.Play(gameObject, default, false);
                }

                // A blank income name falls back to the localized "unknown" caller text. The same
                // text is set in bold inside the detection message.
                string who = string.IsNullOrWhiteSpace(signal?.GetRealIncomeName()) ? "radio.who.unknown".T() : signal?.GetRealIncomeName();
                
                SetUpWho(who, default);
                SetUpCamera("radio.signal.ring.name".T(), true);
                SetUpButtons();
                SetUpMessage("radio.signal.detected.text".T(RichTexts.Bolded(who)), true);

                // Both answer variants use Uid "connect_and_pause", which the Awake handler routes
                // to Connect. An auto-answer call gets no Ignore button.
                if (signal?.AutoAnswer ?? false) {
                    SetUpButtons(
                        new ListViewItem("radio.answer".T(), IconPacks.Get("check-mark"), null) {
                            Uid = "connect_and_pause"
                        }
                    );
                } else {
                    SetUpButtons(
                        new ListViewItem("radio.answer".T(), IconPacks.Get("check-mark"), null) {
                            Uid = "connect_and_pause"
                        },
                        new ListViewItem("radio.ignore".T(), IconPacks.Get("cross-mark"), null) {
                            Uid = "disconnect"
                        }
                    );
                }

                break;

            case RadioRequestState.DISCONNECTED:
                DoDisconnect();
                break;

            // The visitor's portrait and details are shown when there is a Visit. Without one, the
            // camera shows NoPhotoText or "Who?". A non-blank signal Name then replaces the name
            // line in either case.
            case RadioRequestState.CONNECTED:
                background.enabled = true;

                if (signal?.Visit != null) {
                    SetUpCamera("", false);
                    SetUpWho(signal.Visit);
                } else {
                    SetUpCamera(!string.IsNullOrEmpty(signal?.NoPhotoText) ? signal.NoPhotoText : "Who?", false);
                }

                if (!string.IsNullOrWhiteSpace(signal?.Name)) {
                    SetUpWho(signal.Name, default);
                }
                
                // Holds the next day back while a call is connected. The IDLE case releases the
                // lock.
                Deps.Universe.Get.LockNextDayBy("Radio");
                break;
        }
    }

    void RenderButton(ListViewItem item, Transform tr) { }

    /// <summary>
    /// onDone runs only on the animated path with a non-blank message, when typing completes. A
    /// blank or non-animated message never calls it. ShowMessage relies on this callback to show
    /// its deferred buttons.
    /// </summary>
    void SetUpMessage(string message, bool animated = true, Action onDone = default) {
        if (messageText) {
            messageText.DOKill();
        }

        if (messagePane) {
            messagePane.gameObject.SetActive(!string.IsNullOrWhiteSpace(message));
        }

        if (animated && !string.IsNullOrWhiteSpace(message)) {
            float durationBefore = 0;

            if (messagePane) {
                // Completing a running resize first makes sizeDelta hold its final width. That
                // width is then the target when the pane regrows from zero.
                messagePane.DOComplete();
                messagePane.DOKill();
                
                Vector2 targetSize = messagePane.sizeDelta;

                messagePane.sizeDelta = new Vector2(0, targetSize.y);
                messagePane.DOSizeDelta(targetSize, 0.35f).SetEase(Ease.Linear).Play();

                durationBefore += 0.35f;
            }

            if (messageText) {
                messageText.text = "";
                // With SetSpeedBased, 80 is a speed instead of a duration, so longer messages take
                // longer. The delay makes typing start after the 0.35 s pane growth. The visitor's
                // controller and the duplicated voice player talk during typing and stop when it
                // ends.
                messageText.DOText(message.Expr(), 80, true)
                   .SetEase(Ease.Linear)
                   .SetDelay(durationBefore)
                   .SetSpeedBased()
                   .OnPlay(() => {
                        signal?.Visit?.Result?.Controller.Talk();
                       callVisitVoicePlayer?.Talk();
                    })
                   .OnComplete(() => {
                       callVisitVoicePlayer?.ShutUp();
                       signal?.Visit?.Result?.Controller.ShutUp();
                       
                       onDone?.Invoke();
                    })
                   .Play();
            }
        } else if (messageText) {
            messageText.text = message;
        }
    }

    /// <summary>
    /// A null icon hides the icon image. A blank name hides the whole name pane.
    /// </summary>
    void SetUpWho(string who, Sprite icon = default) {
        if (whoName) {
            whoName.text = who.Expr();
        }

        if (whoIcon) {
            whoIcon.sprite = icon;
            whoIcon.gameObject.SetActive(icon);
            whoIcon.SetNativeSize();
        }

        if (whoPane) {
            whoPane.gameObject.SetActive(!string.IsNullOrWhiteSpace(who));
        }
    }

    /// <summary>
    /// Gives the call its own copy of the visitor's voice player under this transform and disposes
    /// the previous copy first. With no VoiceSystem resolved, the old copy is kept. A null visit
    /// clears the category pane and, through a null name, the name pane.
    /// </summary>
    void SetUpWho(GamePersonaVisit visit) {
        if (Dependency.TryGet(out VoiceSystem voiceSystem)) {
            if (callVisitVoicePlayer != null) {
                voiceSystem.Dispose(callVisitVoicePlayer);
                callVisitVoicePlayer = null;
            }
        
            if (visit?.Speech?.VoicePlayer != null) {
                callVisitVoicePlayer = voiceSystem.Duplicate(visit.Speech.VoicePlayer, Transform);
                callVisitVoicePlayer.SoundGroup = SoundGroup.Short;
            }
        }
        
        if (whoCategoryIcon) {
            whoCategoryIcon.sprite = visit?.Race.Icon;
            whoCategoryIcon.gameObject.SetActive(whoCategoryIcon.sprite);
        }

        if (whoCategoryName && visit != null) {
            whoCategoryName.text = visit.Race.Species.Name;
        }

        if (whoCategoryPane) {
            whoCategoryPane.gameObject.SetActive(visit != null);
        }

        string whoText = visit?.FullName;

        // The second line prefers the character's bold title. Without a character it falls back to
        // the first public trait, and with no traits it is left out.
        if (visit?.Character) {
            whoText += "\n" + visit.Character.Title.Bolded();
        } else if (visit != null) {
            PersonaTrait firstPublicTrait = visit.Nature.PublicTraits.FirstOrDefault();

            if (firstPublicTrait != null) {
                whoText += "\n" + firstPublicTrait.Link().Bolded();
            }
        }

        SetUpWho(whoText, visit?.Race.Icon);
    }

    void SetUpButtons(params ListViewItem[] buttons) {
        this.buttons.Items = buttons;
    }

    void HideCamera() {
        cameraPane.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Animated text re-types itself every second in an endless loop until the next DOKill. The
    /// no-signal element shows only for non-blank text.
    /// </summary>
    void SetUpCamera(string text, bool animated = false) {
        cameraPane.gameObject.SetActive(true);
        cameraText.DOKill();

        if (animated) {
            cameraText.text = "";
            cameraText.DOText(text, 1f, true).SetLoops(-1).SetEase(Ease.Linear);
        } else {
            cameraText.text = text;
        }

        cameraNoSignal.gameObject.SetActive(!string.IsNullOrWhiteSpace(text));
    }
    
    /// <summary>
    /// Public entry point. It resets the recall flag for the new signal. Update starts the ring on
    /// its next frame because _shownState no longer matches.
    /// </summary>
    public void SendSignal(GameRadioSignal signal) {
        gameObject.SetActive(true);

        State = RadioRequestState.RING;
        recalled = false;
        this.signal = signal;
    }

    /// <summary>
    /// When buttonsImmediately is false, the buttons appear only after the message has finished
    /// typing, through SetUpMessage's onDone.
    /// </summary>
    void ShowMessage(string message, ListViewItem[] messageButtons, Action onShown = default, bool buttonsImmediately = false) {
        SetUpButtons(buttonsImmediately ? messageButtons : Array.Empty<ListViewItem>());
        SetUpMessage(
            message.Expr(), true, () => {
                if (!buttonsImmediately) {
                    SetUpButtons(messageButtons);
                }

                onShown?.Invoke();
            }
        );
    }

    /// <summary>
    /// Shows the messages one after another. index is shared by the closures below, so the buttons
    /// of an older message act on the current position when pressed.
    /// </summary>
    void ShowMessages(string[] messages, params ListViewItem[] messageButtons) {
        if (messages == null || messages.Length == 0) {
            return;
        }
        
        int index = -1;

        autoOkay = false;
        
        bool Next() {
            index++;
            
            if (index >= messages.Length) {
                return false;
            }

            bool isLast = index == messages.Length - 1;

            // Between messages the buttons are "next" and, only when the script has no choice
            // buttons, "email me". In auto mode both are left out, so no buttons show until the
            // last message brings the script's choices.
            ListViewItem okay = new("radio.button.next".T()) {
            };
            
            ListViewItem okayAll = new("radio.button.ok.all".T()) {
            };

            ListViewItem emailMe = new("radio.button.email.me".T()) {
            };

            okay.OnSelected.AddListener(tr => {
                GM.AfterFrame(() => {
                    // On the last message "next" ends the script: OnDone runs and the call
                    // disconnects.
                    if (index >= messages.Length - 1) {
                        signal?.OnDone?.Invoke(CreateScriptContext());
                        Disconnect();
                    } else {
                        // A message still typing ends first, so it reaches the transcript too.
                        if (messageText) messageText.DOComplete();
                        Next();
                    }
                });
            });

            okayAll.OnSelected.AddListener(tr => {
                autoOkay = true;
                okay.OnSelected?.Invoke(tr);
            });

            bool variantsInSeparatedLine = messageButtons == null || messageButtons.Length == 0;
            
            // Moves index to the end, finishes the script and emails every message as a "- " line.
            // The subject is the first message cut to 35 characters.
            emailMe.OnSelected.AddListener(tr => {
                index = messages.Length - 1;
                
                signal?.OnDone?.Invoke(CreateScriptContext());

                Deps.Universe.OnExists(instance => {
                    instance.Emailbox.Receive(
                        new GameEmail {
                            From = signal?.Visit?.FullName,
                            Important = false,
                            Notify = true,
                            Subject = messages[0].Truncate(35, ".."),
                            Message = new GameContent {
                                Elements = messages.Select(it => new GameContentElement {
                                    Text = "- " + it
                                }).ToList()
                            }
                        }
                    );
                });
                
                Disconnect();
            });

            // Only the last message gets the script's choice buttons. Middle messages, and a last
            // message without choices, get the next/email pair. On middle messages,
            // buttonsImmediately lets the player skip ahead while text is still typing.
            ListViewItem[] buttons = messageButtons != null && isLast &&
                messageButtons.Length != 0
                ? messageButtons
                : new[] {
                    autoOkay ? null : okay,
                    autoOkay ? null : variantsInSeparatedLine ? emailMe : null
                };
            
            ShowMessage(
                messages[index], buttons.Where(it => it != null).ToArray(), () => {
                    // Each message is added to the call transcript once it has fully typed, named
                    // by the visitor or else by the income name.
                    if (signal.SendMailRecord) {
                        signal.MailRecord.Message.Elements.Add(
                            new GameContentElement {
                                Text = " - " + (signal.Visit?.FullName ?? signal.IncomeName) + ": " + messages[index]
                            }
                        );
                    }
                    
                    if (autoOkay) {
                        // Auto mode advances after 60% of the read time minus 0.5 s, never less
                        // than 1 s. Example: 5 s gives 2.5 s, 2 s gives 1 s. A last message with
                        // no choices then finishes the call. With choices, Next finds nothing
                        // further and the choices stay on screen.
                        GM.AfterSeconds(Mathf.Max(messages[index].GetReadTime() * 0.6f - 0.5f, 1), () => {
                            if (isLast) {
                                if (messageButtons == null || messageButtons.Length == 0) {
                                    signal?.OnDone?.Invoke(CreateScriptContext());
                                    Disconnect();
                                    return;
                                }
                            }
                            
                            Next();
                        });
                    }
                }, !isLast && !autoOkay
            );

            return true;
        }

        Next();
    }

    /// <summary>
    /// The provider's result replaces the static messages. A null result ends the call at once,
    /// while an empty array leaves ShowMessages with nothing to show. Options are kept only when
    /// non-null and their Context, if set, is true.
    /// </summary>
    void ShowScript(GameRadioSignalScript script) {
        if (script == null) {
            return;
        }

        string[] messages = script.Messages;

        if (script.MessagesProvider != null) {
            messages = script.MessagesProvider();
        }

        if (messages == null) {
            Disconnect();
            
            return;
        }

        // A recalled call puts its recall lines before the normal script.
        if (recalled && script.ReCallMessages != null) {
            messages = script.ReCallMessages.Concat(messages).ToArray();
        }
        
        ListViewItem[] variants = script.Options?.Where(it => it != null)
           .Where(option => option.Context == null || option.Context.IsTrue())
           .Select(CreateOptionButton)
           .ToArray();

        ShowMessages(messages, variants);
    }
    
    /// <summary>
    /// Places and idles the visitor at visitPosition, clears the ring buttons, writes a dated
    /// header and a blank line into the transcript, then runs the answer action and starts the
    /// script.
    /// </summary>
    void Connect() {
        State = RadioRequestState.CONNECTED;
        
        signal?.Visit?.Result.Controller.ShowAt(visitPosition);
        signal?.Visit?.Result.ShowAt(visitPosition.position);
        signal?.Visit?.Result.Controller.Idle(true);
        
        SetUpButtons();

        if (signal is { SendMailRecord: true }) {
            signal.MailRecord.Message.Elements.Add(new GameContentElement {
                Text = "email.message.call.date".T(
                    Deps.Universe.Apply(it => it.Now.ToStringWithTime())
                       .Bolded()
                )
            });
            
            signal.MailRecord.Message.Elements.Add(new GameContentElement {
                Text = " "
            });
        }

        signal?.AnswerAction?.DoAction();
        
        ShowScript(signal?.Script);
    }

    /// <summary>
    /// Sends the transcript when the universe is available, then sets DISCONNECTED. Update handles
    /// the rest.
    /// </summary>
    void Disconnect() {
        if (signal is { SendMailRecord: true }) {
            Deps.Universe.OnExists(instance => { instance.Emailbox.Receive(signal.MailRecord); });
        }
        
        State = RadioRequestState.DISCONNECTED;
    }

    /// <summary>
    /// Each successful call uses one of the signal's additional tries and rings again after 1 s,
    /// with recalled set. Example: one try left means the first ignore recalls and the second does
    /// not.
    /// </summary>
    bool TryReCall() {
        if (signal == null || signal.AdditionalCallTryCount <= 0) {
            return false;
        }
        
        signal.AdditionalCallTryCount--;
        GM.AfterSeconds(1, () => {
            recalled = true;
            State = RadioRequestState.RING;
        });

        return true;
    }

    void ReCall() => TryReCall();

    /// <summary>
    /// Adds the resources to the visitor and shows a 3.5 s focus message that runs even while the
    /// game is paused.
    /// </summary>
    void GiveVisitResources(GameResources resources) {
        signal?.Visit?.Resources.Inc(resources, true);
            
        GameWorld.Get().CreateEntity(
            new GameFocusMessage {
                Text = "gm.radio.visit.give.resources".T(resources.Links("  ")),
                Time = 3.5f,
                PauseIgnored = true
            }
        );
    }

    /// <summary>
    /// The label gets the option's cost appended. On selection the option goes ahead only if its
    /// cost is decorative or GameCommands.Pay succeeds, and a failed payment leaves the current
    /// buttons in place.
    /// </summary>
    ListViewItem CreateOptionButton(GameRadioSignalScriptOption option) {
        string text = option.Text.Expr();

        if (option.Cost != null && option.Cost.IsNotEmpty()) {
            text += " " + option.Cost.Links(inline: false);
        }

        ListViewItem item = new(text, IconPacks.Get(option.Icon));

        item.OnSelected.AddListener(
            tr => {
                GM.AfterFrame(() => {
                    if (option.IsDecoratedCost || GameCommands.Pay(option.Cost)()) {
                        // A paid cost is announced with its inverted amount, and the player's
                        // choice is written into the transcript.
                        if (!option.IsDecoratedCost && option.Cost != null && option.Cost.IsNotEmpty()) {
                            GameWorld.Get().CreateEntity(
                                new GameFocusMessage {
                                    Text = option.Text.ExprOrT() + "  " + option.Cost.Inverted().Links(),
                                    Flashing = true
                                }
                            );
                        }

                        if (signal.SendMailRecord) {
                            signal.MailRecord.Message.Elements.Add(
                                new GameContentElement {
                                    Text = " - " + "dialogue.you.phrase".T(option.Text.ExprOrT().Bolded())
                                }
                            );
                        }

                        option.CustomAction?.Invoke(CreateScriptContext());
                        option.Action?.DoAction();

                        // A follow-up script carries the call on. Without one the script is done.
                        // The call disconnects here only when there is also no CustomAction, so a
                        // custom action must end or continue the call through its context.
                        ShowScript(option.Script);

                        if (option.Script == null) {
                            signal?.OnDone?.Invoke(CreateScriptContext());
                        }

                        if (option.CustomAction == null && option.Script == null) {
                            Disconnect();
                        }
                    }
                });
            }
        );

        return item;
    }

    [UnityEngine.SerializeField]
    SFX ringSound = default;

    [UnityEngine.SerializeField]
    Transform visitPosition = default;
        
    [UnityEngine.SerializeField]
    RadioCallView callView = default;
        
    [UnityEngine.SerializeField]
    [Autowired]
    Image background = default;

    [UnityEngine.SerializeField]
    [Member("Container")]
    RectTransform container = default;
        
    [UnityEngine.SerializeField]
    [Member("CameraPane")]
    RectTransform cameraPane = default;

    [UnityEngine.SerializeField]
    [Member("CameraPane.Text")]
    TMP_Text cameraText = default;

    [UnityEngine.SerializeField]
    [Member("CameraPane.NoSignal")]
    RectTransform cameraNoSignal = default;

    [UnityEngine.SerializeField]
    [Member("Who")]
    [Space]
    RectTransform whoPane = default;

    [UnityEngine.SerializeField]
    [Member("Who.Name")]
    TMP_Text whoName;

    [UnityEngine.SerializeField]
    [Member("Who.Icon")]
    Image whoIcon = default;

    [UnityEngine.SerializeField]
    [Member("WhoCategory")]
    [Space]
    RectTransform whoCategoryPane = default;

    [UnityEngine.SerializeField]
    [Member("WhoCategory.Name")]
    TMP_Text whoCategoryName;

    [UnityEngine.SerializeField]
    [Member("WhoCategory.Icon")]
    Image whoCategoryIcon = default;

    [UnityEngine.SerializeField]
    [Member("Message")]
    [Space]
    RectTransform messagePane = default;

    [UnityEngine.SerializeField]
    [Member("Message.Text")]
    TMP_Text messageText = default;
        
    [UnityEngine.SerializeField]
    [Member("Buttons")]
    ListView buttons = default;

    /// <summary>
    /// The call being shown. It is replaced only by SendSignal and cleared when a stale ring is
    /// dropped.
    /// </summary>
    GameRadioSignal signal;
    
    /// <summary>
    /// Set by a scheduled recall so the next ShowScript puts the recall messages first.
    /// </summary>
    bool recalled = false;
    /// <summary>
    /// Auto-advance mode for the current message chain, reset at the start of each ShowMessages.
    /// </summary>
    bool autoOkay = false;

    /// <summary>
    /// This view's own copy of the visitor's voice, replaced or disposed in SetUpWho.
    /// </summary>
    VoicePlayer callVisitVoicePlayer;

    /// <summary>
    /// The last state Update has finished setting up. Update compares it with _state to find out
    /// when a change needs handling.
    /// </summary>
    RadioRequestState _shownState;
    /// <summary>
    /// Seconds spent in the current state, reset on every state change and when Update handles the
    /// change.
    /// </summary>
    float _stateTimeLeft;
    RadioRequestState _state;

    /// <summary>
    /// Seconds spent ringing on the space station screen, reset each time a ring starts or times
    /// out.
    /// </summary>
    float _ringTimeLeft;
}
}
