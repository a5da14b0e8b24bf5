/*
 * Save shape for the radar's cycle list and per-iteration spend resources, produced by
 * GameRadar.ToData.
 */
using System.Collections.Generic;
using App.BehaviourX;

namespace App.Game.Radar
{
	public class GameRadarData
	{
		public List<GameRadarCycle> Cycles;

		public GameResources SpendEveryIterationResources;
	}
}
