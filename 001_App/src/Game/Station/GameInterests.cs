/*
 * Static helpers that compute how many interested visitors per day station objects and blocks
 * attract, and format that figure for news text. An object's base interest comes from its type's
 * InterestPoint and is zero when the object is broken, not in its normal state or disabled. A
 * block sums its objects' interest and is zero when destructed. The optional boost multiplies by a
 * factor chosen by the block's level of the migration flow's boost resource, defaulting to 1.
 */
using System;
using Common.DI;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Station
{

    /// <summary>
    /// Заинтересованные туристы на станции.
    /// </summary>
    public static class GameInterests
    {

        /// <summary>
        /// Форматирование для шаблона новостей/новостной инфо-строки.
        /// </summary>
        public static string Format(float visitorsPerDay)
        {
            // Near-zero rates return null, so callers get no text at all.
            if (Math.Abs(visitorsPerDay) < 0.01f)
            {
                return null;
            }

            var visitorsPerDayValue = 1;
            var visitorsPerDayValueOfFunc = visitorsPerDay;
            // Finds the smallest day count i in 1..100 for which the rate times i is within 0.1 of
            // a non-zero whole number, turning a fraction into "N per i days". For 0.25: i=1 gives
            // 0.25 and i=2 gives 0.5, both round to 0 (Mathf.Round rounds halves to even) and are
            // skipped; i=3 gives 0.75, which is 0.25 off; i=4 gives 1.0, so the result is +1 over
            // 4 days. If no i fits, the defaults keep a one-day span and the raw rate.
            for (var i = 1; i <= 100; i++)
            {
                var visitorsPerDayTemp = visitorsPerDay * i;

                if ((int) Mathf.Round(visitorsPerDayTemp) == 0)
                {
                    continue;
                }

                if (Math.Abs(visitorsPerDayTemp - Mathf.Round(visitorsPerDayTemp)) < 0.1f)
                {
                    visitorsPerDayValue = i;
                    visitorsPerDayValueOfFunc = visitorsPerDayTemp;
                    break;
                }
            }
            
            // Positive counts get a leading plus sign, negative counts carry their own minus, and
            // zero gets neither.
            var visitorsPerDayText = RichTexts.Bolded(RichTexts.Colored((((int) Mathf.Round(visitorsPerDayValueOfFunc) > 0) ? "+" : "")
                + ((int) Mathf.Round(visitorsPerDayValueOfFunc)), Color.yellow));

            return L18N.T("gm.label.interest.what.per.day",
                visitorsPerDayText, RichTexts.Bolded(visitorsPerDayValue));
        }

        public static float ApplyBlockLevel(float interest, GameSpaceStation.StationBlockInfo blockInfo)
        {
            if (blockInfo == null)
            {
                return interest;
            }

            return interest * FactorOf(blockInfo);
        }

        /// <summary>
        /// Коэфициент роста интереса для размещенного в блоке объекта.
        /// </summary>
        public static float FactorOf(GameSpaceStation.StationObjectInfo objectInfo)
        {
            return FactorOf(objectInfo?.Block);
        }

        /// <summary>
        /// Коэфициент роста интереса для блока.
        /// </summary>
        public static float FactorOf(GameSpaceStation.StationBlockInfo blockInfo)
        {
            // Null or destructed blocks get the neutral factor 1.
            if (blockInfo == null)
            {
                return 1;
            }

            if (blockInfo.State == GameSpaceStation.StationBlockState.DESTRUCTED)
            {
                return 1;
            }
            
            const float defaultValue = 1;
            // Reads the migration flow from the story universe when one exists; otherwise a
            // default flow is built, and its boost resource decides whether any factor applies.
            var migrationFlow = Deps.StoryUniverse.Apply(
                new DependencyExistsApplyHandle<App.DataTypes.Story.StoryUniverseMigrationFlow, App.DataTypes.Story.StoryUniverse>(it => it.MigrationFlow),
                null) ?? new App.DataTypes.Story.StoryUniverseMigrationFlow();
            var resource = migrationFlow.BlockBoostLevelResource;

            if (!resource)
            {
                return defaultValue;
            }

            var level = blockInfo.GetLevel(resource);

            // Levels without a matching entry in BlockBoostLevelFactors fall back to 1; for
            // example, index 3 with only three factors.
            if (level == null || level.Index < 0 || level.Index >= migrationFlow.BlockBoostLevelFactors.Length)
            {
                return defaultValue;
            }

            return migrationFlow.BlockBoostLevelFactors[level.Index];
        }

        /// <summary>
        /// Получает кол-во интереса заинтересованных посетителей для объекта.
        /// </summary>
        public static float Of(App.DataTypes.Story.StationObject.StoryStationObject stationObject)
        {
            var interestPoint = stationObject.InterestPoint;

            // Unity-style truth test: an object with no InterestPoint has zero interest.
            if (!interestPoint)
            {
                return 0;
            }

            return interestPoint.GlobalVisitPerDay;
        }
        
        /// <summary>
        /// Получает кол-во интереса заинтересованных посетителей для блока.
        /// </summary>
        public static float Of(GameSpaceStation.StationBlockInfo blockInfo, bool withBoost = false)
        {
            if (blockInfo == null)
            {
                return 0;
            }
            
            // A destructed block contributes nothing, even if its objects would.
            if (blockInfo.State == GameSpaceStation.StationBlockState.DESTRUCTED)
            {
                return 0;
            }

            var interest = 0f;

            // Sums the interest of every object in the block, each without the block factor.
            for (var i = 0; i < blockInfo.Objects.Count; i++)
            {
                interest += Of(blockInfo.Objects[i]);
            }

            // withBoost applies the block factor once, to the sum.
            if (withBoost)
            {
                interest *= FactorOf(blockInfo);
            }

            return interest;
        }

        /// <summary>
        /// Получает кол-во интереса заинтересованных посетителей для объекта.
        /// </summary>
        public static float Of(GameSpaceStation.StationObjectInfo objectInfo, bool withBoost = false)
        {
            // Each of these four checks returns zero before the object's type is looked up.
            if (objectInfo == null)
            {
                return 0;
            }
            
            if (objectInfo.IsBroken)
            {
                return 0;
            }

            if (!objectInfo.HasNormalState)
            {
                return 0;
            }
            
            if (objectInfo.Disabled)
            {
                return 0;
            }

            // withBoost applies the factor of the object's block.
            return withBoost ? ApplyBlockLevel(Of(objectInfo.Type), objectInfo.Block) : Of(objectInfo.Type);
        }

    }

}
