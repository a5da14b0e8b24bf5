/*
 * Queues dialog phrases and shows them one at a time as message objects stacked in a container,
 * then scrolls the oldest one off once its time runs out. Say only enqueues, and a repeating Cycle
 * runs every half second. Each run either removes the oldest visible message when it has expired
 * or, after a pause since the last shown message, turns the next pending phrase into a visible
 * message through SayNow. The busy flag, set by SayNow and by CleanUp, makes Cycle skip its work
 * until the new message reports it has been shown or the scroll animation finishes.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Systems.Components;
using UnityEngine;
using UnityEngine.UI;

using Common;
using Common.Audio;

namespace Systems
{
    public struct PersonaDialogPhrase
    {
        public string text;
        public DialogMessageSide side;

        /// <summary>
        /// Seconds the message stays visible, counted from createdAt; SayNow overwrites the
        /// constructor's default of 3.
        /// </summary>
        public float lifeTime;

        public float createdAt;
        /// <summary>
        /// Set by SayNow to the instantiated message; it stays null while the phrase is only
        /// pending.
        /// </summary>
        public PersonaDialogMessage obj;

        public System.Action onShow, onShown;

        public PersonaDialogPhrase(string text, DialogMessageSide side = DialogMessageSide.LEFT, System.Action onShow = null, System.Action onShown = null)
        {
            this.text = text;
            this.side = side;
            this.lifeTime = 3;
            this.createdAt = Time.time;
            this.obj = null;
            this.onShow = onShow;
            this.onShown = onShown;
        }
    }

    public class PersonaDialog : SingletonPerScene<PersonaDialog>
    {
        [SerializeField]
        private RectTransform messagesContainer;
        [SerializeField]
        private PersonaDialogMessage messagePrototype;

        [SerializeField]
        private float pauseTime = 1.5f;
        [SerializeField]
        private float readSymbolTime = 0.1f;
        [SerializeField]
        private float minReadMessageTime = 1.5f;

        [SerializeField]
        private SFX sayRightSFX;
        [SerializeField]
        private SFX sayLeftSFX;


        /// <summary>
        /// Phrases waiting to be shown, filled by Say and drained one at a time by Cycle.
        /// </summary>
        private readonly Queue<PersonaDialogPhrase> phrases = new Queue<PersonaDialogPhrase>();
        /// <summary>
        /// A negative value means nothing has been shown yet, which lets Cycle show the first
        /// phrase without waiting pauseTime.
        /// </summary>
        private float lastShownTime = -1;

        private void Start()
        {
            lastShownTime = -1;
            // Parents the prototype to this object, keeping it out of messagesContainer, whose
            // children are laid out and scrolled.
            messagePrototype.transform.parent = transform;
            // Cycle is found by its name string, so renaming the method would silently stop the
            // dialog.
            InvokeRepeating("Cycle", .25f, .5f);
        }

        private void CleanUp()
        {
            if (_messages.Count > 0)
            {
                // Blocks Cycle while the scroll animation runs.
                busy = true;
                PersonaDialogPhrase personaDialogMessage = _messages.Dequeue();
                float space = messagesContainer.GetComponent<VerticalLayoutGroup>().spacing;
                var rt = personaDialogMessage.obj.GetComponent<RectTransform>();
                // Scrolls the container up by the message's height plus the layout spacing. When
                // that finishes, the message is destroyed and the container is shifted back by the
                // same amount, so the remaining messages stay where they appeared once the layout
                // closes the gap.
                messagesContainer
                    .DOAnchorPosY(rt.sizeDelta.y + space, .25f)
                    .SetRelative(true)
                    .SetEase(Ease.Linear)
                    .OnComplete(() =>
                    {
                        // Kill dialog
                        Destroy(personaDialogMessage.obj.gameObject);

                        // Correct position
                        Vector2 contPos = messagesContainer.anchoredPosition;
                        messagesContainer.anchoredPosition = new Vector2(contPos.x, contPos.y - (rt.sizeDelta.y + space));

                        busy = false;
                    });
            }
        }

        private bool busy;

        /// <summary>
        /// Visible messages in display order; the head is the oldest and the one CleanUp removes.
        /// </summary>
        private readonly Queue<PersonaDialogPhrase> _messages = new Queue<PersonaDialogPhrase>();
        void SayNow(PersonaDialogPhrase phrase, System.Action onShow = null, System.Action onShown = null)
        {
            busy = true;

            // Create message
            PersonaDialogMessage newMessage = Instantiate(messagePrototype, messagesContainer);

            // Setting up message
            newMessage.Text = phrase.text;
            newMessage.Side = phrase.side;
            // busy is cleared only when the message reports it has finished showing, so Cycle does
            // nothing else until then.
            newMessage.OnShown = () =>
            {
                lastShownTime = Time.time;
                busy = false;
                onShown?.Invoke();
            };
            // phrase is a copy of the struct, so obj, createdAt and lifeTime are set only on the
            // copy enqueued below.
            phrase.obj = newMessage;
            // Enqueue message
            phrase.createdAt = Time.time;
            // The lifetime is the summed read time of every visible message plus this one's, where
            // each read time is length times readSymbolTime but at least minReadMessageTime. With
            // the defaults, a 10-character phrase (1 s, raised to 1.5 s) behind one 30-character
            // message (3 s) gets 4.5 s. Since createdAt is now, messages expire in queue order.
            phrase.lifeTime = _messages.Select(dialogPhrase => Mathf.Max(dialogPhrase.text.Length * readSymbolTime, minReadMessageTime)).Sum() + Mathf.Max(phrase.text.Length * readSymbolTime, minReadMessageTime);
            newMessage.GetComponent<RectTransform>().localScale = Vector3.one;
            _messages.Enqueue(phrase);

            if (sayLeftSFX && phrase.side == DialogMessageSide.LEFT)
                sayLeftSFX.Play(gameObject);
            if (sayRightSFX && phrase.side == DialogMessageSide.RIGHT)
                sayRightSFX.Play(gameObject);

            onShow?.Invoke();
        }

        private void Cycle()
        {
            if (busy)
                return;

            // Expiry of the oldest visible message takes priority over showing a new phrase.
            if (_messages.Count > 0 && Time.time - _messages.Peek().createdAt > _messages.Peek().lifeTime)
            {
                CleanUp();
            }
            else
            {
                float dif = Time.time - lastShownTime;
                // A phrase is shown once pauseTime has passed since the last message finished
                // showing. Before anything has been shown, lastShownTime is negative and no pause
                // applies.
                if ((phrases.Count > 0 && dif > pauseTime) || lastShownTime < 0)
                {
                    if (phrases.Count > 0)
                    {
                        var phrase = phrases.Dequeue();
                        SayNow(phrase, phrase.onShow, phrase.onShown);
                    }
                }
            }
        }

        /// <summary>
        /// Only enqueues; the phrase is displayed later by Cycle.
        /// </summary>
        public void Say(PersonaDialogPhrase phrase) => phrases.Enqueue(phrase);
    }
}
