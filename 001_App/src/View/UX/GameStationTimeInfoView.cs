/*
 * Keeps a tooltip describing the station's working hours and the current working day. Start
 * creates three ObservableValues polling the story's work-day start and finish hours and the
 * universe's days left, and Update polls them each frame. Any change re-renders the whole tooltip.
 * Render reads the current values from the dependencies directly rather than from the observed
 * ones.
 */
using App.DataTypes.Story;
using App.Game;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.UX;
using Common.View;
using Common.Unity.Components;
using Common.Unity.Views;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace App.View.UX
{
    [UseInjectionOnlyInEditor]
    public class GameStationTimeInfoView : AbstractComponent
    {
        [SerializeField][Autowired(AutowiredType.Self | AutowiredType.Weak)] private Tooltip tooltip;
        private ObservableValue<int> workStartHour;
        private ObservableValue<int> workFinishHour;
        private ObservableValue<int> dayLeft;

        private void Start()
        {
            workStartHour = ObservableValue<int>.Create(() => Deps.Story.Apply(instance => instance.WorkDayStartHour),
                _ => Render());
            workFinishHour = ObservableValue<int>.Create(() => Deps.Story.Apply(instance => instance.WorkDayFinishHour),
                _ => Render());
            dayLeft = ObservableValue<int>
                .Create(() => Deps.Universe.Apply(instance => instance.DayLeft), _ => Render());
        }

        private void Update()
        {
            workFinishHour?.Update();
            workStartHour?.Update();
            dayLeft?.Update();
        }
        
        private void Render()
        {
            var story = Deps.Story.Get;

            // The :00 format pads hours, so a start of 8 and a finish of 17 read as 08:00 - 17:00.
            tooltip.Text = L18N.T("game.time.label") + "\n\n" + L18N.T("game.station.time.label",
                RichTexts.Bolded(
                    $"{story.WorkDayStartHour:00}:00 - {story.WorkDayFinishHour:00}:00"));

            // Shows DayLeft plus one; for example, DayLeft 0 is displayed as 1.
            tooltip.Text += "\n" + L18N.T("game.working.day.label",
                RichTexts.Bolded((Deps.Universe.Get.DayLeft + 1).ToString()));
        }
    }
}
