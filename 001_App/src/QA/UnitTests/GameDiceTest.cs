using Common;
using Common.Testing;

namespace App.QA.UnitTests
{
    public class GameDiceTest : UnitTest
    {
        public void testEmpty()
        {
            // An empty dice is expected to roll null.
            var dice = new GameDice<string>();
            AssertEqual(null, dice.Roll());
        }

        public void testSimple()
        {
            var dice = new GameDice<string>().Facet("foo", 5);
            AssertEqual("foo", dice.Roll());
        }

        /// <summary>
        /// Success has weight 2 out of 5 in total. The loop allows about 100 rolls to hit it at
        /// least once.
        /// </summary>
        public void testOne()
        {
            var dice = new GameDice<string>()
                .Facet("failed", 3)
                .Facet("success", 1)
                .Facet("success", 1);

            int tryCount = 100;

            do
            {
                if (dice.Roll() == "success")
                {
                    break;
                }
            } while (tryCount-- > 0);
            
            
            // The counter ends below 0 only when the loop ran out without a success. A success on the
            // very last try leaves it at 0.
            AssertEqual(true, tryCount >= 0);
        }
    }
}
