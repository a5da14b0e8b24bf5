/*
 * Noise variant of the level-effect spawner. For one block's value and resource level it rolls a
 * chance, and on success creates one GameBlockLevelEffect for spawnResource near the given
 * position.
 */
using App.DataTypes.Story;
using App.Game.World.Component;
using Common;
using Common.Ext;
using Common.Unity;
using UnityEngine;

namespace App.Game.World.System
{
	[CreateAssetMenu(fileName = "GameNoiseSystem", menuName = "GameWorld/System/GameNoiseSystem")]
	public class GameNoiseSystem : AbstractGameSpawnLevelEffectSystem
	{
		protected override void Spawn(GameWorld gameWorld, StoryResourceLevel blockValueLevel, int value, global::System.Func<Vector3> getPosition, float maxRadius = 1.5f)
		{
			// Chance = 0.0167 × max(1, value/10) × (level index + 1)². For example, value 30 at
			// index 1 gives 0.0167 × 3 × 4 ≈ 0.2. The offset is uniform within a square of
			// half-size maxRadius.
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
