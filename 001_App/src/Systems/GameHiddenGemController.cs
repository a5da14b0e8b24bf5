/*
 * Manages hidden gems: clickable scene objects whose click count and shown flag are stored as
 * universe values keyed by each gem's Message. Refresh sets each gem's visibility from its JSON
 * context and replaces its click handler. The first three clicks only shake the object. Later
 * clicks open the message window. The award is granted only once, guarded by the Shown flag.
 * Closing the window grants the achievement. Handlers exist only after Refresh has run.
 */
using System;
using App.BehaviourX;
using App.Game.Context;
using Common.Audio;
using Common.Ext;
using Common.Types;
using DG.Tweening;
using UnityEngine;

namespace App.Systems
{
    [Serializable]
    public class GameHiddenGemControllerItem
    {
        public Transform Object;
        public string Message;
        public GameResources Award;
        [TextArea(3, 3)]
        public string Context;

        /// <summary>
        /// Stored under "hidden.gem.&lt;Message&gt;.counter", so gems with the same Message share
        /// one count. The setter writes nothing when no universe exists.
        /// </summary>
        public int Counter
        {
            get
            {
                return Deps.Universe.Apply(it => it.GetValue("hidden.gem." + Message + ".counter", 0));
            }
            set
            {
                Deps.Universe.OnExists(it =>
                {
                    it.SetValue("hidden.gem." + Message + ".counter", value);
                });
            }
        }

        /// <summary>
        /// Uses the same key as Counter without the ".counter" suffix. It marks that the award has
        /// already been given.
        /// </summary>
        public bool Shown
        {
            get
            {
                return Deps.Universe.Apply(it => it.GetValue("hidden.gem." + Message, false));
            }
            set
            {
                Deps.Universe.OnExists(it =>
                {
                    it.SetValue("hidden.gem." + Message, value);
                });
            }
        }
    }

    public class GameHiddenGemController : MonoBehaviour
    {
        [SerializeField]
        private string achievementId;
        [SerializeField]
        private SFX clickSound;

        public GameHiddenGemControllerItem[] HiddenGems;

        public void Refresh()
        {
            HiddenGems?.ForEach(gem =>
            {
                var ctx = GameContext.FromJson(gem.Context);
                if (gem.Object)
                {
                    // A null context stays visible. Otherwise the context's current truth decides
                    // whether the gem is active.
                    gem.Object.gameObject.SetActive(ctx == null || ctx.IsTrue());

                    if (gem.Object.TryGetComponent<Components.InteractiveObject2D>(out var interactive))
                    {
                        // Clearing the listeners first stops repeated Refresh calls from stacking
                        // handlers on one gem.
                        interactive.OnClick.RemoveAllListeners();
                        interactive.OnClick.AddListener(() =>
                        {
                            gem.Counter += 1;
                            // The increment runs before the check. Clicks one to three give counts
                            // 1 to 3 and only shake the object. The fourth click gives 4 and opens
                            // the message, and so does every click after it.
                            var doShowMessage = gem.Counter > 3;
                            if (clickSound != null) clickSound.PlayOnce();
                            if (!doShowMessage)
                            {
                                // Rewinding and killing running tweens before starting a new shake
                                // stops rapid clicks from adding up position offsets.
                                gem.Object.DORewind();
                                gem.Object.DOKill();
                                gem.Object.DOShakePosition(0.2f, 0.1f).Play();
                            }
                            else
                            {
                                Deps.Universe.OnExists(instance =>
                                {
                                    if (!gem.Shown)
                                    {
                                        // Shown is set before the award is paid, so later clicks
                                        // still open the message but pay nothing.
                                        gem.Shown = true;
                                        // give award
                                        if (gem.Award.IsNotEmpty())
                                        {
                                            Deps.Protagonist.OnExists(protagonist =>
                                            {
                                                protagonist.Earn(gem.Award);
                                            });
                                            // Shows a flashing six-second notice listing the
                                            // award. It ignores pause, so it stays visible while
                                            // the modal message pauses time.
                                            var gameWorld = Game.World.GameWorld.Get();
                                            gameWorld.CreateEntity(
                                                (Game.World.IGameWorldComponent)new Game.World.Component.GameFocusMessage()
                                                {
                                                    Flashing = true,
                                                    Text = L18N.T("gm.reward.for.curiosity.label",
                                                        new object[] { Common.UX.RichTexts.Links(gem.Award, "  ") }),
                                                    Time = 6,
                                                    PauseIgnored = true
                                                });
                                        }
                                    }
                                });

                                var text = L18N.ExprOrT(gem.Message);
                                // An empty or whitespace Message opens no window, so the
                                // achievement is never triggered for that gem.
                                if (!string.IsNullOrWhiteSpace(gem.Message))
                                {
                                    Common.View.Windows.CreateMessage(Common.UX.RichTexts.Sized(text, 14))
                                        .OnResult(_ =>
                                        {
                                            // Runs on any result from the modal window. It runs
                                            // again each time the window is opened and closed.
                                            Deps.AchievementManager.OnExists(instance => instance.Achieve(achievementId));
                                        })
                                        .SetPauseTimeScale()
                                        .SetDestroyOnHide()
                                        .ShowModal();
                                }
                            }
                        });
                    }
                }
            });
        }
    }
}
