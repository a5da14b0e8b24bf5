/*
 * Manual conversation goal between two visits, used only when the current target's visit is
 * running CALL_TO_TALK. Starting a session plays the talk animation, speaks an opening phrase 75%
 * of the time and adds 5 Noise. It also pulls the partner into a TALK session aimed back at this
 * visit. Ticks randomly add phrases drawn from general, race and trait keys. End removes the same
 * 5 Noise and says goodbye a third of the time.
 */
using System.Collections.Generic;
using Common;
using Common.GFX;
using Common.Types;
using Common.UX;
using Common.Unity;
using Common.Unity.Ext;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game;
using App.Game.Visit.Support;
using DataTypes.Story;
using UnityEngine;

namespace App.Game.Visit.Goal
{
  [CreateAssetMenu(fileName = "TALK", menuName = "Persona/Goals/Talk")]
  public class TalkStationGoal : AbstractStationGoal
  {
    private const int NoiseValue = 5;
    
    public override int Weight => 4900;
    
    public override bool Manually => true;

    public override bool WalkToNearPosition => true;
    
    protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.IDLE;

    protected override bool StartSession(GamePersonaVisit visit, GamePersonaVisit targetVisit)
    {
      visit.Result.MiniView.Talk();
      if (GameRandom.Default.IsTrue(0.75f))
      {
        visit.Think(new GamePersonaVisitThink(null, RichTexts.Icon("lips-human") + " " + L18N.T_RandomOfSerial("gm.goal.talk.start.phrase.serial", 1), 15));
      }

      var noiseStoryResource = StoryResource.ByName("Noise");
      if (noiseStoryResource)
      {
        visit.Resources.Inc(noiseStoryResource, NoiseValue);
      }

      // A partner whose current goal is already TALK is not restarted; otherwise its session is
      // replaced and both mini views turn toward each other.
      if (targetVisit.CurrentTarget?.Goal != this)
      {
        targetVisit.EndSession(false, true);
        targetVisit.StartSession(new Support.GamePersonaTarget(visit, this), true);
        visit.Result.MiniView.LookAtTogether(targetVisit.Result.MiniView);
      }

      return base.StartSession(visit, targetVisit);
    }

    public override bool IsRelevant(GamePersonaVisit visit)
    {
      return visit.CurrentTarget?.Visit?.CurrentTarget?.Goal == Goals.CALL_TO_TALK;
    }

    public override void TickOnSession(GamePersonaVisit visit)
    {
      // A full phrase comes on 6% of ticks; otherwise 20% of the remaining ticks animate without
      // text, about 18.8% overall (0.94 × 0.2).
      if (GameRandom.Default.IsTrue(0.06f))
      {
        visit.Result.MiniView.Talk();
        // Keys are the general key plus one per race species and one per trait name; one random
        // serial among all of them is spoken.
        var serialPhrases = new List<string>
        {
          "gm.goal.talk.phrase.serial",
          "gm.goal.talk.phrase.serial.race." + visit.Race.Species.Name
        };
        foreach (var trait in visit.Nature.Traits)
        {
          serialPhrases.Add("gm.goal.talk.phrase.serial.trait." + trait.GetName());
        }
        visit.Think(new GamePersonaVisitThink(null, RichTexts.Icon("lips-human") + " " + L18N.T_RandomOfSerials(serialPhrases, 1), 15));
      } 
      else if (GameRandom.Default.IsTrue(0.2f))
      {
        visit.Result.MiniView.Talk();
      }
      base.TickOnSession(visit);
    }

    public override int GetSessionTimeFor(GamePersonaVisit visit, Support.GamePersonaTarget target)
    {
      // Both participants sum the same two seeds, so each side's generator starts from the same
      // seed when choosing a length between 40 and 90.
      var random = new GameRandom(visit.Result.Seed + target.Visit.Result.Seed);
      return random.OneOf(40, 50, 60, 70, 90);
    }

    public override void End(GamePersonaVisit visit)
    {
      var noiseStoryResource = StoryResource.ByName("Noise");
      if (noiseStoryResource)
      {
        // Incrementing by the negated value reverses the +5 from StartSession; without it, every
        // finished talk would leave Noise raised.
        visit.Resources.Inc(noiseStoryResource, -NoiseValue);
      }      
      visit.Result.MiniView.Talk();
      if (GameRandom.Default.IsTrue(0.33f))
      {
        visit.Think(new GamePersonaVisitThink(null, RichTexts.Icon("lips-human") + " " + L18N.T_RandomOfSerial("gm.goal.talk.bye.phrase.serial", 1), 15));
      }
      base.End(visit);
    }
  }
}
