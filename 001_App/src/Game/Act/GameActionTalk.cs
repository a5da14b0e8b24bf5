/*
 * Makes the visit passed as context say Phrase after it is resolved through L18N.ExprOrT. Any
 * other context, or none, does nothing.
 */
using System;
using App.DataTypes;
using App.Game;
using App.Game.Radio;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity.Ext;
using UnityEngine;
using Grid = Behaviour.Grid;

namespace App.Game.Act
{
	[Serializable]
	public class GameActionTalk : IGameAction
	{
		public string Phrase;

		public void DoAction(object context = null)
		{
			if (context is GamePersonaVisit visit)
			{
				visit.Speech.Say(L18N.ExprOrT(Phrase));
			}
		}
	}
}
