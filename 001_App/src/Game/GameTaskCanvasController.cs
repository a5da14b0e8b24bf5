/*
 * Shows the current task on a HUD button. Start wraps a getter for the task manager's current task
 * in an ObservableValue with RenderCurrentTask as its callback, and Update advances it every
 * frame. Rendering types out the localized title and sets the tooltip, and clicking the button
 * opens the "Task" window for the current task.
 */
using App.Game.Task;
using App.View.Support;
using Common;
using Common.Ext;
using Common.Input;
using Common.Types;
using Common.UX;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.View;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.Game {
    [UseInjectionOnlyInEditor]
    public class GameTaskCanvasController : AbstractComponent {
        /**
         * DI
         **/
        [SerializeField, Member("CurrentTaskButton")] private Button uiCurrentTaskButton;
        [SerializeField, Member("CurrentTaskButton.Text")] private TMP_Text uiCurrentTaskText;
        private ObservableValue<GameTask> currentTask;

        private void Start() {
            currentTask = ObservableValue<GameTask>.Create(() =>
                Deps.TaskManager.Apply(instance => instance.CurrentTask ,null)
                    , RenderCurrentTask);
        }

        private void Update() {
            currentTask?.Update();
        }

        private void RenderCurrentTask(GameTask value, GameTask oldValue) {
            if (uiCurrentTaskButton) {
                // The button is visible only while there is a task.
                uiCurrentTaskButton.gameObject.SetActive(value != null);
            }

            if (uiCurrentTaskText) {
                // Killing the previous typing tween keeps an old title from writing over the new
                // one.
                uiCurrentTaskText.DOKill();
                uiCurrentTaskText.text = "";

                if (value != null) {
                    var v = L18N.Expr(value.Title);

                    // The title is typed at a linear pace over half its read time; once it is
                    // done, an L18NComponent is given the title term and set to expression mode.
                    uiCurrentTaskText.DOText(v, v.GetReadTime() * .5f).SetEase(Ease.Linear).OnComplete(() => {
                        var component = uiCurrentTaskText.gameObject.GetComponentOrCreate<L18NComponent>();

                        component.Expression = true;
                        component.Term = value.Title;
                    });

                    if (uiCurrentTaskButton.TryGetComponent(out Tooltip tooltip)) {
                        tooltip.TextGetter = value.ToRichText;
                    }
                }
            }
        }

        [OnAction("CurrentTaskButton")]
        public void CurrentTask() {
            Windows.ShowByTemplate("Task", Deps.TaskManager.Get.CurrentTask);
        }
    }
}
