/*
 * Runs the app's own unit tests, captures their log, and checks that the GameDiceTest methods
 * passed and that no AssertEqual failures were logged.
 */
using App.QA;
using App.QA.UnitTests;
using Xunit;

namespace Tests
{
    public class QATests
    {
        [Fact]
        public void AppTestsRunGameDiceTestAndItsAssertsHold()
        {
            var log = GameAssets.Log(AppTests.RunTests);
            Assert.DoesNotContain("AssertEqual(", log);
            foreach (var method in new[] { "testEmpty", "testSimple", "testOne" })
                Assert.Contains($"Invoke unit test method {typeof(GameDiceTest).FullName}.{method}() is OK!", log);
        }
    }
}
