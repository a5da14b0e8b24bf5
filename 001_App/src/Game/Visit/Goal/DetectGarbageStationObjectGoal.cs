/*
 * Declares a goal that has only settings of its own: weight 2000 and no fee, with story and
 * universe dependencies injected; all behaviour is inherited from AbstractStationGoal.
 */
using System;
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.Ext;
using Common.GFX;
using UnityEngine;
using Random = UnityEngine.Random;

namespace App.Game.Visit.Goal {
	[CreateAssetMenu(fileName = "DETECT_GARBAGE", menuName = "Persona/Goals/DetectGarbage")]
	public class DetectGarbageStationObjectGoal : AbstractStationGoal {

		private readonly Inject<DataTypes.Story.Story> story;
		private readonly Inject<GameUniverse> universe;
		public override bool NoFee => true;
		public override int Weight => 2000;
	}

}
