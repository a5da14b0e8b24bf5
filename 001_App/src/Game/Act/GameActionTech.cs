/*
 * Unlocks a named tech and then, if Finish is set, the tech now being researched. WithoutExtra
 * inverts the flag passed to Unlock.
 */
using System;
using Common.DI;
using Common.Types;

namespace App.Game.Act
{
	[Serializable]
	public class GameActionTech : IGameAction
	{
		public string Unlock;
		public bool Finish;
		public bool WithoutExtra;

		public void DoAction(object context = null)
		{
			Deps.Universe.OnExists((DependencyExistsHandle<GameUniverse>)(instance =>
			{
				if (Unlock != null)
				{
					var tech = Deps.Universe.Get.Tech.FindTechBySpecName(Unlock);
					if (tech == null)
					{
						// An unknown name throws, which also stops the Finish step from running.
						throw new ArgumentException(@"Tech - " + Unlock + @" is not found");
					}

					tech.Unlock(!WithoutExtra);
				}

				if (Finish)
				{
					Deps.Universe.Get.ResearchingTech?.Unlock(!WithoutExtra);
				}
			}));
		}
	}
}
