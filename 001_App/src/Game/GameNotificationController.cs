/*
 * Turns game events into on-screen notifications and focus messages. It subscribes in Awake to
 * universe Tick and VisitOver, to emailbox Receive and to new ratings, and removes all four in
 * OnDestroy. On each Tick it polls two watched values: the tech currently being researched and the
 * flight-board version. Five-star and one-star reviews always get a clickable focus message. Other
 * reviews get a notification, limited to one every five seconds. Every received email is notified,
 * and unread emails flagged for notification also get a focus message. Tech changes produce
 * notifications for research started and research finished.
 */
using System;
using App.DataTypes;
using App.Game.Context;
using App.Game.Notification;
using App.Game.Radio;
using App.Game.Rating;
using App.Game.Tech;
using App.View.UX;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity.Views;
using Common.UX;
using Common.View;
using DG.Tweening;
using UnityEngine;

namespace App.Game
{
    public class GameNotificationController : MonoBehaviour
    {
        readonly Inject<GameUniverse> universe;

        /// <summary>
        /// A context check used by TryShowTechWindow, built from the tv screen with Busy false and
        /// the Not flag set.
        /// </summary>
        readonly GameContext TryShowTechWindowContext = new GameContext { Not = true, Screen = new GameContextScreen { Name = "tv", Busy = false } };
        ObservableValue<GameTech> researchingTech;
        ObservableValue<ulong> flightBoardVersion;

        int lastFlightCount = 0;

        void Awake()
        {
            GameUniverse.Triggers.On("Tick", Tick);
            GameUniverse.Triggers.On("VisitOver", VisitOver);
            GameEmailbox.Triggers.On("Receive", EmailboxReceive);

            GameRating.OnNewReview += OnNewReview;

            // The callback receives both the new and the previous researching tech, which lets
            // ChangeResearchingTech spot a research finishing.
            researchingTech = ObservableValue<GameTech>.Create(() => Deps.Tech.GetOrDefault?.FindResearchingTech(), ChangeResearchingTech);

            // Reads 0 when there is no universe, so the version only appears to change once a
            // universe exists.
            flightBoardVersion = ObservableValue<ulong>.Create(() => Deps.Universe.Apply(it => it.FlightBoard.Version, 0UL), ChangeFlightBoardVersion);
        }

        void OnDestroy()
        {
            GameUniverse.Triggers.Off("Tick", Tick);
            GameUniverse.Triggers.Off("VisitOver", VisitOver);
            GameEmailbox.Triggers.Off("Receive", EmailboxReceive);
            GameRating.OnNewReview -= OnNewReview;
        }

        void Tick()
        {
            // Both watchers are compared only on universe ticks, not every frame.
            researchingTech?.Update();
            flightBoardVersion?.Update();
        }

        /// <summary>
        /// Time of the last throttled review notification; 0 means none has been shown yet.
        /// </summary>
        float lastNotifyReview = 0f;

        void OnNewReview(GameRatingReview rewiew)
        {
            // Only the two extreme ratings skip the throttle below and get a focus message that
            // opens the review window when clicked.
            if (rewiew.Value == 5 || rewiew.Value == 1) // 5 - good review, 1 - fukn bullshit!
            {
                var message = rewiew.Value > 3 ? RichTexts.ICON_LIKE : RichTexts.ICON_DISLIKE;
                FocusMessage.Create()
                            .WithText(message + " " + RichTexts.Icon("star-sign") + " " +
                                      RichTexts.Bolded(rewiew.Value) + " " +
                                      L18N.Expr(rewiew.Comment) +
                                      (rewiew.Effects != null && rewiew.Effects.IsNotEmpty() ? "  " + RichTexts.Links(rewiew.Effects) : ""))
                            .OnClick(() => Windows.ShowByTemplate("Review", rewiew))
                            .AutoDone(4f)
                            .Show();
            }
            else
            {
                // The > 0.01 check lets the first review through even within five seconds of
                // startup. After that, with a review shown at 10s, one at 13s is dropped and one
                // at 16s is shown; dropped reviews don't move the timestamp.
                if (Time.time - lastNotifyReview < 5f && lastNotifyReview > 0.01f)
                {
                    return;
                }

                lastNotifyReview = Time.time;

                // Uses the like icon for ratings of 4 or more and the dislike icon otherwise.
                GM.Notify(new GameNotification
                {
                    LinkType = "review",
                    LinkUid = rewiew.Uid,
                    Message = rewiew.Reviewer + " " + RichTexts.Icon("star-sign") + $" <b>{rewiew.Value}</b> .. {(rewiew.Value >= 4 ? RichTexts.ICON_LIKE : RichTexts.ICON_DISLIKE)}",
                    Timeout = 60
                });
            }
        }

        void VisitOver(string trigger, object arg)
        {
        }

        void EmailboxReceive(string s, object argument)
        {
            if (argument is GameEmail email)
            {
                // Every received email becomes a notification, whether read or not; the focus
                // message below is extra.
                GM.Notify(new GameNotification() { Icon = "email", Message = email.Subject, LinkType = "email", LinkUid = email.Uid });

                if (email.Notify && !email.Read)
                {
                    FocusMessage.Create()
                                .WithText(RichTexts.Icon("envelope-digital") + " " + RichTexts.Bolded(email.From) + ": " + L18N.ExprOrT(email.Subject))
                                .OnClick(() => Windows.ShowByTemplate("Email", email))
                                .AutoDone(3f)
                                .Show();
                }
            }
        }

        void ChangeFlightBoardVersion(ulong version)
        {
            if (!universe)
            {
                return;
            }
        }

        void ChangeResearchingTech(GameTech newTech, GameTech oldTech)
        {
            // Any non-null tech that reports IsResearching is announced, including a switch from
            // one tech straight to another.
            if (newTech != null && newTech.IsResearching)
            {
                GM.Notify(new GameNotification { LinkType = "tech", LinkUid = newTech.Spec.name, Icon = "Technology", Message = L18N.T("gm.tech.researching.what.msg", newTech.Spec.Title) });
            }

            // A finished research is recognised only when the watched value goes from a tech to
            // null and that old tech is now unlocked. A direct switch from A to B therefore never
            // announces A as done.
            if (newTech == null && oldTech != null && oldTech.IsUnlocked)
            {
                GM.Notify(new GameNotification { LinkType = "tech", LinkUid = oldTech.Spec.name, Icon = "Technology", Message = L18N.T("gm.tech.researched.done.what.msg", oldTech.Spec.Title) });

                FocusMessage.Create()
                            .WithFlashingText(RichTexts.Icon("blueprint-roll") + " ", L18N.T("gm.tech.researched.done.what.msg", RichTexts.Bolded(oldTech.Spec.Title)))
                            .AutoDone(4f)
                            .OnClick(() => Windows.ShowByTemplate("Tech", oldTech))
                            .Show();
            }
        }

        void TryShowTechWindow(GameTech tech)
        {
            // Reschedules itself every 1.5 seconds until the context holds, so the window opens at
            // the first check that passes.
            GM.AfterSeconds(1.5f, () =>
            {
                if (TryShowTechWindowContext.IsTrue())
                {
                    Windows.ShowByTemplate("Tech", tech);
                }
                else
                {
                    TryShowTechWindow(tech);
                }
            });
        }
    }
}
