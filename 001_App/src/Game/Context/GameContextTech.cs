/*
 * Condition over the tech tree. Each listed tech name is looked up by spec name and tested as
 * unlocked, locked or being researched, and the chosen logic combines the results. A check of the
 * whole tree against AllOpened runs first. Null lists are skipped, so an instance with every field
 * null is true.
 */
using System.Linq;
using App.Game.Tech;
using UnityEngine;

namespace App.Game.Context
{
	[System.Serializable]
	public class GameContextTech : IGameContextCondition
	{
		public GameContextLogic Logic;
		public System.Collections.Generic.List<string> Opened;
		public System.Collections.Generic.List<string> Closed;
		public System.Collections.Generic.List<string> Researching;
		public bool? AllOpened;

		/// <see cref="IGameContextCondition"/>
		public bool IsTrue(object source = null)
		{
			bool IsOpened(string tech)
			{
				var result = Deps.Universe.Apply(u => u.Tech.FindTechBySpecName(tech)) ??
				             default(GameTech);
				if (result != null)
					return result.IsUnlocked;
				Debug.LogError($"Tech '{tech}' not found");
				return false;
			}

			// A tech that cannot be found is logged and counted as closed, while the other two
			// helpers count a missing tech as false.
			bool IsClosed(string tech)
			{
				var result = Deps.Universe.Apply(u => u.Tech.FindTechBySpecName(tech)) ??
				             default(GameTech);
				if (result != null)
					return result.IsLocked;
				Debug.LogError($"Tech '{tech}' not found");
				return true;
			}

			bool IsResearching(string tech)
			{
				var result = Deps.Universe.Apply(u => u.Tech.FindTechBySpecName(tech)) ??
				             default(GameTech);
				if (result != null)
					return result.IsResearching;
				Debug.LogError($"Tech '{tech}' not found");
				return false;
			}

			// AllOpened is compared with the whole-tree unlock state before the per-list checks,
			// whatever Logic is set to.
			if (AllOpened != null && Deps.Universe.Apply(u => u.Tech.IsTreeUnlocked(false), false) != AllOpened)
				return false; 
			switch (Logic)
			{
				case GameContextLogic.ALL:
				default:
				{
					if (Opened != null && !Opened.All(IsOpened))
						return false;

					if (Closed != null && !Closed.All(IsClosed))
						return false;

					if (Researching != null && !Researching.All(IsResearching))
						return false;

					break;
				}
				// NOT_ALL fails a list only when every name in it matches: with Opened = [a, b]
				// and only a unlocked, the check passes.
				case GameContextLogic.NOT_ALL:
				{
					if (Opened != null && Opened.All(IsOpened))
						return false;

					if (Closed != null && Closed.All(IsClosed))
						return false;

					if (Researching != null && Researching.All(IsResearching))
						return false;

					break;
				}
				case GameContextLogic.ANY:
				{
					if (Opened != null && !Opened.Any(IsOpened))
						return false;

					if (Closed != null && !Closed.Any(IsClosed))
						return false;

					if (Researching != null && !Researching.Any(IsResearching))
						return false;

					break;
				}
			}

			return true;
		}
	}
}
