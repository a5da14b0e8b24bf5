/*
 * Navigates to the screen called Name when a Navigator exists in the scene. It logs an error if
 * navigation fails and does nothing without a navigator.
 */
using System;
using App.Game;
using App.Systems;
using Common;
using UnityEngine;

namespace App.Game.Act
{
	[Serializable]
	public class GameActionScreen : IGameAction
	{
		public string Name;

		public void DoAction(object context = null)
		{
			if (SingletonPerScene<Navigator>.Exists)
			{
				if (!SingletonPerScene<Navigator>.Current.Navigate(Name))
				{
					Debug.LogError(@"GameActionScreen: " + Name + @" not found");
				}
			}
		}
	}
}
