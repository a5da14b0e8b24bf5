/*
 * Shows a speaker's lines in a dialogue view and plays the matching voice. Say splits text at '|'
 * into parts shown one after another, each pushed to a DialogueView with a display time from
 * GetReadTime. When the message's OnShow runs, onSay is raised and the talk sound plays. The
 * VoicePlayer is created on first use from the language's voice and the VoiceSystem dependency,
 * and Dispose releases it. SayPhrase picks a random phrase for a group and speaks it, calling
 * onComplete itself when nothing is said.
 */
using System;
using System.Linq;
using App.DataTypes;
using App.DataTypes.Incident;
using App.View;
using Common;
using Common.Audio;
using Common.DI;
using Common.Types;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Systems
{
    public class SpeechController
    {
        /// <summary>
        /// Raised with each spoken part, either from the message's OnShow or at once when no
        /// dialogue view is found.
        /// </summary>
        public Action<string> onSay;

        private AlienRaceLanguage language;
        /// <summary>
        /// Copied into every message's Right flag.
        /// </summary>
        private readonly bool right;
        /// <summary>
        /// This 0.5 initializer is always replaced by the constructor argument, which defaults to
        /// 0.7.
        /// </summary>
        private float _readWordDuration = 0.5f;
        private VoicePlayer voicePlayer;
        private Transform context;
        /// <summary>
        /// Passed together with the voice to VoiceSystem.Create when the player is made.
        /// </summary>
        private int? hash;

        public float ReadWordDuration
        {
            get => _readWordDuration;
            set => _readWordDuration = value;
        }

        public AlienRaceLanguage Language
        {
            get => this.language;
        }

        public VoicePlayer VoicePlayer => FetchVoicePlayer();

        public SpeechController(
            AlienRaceLanguage language,
            bool right = false,
            float readWordDuration = 0.7f,
            int? hash = null,
            Transform context = null
        )
        {
            this.context = context;
            this.language = language;
            this.right = right;
            this.hash = hash;
            this._readWordDuration = readWordDuration;
        }

        /// <summary>
        /// Pieces split on single spaces are weighted by length: one character counts 0, zero or
        /// two characters 0.6×, three to seven 1×, eight to ten 1.2×, and over ten 1.5× the word
        /// duration. The sum is raised to at least two word durations. At 0.7 s, 'I am here' gives
        /// 0 + 0.42 + 0.7 = 1.12, raised to 1.4.
        /// </summary>
        private float GetReadTime(string text)
        {
            var sum = text.Split(' ')
                .Select(s =>
                {
                    if (s.Length == 1) return 0f;
                    if (s.Length < 3) return _readWordDuration * 0.6f;
                    if (s.Length > 10) return _readWordDuration * 1.5f;
                    if (s.Length > 7) return _readWordDuration * 1.2f;

                    return _readWordDuration;
                })
                .Sum();
            
            return Mathf.Max(sum, _readWordDuration * 2);
        }

        /// <summary>
        /// Stays null, and is retried on the next call, when the language has no voice or no
        /// VoiceSystem is registered.
        /// </summary>
        private VoicePlayer FetchVoicePlayer()
        {
            if (this.voicePlayer == null)
            {
                if (language.Voice && Dependency.TryGet<VoiceSystem>(out var voiceSystem))
                {
                    this.voicePlayer = voiceSystem.Create(language.Voice, this.hash, context);
                }
            }
            
            return this.voicePlayer;
        }
        
        public void PlayTalkSound(float duration = 0.75f)
        {
            VoicePlayer?.Talk(duration);
        }

        public void StopPlayTalkSound()
        {
            VoicePlayer?.ShutUp();
        }
        
        /// <summary>
        /// Text containing '|' is never pushed whole. Each part is said in turn, the next starting
        /// from the previous part's onShown, and the caller's onShown runs only after the last
        /// part. 'Hi|Bye' says 'Hi', then 'Bye', then calls onShown.
        /// </summary>
        public void Say(string text, Action onShown = null, DialogueView dialogueView = null)
        {
            if (text.Contains("|"))
            {
                var parts = text.Split("|");
                // Starts at -1 so that the first call of next moves to part 0.
                var index = -1;
                // Declared before it is assigned so that the lambda can refer to itself.
                Action next = null;

                next = () =>
                {
                    if (++index < parts.Length)
                    {
                        // The recursive call passes dialogueView on, so every part is pushed to the
                        // same view, falling back to the one found through Dependency when none is given.
                        this.Say(parts[index], next, dialogueView);
                    }
                    else
                    {
                        onShown?.Invoke();
                    }
                };
                next();
                return;
            }
            
            if (!dialogueView)
            {
                Dependency.TryGet<DialogueView>(out dialogueView);
            }

            if (dialogueView)
            {
                dialogueView.Push(new DialogueMessage
                {
                    Text = text,
                    Right = this.right,
                    OnShown = onShown,
                    Timelife = this.GetReadTime(text),
                    OnShow = () =>
                    {
                        onSay?.Invoke(text);
                        this.PlayTalkSound();
                    }
                }, true);
            }
            else
            {
                // With no dialogue view at all, the text is only logged. onShown then fires before
                // onSay and the sound, with no read delay.
                EditorDebug.Log("Say: '" + text + "'");
                onShown?.Invoke();
                onSay?.Invoke(text);
                this.PlayTalkSound();
            }
        }

        /// <summary>
        /// Returns true only when a phrase was found and handed to Say, which then owns onComplete.
        /// In the other cases onComplete runs at once and false is returned.
        /// </summary>
        public bool SayPhrase(string phraseGroupName, App.Game.GamePersonaVisit visit, Action onComplete = null)
        {
            if (phraseGroupName == null)
            {
                onComplete?.Invoke();
                return false;
            }
            
            var phrase = PhraseSpawnerSpec.GetRandomPhrase(phraseGroupName, visit);
            if (phrase != null)
            {
                this.Say(Common.Types.L18N.ExprOrT(phrase), onComplete);
                return true;
            }
            else
            {
                onComplete?.Invoke();
                return false;
            }
        }

        /// <summary>
        /// Prefers releasing the player through VoiceSystem and disposes it directly only when that
        /// system cannot be found.
        /// </summary>
        public void Dispose()
        {
            if (this.voicePlayer != null)
            {
                if (Dependency.TryGet<VoiceSystem>(out var voiceSystem))
                {
                    voiceSystem.Dispose(this.voicePlayer);
                }
                else
                {
                    this.voicePlayer.Dispose();
                }
            }
        }
    }
}
