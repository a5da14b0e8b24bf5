/*
 * Gives the Nausea trait and extra Smell to a random share of non-free, non-character visitor
 * visits that hold Food, then reports it as TV news and as a storyteller message. A dice roll sets
 * the share, which is applied to the number of eligible visits. The same filter is applied again
 * to pick the affected visits, so the count and the picks come from one set. No incident is made
 * when Food or the trait is missing, or when nobody ends up affected.
 */
using System.Linq;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker {
[CreateAssetMenu(fileName = "MassPoisoningIncidentMaker", menuName = "Game/IncidentMaker/MassPoisoningIncidentMaker")]
public class MassPoisoningIncidentMaker : AbstractIncidentMaker {
  public override int AmountPer100Days => 5;

  public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue {
    min = 0.06f,
    max = 0.18f,
  };

  public override IncidentMakerResult Make() {
    if (!Deps.Universe.Exists) {
      return IncidentMakerResult.NotMade();
    }

    var foodResource = StoryResource.Food;
    var smellResource = StoryResource.Smell;
    if (foodResource == null) {
      return IncidentMakerResult.NotMade();
    }

    var trait = PersonaTrait.ByName("Nausea");
    if (trait == null) {
      return IncidentMakerResult.NotMade();
    }

    // Rolls the fraction of eligible visits to affect, one of the facet values listed here, from
    // 0.33 to 0.9.
    var affectPart = new GameDice<float>()
      .Facet(0.33f, 2)
      .Facet(0.5f, 4)
      .Facet(0.67f, 3)
      .Facet(0.8f, 2)
      .Facet(0.9f, 1)
      .Roll();

    // Example: 10 eligible visits and a roll of 0.67 give RoundToInt(6.7) = 7; a single eligible
    // visit with a roll of 0.33 rounds to 0, and the incident is dropped.
    var affectCount = Mathf.RoundToInt(
      Deps.Universe.Get.Migration.Visits.Count(visit => !visit.IsFree && !visit.IsCharacter && visit.IsVisitor &&
                                                        visit.Resources.Has(foodResource)) * affectPart);

    if (affectCount == 0) {
      return IncidentMakerResult.NotMade();
    }

    var realCount = 0;
    Deps.Universe.Get.Migration.Visits.Where(visit => !visit.IsFree && !visit.IsCharacter && visit.IsVisitor &&
                                                      visit.Resources.Has(foodResource))
      .Randomized().Take(affectCount).ForEach(visit => {
        // The trait duration is 60 times one of 8, 12 or 16.
        visit.Nature.AddTrait(trait, visit, 60 * GameRandom.Default.OneOf(8, 12, 12, 16));
        visit.Resources.Inc(smellResource, GameRandom.Default.OneOf(2, 4, 4, 4, 6));
        // realCount counts the visits actually changed, and it is this count, not affectCount,
        // that appears in the news.
        realCount++;
      });

    if (realCount == 0) {
      return IncidentMakerResult.NotMade();
    }

    Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident {
      ShowType = GameIncidentShowType.TV_NEWS,
      Title = L18N.T("gm.incident.mass.poisoning.title", (int)(affectPart * 100)),
      Description = L18N.T("gm.incident.mass.poisoning.description", RichTexts.Bolded((int)(affectPart * 100))),
      NewsText = new[] {
        L18N.T_RandomOfSerial("gm.incident.mass.poisoning.news"),
        L18N.T_RandomOfSerial("gm.incident.mass.poisoning.what.news", 1, RichTexts.Bolded(realCount)),
        L18N.T_RandomOfSerial("gm.incident.magnetic.storm.trait.news", 1, RichTexts.Link(trait)),
      },
    }, false);

    Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident {
      ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
      Title = L18N.T("gm.incident.mass.poisoning.tell", RichTexts.Colored(RichTexts.Bolded(realCount), Color.yellow)),
    }, false);

    // A roll of 0.33 scores 0.066 and a roll of 0.9 scores 0.18, both inside
    // PossibleNegativeScore.
    return IncidentMakerResult.Made(affectPart / 5);
  }
}
}
