/*
 * Collects every Unity log message into a capped list and draws it as a filterable panel along the
 * bottom of the screen. Awake registers the single instance and subscribes to
 * Application.logMessageReceived. OnLogMessage appends entries and pushes the scroll position to
 * the bottom, and Update flips visibility on a key press. OnGUI builds its styles lazily on the
 * first visible frame and then renders the shared entries, filter level and scroll state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Captures Unity's console output and renders it in an in-game overlay.
/// Toggle with ` (backtick) or F9. Uses OnGUI so no canvas setup needed.
/// </summary>
public class OutputConsole : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance removes itself in Awake.
    /// </summary>
    public static OutputConsole instance;

    private struct LogEntry
    {
        public float time;
        public string message;
        public LogType type;
    }

    /// <summary>
    /// Kept oldest first: when a 501st entry arrives, index 0 is dropped, leaving 500.
    /// </summary>
    private readonly List<LogEntry> entries = new List<LogEntry>();
    private bool visible;
    private Vector2 scroll;
    /// <summary>
    /// Matches the index of the filter button clicked in OnGUI.
    /// </summary>
    private int filterLevel; // 0 = all, 1 = warnings+, 2 = errors only
    private const int MAX_ENTRIES = 500;

    // Styles
    private bool stylesInit;
    private GUIStyle panelStyle;
    private GUIStyle headerStyle;
    private GUIStyle entryInfoStyle;
    private GUIStyle entryWarnStyle;
    private GUIStyle entryErrorStyle;
    private GUIStyle btnStyle;

    public bool IsVisible => visible;

    /// <summary>Toggle console visibility.</summary>
    public void Toggle()
    {
        visible = !visible;
    }

    /// <summary>
    /// A duplicate destroys only this component, not its GameObject, and returns before
    /// subscribing, so only the singleton receives log callbacks; its OnDestroy then removes a
    /// handler that was never added, which C# treats as a no-op.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }
        Application.logMessageReceived += OnLogMessage;
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= OnLogMessage;
    }

    /// <summary>
    /// The stack trace is discarded, and time uses real time, so it ignores Time.timeScale. Setting
    /// scroll.y to float.MaxValue relies on the scroll view clamping it, so the next draw lands on
    /// the newest line.
    /// </summary>
    private void OnLogMessage(string message, string stackTrace, LogType type)
    {
        entries.Add(new LogEntry
        {
            time = Time.realtimeSinceStartup,
            message = message,
            type = type
        });

        // Trim old entries
        if (entries.Count > MAX_ENTRIES)
            entries.RemoveAt(0);

        // Auto-scroll to bottom
        scroll.y = float.MaxValue;
    }

    /// <summary>
    /// Toggle gives other scripts the same switch.
    /// </summary>
    private void Update()
    {
        // Toggle with ` (backtick) or F9
        if (Input.GetKeyDown(KeyCode.BackQuote) || Input.GetKeyDown(KeyCode.F9))
            visible = !visible;
    }

    private void OnGUI()
    {
        if (!visible) return;
        // While the login gate is missing or not Ready, nothing draws, though the keys still flip
        // visible.
        if (WeldeVioLoginGate.instance == null || WeldeVioLoginGate.instance.Phase != WeldeVioLoginGate.GatePhase.Ready)
            return;

        InitStyles();

        // Scale GUI to screen resolution so panels aren't tiny at 4K.
        // Scale is height / 1080 (1x at 1080p, 2x at 4K), clamped to 0.5-3.
        float guiScale = Mathf.Clamp(Screen.height / 1080f, 0.5f, 3f);
        // Saved and restored at the end, so later OnGUI code elsewhere is not scaled.
        Matrix4x4 prevMatrix = GUI.matrix;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(guiScale, guiScale, 1f));

        // Work in the scaled coordinate space
        float sw = Screen.width / guiScale;
        // At 3840x2160 the scale is 2, so sw is 1920 and sh is 1080.
        float sh = Screen.height / guiScale;

        // Bottom panel
        float panelH = 220f;
        // 220 scaled units tall, so at 4K it covers 440 pixels of the screen bottom.
        GUILayout.BeginArea(new Rect(0, sh - panelH, sw, panelH), panelStyle);

        // Header bar
        GUILayout.BeginHorizontal();
        GUILayout.Label("Output", headerStyle, GUILayout.Width(60));

        string[] filterLabels = { "All", "Warn+", "Errors" };
        int shownLevel = filterLevel; // a filter clicked now applies from the next event, whose layout pass counts its entries
        for (int i = 0; i < filterLabels.Length; i++)
        {
            // Only the active filter gets the custom button look.
            GUIStyle fs = filterLevel == i ? btnStyle : GUI.skin.button;
            if (GUILayout.Button(filterLabels[i], fs, GUILayout.Width(60), GUILayout.Height(20)))
                filterLevel = i;
        }

        GUILayout.FlexibleSpace();
        GUILayout.Label($"{entries.Count} entries", new GUIStyle(GUI.skin.label)
        {
            fontSize = 11,
            normal = { textColor = new Color(0.5f, 0.5f, 0.6f) }
        });

        // Entries are cleared at once, so the loop below draws nothing in this pass.
        if (GUILayout.Button("Clear", GUILayout.Width(50), GUILayout.Height(20)))
            entries.Clear();
        if (GUILayout.Button("X", GUILayout.Width(24), GUILayout.Height(20)))
            visible = false;

        GUILayout.EndHorizontal();

        // Scroll area
        scroll = GUILayout.BeginScrollView(scroll, GUILayout.ExpandHeight(true));

        for (int i = 0; i < entries.Count; i++)
        {
            LogEntry e = entries[i];

            // Filter
            if (shownLevel == 1 && e.type != LogType.Warning && e.type != LogType.Error && e.type != LogType.Exception)
                continue;
            // Level 1 keeps Warning, Error and Exception; level 2 keeps only Error and Exception;
            // Log and Assert show only at level 0.
            if (shownLevel == 2 && e.type != LogType.Error && e.type != LogType.Exception)
                continue;

            // Assert and Log fall through to the info colour.
            GUIStyle lineStyle = entryInfoStyle;
            if (e.type == LogType.Warning)
                lineStyle = entryWarnStyle;
            else if (e.type == LogType.Error || e.type == LogType.Exception)
                lineStyle = entryErrorStyle;

            // Truncate long messages
            string display = e.message;
            // A 450-character message shows its first 300 characters plus "...", 303 in all.
            if (display.Length > 300) display = display.Substring(0, 300) + "...";

            // One decimal place, so 12.345 seconds shows as [12.3].
            string timestamp = $"[{e.time:F1}]";
            GUILayout.Label($"{timestamp} {display}", lineStyle);
        }

        GUILayout.EndScrollView();
        GUILayout.EndArea();

        GUI.matrix = prevMatrix;
    }

    private void InitStyles()
    {
        // Runs from OnGUI because GUI.skin can only be read there; the flag builds the styles
        // once.
        if (stylesInit) return;
        stylesInit = true;

        Texture2D bgTex = MakeTex(1, 1, new Color(0.08f, 0.08f, 0.12f, 0.95f));
        Texture2D btnTex = MakeTex(1, 1, new Color(0.2f, 0.2f, 0.3f));

        panelStyle = new GUIStyle(GUI.skin.box)
        {
            normal = { background = bgTex },
            padding = new RectOffset(8, 8, 6, 6)
        };

        headerStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 14,
            fontStyle = FontStyle.Bold,
            normal = { textColor = Color.white }
        };

        entryInfoStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 12,
            normal = { textColor = new Color(0.8f, 0.8f, 0.85f) },
            wordWrap = true
        };

        entryWarnStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 12,
            normal = { textColor = new Color(1f, 0.85f, 0.3f) },
            wordWrap = true
        };

        entryErrorStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 12,
            normal = { textColor = new Color(1f, 0.4f, 0.4f) },
            wordWrap = true
        };

        btnStyle = new GUIStyle(GUI.skin.button)
        {
            normal = { background = btnTex },
            fontSize = 11
        };
    }

    /// <summary>
    /// Every pixel gets the same colour; the 1x1 textures are stretched as flat backgrounds.
    /// </summary>
    private static Texture2D MakeTex(int w, int h, Color c)
    {
        Color[] pixels = new Color[w * h];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
        var tex = new Texture2D(w, h);
        tex.SetPixels(pixels);
        tex.Apply();
        return tex;
    }
}
