/*
 * Adds or removes Count station objects of the named type in the inventory. It can also show a
 * three-second focus message with the signed change.
 */
using System;
using System.Collections.Generic;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game;
using App.Game.Inventory;
using App.Game.World;
using App.Game.World.Component;
using App.Systems;
using Common;
using Common.DI;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Act
{
	[Serializable]
	public class GameActionStationObject : IGameAction
	{
		public string Type;
		public int Count = 1;
		public bool Notification;

		public void DoAction(object context = null)
		{
			Deps.Inventory.OnExists((DependencyExistsHandle<GameInventory>)(instance =>
			{
				var type = Deps.StoryUniverse.Get.GetStationObject(Type);

				// The sign chooses the operation: Count -2 removes two, and Count 0 changes
				// nothing.
				if (Count > 0)
				{
					instance.Add(type, Count);
				}

				if (Count < 0)
				{
					instance.Remove(type, -Count);
				}

				if (Notification)
				{
					GameWorld.Get().CreateEntity(
						new GameFocusMessage
						{
							Text = (Count > 0 ? "+ " : "- ") + type.GetInventoryTitle() + " " +
							       L18N.T("game.pcs.what.label",
								       RichTexts.Colored(RichTexts.Bolded(Mathf.Abs(Count)), Color.yellow)),
							Time = 3.0f
						}
					);
				}
			}));
		}
	}
}
