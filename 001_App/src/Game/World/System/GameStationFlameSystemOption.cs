/*
 * Serializable settings for one flame option, edited in the inspector and exposed through
 * read-only properties. They cover the prototype prefab, the effect sound, a minimum and maximum
 * flame size, an influence distance and chance, a damage factor and an achievement id.
 */
using System;
using Common.Audio;
using Common.Types;
using UnityEngine;

namespace App.Game.World.System
{
	[Serializable]
	public class GameStationFlameSystemOption
	{
		[SerializeField]
		private GameObject prototype;

		[SerializeField]
		private SFX effectSound;

		[SerializeField]
		private int minFlameSize;

		[SerializeField]
		private int maxFlameSize;

		/// <summary>
		/// The defaults of 1, 0.1 and 1 apply to newly created entries. Values serialized in an
		/// asset replace them.
		/// </summary>
		[SerializeField]
		private int distanceOfInfluence = 1;

		[SerializeField]
		private float influenceChance = 0.1f;

		[SerializeField]
		private float damageFactor = 1f;

		[Space]
		[SerializeField]
		private string achievementId;

		public GameObject Prototype
		{
			get
			{
				return prototype;
			}
		}

		public int MinFlameSize
		{
			get
			{
				return minFlameSize;
			}
		}

		public int MaxFlameSize
		{
			get
			{
				return maxFlameSize;
			}
		}

		public SFX EffectSound
		{
			get
			{
				return effectSound;
			}
		}

		public int DistanceOfInfluence
		{
			get
			{
				return distanceOfInfluence;
			}
		}

		public float InfluenceChance
		{
			get
			{
				return influenceChance;
			}
		}

		public float DamageFactor
		{
			get
			{
				return damageFactor;
			}
		}

		public string AchievementId
		{
			get
			{
				return achievementId;
			}
		}
	}
}
