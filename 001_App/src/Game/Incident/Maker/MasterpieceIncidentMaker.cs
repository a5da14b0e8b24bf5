/*
 * Has a random visiting race call the player by radio to sell a masterpiece station object the
 * player does not have yet, either as shop stock with a positive count or as an object placed on
 * the station. The price is rolled from the dice setup, raised for each masterpiece already owned,
 * and then randomly adjusted by up to ten percent either way. The nested InformTv function
 * publishes TV news about the masterpiece and is wired into every end of the conversation:
 * ignoring the call, buying, declining after hearing the price, and refusing at the start. Make
 * needs at least 5,000 money and returns a fixed -0.1.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Act;
using App.Game.Radio;
using Common;
using Common.Ext;
using Common.UX;
using UnityEngine;
using L18N = Common.Types.L18N;

namespace App.Game.Incident.Maker {
[CreateAssetMenu(fileName = "MasterpieceIncidentMaker", menuName = "Game/IncidentMaker/MasterpieceIncidentMaker")]
public class MasterpieceIncidentMaker : AbstractIncidentMaker {
  /// <summary>
  /// Candidate masterpiece object types; each one is offered only while it is absent from both the
  /// shop inventory and the station.
  /// </summary>
  [SerializeField] private StoryStationObject[] masterpieces;

  /// <summary>
  /// Base price choices from 2,000 to 7,000 money, rolled once per Make before the ownership
  /// scaling is applied.
  /// </summary>
  [SerializeField] private GameIntDiceSetup costOfMasterpiece = new GameIntDiceSetup(
    new GameIntDiceFacetSetup(2000, 1),
    new GameIntDiceFacetSetup(3500, 2),
    new GameIntDiceFacetSetup(4500, 3),
    new GameIntDiceFacetSetup(5000, 2),
    new GameIntDiceFacetSetup(7000, 1)
  );

  public override int AmountPer100Days => 7;

  public override Common.Types.RangeFloatValue PossibleNegativeScore { get; } =
    new Common.Types.RangeFloatValue { min = -0.1f, max = -0.1f };

  public override IncidentMakerResult Make() {
    // The gate is a fixed 5,000 money, independent of the price rolled below.
    if (Deps.Protagonist.Get.Resources.Get(StoryResource.Money).Value < 5_000) {
      return IncidentMakerResult.NotMade();
    }

    var races = Deps.Universe.Get.VisitRaces;
    var race = GameRandom.Default.OneOfEnumerable(races);
    var cost = GameResources.Of(StoryResource.Money, costOfMasterpiece.Roll());
    if (race == null) {
      return IncidentMakerResult.NotMade();
    }

    // Collects every station object type the player already has, both from shop stock with a
    // positive count and from objects placed on the station; the set keeps each type only once.
    var alreadyExistsObjectTypes = new System.Collections.Generic.HashSet<StoryStationObject>();
    Common.Ext.Utils.ForEach(Deps.InventoryShop.Get, product => {
      if (product.Item.Count <= 0) {
        return;
      }

      if (product.Item.IsType<StoryStationObject>()) {
        var type = product.Item.GetObjectOf<StoryStationObject>();
        alreadyExistsObjectTypes.Add(type);
      }
    });

    foreach (var info in Deps.SpaceStation.Get.AllObjects) {
      alreadyExistsObjectTypes.Add(info.Type);
    }

    var variations = masterpieces.Where(o => !alreadyExistsObjectTypes.Contains(o)).ToArray();
    if (variations.Length == 0) {
      return IncidentMakerResult.NotMade();
    }

    // Counts only owned masterpieces, not all owned objects, and this count drives the price
    // growth.
    var masterpieceObjectCount = masterpieces.Count(o => alreadyExistsObjectTypes.Contains(o));

    // Example: with two masterpieces owned the exponent is 1 + 0.1 * 2 = 1.2, and the next line
    // then scales the result by a factor between 0.9 and 1.1.
    cost.Pow(1 + 0.1f * masterpieceObjectCount);
    cost.Mul(1 + GameRandom.Default.Range(-0.1f, 0.1f));

    var masterpiece = GameRandom.Default.OneOfEnumerable(variations);
    if (masterpiece == null) {
      return IncidentMakerResult.NotMade();
    }

    // A local function, so that each branch below can publish the same news for the chosen
    // masterpiece; the image key joins a station-object prefix with the masterpiece's Name.
    void InformTv() {
      var tell = Deps.Storyteller.Get;
      tell.NewIncident(new GameIncident {
        ShowType = GameIncidentShowType.TV_NEWS,
        Title = L18N.T_RandomOfSerial("gm.incident.masterpiece.title"),
        Description = L18N.T_RandomOfSerial("gm.incident.masterpiece.description"),
        Image = "station-object@" + masterpiece.Name,
        NewsText = new[] {
          L18N.T_RandomOfSerial("gm.incident.masterpiece.news.intro"),
          "   ",
          L18N.T_RandomOfSerial("gm.incident.masterpiece.news.where"),
          L18N.T_RandomOfSerial("gm.incident.masterpiece.news.what"),
          "  ",
          RichTexts.Bolded(masterpiece.Title),
          "   ",
          L18N.T_RandomOfSerial("gm.incident.masterpiece.news.wanted"),
        }
      }, false);
    }

    // The race calls with AutoAnswer off and two extra call attempts; if the call is ignored,
    // IgnoreAction still runs InformTv.
    Deps.Storyteller.Get.NewIncident(new GameIncident {
      BeginAction = new GameAction {
        RadioSignal = new GameActionRadioSignal {
          Race = race,
          AdditionalCallTryCount = 2,
          AutoAnswer = false,
          IgnoreAction = new GameAction {
            CustomAction = InformTv,
          },
          Messages = new[] {
            L18N.T_RandomOfSerial("gm.incident.masterpiece.radio.intro"),
            L18N.T_RandomOfSerial("gm.incident.masterpiece.radio.what"),
            L18N.T_RandomOfSerial("gm.incident.masterpiece.radio.deal", 1, RichTexts.Bolded(masterpiece.Title)),
          },
          Options = new[] {
            new GameRadioSignalScriptOption {
              Text = L18N.T("gm.incident.masterpiece.radio.option.yes"),
              Script = new GameRadioSignalScript {
                Messages = new[] {
                  L18N.T_RandomOfSerial("gm.incident.masterpiece.radio.yes",
                    1, RichTexts.Links(cost)),
                },
                Options = new[] {
                  new GameRadioSignalScriptOption {
                    // The cost is attached to this final confirm option, which grants one station
                    // object of the masterpiece type with a notification and then runs InformTv.
                    Cost = cost,
                    Text = L18N.T("gm.incident.masterpiece.radio.option.yes.yes"),
                    Action = new GameAction {
                      StationObject = new GameActionStationObject {
                        Count = 1,
                        Notification = true,
                        Type = masterpiece.Name,
                      },
                      CustomAction = InformTv,
                    },
                    Script = new GameRadioSignalScript {
                      Messages = new[] { L18N.T_RandomOfSerial("gm.incident.masterpiece.radio.yes.yes") },
                    },
                  },
                  new GameRadioSignalScriptOption {
                    Text = L18N.T("gm.incident.masterpiece.radio.option.yes.no"),
                    Script = new GameRadioSignalScript {
                      Messages = new[] { L18N.T_RandomOfSerial("gm.incident.masterpiece.radio.yes.no") },
                      Options = new[] { GameRadioOptions.OkayAndDisconnect(_ => InformTv()) },
                    },
                  },
                },
              },
            },
            new GameRadioSignalScriptOption {
              Text = L18N.T("gm.incident.masterpiece.radio.option.no"),
              Script = new GameRadioSignalScript {
                Messages = new[] { L18N.T_RandomOfSerial("gm.incident.masterpiece.radio.no") },
                Options = new[] { GameRadioOptions.OkayAndDisconnect(_ => InformTv()) },
              },
            },
          },
        },
      },
    }, false);

    return IncidentMakerResult.Made(-0.1f);
  }
}
}
