/*
 * Serializable settings for block level effects, edited in the Unity inspector. Each resource
 * entry pairs a StoryResource with feature flags, a lifetime range, a sprite alpha and a list of
 * views, and each view maps a value range to a prefab. GameStationBlockLevelEffectSystem finds the
 * entry whose Resource matches a component's resource. It then takes the first view, in array
 * order, whose range contains the component's value.
 */
using System;
using App.DataTypes.Story;
using Common.Types;
using UnityEngine;

namespace App.Game.World.System
{
	[Serializable]
	public class GameBlockLevelEffectSystemResourceFeatures
	{
		public bool Shake;

		public bool FadeIn;

		public bool FadeOut;

		public bool Loop;

		public bool RandomMove;
	}

	[Serializable]
	public class GameBlockLevelEffectSystemResource
	{
		[SerializeField]
		private GameBlockLevelEffectSystemResourceFeatures features = new GameBlockLevelEffectSystemResourceFeatures();

		/// <summary>
		/// Seconds a looping effect's view stays before it is faded out or released. The effect
		/// system draws one value per spawned view with GetRandom, within 1 to 1.5 by default.
		/// </summary>
		[SerializeField]
		private RangeFloatValue lifeTime = new RangeFloatValue
		{
			min = 1f,
			max = 1.5f
		};

		/// <summary>
		/// Alpha written into the view's SpriteRenderer colour by the pool callback in
		/// GameStationBlockLevelEffectSystem, together with clearing the sprite.
		/// </summary>
		[SerializeField]
		private float maxSpriteAlpha = 1f;

		[SerializeField]
		private StoryResource resource;

		[SerializeField]
		private GameBlockLevelEffectSystemView[] views;

		public GameBlockLevelEffectSystemResourceFeatures Features
		{
			get
			{
				return features;
			}
		}

		public float MaxSpriteAlpha
		{
			get
			{
				return maxSpriteAlpha;
			}
		}

		public RangeFloatValue LifeTime
		{
			get
			{
				return lifeTime;
			}
		}

		public StoryResource Resource
		{
			get
			{
				return resource;
			}
		}

		public GameBlockLevelEffectSystemView[] Views
		{
			get
			{
				return views;
			}
		}
	}

	[Serializable]
	public class GameBlockLevelEffectSystemView
	{
		/// <summary>
		/// Range of component values this view serves. Views are tested in order and the loop stops
		/// at the first match, so where ranges overlap the earlier entry wins.
		/// </summary>
		[SerializeField]
		private RangeValue value;

		[SerializeField]
		private GameObject prefab;

		public RangeValue Value
		{
			get
			{
				return value;
			}
		}

		public GameObject Prefab
		{
			get
			{
				return prefab;
			}
		}
	}
}
