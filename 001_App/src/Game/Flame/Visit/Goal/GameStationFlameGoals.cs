/*
 * Looks up both fire goals by name on every access instead of caching them.
 */
using App.Game.Visit.Goal;
using Common;
using UnityEngine;

namespace App.Game.Flame.Visit.Goal
{
    public static class GameStationFlameGoals
    {
        public static AbstractStationGoal PUT_OF_FIRE => Goals.FindGoal("PUT_OF_FIRE");
        public static AbstractStationGoal FEAR_OF_FIRE => Goals.FindGoal("FEAR_OF_FIRE");
    }
}
