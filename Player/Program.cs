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
    /// the frame loop and answers the typed lines: `click NAME|LINKID`, `point NAME`, `move DX DY`, `key KEYCODE[+KEYCODE…]`,
    /// `type NAME TEXT`, `set NAME VALUE`, `wait SECONDS`, `look`; any other line goes to the in-game debug console.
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
            // The end of input ends the run: the preferences are written, as the engine writes them on quitting.
            PlayerPrefs.Save();
        }

        /// <summary>Answers one typed line.</summary>
        public static void Execute(string line)
        {
            // The line is the next frame's input: what the last frame posted (a scene it asked for) is done first.
            EngineLoop.RunPosted();
            var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "click":
                    Click(argument);
                    EngineLoop.Frame();
                    break;
                case "point":
                    if (Point(Find(argument))) EngineLoop.Run(0.2f);
                    else Console.WriteLine($"Nothing to point at named {argument}");
                    break;
                case "move":
                    var by = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : float.NaN).ToArray();
                    if (by.Length == 2 && !by.Any(float.IsNaN))
                    {
                        // In world units, as the station counts its cells (one a unit).
                        Input.mousePosition = Camera.main.WorldToScreenPoint(Camera.main.ScreenToWorldPoint(Input.mousePosition) + new Vector3(by[0], by[1]));
                        EngineLoop.Run(0.2f);
                    }
                    else Console.WriteLine($"Not a move: {argument}");
                    break;
                case "key":
                    var keys = argument.Split('+').Select(k => Enum.TryParse(k.Trim(), true, out KeyCode key) ? key : KeyCode.None).ToArray();
                    if (keys.Contains(KeyCode.None)) Console.WriteLine($"Unknown key: {argument}");
                    else foreach (var key in keys) Input.Press(key);
                    EngineLoop.Frame();
                    break;
                case "type":
                    var words = argument.Split(' ', 2);
                    Type(words[0], words.Length > 1 ? words[1] : "");
                    EngineLoop.Frame();
                    break;
                case "set":
                    var pair = argument.Split(' ', 2);
                    Set(pair[0], pair.Length > 1 ? pair[1] : "");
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

        /// <summary>
        /// The first active object of that name that the pointer reaches: as in the engine, an open modal window's layer
        /// (the game's ModalLayer copy, drawn just below the window) covers everything drawn before it. A name of the form
        /// "Parent/Child" (as Transform.Find takes a path) names its parents too, and a name ending in '*' stands for any name
        /// that begins with the rest (an object's uid follows its type).
        /// </summary>
        private static Transform Find(string name)
        {
            var path = name.Split('/');
            var all = EngineLoop.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).ToList();
            var cover = all.FindLastIndex(t => t.name.StartsWith("ModalLayer"));
            return all.Skip(Math.Max(cover, 0)).FirstOrDefault(t => IsAt(t, path));
        }

        private static bool IsAt(Transform t, string[] path)
        {
            for (var i = path.Length - 1; i >= 0; i--, t = t.parent)
                if (!t || (path[i].EndsWith('*') ? !t.name.StartsWith(path[i][..^1]) : t.name != path[i])) return false;
            return true;
        }

        /// <summary>
        /// A pointer click on the first active object of that name, in hierarchy order: a UI element gets the click as
        /// the event system gives it; on a world object (a station block, an object, a visitor) the mouse moves there and
        /// its button goes down and up, so the game's own raycasts see it.
        /// </summary>
        public static bool Click(string name)
        {
            var target = Find(name);
            // A link of a shown text, by its id: the mouse moves onto it, and the text gets the click.
            if (!target && PointLink(name, out var linked))
            {
                EngineLoop.Frame();
                target = linked.transform;
            }
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            // As the engine's event system: each enabled handler gets the click, and what one throws is logged.
            if (target && ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerClickHandler)) return true;
            if (target && !(target is RectTransform) && Point(target))
            {
                EngineLoop.Frame();
                Input.Press(KeyCode.Mouse0);
                EngineLoop.Frame();
                return true;
            }
            Console.WriteLine($"Nothing to click named {name}");
            return false;
        }

        /// <summary>Moves the mouse onto the object: the middle of a UI element's rectangle, of a world object's collider.</summary>
        private static bool Point(Transform target)
        {
            if (!target) return false;
            if (target is RectTransform rect)
            {
                var corners = new Vector3[4];
                rect.GetWorldCorners(corners);
                PointAt(rect, (corners[0] + corners[2]) / 2);
            }
            else
            {
                var collider = target.GetComponent<Collider2D>();
                Input.mousePosition = Camera.main.WorldToScreenPoint(collider ? collider.bounds.center : target.position);
            }
            return true;
        }

        /// <summary>
        /// Moves the mouse onto the middle of a link (`&lt;link="id"&gt;`) of a shown text, found by its id (e.g.
        /// `trait:Friendly`).
        /// </summary>
        private static bool PointLink(string id, out TMPro.TMP_Text text)
        {
            foreach (var root in EngineLoop.Roots())
                foreach (var shown in root.GetComponentsInChildren<TMPro.TMP_Text>())
                {
                    var info = shown.textInfo;
                    for (var i = 0; i < info.linkCount; i++)
                    {
                        var link = info.linkInfo[i];
                        if (link.GetLinkID() != id || link.linkTextLength == 0) continue;
                        var c = info.characterInfo[link.linkTextfirstCharacterIndex + link.linkTextLength / 2];
                        PointAt(shown.rectTransform, shown.transform.TransformPoint((c.bottomLeft + c.topRight) / 2));
                        text = shown;
                        return true;
                    }
                }
            text = null;
            return false;
        }

        /// <summary>The mouse on a point of a UI element's canvas, as its canvas' camera shows it.</summary>
        private static void PointAt(RectTransform rect, Vector3 world)
        {
            var canvas = rect.GetComponentInParent<Canvas>();
            var camera = canvas ? canvas.rootCanvas.worldCamera : null;
            Input.mousePosition = camera ? camera.WorldToScreenPoint(world) : world;
        }

        /// <summary>Types the text into the input field of that name and ends the edit with Return, as a player does.</summary>
        private static void Type(string name, string text)
        {
            var field = Find(name)?.GetComponent<TMPro.TMP_InputField>();
            if (field == null)
            {
                Console.WriteLine($"No input field named {name}");
                return;
            }
            field.text = text;
            Input.Press(KeyCode.Return);
            field.onEndEdit.Invoke(field.text);
        }

        /// <summary>Drags a slider to the value, or picks the dropdown's option that shows that text, as the pointer does.</summary>
        private static void Set(string name, string value)
        {
            var target = Find(name);
            if (target && target.TryGetComponent<UnityEngine.UI.Slider>(out var slider)
                       && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                slider.value = number;
            else if (target && target.TryGetComponent<TMPro.TMP_Dropdown>(out var dropdown) && dropdown.options.Any(o => o.text == value))
                dropdown.value = dropdown.options.FindIndex(o => o.text == value);
            else Console.WriteLine($"No slider or option to set: {name} {value}");
        }

        /// <summary>
        /// What the screen shows, as text: each active text element, by object name, in hierarchy order, and where a
        /// slider stands (its value); a canvas whose camera is off shows nothing.
        /// </summary>
        public static string Look()
        {
            var writer = new StringWriter();
            foreach (var root in EngineLoop.Roots())
                foreach (var element in root.GetComponentsInChildren<Component>())
                    if (element.GetComponentInParent<Canvas>()?.rootCanvas is { renderMode: RenderMode.ScreenSpaceCamera, worldCamera: { enabled: false } }) continue;
                    else if (element is TMPro.TMP_Text text && text.enabled && !string.IsNullOrEmpty(text.text)) writer.WriteLine($"{text.name}: {text.text}");
                    else if (element is UnityEngine.UI.Slider slider && slider.enabled)
                        writer.WriteLine($"{slider.name}: {slider.value.ToString("0.##", CultureInfo.InvariantCulture)}");
            return writer.ToString();
        }
    }
}
