/*
 * Fills an incident window from the GameIncident set as the template's context: title,
 * description, answer choices and argument values. Answers stay visible only while the incident
 * state is NEW, tracked by an observable polled in Update. Choosing an answer charges its cost,
 * records cancellations with the auditor, shows floating HUD texts, hands the answer to the
 * storyteller and closes the window; the extra trailing entry instead starts the incident with no
 * answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Incident;
using App.Game.Audit;
using App.Game.Incident;
using App.Game.Command;
using Common;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.UX;
using Common.View;
using TMPro;
using UnityEngine;

namespace App.View.Incident
{
	public class IncidentWindowView : AbstractComponent
	{
		[Autowired] private WindowContentTemplate template;

		[Member("Title")] private TMP_Text uiTitle;
		[Member("Description")] private TMP_Text uiDescription;
		[Member("Answers")] private ListView uiAnswers;
		[Member("Arguments")] private ListView uiArguments;
		
		private ObservableValue<GameIncidentState> state;
		
		protected override void Awake()
		{
			base.Awake();
			
			var incident = template.Context as GameIncident;
			// Without an incident context nothing is bound and state stays null, so Update has
			// nothing to poll.
			if (incident == null)
			{
				return;
			}

			uiTitle.text = incident.Title;
			uiDescription.text = incident.Description;
			uiAnswers.OnSelected.RemoveAllListeners();
			uiAnswers.OnRenderItem.RemoveAllListeners();
			uiAnswers.OnRenderItem.AddListener(RenderAnswer);
			// Every real answer carries itself as Value; the appended "do nothing" entry carries
			// null, which RenderAnswer and SelectAnswer treat as the no-answer choice.
			uiAnswers.Items = incident.Answers
				.Select(answer => new ListViewItem(answer.Title)
				{
					Value = answer
				})
				.Append(new ListViewItem(L18N.T("gm.relax.and.do.nothing.button"))
				{
					Value = null
				})
				.ToArray();
			
			uiArguments.Items = incident.Arguments
				.Select(pair =>
				{
					// Each argument is matched by name against the spawner's argument specs and
					// formatted by that spec; an argument with no matching spec or no title yields
					// null text.
					var argumentSpec = incident.Spawner.Arguments.FirstOrDefault(it => string.Equals(it.Name, pair.Key, StringComparison.InvariantCulture));
					if (argumentSpec == null || argumentSpec.Title == null)
					{
						return null;
					}

					return $"{argumentSpec.Title}: <b>{argumentSpec.GetValueFormatted(pair.Value)}</b>";
				})
				.Select(it => new ListViewItem(it))
				.Append(new ListViewItem($"Duration: <b>{incident.Duration}</b> day(s)"))
				.ToArray();
			
			uiAnswers.OnSelected.AddListener(SelectAnswer);
			
			state = ObservableValue<GameIncidentState>.Create(() =>
			{
				return incident.State;
			}, NewState);
		}

		private void Update()
		{
			state?.Update();
		}

		private void RenderAnswer(ListViewItem item, Transform itemTransform)
		{
			var value = item.Value as GameIncidentAnswer;

			if (itemTransform.TryFindDeepChild("Cost", out TMP_Text costField))
			{
				costField.text = RichTexts.Links(value?.Cost);
				// The cost text and its spacer are hidden for the null entry and for answers whose
				// cost is empty.
				costField.gameObject.SetActive(value != null && value.Cost.IsNotEmpty());
			}

			if (itemTransform.TryFindDeepChild("CostGap", out RectTransform costGap))
			{
				costGap.gameObject.SetActive(value != null && value.Cost.IsNotEmpty());
			}
		}

		private void NewState(GameIncidentState value)
		{
			uiAnswers.gameObject.SetActive(value == GameIncidentState.NEW);
		}

		private void SelectAnswer(ListViewItem item, Transform tr)
		{
			if (template.Context is not GameIncident incident)
			{
				return;
			}
			
			if (item.Value is GameIncidentAnswer answer)
			{
				// Payment comes first; if it fails the method returns with the incident, window
				// and storyteller untouched.
				if (!GameCommands.Pay(answer.Cost).Invoke())
				{
					return;
				}
				
				if (answer.Cancel)
				{
					GameAuditor.Record("CancelIncident", null, new Dictionary<string, object>()
					{
						{ "incident", incident },
						{ "answer", answer },
					});
				}

				HUDTextView.Create("IncidentAnswer")
					.FromAll(answer.Cost, true)
					.SlideDownAndFadeOut()
					.ShowAtCamera(new Vector2(-3, 3));

				if (!string.IsNullOrWhiteSpace(answer.ResultText))
				{
					HUDTextView.Create("IncidentAnswerResult")
						.WithText(L18N.Expr(answer.ResultText))
						.SlideDownAndFadeOut()
						.ShowAtCamera(new Vector2(-3, 5));
				}
				
				GameStoryteller.Get().ChooseIncidentAnswer(incident, answer);
				template.WindowView.Hide();
				
				return;
			}
			
			GameStoryteller.Get().BeginIncident(incident, null);
			template.WindowView.Hide();
		}
	}
}
