/*
 * Creates or reuses the visit for the named character when a universe exists. A null Character
 * does nothing.
 */
using System;
using Common.DI;
using UnityEngine;

namespace App.Game.Act
{
	[Serializable]
	public class GameActionVisit : IGameAction
	{
		public string Character;

		public void DoAction(object context = null)
		{
			Deps.Universe.OnExists((DependencyExistsHandle<GameUniverse>)(instance =>
			{
				if (Character != null)
				{
					instance.GetOrCreateCharacterVisit(Character, null);
				}
			}));
		}
	}
}
