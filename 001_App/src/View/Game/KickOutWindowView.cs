/*
 * Fills a kick-out window for a visiting persona taken from the window template's context, listing
 * the story's kick-out options with their costs. Awake stops if the context is not a visit, or if
 * the visit is a co-worker or not a visitor. Picking an option checks the protagonist's resources.
 * If they fall short it shows what is missing; otherwise it spends the cost, kicks the visitor
 * out, hides the window and shows a flashing message.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game;
using App.View.UX;
using UnityEngine;
using UnityEngine.Events;

namespace App.View.Game
{
    using Common.Types;
    using Common.UX;
    using Common.Unity;
    using Common.Unity.Attributes;
    using Common.Unity.Ext;
    using Common.View;

    public class KickOutWindowView : AbstractComponent
    {
        [Autowired(AutowiredType.Self)]
        WindowContentTemplate template;

        [Member("Title")]
        TMPro.TMP_Text uiTitle;

        [Member("Description")]
        TMPro.TMP_Text uiDescription;

        [Member("Options")]
        ListView uiOptions;

        protected override void Awake()
        {
            base.Awake();
            if (!(template.Context is GamePersonaVisit visit)) return;
            if (!visit.IsVisitor || visit.IsCoWorker) return;

            uiTitle.text = visit.FullName;
            uiDescription.text = L18N.T("gm.somebody.days.at-station.what.label", RichTexts.Bolded(visit.DayOnStation));
            // Runtime listeners are removed before adding, so handlers do not stack on the shared
            // list.
            uiOptions.OnRenderItem.RemoveAllListeners();
            uiOptions.OnRenderItem.AddListener(RenderOption);
            uiOptions.Items = Deps.Story.Get.KickOutVisitOptions
                .Select(spec => new ListViewItem(spec.Title) { Value = spec })
                .ToArray();
            uiOptions.OnSelected.RemoveAllListeners();
            uiOptions.OnSelected.AddListener((item, tr) =>
            {
                if (!(item.Value is StoryKickOutVisitOption spec)) return;
                var costs = spec.Cost;
                var protagonist = Deps.Protagonist.Get;

                if (!protagonist.Resources.Has(costs))
                {
                    GameWindows.ShowNotEnoughResources(protagonist.Resources.NotEnough(costs));
                    return;
                }

                // The cost is spent only after the resource check passes, so a shortfall leaves
                // resources and the visit unchanged.
                protagonist.Spend(costs);
                visit.KickOut();
                template.WindowView.Hide();

                FocusMessage.Create()
                    .WithFlashingText(L18N.T("gm.kicked.out.who.msg", RichTexts.Bolded(visit.FullName)))
                    .AutoDone()
                    .Show();
            });
        }

        void RenderOption(ListViewItem item, Transform tr)
        {
            // Rows are left as they are unless the context is a visit and the item holds a
            // kick-out option.
            if (!(template.Context is GamePersonaVisit visit)) return;
            if (!(item.Value is StoryKickOutVisitOption spec)) return;

            // The cost text and its gap element are both hidden for options with an empty cost.
            if (tr.TryFindDeepChild("Cost", out TMPro.TMP_Text uiCost))
            {
                uiCost.text = spec.Cost.Links();
                uiCost.gameObject.SetActive(spec.Cost.IsNotEmpty());
            }

            if (tr.TryFindDeepChild("CostGap", out RectTransform uiCostGap))
            {
                uiCostGap.gameObject.SetActive(spec.Cost.IsNotEmpty());
            }
        }
    }
}
