/*
 * Shows an incoming radio call popup and counts down its ring time. SendSignal stores the signal
 * and the answer and ignore callbacks, sets the tick budget, wires the buttons and slides the
 * popup in. The game's Tick trigger lowers the count only while the popup is active and the
 * space_station screen is idle, and it updates the progress bar. When the count runs out, the call
 * is answered for auto-answer signals and ignored otherwise, then hidden. Show and Hide slide the
 * anchored X between 100 and -2, with Activated blocking repeated calls.
 */
using System;
using App.Game.Radio;
using App.Support;
using App.Systems;
using Common;
using Common.Audio;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View
{
    [UseInjectionOnlyInEditor]
    public class RadioCallView: AbstractComponent
    {
        [SerializeField]
        SFX ringSound = default;
        
        [SerializeField, Autowired(AutowiredType.Self)] 
        RectTransform rectTransform = default;
        
        [SerializeField, Member("WhoPane.Preview.Source")] 
        Image whoPhoto = default;
        
        [SerializeField, Member("WhoPane.Text")] 
        TMP_Text whoText = default;
        
        [SerializeField, Member("Progress.Value")] 
        Image progress = default;
        
        [SerializeField, Member("Message.Text")] 
        TMP_Text messageText = default; 
        
        [SerializeField, Member("AnswerButton")] 
        Button answerButton = default;
        
        [SerializeField, Member("AnswerButton.Text")] 
        TMP_Text answerButtonText = default;
        
        [SerializeField, Member("IgnoreButton")] 
        Button ignoreButton = default;
        
        [SerializeField, Member("RingText")] 
        TMP_Text ringText = default;
        
        /// <summary>
        /// Set by Show and Hide; Tick does nothing while it is false.
        /// </summary>
        public bool Activated { get; private set; } = false;

        /// <summary>
        /// Each call try lasts MaxTicks ticks; with two additional tries the budget is 20 + 20 * 2
        /// = 60.
        /// </summary>
        const int MaxTicks = 20;
        int ticks;

        Action onIgnore;

        GameRadioSignal signal;
        Action onAnswer;

        public void SetProgress(float value)
        {
            progress.fillAmount = value;
        }

        public void Show()
        {
            if (Activated)
            {
                return;
            }
            
            Activated = true;
            
            // Completing first lets a running Hide tween finish, including its deactivation,
            // before the object is reactivated below.
            rectTransform.DOComplete();
            rectTransform.DOKill();

            // Starts at x 100 and slides linearly to -2 over 0.4 s.
            rectTransform.anchoredPosition = new Vector2(100, rectTransform.anchoredPosition.y);
            gameObject.SetActive(true);
            
            rectTransform
                .DOAnchorPosX(-2, .4f)
                .SetEase(Ease.Linear);
        }

        /// <summary>
        /// Activated turns false at once, so a Show called during the 0.3 s exit completes the
        /// exit and shows the popup again.
        /// </summary>
        public void Hide()
        {
            if (!Activated)
            {
                return;
            }

            Activated = false;
            rectTransform.DOComplete();
            rectTransform.DOKill();

            rectTransform.anchoredPosition = new Vector2(-2, rectTransform.anchoredPosition.y);
            
            rectTransform
                .DOAnchorPosX(100, .3f)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });

            // Dropping the signal stops the countdown at once, before the exit slide ends.
            signal = null;
        }

        protected override void Awake()
        {
            base.Awake();

            // Subscribes to the game's Tick trigger; OnDestroy removes the subscription.
            App.Game.GameUniverse.Triggers.On("Tick", Tick);
        }

        private void Tick()
        {
            if (!Activated)
                return;

            if (signal == null)
                return;

            // The countdown pauses while the navigator is busy or another screen is shown.
            if (Navigator.Current.IsBusy)
                return;

            if (Navigator.Current.CurrentScreen?.Name != "space_station") 
                return; 

            ticks--;
            
            // The count must pass below zero: from 20, the first 20 ticks bring it to 0 and the
            // 21st times out.
            if (ticks < 0)
            {
                // For auto-answer signals, running out of time counts as answering.
                if (signal.AutoAnswer || signal.AutoFastAnswer)
                {
                    onAnswer?.InvokeSafe();
                }
                else
                {
                    onIgnore?.InvokeSafe();
                }
                
                Hide();
            }
            else
            {
                // For example, with a budget of 40 and 30 ticks left, the bar is filled to 0.75.
                SetProgress(ticks / (float)(MaxTicks + MaxTicks * (signal?.AdditionalCallTryCount ?? 0)));
            }
        }

        void OnDestroy()
        {
            App.Game.GameUniverse.Triggers.Off("Tick", Tick);
        }

        public void SendSignal(GameRadioSignal signal, Action onAnswer = null, Action onIgnore = null)
        {
            // The budget is reset on every signal, even one sent while the popup is already
            // showing.
            ticks = (MaxTicks + MaxTicks * signal.AdditionalCallTryCount);
            this.signal = signal;

            this.onIgnore = onIgnore;
            this.onAnswer = onAnswer;

            SetProgress(1);

            SetUpIncomeName(signal);
            SetUpWho(signal);
            
            // Listeners are replaced so the buttons run only the current signal's callbacks.
            answerButton.onClick.RemoveAllListeners();
            answerButton.onClick.AddListener(() =>
            {
                onAnswer?.InvokeSafe();
                Hide();
            });
            
            // Auto-answer signals show the answer button's text and hide the ignore button.
            answerButtonText.gameObject.SetActive(signal.AutoAnswer || signal.AutoFastAnswer);
            
            ignoreButton.onClick.RemoveAllListeners();
            // Hide runs before onIgnore here, the reverse of the answer button. A callback that
            // sends a new signal therefore finds Activated false and is shown.
            ignoreButton.onClick.AddListener(() =>
            {
                Hide();
                onIgnore?.InvokeSafe();
            });
            
            ignoreButton.gameObject.SetActive(!(signal.AutoAnswer || signal.AutoFastAnswer));

            // If the popup is already active, Show does nothing, so a new signal only replaces the
            // content and restarts the countdown.
            Show();
            
            if (ringSound)
            {
                ringSound.PlayOnce(gameObject);
            }
        }

        private void SetUpWho(GameRadioSignal signal)
        {
            // A signal with a visit shows that persona's photo at native size; without one, a "?"
            // text is shown instead.
            if (signal.Visit != null)
            {
                whoPhoto.sprite = signal.Visit.Result.SelfPhoto.Get;
                whoPhoto.SetNativeSize();
                whoText.gameObject.SetActive(false);
            }
            else
            {
                whoText.gameObject.SetActive(true);
                whoText.text = "?";
            }
        }

        private void SetUpIncomeName(GameRadioSignal signal)
        {
            // Falls back to the translated radio.who.unknown label when the real income name is
            // null or whitespace.
            string incomeName = 
                !string.IsNullOrWhiteSpace(signal?.GetRealIncomeName())
                    ? signal?.GetRealIncomeName()
                    : L18N.T("radio.who.unknown");

            messageText.text = incomeName;
        }
    }
}
