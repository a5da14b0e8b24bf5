/*
 * Picks, among this group's position presets, the one with the fewest points that can still hold
 * documentCount items, preferring presets whose ChipCount equals chipCount.
 */
using System.Linq;
using UnityEngine;

namespace App.BehaviourX.Table {
	public class TableArea : MonoBehaviour {
		
		[SerializeField]
		string group;
		
		[SerializeField]
		TableAreaPositionPreset[] positionPresets;
		
		public string Group => this.group;

		public TableAreaPositionPreset[] PositionPresets => this.positionPresets;

		public TableAreaPositionPreset GetPositionPreset(int documentCount, int chipCount = 0) {
			var result = this.positionPresets
				.Where(it => it.ChipCount == chipCount)
				.Where(it => it.Points.Length >= documentCount)
				.OrderBy(it => it.Points.Length)
				.FirstOrDefault();
			if (result != null) {
				return result;
			}
			
			// The fallback drops the chip match and returns null when no preset has enough points.
			return this.positionPresets
				.Where(it => it.ChipCount != chipCount)
				.Where(it => it.Points.Length >= documentCount)
				.OrderBy(it => it.Points.Length)
				.FirstOrDefault();
		}
	}
}
