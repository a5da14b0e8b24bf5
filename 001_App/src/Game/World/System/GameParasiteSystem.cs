/*
 * On a low-priority background tick, checks each hall block of the space station and may add a
 * parasite hive object to it. It sums the parasite resource on free-placed objects in NEW_DESTROY
 * state. If that total is below minParasiteSpawnHive, it also adds the parasites carried by the
 * block's visits. A hall whose total reaches the threshold and has no hive gets one with
 * probability minParasiteSpawnProbability, added later on the dispatcher. A hive found in the
 * NORMAL state is asked to be destroyed.
 */
using System.Collections.Generic;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using Common;
using Common.Unity;
using UnityEngine;

namespace App.Game.World.System
{
	[CreateAssetMenu(fileName = "GameParasiteSystem", menuName = "GameWorld/System/GameParasiteSystem")]
	public class GameParasiteSystem : GameWorldSystem
	{
		[Space]
		[SerializeField]
		private StoryStationObject hiveStationObject;

		[SerializeField]
		private DataTypes.Story.StoryResource parasiteResource;

		[SerializeField]
		private int minParasiteSpawnHive = 300;

		[SerializeField]
		private float minParasiteSpawnProbability = 0.25f;

		/// <summary>
		/// Reused buffer, cleared before each block's visits are extracted, so it holds one block's
		/// visits at a time.
		/// </summary>
		private readonly List<GamePersonaVisit> visits = new List<GamePersonaVisit>(100);

		public override GameWorldSystemKind TickKind
		{
			get
			{
				return GameWorldSystemKind.GAME_BACKGROUND_LOW_PRIORITY;
			}
		}

		protected override void Tick(GameWorld gameWorld)
		{
			if (!Deps.SpaceStation.Try(out GameSpaceStation station))
			{
				return;
			}
			foreach (GameSpaceStation.StationBlockInfo blockInfo in station.AllBlocks)
			{
				if (blockInfo.Type.Kind != StoryStationBlockKind.HALL)
				{
					continue;
				}
				int parasiteCount = 0;
				GameSpaceStation.StationObjectInfo createdHiveStationObject = null;
				foreach (GameSpaceStation.StationObjectInfo objectInfo in blockInfo.Objects)
				{
					if (objectInfo.Type == hiveStationObject)
					{
						createdHiveStationObject = objectInfo;
						if (objectInfo.HasNormalState)
						{
							Dispatcher.Invoke(delegate
							{
								objectInfo.RequireDestroy(true, false);
							});
						}
						// Once a hive is found, counting stops, and createdHiveStationObject is
						// non-null, so no second hive is spawned for this hall even though visits
						// may still be counted below.
						parasiteCount = 0;
						break;
					}
					if (objectInfo.State == GameSpaceStation.StationObjectInfoState.NEW_DESTROY && objectInfo.ViewPlaceKind == StoryStationObject.PlaceKindVariant.FREE && objectInfo.Resources.TryGet(parasiteResource, out var resource))
					{
						int parasiteValue = resource.Value;
						// Only positive object values are added here, while visit values below are
						// added as they are.
						if (parasiteValue > 0)
						{
							parasiteCount += parasiteValue;
						}
					}
				}
				// Visits are counted only when objects alone fall short. For example, with a
				// threshold of 300 and 120 on objects, visit parasites are added on top.
				if (parasiteCount < minParasiteSpawnHive)
				{
					visits.Clear();
					blockInfo.ExtractVisits(visits);
					int count = visits.Count;
					for (int i = 0; i < count; i++)
					{
						if (visits[i].Resources.TryGet(parasiteResource, out var visitResource))
						{
							parasiteCount += visitResource.Value;
						}
					}
				}
				if (parasiteCount >= minParasiteSpawnHive && createdHiveStationObject == null && GameRandom.Default.IsTrue(minParasiteSpawnProbability))
				{
					Dispatcher.InvokeAsync(delegate
					{
						// Runs later on the dispatcher. The hive is added as a free object to the
						// hall and finished at once with EndBuild.
						createdHiveStationObject = blockInfo.AddFreeObjectToHall(hiveStationObject);
						createdHiveStationObject.EndBuild();
					});
				}
			}
		}
	}
}
