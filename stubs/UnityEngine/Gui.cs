// Stand-in of Unity's immediate-mode GUI. Nothing is drawn: each pass records what was drawn, with a rect
// from a simple, stable one-pass layout, so rect tests, clicks, typed text and sliders work (see Headless).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, Repaint, Layout, Used }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Event
    {
        /// <summary>
        /// Never null in this stub, and it starts as a Repaint event, unlike Unity, where
        /// Event.current is null outside OnGUI.
        /// </summary>
        public static Event current { get; internal set; } = new Event();
        public EventType type = EventType.Repaint;
        public int button;
        public Vector2 mousePosition => Imgui.LocalMouse();
        public void Use() { type = EventType.Used; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public float fixedWidth, fixedHeight;
        public Font font;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = Copy(other.normal);
            hover = Copy(other.hover);
            active = Copy(other.active);
            padding = Copy(other.padding);
            margin = Copy(other.margin);
            border = Copy(other.border);
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            font = other.font;
        }

        private static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };
        private static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);
        public static GUIStyle none => new GUIStyle();
    }

    public class GUISkin
    {
        internal static readonly GUISkin current = new GUISkin();
        public GUIStyle label = new GUIStyle { padding = new RectOffset(2, 2, 1, 1) };
        public GUIStyle button = new GUIStyle { padding = new RectOffset(6, 6, 3, 3), alignment = TextAnchor.MiddleCenter };
        public GUIStyle box = new GUIStyle { padding = new RectOffset(4, 4, 4, 4) };
        public GUIStyle textField = new GUIStyle { padding = new RectOffset(3, 3, 3, 3) };
        public GUIStyle textArea = new GUIStyle { padding = new RectOffset(3, 3, 3, 3), wordWrap = true };
        public GUIStyle toggle = new GUIStyle { padding = new RectOffset(16, 2, 1, 1) };
    }

    public class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUIUtility
    {
        public static int keyboardControl;
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) => Imgui.ScreenPoint(guiPoint);
    }

    public static class GUI
    {
        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin => GUISkin.current;

        public static void Box(Rect position, string text) => Box(position, text, skin.box);
        public static void Box(Rect position, string text, GUIStyle style) => Imgui.Record("label", text, position, style, false);
        public static void Label(Rect position, string text) => Label(position, text, skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Imgui.Record("label", text, position, style, false);
        public static bool Button(Rect position, string text) => Button(position, text, skin.button);

        public static bool Button(Rect position, string text, GUIStyle style) =>
            Imgui.Clicked(Imgui.Record("button", text, position, style, false), position);

        /// <summary>Nothing is rendered here.</summary>
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) => new GUILayoutOption("w", w);
        public static GUILayoutOption Height(float h) => new GUILayoutOption("h", h);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption("ew", expand ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption("eh", expand ? 1 : 0);

        public static void Label(string text, params GUILayoutOption[] options) => Label(text, GUI.skin.label, options);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) =>
            Imgui.Record("label", text, Imgui.Reserve(Imgui.TextSize(text, style, 16), options, true), style, true);

        public static void Box(Texture image, params GUILayoutOption[] options) =>
            Imgui.Reserve(new Vector2(image != null ? image.width : 0, image != null ? image.height : 0), options, false);

        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, GUI.skin.button, options);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Rect r = Imgui.Reserve(Imgui.TextSize(text, style, 22), options, true);
            return Imgui.Clicked(Imgui.Record("button", text, r, style, true), r);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            Rect r = Imgui.Reserve(Imgui.TextSize(text, GUI.skin.toggle, 18), options, true);
            GuiElement el = Imgui.Record("toggle", text, r, GUI.skin.toggle, true);
            if (el != null) el.On = value;
            return Imgui.Clicked(el, r) ? !value : value;
        }

        public static string TextField(string text, params GUILayoutOption[] options) => TextField(text, GUI.skin.textField, options);
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => Field("field", text, style, 20, options);
        public static string TextArea(string text, params GUILayoutOption[] options) => TextArea(text, GUI.skin.textArea, options);
        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) => Field("area", text, style, 40, options);
        /// <summary>
        /// maskChar is ignored, so the recorded element keeps the password's own text; Unity draws
        /// it masked.
        /// </summary>
        public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) =>
            Field("password", password, GUI.skin.textField, 20, options);

        private static string Field(string kind, string text, GUIStyle style, float minHeight, GUILayoutOption[] options)
        {
            Rect r = Imgui.Reserve(Imgui.TextSize(text, style, minHeight), options, true);
            GuiElement el = Imgui.Record(kind, text, r, style, true);
            // Text changes only through Headless.typed, keyed by the control's number, and never
            // through keyboard events as in Unity. While GUI.enabled is false the passed text
            // comes back unchanged.
            if (el != null && GUI.enabled && Headless.typed.TryGetValue(el.Number, out string typed))
            {
                el.Text = typed;
                return typed;
            }
            return text;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            Rect r = Imgui.Reserve(new Vector2(100, 14), options, true);
            GuiElement el = Imgui.Record("slider", "", r, null, true);
            if (el == null) return value;
            // The value moves only through Headless.slid, clamped to the range, and not through
            // mouse drags as in Unity.
            if (GUI.enabled && Headless.slid.TryGetValue(el.Number, out float v)) value = Mathf.Clamp(v, leftValue, rightValue);
            el.Value = value;
            return value;
        }

        public static void Space(float pixels) => Imgui.Space(pixels);
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where flexible space takes the leftover room of
        /// its group and pushes the following elements away.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) => Imgui.BeginGroup(true, null, options);
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => Imgui.BeginGroup(true, style, options);
        public static void EndHorizontal() => Imgui.EndGroup();
        public static void BeginVertical(params GUILayoutOption[] options) => Imgui.BeginGroup(false, null, options);
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => Imgui.BeginGroup(false, style, options);
        public static void EndVertical() => Imgui.EndGroup();
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => Imgui.BeginScrollView(scrollPosition, options);
        public static void EndScrollView() => Imgui.EndScrollView();
        public static void BeginArea(Rect screenRect) => Imgui.BeginArea(screenRect, null);
        public static void BeginArea(Rect screenRect, GUIStyle style) => Imgui.BeginArea(screenRect, style);
        public static void EndArea() => Imgui.EndArea();
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) =>
            Imgui.Reserve(new Vector2(width, height), options, false);

        /// <summary>
        /// Always the last rect placed by this one-pass layout; Unity returns a placeholder rect
        /// during its Layout event.
        /// </summary>
        public static Rect GetLastRect() => Imgui.lastRect;
    }

    /// <summary>What one control drew in the last frame, as the text screen shows it.</summary>
    public class GuiElement
    {
        public int Number;       // interactive controls are numbered from 1 in draw order; labels have 0
        public string Kind;      // label, button, toggle, field, area, password, slider
        public string Text;
        public bool Enabled, Bold, On;
        public float Value;
        public Rect Rect;        // screen coordinates, top-left origin
        internal Rect? Clip;
        internal int Line;       // elements of one horizontal group share a line; -1 = a line of its own

        public Vector2 Point
        {
            get
            {
                if (Clip == null) return Rect.center;
                Rect c = Clip.Value;
                float x0 = Math.Max(Rect.x, c.x), y0 = Math.Max(Rect.y, c.y);
                return new Vector2((x0 + Math.Min(Rect.xMax, c.xMax)) / 2f, (y0 + Math.Min(Rect.yMax, c.yMax)) / 2f);
            }
        }
    }

    /// <summary>The layout and the record of one frame's GUI passes.</summary>
    internal static class Imgui
    {
        private const float Spacing = 2f;

        private class Group
        {
            public bool horizontal;
            public float x, y, width = float.NaN, height = float.NaN, cursor, extent;
            public RectOffset pad = new RectOffset();
            public int line = -1, count;
            public float viewHeight = float.NaN;
            public (MonoBehaviour, int) scrollKey;
        }

        private struct Clip
        {
            public Vector2 offset;
            public Rect? screen;
        }

        internal static List<GuiElement> current = new List<GuiElement>();
        internal static List<GuiElement> last = new List<GuiElement>();
        internal static Rect lastRect;
        private static readonly Stack<Group> groups = new Stack<Group>();
        private static readonly Stack<Clip> clips = new Stack<Clip>();
        private static readonly Dictionary<(MonoBehaviour, int), float> contentHeights = new Dictionary<(MonoBehaviour, int), float>();
        private static MonoBehaviour owner;
        private static int scrollIndex, lineCounter, number;

        internal static void BeginFrame()
        {
            current = new List<GuiElement>();
            number = 0;
            lineCounter = 0;
        }

        internal static void EndFrame() => last = current;

        internal static void Reset()
        {
            current = new List<GuiElement>();
            last = current;
            contentHeights.Clear();
        }

        internal static void BeginPass(MonoBehaviour mb)
        {
            owner = mb;
            scrollIndex = 0;
            GUI.enabled = true;
            GUI.color = Color.white;
            GUI.matrix = Matrix4x4.identity;
            groups.Clear();
            clips.Clear();
            clips.Push(new Clip());
            groups.Push(new Group { width = Screen.width, height = Screen.height });
        }

        private static Vector2 Offset => clips.Peek().offset;

        internal static Rect ToScreen(Rect local)
        {
            Vector2 o = Offset;
            Vector3 a = GUI.matrix.MultiplyPoint3x4(new Vector3(local.x + o.x, local.y + o.y, 0));
            Vector3 b = GUI.matrix.MultiplyPoint3x4(new Vector3(local.xMax + o.x, local.yMax + o.y, 0));
            return new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
        }

        internal static Vector2 LocalMouse()
        {
            Vector3 p = GUI.matrix.inverse.MultiplyPoint3x4(new Vector3(Input.mouse.x, Input.mouse.y, 0));
            Vector2 o = clips.Count > 0 ? Offset : Vector2.zero;
            return new Vector2(p.x - o.x, p.y - o.y);
        }

        /// <summary>LocalMouse's inverse: a point of the current area, scroll view and matrix on the screen.</summary>
        internal static Vector2 ScreenPoint(Vector2 local)
        {
            Vector2 o = clips.Count > 0 ? Offset : Vector2.zero;
            Vector3 p = GUI.matrix.MultiplyPoint3x4(new Vector3(local.x + o.x, local.y + o.y, 0));
            return new Vector2(p.x, p.y);
        }

        internal static Vector2 TextSize(string text, GUIStyle style, float minHeight)
        {
            text = text ?? "";
            style = style ?? GUI.skin.label;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            // Sizes are estimated from character counts, not from font metrics as in Unity, and
            // wordWrap is ignored. "Hello" in the default label style gives 5 × 7 + 4 = 39 wide
            // and Max(16, 16 + 2) = 18 high.
            float charW = style.fontSize > 0 ? style.fontSize * 0.55f : 7f;
            float lineH = style.fontSize > 0 ? style.fontSize + 4 : 16;
            float w = style.fixedWidth > 0 ? style.fixedWidth : longest * charW + style.padding.horizontal;
            float h = style.fixedHeight > 0 ? style.fixedHeight : Math.Max(minHeight, lines.Length * lineH + style.padding.vertical);
            return new Vector2(w, h);
        }

        private static float Option(GUILayoutOption[] options, string kind)
        {
            if (options != null) foreach (GUILayoutOption o in options) if (o != null && o.kind == kind) return o.value;
            return float.NaN;
        }

        /// <summary>Places the next element of the current group; its rect is in the current clip's space.</summary>
        internal static Rect Reserve(Vector2 natural, GUILayoutOption[] options, bool fillWidth)
        {
            Group g = groups.Peek();
            float ow = Option(options, "w"), oh = Option(options, "h");
            bool expandW = Option(options, "ew") == 1, expandH = Option(options, "eh") == 1;
            Rect r;
            if (g.horizontal)
            {
                float h = !float.IsNaN(oh) ? oh : expandH && !float.IsNaN(g.height) ? g.height - g.pad.vertical : natural.y;
                r = new Rect(g.cursor, g.y + g.pad.top, !float.IsNaN(ow) ? ow : natural.x, h);
            }
            else
            {
                float inner = g.width - g.pad.horizontal;
                float w = !float.IsNaN(ow) ? ow : (fillWidth || expandW) && !float.IsNaN(inner) ? inner : natural.x;
                float h = !float.IsNaN(oh) ? oh : natural.y;
                if (float.IsNaN(oh) && expandH && !float.IsNaN(g.height)) h = Math.Max(h, g.y + g.height - g.pad.bottom - g.cursor);
                r = new Rect(g.x + g.pad.left, g.cursor, w, h);
            }
            Advance(g, r.width, r.height);
            lastRect = r;
            return r;
        }

        private static void Advance(Group g, float w, float h)
        {
            g.cursor += (g.horizontal ? w : h) + Spacing;
            g.extent = Math.Max(g.extent, g.horizontal ? h : w);
            g.count++;
        }

        internal static void Space(float pixels)
        {
            Group g = groups.Peek();
            g.cursor += pixels;
        }

        private static Vector2 NextPosition(Group p) => p.horizontal ? new Vector2(p.cursor, p.y + p.pad.top) : new Vector2(p.x + p.pad.left, p.cursor);

        internal static void BeginGroup(bool horizontal, GUIStyle style, GUILayoutOption[] options)
        {
            Group p = groups.Peek();
            Vector2 at = NextPosition(p);
            float ow = Option(options, "w"), oh = Option(options, "h");
            Group g = new Group
            {
                horizontal = horizontal,
                x = at.x,
                y = at.y,
                width = !float.IsNaN(ow) ? ow : p.horizontal ? float.NaN : p.width - p.pad.horizontal,
                height = oh,
                pad = style != null ? style.padding : new RectOffset(),
                line = horizontal && p.line < 0 ? ++lineCounter : p.line
            };
            g.cursor = horizontal ? g.x + g.pad.left : g.y + g.pad.top;
            groups.Push(g);
        }

        internal static void EndGroup()
        {
            // An End call with no open group returns silently here; Unity reports an error
            // instead.
            if (groups.Count <= 1) return;
            Group g = groups.Pop();
            float used = g.cursor - (g.horizontal ? g.x : g.y) - (g.count > 0 ? Spacing : 0);
            float w = !float.IsNaN(g.width) ? g.width : g.horizontal ? used + g.pad.right : g.extent + g.pad.horizontal;
            float h = !float.IsNaN(g.height) ? g.height : g.horizontal ? g.extent + g.pad.vertical : used + g.pad.bottom;
            Advance(groups.Peek(), w, h);
            lastRect = new Rect(g.x, g.y, w, h);
        }

        internal static Vector2 BeginScrollView(Vector2 scroll, GUILayoutOption[] options)
        {
            Group p = groups.Peek();
            Vector2 at = NextPosition(p);
            float ow = Option(options, "w"), oh = Option(options, "h");
            float width = !float.IsNaN(ow) ? ow : p.horizontal ? float.NaN : p.width - p.pad.horizontal;
            float height = !float.IsNaN(oh) ? oh
                : Option(options, "eh") == 1 && !p.horizontal && !float.IsNaN(p.height) ? p.y + p.height - p.pad.bottom - at.y : float.NaN;
            var key = (owner, scrollIndex++);
            contentHeights.TryGetValue(key, out float content);
            // Horizontal scrolling is dropped, since x is always 0, while Unity keeps the x
            // offset. y is clamped to last frame's recorded content height minus the view height:
            // with content 300 and view 100, a passed y of 250 comes back as 200.
            scroll = new Vector2(0, float.IsNaN(height) ? 0 : Mathf.Clamp(scroll.y, 0, Math.Max(0, content - height)));

            Clip c = clips.Peek();
            Rect? screen = c.screen;
            if (!float.IsNaN(height))
            {
                Rect view = ToScreen(new Rect(at.x, at.y, float.IsNaN(width) ? Screen.width : width, height));
                screen = screen == null ? view : Intersect(screen.Value, view);
            }
            clips.Push(new Clip { offset = new Vector2(c.offset.x + at.x, c.offset.y + at.y - scroll.y), screen = screen });
            groups.Push(new Group { x = 0, y = 0, width = width, viewHeight = height, scrollKey = key, line = p.line });
            return scroll;
        }

        internal static void EndScrollView()
        {
            if (groups.Count <= 1) return;
            Group g = groups.Pop();
            clips.Pop();
            float content = g.cursor - (g.count > 0 ? Spacing : 0);
            contentHeights[g.scrollKey] = content;
            Group p = groups.Peek();
            Vector2 at = NextPosition(p);
            float w = !float.IsNaN(g.width) ? g.width : g.extent;
            float h = float.IsNaN(g.viewHeight) ? content : g.viewHeight;
            Advance(p, w, h);
            lastRect = new Rect(at.x, at.y, w, h);
        }

        internal static void BeginArea(Rect r, GUIStyle style)
        {
            RectOffset pad = style != null ? style.padding : new RectOffset();
            Clip c = clips.Peek();
            clips.Push(new Clip { offset = new Vector2(c.offset.x + r.x, c.offset.y + r.y), screen = c.screen });
            Group g = new Group { x = pad.left, y = pad.top, width = r.width - pad.horizontal, height = r.height - pad.vertical };
            g.cursor = g.y;
            groups.Push(g);
        }

        internal static void EndArea()
        {
            if (groups.Count <= 1) return;
            groups.Pop();
            clips.Pop();
        }

        private static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Math.Max(a.x, b.x), y0 = Math.Max(a.y, b.y);
            float x1 = Math.Min(a.xMax, b.xMax), y1 = Math.Min(a.yMax, b.yMax);
            return new Rect(x0, y0, Math.Max(0, x1 - x0), Math.Max(0, y1 - y0));
        }

        /// <summary>Records a drawn element; null when it is clipped away or an empty label.</summary>
        internal static GuiElement Record(string kind, string text, Rect local, GUIStyle style, bool layout)
        {
            if (kind == "label" && string.IsNullOrEmpty(text)) return null;
            Rect screen = ToScreen(local);
            Rect? clip = clips.Peek().screen;
            if (clip != null)
            {
                Rect seen = Intersect(screen, clip.Value);
                if (seen.width <= 0 || seen.height <= 0) return null;
            }
            GuiElement el = new GuiElement
            {
                Number = kind == "label" ? 0 : ++number,
                Kind = kind,
                Text = text ?? "",
                Enabled = GUI.enabled,
                Bold = style != null && (style.fontStyle == FontStyle.Bold || style.fontStyle == FontStyle.BoldAndItalic),
                Rect = screen,
                Clip = clip,
                Line = layout ? groups.Peek().line : -1
            };
            current.Add(el);
            return el;
        }

        /// <summary>A button reacts to a mouse-up inside its rect while GUI.enabled.</summary>
        internal static bool Clicked(GuiElement el, Rect local)
        {
            Event e = Event.current;
            // Unlike Unity, no earlier MouseDown on the same control is needed: a lone left-button
            // MouseUp inside the rect counts as a click.
            if (el == null || e.type != EventType.MouseUp || e.button != 0 || !GUI.enabled) return false;
            if (Headless.clickTarget != 0 && Headless.clickTarget != el.Number) return false;
            if (!local.Contains(LocalMouse())) return false;
            if (el.Clip != null && !el.Clip.Value.Contains(Input.mouse)) return false;
            e.Use();
            return true;
        }
    }
}
