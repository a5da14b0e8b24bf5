/*
 * Produces an hourly radio call in which a visitor with a poor or hoarder trait asks the station
 * for money. Make checks a two-day cooldown kept in the universe, picks one ongoing, unused,
 * non-character visitor at random, and rolls a donation sum. It then builds a nested dialogue
 * whose options charge that sum and shift the visitor's mood and patience, and which may add a
 * thanks or anger rating. The visit is marked as used and the signal sent before the incident is
 * reported as made.
 */
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using App.Game.Radio;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;
using Deps = App.Deps;


namespace App.Game.Incident.Maker.Hourly
{
	[CreateAssetMenu(fileName = "BeggarCallIncidentMaker", menuName = "Game/IncidentMaker/BeggarCallIncidentMaker")]
	public class BeggarCallIncidentMaker : AbstractIncidentMaker
	{
		public override GameIncidentShowTime[] ShowTimes { get; } = { GameIncidentShowTime.EVERY_HOUR };
		
		public override RangeFloatValue PossibleNegativeScore { get; } = new() { min = 0.01f, max = 0.01f };
		
		public override int AmountPer100Days { get; } = 4;
		
		public override IncidentMakerResult Make()
		{
			// A universe value under this maker's key acts as a cooldown. While it exists and the
			// 2880-minute (two-day) check reports false, no call is made.
			if (
				Deps.Universe.Get.HasValue("BeggarCallIncidentMaker")
				&& !Deps.Universe.Get.IsValueUpdatedAtAfterMinutes("BeggarCallIncidentMaker", 2880)
				)
			{
				return IncidentMakerResult.NotMade();
			}
			
			var moneyResource = StoryResource.Money;
			if (moneyResource == null)
			{
				return IncidentMakerResult.NotMade();
			}
			
			var beggarTraits = new HashSet<PersonaTrait>
			{
				PersonaTrait.ByName("Poor"),
				PersonaTrait.ByName("Poor 2x"),
				PersonaTrait.ByName("Hoarder"),
				PersonaTrait.ByName("Hoarder 2x"),
			};
			
			// Characters, visits already over and visits already used by this maker are skipped,
			// so one visitor on the station begs only once.
			var beggarVisit = Deps.Universe.GetOrDefault?.Migration?.Visits

					.Where(it => !it.IsOver)
					.Where(it => !it.IsCharacter)
					.Where(it => !IsMarkedAsUsed(it))
					
					.Where(it => it.IsVisitor)
					.Where(it => it.Nature.Traits.Any(trait => beggarTraits.Contains(trait)))
					
					.Randomized()
					.FirstOrDefault();
					
			// The null-conditional chain yields null when the universe or its migration is
			// missing, so this check covers that case as well as having no matching visitor.
			if (beggarVisit == null)
			{
				return IncidentMakerResult.NotMade();
			}
			
			// Six facets run from 50 to 1000. The second Facet argument differs per value and
			// shapes how often each amount is rolled.
			int money = new GameDice<int>()
					.Facet(50, 1)
					.Facet(100, 3)
					.Facet(200, 4)
					.Facet(400, 3)
					.Facet(500, 2)
					.Facet(1000, 1)
					.Roll()
					;

			// This applies a jitter of up to ten percent either way: a roll of 200 with factor
			// 1.05 gives 210.
			money = Mathf.RoundToInt(money * GameRandom.Default.Range(0.9f, 1.1f));

			// The station-objects cost adjustment applies only when an economy instance exists;
			// otherwise the jittered sum is charged as is.
			Deps.Economy.OnExists(instance => {
				money = instance.GetAppliedCost(GameEconomy.Category.STATION_OBJECTS, money);
			});

			var cost = GameResources.Of(moneyResource, money);
			var costLinks = RichTexts.Links(cost, "  ");

			var chanceToPositiveReview = 0.33f;
			var chanceToNegativeReview = 0.76f;

			// These positive effects (mood 15 to 50, patience 15 to 25) feed every branch;
			// refusals apply them inverted.
			var effects = GameResources.Of(StoryResource.Mood, GameRandom.Default.Range(15, 50));
			effects.Inc(StoryResource.Patience, GameRandom.Default.Range(15, 25));

			var callSignal = new GameRadioSignal
			{
				Priority = GameRadioSignalPriority.LOW,
				Visit = beggarVisit,
				AdditionalCallTryCount = GameRandom.Default.Range(0, 3),
				SendMailRecord = false,
				Script = new GameRadioSignalScript
				{
					Messages = new[] {
						L18N.T_RandomOfSerial("gm.beggar.ask.donation.hello", 1, costLinks),
						L18N.T_RandomOfSerial("gm.beggar.ask.donation.what", 1, costLinks),
					},
					Options = new[]
					{
						new GameRadioSignalScriptOption
						{
							Text = L18N.T("gm.beggar.ask.donation.option.yes"),
							Cost = cost,
							Script = new GameRadioSignalScript
							{
								Messages = new[]
								{
									L18N.T_RandomOfSerial("gm.beggar.ask.donation.thanks"),
								},
								Options = new GameRadioSignalScriptOption[]
								{
									GameRadioOptions.OkayAndDisconnect(context =>
									{
										if(GameRandom.Default.IsTrue(chanceToPositiveReview))
										{
											Deps.Universe.GetOrDefault?.Rating.SpawnByReasonAndAdd(beggarVisit, "BeggarThanks");
										}
										context.GiveResourcesForVisitor(effects);
									})
								}
							}
						},
						new GameRadioSignalScriptOption
						{
							Text = L18N.T("gm.beggar.ask.donation.option.no"),
							CustomAction = context =>
							{
								// A first refusal costs nothing but applies a fifth of the effects
								// inverted, so mood +30 becomes -6. The visitor then asks again.
								context.GiveResourcesForVisitor(effects.Inverted().Muled(0.2f));
							},
							Script = new GameRadioSignalScript
							{
								Messages = new[]
								{
									L18N.T_RandomOfSerial("gm.beggar.ask.donation.no"),
									L18N.T_RandomOfSerial("gm.beggar.ask.donation.try.again"),
								},
								Options = new[]
								{
									new GameRadioSignalScriptOption
									{
										// This is the half-price second offer. The thanks chance
										// drops to about 0.25 (0.33 × 0.75), and the int cast
										// truncates the halved effects, so mood 31 gives 15.
										Text = L18N.T("gm.beggar.ask.donation.option.yes"),
										Cost = cost.Muled(0.5f),
										Script = new GameRadioSignalScript
										{
											Messages = new[]
											{
												L18N.T_RandomOfSerial("gm.beggar.ask.donation.thanks"),
											},
											Options = new GameRadioSignalScriptOption[]
											{
												GameRadioOptions.OkayAndDisconnect(context =>
												{
													if(GameRandom.Default.IsTrue(chanceToPositiveReview * 0.75f))
													{
														Deps.Universe.GetOrDefault?.Rating.SpawnByReasonAndAdd(beggarVisit, "BeggarThanks");
													}
													context.GiveResourcesForVisitor(effects.Mapped(resource => new GameResource(resource.Type, (int)(resource.Value * 0.5f))));
													
												}),
											}
										}
									},
									new GameRadioSignalScriptOption
									{
										Text = L18N.T("gm.beggar.ask.donation.option.yes"),
										Cost = cost,
										Script = new GameRadioSignalScript
										{
											Messages = new[]
											{
												L18N.T_RandomOfSerial("gm.beggar.ask.donation.thanks"),
											},
											Options = new GameRadioSignalScriptOption[]
											{
												GameRadioOptions.OkayAndDisconnect(context =>
												{
													// Paying full price after a refusal raises the
													// thanks chance to 0.495.
													if(GameRandom.Default.IsTrue(chanceToPositiveReview * 1.5f))
													{
														Deps.Universe.GetOrDefault?.Rating.SpawnByReasonAndAdd(beggarVisit, "BeggarThanks");
													}
													context.GiveResourcesForVisitor(effects);
												}),
											}
										}
									},
									new GameRadioSignalScriptOption
									{
										Text = L18N.T("gm.beggar.ask.donation.option.no"),
										CustomAction = context =>
										{
											// On a second refusal there is a 76% chance of an
											// anger rating, the full effects are applied inverted,
											// and the call ends.
											if(GameRandom.Default.IsTrue(chanceToNegativeReview))
											{
												Deps.Universe.GetOrDefault?.Rating.SpawnByReasonAndAdd(beggarVisit, "BeggarAngry");
											}
											context.GiveResourcesForVisitor(effects.Inverted());
											context.Disconnect();
										}
									}
								}
							}
						}
					}
				},
			};
			
			// The visit is marked before sending, so later hours skip this visitor whatever the
			// player answers.
			MarkAsUsed(beggarVisit);
			Deps.Radio.GetOrDefault?.SendSignal(callSignal);

			return IncidentMakerResult.Made(0.01f);
		}
	}
}
