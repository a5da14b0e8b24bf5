/*
 * Counts game objects per type and object code, and maps registered type names to resolvers that
 * turn an object code back into an object. Remove negates the count and goes through Add, which
 * creates, clamps and drops entries. FullVersion moves on every count change and ContentVersion
 * only when an entry appears or disappears, so observers can tell the two apart. LoadData and
 * Clear reset both versions to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.DB.Support;
using Common;
using Common.DI;
using Common.Ext;
using Common.UX;
using UnityEngine;

namespace App.Game.Inventory
{
    public class GameInventory : ILoadableData<GameInventoryData>, IEnumerable<GameInventoryItem>, IToRichText
    {
        public static readonly bool Enabled = true;
        
        public uint FullVersion { get; private set; }
        public uint ContentVersion { get; private set; }
        
        private readonly IDictionary<string, GameInventoryItem> items = new Dictionary<string, GameInventoryItem>();
        
        #region Types
        
        /// <summary>
        /// Static registry shared by all inventories: a type name string maps to a registered type,
        /// and that type maps to a resolver taking an object code.
        /// </summary>
        private static readonly IDictionary<string, Type> typeDict = new Dictionary<string, Type>();
        private static readonly IDictionary<Type, Func<string, object>> typeResolvers = new Dictionary<Type, Func<string, object>>();
        
        /// <summary>
        /// Runs at Unity subsystem registration, so registrations from an earlier play session do
        /// not linger when the domain is not reloaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            typeDict.Clear();
            typeResolvers.Clear();
        }

        /// <summary>
        /// A later call with the same string replaces its mapping, and registering a second string
        /// for the same T replaces the resolver that both strings use.
        /// </summary>
        public static void RegisterType<T>(string type, Func<string, object> resolver)
        {
            typeDict[type] = typeof(T);
            typeResolvers[typeof(T)] = resolver;
        }

        public static bool IsType<T>(GameInventoryItem item)
        {
            var type = item.Type;

            // Only an exact type match counts, so an item registered under a subclass of T yields
            // false.
            return (typeDict.TryGetValue(type, out var t) && t == typeof(T));
        }

        public static T GetObjectOf<T>(GameInventoryItem item)
        {
            if (IsType<T>(item))
            {
                // The resolver receives only the object code. An unregistered or mismatched type
                // returns default without calling it.
                return (T)typeResolvers[typeof(T)](item.ObjectCode);
            }

            return default;
        }
        
        public static IGameInventoriable GetObjectOf(GameInventoryItem item)
        {
            var type = item.Type;
            
            if (typeDict.TryGetValue(type, out var t))
            {
                // The resolver result is cast, so a resolver returning something other than
                // IGameInventoriable throws here. Unregistered types give null.
                return (IGameInventoriable)typeResolvers[t](item.ObjectCode);
            }

            return null;
        }
        
        #endregion
        
        public GameInventoryItem Add(IGameInventoriable item, int count = 1)
        {
            var oldCount = 0;
            // Entries are keyed by type and object code joined with a colon, the same key that
            // GetCount and Get build.
            var key = item.GetInventoryType() + ":" + item.GetInventoryObjectCode();

            if (!items.TryGetValue(key, out var listItem))
            {
                listItem = items[key] = new GameInventoryItem
                {
                    Type = item.GetInventoryType(),
                    ObjectCode = item.GetInventoryObjectCode(),
                    Count = 0
                };

                // A new key moves ContentVersion here, and again below when the entry survives,
                // since oldCount is then 0.
                ContentVersion = GameRandom.Default.Version(ContentVersion);
            }

            oldCount = listItem.Count;
            listItem.Count += count;
            listItem.UpdatedAt = Deps.Universe.Apply<GameDate>(new DependencyExistsApplyHandle<GameDate, GameUniverse>((it) =>
            {
                return it.Now;
            }));

            // Negative results are clamped. Holding 2 and removing 5 gives -3, which becomes 0, so
            // the entry is removed. The returned item still shows Count 0 but is no longer in the
            // inventory.
            if (listItem.Count < 0)
            {
                listItem.Count = 0;
            }

            if (listItem.Count <= 0)
            {
                items.Remove(key);
                ContentVersion = GameRandom.Default.Version(ContentVersion);
            }
            else if(oldCount == 0)
            {
                ContentVersion = GameRandom.Default.Version(ContentVersion);
            }

            FullVersion = GameRandom.Default.Version(FullVersion);

            return listItem;
        }
        
        public GameInventoryItem Remove(IGameInventoriable item, int count = 1)
        {
            return Add(item, -count);
        }

        public int Count => this.Sum(it => it.Count);
        
        public int Weight => this.Sum(it => it.GetInventoryWeight() * it.Count);
        
        public int GetCount(IGameInventoriable item)
        {
            var key = item.GetInventoryType() + ":" + item.GetInventoryObjectCode();

            return items.TryGetValue(key, out var listItem)
                ? listItem.Count
                : 0;
        }
        
        /// <summary>
        /// A missing entry yields a new zero-count item that is not stored, so changing it does not
        /// affect the inventory.
        /// </summary>
        public GameInventoryItem Get(IGameInventoriable item)
        {
            var key = item.GetInventoryType() + ":" + item.GetInventoryObjectCode();
            
            return items.TryGetValue(key, out var listItem)
                ? listItem
                :new GameInventoryItem
                {
                    Type = item.GetInventoryType(),
                    ObjectCode = item.GetInventoryObjectCode(),
                    Count = 0,
                };
        }

        public bool Has(IGameInventoriable item, int count = 1)
        {
            return Get(item).Count >= count;
        }

        public GameInventoryData ToData()
        {
            // The dictionary is copied, so adding or removing keys later does not change the
            // returned data.
            return new GameInventoryData
            {
                Items = new Dictionary<string, GameInventoryItem>(items),
            };
        }

        /// <summary>
        /// Keys are taken as stored in the data, not rebuilt from Type and ObjectCode. Null data or
        /// null Items leave the inventory empty.
        /// </summary>
        public void LoadData(GameInventoryData data)
        {
            items.Clear();
            
            FullVersion = 0;
            ContentVersion = 0;
            
            if (data != null)
            {
                data.Items?.ForEach(it =>
                {
                    items[it.Key] = it.Value;
                });
            }
        }

        /// <summary>
        /// Merges counts key by key without clamping or dropping entries, and moves both versions
        /// once after the loop even if nothing changed. The other inventory is left as it is.
        /// </summary>
        public void Add(GameInventory otherInventory)
        {
            foreach (var item in otherInventory.items)
            {
                if (!items.TryGetValue(item.Key, out var listItem))
                {
                    listItem = items[item.Key] = new GameInventoryItem
                    {
                        Type = item.Value.Type,
                        ObjectCode = item.Value.ObjectCode,
                        Count = 0
                    };
                }

                listItem.Count += item.Value.Count;
                listItem.UpdatedAt = Deps.Universe.Apply<GameDate>(new DependencyExistsApplyHandle<GameDate, GameUniverse>((it) =>
                {
                    return it.Now;
                }));
            }
            
            FullVersion = GameRandom.Default.Version(FullVersion);
            ContentVersion = GameRandom.Default.Version(ContentVersion);
        }

        public void Clear()
        {
            items.Clear();
            
            FullVersion = 0;
            ContentVersion = 0;
        }

        public IEnumerator<GameInventoryItem> GetEnumerator()
        {
            return items.Values.GetEnumerator();
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        public string ToRichText()
        {
            return ToRichText("\n");
        }
        
        /// <summary>
        /// Entries with Count 0 or less are skipped. Each remaining line is the item title followed
        /// by the bolded count, such as x3.
        /// </summary>
        public string ToRichText(string sep)
        {
            var list = new List<string>();
            
            foreach (var item in this)
            {
                if (item.Count > 0)
                {
                    list.Add(item.GetInventoryTitle() + " " + RichTexts.Bolded($"x{item.Count}"));
                }
            }

            var result = list.Where(it => !string.IsNullOrEmpty(it)).JoinToString(sep);

            return result;
        }
    }
}
