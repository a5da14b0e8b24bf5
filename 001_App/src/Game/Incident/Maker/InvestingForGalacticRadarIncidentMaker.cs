/*
 * Offers, through a high-priority radio call from the Chief Scientist visit, to buy all remaining
 * iterations of the current galactic radar cycle at once. Make goes ahead only when the radar is
 * available, its cycle is SEARCHING and the protagonist already has the full price. The call then
 * gives two options: yes charges that price and grants the iterations, and no just closes the
 * call. The incident reports a fixed score of -0.15, which matches PossibleNegativeScore.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Radar;
using App.Game.Radio;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker {
[CreateAssetMenu(fileName = "InvestingForGalacticRadarIncidentMaker", menuName = "Game/IncidentMaker/InvestingForGalacticRadarIncidentMaker")]
public class InvestingForGalacticRadarIncidentMaker : AbstractIncidentMaker {
  /// <summary>
  /// Money charged for each missing iteration, so the offer price grows linearly with how many
  /// iterations the cycle still lacks.
  /// </summary>
  [SerializeField] private int iterationCost = 50;

  public override int AmountPer100Days => 10;

  public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue {
    min = -0.15f,
    max = -0.15f,
  };

  public override GameIncidentShowTime[] ShowTimes { get; } = new GameIncidentShowTime[1];

  public override IncidentMakerResult Make() {
    if (Deps.Radar.GetOrDefault?.IsAvailable != true) {
      return IncidentMakerResult.NotMade();
    }

    var radar = Deps.Radar.GetOrDefault;
    if (radar?.CurrentCycle?.Status != GameRadarCycleStatus.SEARCHING) {
      return IncidentMakerResult.NotMade();
    }

    var cycle = Deps.Radar.GetOrDefault.CurrentCycle;
    // Example: a cycle with MaxIterationAmount 10 and IterationAmount 4 needs 6 iterations, so
    // with the default iterationCost of 50 the price is 300 money.
    var needIterationAmount = cycle.MaxIterationAmount - cycle.IterationAmount;
    var cost = GameResources.Of(StoryResource.Money, needIterationAmount * iterationCost);
    // Affordability is checked against the full price before the signal is built, and a missing
    // protagonist also stops the incident here.
    if (Deps.Protagonist.GetOrDefault?.Resources.Has(cost) != true) {
      return IncidentMakerResult.NotMade();
    }

    var signal = new GameRadioSignal {
      Priority = GameRadioSignalPriority.HIGH,
      Visit = Deps.Universe.GetOrDefault?.GetOrCreateCharacterVisit("Chief Scientist"),
      AutoAnswer = true,
      SendMailRecord = true,
      Script = new GameRadioSignalScript {
        Messages = new[] {
          L18N.T_RandomOfSerial("gm.incidents.radar.investing.message"),
          L18N.T_RandomOfSerial("gm.incidents.radar.investing.message.what", 1, RichTexts.Links(cost)),
        },
        Options = new[] {
          new GameRadioSignalScriptOption {
            Text = L18N.T("gm.incidents.radar.investing.option.yes"),
            Cost = cost,
            CustomAction = _ => { Deps.Protagonist.GetOrDefault?.Resources.Inc(StoryResource.GalacticIteration, needIterationAmount); },
            Script = new GameRadioSignalScript {
              Messages = new[] { L18N.T_RandomOfSerial("gm.incidents.radar.investing.message.yes"), },
              Options = new[] { GameRadioOptions.OkayAndDisconnect() },
            },
          },
          new GameRadioSignalScriptOption {
            Text = L18N.T("gm.incidents.radar.investing.option.no"),
            Script = new GameRadioSignalScript {
              Messages = new[] { L18N.T_RandomOfSerial("gm.incidents.radar.investing.message.no"), },
              Options = new[] { GameRadioOptions.OkayAndDisconnect() },
            },
          },
        },
      },
    };

    Deps.Radio.GetOrDefault?.SendSignal(signal);

    return IncidentMakerResult.Made(-0.15f);
  }
}
}
