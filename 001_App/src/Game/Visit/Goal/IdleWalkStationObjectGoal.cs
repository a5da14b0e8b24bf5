/*
 * Idle wandering between station blocks, used for personas with no better object goal; sometimes
 * the persona complains about a missing required resource. GetOverridedTargetAtSelect keeps an
 * important target as it is and otherwise picks a random working, accessible nearby block,
 * skipping blocks that the static ExcludeFilter rejects. DeterminateNeedForBlock offers accessible
 * blocks with a 90% chance. GetSessionTimeFor draws the dwell time from the serialized options.
 * StartSession may add a thought and a rating entry before handing off to the base session start.
 */
using System;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity.Ext;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.Game.Visit.Goal {
  [CreateAssetMenu(fileName = "IDLE_WALK", menuName = "Persona/Goals/IdeWalk")]
  public class IdleWalkStationObjectGoal : AbstractStationGoal {
    /// <summary>
    /// GetSessionTimeFor picks one of these session lengths at random; the asset inspector can
    /// change the list.
    /// </summary>
    [SerializeField] private int[] sessionTimeOptions = { 3, 5, 8, 12, 15, 20, 25 };

    /// <summary>
    /// When this is set, GetOverridedTargetAtSelect drops from every candidate query any block for
    /// which it returns true. It is static, so it applies to every asset of this goal.
    /// </summary>
    public static Func<GamePersonaVisit, StationBlockInfo, bool> ExcludeFilter { get; set; } = null;

    public override int Weight => 0;
    public override bool NoSessionEffects => true;
    protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.IDLE;

    /// <summary>
    /// Runs at SubsystemRegistration so the static filter is cleared on each play start even when
    /// Unity's domain reload is disabled. Without it, a filter from an earlier session would still
    /// be applied.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ReloadDomain() {
      ExcludeFilter = null;
    }

    public override int GetSessionTimeFor(GamePersonaVisit visit, StationBlockInfo blockInfo) {
      return GameRandom.Default.OneOf(sessionTimeOptions);
    }
    
    public override GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, StationBlockInfo blockInfo, int step, int distance) {
      if (!blockInfo.IsAccessibleFor(visit)) return GoalNeed.NONE;
      // Even an accessible block is declined 10% of the time.
      if (!GameRandom.Default.IsTrue(0.9f)) return GoalNeed.NONE;
      return GoalNeed.ONE;
    }

    public override GamePersonaTarget GetOverridedTargetAtSelect(GamePersonaVisit visit, GamePersonaTarget currentTarget) {
      if (currentTarget.Important) return currentTarget;
      var visitor = visit.IsVisitor;
      var visitStationBlock = visit.StationBlock;
      if (visitStationBlock == null) return currentTarget;
      var currentFloor = visitStationBlock.Floor;
      // These queries are lazy, so ExcludeFilter and block states are read only when
      // OneOfEnumerable enumerates them. The first choice is a joint block other than the current
      // block's top and bottom blocks.
      var targets = visitStationBlock
          .GetJointBlocks()
          .Where(info => info.State == StationBlockState.WORKING)
          .Where(info => (info != visitStationBlock.TopBlock && info != visitStationBlock.BottomBlock))
          .Where(info => ExcludeFilter == null || !ExcludeFilter(visit, info))
          .Where(info => info.IsAccessibleFor(visit))
          ;

      // On a ROOT block the joint-block set is replaced by nearby SIMPLE blocks, in random order.
      if (visitStationBlock.Type.Kind == StoryStationBlockKind.ROOT) {
        targets = visitStationBlock
            .FindNearBlocks()
            .Where(it => it.State == StationBlockState.WORKING)
            .Randomized()
            .Where(info => info.Type.Kind == StoryStationBlockKind.SIMPLE)
            .Where(info => ExcludeFilter == null || !ExcludeFilter(visit, info))
            .Where(info => info.IsAccessibleFor(visit))
            ;
      }

      var one = GameRandom.Default.OneOfEnumerable(targets);
      // Fallback when the first set is empty: any working nearby block. Non-visitors must stay on
      // their current floor, while visitors may change floors.
      if (one == null) {
        targets = visitStationBlock.FindNearBlocks()
            .Where(it => it.State == StationBlockState.WORKING)
            .Where(it => visitor || it.Floor == currentFloor)
            .Where(info => ExcludeFilter == null || !ExcludeFilter(visit, info))
            .Where(info => info.IsAccessibleFor(visit))
            ;
        one = GameRandom.Default.OneOfEnumerable(targets);
      }
      
      // If both sets are empty the persona stays in its own block, which the filter was never
      // applied to, so the check below can only warn.
      var select = one ?? visitStationBlock;
      if (ExcludeFilter != null && ExcludeFilter(visit, select)) {
        Debug.LogWarning($"ExcludeFilter is not work for {visit}");
      }
      return new GamePersonaTarget(select, GoalNeed.ONE, this);
    }
    
    protected override bool StartSession(GamePersonaVisit visit, StationBlockInfo blockInfo) {
      // One session start in three, and only if some required resource is below its need level.
      if (GameRandom.Default.IsTrue(0.33f) && visit.Resources.HasRequiredNeedResource()) {
        // Picks one resource at random among those that are Required and whose Value is under
        // NeedRequired.
        var resourceType = GameRandom.Default.OneOfEnumerable(visit.Resources.Where(resource => resource.Type.Required && resource.Value < resource.Type.NeedRequired));
        var phrase = L18N.T_RandomOfSerial("gm.goal.idle.phrase.need." + resourceType.Type.Name.ToLower());
        // The phrase key ends in the lowercased type name. If no localized text exists, the
        // resource's link icon and name are shown followed by "???".
        if (!string.IsNullOrWhiteSpace(phrase)) {
          visit.Think(new GamePersonaVisitThink(resourceType.Type.ViewUiIcon, phrase, 15));
        } else {
          visit.Think(new GamePersonaVisitThink(resourceType.Type.GetLinkIcon(), resourceType.Type.GetLinkName() + " ???", 15));
        }
        // The rating entry is added only when a GameUniverse is registered.
        if (Dependency.TryGet<GameUniverse>(out var universe)) {
          universe.Rating.SpawnByReasonAndAdd(visit, "No" + resourceType.Type.GetName());
        }
      }
      return base.StartSession(visit, blockInfo);
    }
  }
}
