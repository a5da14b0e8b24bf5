/*
 * Plain container for inventory entries keyed by type and object code.
 */
using System.Collections.Generic;
using App.DB.Support;
using Common;
using Common.DI;
using Common.Unity;
using UnityEngine;

namespace App.Game.Inventory
{
    public class GameInventoryData
    {
        public Dictionary<string, GameInventoryItem> Items;
    }
}
