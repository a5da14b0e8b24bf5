/*
 * Writes Value, which defaults to "1", under Name in the universe when a universe exists.
 */
using System;
using App.Game;
using Common.DI;
using Common.Types;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.Act
{
	[Serializable]
	public class GameActionData : IGameAction
	{
		public string Name;
		public string Value = @"1";

		public void DoAction(object context = null)
		{
			if (Deps.Universe.Exists)
			{
				Deps.Universe.Get.SetValue(Name, Value);
			}
		}
	}
}
