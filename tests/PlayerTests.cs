using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlayerTests
    {
        [Fact]
        public void StartAnswersTypedLinesUntilTheEndOfInput()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                var before = Time.unscaledTime;
                Player.Program.Run(new StringReader("wait 1\nnosuchcommand 1\nlook\n"));
                Assert.InRange(Time.unscaledTime - before, 1f, 1.2f);
                Assert.Contains("Can't find command: nosuchcommand", output.ToString());
            }
            finally
            {
                Console.SetOut(console);
                // The Menu's SaveManager outlives its scene (DontDestroyOnLoad): the next test starts without it.
                UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<App.DB.Support.SaveManager>(true)?.gameObject);
            }
        }
    }
}
