// The player's commands (listed in Program.cs): input for the engine's Input and the UI, frames, and what the
// scene shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Launcher
{
    /// <summary>
    /// Turns one line of player text into simulated input or a scene query. Execute splits the line
    /// into words, picks the command by its first word, and passes the rest to a helper. Input
    /// commands set state on the engine's Input (buttons, keys, mouse position, scroll), and click
    /// and scroll also advance frames through EngineLoop so the game reads the change. UI commands
    /// find their target by name, path or label and hand it to UIHost. Query commands print showing
    /// texts, or objects with their main component's public state, to the console. Bad input throws
    /// ArgumentException with a usage message.
    /// </summary>
    internal sealed class Commands
    {
        public void Execute(string line)
        {
            // A null separator array splits on any whitespace, and empty entries are dropped, so "
            // press   Jump" gives ["press", "Jump"].
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // rest is the original text from the second word to the end, with its inner spacing
            // kept, so names with spaces survive: for "button Close  Menu 2" it is "Close  Menu
            // 2". The search starts at the first word's length, so a second word that also occurs
            // inside the first is not matched there.
            string rest = words.Length > 1 ? line.Substring(line.IndexOf(words[1], words[0].Length, StringComparison.Ordinal)) : "";
            switch (words[0].ToLowerInvariant())
            {
                case "press":
                    Press(Need(rest, "press NAME"), true);
                    break;
                case "release":
                    Press(Need(rest, "release NAME"), false);
                    break;
                case "mouse":
                    // Only the screen position is set and no frame runs, so the game sees it on
                    // the next run or click.
                    Input.SetMousePosition(new Vector3(Number(words, 1), Number(words, 2), 0f));
                    break;
                case "tile":
                    Tile(Number(words, 1), Number(words, 2));
                    break;
                case "click":
                    // With no word after it, click presses the left button.
                    Click(words.Length > 1 ? words[1] : "left");
                    break;
                case "button":
                    Button(Need(rest, "button NAME [N]"));
                    break;
                case "scroll":
                    Input.SetMouseScroll(Number(words, 1));
                    // One frame runs so the game reads the scroll value while it is set.
                    EngineLoop.RunFrame();
                    break;
                case "type":
                    // The first word after "type" names the field, and the text is everything
                    // after that word with its spacing kept, found within rest the same way rest
                    // is found within the line. For "type Seed  abc def" the name is "Seed" and
                    // the text is "abc def". Without a third word the text is empty.
                    TypeInto(words.Length > 1 ? words[1] : "", words.Length > 2 ? rest.Substring(rest.IndexOf(words[2], words[1].Length, StringComparison.Ordinal)) : "");
                    break;
                case "run":
                    // Number parses a float and the cast truncates it, so "run 2.7" runs 2 frames;
                    // "run" alone runs 1.
                    EngineLoop.RunFrames(words.Length > 1 ? (int)Number(words, 1) : 1);
                    break;
                case "texts":
                    Texts();
                    break;
                case "objects":
                    // An empty filter lists only the active scene's root objects.
                    Objects(rest);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    throw new ArgumentException("unknown command '" + words[0] + "'");
            }
        }

        /// <summary>
        /// Turns an empty argument into an error that shows the command's own syntax.
        /// </summary>
        private static string Need(string value, string usage) =>
            value.Length > 0 ? value : throw new ArgumentException("usage: " + usage);

        private static float Number(string[] words, int index)
        {
            if (index >= words.Length) throw new ArgumentException("a number is missing");
            // The invariant culture makes "1.5" parse the same on any system locale; text that is
            // not a number makes float.Parse throw FormatException.
            return float.Parse(words[index], CultureInfo.InvariantCulture);
        }

        // A named button of the Input Manager and, when the name is a key's, that key too.
        private static void Press(string name, bool down)
        {
            Input.SetButton(name, down);
            // Spaces are dropped for the key lookup, so "left shift" becomes "leftshift", which
            // the case-insensitive parse matches to KeyCode.LeftShift.
            string key = name.Replace(" ", "");
            // A single digit means the top-row key: "3" becomes "Alpha3".
            if (key.Length == 1 && char.IsDigit(key[0])) key = "Alpha" + key;
            // Enum.TryParse also accepts numeric strings as enum values, so the int check keeps a
            // name like "42" from pressing whichever KeyCode has that number.
            if (Enum.TryParse(key, true, out KeyCode code) && !int.TryParse(key, out _)) Input.SetKey(code, down);
        }

        // The tile's ground point as the main camera shows it on the screen.
        private static void Tile(float x, float y)
        {
            Camera camera = Camera.main;
            if (camera == null) throw new ArgumentException("the scene has no main camera");
            // Tile (x, y) is the world point (x, 0.1, y), just above the ground plane. For
            // example, "tile 3 5" projects (3, 0.1, 5). The depth that WorldToScreenPoint returns
            // is dropped.
            Vector3 screen = camera.WorldToScreenPoint(new Vector3(x, 0.1f, y));
            Input.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
            Console.WriteLine($"  mouse at ({screen.x:0}, {screen.y:0})");
        }

        private static void Click(string which)
        {
            // These are the engine's mouse button indices.
            int button = which.ToLowerInvariant() switch
            {
                "left" => 0,
                "right" => 1,
                "middle" => 2,
                _ => throw new ArgumentException("click left|right|middle")
            };
            // The button is held for one frame and released on the next, so the game sees a press
            // and then a release: a full click.
            Input.SetMouseButton(button, true);
            EngineLoop.RunFrame();
            Input.SetMouseButton(button, false);
            EngineLoop.RunFrame();
        }

        // The N-th (from 1) of the active objects named so that show (not on a panel shrunk to nothing), in the order
        // that `objects NAME` lists them; by a path, of those at the path; when none is named so, of the buttons whose
        // label reads NAME.
        private static void Button(string name)
        {
            int n = 1;
            int space = name.LastIndexOf(' ');
            // A trailing positive integer picks the N-th match, so "Close 2" means the second
            // "Close". With "Close 0", "Close x" or a single word, the whole text is the name and
            // n stays 1.
            if (space > 0 && int.TryParse(name.Substring(space + 1), out int index) && index > 0)
            {
                n = index;
                name = name.Substring(0, space).TrimEnd();
            }
            // A slash switches to a path lookup from the root objects. Otherwise every showing
            // object with exactly this name matches.
            List<GameObject> matches = name.Contains('/')
                ? ByPath(name)
                : UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name && Shows(t)).Select(t => t.gameObject).ToList();
            // Labels are searched only when no showing object has the name.
            if (matches.Count == 0) matches = ButtonsByLabel(name);
            // Fewer matches than n is an error that says how many there are.
            if (matches.Count < n) throw new ArgumentException($"{matches.Count} active buttons '{name}'");
            // A refused click is only reported; the command still succeeds.
            if (!UIHost.Click(matches[n - 1])) Console.WriteLine($"  '{name}' took no click");
        }

        // The objects that show at the path, under each object that the path's parent names, in order.
        private static List<GameObject> ByPath(string path)
        {
            // Empty segments are dropped, so "/Canvas//Menu/" is the same path as "Canvas/Menu".
            string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            // The first part must name a root object. Every root with that name is followed.
            IEnumerable<Transform> level = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.name == parts[0]);
            foreach (string part in parts.Skip(1))
                level = level.SelectMany(t => t.Cast<Transform>()).Where(t => t.name == part);
            return level.Where(Shows).Select(t => t.gameObject).ToList();
        }

        // Active and not on a panel shrunk to nothing (the info panel hides its pages so).
        private static bool Shows(Transform t) => t.gameObject.activeInHierarchy && t.lossyScale != Vector3.zero;

        // The active clickable objects whose own label reads the text.
        private static List<GameObject> ButtonsByLabel(string label)
        {
            var buttons = new List<GameObject>();
            foreach (var text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            {
                // The label compares after trimming and ignoring case. A null text never equals a
                // non-empty label.
                if (!text.IsActive() || !Shows(text.transform) ||
                    !string.Equals(text.text?.Trim(), label, StringComparison.OrdinalIgnoreCase)) continue;
                // Walks from the text up through its parents and takes the nearest object with a
                // WelmeraButton or Selectable, so a label nested inside a button resolves to the
                // button. A text with no such ancestor adds nothing.
                for (Transform t = text.transform; t != null; t = t.parent)
                    if (t.GetComponent<WelmeraButton>() != null || t.GetComponent<Selectable>() != null)
                    {
                        buttons.Add(t.gameObject);
                        break;
                    }
            }
            return buttons;
        }

        private static void TypeInto(string name, string text)
        {
            GameObject go = UIHost.Find(name);
            if (go == null) throw new ArgumentException($"no active input field '{name}'");
            // A field that refuses the text is only reported, not treated as an error.
            if (!UIHost.Type(go, text)) Console.WriteLine($"  '{name}' takes no text");
        }

        // The active texts that show.
        private static void Texts()
        {
            // Both TextMeshPro and legacy UI texts are cast to Graphic, so one loop checks
            // activity and position for both kinds.
            foreach (var (name, text, graphic) in UnityEngine.Object.FindObjectsOfType<TMP_Text>().Select(t => (t.name, t.text, (Graphic)t))
                         .Concat(UnityEngine.Object.FindObjectsOfType<Text>().Select(t => (t.name, t.text, (Graphic)t))))
            {
                if (!graphic.IsActive() || string.IsNullOrEmpty(text) || !Shows(graphic.transform)) continue;
                // OneLine turns line breaks into spaces and cuts the text at 120 characters.
                Console.WriteLine($"  {name}: {OneLine(text)}");
            }
        }

        private static void Objects(string filter)
        {
            Scene scene = SceneManager.GetActiveScene();
            Console.WriteLine($"  scene {scene.name}, frame {Time.frameCount}, time {Time.time:0.0} s");
            IEnumerable<GameObject> objects;
            if (filter.Length == 0)
            {
                // GetRootGameObjects returns inactive roots too, so "(inactive)" can appear here.
                objects = scene.GetRootGameObjects();
            }
            else
            {
                // FindObjectsOfType without includeInactive returns only active objects, and the
                // name match is a case-insensitive substring test.
                objects = UnityEngine.Object.FindObjectsOfType<Transform>()
                    .Select(t => t.gameObject)
                    .Where(go => go.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            foreach (GameObject go in objects)
            {
                Vector3 p = go.transform.position;
                Component main = MainComponent(go);
                string state = main == null ? "" : "  " + main.GetType().Name + State(main);
                string others = string.Join(" ", OtherControllers(go, main).Select(c => "+" + c.GetType().Name));
                // Inactive wins over hidden; an object counts as hidden only when it is active and
                // scaled to zero.
                string shown = !go.activeInHierarchy ? " (inactive)" : go.transform.lossyScale == Vector3.zero ? " (hidden)" : "";
                Console.WriteLine($"  {go.name}{shown} ({p.x:0.##}, {p.y:0.##}, {p.z:0.##}){state}{(others.Length == 0 ? "" : "  " + others)}");
            }
        }

        // The game's own component that the object is about: a settler's or an animal's ActorCC (with its task), else a
        // CC when it has one, else the first of the game's.
        private static Component MainComponent(GameObject go)
        {
            // Transform is left out because every object has one, so it would always be picked.
            Component[] components = go.GetComponents<Component>().Where(c => !(c is Transform)).ToArray();
            // Game components are recognised by living in the same assembly as WelmeraButton.
            Assembly game = typeof(WelmeraButton).Assembly;
            // If the object has no game components, the last fallback returns its first engine
            // component, such as a Camera. The result is null only when Transform is the object's
            // only component.
            return components.FirstOrDefault(c => c is ActorCC)
                   ?? components.FirstOrDefault(c => c.GetType().Assembly == game && c.GetType().Name.EndsWith("CC"))
                   ?? components.FirstOrDefault(c => c.GetType().Assembly == game)
                   ?? components.FirstOrDefault();
        }

        // The object's other CCs of the game: a construction site shows its ConstructionJobCC until it is built.
        private static IEnumerable<Component> OtherControllers(GameObject go, Component main)
        {
            Assembly game = typeof(WelmeraButton).Assembly;
            // The main component is excluded so it is not listed twice.
            return go.GetComponents<Component>().Where(c => c != main && c.GetType().Assembly == game && c.GetType().Name.EndsWith("CC"));
        }

        // Its public fields with plain values, and the values one level down that describe themselves.
        private static string State(Component component)
        {
            var parts = new List<string>();
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                object value;
                // A field whose read throws is skipped, and the rest still print.
                try { value = field.GetValue(component); }
                catch (Exception) { continue; }
                // Plain values, and values whose type defines its own ToString, print as they are.
                if (Plain(value) || Describes(value)) parts.Add(field.Name + "=" + Short(value));
                else if (value != null && !(value is UnityEngine.Object) && !(value is IEnumerable))
                {
                    foreach (FieldInfo inner in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    {
                        object innerValue;
                        try { innerValue = inner.GetValue(value); }
                        catch (Exception) { continue; }
                        // One level down, only self-describing values are kept. Primitives and
                        // strings inside are not shown.
                        if (Describes(innerValue)) parts.Add(field.Name + "." + inner.Name + "=" + Short(innerValue));
                    }
                }
                // The check runs after each field, and one field can add several nested parts, so
                // the list can pass 10 before it stops.
                if (parts.Count >= 10) break;
            }
            return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
        }

        /// <summary>
        /// Flattens line breaks like OneLine, but without a length cap.
        /// </summary>
        private static string Short(object value) => OneLine(value.ToString(), int.MaxValue);

        private static bool Plain(object value) =>
            value != null && (value.GetType().IsPrimitive || value is string || value is Enum);

        private static bool Describes(object value)
        {
            if (value == null || Plain(value) || value is UnityEngine.Object) return false;
            MethodInfo toString = value.GetType().GetMethod("ToString", Type.EmptyTypes);
            // True only when the type or one of its bases overrides ToString. The default from
            // object or ValueType would print just the type name, so a Vector3 counts and a plain
            // class does not.
            return toString != null && toString.DeclaringType != typeof(object) && toString.DeclaringType != typeof(ValueType);
        }

        private static string OneLine(string text, int max = 120)
        {
            var sb = new StringBuilder(text.Length);
            // "Line one\r\nLine two" becomes "Line one  Line two"; both break characters turn into
            // spaces.
            foreach (char c in text) sb.Append(c == '\n' || c == '\r' ? ' ' : c);
            string s = sb.ToString().Trim();
            // Text longer than max keeps its first max characters plus "...", so 130 characters
            // become 120 plus "...".
            return s.Length > max ? s.Substring(0, max) + "..." : s;
        }
    }
}
