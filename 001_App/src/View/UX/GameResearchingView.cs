/*
 * Shows the universe's current research as a progress slider, title label and tooltip. It also
 * turns the button into a shortcut to that research. Two ObservableValues are polled every frame:
 * the tech one drives Render, which sets the slider range, title and tooltip or an idle state; the
 * points one drives RenderPoints, which only moves the slider. A click decides at that moment to
 * open the tech's window or navigate to the lab.
 */
using System;
using App.Game;
using App.Game.Tech;
using App.Systems;
using Common;
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using Common.Unity.Components;
using Common.Unity.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.UX
{
    [UseInjectionOnlyInEditor]
    public class GameResearchingView : AbstractComponent
    {
        private readonly InjectHolder<GameUniverse> universe = Deps.Universe;

        [SerializeField][Member("Progress")] private Slider progress;
        [SerializeField][Member("Label")] private TMP_Text label;
        [SerializeField][Autowired(AutowiredType.Self | AutowiredType.Weak)] private Tooltip tooltip;
        [SerializeField][Autowired(AutowiredType.Self | AutowiredType.Weak)] private Button button;
        private string baseTooltipText;

        private ObservableValue<int> obsResearchingPoints;
        private ObservableValue<GameTech> obsResearchingTech;

        protected override void Awake()
        {
            base.Awake();
            // Render receives the tech object itself, or null when nothing is being researched.
            obsResearchingTech = ObservableValue<GameTech>.Create(() => universe.Apply(it => it.ResearchingTech), Render);
            // Yields -1 both when no tech is researched and, through Apply's fallback argument,
            // when the universe gives no value.
            obsResearchingPoints = ObservableValue<int>.Create(() => universe.Apply(it => it.ResearchingTech?.ResearchingPoints ?? -1, -1), RenderPoints);

            // Captured before Render can replace it, so the idle state can restore the designer's
            // text.
            if (tooltip) baseTooltipText = tooltip.Text;
            
            if (button)
            {
                button.onClick.AddListener(() =>
                {
                    // Read at click time, not from the last rendered value.
                    var tech = universe.Get.ResearchingTech;
                    if (tech != null)
                    {
                        Windows.ShowByTemplate("Tech", tech);
                    }
                    else
                    {
                        Navigator.Current.Navigate("lab");
                    }
                });
            }
        }

        private void Update()
        {
            obsResearchingTech?.Update();
            obsResearchingPoints?.Update();
        }

        private void RenderPoints(int researchingPoints)
        {
            if (progress)
            {
                // Only the value moves here; min and max are set by Render when the tech changes.
                progress.value = researchingPoints;
            }
        }
        
        private void Render(GameTech nowResearching)
        {
            if (nowResearching != null)
            {
                if (progress)
                {
                    progress.gameObject.SetActive(true);
                    progress.minValue = 0;
                    progress.value = nowResearching.ResearchingPoints;
                    progress.maxValue = nowResearching.GetComplexity();
                }

                if (label)
                {
                    label.text = nowResearching.Spec.Title;
                }

                if (tooltip)
                {
                    // A getter, so the tooltip text is built from the tech each time it is read
                    // rather than frozen now.
                    tooltip.TextGetter = nowResearching.ToRichText;
                }
            }
            else
            {
                if (progress)
                {
                    progress.gameObject.SetActive(false);
                }

                if (tooltip)
                {
                    // Drops the tech-based getter text in favour of the text captured in Awake.
                    tooltip.Text = baseTooltipText;
                }
                
                if (label)
                {
                    label.text = "No research";
                }
            }
        }
    }
}
