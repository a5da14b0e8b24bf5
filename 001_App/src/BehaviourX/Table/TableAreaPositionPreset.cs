/*
 * A serializable set of point transforms tagged with a chip count, where GetFreePositions keeps
 * only points at least 0.2 units (2D distance) from every given transform.
 */
using System;
using System.Linq;
using UnityEngine;

namespace App.BehaviourX.Table {
	[Serializable]
	public class TableAreaPositionPreset {

		[SerializeField]
		int chipCount = -1;
		
		
		[SerializeField]
		Transform[] points;
		public int ChipCount => this.chipCount;
		public Transform[] Points => this.points;
		
		public Transform[] GetFreePositions(Transform[] existTransforms) {
			return points
				.Where(it =>
					! existTransforms.Any(usedPosition => Vector2.Distance(usedPosition.position, it.position) < 0.2f))
				.ToArray();
		}
	}
}
