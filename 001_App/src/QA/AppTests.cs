/*
 * Runs the GameDiceTest unit tests through UnitTestLauncher, both from the static RunTests and on
 * every construction.
 */
using App.QA.UnitTests;
using Common.Testing;
using Common.Unity;
using UnityEngine;

namespace App.QA
{
    public class AppTests : UnitTestLauncher
    {
        public AppTests()
        {
            RunTests();
        }
        
        public static void RunTests()
        {
            UnitTestLauncher.Launch<GameDiceTest>();
        }
    }
}
