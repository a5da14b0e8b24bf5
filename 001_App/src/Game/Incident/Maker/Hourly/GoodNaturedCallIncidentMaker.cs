/*
 * Produces an hourly radio call in which a content visitor with one of the configured good-natured
 * traits calls just to say something kind. The player's only answer leads to a thank-you and a
 * disconnect. No resources or ratings change. The chosen visit is marked as used, so each visitor
 * calls at most once.
 */
using System.Linq;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using App.Game.Radio;
using Common.Ext;
using Common.Types;
using UnityEngine;
using Deps = App.Deps;
using L18N = Common.Types.L18N;


namespace App.Game.Incident.Maker.Hourly
{
	[CreateAssetMenu(fileName = "GoodNaturedCallIncidentMaker", menuName = "Game/IncidentMaker/GoodNaturedCallIncidentMaker")]
	public class GoodNaturedCallIncidentMaker : AbstractIncidentMaker
	{
		/// <summary>
		/// The trait list is set on the asset in the Unity editor. A visitor qualifies when any of
		/// their traits appears in it.
		/// </summary>
		[SerializeField]
		private PersonaTrait[] goodNaturedTraits;

		public override GameIncidentShowTime[] ShowTimes { get; } = { GameIncidentShowTime.EVERY_HOUR };
		
		public override RangeFloatValue PossibleNegativeScore { get; } = new() { min = 0.025f, max = 0.025f };

		public override IncidentMakerResult Make()
		{
			var mood = StoryResource.Mood;
			if (mood == null)
			{
				return IncidentMakerResult.NotMade();
			}
			
			var okayVisit = Deps.Universe.GetOrDefault?.Migration?.Visits

					.Where(it => !it.IsOver)
					.Where(it => it.Resources.Has(mood))
					
					.Where(it => it.IsVisitor)
					.Where(it => it.Nature.Traits.Any(trait => goodNaturedTraits.Contains(trait)))
					
					.Where(it => !IsMarkedAsUsed(it))
					.Where(it => it.Resources.GetValueFactor(mood) > 0.5f)
					
					.Randomized()
					.FirstOrDefault();
					
			if (okayVisit == null)
			{
				return IncidentMakerResult.NotMade();
			}

			var callSignal = new GameRadioSignal
			{
				Priority = GameRadioSignalPriority.LOW,
				Visit = okayVisit,
				SendMailRecord = false,
				Script = new GameRadioSignalScript
				{
					Messages = new[] {
						L18N.T_RandomOfSerial("gm.visitor.talk.good.natured.hello")
						+ " "
						+ L18N.T_RandomOfSerial("gm.visitor.talk.good.natured")
					},
					Options = new[]
					{
						new GameRadioSignalScriptOption
						{
							Text = L18N.T("gm.visitor.talk.option.good.natured"),
							Script = new GameRadioSignalScript
							{
								Messages = new[]
								{
									L18N.T_RandomOfSerial("gm.visitor.talk.good.natured.thanks"),
								},
								Options = new GameRadioSignalScriptOption[]
								{
									GameRadioOptions.OkayAndDisconnect()
								}
							},
						},
					}
				},
			};
			
			MarkAsUsed(okayVisit);
			Deps.Radio.GetOrDefault?.SendSignal(callSignal);

			// The reported score matches the fixed PossibleNegativeScore of 0.025.
			return IncidentMakerResult.Made(0.025f);
		}
	}
}
