/*
 * Ties an achievement asset to a Steam achievement id and caches positive results in memory per
 * instance. SetAchieved reports true only when an id is set and Steam is initialized, and it then
 * stores stats and records the id locally. IsAchieved checks the cache first, then asks Steam and
 * caches only positive answers. Clear drops the local entry so the next query asks Steam again.
 */
using System.Collections.Generic;
using Common.Unity;
using Common.Unity.Ext;
using Steamworks;
using UnityEngine;

namespace App.Game.Achievement
{
	public class AchievementSpec : ScriptableObject
	{
		[SerializeField]
		private string steamId;

		private readonly ISet<string> localAchieved = new HashSet<string>();

		public string SteamId
		{
			get => steamId;
			set => steamId = value;
		}

		/// <summary>
		/// The Steam set and store results are discarded, so a true return only means both calls
		/// were made.
		/// </summary>
		public bool SetAchieved() => Dispatcher.Apply(() =>
		{
			if (!string.IsNullOrWhiteSpace(steamId))
			{
				(@"Set achieved for '" + SteamId + @"'").Log();
				if (SteamManager.Initialized)
				{
					Debug.Log(@"Set achieved for '" + SteamId + @"' in Steamworks");
					_ = SteamUserStats.SetAchievement(steamId);
					_ = SteamUserStats.StoreStats();
					SaveToLocal();

					return true;
				}

				Debug.LogWarning(@"Failed to set achievement, SteamManager is not initialized");

				return false;
			}

			Debug.LogError(@"Failed to set achievement, steamAchievementId is not set up");
			return false;
		});

		public bool IsAchieved()
		{
			// Stays false when there is no id or Steam is not initialized.
			var isAchieved = false;

			if (localAchieved.Contains(steamId))
			{
				return true;
			}

			if (!string.IsNullOrWhiteSpace(steamId) && SteamManager.Initialized)
			{
				_ = SteamUserStats.GetAchievement(steamId, out isAchieved);
				if (isAchieved)
				{
					localAchieved.Add(steamId);
				}
			}

			return isAchieved;
		}

		private void SaveToLocal()
		{
			localAchieved.Add(steamId);
		}

		public void Clear()
		{
			// Removed before the Steam call so the cache is cleared even when Steam is
			// unavailable.
			localAchieved.Remove(steamId);

			if (!string.IsNullOrWhiteSpace(steamId) && SteamManager.Initialized)
			{
				_ = SteamUserStats.ClearAchievement(steamId);
			}
		}
	}
}
