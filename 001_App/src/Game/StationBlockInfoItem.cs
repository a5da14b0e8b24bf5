/*
 * Pairs a station block with a step count and a distance, and orders instances by distance alone,
 * so sorting puts the nearest blocks first. Its deconstructors let callers unpack (info), (info,
 * distance) or (info, step, distance).
 */
using System;

namespace App.Game
{
	public partial class GameSpaceStation
	{
		public class StationBlockInfoItem : IComparable<StationBlockInfoItem>
		{
			public readonly int Distance;
			public readonly StationBlockInfo BlockInfo;
			public readonly int Step;

			public StationBlockInfoItem(StationBlockInfo blockInfo, int step, int distance)
			{
				BlockInfo = blockInfo;
				Step = step;
				Distance = distance;
			}

			/// <summary>
			/// A null item sorts before every instance. Equal distances compare as 0 whatever their
			/// step values.
			/// </summary>
			public int CompareTo(StationBlockInfoItem other)
			{
				if (ReferenceEquals(this, other)) return 0;
				if (other == null) return 1;
				return Distance.CompareTo(other.Distance);
			}

			public void Deconstruct(out StationBlockInfo info, out int step, out int distance)
			{
				info = BlockInfo;
				step = Step;
				distance = Distance;
			}

			public void Deconstruct(out StationBlockInfo info) => info = BlockInfo;

			public void Deconstruct(out StationBlockInfo info, out int distance)
			{
				info = BlockInfo;
				distance = Distance;
			}
		}
	}
}
