/*
 * Serializable inspector data naming a trash station object, with column and row ranges that
 * default to 0–10 and 0–99. It only stores these values and exposes them through read-only
 * properties.
 */
using System;
using App.DataTypes.Story.StationObject;
using Common.Types;
using UnityEngine;

namespace App.Game.World.System
{
	[Serializable]
	public class GameStationFlameSystemTrashOption
	{
		[SerializeField]
		private StoryStationObject trashObject;

		[SerializeField]
		private RangeValue objectColumns = new RangeValue
		{
			min = 0,
			max = 10
		};

		[SerializeField]
		private RangeValue objectRows = new RangeValue
		{
			min = 0,
			max = 99
		};

		public StoryStationObject TrashObject
		{
			get
			{
				return trashObject;
			}
		}

		public RangeValue ObjectColumns
		{
			get
			{
				return objectColumns;
			}
		}

		public RangeValue ObjectRows
		{
			get
			{
				return objectRows;
			}
		}
	}
}
