// Stand-in for UnityEngine.Debug: writes the game's log to the console.
using System;
using System.Threading;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>The headless player is a development build: the debug console and the developer keys are on.</summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(() => message?.ToString());
        public static void LogWarning(object message) => Write(() => "Warning: " + message);
        public static void LogError(object message) => Write(() => "Error: " + message);
        public static void LogError(object message, Object context) => LogError(context != null ? $"{message} ({context.name})" : message);
        public static void LogException(Exception exception) => Write(() => "Exception: " + exception);

        /// <summary>
        /// Unity's log is native and never throws: an interrupt of the logging thread (the game world interrupts a
        /// background pass that runs too long) stays pending until the thread next waits. Here the console's lock (or
        /// the exception's text) would throw it, the synchronized writer as an ArgumentNullException, so the line is
        /// made once (again only when the interrupt stopped it), only its write is tried again, and the interrupt kept.
        /// </summary>
        private static void Write(Func<string> line)
        {
            var interrupted = false;
            string text = null;
            while (true)
            {
                try
                {
                    text ??= line() ?? "";
                    Console.WriteLine(text);
                    break;
                }
                catch (Exception exception) when (exception is ThreadInterruptedException || exception is ArgumentNullException && text != null)
                {
                    interrupted = true;
                }
            }
            if (interrupted) Thread.CurrentThread.Interrupt();
        }
    }
}
