/*
 * Decides when the chief scientist calls to push the player into starting research, and builds
 * that radio call. CanSpawn requires a cooldown that grows with each deferral to have passed, a
 * usable lab, the station screen, no pending tasks, no ongoing research and at least two
 * affordable techs. Prepare composes a branching dialogue whose replies feed the same cooldown
 * counter, and the sent signal re-runs CanSpawn to stay current.
 */
using App.BehaviourX;
using App.DataTypes;
using App.Game.Act;
using App.Game.Context;
using App.Game.Radio;
using App.Game.Support;
using App.Game.Tech;
using App.Systems;
using Common;
using Common.Types;
using Common.Unity.Ext;
using Common.UX;
using System;
using System.Linq;

namespace App.Game.Incident.Impl.Support {
  [GameIncidentInfo("ChiefScientistHintNeedResearching")]
  public class ChiefScientistHintNeedResearchingIncidentImpl : AbstractIncidentImpl {
    /// <summary>
    /// Counts deferrals. Its value and update time set the cooldown in CanSpawn; "go to lab" and
    /// "later" increment it, and choosing a tech resets it.
    /// </summary>
    private readonly GameUniverseCounter laterClickCounter = new("ChiefScientistHintNeedResearchingIncidentImpl@later");
    private readonly GameContext disabledContext = new() { Data = new GameContextData { Name = "ChiefScientistCallDisabled" } };
    /// <summary>
    /// Negated flag check. Prepare fires an action of the same name once the signal is sent.
    /// </summary>
    private readonly GameContext firstCall = new() { Data = new GameContextData { Not = true, Name = "ChiefScientistCallFirstAlreadyCalled" } };
    public ChiefScientistHintNeedResearchingIncidentImpl(GameIncident incident) : base(incident) { }
    public override bool CanSpawn(App.DataTypes.Incident.IncidentSpawnerSpec spawner) {
      if (disabledContext.IsTrue()) return false;

      var lastCallAt = laterClickCounter.UpdatedAt;
      if (lastCallAt != null) {
        // The cooldown grows 8 hours per deferral from a base of 24 hours. A value of 0 gives 1440
        // minutes and 3 gives 2880; from 9 upward the 5760-minute cap (96 hours) applies.
        var minutes = 60 * (24 + laterClickCounter.Value * 8);
        if (minutes > 5760) minutes = 5760;
        var diff = GameDate.Now.DiffInMinutes(lastCallAt.Value);
        if (diff < minutes) return false;
      }

      if (Deps.Universe.Exists) {
        var labUnlocked = Deps.Universe.Apply((it) => it.IsOpenedElement("Lab") && !it.IsBrokenElement("Lab"));
        if (labUnlocked) {
          if (SingletonPerScene<Navigator>.Current.CurrentScreen?.Name != "space_station") return false;
          // A missing task manager passes; only a present, non-empty one blocks the call.
          if (Deps.TaskManager.GetOrDefault?.IsEmpty == false) return false;

          var tech = Deps.Universe.Get.Tech;

          var researchingTech = tech.FindResearchingTech();
          if (researchingTech != null) return false;

          var lastResearchedTech = tech.FindLastResearched();
          var isWorkCare = false;
          // With nothing researched beyond the root, the call waits until hour 13 of game time.
          if (lastResearchedTech == null || lastResearchedTech.Spec.name == "Root Tech") {
            lastResearchedTech = null;
            isWorkCare = Deps.Universe.Apply((it) => it.Now.Hour >= 13);
          } else if (lastResearchedTech.ResearchedAt != null && Deps.Universe.Apply((it) => it.Now.Add(0, 0, 1).IsAfter(lastResearchedTech.ResearchedAt.Value))) {
            if (tech.IsTreeUnlocked()) return false;
            // Reached when Now.Add(0, 0, 1) is after the last research date. A fully unlocked tree
            // stops the call; otherwise it waits until after the work day's start hour. A last
            // tech with no research date leaves isWorkCare false, so the method returns false.
            isWorkCare = Deps.Universe.Apply((it) => it.Now.Hour > it.Story.WorkDayStartHour);
          }

          if (isWorkCare) {
            var canBeResearching = Deps.Tech.GetOrDefault?.FindCanBeResearchingAndUnlockWithFee();
            // Count() on a null result is null, and null >= 2 is false, so a missing tech service
            // blocks the call.
            return canBeResearching?.Count() >= 2;
          }
        }
      }

      return false;
    }
    public override void Prepare() {
      base.Prepare();
      Deps.Radio.OnExists((instance) => {
        var lastTech = Deps.Universe.Apply((it) => it.Tech.FindLastResearched(), (GameTech)null);

        var greetingMessage = L18N.T_RandomOfSerial("gm.lab.doesnt.work.hello");
        var warnMessage = L18N.T_RandomOfSerial("gm.lab.doesnt.work.hint");

        // Falls back to an empty array when the tech service is missing, so the sorting and length
        // checks below still run.
        var availableTechs = Deps.Tech.GetOrDefault?.FindCanBeResearchingAndUnlockWithFee().ToArray() ?? Array.Empty<GameTech>();
        var noAvailableTechOptions = GameRadioOptions.TechsToResearch(availableTechs, (tech) => { laterClickCounter.Reset(); });
        var options = noAvailableTechOptions.Append(GameRadioOptions.GoToLab(() => { laterClickCounter.Inc(); }));

        // Sub-dialogue listing researchable techs plus a lab shortcut. It is reused as a top-level
        // option and, for short lists, merged into the main script.
        var leafOption = new GameRadioSignalScriptOption() {
          Icon = "question-mark",
          Text = L18N.T("gm.let.your.options.button"),
          Script = new() {
            Messages = new[] { L18N.T_RandomOfSerial("gm.lab.doesnt.work.lets.options.phrase") },
            Options = options?.ToArray()
          }
        };

        // The first call is important and auto-answered. IsActual re-runs CanSpawn, which ignores
        // its argument, so the call lapses once conditions fail. Disconnecting ends the incident
        // only if research has started.
        var signal = new GameRadioSignal {
          Priority = firstCall.IsTrue() ? GameRadioSignalPriority.IMPORTANT : GameRadioSignalPriority.SYSTEMS_NOTIFICATION,
          AutoAnswer = firstCall.IsTrue(),
          IsActual = () => CanSpawn(null),
          IncomeName = L18N.T("gm.space.lab.label"),
          OnDisconnected = () => {
            if (Deps.Universe.Get.ResearchingTech != null) {
              Deps.Storyteller.Get.EndIncident(incident);
            }
          },
          AdditionalCallTryCount = 0,
          Visit = Deps.Universe.Apply((it) => it.GetOrCreateCharacterVisit("Chief Scientist")),
          Script = new() {
            Messages = new[] {
              greetingMessage + " " + warnMessage,
              (lastTech == null
                ? L18N.T("gm.lab.doesnt.work.phrase2")
                : L18N.T("gm.lab.doesnt.work.phrase3", RichTexts.Link(lastTech))) + " " +
                  L18N.T_RandomOfSerial("gm.lab.doesnt.work.end.phrase")
            },
            Options = new[] {
              leafOption,
              GameRadioOptions.GoToLab(() => { laterClickCounter.Inc(); }),
              GameRadioOptions.Later(() => { laterClickCounter.Inc(); }),
            }
          }
        };

        var sortedTechs = availableTechs.OrderByDescending(it => it.Spec.Importance).ToArray();
        // Gap between the two most important techs; it is 0 with fewer than two. For example,
        // importances 2.0 and 1.2 give 0.8, which is above 0.5, so a single recommendation
        // replaces the default script.
        var importanceDiff = sortedTechs.Length > 1 ? sortedTechs[0].Spec.Importance - sortedTechs[1].Spec.Importance : 0;
        if (importanceDiff > 0.5f) {
          var importantTech = sortedTechs[0];

          signal.Script = new GameRadioSignalScript {
            Messages = signal.Script.Messages.Append(L18N.T_RandomOfSerial("gm.lab.doesnt.work.lets.one.option.phrase", 1, RichTexts.Link(importantTech))).ToArray(),
            Options = new[] {
              new GameRadioSignalScriptOption() {
                Icon = importantTech.Spec.Icon ? importantTech.Spec.Icon.GetName() : null,
                Text = L18N.T("gm.lab.doesnt.work.lets.one.option.select"),
                Cost = GameCosts.Of(importantTech),
                Script = new GameRadioSignalScript() {
                  Messages = new[] {
                    L18N.T_RandomOfSerial("gm.lab.doesnt.work.lets.one.option.done.phrase", 1, RichTexts.Link(importantTech)),
                  },
                  Options = new[] {
                    GameRadioOptions.OkayAndDisconnect((context) => {
                      laterClickCounter.Reset();
                      // Resets the counter before starting research, so the next cooldown is
                      // computed from value 0.
                      importantTech.Research();
                    })
                  }
                }
              },
              GameRadioOptions.GoToLab(() => { laterClickCounter.Inc(); }),
              GameRadioOptions.Later(() => { laterClickCounter.Inc(); }),
              leafOption
            }
          };
        } else if (availableTechs != null && availableTechs.Length <= 3) {
          // Three or fewer techs with no clear favourite: the options sub-dialogue is inlined with
          // a "later" choice. More than three techs keep the default three-option menu.
          signal.Script = new GameRadioSignalScript {
            Messages = signal.Script.Messages.Concat(leafOption.Script.Messages).ToArray(),
            Options = leafOption.Script.Options.Append(GameRadioOptions.Later(() => { laterClickCounter.Inc(); })).ToArray(),
          };
        }

        instance.SendSignal(signal);

        // Fired after sending, so it sets the priority and auto-answer of later calls through
        // firstCall.
        new GameActionData { Name = "ChiefScientistCallFirstAlreadyCalled" }.DoAction(null);
      });
    }
  }
}
