/*
 * Smell variant of the level-effect spawner, using the same chance formula and placement as the
 * noise spawner. On success it creates a GameBlockLevelEffect carrying spawnResource and the block
 * value.
 */
using App.DataTypes.Story;
using App.Game.World.Component;
using Common;
using Common.Ext;
using Common.Unity;
using UnityEngine;

namespace App.Game.World.System
{
	[CreateAssetMenu(fileName = "GameSmellSystem", menuName = "GameWorld/System/GameSmellSystem")]
	public class GameSmellSystem : AbstractGameSpawnLevelEffectSystem
	{
		protected override void Spawn(GameWorld gameWorld, StoryResourceLevel blockValueLevel, int value, global::System.Func<Vector3> getPosition, float maxRadius = 1.5f)
		{
			// Chance grows with value above 10 and with the square of level index + 1. For
			// example, value 5 at index 0 gives 0.0167, and at index 2 gives 0.0167 × 9 ≈ 0.15.
			float probability = 0.0167f * Mathf.Max(1f, (float)value / 10f);
			probability *= Mathf.Pow(blockValueLevel.Index + 1, 2f);
			if (GameRandom.Default.IsTrue(probability))
			{
				gameWorld.CreateEntity(new GameBlockLevelEffect
				{
					Resource = spawnResource,
					Value = value,
					Position = (getPosition() + new Vector3(GameRandom.Default.Range(0f - maxRadius, maxRadius), GameRandom.Default.Range(0f - maxRadius, maxRadius)))
				});
			}
		}
	}
}
