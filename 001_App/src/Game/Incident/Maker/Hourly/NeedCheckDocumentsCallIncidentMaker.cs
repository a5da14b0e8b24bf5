/*
 * Produces an hourly radio call from an impatient visitor who wants their documents checked. A
 * visitor qualifies when their patience lies in a configurable range and they can be inspected.
 * Accepting ends the call and starts the inspection. Answering "later" costs the visitor patience
 * and food and re-offers the check. The visit is not marked as used, so the same visitor can call
 * again on later hours while still qualifying.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Radio;
using Common;
using Common.Ext;
using Common.Types;
using UnityEngine;
using Deps = App.Deps;


namespace App.Game.Incident.Maker.Hourly
{
	[CreateAssetMenu(fileName = "NeedCheckDocumentsCallIncidentMaker", menuName = "Game/IncidentMaker/NeedCheckDocumentsCallIncidentMaker")]
	public class NeedCheckDocumentsCallIncidentMaker : AbstractIncidentMaker
	{
		/// <summary>
		/// The range is inclusive by name and defaults to 1 to 33 patience. Visitors outside it, or
		/// with no patience resource, are never picked.
		/// </summary>
		[SerializeField]
		private RangeValue patienceRange = new() { min = 1, max = 33 };

		public override GameIncidentShowTime[] ShowTimes { get; } = { GameIncidentShowTime.EVERY_HOUR };
		
		public override RangeFloatValue PossibleNegativeScore { get; } = new() { min = 0.01f, max = 0.01f };

		public override IncidentMakerResult Make()
		{
			var patienceResource = StoryResource.Patience;
			if (patienceResource == null)
			{
				return IncidentMakerResult.NotMade();
			}
			
			var inspectVisit = Deps.Universe.GetOrDefault?.Migration?.Visits

					.Where(it => !it.IsOver)
					.Where(it => !it.Character)

					.Where(it => it.IsVisitor)
					
					.Where(it => it.Resources.TryGet(patienceResource, out var resource) && patienceRange.Contains(resource.Value))
					.Where(it => it.IsCanToInspect)
					
					.Randomized()
					.FirstOrDefault();
					
			if (inspectVisit == null)
			{
				return IncidentMakerResult.NotMade();
			}
			
			// Putting the call off lowers patience by 10 to 20 and food by 20 to 40. A visitor at
			// 20 patience losing 15 drops to 5 and still qualifies next hour.
			var effects = GameResources.Of(StoryResource.Patience, GameRandom.Default.Range(-20, -10));
			effects.Inc(StoryResource.Food, GameRandom.Default.Range(-40, -20));

			var looksAtDocumentsResponse = new GameRadioSignalScriptOption {
					
				Icon = "papers-your-welcome",
				Text = L18N.T("gm.visitor.talk.option.check.docs"),
	
				CustomAction = context => {
					// The call is closed before the inspection starts, so the inspection does not
					// run alongside an open radio dialogue.
					context.Disconnect();
					inspectVisit.Inspect();
				},
			};

			var callSignal = new GameRadioSignal
			{
				Priority = GameRadioSignalPriority.LOW,
				Visit = inspectVisit,
				AdditionalCallTryCount = GameRandom.Default.Range(1, 3),
				SendMailRecord = false,
				Script = new GameRadioSignalScript
				{
					Messages = new[] {
						L18N.T_RandomOfSerial("gm.need.check.documents.ask.hello")
						+ " "
						+ L18N.T_RandomOfSerial("gm.need.check.documents.ask.what")
					},
					Options = new[]
					{
						looksAtDocumentsResponse,
						new GameRadioSignalScriptOption
						{

							Text = L18N.T("gm.later.button"),
							
							CustomAction = context => {
								context.GiveResourcesForVisitor(effects);
							},
							
							Script = new GameRadioSignalScript
							{
								Messages = new[]
								{
									L18N.T_RandomOfSerial("gm.need.check.documents.ask.later")
								},
								Options = new GameRadioSignalScriptOption[]
								{
									looksAtDocumentsResponse,
									GameRadioOptions.Later()
								}
							}
						}
					}
				},
			};
			
			Deps.Radio.GetOrDefault?.SendSignal(callSignal);
			return IncidentMakerResult.Made(0.01f);
		}
	}
}
