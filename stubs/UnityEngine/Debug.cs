// Stand-in for UnityEngine.Debug: writes the game's log to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>The headless player is a development build: the debug console and the developer keys are on.</summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(context != null ? $"{message} ({context.name})" : message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }
}
