// The headless screen of the engine stand-in: runs the frame loop, prints what the GUI drew (`show`) and
// takes typed commands (click, type, set, key, mouse, wait, quit). Tests drive the same API in-process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class Headless
    {
        public static TextReader In = Console.In;
        public static TextWriter Out = Console.Out;
        public static string Version = "0.0.0";
        public static string DataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "WeldeVio Workshop");
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;

        internal static readonly Dictionary<int, string> typed = new Dictionary<int, string>();
        internal static readonly Dictionary<int, float> slid = new Dictionary<int, float>();
        internal static int clickTarget;
        internal static bool mousePressedThisFrame;
        private static EventType? pendingEvent;

        /// <summary>What the GUI drew in the last frame.</summary>
        public static IReadOnlyList<GuiElement> Elements => Imgui.last;

        /// <summary>Destroys every object and forgets all frame state: a fresh, empty scene.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Engine.objects.ToArray()) Engine.DestroyNow(go);
            Engine.coroutines.Clear();
            Engine.operations.Clear();
            Engine.pendingDestroy.Clear();
            Imgui.Reset();
            Input.down.Clear();
            Input.held.Clear();
            Input.mouseHeld = false;
            typed.Clear();
            slid.Clear();
            clickTarget = 0;
            pendingEvent = null;
            OpenedUrls.Clear();
            QuitRequested = false;
            Debug.mainThread = Thread.CurrentThread.ManagedThreadId;
            while (Debug.fromOtherThreads.TryDequeue(out _)) { }
        }

        /// <summary>One frame: Start/Update of live behaviours, coroutines, one OnGUI pass, then destroys.</summary>
        public static void Frame()
        {
            Debug.mainThread = Thread.CurrentThread.ManagedThreadId;
            Time.frameCount++;
            Time.time += Time.deltaTime;
            Debug.DeliverQueued();
            List<AsyncOperation> finished = Engine.operations.FindAll(o => o.isDone);

            foreach (MonoBehaviour mb in Engine.LiveBehaviours())
            {
                if (mb.started) continue;
                mb.started = true;
                Engine.Send(mb, "Start");
            }
            foreach (MonoBehaviour mb in Engine.LiveBehaviours()) if (mb.started) Engine.Send(mb, "Update");
            Engine.StepCoroutines();

            // Unity calls OnGUI several times a frame, with a Layout event ahead of each Repaint
            // or input event; here every behaviour gets a single call per frame with one event
            // type, the pending mouse event or else Repaint.
            Event.current = new Event { type = pendingEvent ?? EventType.Repaint };
            Imgui.BeginFrame();
            foreach (MonoBehaviour mb in Engine.LiveBehaviours())
            {
                if (Engine.Find(mb.GetType(), "OnGUI") == null) continue;
                Imgui.BeginPass(mb);
                Engine.Send(mb, "OnGUI");
            }
            Imgui.EndFrame();

            Engine.ProcessDestroys();
            Engine.operations.RemoveAll(finished.Contains);
            Input.down.Clear();
            Input.held.Clear();
            mousePressedThisFrame = false;
            pendingEvent = null;
            typed.Clear();
            slid.Clear();
            clickTarget = 0;
        }

        /// <summary>Runs frames until web requests in flight have ended and minFrames more have passed (at most 10 s).</summary>
        public static void Settle(int minFrames = 30)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            for (int idle = 0; idle < minFrames && !QuitRequested && DateTime.UtcNow < until;)
            {
                Frame();
                if (Engine.operations.Count == 0) idle++;
                else
                {
                    idle = 0;
                    Thread.Sleep(5);
                }
            }
        }

        public static void Wait(float seconds)
        {
            for (int i = 0; i < Mathf.RoundToInt(seconds * 60) && !QuitRequested; i++) Frame();
            Settle(1);
        }

        /// <summary>The control showing exactly this text (else a label showing it, else a control containing it).</summary>
        public static GuiElement Find(string text)
        {
            GuiElement label = null;
            foreach (GuiElement el in Imgui.last)
            {
                if (el.Text != text) continue;
                if (el.Number > 0) return el;
                label = label ?? el;
            }
            if (label != null) return label;
            foreach (GuiElement el in Imgui.last) if (el.Number > 0 && el.Text.Contains(text)) return el;
            return null;
        }

        public static void Click(int number)
        {
            GuiElement el = ((List<GuiElement>)Imgui.last).Find(e => e.Number == number);
            if (el == null) Out.WriteLine("No control #" + number);
            else ClickAt(el.Point, number);
        }

        public static void Click(string text)
        {
            GuiElement el = Find(text);
            if (el == null) Out.WriteLine("Nothing shows '" + text + "'");
            else ClickAt(el.Point, el.Number > 0 ? el.Number : -1); // a label: no button under it is clicked
        }

        private static void ClickAt(Vector2 point, int target)
        {
            Press("down", point);
            Frame();
            Press("up", point);
            clickTarget = target;
            Frame();
            Settle();
        }

        public static void Type(int number, string text)
        {
            typed[number] = text;
            Settle();
        }

        public static void Set(int number, float value)
        {
            slid[number] = value;
            Settle();
        }

        /// <summary>A key down for one frame, e.g. "F8", "Tab", "BackQuote", "ctrl+S".</summary>
        public static void Key(string name)
        {
            string[] parts = name.Split('+');
            foreach (string part in parts)
            {
                string p = part.Trim().ToLowerInvariant();
                if (p == "ctrl") Input.held.Add(KeyCode.LeftControl);
                else if (p == "shift") Input.held.Add(KeyCode.LeftShift);
                else if (p == "alt") Input.held.Add(KeyCode.LeftAlt);
                else if (Enum.TryParse(part.Trim(), true, out KeyCode key)) Input.down.Add(key);
                else Out.WriteLine("Unknown key: " + part);
            }
            Settle();
        }

        /// <summary>Mouse "down", "move" or "up" at GUI coordinates; the button stays held between down and up.</summary>
        public static void Mouse(string action, float x, float y)
        {
            Press(action, new Vector2(x, y));
            Settle();
        }

        /// <summary>The mouse state and GUI event of the next frame.</summary>
        private static void Press(string action, Vector2 point)
        {
            Input.mouse = point;
            if (action == "down")
            {
                Input.mouseHeld = true;
                mousePressedThisFrame = true;
                pendingEvent = EventType.MouseDown;
            }
            else if (action == "up")
            {
                Input.mouseHeld = false;
                pendingEvent = EventType.MouseUp;
            }
            else
            {
                pendingEvent = Input.mouseHeld ? EventType.MouseDrag : EventType.MouseMove;
            }
        }

        public static string Show()
        {
            StringBuilder sb = new StringBuilder();
            List<string> line = new List<string>();
            int lineId = -1;
            foreach (GuiElement el in Imgui.last)
            {
                if (el.Line < 0 || el.Line != lineId)
                {
                    Flush(sb, line);
                    lineId = el.Line;
                }
                line.Add(Format(el, el.Line >= 0));
                if (el.Line < 0) Flush(sb, line);
            }
            Flush(sb, line);
            return sb.ToString();
        }

        /// <summary>Where one element is: its screen rect, for the mouse commands.</summary>
        private static void ShowWhere(GuiElement el)
        {
            if (el == null) Out.WriteLine("Not on screen");
            else Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} at x {1:0} y {2:0}, {3:0} x {4:0}; centre {5:0} {6:0}",
                Format(el, true), el.Rect.x, el.Rect.y, el.Rect.width, el.Rect.height, el.Point.x, el.Point.y));
        }

        private static void Flush(StringBuilder sb, List<string> line)
        {
            if (line.Count > 0) sb.AppendLine(string.Join("  ", line));
            line.Clear();
        }

        private static string Format(GuiElement el, bool oneLine)
        {
            string text = oneLine ? el.Text.Replace("\n", " / ") : el.Text;
            if (el.Bold) text = "*" + text + "*";
            string n = "#" + el.Number + " ";
            string s;
            switch (el.Kind)
            {
                case "button": s = n + "[" + text + "]"; break;
                case "toggle": s = (n + (el.On ? "(x) " : "( ) ") + text).TrimEnd(); break;
                case "password": s = n + "{" + new string('*', el.Text.Length) + "}"; break;
                case "field":
                case "area": s = n + "{" + el.Text + "}"; break;
                case "slider": s = n + "<" + el.Value.ToString("0.00", CultureInfo.InvariantCulture) + ">"; break;
                default: return text;
            }
            return el.Enabled ? s : s + " (disabled)";
        }

        /// <summary>The next typed line, for modal dialogs such as the file browser.</summary>
        public static string ReadLine()
        {
            string line = In.ReadLine();
            if (line != null && In == Console.In && Console.IsInputRedirected) Out.WriteLine("> " + line);
            return line;
        }

        /// <summary>The text loop of the start: one command a line until quit or the end of input.</summary>
        public static void Run()
        {
            Settle(60);
            while (!QuitRequested)
            {
                string line = ReadLine();
                if (line == null) break;
                Execute(line.Trim());
            }
            Application.Quit();
        }

        public static void Execute(string command)
        {
            string[] w = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            string rest = command.Substring(w[0].Length).Trim();
            try
            {
                switch (w[0])
                {
                    case "show":
                        if (rest == "") Out.Write(Show());
                        else ShowWhere(int.TryParse(rest, out int shown) ? ((List<GuiElement>)Imgui.last).Find(e => e.Number == shown) : Find(rest));
                        break;
                    case "click":
                        if (int.TryParse(rest, out int n)) Click(n); else Click(rest);
                        break;
                    case "type": Type(int.Parse(w[1]), w.Length > 2 ? w[2].Replace("\\n", "\n") : ""); break;
                    case "set": Set(int.Parse(w[1]), float.Parse(w[2], CultureInfo.InvariantCulture)); break;
                    case "key": Key(rest); break;
                    case "mouse": Mouse(w[1], Coord(w[2], 0), Coord(w[2], 1)); break;
                    case "wait": Wait(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "quit": Application.Quit(); break;
                    default: Out.WriteLine("Commands: show [N|TEXT], click N|TEXT, type N TEXT, set N VALUE, key NAME, mouse down|move|up X Y, wait SECONDS, quit"); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Out.WriteLine("Could not read '" + command + "': " + e.Message);
            }
        }

        private static float Coord(string xy, int i) => float.Parse(xy.Split(' ', StringSplitOptions.RemoveEmptyEntries)[i], CultureInfo.InvariantCulture);
    }
}
