using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using IngameDebugConsole;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// The start: plays the Unity engine's part. It registers the scenes' builders, loads the first scene, runs
    /// the frame loop and answers the typed lines: `click NAME`, `key KEYCODE`, `wait SECONDS`, `look`; any other
    /// line goes to the in-game debug console.
    /// </summary>
    public static class Program
    {
        public const string FirstScene = "Menu";

        public static void Main() => Run(Console.In);

        /// <summary>Boots the engine: the game's initializers, the scene table, the first scene and its first frame.</summary>
        public static void Boot()
        {
            EngineLoop.RunInitializers(Assembly.Load("Common"), Assembly.Load("App"));
            Scenes.Register();
            SceneManager.LoadScene(FirstScene);
            EngineLoop.Frame();
        }

        public static void Run(TextReader input)
        {
            Boot();
            string line;
            while (Application.isPlaying && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length > 0) Execute(line);
            }
        }

        /// <summary>Answers one typed line.</summary>
        public static void Execute(string line)
        {
            var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "click":
                    Click(argument);
                    EngineLoop.Frame();
                    break;
                case "key":
                    if (Enum.TryParse(argument, true, out KeyCode key)) Input.Press(key);
                    else Console.WriteLine($"Unknown key: {argument}");
                    EngineLoop.Frame();
                    break;
                case "wait":
                    if (float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) EngineLoop.Run(seconds);
                    else Console.WriteLine($"Not a number of seconds: {argument}");
                    break;
                case "look":
                    Console.Write(Look());
                    break;
                default:
                    DebugLogConsole.ExecuteCommand(line);
                    EngineLoop.Frame();
                    break;
            }
        }

        /// <summary>A pointer click on the first active object of that name, in hierarchy order.</summary>
        public static bool Click(string name)
        {
            var target = EngineLoop.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).FirstOrDefault(t => t.name == name);
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            // As the engine's event system: each enabled handler gets the click, and what one throws is logged.
            if (target && ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerClickHandler)) return true;
            Console.WriteLine($"Nothing to click named {name}");
            return false;
        }

        /// <summary>What the screen shows, as text: each active text element, by object name, in hierarchy order.</summary>
        public static string Look()
        {
            var writer = new StringWriter();
            foreach (var root in EngineLoop.Roots())
                foreach (var text in root.GetComponentsInChildren<TMPro.TMP_Text>())
                    if (text.enabled && !string.IsNullOrEmpty(text.text)) writer.WriteLine($"{text.name}: {text.text}");
            return writer.ToString();
        }
    }
}
