/*
 * Holds incoming radio calls as a first-in, first-out queue of signals and describes each call:
 * who is calling, an optional script of messages and answer options, game actions, and callbacks
 * for answer, ignore, finish and disconnect. SendSignal drops a signal while Mute is set;
 * otherwise, when SendMailRecord is on, it attaches an email record already marked read and then
 * queues the signal. TryFindSignal dequeues until it reaches a signal whose IsActual check is
 * absent or returns true, stores it as CurrentSignal and hands it out, discarding stale signals on
 * the way. Script contexts give option handlers three callbacks: disconnect, re-call and pay the
 * visitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.Game.Act;
using App.Game.Content;
using App.Game.Context;
using Common;
using Common.DI;
using Common.Types;
using Common.UX;
using Newtonsoft.Json;

namespace App.Game.Radio
{
    /// <summary>
    /// One queued call. Code is the key IsWaitingSignal matches on, and IsActual, when set, decides
    /// whether the call is still worth showing at the moment it is checked or dequeued.
    /// </summary>
    public class GameRadioSignal
    {
        public string Code; // опционально
        public GameRadioSignalPriority Priority;
        public string IncomeName;

        // если имя как-то болтается в GamePersonaVisit, то используй эти два поля 
        public string Name;
        public string NoPhotoText;

        public GamePersonaVisit Visit;
        public GameRadioSignalScript Script;
        public int AdditionalCallTryCount;
        public bool AutoAnswer;
        public bool AutoFastAnswer;
        public bool SendMailRecord = true;
        public GameEmail MailRecord;

        /// <summary>
        /// The delegate fields are JsonIgnore and are lost when a signal is serialized, while the
        /// GameAction fields are kept.
        /// </summary>
        [JsonIgnore]
        public Action<GameRadioSignalScriptContext> OnDone;
        [JsonIgnore]
        public Action OnDisconnected;
        [JsonIgnore]
        public Action OnIgnore;
        [JsonIgnore]
        public Func<bool> IsActual;
        public GameAction IgnoreAction;
        public GameAction AnswerAction;
        public GameAction FinishAction;

        public string GetRealIncomeName()
        {
            // Uses the character's RadioIncomeName when the visit has a character that tests true,
            // and falls back to IncomeName when that name is null or there is no character.
            return Visit?.Character ? Visit?.Character.RadioIncomeName ?? IncomeName : IncomeName;
        }

    }

    public class GameRadioSignalScript
    {
        public Func<string[]> MessagesProvider;
        public string[] Messages;
        public string[] ReCallMessages;
        public GameRadioSignalScriptOption[] Options;
    }

    public class GameRadioSignalScriptOption
    {
        public string Uid;
        public string Text;
        public string Icon;
        public GameContext Context;
        public GameResources Cost;
        public bool IsDecoratedCost;
        [JsonIgnore]
        public Action<GameRadioSignalScriptContext> CustomAction;
        public GameAction Action;
        public GameRadioSignalScript Script;
    }

    /// <summary>
    /// Each method invokes its callback only if one was given, so a context built with nulls does
    /// nothing on those calls.
    /// </summary>
    public class GameRadioSignalScriptContext
    {
        private readonly Action onDisconnect;
        private readonly Action onTryReCall;
        private readonly Action<GameResources> giveResourcesToVisitor;

        public GameRadioSignalScriptContext(Action onDisconnect, Action onTryReCall, Action<GameResources> giveResourcesToVisitor)
        {
            this.onDisconnect = onDisconnect;
            this.onTryReCall = onTryReCall;
            this.giveResourcesToVisitor = giveResourcesToVisitor;
        }

        public void Disconnect()
        {
            onDisconnect?.Invoke();
        }

        public void TryReCall()
        {
            onTryReCall?.Invoke();
        }

        public void GiveResourcesForVisitor(GameResources resources)
        {
            giveResourcesToVisitor?.Invoke(resources);
        }
    }

    public class GameRadio
    {
        public bool Mute { get; set; }

        /// <summary>
        /// Counts only signals still in the queue. The signal taken by TryFindSignal no longer
        /// makes the radio busy, while stale signals that are still queued do.
        /// </summary>
        public bool IsBusy => signals.Count > 0;
        public GameRadioSignal CurrentSignal { get; set; }

        private readonly Queue<GameRadioSignal> signals = new Queue<GameRadioSignal>();

        /// <summary>
        /// Skips signals whose IsActual returns false and compares codes ignoring case, so "Alarm"
        /// matches "ALARM". A null code matches a queued signal whose Code is null.
        /// </summary>
        public bool IsWaitingSignal(string code)
        {
            return signals
                .Where(it => it.IsActual == null || it.IsActual())
                .Any(it => string.Equals(it.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        public void SendSignal(GameRadioSignal signal)
        {
            // A muted radio drops the signal outright; it is not kept for later.
            if (Mute)
            {
                return;
            }

            if (signal.SendMailRecord)
            {
                // CreatedAt comes from the universe's Now through the dependency handle. Sender
                // and subject use the visit's full name, or IncomeName when there is no visit.
                signal.MailRecord = new GameEmail
                {
                    CreatedAt = Deps.Universe.Apply(new DependencyExistsApplyHandle<GameDate, GameUniverse>(it => it.Now)),
                    From = signal.Visit?.FullName ?? signal.IncomeName,
                    Subject = L18N.T("email.message.call.subject", signal.Visit?.FullName ?? signal.IncomeName),
                    Message = new GameContent()
                };

                signal.MailRecord.MarkAsRead();
            }
            
            signals.Enqueue(signal);
        }

        public bool TryFindSignal(out GameRadioSignal signal)
        {
            // Each stale signal is removed for good before the recursive call, so the recursion
            // ends when the queue runs out. CurrentSignal is left unchanged when nothing is found.
            if (signals.TryDequeue(out signal))
            {
                if (signal.IsActual != null && !signal.IsActual())
                {
                    return TryFindSignal(out signal);
                }

                CurrentSignal = signal;
                return true;
            }

            return false;
        }
    }

}
