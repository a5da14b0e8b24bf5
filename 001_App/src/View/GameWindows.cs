/*
 * Static helpers that wrap the Windows dialogs with game behaviour: pausing through the Universe,
 * hot-key locks so Cancel and Accept close the dialog, localized message text and tech-unlock
 * hints. Each message helper calls LockHotKeys in OnShow and UnlockHotKeys with the same key in
 * OnHide. If the two keys differ, the lock is never released. The ShowFailedAction overloads chain
 * together: a game element name is resolved to a GameTech, and the message is then shown with a
 * research hint.
 */
using App.BehaviourX;
using Common.Input;
using App.Game;
using App.Game.Tech;
using App.Systems;
using Common.DI;
using Common.Types;
using Common.UX;
using Common.View;
using App.Support;
using System;
using UnityEngine;

namespace App.View
{
    public static class GameWindows
    {
        /// <summary>
        /// The pause is keyed by "Window-" plus the template name. When no Universe is available,
        /// unpauseAction is null, so nothing is paused and nothing needs undoing when the window
        /// returns a result.
        /// </summary>
        public static void ShowByTemplate(string template, object data = null)
        {
            var windowTag = "Window-" + template;
            var unpauseAction = Deps.Universe.GetOrDefault?.PauseAndUnpauseAction(windowTag);
            
            Windows.ShowByTemplate(template, data)
                .OnResult((_) => unpauseAction?.InvokeSafe());
        }

        public static WindowView InputText(string value = "", string placeholder = null, string label = null,
            string title = null,
            string description = null, Action<string> onInput = null, Action onShow = null, Action onHide = null,
            int charLimit = 0)
        {
            var id = "GameWindows.InputText." + Guid.NewGuid().ToString();
            // The variable is declared before assignment so the lambdas can capture it. They read
            // it when they run, and the null checks skip input handling while it is still unset.
            WindowView windowView = null;
            windowView = Windows.InputText(value, placeholder, label, title, description, onInput, () =>
            {
                GameController.LockHotKeys("InputTextDialog", () =>
                {
                    if (UniInput.IsCancelDown() && windowView != null)
                    {
                        windowView.Hide(false);
                    }

                    if (UniInput.IsAcceptDown() && windowView != null)
                    {
                        // Accept sets Result to "ok" before hiding, while Cancel hides without a
                        // result, so listeners can tell a confirm from a cancel.
                        windowView.Result = "ok";
                        windowView.Hide(false);
                    }
                });
                onShow?.InvokeSafe();
            }, () =>
            {
                // The finally block releases the "InputTextDialog" lock even if onHide throws, so
                // hot keys never stay locked after the dialog closes.
                try
                {
                    onHide?.InvokeSafe();
                }
                finally
                {
                    GameController.UnlockHotKeys("InputTextDialog");
                }
            }, charLimit);

            return windowView;
        }

        public static WindowView ConfirmToDestroy(string what, Action onYes)
        {
            // `what` is a localization key: it is translated and bolded before being inserted into
            // the confirmation message, and onYes is passed through as the confirm action.
            return Windows.Confirm(
                L18N.T("gm.are.sure.to.destroy.what.msg",
                    RichTexts.Bolded(L18N.T(what))), "confirm.title",
                onYes: onYes);
        }

        public static void ShowNotEnoughResources(GameResources resources)
        {
            var windowView = Windows.CreateMessage(
                L18N.T("gm.not.enough.res.what.msg", RichTexts.Links(resources, "  ", false, "", null, linkable =>
                    {
                        if (linkable is GameResource gameResource)
                        {
                            return RichTexts.Bolded(gameResource.Type.Title);
                        }

                        return "";
                    }, true)));

            windowView.OnShow += () =>
            {
                GameController.LockHotKeys("ShowNotEnoughResources", () =>
                {
                    if ((UniInput.IsCancelDown() || UniInput.IsAcceptDown()) && windowView != null)
                    {
                        windowView.Hide(false);
                    }
                });
            };
            // The unlock uses the same key as the lock taken in OnShow.
            windowView.OnHide += (_) => { GameController.UnlockHotKeys("ShowNotEnoughResources"); };

            windowView.ShowModal(false);
        }

        public static void ShowFailedAction(string message)
        {
            var windowView = Windows.CreateMessage(message,
                    RichTexts.Icon("cross-mark") + " " + L18N.T("gm.failed.msg.title"))
                .SetPauseTimeScale();

            windowView.OnShow += () =>
            {
                GameController.LockHotKeys("ShowFailedAction", () =>
                {
                    if ((UniInput.IsCancelDown() || UniInput.IsAcceptDown()) && windowView != null)
                    {
                        windowView.Hide(false);
                    }
                });
            };
            windowView.OnHide += (_) => { GameController.UnlockHotKeys("ShowFailedAction"); };

            windowView.ShowModal(false);
        }

        public static void ShowSuccessAction(string message)
        {
            var windowView = Windows.CreateMessage(message,
                RichTexts.Icon("check-mark") + " " + L18N.T("gm.success.msg.title")).SetPauseTimeScale();

            windowView.OnShow += () =>
            {
                GameController.LockHotKeys("ShowSuccessAction", () =>
                {
                    if ((UniInput.IsCancelDown() || UniInput.IsAcceptDown()) && windowView != null)
                    {
                        windowView.Hide(false);
                    }
                });
            };
            windowView.OnHide += (_) => { GameController.UnlockHotKeys("ShowSuccessAction"); };

            windowView.ShowModal(false);
        }

        public static WindowView ShowFailedAction(string message, GameTech unlockTech)
        {
            // An already researched tech gives no useful hint, so it is dropped and the plain
            // message is shown.
            if (unlockTech != null && unlockTech.IsUnlocked)
            {
                unlockTech = null;
            }

            var windowView = Windows.CreateMessage(message +

                                                   (unlockTech == null || unlockTech.IsUnlocked
                                                       ? ""
                                                       : "\n\n" +
                                                         RichTexts.Icon("question-mark") + " " +
                                                         RichTexts.Icon("blueprint-roll") +
                                                         $"<b>{unlockTech.Spec.Title}</b>: "
                                                         + L18N.T("gm.research.to.unlock.msg")
                                                   )
            ).SetTitle(RichTexts.Icon("cross-mark") + " " + L18N.T("gm.failed.msg.title")).SetButtons(
                new[]
                {
                    new ListViewItem("OK", null)
                }).OnResult(result =>
            {
                // A "lab" result navigates the current Navigator to the "lab" screen; any other
                // result just closes the dialog.
                if ((string) result == "lab")
                {
                    Navigator.Current.Navigate("lab");
                }
            }).SetPauseTimeScale();

            windowView.ShowModal(false);

            return windowView;
        }

        public static WindowView ShowFailedAction(string message, string gameElement)
        {
            // The tech stays null when no GameTech dependency is registered or no tech unlocks the
            // element, and the message is then shown without a hint.
            GameTech techToUnlock = null;
            if (Dependency.TryGet<GameTech>(out var gameTech))
            {
                techToUnlock = gameTech.FindTechByUnlockElement(gameElement);
            }

            return ShowFailedAction(message, techToUnlock);
        }
    }
}
