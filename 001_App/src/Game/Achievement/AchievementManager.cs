/*
 * Finds AchievementSpec assets in the content store by name and forwards clear, achieve and query
 * requests to them. When there is no content store, Achievements is empty, lookups give null and
 * IsAchieved gives false. Unknown names are logged as errors, and blank names are ignored. The
 * Steam check in each public method only records a flag once SteamManager reports it is
 * initialized.
 */
using System.Collections.Generic;
using System.Linq;
using App.DB.Support;
using Common;
using Common.DI;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.Achievement
{
	public class AchievementManager
	{
		private bool steamInitialized;

		public AchievementManager()
		{
			InitializeSteam();
		}

		public IEnumerable<AchievementSpec> Achievements =>
			Deps.ContentStore.Apply(store => store.FindAll<AchievementSpec>(), Enumerable.Empty<AchievementSpec>());

		void InitializeSteam()
		{
			if (!SteamManager.Initialized)
			{
				return;
			}

			if (steamInitialized)
			{
				return;
			}

			// Set at most once. It stays false if Steam is not ready when called, and later calls
			// check again.
			steamInitialized = true;
		}

		public void Clear(string achievementName)
		{
			InitializeSteam();

			if (string.IsNullOrWhiteSpace(achievementName))
			{
				return;
			}

			var achievement = Deps.ContentStore.Apply(store => store.Find<AchievementSpec>(achievementName), (AchievementSpec)null);

			if (achievement == null)
			{
				Debug.LogError(@"Achievement '" + achievementName + @"' is not defined to set");
				return;
			}

			achievement.Clear();
		}

		public void Achieve(string achievementName)
		{
			InitializeSteam();

			if (string.IsNullOrWhiteSpace(achievementName))
			{
				return;
			}

			var achievement = Deps.ContentStore.Apply(store => store.Find<AchievementSpec>(achievementName), (AchievementSpec)null);

			if (achievement == null)
			{
				Debug.LogError(@"Achievement '" + achievementName + @"' is not defined to set");
				return;
			}

			// Skips Steam calls for specs that are already achieved, whether through the local
			// cache or a Steam query, and only logs them.
			if (!achievement.IsAchieved())
			{
				achievement.SetAchieved();
			}
			else
			{
				(@"Achievement '" + achievementName + @"' is already achieved").Log();
			}
		}

		public bool IsAchieved(string achievementName)
		{
			InitializeSteam();

			// Does not check for blank names or log an error. A missing spec or missing store
			// gives false.
			return Deps.ContentStore.Apply(store => store.Find<AchievementSpec>(achievementName)?.IsAchieved() ?? false, false);
		}
	}
}
