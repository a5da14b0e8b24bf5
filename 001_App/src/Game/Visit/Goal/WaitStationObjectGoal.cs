/*
 * Manual idle waiting goal. Its session length comes from the visitor's nature, and it never
 * offers a need for sleep objects. On end, visitors show a poker-face thought 25% of the time, and
 * any WAIT_EFFECT trait effects are applied as resources.
 */
using Common;
using Common.GFX;
using Common.Types;
using Common.UX;
using Common.Unity.Ext;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game;
using App.Game.Visit.Support;
using UnityEngine;

namespace App.Game.Visit.Goal
{
  [CreateAssetMenu(fileName = "WAIT", menuName = "Persona/Goals/Wait")]
  public class WaitStationObjectGoal : IdleStationObjectGoal
  {
    public override bool Manually => true;
    protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.IDLE;

    public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
    {
      return visit.Nature.DetermineWaitTime();
    }

    public override GoalNeed DeterminateNeedForSleep(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
    {
      return GoalNeed.NONE;
    }

    public override void End(GamePersonaVisit visit)
    {
      base.End(visit);
      // The 25% roll is made before the IsVisitor check, so non-visitors never show the thought.
      if (GameRandom.Default.IsTrue(0.25f) && visit.IsVisitor)
      {
        visit.Think(new GamePersonaVisitThink(null, RichTexts.ICON_POKER_FACE + " " + L18N.T_RandomOfSerial("gm.goal.wait.end.phrase.serial", 1), 15));
      }
      var traitEffects = visit.Nature.GetEffects(PersonaTraitEffectKind.WAIT_EFFECT);
      if (traitEffects.IsNotEmpty())
      {
        // With no WAIT_EFFECT traits nothing is applied; otherwise the resources are put under the
        // "wait.effect" label.
        visit.PutResources(traitEffects, "wait.effect");
      } 
    }
  }
}
