/*
 * Two window contents that act on a persona visit. WorkFireWindowView lists fire options with
 * their costs and fires the visit's contract. WorkHireWindowView lists unlocked works as contracts
 * for the visit and hires one for the shared hire cost. Each reads a GamePersonaVisit from the
 * template's Context in Awake; any other context returns early and leaves the window unfilled.
 * Selection handlers check in order and stop at the first failure. Payment through
 * GameCommands.Pay(...).Invoke() comes before the fire or hire, and a false result aborts it.
 */
using App.BehaviourX;
using App.DataTypes.Work;
using App.Game;
using App.Game.Command;
using App.Game.Work;
using App.View.UX;
using Common.DI;
using Common.Types;
using Common.UX;
using Common.Unity;
using Common.Unity.Ext;
using Common.Unity.Attributes;
using Common.View;
using Common.Input;
using DG.Tweening;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = System.Random;
using System;
using App.DataTypes.Story;
using Common;
using Common.Audio;

namespace App.View.Work
{
	public class WorkFireWindowView : AbstractComponent
	{
		[Autowired]
		WindowContentTemplate template = null;

		[Member("Title")]
		TMP_Text uiTitle = null;

		[Member("Description")]
		TMP_Text uiDescription = null;

		[Member("Options")]
		ListView uiOptions = null;

		protected override void Awake()
		{
			base.Awake();

			object context = template.Context;

			if (context is not GamePersonaVisit visit)
			{
				return;
			}

			// A visit without a contract has nothing to fire, so the window is left unfilled.
			if (visit.WorkContract == null)
			{
				return;
			}

			uiTitle.text = visit.FullName;

			uiDescription.text = L18N.T("gm.coworker.salary.what.label", visit.WorkContract.Spec.Title, visit.WorkContract.Salary.Links("  "));


			// Clearing first leaves this component's handler as the only one attached to the list.
			uiOptions.OnRenderItem.RemoveAllListeners();
			uiOptions.OnRenderItem.AddListener(RenderOption);

			// Each item carries its fire option spec in Value; RenderOption and the selection
			// handler both read it back from there.
			uiOptions.Items = Deps.StoryUniverse.Get.WorkGameplay.FireOptions.Select(spec => new ListViewItem(spec.Title)
			{
				Value = spec
			}).ToArray();

			uiOptions.OnSelected.RemoveAllListeners();
			uiOptions.OnSelected.AddListener((item, tr) =>
			{
				if (item.Value is not WorkGameplayFireOptionSpec spec)
				{
					return;
				}

				// The contract is checked again on selection because the window can stay open
				// after Awake.
				if (visit.WorkContract == null)
				{
					GameWindows.ShowFailedAction(L18N.T("gm.visitor.not.have.work.contract.msg"));
					return;
				}

				// If paying fails the handler stops here, so nothing is fired without the cost
				// being paid.
				if (!GameCommands.Pay(spec.Cost).Invoke())
				{
					return;
				}

				Deps.Universe.Get.HumanResources.Fire(visit.WorkContract);

				template.WindowView.Hide();

				FocusMessage.Create().WithFlashingText(L18N.T("gm.someone.has.been.fired.what.msg", visit.FullName.Bolded())).AutoDone().Show();
			});
		}

		private void RenderOption(ListViewItem item, Transform tr)
		{
			if (template.Context is not GamePersonaVisit)
			{
				return;
			}

			if (item.Value is not WorkGameplayFireOptionSpec spec)
			{
				return;
			}

			if (tr.TryFindDeepChild<TMP_Text>("Cost", out TMP_Text costText))
			{
				costText.text = spec.Cost.Links("  ");
				// The cost label and its gap are hidden together when the option costs nothing.
				costText.gameObject.SetActive(spec.Cost.IsNotEmpty());
			}
			if (tr.TryFindDeepChild<RectTransform>("CostGap", out RectTransform costGap))
			{
				costGap.gameObject.SetActive(spec.Cost.IsNotEmpty());
			}
		}
	}
	public class WorkHireWindowView : AbstractComponent
	{
		[Autowired]
		WindowContentTemplate? template = null;

		[Member("Title")]
		TMP_Text? uiTitle = null;

		[Member("Description")]
		TMP_Text? uiDescription = null;

		[Member("Specs")]
		ListView? uiSpecs = null;

		protected override void Awake()
		{
			base.Awake();

			StoryUniverse storyUniverse = Deps.StoryUniverse.Get;

			object context = template!.Context;

			if (context is not GamePersonaVisit visit)
			{
				return;
			}

			uiTitle!.text = visit.FullName;

			uiDescription!.text = L18N.T("gm.hiring.cost.what.label", storyUniverse.WorkGameplay.HireCost.Links("  ", false, "---"));


			uiSpecs!.OnRenderItem.RemoveAllListeners();
			uiSpecs!.OnRenderItem.AddListener(RenderSpec);

			GameWorkHumanResources humanResources = Deps.Universe.Get.HumanResources;

			// A contract is created for each unlocked work when the window opens; only the
			// selected one is passed to Hire.
			uiSpecs!.Items = Deps.Universe.Get.HumanResources.GetUnlockedWorks().Select(spec => new ListViewItem(spec.Title, spec.Icon)
			{
				Value = humanResources.CreateContract(visit, spec)
			}).ToArray();

			uiSpecs!.OnSelected.RemoveAllListeners();
			uiSpecs!.OnSelected.AddListener((item, tr) =>
			{
				// Kicked-out visitors are refused before any contract or cost check.
				if (visit.IsKickedOut)
				{
					GameWindows.ShowFailedAction(L18N.T("gm.visitor.kicked.not.be.hired.what.msg", visit.FullName.Bolded()));
					return;
				}

				if (item.Value is GameWorkContract contract)
				{
					if (!visit.IsCanBeCoWorkerFor(contract.Spec))
					{
						GameWindows.ShowFailedAction(L18N.T("gm.visitor.cannot-be.a.what.label", contract.Spec.Title));
						return;
					}

					// An inspectable visit needs confirmation. On yes it pays, hires, hides the
					// window and calls Inspect, and the hired message below is not shown.
					if (visit.IsCanToInspect)
					{
						Windows.Confirm(L18N.T("gm.visitor.hire.need.check.msg"), onYes: () =>
						{
							if (!GameCommands.Pay(storyUniverse.WorkGameplay.HireCost).Invoke())
							{
								return;
							}

							humanResources.Hire(contract);

							template.WindowView.Hide();

							visit.Inspect();
						});

						// Returning here keeps the direct hire path below from also running before
						// the player answers.
						return;
					}

					if (!GameCommands.Pay(storyUniverse.WorkGameplay.HireCost).Invoke())
					{
						return;
					}

					humanResources.Hire(contract);

					template.WindowView.Hide();

					FocusMessage.Create().WithFlashingText(L18N.T("gm.visitor.was.hired.what.msg", visit.FullName.Bolded(), contract.Spec.Title)).AutoDone().Show();
				}
			});
		}

		private void RenderSpec(ListViewItem item, Transform itemTransform)
		{
			if (template!.Context is not GamePersonaVisit visit)
			{
				return;
			}

			if (item.Value is GameWorkContract contract)
			{
				// Works the visit cannot take show no salary or gap.
				bool isCanBeCoworker = visit.IsCanBeCoWorkerFor(contract.Spec);

				if (itemTransform.TryFindDeepChild<TMP_Text>("Cost", out TMP_Text? costText))
				{
					if (isCanBeCoworker)
					{
						costText.gameObject.SetActive(true);
						costText.text = contract.Salary.Links("  ");
						costText.gameObject.SetActive(contract.Salary.IsNotEmpty());
					}
					else
					{
						costText.gameObject.SetActive(false);
					}
				}
				if (itemTransform.TryFindDeepChild<RectTransform>("CostGap", out RectTransform? costGap))
				{
					if (isCanBeCoworker)
					{
						costGap.gameObject.SetActive(true);
						costGap.gameObject.SetActive(contract.Salary.IsNotEmpty());
					}
					else
					{
						costGap.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
