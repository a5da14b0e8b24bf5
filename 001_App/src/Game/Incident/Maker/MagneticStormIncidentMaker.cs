/*
 * Creates a magnetic storm that lowers Patience, and also Mood at high intensity, for every
 * non-character visitor visit, then announces it as TV news and as a storyteller message. A marker
 * value stored in the universe spaces storms about two days apart. The returned score grows with
 * intensity.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker {
[CreateAssetMenu(fileName = "MagneticStormIncidentMaker", menuName = "Game/IncidentMaker/MagneticStormIncidentMaker")]
public class MagneticStormIncidentMaker : AbstractIncidentMaker {
  public override int AmountPer100Days => 10;

  public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue {
    min = +0.1f,
    max = +0.25f,
  };

  public override IncidentMakerResult Make() {
    if (!Deps.Universe.Exists) {
      return IncidentMakerResult.NotMade();
    }

    // 60 * 24 * 2 - 1 is 2879 minutes, one minute short of two days; while the marker exists and
    // this check reports false, no storm is made.
    if (Deps.Universe.Get.HasValue("MagneticStormIncidentMaker")
        && !Deps.Universe.Get.IsValueUpdatedAtAfterMinutes("MagneticStormIncidentMaker", 60 * 24 * 2 - 1)) {
      return IncidentMakerResult.NotMade();
    }

    // The marker is set before any effects are applied, which restarts the cooldown for this
    // storm.
    Deps.Universe.Get.SetValue("MagneticStormIncidentMaker", "1");

    var intensity = GameDice<int>.Of(2, 2, 3, 3, 4, 3, 5, 1).Roll();
    // Example: intensity 4 and a range roll of 10 give 40 Patience lost; because 4 exceeds 3, Mood
    // also drops by 4 times a second roll.
    var patienceEffect = intensity * GameRandom.Default.Range(8, 13);
    var effects = GameResources.Of("Patience", -patienceEffect);
    if (intensity > 3) {
      effects.Inc(StoryResource.Mood, -intensity * GameRandom.Default.Range(8, 13));
    }

    Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident {
      ShowType = GameIncidentShowType.TV_NEWS,
      Title = L18N.T("gm.incident.magnetic.storm.title"),
      Description = L18N.T("gm.incident.magnetic.storm.description", RichTexts.Bolded(intensity)),
      NewsText = new[] {
        L18N.T_RandomOfSerial("gm.incident.magnetic.storm.news"),
        L18N.T_RandomOfSerial("gm.incident.magnetic.storm.what.news", 1, RichTexts.Bolded(intensity)),
        L18N.T_RandomOfSerial("gm.incident.magnetic.storm.patience.news", 1, RichTexts.Bolded(patienceEffect)),
      },
    }, false);

    Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident {
      ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
      Title = L18N.T("gm.incident.magnetic.storm.tell", RichTexts.Bolded(intensity), RichTexts.Links(effects, "  ", true)),
    }, false);

    Deps.Universe.Get.Migration.Visits.ForEach(visit => {
      if (visit.IsVisitor && !visit.IsCharacter) {
        // The same effects object is applied to each matching visit, tagged with the storm's key.
        visit.PutResources(effects, "gm.incident.magnetic.storm");
      }
    });

    // Intensity 2 scores 0.1 and intensity 5 scores 0.25, which are the bounds of
    // PossibleNegativeScore.
    return IncidentMakerResult.Made(intensity * 0.05f);
  }
}
}
