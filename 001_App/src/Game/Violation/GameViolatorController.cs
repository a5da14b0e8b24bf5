/*
 * Scene-level MonoBehaviour that links the violator system to notifications, console commands and
 * station police. Awake registers this component in the scene scope and gives GoToIsolationGoal
 * the isolation-booth type through a static field. Start subscribes to the "NewViolatorCrime"
 * trigger, and OnDestroy removes that subscription. Each reported crime raises a notification and
 * a flashing focus message, and can send an idle police visitor near the crime block to an alarm.
 */
using System.Linq;
using Common.DI;
using Common.Types;
using Common.UX;
using IngameDebugConsole;
using UnityEngine;
using App.DataTypes;
using App.DataTypes.Story.StationObject;
using App.Game.Notification;
using App.Game.Visit;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using App.Game.Violation;
using App.Game.World;
using App.Game.World.Component;

namespace App.Game.Violation
{
  public class GameViolatorController : MonoBehaviour
  {
    [SerializeField] public StoryStationObject isolationBoothObjectType;
    [SerializeField] public AlienRace policeRace;
          
    void Awake()
    {
      // Binding only when nothing is bound yet means a second controller in the same scene leaves
      // the first registration in place.
      if (!Scope.Scene.IsBinded<GameViolatorController>())
      {
        Scope.Scene.Bind<GameViolatorController>().FromInstance(this);
      }

      // This is a static assignment, so the last controller to wake decides the booth type that
      // GoToIsolationGoal reads.
      GoToIsolationGoal.IsolationBoothObjectType = isolationBoothObjectType;
    }

    void Start()
    {
      GameUniverse.Triggers.On("NewViolatorCrime", OnNewViolatorCrime);

      // The debug console reaches the wanted list as DevTools reaches the rest of the game.
      if (!Constants.CHEATS_ENABLED) return;
      DebugLogConsole.AddCommandInstance("violator.new", "New wanted violator", nameof(NewWanted), this);
      DebugLogConsole.AddCommandInstance("violator.come", "Start the visit of a wanted violator", nameof(TryStartViolatorVisit), this);
    }

    void LateUpdate()
    {
      Deps.ViolatorManager.OnExists(violatorManager =>
      {
      });
    }

    void OnDestroy()
    {
      GameUniverse.Triggers.Off("NewViolatorCrime", OnNewViolatorCrime);
    }

    void NewWanted()
    {
      Deps.ViolatorManager.OnExists(instance =>
      {
        instance.SpawnViolatorWanted();
      });
    }

    void TryStartViolatorVisit()
    {
      Deps.ViolatorManager.OnExists(instance =>
      {
        instance.TryStartViolatorVisit();
      });
    }

    private void OnNewViolatorCrime(string s, object argument)
    {
      // A payload of any other type, or null, makes the handler do nothing.
      var crime = argument as GameViolatorCrime;
      if (crime != null)
      {
        var n = new GameNotification
        {
          Message = "Crime detected!",
          LinkType = "violatorCrime",
          LinkUid = crime.Uid,
        };
        GM.Notify(n);

        // The message stays for 5 seconds; a crime with no goal uses the localized unknown-action
        // text in place of a goal title.
        GameWorld.Get().CreateEntity(
          new GameFocusMessage
          {
            BeforeText = RichTexts.Icon("handcuffs") + " ",
            Text = L18N.T("gm.new.crime.notification",
              RichTexts.Bolded(crime.StationFloor),
              RichTexts.Bolded(crime.StationBlock.Title),
              RichTexts.Bolded(crime.Goal == null ? L18N.T("gm.new.crime.unknown.action") : crime.Goal.Configuration.Title)
              ),
            Flashing = true,
            Time = 5f,
            OnClick = () =>
            {
            }
          }
        );
        
        var crimeBlock = GameSpaceStation.GetByUid(crime.StationBlockUid);
        // policeRace uses Unity's implicit bool, so an unassigned field skips dispatch; an unknown
        // block uid skips it too.
        if (policeRace && crimeBlock != null)
        {
          Deps.Universe.OnExists(delegate(GameUniverse instance)
          {
            // Takes the first visit of the police race near the block whose current goal is IDLE;
            // officers busy with anything else are left alone.
            var visit = crimeBlock.FindNearVisits()
              .Where(it => it.Race == policeRace)
              .FirstOrDefault(it => it.CurrentTarget?.Goal == Goals.IDLE);
            if (visit != null)
            {
              // The idle session ends before the alarm target is applied, and the crime uid
              // travels as the target's argument.
              visit.EndSession(false, true);
              visit.ApplyTarget(new GamePersonaTarget(crimeBlock, Goals.ALARM_CRIME) { Argument = crime.Uid });
            }
          });
        }
      }
    }
  }
}
