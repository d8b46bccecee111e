// Stand-in for the Unity engine (headless): the command reader of the host and the tests — what the player does
// (wait, click, tap, drag, key, screen, quit), one command a line. NAME is a GameObject name or a slash path
// suffix ("Slot (3)", "MergeController/Slot (3)"); active objects are preferred to inactive ones; NAME#N is the Nth
// of the objects NAME names (objects made from one prefab share a name), the number `screen` gives a shared path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Headless
{
    /// <summary>
    /// Turns text commands into player actions against the headless engine. Run reads lines, echoes
    /// each one, and passes it to Execute, which dispatches on the first word and turns any
    /// exception into an error line. Tap and drag find objects through Resolve and map them to
    /// screen points with Camera.main. They then feed touches through InputFeed, running
    /// Player.Frame after each step, and deliver clicks to handlers found by walking up from the
    /// hit object. Click instead calls a public method by reflection on the first component of a
    /// named type, preferring active objects. While Run works, Debug.Output points at the command
    /// output and is restored afterwards.
    /// </summary>
    public static class Commands
    {
        private const int DragSteps = 10;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string Execute(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#")) return "";
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "wait": return Wait(rest);
                    case "click": return Click(rest);
                    case "tap": return Tap(rest);
                    case "drag": return Drag(rest);
                    case "key": return Key(rest);
                    case "screen": return ScreenText();
                    case "quit":
                        Player.Quit();
                        return "quit: pause and quit messages sent";
                    default: return "error: unknown command '" + verb + "' (wait, click, tap, drag, key, screen, quit)";
                }
            }
            catch (Exception e)
            {
                return "error: " + verb + " failed: " + e.GetType().Name + ": " + e.Message;
            }
        }

        // Until `quit` or the end of input (which quits too); Debug lines go to the same output as they happen.
        public static void Run(TextReader input, TextWriter output)
        {
            TextWriter previous = Debug.Output;
            Debug.Output = output;
            try
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    output.WriteLine("> " + line);
                    output.WriteLine(Execute(line));
                    output.Flush();
                    if (line.Split(' ')[0].Equals("quit", StringComparison.OrdinalIgnoreCase)) return;
                    if (Player.QuitRequested) break;
                }
                output.WriteLine(Player.QuitRequested ? "> quit (the game asked to quit)" : "> quit (end of input)");
                output.WriteLine(Execute("quit"));
                output.Flush();
            }
            finally
            {
                Debug.Output = previous;
            }
        }

        // ---------------------------------------------------------------- commands

        private static string Wait(string arg)
        {
            if (!float.TryParse(arg, NumberStyles.Float, Inv, out float seconds) || !(seconds >= 0f))
                return "error: wait needs a number of seconds, got '" + arg + "'";
            Player.Wait(seconds);
            return "waited " + F(seconds) + " s (game time " + F(Time.time) + " s)";
        }

        private static string Click(string rest)
        {
            int space = rest.IndexOf(' ');
            string spec = space < 0 ? rest : rest.Substring(0, space);
            string arg = space < 0 ? null : rest.Substring(space + 1).Trim();
            int dot = spec.LastIndexOf('.');
            if (dot <= 0 || dot == spec.Length - 1) return "error: click needs Type.Method [arg], got '" + rest + "'";
            string typeName = spec.Substring(0, dot), methodName = spec.Substring(dot + 1);

            Component target = FindComponent(typeName, false) ?? FindComponent(typeName, true);
            if (target == null) return "error: no live object of type " + typeName;

            object[] args = null;
            MethodInfo method = null;
            foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name != methodName || m.IsGenericMethodDefinition) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (arg == null && ps.Length == 0) { method = m; args = new object[0]; break; }
                if (arg == null && ps.Length == 1 && ps[0].HasDefaultValue) { method = m; args = new[] { ps[0].DefaultValue }; }
                if (arg != null && ps.Length == 1 && TryConvert(arg, ps[0].ParameterType, out object value))
                {
                    method = m;
                    args = new[] { value };
                    break;
                }
            }
            if (method == null)
                return "error: " + target.GetType().Name + " has no public method " + methodName +
                       (arg == null ? " taking no argument" : " taking one argument that '" + arg + "' converts to");

            string where = Path(target.gameObject) + (target.gameObject.activeInHierarchy ? "" : " (inactive)");
            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                return "error: " + typeName + "." + methodName + " on " + where + " threw " + inner.GetType().Name + ": " + inner.Message;
            }
            string text = "clicked " + typeName + "." + methodName + "(" + (arg ?? "") + ") on " + where;
            return method.ReturnType == typeof(void) ? text : text + " -> " + (result ?? "null");
        }

        private static string Tap(string name)
        {
            if (name.Length == 0) return "error: tap needs an object name";
            List<GameObject> found = Resolve(name);
            if (found.Count == 0) return "error: no object named '" + name + "'";
            GameObject go = found[0];
            string what = Path(go) + Numbers().GetValueOrDefault(go) + Count(found);
            if (!go.activeInHierarchy) return "error: " + what + " is inactive; nothing to tap";

            bool ui = go.transform is RectTransform || (Handlers(go).Count > 0 && go.GetComponent<Collider2D>() == null);
            if (ui)
            {
                // A UI tap calls the handler directly, with no raycast or position, so a UI
                // element covered by another still gets the click; in Unity the graphic raycaster
                // sends it to the topmost graphic that blocks raycasts.
                GameObject handler = HandlerObject(go);
                if (handler == null) return "tapped UI " + what + ": no click handler";
                var data = new PointerEventData(EventSystem.current) { pointerPress = handler };
                return "tapped UI " + what + ": " + SendClick(handler, data);
            }

            Camera cam = Camera.main;
            if (cam == null) return "error: no camera to tap " + what + " through";
            Vector2 point = ScreenPointOf(go, cam);
            GameObject pressed = ClickTarget(point, cam);
            InputFeed.TouchDown(point);
            Player.Frame();
            GameObject released = ClickTarget(point, cam);
            InputFeed.TouchUp(point);
            Player.Frame();

            var text = new StringBuilder("tapped " + what + " at screen " + P(point) + OffScreen(point) + ": touch down and up");
            if (released != null && released == pressed)
            {
                var data = new PointerEventData(EventSystem.current) { position = point, pointerPress = released };
                text.Append("; " + Path(released) + ": " + SendClick(released, data));
            }
            else text.Append("; no click handler under the finger");
            return text.ToString();
        }

        private static string Drag(string rest)
        {
            if (!SplitTwoNames(rest, out GameObject from, out GameObject to, out string error)) return "error: " + error;
            Camera cam = Camera.main;
            if (cam == null) return "error: no camera to drag through";
            Vector2 a = ScreenPointOf(from, cam), b = ScreenPointOf(to, cam);
            InputFeed.TouchDown(a);
            Player.Frame();
            for (int i = 1; i <= DragSteps; i++)
            {
                InputFeed.TouchMove(Vector2.Lerp(a, b, (float)i / DragSteps));
                Player.Frame();
            }
            InputFeed.TouchUp(b);
            Player.Frame();
            return "dragged " + Path(from) + " " + P(a) + " to " + Path(to) + " " + P(b) + " over " + (DragSteps + 2) + " frames";
        }

        private static string Key(string arg)
        {
            if (!Enum.TryParse(arg, true, out KeyCode key) || !Enum.IsDefined(typeof(KeyCode), key))
                return "error: unknown key '" + arg + "'";
            InputFeed.KeyDown(key);
            Player.Frame();
            InputFeed.KeyUp(key);
            return "key " + key + " held for one frame";
        }

        private static string ScreenText()
        {
            var lines = new List<string>();
            Dictionary<GameObject, string> numbers = Numbers();
            foreach (GameObject go in Engine.GameObjects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                    if (c is TMP_Text t && t.enabled && !string.IsNullOrEmpty(t.text))
                        lines.Add(Path(go) + numbers.GetValueOrDefault(go) + ": " + t.text.Replace("\r", "").Replace("\n", "\\n"));
            }
            foreach (GameObject go in Engine.GameObjects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy || go.transform is RectTransform) continue;
                var sr = go.GetComponent<SpriteRenderer>();
                if (sr != null && sr.enabled && sr.sprite != null && sr.color.a > 0f)
                    lines.Add(Path(go) + numbers.GetValueOrDefault(go) + " [" + sr.sprite.name + "] at " + P(go.transform.position));
            }
            return lines.Count == 0 ? "(nothing on screen)" : string.Join(Environment.NewLine, lines);
        }

        // ---------------------------------------------------------------- names and points

        // Objects whose path is NAME or ends with "/NAME": active ones first, each group in creation order; NAME#N: the Nth.
        private static List<GameObject> Resolve(string name)
        {
            name = name.Trim().Trim('"');
            Match nth = Regex.Match(name, @"^(.+)#([1-9][0-9]*)$");
            if (nth.Success) return Resolve(nth.Groups[1].Value).Skip(int.Parse(nth.Groups[2].Value, Inv) - 1).Take(1).ToList();
            var all = Engine.GameObjects.Where(go => !go.m_destroyed)
                .Where(go => { string p = Path(go); return p == name || p.EndsWith("/" + name, StringComparison.Ordinal); });
            return all.Where(go => go.activeInHierarchy).Concat(all.Where(go => !go.activeInHierarchy)).ToList();
        }

        // Two names with spaces in them: quoted, or the first split at a space where both halves name objects.
        private static bool SplitTwoNames(string rest, out GameObject from, out GameObject to, out string error)
        {
            from = to = null;
            error = null;
            var candidates = new List<(string, string)>();
            if (rest.StartsWith("\""))
            {
                int close = rest.IndexOf('"', 1);
                if (close > 0) candidates.Add((rest.Substring(1, close - 1), rest.Substring(close + 1).Trim()));
            }
            for (int i = rest.IndexOf(' '); i > 0; i = rest.IndexOf(' ', i + 1))
                candidates.Add((rest.Substring(0, i), rest.Substring(i + 1).Trim()));
            foreach ((string a, string b) in candidates)
            {
                List<GameObject> fa = Resolve(a), fb = Resolve(b);
                if (fa.Count == 0 || fb.Count == 0) continue;
                from = fa[0];
                to = fb[0];
                return true;
            }
            error = "drag needs two object names, got '" + rest + "'";
            return false;
        }

        private static string Path(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.m_parent; t != null; t = t.m_parent) path = t.name + "/" + path;
            return path;
        }

        // "#N" for each active object whose path other active objects share, counted in creation order: NAME#N with that
        // path (or an end of it naming only those) is that object.
        private static Dictionary<GameObject, string> Numbers()
        {
            var numbers = new Dictionary<GameObject, string>();
            foreach (var same in Engine.GameObjects.Where(go => !go.m_destroyed && go.activeInHierarchy).GroupBy(Path).Where(g => g.Count() > 1))
                foreach ((GameObject go, int i) in same.Select((go, i) => (go, i)))
                    numbers[go] = "#" + (i + 1);
            return numbers;
        }

        private static string Count(List<GameObject> found) => found.Count > 1 ? " (first of " + found.Count + " matches)" : "";

        // The centre of the object's own collider if it has one, else its position, on screen.
        private static Vector2 ScreenPointOf(GameObject go, Camera cam)
        {
            Collider2D col = go.GetComponents<Collider2D>().FirstOrDefault(c => c.Live);
            Vector3 world = col != null ? (Vector3)col.Center : go.transform.position;
            return cam.WorldToScreenPoint(world);
        }

        private static string OffScreen(Vector2 p) =>
            p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height ? " (off screen)" : "";

        // ---------------------------------------------------------------- pointer clicks

        // What a Physics2DRaycaster would report under the finger: the topmost collider (highest sortingOrder of
        // its renderer, then nearest the camera), and the first object with a click handler from it upwards.
        private static GameObject ClickTarget(Vector2 screenPoint, Camera cam)
        {
            var buffer = new Collider2D[256];
            int n = Physics2D.OverlapPointNonAlloc(cam.ScreenToWorldPoint(screenPoint), buffer);
            Collider2D top = buffer.Take(n)
                .OrderByDescending(c => c.GetComponent<Renderer>()?.sortingOrder ?? 0)
                .ThenBy(c => c.transform.position.z)
                .FirstOrDefault();
            return top == null ? null : HandlerObject(top.gameObject);
        }

        private static GameObject HandlerObject(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.m_parent)
                if (Handlers(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        // The enabled click handlers of one object; a Button counts (in Unity it is one).
        private static List<Component> Handlers(GameObject go)
        {
            var list = new List<Component>();
            foreach (Component c in go.m_components)
            {
                if (c.m_destroyed || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                if (c is IPointerClickHandler || (c is Button button && button.interactable)) list.Add(c);
            }
            return list;
        }

        private static string SendClick(GameObject go, PointerEventData data)
        {
            var called = new List<string>();
            foreach (Component c in Handlers(go))
            {
                try
                {
                    if (c is IPointerClickHandler h) h.OnPointerClick(data);
                    else ((Button)c).onClick.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                called.Add(c is IPointerClickHandler ? c.GetType().Name + ".OnPointerClick" : "Button.onClick");
            }
            return called.Count == 0 ? "no click handler" : string.Join(", ", called);
        }

        // ---------------------------------------------------------------- helpers

        private static Component FindComponent(string typeName, bool includeInactive)
        {
            foreach (Object o in Engine.FindObjects(typeof(Component), includeInactive))
            {
                Type t = o.GetType();
                if (t.Name == typeName || t.FullName == typeName) return (Component)o;
            }
            return null;
        }

        private static bool TryConvert(string s, Type type, out object value)
        {
            value = null;
            s = s.Trim();
            try
            {
                if (type == typeof(string)) value = s.Length > 1 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;
                else if (type == typeof(int)) value = int.Parse(s, Inv);
                else if (type == typeof(long)) value = long.Parse(s, Inv);
                else if (type == typeof(float)) value = float.Parse(s, NumberStyles.Float, Inv);
                else if (type == typeof(double)) value = double.Parse(s, NumberStyles.Float, Inv);
                else if (type == typeof(bool)) value = s == "1" || (s != "0" && bool.Parse(s));
                else if (type.IsEnum) value = Enum.Parse(type, s, true);
                else return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string F(float v) => v.ToString("0.###", Inv);
        private static string P(Vector2 p) => "(" + p.x.ToString("0.##", Inv) + ", " + p.y.ToString("0.##", Inv) + ")";
    }
}
