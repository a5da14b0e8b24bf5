/*
 * Holds one step of a persona's plan: a goal, its need and a visit, object or block to act on,
 * with an optional chain of follow-up targets. Block is derived, so an object or a visit supplies
 * it. The data constructor and ToData save and restore the target by uids, resolved through the
 * station and the universe migration, and completion is a one-way flag.
 */
using System;
using App.Game.Visit.Goal;
using Common.Unity.Ext;
using Common.UX;

namespace App.Game.Visit.Support {
	public class GamePersonaTarget : DB.Support.ILoadableData<DB.Data.GamePersonaTargetData>, IToRichText {

		public readonly GoalNeed GoalNeed;

		public readonly AbstractStationGoal Goal;

		public readonly GameSpaceStation.StationObjectInfo Object;

		private readonly GameSpaceStation.StationBlockInfo block;

		private readonly GamePersonaVisit visit;

		private bool completed;

		public int PriorityWeight => GoalNeed.Weight;

		public GamePersonaVisit Visit => visit;

		/// <summary>
		/// A visit target's block is wherever that visit now is; otherwise it is the object's
		/// block, then the stored block.
		/// </summary>
		public GameSpaceStation.StationBlockInfo Block => visit == null ? (Object?.Block ?? block) : visit.StationBlock;

		public GamePersonaTarget NextTarget { get; set; }

		/// <summary>
		/// Follows NextTarget links to the end of the chain and returns this when there is none.
		/// </summary>
		public GamePersonaTarget LastNextTarget {
			get {
				var target = this;
				while (target.NextTarget != null) target = target.NextTarget;
				return target;
			}
		}

		public string Argument { get; set; }

		public bool Important { get; set; }

		public bool IsCompleted => completed;

		/// <summary>
		/// Defaults to weight 1 and, through the goal fallback, to the IDLE goal.
		/// </summary>
		public GamePersonaTarget(GameSpaceStation.StationBlockInfo block) : this(block, new GoalNeed { Weight = 1 }, null) { }

		public GamePersonaTarget(GameSpaceStation.StationBlockInfo block, GoalNeed goalNeed, AbstractStationGoal goal = null) {
			this.block = block;
			Goal = goal ?? Goals.IDLE;
			GoalNeed = goalNeed;
		}

		public GamePersonaTarget(GameSpaceStation.StationBlockInfo block, AbstractStationGoal goal) {
			this.block = block;
			Goal = goal ?? Goals.IDLE;
			GoalNeed = GoalNeed.ONE;
		}

		public GamePersonaTarget(GameSpaceStation.StationObjectInfo @object, AbstractStationGoal goal) : this(@object, goal, GoalNeed.ONE) { }

		public GamePersonaTarget(GameSpaceStation.StationObjectInfo @object, AbstractStationGoal goal, GoalNeed goalNeed) {
			Object = @object;
			// The object must be non-null, since its block is read here.
			block = @object.Block;
			Goal = goal ?? Goals.IDLE;
			GoalNeed = goalNeed;
		}

		public GamePersonaTarget(GamePersonaVisit visit, AbstractStationGoal goal) {
			this.visit = visit;
			Goal = goal;
			GoalNeed = GoalNeed.ONE;
		}

		public GamePersonaTarget(DB.Data.GamePersonaTargetData data) {
			Argument = data.Argument;
			Important = data.Important;
			Goal = data.Goal;
			// ToData does not store GoalNeed, so a loaded target always has weight 1.
			GoalNeed = GoalNeed.ONE;
			completed = data.Completed;
			// Each uid resolves to null when its lookup fails, leaving that reference empty.
			if (data.BlockUid != null) this.block = Deps.SpaceStation.Apply((it => it.TryGetBlockByUid(data.BlockUid, out var block) ? block : null), (GameSpaceStation.StationBlockInfo) null);
			if (data.ObjectUid != null) this.Object = Deps.SpaceStation.Apply((it => it.TryGetObjectByUid(data.ObjectUid, out var obj) ? obj : null), (GameSpaceStation.StationObjectInfo) null);
			if (data.VisitUid != null) this.visit = Deps.Universe.Apply((it => it.Migration.TryGetVisitByUid(data.VisitUid, out var visit) ? visit : null), (GamePersonaVisit) null);
			// Follow-up targets load recursively.
			if (data.NextTarget != null) NextTarget = new GamePersonaTarget(data.NextTarget);
		}

		/// <summary>
		/// Block is saved from the derived Block property, so an object target also writes its
		/// object's block uid.
		/// </summary>
		public DB.Data.GamePersonaTargetData ToData() => new() {
			Goal = Goal,
			Important = Important,
			Argument = Argument,
			BlockUid = Block?.Uid,
			ObjectUid = Object?.Uid,
			Completed = IsCompleted,
			NextTarget = NextTarget?.ToData()
		};

		public override string ToString() => $"(Goal={Goal.Name}, Argument={Argument}, Completed={IsCompleted}, Next={NextTarget}, Block={Block?.Type.GetName()}, Object={Object?.Type.GetName()}, Visit={visit})";

		public string ToRichText() {
			// The bolded goal title is followed by the first one present of: object title, visitor
			// icon and name, or block title.
			var text = new RichTextBuilder().AppendBolded(Goal.Configuration.Title);
			if (Object != null) text.AppendLine().Append(Object.Type.Title);
			else if (Visit != null) text.AppendLine().AppendIcon(Visit.Race.Icon).Append(" ").Append(Visit.FullName);
			else if (Block != null) text.AppendLine().Append(Block.Title);
			return text.ToString();
		}

		public void MarkCompleted() {
			// Repeated calls leave the flag set.
			if (completed) return;
			completed = true;
		}

	}
}
