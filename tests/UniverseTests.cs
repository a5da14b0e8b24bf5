/*
 * Tests the universe clock and a comparison helper. The first test registers Tick and NewDay
 * triggers on the static GameUniverse.Triggers registry. It then launches a universe on a test
 * story and advances it first in small steps, then in one large step. The finally block removes
 * both triggers, so later tests don't record into these lists.
 */
using System.Collections.Generic;
using App.Game;
using App.Game.Context;
using Common;
using Xunit;

namespace Tests
{
    public class UniverseTests
    {
        [Fact]
        public void UpdateTicksOnceAGameMinuteAndFiresNewDayAtTheDayChange()
        {
            var (story, money, mood) = GameAssets.NewStory();
            var ticks = new List<GameDate>();
            var newDays = new List<GameDate>();
            Trigger onTick = (_, date) => ticks.Add((GameDate)date);
            Trigger onNewDay = (_, date) => newDays.Add((GameDate)date);
            GameUniverse.Triggers.On("Tick", onTick).On("NewDay", onNewDay);
            try
            {
                var universe = new GameUniverse();
                universe.Launch(story);
                Assert.Equal(100, universe.Protagonist.Resources.Get(money).Value);
                Assert.Equal(7, universe.Protagonist.Resources.Get(mood).Value);
                var start = universe.Now;
                // 600 steps of 0.1 add up to about 60. A float sum of 0.1 may land just under
                // that, so 59 ticks are also accepted.
                for (var i = 0; i < 600; i++) universe.Update(0.1f);
                Assert.InRange(ticks.Count, 59, 60);
                Assert.Equal(ticks.Count, universe.Now.DiffInMinutes(start));
                for (var i = 0; i < ticks.Count; i++) Assert.Equal(1, ticks[i].DiffInMinutes(i == 0 ? start : ticks[i - 1]));
                Assert.Empty(newDays);

                // A single update of 24 * 60 must cross midnight exactly once. The one NewDay
                // carries day 1, month 3, at 00:00.
                universe.Update(24 * 60);
                var midnight = Assert.Single(newDays);
                Assert.Equal((1, 3, 0, 0), (midnight.Day, midnight.Month, midnight.Hour, midnight.Minute));
            }
            finally
            {
                GameUniverse.Triggers.Off("Tick", onTick).Off("NewDay", onNewDay);
            }
        }

        [Fact]
        public void ANotEqualConditionHoldsOnlyForAnotherValue()
        {
            Assert.Equal((true, false), (GameContextCompareKinds.IsTrueForInteger(GameContextCompareKind.NOT_EQ, 3, 4),
                GameContextCompareKinds.IsTrueForInteger(GameContextCompareKind.NOT_EQ, 4, 4)));
            Assert.Equal((true, false), (GameContextCompareKinds.IsTrueForFloat(GameContextCompareKind.NOT_EQ, 0.5f, 1f),
                GameContextCompareKinds.IsTrueForFloat(GameContextCompareKind.NOT_EQ, 1f, 1f)));
        }
    }
}
