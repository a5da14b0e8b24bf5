/*
 * Shows the curator task line on the galactic radar: a bolded label followed by either a done
 * message or how many visitor races are still to be opened. Start builds three observables that
 * Update polls each frame. A change in the grade-ending flag, the visitor race count or the
 * localization version re-renders the text through RenderGradeEnding.
 */
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.Types;
using System.Linq;
using System;
using TMPro;
using UnityEngine;
using App.DataTypes;
using App.DataTypes.Story;
using Common.UX;
using UnityEngine.UI;
using App.Game;

namespace App.View.Radar
{
    [RequireComponent(typeof(TMP_Text))]
    [UseInjectionOnlyInEditor]
    public class GalacticRadarCuratorTaskTextView : AbstractComponent
    {
        /// <summary>
        /// Target number of opened visitor races; once it is reached, the task reads as done.
        /// </summary>
        [SerializeField]
        private int needOpenedCount = 9;

        [SerializeField, Autowired(AutowiredType.Editor)]
        private TMP_Text text;

        private ObservableValue<bool> obsGradeEnding;
        private ObservableValue<int> obsRacesCount;
        private ObservableValue<ulong> obsL18N;

        private void Start()
        {
            obsGradeEnding = ObservableValue<bool>.Create(() =>
            {
                return Deps.Universe.Apply(it => it.HasValue("GradeEnding"), false);
            }, RenderGradeEnding);

            obsRacesCount = ObservableValue<int>.Create(() =>
            {
                // This count only acts as a change trigger: the callback ignores it and recomputes
                // how many visitor races are opened.
                return Deps.StoryUniverse.Apply(it => it.Races.Count(race => race.Species.Data.IsVisitor), 0);
            }, (int _) =>
            {
                // Falls back to false when obsGradeEnding is still unassigned.
                RenderGradeEnding(obsGradeEnding?.Value ?? false);
            });

            obsL18N = L18N.VersionEffector((ulong _) =>
            {
                RenderGradeEnding(obsGradeEnding?.Value ?? false);
            });
        }

        private void Update()
        {
            obsGradeEnding?.Update();
            obsRacesCount?.Update();
            obsL18N?.Update();
        }

        private void RenderGradeEnding(bool gradeEnding)
        {
            // Counts visitor races that the universe reports as opened, giving 0 when either
            // dependency is absent.
            var openedCount = Deps.StoryUniverse.Apply(it => it.Races.Where(race => Deps.Universe.Apply(universe => universe.IsOpened(race), false))
                .Count(race => race.Species.Data.IsVisitor), 0);
            if (openedCount >= needOpenedCount || gradeEnding)
            {
                text.text = RichTexts.Bolded(L18N.T("gm.curator.task.label")) + ": " + L18N.T("gm.curator.task.done.text");
            }
            else
            {
                // With needOpenedCount 9 and 4 opened races, the localized text receives 5 as its
                // argument.
                text.text = RichTexts.Bolded(L18N.T("gm.curator.task.label")) + ": " + L18N.T("gm.curator.task.open.race.what.text", needOpenedCount - openedCount);
            }
        }
    }
}
