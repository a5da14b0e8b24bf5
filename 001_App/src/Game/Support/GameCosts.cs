/*
 * Computes resource costs for techs, station blocks, station objects, object sessions and shop
 * products, and the money award for a wanted violator. Each method builds its own GameResources
 * and passes it through a chain of optional adjusters. Each adjuster runs only when its dependency
 * exists: a restriction to the protagonist's resource types, the story's initial cost factor,
 * storyteller changes, and an economy change keyed by category. The order of that chain differs
 * per method, and it decides which adjuster sees which amounts.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using App.Game.Incident;
using App.Game.Inventory;
using App.Game.Tech;
using App.Game.Violation;
using Common;
using Common.DI;
using UnityEngine;

#nullable enable
namespace App.Game.Support
{
    public static class GameCosts
    {
        /// <summary>
        /// Shared first adjustment: restricts the cost to the protagonist's resource types, then
        /// lets the story's initial settings apply their cost factor. Either step is skipped when
        /// its dependency is missing.
        /// </summary>
        private static void ApplyCostModificators(GameResources resources)
        {
            Dependency.OnExists<GameProtagonist>(instance =>
            {
                resources.SetOnlyTypes(instance.Resources);
            });
            
            Dependency.OnExists<Story>(instance =>
            {
                instance.Initial.ApplyCostFactor(resources);
            });
        }
        
        public static GameResources Of(GameTech tech)
        {
            // Unlike the other overloads, this one reads the protagonist through
            // Deps.Protagonist.Get rather than OnExists, and the same type restriction runs again
            // inside ApplyCostModificators.
            var costResources = tech.GetCost().WithOnlyTypes(Deps.Protagonist.Get.Resources);
            ApplyCostModificators(costResources);
            Deps.Economy.GetOrDefault?.ApplyChangesToCost(GameEconomy.Category.TECHS, costResources);
            return costResources;
        }
        
        public static GameResources Of(StoryStationBlock block)
        {
            // Prices a block by its first variant, so Variants must hold at least one entry.
            return Of(block, block.Variants[0]);
        }
        
        public static GameResources Of(StoryStationBlock block, StoryStationBlockVariant blockVariant)
        {
            var costResources = new GameResources(blockVariant.BuildSpec.CostResources);
            ApplyCostModificators(costResources);

            // Block costs get storyteller changes but no economy category step.
            Dependency.OnExists<GameStoryteller>(instance => instance.ModifyCostOf(costResources, block, blockVariant));
            
            return costResources;
        }

        public static GameResources Of(StoryStationObject stationObject)
        {
            var costResources = new GameResources(stationObject.BuildSpec.CostResources);
            ApplyCostModificators(costResources);
            
            // Storyteller changes come before the economy step, so the economy sees the
            // storyteller-adjusted amounts.
            Dependency.OnExists<GameStoryteller>(instance => instance.ModifyCostOf(costResources, stationObject));
            Deps.Economy.GetOrDefault?.ApplyChangesToCost(GameEconomy.Category.STATION_OBJECTS, costResources);
            
            return costResources;
        }

        public static GameResources Of(GameSpaceStation.StationBlockInfo blockInfo)
        {
            return Of(blockInfo.Type, blockInfo.Variant);
        }
        
        public static GameResources AwardOf(GameViolatorWanted? wanted)
        {
            // No wanted record means no award, returned as an empty GameResources.
            if (wanted == null) return new GameResources();
            
            // The amount is the trait's negativity times one value picked from the list times a
            // factor between 0.85 and 1.15, rounded; each draw builds its own GameRandom from
            // Info.Seed. Example: negativity 0.4, a pick of 5000 and a factor of 1.1 give 0.4 ×
            // 5000 × 1.1 = 2200.
            var lastUnlockId = Mathf.RoundToInt(wanted.Info.Trait.Score.Negativity * new GameRandom(wanted.Info.Seed).OneOf(1000,1500,2000,2000,2500,2500,2500,5000,5000,5000,5000,7500,7500,7500,10000,10000,12500,12500,15000,20000) * new GameRandom(wanted.Info.Seed).Range(0.85f, 1.15f));
            // KnownCount scales the amount: 4 or more halves it, 3 keeps 75%, 1 raises it by half,
            // and 0 or 2 leave it unchanged. The casts truncate, so 2200 with a count of 3 becomes
            // 1650.
            var knownCount = wanted.Info.KnownCount;
            if (knownCount >= 4) lastUnlockId = (int) (lastUnlockId * 0.5);
            if (knownCount == 3) lastUnlockId = (int) (lastUnlockId * 0.75);
            if (knownCount == 1) lastUnlockId = (int) (lastUnlockId * 1.5f);
            
            var awardResources = GameResources.Of("Money", lastUnlockId);
            Deps.Economy.GetOrDefault?.ApplyChangesToCost(GameEconomy.Category.VIOLATOR_AWARDS, awardResources);
            return awardResources;
        }

        /// <summary>
        /// Session cost starts from the object's own session price. Modificator objects and the
        /// block variant add their session prices unless any of the three SessionSpec flags is set.
        /// Trait effects of co-workers (work objects only) and of the visiting persona follow, then
        /// the type restriction, the storyteller and the economy step.
        /// </summary>
        public static GameResources OfSession(GameSpaceStation.StationObjectInfo objectInfo, GamePersonaVisit? contextVisit = null)
        {
            var cost = new GameResources();
            cost.Inc(objectInfo.Type.SessionSpec.CostResources);

            if (!objectInfo.Type.SessionSpec.IgnoreModificators &&
                !objectInfo.Type.SessionSpec.IgnoreCostModificators && 
                !objectInfo.Type.SessionSpec.Modificator)
            {
                foreach (var sessionModificatorObject in objectInfo.SessionModificatorObjects)
                {
                    cost.Inc(sessionModificatorObject.Type.SessionSpec.CostResources);
                }

                if (objectInfo.Block != null)
                {
                    cost.Inc(objectInfo.Block.Variant.SessionModificatorSpec.CostResources);    
                }
            }
            
            if (objectInfo.Type.WorkSpec.Enabled)
            {
                foreach (var assignedVisit in objectInfo.SessionCoWorkerVisits)
                {
                    assignedVisit.Nature.ApplyEffects(cost, PersonaTraitEffectKind.WORK_COST, objectInfo);
                }
            }

            contextVisit?.Nature.ApplyEffects(cost, PersonaTraitEffectKind.COST, objectInfo);
            
            // The type restriction is applied here directly instead of through
            // ApplyCostModificators, so the story's initial cost factor is not part of session
            // costs.
            Dependency.OnExists<GameProtagonist>(instance =>
            {
                cost.SetOnlyTypes(instance.Resources);
            });
            
            Dependency.OnExists<GameStoryteller>(instance =>
            {
                instance.ModifyCostOfSession(cost, objectInfo, contextVisit);
            });
            
            Deps.Economy.GetOrDefault?.ApplyChangesToCost(GameEconomy.Category.STATION_OBJECT_SESSIONS, cost);
            return cost;
        }

        public static GameResources Of(GameInventoryShopProduct product)
        {
            // Station objects are checked before blocks; any other item type costs nothing and
            // gets an empty GameResources.
            if (product.Item.IsType<StoryStationObject>())
            {
                var objectType = product.Item.GetObjectOf<StoryStationObject>();
                return Of(objectType);
            } 
            
            if (product.Item.IsType<StoryStationBlock>())
            {
                var blockType = product.Item.GetObjectOf<StoryStationBlock>();
                return Of(blockType);
            }

            return new GameResources();
        }
    }
}
