/*
 * Pairs a station object with a step count and a distance, and orders instances by distance alone,
 * so sorting puts the nearest objects first. Its deconstructors let callers unpack (info), (info,
 * distance) or (info, step, distance).
 */
using System;

namespace App.Game
{
	public partial class GameSpaceStation
	{
		public class StationObjectInfoItem : IComparable<StationObjectInfoItem>
		{
			public readonly int Distance;

			public readonly StationObjectInfo ObjectInfo;

			public readonly int Step;

			public StationObjectInfoItem(StationObjectInfo objectInfo, int step, int distance)
			{
				ObjectInfo = objectInfo;
				Step = step;
				Distance = distance;
			}

			/// <summary>
			/// A null item sorts before every instance. Equal distances compare as 0 whatever their
			/// step values.
			/// </summary>
			public int CompareTo(StationObjectInfoItem other)
			{
				if (ReferenceEquals(this, other)) return 0;
				if (other == null) return 1;
				return Distance.CompareTo(other.Distance);
			}

			public void Deconstruct(out StationObjectInfo info, out int step, out int distance)
			{
				info = ObjectInfo;
				step = Step;
				distance = Distance;
			}

			public void Deconstruct(out StationObjectInfo info) => info = ObjectInfo;

			public void Deconstruct(out StationObjectInfo info, out int distance)
			{
				info = ObjectInfo;
				distance = Distance;
			}
		}
	}
}
