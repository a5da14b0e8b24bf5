/*
 * Polls the task manager's current task every frame, showing the task dialog for an unread task
 * and setting or clearing highlights when it changes. A trigger handler routes task completion
 * here, where highlights are cleared, a flashing completion message opens the done window, and a
 * save is requested. About once a second, highlights are cleared when the current task's
 * end-highlight context holds. The trigger is registered in Start and removed in OnDestroy under
 * the class name.
 */
using App.DB.Support;
using App.Game.Task;
using App.Game.Trigger;
using App.View.UX;
using Common.DI;
using Common.Types;
using Common.UX;
using Common.Unity.Views;
using Common.View;
using UnityEngine;

namespace App.Game
{
    public class GameTaskController : MonoBehaviour
    {
        private ObservableValue<GameTask> currentTask;

        private float timeLeft;

        #region TRIGGER HANDLER

        /// <summary>
        /// Adapter that forwards only the DoneTask trigger to the controller's private handler.
        /// </summary>
        private class TriggerHandlers : AbstractGameTrigger
        {
            private readonly GameTaskController controller;
            public TriggerHandlers(GameTaskController controller)
            {
                this.controller = controller;
            }
            public override void DoneTask(GameTask task) => controller.DoneTask(task);
        }

        #endregion

        #region EVENT HANDLES

        private void DoneTask(GameTask task)
        {
            // CLEAR
            Deps.HighlightDirector.Get.Clear();
            // Highlights are already cleared, so a task with neither a reward nor a done
            // description finishes silently; either one shows the message.
            if (task.Reward == null || task.Reward.IsEmpty())
            {
                // IF NOT EXISTS DONE REWARD AND DONE DESCRIPTION - DONE!
                if (string.IsNullOrEmpty(task.DoneDescription)) return;
            }
            FocusMessage.Create()
                .WithFlashingText(RichTexts.Icon("exclamation-mark") + " ",
                    RichTexts.Colored(L18N.T("gm.task.is.completed.msg",
                        RichTexts.Bolded(L18N.Expr(task.Title))), Color.yellow))
                .OnClick(() => Windows.ShowByTemplate("TaskDone", task))
                .AutoDone(4).Show();
            // Saving is skipped when no save manager exists.
            Deps.SaveManager.OnExists(manager => manager.TryToSave());
        }

        #endregion

        private void Start()
        {
            currentTask = ObservableValue<GameTask>.Create(() => 
                Deps.TaskManager.Apply((GameTaskManager instance) => instance.CurrentTask), ChangeCurrentTask);
            // Keyed by class name so OnDestroy removes the same entry.
            Deps.TriggerManager.Get.AddTrigger(nameof(GameTaskController), new TriggerHandlers(this));
        }

        private void Update()
        {
            currentTask?.Update();
            if (currentTask == null) return;
            // Frame time accumulates until it passes one second, then resets, so the check below
            // runs roughly once a second.
            timeLeft += Time.deltaTime;
            if (timeLeft <= 1f) return;
            timeLeft = 0.0f;
            var highlightDirector = Deps.HighlightDirector.Get;
            if (highlightDirector.IsCleared) return;
            // A missing context counts as false and keeps the highlights.
            if (currentTask.Value.EndHighlightContext?.IsTrue() == true) highlightDirector.Clear();
        }

        private void Highlight(GameTask value)
        {
            var highlightDirector = Deps.HighlightDirector.Get;
            // No current task means nothing to highlight.
            if (value == null)
            {
                highlightDirector.Clear();
                return;
            }
            highlightDirector.SetHighlights(value.Highlights);
        }

        private void ChangeCurrentTask(GameTask value, GameTask oldvalue)
        {
            // Открыть диалоговое окно о задании
            if (value != null && !value.Read) Windows.ShowByTemplate("Task", value);
            Highlight(value);
        }

        private void OnDestroy()
        {
            // GetOrDefault with ?. skips removal when no trigger manager is available.
            Deps.TriggerManager.GetOrDefault?.RemoveTrigger(nameof(GameTaskController));
        }
    }
}
