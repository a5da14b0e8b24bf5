/*
 * Changes traits and goals on every current visit that matches Context, or on all visits when
 * Context is null. Each list is optional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Trait;
using App.Game.Context;
using Common;
using Common.DI;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.Act
{
	[Serializable]
	public class GameActionVisitNature : IGameAction
	{
		public GameContext Context;
		public List<PersonaTrait> AddTraits;
		public int AddTraitsExpiringTime;
		public List<PersonaTrait> RemoveTraits;
		public List<string> AddGoals;
		public List<string> RemoveGoals;

		public void DoAction(object context = null)
		{
			Deps.Universe.OnExists((DependencyExistsHandle<GameUniverse>)(universe =>
			{
				// Iterates a copy, so changes to Visits made by these calls do not break the loop.
				foreach (var visit in universe.Migration.Visits.ToArray())
				{
					if (Context == null || Context.IsTrue(visit))
					{
						// Order is add traits, remove traits, add goals, remove goals, so an entry
						// in both lists ends up removed.
						AddTraits?.ForEach(trait =>
						{
							visit.Nature.AddTrait(trait, visit, AddTraitsExpiringTime);
						});
						RemoveTraits?.ForEach(trait =>
						{
							visit.Nature.RemoveTrait(trait);
						});
						AddGoals?.ForEach(goal =>
						{
							visit.Nature.AddGoal(goal);
						});
						RemoveGoals?.ForEach(goal =>
						{
							visit.Nature.RemoveGoal(goal);
						});
					}
				}
			}));
		}
	}
}
