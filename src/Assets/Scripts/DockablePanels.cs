/*
 * Draws two movable, resizable immediate-mode GUI panels over the editor, an Explorer tree and an
 * Inspector, once the login gate reports Ready and a map is loaded. Each OnGUI pass first sends
 * the current mouse event through HandlePanelInput, which starts, updates or ends panel moves,
 * resizes and tree drag-and-drop, and then draws both panels from the loaded Map, the
 * ScriptManager script list and the EditorUI selection. Inspector edits write straight into the
 * selected Brick, group or map and push the change to the scene. Panel rectangles are read from
 * PlayerPrefs in Awake and written back whenever a move or resize ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class DockablePanels : MonoBehaviour
{
    /// <summary>
    /// Single live instance; Awake keeps the first component and destroys any later one.
    /// </summary>
    public static DockablePanels instance;
    /// <summary>
    /// Recomputed at the start of every OnGUI pass: true while the pointer is inside either panel
    /// rectangle, and it keeps the value from the last drawn pass while the guards in OnGUI return
    /// early.
    /// </summary>
    public static bool IsMouseOverPanel;

    /// <summary>
    /// Default screen-space rectangles, used until LoadPanelPositions finds saved values; the
    /// inspector starts 10 pixels below the hierarchy (60 + 400 = 460, then 470).
    /// </summary>
    private Rect hierarchyRect = new Rect(10, 60, 280, 400);
    private Rect inspectorRect = new Rect(10, 470, 280, 320);

    private Vector2 hierarchyScroll;
    private Vector2 inspectorScroll;

    /// <summary>
    /// At most one of these four flags is set at a time, because HandlePanelInput sets just one per
    /// mouse-down and clears all four on mouse-up.
    /// </summary>
    private bool isDraggingHierarchy;
    private bool isDraggingInspector;
    private bool isResizingHierarchy;
    private bool isResizingInspector;
    /// <summary>
    /// Pointer position minus the panel's top-left corner at mouse-down, so the panel keeps the
    /// same grip point while it is dragged.
    /// </summary>
    private Vector2 dragOffset;
    /// <summary>
    /// Which resize zone was grabbed: 1 is the right edge, 2 the bottom edge, 3 the bottom-right
    /// corner (both directions).
    /// </summary>
    private int resizeEdge;

    /// <summary>
    /// Tree drag-and-drop state for bricks; it is set in DrawBrickNode and consumed by
    /// HandleItemDrop on mouse-up.
    /// </summary>
    private bool isDraggingItem;
    private int dragItemId;
    private Map.ElementType dragItemType;
    private string dragItemName;
    /// <summary>
    /// Stored in screen coordinates so the drop distance can be compared even though the GUI
    /// coordinates come from inside a scroll view.
    /// </summary>
    private Vector2 dragItemStart;
    private int dropTargetId;
    private bool dropAbove;
    /// <summary>
    /// A release closer than 5 pixels to the start point counts as a click, and the drop is
    /// ignored.
    /// </summary>
    private const float ITEM_DRAG_THRESHOLD = 5f;

    /// <summary>
    /// Script drag state, set in DrawBrickNode or DrawScriptNode and consumed by HandleScriptDrop.
    /// </summary>
    private bool isDraggingScript;
    /// <summary>
    /// Index into ScriptManager.Scripts, or -1 when the dragged script belongs to dragScriptBrick
    /// instead.
    /// </summary>
    private int dragScriptIndex;
    private Brick dragScriptBrick;
    private string dragScriptName;
    private Vector2 dragScriptStart;

    /// <summary>
    /// Expanded or collapsed state per tree node, keyed by element ID; the four service root nodes
    /// use the keys -1 to -4.
    /// </summary>
    private Dictionary<int, bool> expandedNodes = new Dictionary<int, bool>();

    /// <summary>
    /// Pixel distance within which a moved panel edge jumps to a screen edge, the toolbar bottom or
    /// the other panel.
    /// </summary>
    private const float SNAP_DIST = 15f;
    private const float MIN_W = 200f;
    private const float MIN_H = 150f;
    /// <summary>
    /// Height of the title strip; clicks inside it move the panel, and the resize zones start below
    /// it.
    /// </summary>
    private const float HEADER_H = 28f;
    private const float RESIZE_HANDLE = 8f;
    private const string PREF_PREFIX = "DockPanel_";

    private bool stylesInit;
    private GUIStyle panelStyle;
    private GUIStyle headerStyle;
    private GUIStyle headerLabelStyle;
    private GUIStyle itemStyle;
    private GUIStyle itemSelectedStyle;
    private GUIStyle itemExpandStyle;
    private GUIStyle labelStyle;
    private GUIStyle fieldStyle;
    private GUIStyle btnStyle;
    private GUIStyle sectionStyle;

    private Texture2D panelBg;
    private Texture2D headerBg;
    private Texture2D itemBg;
    private Texture2D itemSelBg;
    private Texture2D itemHovBg;

    /// <summary>
    /// Registers the singleton, sets the initial tree state (Workspace open, the three script
    /// services closed) and restores saved panel rectangles.
    /// </summary>
    void Awake()
    {
        // A second copy destroys only this component, not its GameObject, and returns before
        // touching any state.
        if (instance == null) instance = this; else { Destroy(this); return; }
        expandedNodes[-1] = true;
        expandedNodes[-2] = false;
        expandedNodes[-3] = false;
        expandedNodes[-4] = false;
        LoadPanelPositions();
    }

    /// <summary>
    /// Runs once per GUI event; input is handled before drawing so that a drag consumed with Use()
    /// is not also treated as a click by the panel buttons drawn after it.
    /// </summary>
    void OnGUI()
    {
        // Nothing is drawn or handled until the login gate is in its Ready phase and a map is
        // loaded.
        if (WeldeVioLoginGate.instance == null || WeldeVioLoginGate.instance.Phase != WeldeVioLoginGate.GatePhase.Ready)
            return;
        if (EditorMain.instance == null || !EditorMain.instance.MapIsLoaded)
            return;

        // Styles need GUI.skin, which can only be read inside OnGUI, so they are built lazily on
        // the first pass that gets this far.
        InitStyles();

        Vector2 mp = Event.current.mousePosition;
        IsMouseOverPanel = hierarchyRect.Contains(mp) || inspectorRect.Contains(mp);

        // Clearing keyboardControl on any click over a panel takes keyboard focus away from
        // whatever text field had it.
        if (Event.current.type == EventType.MouseDown && IsMouseOverPanel)
            GUIUtility.keyboardControl = 0;

        HandlePanelInput();

        DrawHierarchyPanel();
        DrawInspectorPanel();

        // Drawn last so the floating drag label appears above both panels, offset 12 pixels right
        // of the pointer so it does not sit under it.
        if (isDraggingItem)
        {
            GUI.Label(new Rect(Event.current.mousePosition.x + 12, Event.current.mousePosition.y - 8, MIN_W, 20), "↕ " + dragItemName, itemStyle);
        }
        if (isDraggingScript)
        {
            GUI.Label(new Rect(Event.current.mousePosition.x + 12, Event.current.mousePosition.y - 8, MIN_W, 20), "📜 " + dragScriptName, itemStyle);
        }
    }

    /// <summary>
    /// Builds the textures and styles once; the stylesInit flag is set first so the method runs a
    /// single time per component.
    /// </summary>
    void InitStyles()
    {
        if (stylesInit) return;
        stylesInit = true;

        // The 8-pixel border on panelStyle below makes Unity stretch only the middle of this 32x32
        // texture, so the rounded corners keep their shape at any panel size.
        panelBg = MakeRoundedTex(32, 32, new Color(0.1f, 0.1f, 0.15f, 0.95f), 8);
        // Only the top corners are rounded, so the header blends into the panel body beneath it.
        headerBg = MakeRoundedTopTex(32, 28, new Color(0.14f, 0.14f, 0.22f, 0.98f), 8);
        itemBg = MakeTex(1, 1, new Color(0.12f, 0.12f, 0.18f, 0.6f));
        itemSelBg = MakeTex(1, 1, new Color(0.22f, 0.45f, 0.82f, 0.85f));
        itemHovBg = MakeTex(1, 1, new Color(0.18f, 0.18f, 0.28f, 0.7f));

        panelStyle = new GUIStyle(GUI.skin.box)
        {
            normal = { background = panelBg },
            border = new RectOffset(8, 8, 8, 8),
            padding = new RectOffset(0, 0, 0, 0)
        };

        headerStyle = new GUIStyle(GUI.skin.box)
        {
            normal = { background = headerBg },
            border = new RectOffset(8, 8, 8, 0),
            padding = new RectOffset(10, 10, 6, 6)
        };

        headerLabelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 13,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleLeft,
            normal = { textColor = new Color(0.85f, 0.85f, 0.95f) }
        };

        // The hover entry gives tree rows a highlight under the pointer; itemSelectedStyle below
        // uses the same blue background for both states so selected rows do not change on hover.
        itemStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 12,
            alignment = TextAnchor.MiddleLeft,
            padding = new RectOffset(4, 4, 2, 2),
            normal = { textColor = new Color(0.75f, 0.75f, 0.85f) },
            hover = { textColor = Color.white, background = itemHovBg }
        };

        itemSelectedStyle = new GUIStyle(itemStyle)
        {
            normal = { textColor = Color.white, background = itemSelBg },
            hover = { textColor = Color.white, background = itemSelBg }
        };

        itemExpandStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 10,
            alignment = TextAnchor.MiddleCenter,
            fixedWidth = 18,
            fixedHeight = 18,
            normal = { textColor = new Color(0.55f, 0.55f, 0.65f) },
            hover = { textColor = Color.white }
        };

        labelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 12,
            normal = { textColor = new Color(0.7f, 0.7f, 0.8f) }
        };

        fieldStyle = new GUIStyle(GUI.skin.textField)
        {
            fontSize = 12,
            padding = new RectOffset(6, 6, 4, 4)
        };

        btnStyle = new GUIStyle(GUI.skin.button)
        {
            fontSize = 11,
            padding = new RectOffset(8, 8, 4, 4)
        };

        sectionStyle = new GUIStyle(GUI.skin.box)
        {
            normal = { background = MakeTex(1, 1, new Color(0.08f, 0.08f, 0.12f, 0.5f)) },
            padding = new RectOffset(8, 8, 6, 6),
            margin = new RectOffset(4, 4, 4, 4)
        };
    }

    /// <summary>
    /// Turns left-button events into panel moves and resizes, and finishes any tree drag on
    /// release.
    /// </summary>
    void HandlePanelInput()
    {
        Event e = Event.current;

        // The checks run in a fixed order, hierarchy resize, hierarchy header, inspector resize,
        // inspector header, so where the panels overlap the hierarchy takes the click and resize
        // zones win over headers.
        if (e.type == EventType.MouseDown && e.button == 0)
        {
            Vector2 mp = e.mousePosition;

            int edge;
            if (IsInResizeZone(hierarchyRect, mp, out edge))
            {
                isResizingHierarchy = true;
                resizeEdge = edge;
                e.Use();
            }
            else if (IsInHeader(hierarchyRect, mp))
            {
                isDraggingHierarchy = true;
                // Example: with the panel at (10, 60) and a click at (50, 70) the offset is (40,
                // 10), and a later drag to (300, 200) places the panel at (260, 190).
                dragOffset = mp - new Vector2(hierarchyRect.x, hierarchyRect.y);
                e.Use();
            }
            else if (IsInResizeZone(inspectorRect, mp, out edge))
            {
                isResizingInspector = true;
                resizeEdge = edge;
                e.Use();
            }
            else if (IsInHeader(inspectorRect, mp))
            {
                isDraggingInspector = true;
                dragOffset = mp - new Vector2(inspectorRect.x, inspectorRect.y);
                e.Use();
            }
        }

        // Only the first matching flag is acted on, so one drag event changes one panel.
        if (e.type == EventType.MouseDrag && e.button == 0)
        {
            Vector2 mp = e.mousePosition;

            if (isDraggingHierarchy)
            {
                hierarchyRect.x = mp.x - dragOffset.x;
                hierarchyRect.y = mp.y - dragOffset.y;
                // Snapping runs after every drag step against the other panel's current rectangle,
                // and it also clamps the panel onto the screen.
                SnapPanel(ref hierarchyRect, inspectorRect);
                e.Use();
            }
            else if (isDraggingInspector)
            {
                inspectorRect.x = mp.x - dragOffset.x;
                inspectorRect.y = mp.y - dragOffset.y;
                SnapPanel(ref inspectorRect, hierarchyRect);
                e.Use();
            }
            else if (isResizingHierarchy)
            {
                ResizePanel(ref hierarchyRect, mp);
                e.Use();
            }
            else if (isResizingInspector)
            {
                ResizePanel(ref inspectorRect, mp);
                e.Use();
            }
        }

        if (e.type == EventType.MouseUp && e.button == 0)
        {
            // The position is saved only if a move or resize actually took place, not on every
            // click.
            bool wasDragging = isDraggingHierarchy || isDraggingInspector || isResizingHierarchy || isResizingInspector;
            isDraggingHierarchy = isDraggingInspector = false;
            isResizingHierarchy = isResizingInspector = false;

            if (wasDragging) SavePanelPositions();

            // Item and script drops are resolved on mouse-up after the panel flags are cleared;
            // each flag is reset after its drop handler runs, whether or not the drop had any
            // effect.
            if (isDraggingItem)
            {
                HandleItemDrop(e.mousePosition);
                isDraggingItem = false;
            }

            if (isDraggingScript)
            {
                HandleScriptDrop(e.mousePosition);
                isDraggingScript = false;
                dragScriptBrick = null;
            }
        }
    }

    /// <summary>
    /// The header strip is the full panel width and HEADER_H tall, so the "+ Group" button area
    /// also counts as header here.
    /// </summary>
    bool IsInHeader(Rect panel, Vector2 mp)
    {
        Rect header = new Rect(panel.x, panel.y, panel.width, HEADER_H);
        return header.Contains(mp);
    }

    /// <summary>
    /// Returns which resize zone, if any, holds the point. The right strip starts below the header
    /// and stops above the corner square, and the bottom strip stops before the corner, so the
    /// zones do not overlap. The corner is tested first.
    /// </summary>
    bool IsInResizeZone(Rect panel, Vector2 mp, out int edge)
    {
        edge = 0;
        Rect right = new Rect(panel.xMax - RESIZE_HANDLE, panel.y + HEADER_H, RESIZE_HANDLE, panel.height - HEADER_H - RESIZE_HANDLE);
        Rect bottom = new Rect(panel.x, panel.yMax - RESIZE_HANDLE, panel.width - RESIZE_HANDLE, RESIZE_HANDLE);
        Rect corner = new Rect(panel.xMax - RESIZE_HANDLE, panel.yMax - RESIZE_HANDLE, RESIZE_HANDLE, RESIZE_HANDLE);

        if (corner.Contains(mp)) { edge = 3; return true; }
        if (right.Contains(mp)) { edge = 1; return true; }
        if (bottom.Contains(mp)) { edge = 2; return true; }
        return false;
    }

    /// <summary>
    /// Only the far edges move, so x and y stay put; width and height never drop below MIN_W and
    /// MIN_H.
    /// </summary>
    void ResizePanel(ref Rect panel, Vector2 mp)
    {
        // Example: with panel.x = 10 and the pointer at x = 150, the width becomes max(200, 140) =
        // 200.
        if (resizeEdge == 1 || resizeEdge == 3)
            panel.width = Mathf.Max(MIN_W, mp.x - panel.x);
        if (resizeEdge == 2 || resizeEdge == 3)
            panel.height = Mathf.Max(MIN_H, mp.y - panel.y);
    }

    /// <summary>
    /// Pulls the panel onto nearby screen edges, the toolbar bottom, or the other panel's edges,
    /// then keeps it fully on screen. Later rules override earlier ones, and the final clamp wins
    /// over all of them.
    /// </summary>
    void SnapPanel(ref Rect panel, Rect other)
    {
        // Example: x = 12 is within 15 of 0 and snaps to 0; x = 20 stays where it is.
        if (Mathf.Abs(panel.x) < SNAP_DIST) panel.x = 0;
        if (Mathf.Abs(panel.y - WorkshopToolbar.BAR_H) < SNAP_DIST) panel.y = WorkshopToolbar.BAR_H;
        if (Mathf.Abs(panel.xMax - Screen.width) < SNAP_DIST) panel.x = Screen.width - panel.width;
        if (Mathf.Abs(panel.yMax - Screen.height) < SNAP_DIST) panel.y = Screen.height - panel.height;

        // Stacking rules: a panel whose bottom is near the other's top, with left edges aligned
        // within 15 pixels, is placed directly above it with the same x. The next rule does the
        // same for placing it directly below.
        if (Mathf.Abs(panel.yMax - other.y) < SNAP_DIST && Mathf.Abs(panel.x - other.x) < SNAP_DIST)
        { panel.y = other.y - panel.height; panel.x = other.x; }
        if (Mathf.Abs(panel.y - other.yMax) < SNAP_DIST && Mathf.Abs(panel.x - other.x) < SNAP_DIST)
        { panel.y = other.yMax; panel.x = other.x; }
        // Side-by-side rules: with top edges within 15 pixels, the panel is placed flush against
        // the other's left or right side; y is left as is.
        if (Mathf.Abs(panel.xMax - other.x) < SNAP_DIST && Mathf.Abs(panel.y - other.y) < SNAP_DIST)
        { panel.x = other.x - panel.width; }
        if (Mathf.Abs(panel.x - other.xMax) < SNAP_DIST && Mathf.Abs(panel.y - other.y) < SNAP_DIST)
        { panel.x = other.xMax; }

        // Keeps the panel inside the screen and below the toolbar. If a panel is taller or wider
        // than the screen, the clamp range is inverted and Mathf.Clamp returns its minimum.
        panel.x = Mathf.Clamp(panel.x, 0, Screen.width - panel.width);
        panel.y = Mathf.Clamp(panel.y, WorkshopToolbar.BAR_H, Screen.height - panel.height);
    }

    /// <summary>
    /// Draws the Explorer: background, header with a "+ Group" button, and a scrollable tree of the
    /// four service nodes inside a layout area inset 4 pixels from the panel.
    /// </summary>
    void DrawHierarchyPanel()
    {
        GUI.Box(hierarchyRect, "", panelStyle);

        Rect header = new Rect(hierarchyRect.x, hierarchyRect.y, hierarchyRect.width, HEADER_H);
        GUI.Box(header, "", headerStyle);
        GUI.Label(new Rect(header.x + 10, header.y, header.width - 20, header.height), "Explorer", headerLabelStyle);

        if (GUI.Button(new Rect(header.xMax - 70, header.y + 4, 60, 20), "+ Group", btnStyle))
        {
            CreateNewGroup();
        }

        // GUILayout.BeginArea makes the following layout calls relative to this rectangle, so the
        // tree rows below use area coordinates and not screen coordinates.
        GUILayout.BeginArea(new Rect(hierarchyRect.x + 4, hierarchyRect.y + HEADER_H + 4, hierarchyRect.width - 8, hierarchyRect.height - HEADER_H - 8));
        hierarchyScroll = GUILayout.BeginScrollView(hierarchyScroll, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));

        DrawServiceNode(-1, "Workspace", true);
        DrawServiceNode(-2, "ServerScriptService", false);
        DrawServiceNode(-3, "ReplicatedStorage", false);
        DrawServiceNode(-4, "ServerStorage", false);

        GUILayout.EndScrollView();
        GUILayout.EndArea();

        DrawResizeHandle(hierarchyRect);
    }

    /// <summary>
    /// Draws one service root row: expand arrow, name button and "+" button, followed by its
    /// children when expanded. Negative IDs keep these rows apart from map elements in
    /// expandedNodes.
    /// </summary>
    void DrawServiceNode(int id, string name, bool showChildren)
    {
        if (!expandedNodes.ContainsKey(id)) expandedNodes[id] = false;
        // Read before the buttons below, so a toggle made by this row takes effect on the next GUI
        // pass, not in this one.
        bool isExpanded = expandedNodes[id];
        string expandIcon = isExpanded ? "▼" : "▶";

        GUILayout.BeginHorizontal();

        if (GUILayout.Button(expandIcon, itemExpandStyle, GUILayout.Width(18), GUILayout.Height(20)))
            expandedNodes[id] = !expandedNodes[id];

        // Only the Workspace row can show as selected, and clicking it selects hierarchy element
        // -1 through EditorUI.
        bool isWorkspace = (id == -1);
        GUIStyle nodeStyle = isWorkspace && EditorUI.instance != null && EditorUI.instance.WorldIsSelected ? itemSelectedStyle : itemStyle;
        if (GUILayout.Button(name, nodeStyle, GUILayout.Height(20)))
        {
            if (isWorkspace && EditorUI.instance != null)
            {
                if (EditorUI.instance.HierarchyElements.ContainsKey(-1))
                    EditorUI.instance.SelectHierarchyElement(EditorUI.instance.HierarchyElements[-1], true, false, false, true, true);
            }
            else if (id == -2)
            {
                expandedNodes[id] = !expandedNodes[id];
                if (ScriptEditor.instance != null && !ScriptEditor.instance.IsVisible)
                    ScriptEditor.instance.Toggle();
            }
            else
            {
                expandedNodes[id] = !expandedNodes[id];
            }
        }

        // The node is forced open after an add so that the new entry is visible.
        if (GUILayout.Button("+", btnStyle, GUILayout.Width(22), GUILayout.Height(20)))
        {
            OnServiceNodeAdd(id);
            expandedNodes[id] = true;
        }

        GUILayout.EndHorizontal();

        // Every one of the four service IDs passes this test, so in practice the expanded state
        // alone decides whether children are drawn.
        if (isExpanded && (showChildren || id == -2 || id == -3 || id == -4))
        {
            DrawHierarchyChildren(id);
        }
    }

    /// <summary>
    /// The Workspace "+" creates a brick; each script service adds a script with its own type tag
    /// and then opens that script's editor tab.
    /// </summary>
    void OnServiceNodeAdd(int serviceId)
    {
        switch (serviceId)
        {
            case -1:
                if (EditorUI.instance != null) EditorUI.instance.NewBrick();
                break;
            case -2:
                if (ScriptManager.instance != null)
                {
                    ScriptManager.instance.AddScript(null, "server");
                    if (ScriptEditor.instance != null)
                    {
                        if (!ScriptEditor.instance.IsVisible) ScriptEditor.instance.Toggle();
                        // The tab index assumes AddScript appended the new script to the end of
                        // the Scripts list.
                        ScriptEditor.instance.SetActiveTab(ScriptManager.instance.Scripts.Count - 1);
                    }
                }
                break;
            case -3:
                if (ScriptManager.instance != null)
                {
                    ScriptManager.instance.AddScript(null, "replicated");
                    if (ScriptEditor.instance != null)
                    {
                        if (!ScriptEditor.instance.IsVisible) ScriptEditor.instance.Toggle();
                        ScriptEditor.instance.SetActiveTab(ScriptManager.instance.Scripts.Count - 1);
                    }
                }
                break;
            case -4:
                if (ScriptManager.instance != null)
                {
                    ScriptManager.instance.AddScript(null, "server_storage");
                    if (ScriptEditor.instance != null)
                    {
                        if (!ScriptEditor.instance.IsVisible) ScriptEditor.instance.Toggle();
                        ScriptEditor.instance.SetActiveTab(ScriptManager.instance.Scripts.Count - 1);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Fills a service node: Workspace lists top-level groups and then top-level bricks, and nested
    /// elements are reached through DrawGroupNode. The script services filter ScriptManager.Scripts
    /// by script_type and pass the list index on, so that clicks and drags refer to the right
    /// script.
    /// </summary>
    void DrawHierarchyChildren(int parentId)
    {
        if (EditorMain.instance == null || !EditorMain.instance.MapIsLoaded) return;
        Map map = EditorMain.instance.LoadedMap;

        if (parentId == -1)
        {
            foreach (BrickGroup group in map.Groups)
            {
                if (group.Parent == null)
                    DrawGroupNode(group, 1);
            }
            foreach (Brick brick in map.Bricks)
            {
                if (brick.Parent == null)
                    DrawBrickNode(brick, 1);
            }
        }
        else if (parentId == -2)
        {
            if (ScriptManager.instance != null)
            {
                for (int i = 0; i < ScriptManager.instance.Scripts.Count; i++)
                {
                    var script = ScriptManager.instance.Scripts[i];
                    // Scripts with a null or empty type are listed under ServerScriptService
                    // together with "server" scripts.
                    if (script.script_type == "server" || string.IsNullOrEmpty(script.script_type))
                        DrawScriptNode(script, i, 1);
                }
            }
        }
        else if (parentId == -3)
        {
            if (ScriptManager.instance != null)
            {
                for (int i = 0; i < ScriptManager.instance.Scripts.Count; i++)
                {
                    var script = ScriptManager.instance.Scripts[i];
                    if (script.script_type == "replicated")
                        DrawScriptNode(script, i, 1);
                }
            }
        }
        else if (parentId == -4)
        {
            if (ScriptManager.instance != null)
            {
                for (int i = 0; i < ScriptManager.instance.Scripts.Count; i++)
                {
                    var script = ScriptManager.instance.Scripts[i];
                    if (script.script_type == "server_storage")
                        DrawScriptNode(script, i, 1);
                }
            }
        }
    }

    /// <summary>
    /// Draws a group row and, when expanded, its children in the order of group.Children. Each
    /// level adds 16 pixels of indent, and nested groups recurse through this method.
    /// </summary>
    void DrawGroupNode(BrickGroup group, int indent)
    {
        if (!expandedNodes.ContainsKey(group.ID)) expandedNodes[group.ID] = false;
        bool isExpanded = expandedNodes[group.ID];
        // A group with no children shows blank text and an 18-pixel gap in place of the arrow, so
        // names stay lined up.
        string expandIcon = group.Children.Count > 0 ? (isExpanded ? "▼" : "▶") : "  ";

        GUILayout.BeginHorizontal();
        GUILayout.Space(indent * 16);

        if (group.Children.Count > 0)
        {
            if (GUILayout.Button(expandIcon, itemExpandStyle, GUILayout.Width(18), GUILayout.Height(20)))
                expandedNodes[group.ID] = !expandedNodes[group.ID];
        }
        else
        {
            GUILayout.Space(18);
        }

        GUIStyle style = IsElementSelected(group.ID, Map.ElementType.Group) ? itemSelectedStyle : itemStyle;
        if (GUILayout.Button("📁 " + group.Name, style, GUILayout.Height(20)))
        {
            if (EditorUI.instance != null && EditorUI.instance.HierarchyElements.ContainsKey(group.ID))
                EditorUI.instance.SelectHierarchyElement(EditorUI.instance.HierarchyElements[group.ID], true, false, false, true, true);
        }

        GUILayout.EndHorizontal();

        if (isExpanded && group.Children.Count > 0)
        {
            Map map = EditorMain.instance.LoadedMap;
            foreach (int childId in group.Children)
            {
                // Child IDs that are missing from MapElements, or that map to anything other than
                // a Brick or BrickGroup, are skipped.
                if (map.MapElements.TryGetValue(childId, out object child))
                {
                    if (child is Brick b)
                        DrawBrickNode(b, indent + 1);
                    else if (child is BrickGroup g)
                        DrawGroupNode(g, indent + 1);
                }
            }
        }
    }

    /// <summary>
    /// Draws a brick row with a shape icon, a lightning mark when it has script code, and an
    /// expandable "Script" sub-row. Dragging the row starts an item drag, and dragging the sub-row
    /// starts a script drag.
    /// </summary>
    void DrawBrickNode(Brick brick, int indent)
    {
        // A brick counts as scripted when ScriptCode is neither null nor empty; only then does it
        // get an arrow and a sub-row.
        bool hasScript = !string.IsNullOrEmpty(brick.ScriptCode);

        if (!expandedNodes.ContainsKey(brick.ID)) expandedNodes[brick.ID] = false;
        GUILayout.BeginHorizontal();
        GUILayout.Space(indent * 16);

        if (hasScript)
        {
            if (GUILayout.Button(expandedNodes[brick.ID] ? "▼" : "▶", itemExpandStyle, GUILayout.Width(18), GUILayout.Height(20)))
                expandedNodes[brick.ID] = !expandedNodes[brick.ID];
        }
        else
        {
            GUILayout.Space(18);
        }

        GUIStyle style = IsElementSelected(brick.ID, Map.ElementType.Brick) ? itemSelectedStyle : itemStyle;
        string icon = GetBrickIcon(brick.Shape);
        string scriptIndicator = hasScript ? "⚡" : "";
        if (GUILayout.Button(icon + scriptIndicator + " " + brick.Name, style, GUILayout.Height(20)))
        {
            if (EditorUI.instance != null && EditorUI.instance.HierarchyElements.ContainsKey(brick.ID))
                EditorUI.instance.SelectHierarchyElement(EditorUI.instance.HierarchyElements[brick.ID], true, false, false, true, true);
        }

        // The row rectangle comes from GetLastRect, so a drag has to start on the name button.
        // Once started, the first brick stays the dragged item until mouse-up.
        if (Event.current.type == EventType.MouseDrag)
        {
            if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
            {
                if (!isDraggingItem)
                {
                    isDraggingItem = true;
                    dragItemId = brick.ID;
                    dragItemType = Map.ElementType.Brick;
                    dragItemName = brick.Name;
                    // Converted to screen space because GUI coordinates here are relative to the
                    // layout area and scroll view.
                    dragItemStart = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
                }
            }
        }

        GUILayout.EndHorizontal();

        if (hasScript && expandedNodes[brick.ID])
        {
            GUILayout.BeginHorizontal();
            // The indent is one level deeper plus the 18-pixel arrow width, so "Script" lines up
            // under the brick's name.
            GUILayout.Space((indent + 1) * 16 + 18);
            if (GUILayout.Button("📜 Script", itemStyle, GUILayout.Height(18)))
            {
                if (ScriptEditor.instance != null)
                    ScriptEditor.instance.OpenBrickScript(brick);
            }
            if (Event.current.type == EventType.MouseDrag && GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
            {
                // A script drag cannot start while a brick drag is under way, so one mouse gesture
                // carries at most one payload.
                if (!isDraggingScript && !isDraggingItem)
                {
                    isDraggingScript = true;
                    // -1 tells HandleScriptDrop to take the code from dragScriptBrick and not from
                    // ScriptManager.
                    dragScriptIndex = -1;
                    dragScriptBrick = brick;
                    dragScriptName = "Script (" + brick.Name + ")";
                    dragScriptStart = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
                }
            }
            GUILayout.EndHorizontal();
        }
    }

    /// <summary>
    /// Draws one script row; clicking opens the editor on that script's tab, and dragging starts a
    /// script drag carrying its list index.
    /// </summary>
    void DrawScriptNode(ScriptManager.ScriptFile script, int index, int indent)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Space(indent * 16 + 18);

        string lockIcon = script.script_type == "local" ? "[L] " : "";
        if (GUILayout.Button("📜 " + lockIcon + script.filename, itemStyle, GUILayout.Height(20)))
        {
            if (ScriptEditor.instance != null)
            {
                if (!ScriptEditor.instance.IsVisible) ScriptEditor.instance.Toggle();
                ScriptEditor.instance.SetActiveTab(index);
            }
        }

        if (Event.current.type == EventType.MouseDrag)
        {
            if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
            {
                if (!isDraggingScript && !isDraggingItem)
                {
                    isDraggingScript = true;
                    dragScriptIndex = index;
                    dragScriptBrick = null;
                    dragScriptName = script.filename;
                    dragScriptStart = GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
                }
            }
        }

        GUILayout.EndHorizontal();
    }

    string GetBrickIcon(Brick.ShapeType shape)
    {
        switch (shape)
        {
            case Brick.ShapeType.cube: return "🧱";
            case Brick.ShapeType.slope: return "📐";
            case Brick.ShapeType.wedge: return "🔺";
            case Brick.ShapeType.spawnpoint: return "🎯";
            case Brick.ShapeType.cylinder: return "⬤";
            case Brick.ShapeType.dome: return "🔵";
            case Brick.ShapeType.pole: return "│";
            case Brick.ShapeType.flag: return "🚩";
            default: return "▪";
        }
    }

    /// <summary>
    /// Linear search of the current selection for an entry of the given type whose attached Brick
    /// or BrickGroup has this ID; this runs for every tree row on every pass.
    /// </summary>
    bool IsElementSelected(int id, Map.ElementType type)
    {
        if (EditorUI.instance == null) return false;
        foreach (var selected in EditorUI.instance.SelectedElements)
        {
            if (selected.Type == type)
            {
                if (type == Map.ElementType.Brick)
                {
                    Brick b = selected.AssociatedObject as Brick;
                    if (b != null && b.ID == id) return true;
                }
                if (type == Map.ElementType.Group)
                {
                    BrickGroup g = selected.AssociatedObject as BrickGroup;
                    if (g != null && g.ID == id) return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Draws the Inspector: an empty message, the world properties, or an editor for bricks or
    /// groups, depending on the selection.
    /// </summary>
    void DrawInspectorPanel()
    {
        GUI.Box(inspectorRect, "", panelStyle);

        Rect header = new Rect(inspectorRect.x, inspectorRect.y, inspectorRect.width, HEADER_H);
        GUI.Box(header, "", headerStyle);
        GUI.Label(new Rect(header.x + 10, header.y, header.width - 20, header.height), "Inspector", headerLabelStyle);

        GUILayout.BeginArea(new Rect(inspectorRect.x + 4, inspectorRect.y + HEADER_H + 4, inspectorRect.width - 8, inspectorRect.height - HEADER_H - 8));
        inspectorScroll = GUILayout.BeginScrollView(inspectorScroll, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));

        if (EditorUI.instance == null || EditorUI.instance.SelectedElements.Count == 0)
        {
            GUILayout.Label("No selection", labelStyle);
        }
        else if (EditorUI.instance.WorldIsSelected)
        {
            DrawWorldInspector();
        }
        else
        {
            // A mixed selection gets only a message. A selection of another uniform type falls
            // through every branch and leaves the panel empty.
            bool multiType = false;
            Map.ElementType firstType = EditorUI.instance.SelectedElements[0].Type;
            foreach (var e in EditorUI.instance.SelectedElements)
            {
                if (e.Type != firstType) { multiType = true; break; }
            }

            if (multiType)
            {
                GUILayout.Label("Multiple element types selected", labelStyle);
            }
            else if (firstType == Map.ElementType.Brick)
            {
                DrawBrickInspector();
            }
            else if (firstType == Map.ElementType.Group)
            {
                DrawGroupInspector();
            }
        }

        GUILayout.EndScrollView();
        GUILayout.EndArea();

        DrawResizeHandle(inspectorRect);
    }

    /// <summary>
    /// World colours open EditorUI's colour picker with modes 2, 3 and 4; size and sun intensity
    /// are edited as integers in text fields.
    /// </summary>
    void DrawWorldInspector()
    {
        Map map = EditorMain.instance.LoadedMap;
        GUILayout.Label("World Properties", new GUIStyle(labelStyle) { fontStyle = FontStyle.Bold });
        GUILayout.Space(4);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Ambient", labelStyle, GUILayout.Width(80));
        DrawColorField(map.AmbientColor, () => { if (EditorUI.instance != null) EditorUI.instance.ShowColorPicker(2); });
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Baseplate", labelStyle, GUILayout.Width(80));
        DrawColorField(map.BaseplateColor, () => { if (EditorUI.instance != null) EditorUI.instance.ShowColorPicker(3); });
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Sky", labelStyle, GUILayout.Width(80));
        DrawColorField(map.SkyColor, () => { if (EditorUI.instance != null) EditorUI.instance.ShowColorPicker(4); });
        GUILayout.EndHorizontal();

        GUILayout.Space(8);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Size", labelStyle, GUILayout.Width(80));
        string sizeStr = GUILayout.TextField(map.BaseplateSize.ToString(), fieldStyle, GUILayout.Width(60));
        int sizeVal;
        // Text that does not parse, such as an empty field, leaves the value as it is, and the
        // field shows the stored number again on the next pass. Only a real change triggers
        // UpdateEnvironment.
        if (int.TryParse(sizeStr, out sizeVal))
        {
            if (sizeVal != map.BaseplateSize)
            {
                map.BaseplateSize = sizeVal;
                MapBuilder.instance?.UpdateEnvironment(map);
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Sun", labelStyle, GUILayout.Width(80));
        string sunStr = GUILayout.TextField(map.SunIntensity.ToString(), fieldStyle, GUILayout.Width(60));
        int sunVal;
        if (int.TryParse(sunStr, out sunVal))
        {
            if (sunVal != map.SunIntensity)
            {
                map.SunIntensity = sunVal;
                MapBuilder.instance?.UpdateEnvironment(map);
            }
        }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Edits only the first selected brick; the heading shows the selection count, but none of
    /// these fields change the other selected bricks.
    /// </summary>
    void DrawBrickInspector()
    {
        if (EditorUI.instance.SelectedElements.Count == 0) return;
        Brick brick = EditorUI.instance.SelectedElements[0].AssociatedObject as Brick;
        if (brick == null) return;
        int selCount = EditorUI.instance.SelectedElements.Count;

        GUILayout.Label(selCount > 1 ? "Brick (" + selCount + " selected)" : "Brick", new GUIStyle(labelStyle) { fontStyle = FontStyle.Bold });
        GUILayout.Space(4);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Name", labelStyle, GUILayout.Width(70));
        string newName = GUILayout.TextField(brick.Name, fieldStyle);
        // Every keystroke renames the brick and refreshes its hierarchy element at once.
        if (newName != brick.Name)
        {
            brick.Name = newName;
            if (EditorUI.instance.HierarchyElements.ContainsKey(brick.ID))
                EditorUI.instance.UpdateHierarchyElement(EditorUI.instance.HierarchyElements[brick.ID]);
        }
        GUILayout.EndHorizontal();

        GUILayout.Label("Position", labelStyle);
        Vector3 newPos = DrawVector3Field(brick.Position);
        if (newPos != brick.Position)
        {
            brick.Position = newPos;
            // Position is written to the data and straight to the GameObject transform; scale
            // instead goes through UpdateShape.
            brick.gameObject.transform.position = newPos;
        }

        GUILayout.Label("Scale", labelStyle);
        Vector3 newScale = DrawVector3Field(brick.Scale);
        if (newScale != brick.Scale)
        {
            brick.Scale = newScale;
            brick.UpdateShape();
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label("Rotation", labelStyle, GUILayout.Width(70));
        string rotStr = GUILayout.TextField(brick.Rotation.ToString(), fieldStyle, GUILayout.Width(50));
        int rotVal;
        if (int.TryParse(rotStr, out rotVal))
        {
            // Normalises any integer into 0–359: -90 becomes ((-90 % 360) + 360) % 360 = 270, and
            // 725 becomes 5.
            rotVal = ((rotVal % 360) + 360) % 360;
            if (rotVal != brick.Rotation)
            {
                brick.Rotation = rotVal;
                // Only the Y axis is rotated.
                brick.gameObject.transform.rotation = Quaternion.Euler(0, rotVal, 0);
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Color", labelStyle, GUILayout.Width(70));
        // The picker is seeded with the brick's current colour before being opened in mode 1.
        DrawColorField(brick.BrickColor, () => { if (EditorUI.instance != null) { EditorUI.instance.colorPicker.SetColor(brick.BrickColor, false); EditorUI.instance.ShowColorPicker(1); } });
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Alpha", labelStyle, GUILayout.Width(70));
        // Transparency is shown as 0–255: 0.5 becomes 128, and a typed 300 is clamped to 255 and
        // stored as 1.0.
        int alphaVal = Mathf.RoundToInt(brick.Transparency * 255);
        string alphaStr = GUILayout.TextField(alphaVal.ToString(), fieldStyle, GUILayout.Width(50));
        int alphaParsed;
        if (int.TryParse(alphaStr, out alphaParsed))
        {
            alphaParsed = Mathf.Clamp(alphaParsed, 0, 255);
            if (alphaParsed != alphaVal)
            {
                brick.Transparency = alphaParsed / 255f;
                MapBuilder.instance?.UpdateBrickColor(brick, null);
            }
        }
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Collision", labelStyle, GUILayout.Width(70));
        bool newCollision = GUILayout.Toggle(brick.CollisionEnabled, "");
        if (newCollision != brick.CollisionEnabled)
        {
            brick.CollisionEnabled = newCollision;
            MapBuilder.instance?.UpdateBrick(brick);
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(8);
        string scriptBtnLabel = !string.IsNullOrEmpty(brick.ScriptCode) ? "⚡ Edit Script" : "+ Add Script";
        // The same button adds or edits a script; the label only reflects whether ScriptCode is
        // empty.
        if (GUILayout.Button(scriptBtnLabel, btnStyle, GUILayout.Height(24)))
        {
            if (ScriptEditor.instance != null)
                ScriptEditor.instance.OpenBrickScript(brick);
        }
    }

    /// <summary>
    /// Group editing covers only the name; the child count is shown for information.
    /// </summary>
    void DrawGroupInspector()
    {
        if (EditorUI.instance.SelectedElements.Count == 0) return;
        BrickGroup group = EditorUI.instance.SelectedElements[0].AssociatedObject as BrickGroup;
        if (group == null) return;

        GUILayout.Label("Group", new GUIStyle(labelStyle) { fontStyle = FontStyle.Bold });
        GUILayout.Space(4);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Name", labelStyle, GUILayout.Width(70));
        string newName = GUILayout.TextField(group.Name, fieldStyle);
        if (newName != group.Name)
        {
            group.Name = newName;
            if (EditorUI.instance.HierarchyElements.ContainsKey(group.ID))
                EditorUI.instance.UpdateHierarchyElement(EditorUI.instance.HierarchyElements[group.ID]);
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(4);
        GUILayout.Label("Children: " + group.Children.Count, labelStyle);
    }

    /// <summary>
    /// Three inline float fields shown with two decimals. If a field's text still equals the
    /// formatted original, the exact original is returned, so a stored 1.234 is not cut to 1.23
    /// just by drawing it. A field that does not parse also keeps its original value.
    /// </summary>
    Vector3 DrawVector3Field(Vector3 value)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Space(8);
        GUILayout.Label("X", labelStyle, GUILayout.Width(12));
        string xStr = GUILayout.TextField(value.x.ToString("F2"), fieldStyle, GUILayout.Width(50));
        GUILayout.Label("Y", labelStyle, GUILayout.Width(12));
        string yStr = GUILayout.TextField(value.y.ToString("F2"), fieldStyle, GUILayout.Width(50));
        GUILayout.Label("Z", labelStyle, GUILayout.Width(12));
        string zStr = GUILayout.TextField(value.z.ToString("F2"), fieldStyle, GUILayout.Width(50));
        GUILayout.EndHorizontal();

        float xVal; if (xStr == value.x.ToString("F2") || !float.TryParse(xStr, out xVal)) xVal = value.x;
        float yVal; if (yStr == value.y.ToString("F2") || !float.TryParse(yStr, out yVal)) yVal = value.y;
        float zVal; if (zStr == value.z.ToString("F2") || !float.TryParse(zStr, out zVal)) zVal = value.z;
        return new Vector3(xVal, yVal, zVal);
    }

    /// <summary>
    /// Reserves a 40x20 layout slot, paints the colour swatch, and lays an invisible button over it
    /// that runs onClick when pressed.
    /// </summary>
    void DrawColorField(Color color, System.Action onClick)
    {
        Rect r = GUILayoutUtility.GetRect(40, 20, GUILayout.Width(40), GUILayout.Height(20));
        DrawColorBox(r, color);
        if (GUI.Button(r, "", GUIStyle.none) && onClick != null) onClick();
    }

    /// <summary>
    /// Makes a 1x1 texture of the colour, stretches it over the rectangle, draws a 1-pixel white
    /// outline, and destroys the texture; this happens on every call.
    /// </summary>
    void DrawColorBox(Rect r, Color c)
    {
        Texture2D tex = MakeTex(1, 1, c);
        GUI.DrawTexture(r, tex);
        GUI.DrawTexture(new Rect(r.x, r.y, r.width, 1), Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(r.x, r.yMax - 1, r.width, 1), Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(r.x, r.y, 1, r.height), Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(r.xMax - 1, r.y, 1, r.height), Texture2D.whiteTexture);
        Destroy(tex);
    }

    void DrawResizeHandle(Rect panel)
    {
        // A 10x10 glyph inset 2 pixels from the bottom-right corner, inside the 8-pixel corner
        // resize zone only in part; it is drawn only and takes no input.
        Rect handle = new Rect(panel.xMax - 12, panel.yMax - 12, 10, 10);
        Color c = GUI.color;
        // The tint is saved and restored so the grey colour affects only this glyph.
        GUI.color = new Color(0.4f, 0.4f, 0.5f, 0.6f);
        GUI.Label(handle, "⋱");
        GUI.color = c;
    }

    /// <summary>
    /// Gives the dragged script to the single selected brick. A brick script is moved, so the
    /// source brick's code is cleared unless it is the same brick. A ScriptManager script is copied
    /// by its code text. The drop position is used only for the click threshold; the target is the
    /// current selection, not what lies under the pointer.
    /// </summary>
    void HandleScriptDrop(Vector2 dropPos)
    {
        if (EditorMain.instance == null || !EditorMain.instance.MapIsLoaded) return;
        if (Vector2.Distance(GUIUtility.GUIToScreenPoint(dropPos), dragScriptStart) < ITEM_DRAG_THRESHOLD) return; // a click, not a drag

        if (EditorUI.instance != null && EditorUI.instance.SelectedElements.Count == 1 &&
            EditorUI.instance.SelectedElements[0].Type == Map.ElementType.Brick)
        {
            Brick brick = EditorUI.instance.SelectedElements[0].AssociatedObject as Brick;
            if (brick != null)
            {
                if (dragScriptBrick != null)
                {
                    brick.ScriptCode = dragScriptBrick.ScriptCode;
                    if (dragScriptBrick != brick) dragScriptBrick.ScriptCode = "";
                }
                else if (dragScriptIndex >= 0 && ScriptManager.instance != null && dragScriptIndex < ScriptManager.instance.Scripts.Count)
                {
                    var script = ScriptManager.instance.Scripts[dragScriptIndex];
                    brick.ScriptCode = script.code;
                }

                if (ScriptEditor.instance != null)
                    ScriptEditor.instance.OpenBrickScript(brick);
            }
        }
    }

    /// <summary>
    /// Re-parents the dragged brick. It is first removed from the first group whose Children
    /// contain it, then added to the single selected group if there is one. With no group selected,
    /// the drop leaves the brick at the top level. As with scripts, the target is the selection,
    /// not the pointer position.
    /// </summary>
    void HandleItemDrop(Vector2 dropPos)
    {
        if (EditorMain.instance == null || !EditorMain.instance.MapIsLoaded) return;
        if (Vector2.Distance(GUIUtility.GUIToScreenPoint(dropPos), dragItemStart) < ITEM_DRAG_THRESHOLD) return; // a click, not a drag
        Map map = EditorMain.instance.LoadedMap;

        if (dragItemType == Map.ElementType.Brick)
        {
            Brick brick = null;
            // The brick is looked up again by ID, so a brick deleted during the drag ends the drop
            // quietly.
            foreach (var b in map.Bricks) { if (b.ID == dragItemId) { brick = b; break; } }
            if (brick == null) return;

            if (brick.Parent != null)
            {
                foreach (var g in map.Groups)
                {
                    if (g.Children.Contains(brick.ID)) { g.Children.Remove(brick.ID); break; }
                }
                brick.Parent = null;
            }

            if (EditorUI.instance != null && EditorUI.instance.SelectedElements.Count == 1 &&
                EditorUI.instance.SelectedElements[0].Type == Map.ElementType.Group)
            {
                BrickGroup group = EditorUI.instance.SelectedElements[0].AssociatedObject as BrickGroup;
                if (group != null && group.ID != dragItemId)
                {
                    group.Children.Add(brick.ID);
                    brick.Parent = group;
                }
            }
        }
    }

    /// <summary>
    /// Adds an empty top-level group with the next ID from map.lastID, registers it in Groups,
    /// MapElements and the EditorUI hierarchy, and opens it in the tree.
    /// </summary>
    void CreateNewGroup()
    {
        if (EditorMain.instance == null || !EditorMain.instance.MapIsLoaded) return;
        Map map = EditorMain.instance.LoadedMap;
        // Pre-increment stores the new ID back into the map: with lastID at 41, the group gets 42
        // and lastID becomes 42.
        int newId = ++map.lastID;
        BrickGroup group = new BrickGroup()
        {
            ID = newId,
            Name = "New Group",
            Children = new List<int>()
        };
        map.Groups.Add(group);
        map.MapElements.Add(newId, group);

        if (EditorUI.instance != null)
            EditorUI.instance.AddHierarchyElement(group);

        expandedNodes[newId] = true;
    }

    /// <summary>
    /// Writes both rectangles as eight floats under prefixed keys and flushes them to disk.
    /// </summary>
    void SavePanelPositions()
    {
        PlayerPrefs.SetFloat(PREF_PREFIX + "HX", hierarchyRect.x);
        PlayerPrefs.SetFloat(PREF_PREFIX + "HY", hierarchyRect.y);
        PlayerPrefs.SetFloat(PREF_PREFIX + "HW", hierarchyRect.width);
        PlayerPrefs.SetFloat(PREF_PREFIX + "HH", hierarchyRect.height);
        PlayerPrefs.SetFloat(PREF_PREFIX + "IX", inspectorRect.x);
        PlayerPrefs.SetFloat(PREF_PREFIX + "IY", inspectorRect.y);
        PlayerPrefs.SetFloat(PREF_PREFIX + "IW", inspectorRect.width);
        PlayerPrefs.SetFloat(PREF_PREFIX + "IH", inspectorRect.height);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Each panel is restored only if its X key exists; the other three keys of that panel are then
    /// read with PlayerPrefs' default of 0 if absent.
    /// </summary>
    void LoadPanelPositions()
    {
        if (PlayerPrefs.HasKey(PREF_PREFIX + "HX"))
            hierarchyRect = new Rect(PlayerPrefs.GetFloat(PREF_PREFIX + "HX"), PlayerPrefs.GetFloat(PREF_PREFIX + "HY"), PlayerPrefs.GetFloat(PREF_PREFIX + "HW"), PlayerPrefs.GetFloat(PREF_PREFIX + "HH"));
        if (PlayerPrefs.HasKey(PREF_PREFIX + "IX"))
            inspectorRect = new Rect(PlayerPrefs.GetFloat(PREF_PREFIX + "IX"), PlayerPrefs.GetFloat(PREF_PREFIX + "IY"), PlayerPrefs.GetFloat(PREF_PREFIX + "IW"), PlayerPrefs.GetFloat(PREF_PREFIX + "IH"));
    }

    /// <summary>
    /// Builds a solid w×h texture; the callers here use 1x1 textures that GUI stretches to any
    /// size.
    /// </summary>
    static Texture2D MakeTex(int w, int h, Color c)
    {
        Color[] pix = new Color[w * h];
        for (int i = 0; i < pix.Length; i++) pix[i] = c;
        Texture2D tex = new Texture2D(w, h);
        tex.SetPixels(pix);
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Fills the texture and clears the pixels outside a circle of the given radius in each corner.
    /// Example with radius 8: pixel (0,0) gives 8² + 8² = 128 &gt; 64 and is transparent, while
    /// (7,7) gives 1 + 1 = 2 and is opaque.
    /// </summary>
    static Texture2D MakeRoundedTex(int w, int h, Color c, int radius)
    {
        Texture2D tex = new Texture2D(w, h);
        Color clear = new Color(0, 0, 0, 0);
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                bool inside = true;
                if (x < radius && y < radius)
                {
                    inside = (radius - x) * (radius - x) + (radius - y) * (radius - y) <= radius * radius;
                }
                else if (x >= w - radius && y < radius)
                {
                    // For right-hand corners the circle centre is mirrored to w - radius - 1, so
                    // both sides are rounded the same way.
                    inside = (x - (w - radius - 1)) * (x - (w - radius - 1)) + (radius - y) * (radius - y) <= radius * radius;
                }
                else if (x < radius && y >= h - radius)
                {
                    inside = (radius - x) * (radius - x) + (y - (h - radius - 1)) * (y - (h - radius - 1)) <= radius * radius;
                }
                else if (x >= w - radius && y >= h - radius)
                {
                    inside = (x - (w - radius - 1)) * (x - (w - radius - 1)) + (y - (h - radius - 1)) * (y - (h - radius - 1)) <= radius * radius;
                }
                tex.SetPixel(x, y, inside ? c : clear);
            }
        }
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Same corner test as MakeRoundedTex, applied only to the rows with y &gt;= h - radius. Unity
    /// texture rows count from the bottom, so these are the top corners, and the bottom edge stays
    /// square.
    /// </summary>
    static Texture2D MakeRoundedTopTex(int w, int h, Color c, int radius)
    {
        Texture2D tex = new Texture2D(w, h);
        Color clear = new Color(0, 0, 0, 0);
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                bool inside = true;
                if (x < radius && y >= h - radius)
                {
                    inside = (radius - x) * (radius - x) + (y - (h - radius - 1)) * (y - (h - radius - 1)) <= radius * radius;
                }
                else if (x >= w - radius && y >= h - radius)
                {
                    inside = (x - (w - radius - 1)) * (x - (w - radius - 1)) + (y - (h - radius - 1)) * (y - (h - radius - 1)) <= radius * radius;
                }
                tex.SetPixel(x, y, inside ? c : clear);
            }
        }
        tex.Apply();
        return tex;
    }
}
