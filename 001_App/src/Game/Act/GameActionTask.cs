/*
 * Spawns a task through the TaskManager, either by Name or from a Spawner asset.
 */
using System;
using App.DataTypes.Task;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.Act
{
	[Serializable]
	public class GameActionTask : IGameAction
	{
		public string Name;
		public bool WithContext;
		public TaskSpawnerSpec Spawner;

		public void DoAction(object context = null)
		{
			if (!Deps.TaskManager.Exists)
			{
				return;
			}

			// Name alone spawns by name. When a Spawner is set, it is named first, with a new GUID
			// used if Name is blank.
			if (Name != null && Spawner == null)
			{
				Deps.TaskManager.Get.SpawnAndAdd(Name, WithContext);
			}

			if (Spawner != null)
			{
				Spawner.SetName(string.IsNullOrWhiteSpace(Name) ? Guid.NewGuid().ToString(): Name);
				Deps.TaskManager.Get.SpawnAndAdd(Spawner, WithContext);
			}
		}
	}
}
