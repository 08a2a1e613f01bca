/*
 * Shows an IMGUI panel, opened by Tab or Toggle, that lists built-in brick shapes in a two-column
 * grid filtered by a search box, and inserts a clicked shape into the map. Update flips the shared
 * visible flag, and OnGUI draws the panel on each GUI pass while that flag is set. A click found
 * by DrawShapeCell leads to InsertShape and hides the panel. InsertShape places the brick where
 * the camera looks, snapped to the stud grid, sized by GetDefaultScale and clamped by MapBuilder's
 * shape constraints before EditorUI imports it. Key handling and drawing both do nothing until the
 * login gate reports the Ready phase.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using TMPro;

public class InsertPartsPicker : MonoBehaviour
{
    /// <summary>
    /// Single live instance, set in Awake; a later component of this type removes itself instead.
    /// </summary>
    public static InsertPartsPicker instance;
    /// <summary>
    /// Read by OnGUI on every pass; changed by Tab, Toggle, the X button and a successful insert.
    /// </summary>
    private bool visible;
    private Vector2 scroll;
    /// <summary>
    /// Kept between frames so the typed text survives; matched against shape names without regard
    /// to case.
    /// </summary>
    private string searchFilter = "";
    private bool stylesInit;
    private GUIStyle panelStyle, headerStyle, labelStyle, descStyle, cellStyle, cellHoverStyle, searchStyle, btnStyle;

    /// <summary>
    /// Pairs a shape with its grid label and one-line description; only the label is matched by the
    /// search box.
    /// </summary>
    private struct ShapeEntry
    {
        public Brick.ShapeType shape;
        public string name;
        public string desc;

        public ShapeEntry(Brick.ShapeType s, string n, string d)
        {
            shape = s;
            name = n;
            desc = d;
        }
    }

    /// <summary>
    /// Array order is grid order, filled left to right two cells per row; the 13 entries give 7
    /// rows, the last holding one cell.
    /// </summary>
    private static readonly ShapeEntry[] shapes = new ShapeEntry[]
    {
        new ShapeEntry(Brick.ShapeType.cube, "Cube", "Basic rectangular brick"),
        new ShapeEntry(Brick.ShapeType.slope, "Slope", "Angled ramp brick"),
        new ShapeEntry(Brick.ShapeType.wedge, "Wedge", "Tapered wedge shape"),
        new ShapeEntry(Brick.ShapeType.spawnpoint, "Spawnpoint", "Player spawn location"),
        new ShapeEntry(Brick.ShapeType.arch, "Arch", "Archway brick (min Z=3)"),
        new ShapeEntry(Brick.ShapeType.dome, "Dome", "Hemispherical dome (2x1x2)"),
        new ShapeEntry(Brick.ShapeType.bars, "Bars", "Fence/bars segment"),
        new ShapeEntry(Brick.ShapeType.flag, "Flag", "Flag on a pole (1x1x1)"),
        new ShapeEntry(Brick.ShapeType.pole, "Pole", "Vertical pole"),
        new ShapeEntry(Brick.ShapeType.cylinder, "Cylinder", "Round cylinder brick"),
        new ShapeEntry(Brick.ShapeType.round_slope, "Round Slope", "Curved slope surface"),
        new ShapeEntry(Brick.ShapeType.vent, "Vent", "Vent/grating brick"),
        new ShapeEntry(Brick.ShapeType.sphere, "Sphere", "Round sphere shape"),
    };

    public bool IsVisible => visible;

    public void Toggle()
    {
        visible = !visible;
    }

    void Awake()
    {
        // The first component to wake keeps the slot; a later one removes only its own component,
        // not its GameObject.
        if (instance != null)
        {
            Destroy(this);
            return;
        }
        instance = this;
    }

    void Update()
    {
        var kb = Keyboard.current;
        if (kb != null && kb.tabKey.wasPressedThisFrame)
        {
            // Tab is ignored until the login gate exists and is Ready, the same check OnGUI makes
            // before drawing.
            if (WeldeVioLoginGate.instance == null || WeldeVioLoginGate.instance.Phase != WeldeVioLoginGate.GatePhase.Ready)
                return;
            // Skips the toggle while a text field has focus, so pressing Tab inside a TMP input
            // field does not open or close the panel.
            if (IsTypingInField())
                return;
            visible = !visible;
        }
    }

    /// <summary>
    /// True only when the EventSystem's selected object carries a TMP_InputField; no EventSystem or
    /// no selection counts as not typing.
    /// </summary>
    bool IsTypingInField()
    {
        if (EventSystem.current == null) return false;
        var go = EventSystem.current.currentSelectedGameObject;
        if (go == null) return false;
        return go.GetComponent<TMP_InputField>() != null;
    }

    void OnGUI()
    {
        if (!visible) return;
        if (WeldeVioLoginGate.instance == null || WeldeVioLoginGate.instance.Phase != WeldeVioLoginGate.GatePhase.Ready) return;

        // Styles copy from GUI.skin, which is only usable inside OnGUI, so they are built here on
        // the first draw rather than in Awake.
        InitStyles();

        float w = 340;
        // The panel leaves 40 pixels above and below; e.g. a 1080-pixel-high screen gives a
        // 1000-pixel-high panel.
        float h = Screen.height - 80;
        GUILayout.BeginArea(new Rect(20, 40, w, h), panelStyle);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Insert Part", headerStyle);
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("X", GUILayout.Width(24), GUILayout.Height(24)))
            visible = false;
        GUILayout.EndHorizontal();

        GUILayout.Space(6);
        searchFilter = GUILayout.TextField(searchFilter, searchStyle, GUILayout.Height(24));
        GUILayout.Space(8);

        scroll = GUILayout.BeginScrollView(scroll, GUILayout.ExpandHeight(true));

        // Both sides are lowercased so matching ignores case, and an empty filter shows all
        // shapes. E.g. "s" matches Slope, Spawnpoint, Bars, Round Slope and Sphere, drawn as rows
        // of 2, 2 and 1.
        string filter = searchFilter.ToLowerInvariant();
        int cols = 2;
        // col counts only shapes that passed the filter, so rows fill without gaps and col stays 0
        // when nothing matches.
        int col = 0;
        bool hasRow = false;
        for (int i = 0; i < shapes.Length; i++)
        {
            var entry = shapes[i];
            if (!string.IsNullOrEmpty(filter) && !entry.name.ToLowerInvariant().Contains(filter))
                continue;

            // Every second drawn cell closes the previous row and opens a new one; hasRow keeps
            // BeginHorizontal and EndHorizontal paired, including the final open row closed after
            // the loop.
            if (col % cols == 0)
            {
                if (hasRow) GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                hasRow = true;
            }

            // The insert runs inside the GUI pass; clearing visible takes effect from the next
            // pass, so the rest of this pass still draws.
            if (DrawShapeCell(entry))
            {
                InsertShape(entry.shape);
                visible = false;
            }
            col++;
        }
        if (hasRow) GUILayout.EndHorizontal();

        if (col == 0)
            GUILayout.Label("No matching shapes", labelStyle);

        GUILayout.EndScrollView();
        GUILayout.Space(4);
        GUILayout.Label("Click a shape to insert it at the camera target", descStyle);
        GUILayout.EndArea();
    }

    /// <summary>
    /// Draws one grid cell and reports whether a mouse press landed anywhere inside it; swatch,
    /// name and description are not separate buttons.
    /// </summary>
    bool DrawShapeCell(ShapeEntry entry)
    {
        bool clicked = false;
        GUILayout.BeginVertical(cellStyle, GUILayout.Width(145), GUILayout.Height(80));

        Color shapeColor = GetShapeColor(entry.shape);
        // A new 1x1 texture in the shape's colour serves as the swatch. Destroy is deferred to the
        // end of the frame, so the Box still has it for this pass.
        Texture2D tex = MakeTex(1, 1, shapeColor);
        GUILayout.Box(tex, GUILayout.Width(40), GUILayout.Height(40));
        Destroy(tex);

        GUILayout.Label(entry.name, new GUIStyle(GUI.skin.label) {
            fontSize = 12, fontStyle = FontStyle.Bold,
            normal = { textColor = Color.white }
        });
        GUILayout.Label(entry.desc, descStyle);

        GUILayout.EndVertical();

        // GetLastRect after EndVertical gives the whole cell's rect, and testing only on MouseDown
        // avoids the Layout pass, where rects are not yet known. Use consumes the event so no
        // other control reacts to the same press.
        if (Event.current.type == EventType.MouseDown)
        {
            if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
            {
                clicked = true;
                Event.current.Use();
            }
        }
        return clicked;
    }

    /// <summary>
    /// Builds a brick for the chosen shape at the point the camera looks at and imports it; a new
    /// map is started first if none is loaded.
    /// </summary>
    void InsertShape(Brick.ShapeType shape)
    {
        if (!EditorMain.instance.MapIsLoaded)
            EditorMain.instance.NewMap();

        // Camera target position
        Camera cam = MapBuilder.instance.mainCam;
        // Fallback target: 10 units in front of the camera through the screen centre, kept when
        // the ray below hits nothing within 500 units.
        Vector3 target = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 10f));

        // Raycast along the camera view to find a surface
        RaycastHit hit;
        if (Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, 500f))
        {
            target = hit.point;
        }

        // Snap to grid
        float snap = SettingsManager.Settings.StudSnap;
        // Each axis rounds to the nearest multiple of StudSnap; e.g. with snap 0.5, x = 3.7 gives
        // 3.7 / 0.5 = 7.4, rounded to 7, so x becomes 3.5.
        target.x = Mathf.Round(target.x / snap) * snap;
        target.y = Mathf.Round(target.y / snap) * snap;
        target.z = Mathf.Round(target.z / snap) * snap;

        // Keeps the new brick from being placed below y = 0.
        if (target.y < 0f) target.y = 0f;

        Brick brick = new Brick();
        brick.Name = shape.ToString();
        brick.Shape = shape;
        // Inserted bricks always get this gray; the per-shape colours only tint the swatches in
        // the picker.
        brick.BrickColor = new Color(0.64f, 0.64f, 0.64f);
        brick.Transparency = 1f;
        brick.CollisionEnabled = true;
        brick.Scale = GetDefaultScale(shape);
        brick.Position = target;
        brick.Rotation = 0;

        // Apply shape constraints
        if (MapBuilder.instance.ShapeConstraints.TryGetValue(shape, out ShapeSizeConstraint constraint))
        {
            // Component-wise clamp into [min, max]; e.g. a default scale of (4, 3, 4) against a
            // max of (4, 2, 4) ends as (4, 2, 4).
            brick.Scale = Vector3.Min(Vector3.Max(brick.Scale, constraint.min), constraint.max);
        }

        EditorUI.instance.ImportBrick(brick, false);
        Debug.Log($"[InsertPartsPicker] Inserted {shape} at {target}");
    }

    /// <summary>
    /// Shapes without a case here (cube, slope, spawnpoint, bars, cylinder, round slope and vent)
    /// fall back to 2 x 1 x 4; the shape constraints may still clamp the result.
    /// </summary>
    Vector3 GetDefaultScale(Brick.ShapeType shape)
    {
        switch (shape)
        {
            case Brick.ShapeType.dome: return new Vector3(2, 1, 2);
            case Brick.ShapeType.flag: return new Vector3(1, 1, 1);
            case Brick.ShapeType.arch: return new Vector3(4, 3, 4);
            case Brick.ShapeType.wedge: return new Vector3(4, 2, 2);
            case Brick.ShapeType.pole: return new Vector3(1, 4, 1);
            case Brick.ShapeType.sphere: return new Vector3(2, 2, 2);
            default: return new Vector3(2, 1, 4);
        }
    }

    /// <summary>
    /// Swatch colour for the picker only; each listed shape has its own case, and any other value
    /// shows gray.
    /// </summary>
    Color GetShapeColor(Brick.ShapeType s)
    {
        switch (s)
        {
            case Brick.ShapeType.cube: return new Color(0.3f, 0.6f, 0.9f);
            case Brick.ShapeType.slope: return new Color(0.9f, 0.5f, 0.3f);
            case Brick.ShapeType.wedge: return new Color(0.5f, 0.8f, 0.4f);
            case Brick.ShapeType.spawnpoint: return new Color(0.9f, 0.9f, 0.3f);
            case Brick.ShapeType.arch: return new Color(0.7f, 0.3f, 0.7f);
            case Brick.ShapeType.dome: return new Color(0.3f, 0.8f, 0.8f);
            case Brick.ShapeType.bars: return new Color(0.6f, 0.6f, 0.6f);
            case Brick.ShapeType.flag: return new Color(0.9f, 0.3f, 0.3f);
            case Brick.ShapeType.pole: return new Color(0.5f, 0.5f, 0.3f);
            case Brick.ShapeType.cylinder: return new Color(0.4f, 0.5f, 0.8f);
            case Brick.ShapeType.round_slope: return new Color(0.8f, 0.6f, 0.4f);
            case Brick.ShapeType.vent: return new Color(0.4f, 0.7f, 0.5f);
            case Brick.ShapeType.sphere: return new Color(0.8f, 0.4f, 0.8f);
            default: return Color.gray;
        }
    }

    void InitStyles()
    {
        // Guarded so textures and styles are made once per component, not on every GUI pass.
        if (stylesInit) return;
        stylesInit = true;
        var bg = MakeTex(1, 1, new Color(0.10f, 0.10f, 0.16f, 0.96f));
        var cellBg = MakeTex(1, 1, new Color(0.16f, 0.16f, 0.24f, 0.9f));
        panelStyle = new GUIStyle(GUI.skin.box) { normal = { background = bg }, padding = new RectOffset(12, 12, 12, 12) };
        headerStyle = new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, normal = { textColor = Color.white } };
        labelStyle = new GUIStyle(GUI.skin.label) { fontSize = 13, normal = { textColor = new Color(0.75f, 0.75f, 0.85f) } };
        descStyle = new GUIStyle(GUI.skin.label) { fontSize = 10, normal = { textColor = new Color(0.50f, 0.50f, 0.60f) }, wordWrap = true };
        cellStyle = new GUIStyle(GUI.skin.box) { normal = { background = cellBg }, padding = new RectOffset(8, 8, 6, 6), margin = new RectOffset(2, 2, 2, 2) };
        searchStyle = new GUIStyle(GUI.skin.textField) { fontSize = 13 };
        btnStyle = new GUIStyle(GUI.skin.button) { fontSize = 12 };
    }

    /// <summary>
    /// Fills a w x h texture with one colour; at 1 x 1 it serves as a flat background or swatch
    /// that GUI stretches to the control's size.
    /// </summary>
    static Texture2D MakeTex(int w, int h, Color c)
    {
        var pix = new Color[w * h];
        for (int i = 0; i < pix.Length; i++) pix[i] = c;
        var t = new Texture2D(w, h);
        t.SetPixels(pix);
        t.Apply();
        return t;
    }
}
