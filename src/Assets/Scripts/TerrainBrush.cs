/*
 * Provides an in-editor terrain tool panel with two modes. The V1 mode sculpts existing brick
 * meshes by resizing them, and the V2 mode forwards sculpting to a SmoothTerrain component. Update
 * reads the mouse every frame while the panel is visible and a map is loaded. It then either hands
 * the brush to SmoothTerrain or runs ApplyBrush on the bricks under the cursor. OnGUI draws a
 * draggable IMGUI panel whose tab, mode and slider fields are the shared state Update and
 * ApplyBrush read. GenerateTerrainGrid fills the area in front of the camera with a square grid of
 * cube bricks for the V1 brush to work on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

public class TerrainBrush : MonoBehaviour {
    /// <summary>
    /// Singleton reference set by the first instance to wake.
    /// </summary>
    public static TerrainBrush instance;
    private bool visible = false;
    public bool IsVisible { get { return visible; } }
    public void Toggle() { visible = !visible; }

    enum BrushMode { Raise, Lower, Flatten, Smooth }
    private BrushMode mode = BrushMode.Raise;
    private float brushRadius = 3f;
    private float brushStrength = 0.5f;
    private bool snapToGrid = true;
    private bool brushActive = false;

    /// <summary>
    /// Settings for GenerateTerrainGrid: bricks per side, edge length of each brick and starting
    /// height.
    /// </summary>
    private int gridSize = 20;
    private float gridBrickSize = 1f;
    private float gridHeight = 1f;

    /// <summary>
    /// Selected tab: 0 draws the V1 brick panel, 1 draws the V2 smooth-terrain panel, and Update
    /// branches on the same value.
    /// </summary>
    private int terrainTab = 0;

    /// <summary>
    /// A negative x means the panel has not been placed yet, and OnGUI moves it to the top-right
    /// corner on its first draw.
    /// </summary>
    private Vector2 panelPos = new Vector2(-1, -1);
    private bool isDragging = false;
    private Vector2 dragOffset;
    private float panelW = 280f;
    private float panelH = 480f;

    private bool stylesInit = false;
    private GUIStyle panelStyle, headerStyle, labelStyle, btnStyle, btnActiveStyle, sectionStyle;
    private GUIStyle tabStyle, tabActiveStyle, closeStyle;
    private Texture2D accentTex;

    private void Awake() {
        // A later duplicate removes only this component, not its GameObject, so the first instance
        // stays the one everything uses.
        if (instance == null) { instance = this; }
        else Destroy(this);
    }

    private void Update() {
        // The F9 shortcut works only once the login gate reports Ready, matching the check OnGUI
        // makes before drawing.
        if (Input.GetKeyDown(KeyCode.F9) && WeldeVioLoginGate.instance != null &&
            WeldeVioLoginGate.instance.Phase == WeldeVioLoginGate.GatePhase.Ready)
            visible = !visible;

        if (!visible || !EditorMain.instance.MapIsLoaded) return;
        Vector2 mouse = Mouse.current.position.ReadValue();
        // The Input System reports mouse y from the bottom of the screen while IMGUI rects use a
        // top-left origin, so y is flipped before the panel hit test. While a drag is in progress
        // the cursor counts as over the panel, even if it has left the rect, so dragging never
        // paints.
        bool overPanel = isDragging || new Rect(panelPos.x, panelPos.y, panelW, panelH).Contains(new Vector2(mouse.x, Screen.height - mouse.y));

        // The V2 path runs only when SmoothTerrain exists and is active. If the V2 tab is open
        // with no active smooth terrain, control falls through to the brick brush below.
        if (terrainTab == 1 && SmoothTerrain.instance != null && SmoothTerrain.instance.IsActive) {
            bool painting = Mouse.current.leftButton.isPressed && !EventSystem.current.IsPointerOverGameObject() && !overPanel;
            // SmoothTerrain receives the mode as its enum name, such as "Raise", plus the shared
            // radius and strength.
            if (painting) { brushActive = true; SmoothTerrain.instance.ApplyBrush(mode.ToString(), brushRadius, brushStrength); }
            else brushActive = false;
            return;
        }

        bool paintingV1 = Mouse.current.leftButton.isPressed && !EventSystem.current.IsPointerOverGameObject() && !overPanel;
        if (paintingV1) { brushActive = true; ApplyBrush(); }
        else brushActive = false;
    }

    /// <summary>
    /// Paints bricks under the cursor: it raycasts from the main camera, collects every Brick whose
    /// collider overlaps a sphere of brushRadius around the hit point, and then changes each
    /// brick's height. Falloff is linear from the hit point, 1 at the centre to 0 at the radius.
    /// Each change is scaled by frame time, so holding the button gives a steady rate. The position
    /// is moved by half the height change so the brick's bottom face stays put.
    /// </summary>
    private void ApplyBrush() {
        Ray ray = MapBuilder.instance.mainCam.ScreenPointToRay(Mouse.current.position.ReadValue());
        // Nothing happens when the ray hits nothing within 500 units.
        if (!Physics.Raycast(ray, out RaycastHit hit, 500f)) return;

        Vector3 center = hit.point;
        Collider[] cols = Physics.OverlapSphere(center, brushRadius);
        List<Brick> affected = new List<Brick>();

        for (int i = 0; i < cols.Length; i++) {
            BrickGO bgo = cols[i].GetComponent<BrickGO>();
            // Colliders without a BrickGO, or whose BrickGO has no brick, are ignored.
            if (bgo != null && bgo.brick != null) affected.Add(bgo.brick);
        }
        // This early return also guarantees a non-zero count for the average in Smooth mode.
        if (affected.Count == 0) return;

        float dt = Time.deltaTime;

        switch (mode) {
            case BrushMode.Raise:
                foreach (var b in affected) {
                    // Distance is taken from the brick's centre, so a brick whose collider
                    // overlaps the sphere but whose centre lies beyond the radius gets falloff 0
                    // and does not change.
                    float dist = Vector3.Distance(b.gameObject.transform.position, center);
                    float falloff = 1f - Mathf.Clamp01(dist / brushRadius);
                    // Example: strength 0.5, radius 3, a brick centre 1.5 away gives falloff 0.5,
                    // and at 60 fps (dt about 0.0167) delta = 0.5 * 0.5 * 0.0167 * 4, about 0.017
                    // height per frame.
                    float delta = brushStrength * falloff * dt * 4f;
                    b.Scale = new Vector3(b.Scale.x, b.Scale.y + delta, b.Scale.z);
                    b.Position = new Vector3(b.Position.x, b.Position.y + delta * 0.5f, b.Position.z);
                    MapBuilder.instance.UpdateBrickTransform(b);
                }
                break;

            case BrushMode.Lower:
                foreach (var b in affected) {
                    float dist = Vector3.Distance(b.gameObject.transform.position, center);
                    float falloff = 1f - Mathf.Clamp01(dist / brushRadius);
                    float delta = brushStrength * falloff * dt * 4f;
                    // Height never drops below 0.3. Example: height 0.32 with delta 0.05 clamps to
                    // 0.3, so actual is 0.02 and the brick moves down 0.01, keeping its bottom
                    // fixed.
                    float newH = Mathf.Max(0.3f, b.Scale.y - delta);
                    float actual = b.Scale.y - newH;
                    b.Scale = new Vector3(b.Scale.x, newH, b.Scale.z);
                    b.Position = new Vector3(b.Position.x, b.Position.y - actual * 0.5f, b.Position.z);
                    MapBuilder.instance.UpdateBrickTransform(b);
                }
                break;

            case BrushMode.Flatten: {
                // The flatten target comes from the brick that was directly hit. If the ray hit
                // something that is not a brick, the stroke does nothing this frame.
                BrickGO hitBGO = hit.collider.GetComponent<BrickGO>();
                if (hitBGO == null) break;
                // The target is the hit brick's height (Scale.y), not its world top, so bricks
                // sitting at different base levels match in thickness rather than surface level.
                float targetY = hitBGO.brick.Scale.y;
                foreach (var b in affected) {
                    float dist = Vector3.Distance(b.gameObject.transform.position, center);
                    float falloff = 1f - Mathf.Clamp01(dist / brushRadius);
                    // Mathf.Lerp clamps its factor to 0..1, so even a large strength or frame time
                    // can at most reach targetY in one frame and never overshoot it.
                    float newH = Mathf.Lerp(b.Scale.y, targetY, falloff * brushStrength * dt * 4f);
                    float delta = newH - b.Scale.y;
                    b.Scale = new Vector3(b.Scale.x, newH, b.Scale.z);
                    b.Position = new Vector3(b.Position.x, b.Position.y + delta * 0.5f, b.Position.z);
                    MapBuilder.instance.UpdateBrickTransform(b);
                }
                break;
            }

            case BrushMode.Smooth: {
                // The average height is taken over every affected brick with equal weight,
                // including those at the edge with falloff 0. Each brick then eases toward that
                // average by its own falloff.
                float avg = 0f;
                foreach (var b in affected) avg += b.Scale.y;
                avg /= affected.Count;
                foreach (var b in affected) {
                    float dist = Vector3.Distance(b.gameObject.transform.position, center);
                    float falloff = 1f - Mathf.Clamp01(dist / brushRadius);
                    float newH = Mathf.Lerp(b.Scale.y, avg, falloff * brushStrength * dt * 4f);
                    float delta = newH - b.Scale.y;
                    b.Scale = new Vector3(b.Scale.x, newH, b.Scale.z);
                    b.Position = new Vector3(b.Position.x, b.Position.y + delta * 0.5f, b.Position.z);
                    MapBuilder.instance.UpdateBrickTransform(b);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Creates a gridSize by gridSize square of cube bricks centred under the camera's view,
    /// starting a new map first if none is loaded.
    /// </summary>
    private void GenerateTerrainGrid() {
        if (!EditorMain.instance.MapIsLoaded) EditorMain.instance.NewMap();

        // Takes the world point 20 units in front of the camera at the screen centre, drops it to
        // ground level and rounds x and z to whole units.
        Vector3 camCenter = MapBuilder.instance.mainCam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 20f));
        camCenter.y = 0f;
        camCenter.x = Mathf.Round(camCenter.x);
        camCenter.z = Mathf.Round(camCenter.z);

        float totalW = gridSize * gridBrickSize;
        // The first brick centre sits half a brick in from the grid's edge. Example: gridSize 20
        // and brick size 1 give totalW 20, so centres run from camCenter.x - 9.5 to camCenter.x +
        // 9.5.
        float startX = camCenter.x - totalW / 2f + gridBrickSize / 2f;
        float startZ = camCenter.z - totalW / 2f + gridBrickSize / 2f;

        for (int x = 0; x < gridSize; x++) {
            for (int z = 0; z < gridSize; z++) {
                Brick b = new Brick();
                // Names encode the grid cell, for example terrain_3_7.
                b.Name = "terrain_" + x + "_" + z;
                b.Shape = Brick.ShapeType.cube;
                b.BrickColor = new Color(0.35f, 0.55f, 0.25f);
                b.Transparency = 1f;
                b.CollisionEnabled = true;
                b.Scale = new Vector3(gridBrickSize, gridHeight, gridBrickSize);
                // Setting y to half the height puts every brick's bottom face on y = 0.
                b.Position = new Vector3(startX + x * gridBrickSize, gridHeight / 2f, startZ + z * gridBrickSize);
                b.Rotation = 0;
                EditorUI.instance.ImportBrick(b, false);
            }
        }
        Debug.Log("[TerrainBrush] Generated " + gridSize + "x" + gridSize + " terrain grid (" + gridSize * gridSize + " bricks)");
        // The culler is told its brick set changed only after the whole grid is imported, not once
        // per brick.
        if (BrickCuller.instance != null) BrickCuller.instance.MarkDirty();
    }

    private void OnGUI() {
        if (!visible) return;
        // The panel is hidden, even when visible is true, until the login gate reaches Ready.
        if (WeldeVioLoginGate.instance == null || WeldeVioLoginGate.instance.Phase != WeldeVioLoginGate.GatePhase.Ready) return;
        // Styles are built lazily here because GUI.skin is only usable from inside OnGUI.
        InitStyles();

        if (panelPos.x < 0) panelPos = new Vector2(Screen.width - panelW - 20, 48);

        // The drag handle is the 32-pixel header strip minus its right 30 pixels, leaving the
        // close button clickable.
        Rect dragR = new Rect(panelPos.x, panelPos.y, panelW - 30, 32);
        Event e = Event.current;
        if (e.type == EventType.MouseDown && dragR.Contains(e.mousePosition)) {
            // Storing the offset from the panel corner keeps the grab point under the cursor as
            // the panel moves. e.Use stops the same click reaching the widgets below.
            isDragging = true; dragOffset = e.mousePosition - panelPos; e.Use();
        }
        if (e.type == EventType.MouseUp) isDragging = false;
        if (isDragging && e.type == EventType.MouseDrag) {
            panelPos = e.mousePosition - dragOffset;
            panelPos.x = Mathf.Clamp(panelPos.x, 0, Screen.width - panelW);
            // The vertical clamp keeps at least 100 pixels of the panel on screen so the header
            // can still be grabbed.
            panelPos.y = Mathf.Clamp(panelPos.y, 0, Screen.height - 100);
            e.Use();
        }

        GUILayout.BeginArea(new Rect(panelPos.x, panelPos.y, panelW, panelH), panelStyle);
        GUILayout.BeginHorizontal();
        GUILayout.Label("☰ Terrain Tools", headerStyle);
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("✕", closeStyle, GUILayout.Width(26), GUILayout.Height(26))) visible = false;
        GUILayout.EndHorizontal();
        Rect hr = GUILayoutUtility.GetLastRect();
        // Inside BeginArea, rects are relative to the panel, so this draws a 2-pixel accent line
        // just under the header row across the full panel width.
        GUI.DrawTexture(new Rect(0, hr.yMax + 2, panelW, 2), accentTex);
        GUILayout.Space(8);

        // Tab bar
        GUILayout.BeginHorizontal();
        // Switching tabs also switches SmoothTerrain on or off, which decides which branch Update
        // takes.
        if (GUILayout.Button("V1 Brick Terrain", terrainTab == 0 ? tabActiveStyle : tabStyle, GUILayout.Height(28))) {
            terrainTab = 0;
            if (SmoothTerrain.instance != null) SmoothTerrain.instance.SetActive(false);
        }
        if (GUILayout.Button("V2 Smooth Terrain", terrainTab == 1 ? tabActiveStyle : tabStyle, GUILayout.Height(28))) {
            terrainTab = 1;
            if (SmoothTerrain.instance != null) SmoothTerrain.instance.SetActive(true);
        }
        GUILayout.EndHorizontal();
        GUILayout.Space(8);

        if (terrainTab == 0) DrawV1Panel();
        else DrawV2Panel();

        GUILayout.EndArea();
    }

    /// <summary>
    /// Draws the V1 brick-brush controls and the grid generator. The mode buttons rely on the names
    /// array matching the BrushMode order, since the index is cast straight to the enum.
    /// </summary>
    private void DrawV1Panel() {
        GUILayout.Label("Brush Mode", labelStyle);
        GUILayout.BeginHorizontal();
        string[] modeNames = { "Raise", "Lower", "Flatten", "Smooth" };
        for (int i = 0; i < modeNames.Length; i++) {
            GUIStyle style = (int)mode == i ? btnActiveStyle : btnStyle;
            if (GUILayout.Button(modeNames[i], style, GUILayout.Height(28))) mode = (BrushMode)i;
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(8);
        GUILayout.Label($"Radius: {brushRadius:F1}", labelStyle);
        // Radius and strength are shared with the V2 panel, which allows a wider range of up to 15
        // for radius and down to 0.05 for strength.
        brushRadius = GUILayout.HorizontalSlider(brushRadius, 1f, 10f);

        GUILayout.Space(4);
        GUILayout.Label($"Strength: {brushStrength:F2}", labelStyle);
        brushStrength = GUILayout.HorizontalSlider(brushStrength, 0.1f, 2f);

        GUILayout.Space(4);
        snapToGrid = GUILayout.Toggle(snapToGrid, " Snap to grid", GUILayout.Height(22));

        GUILayout.Space(12);
        // brushActive is set by Update, so this label shows whether the last frame painted.
        if (brushActive) {
            GUILayout.Label("⬤ Painting...", new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold, normal = { textColor = new Color(0.3f, 0.9f, 0.4f) } });
        } else {
            GUILayout.Label("Hold LMB on bricks to paint", new GUIStyle(GUI.skin.label) { fontSize = 12, normal = { textColor = new Color(0.5f, 0.5f, 0.65f) } });
        }

        GUILayout.Space(12);
        GUILayout.BeginVertical(sectionStyle);
        GUILayout.Label("Generate Terrain Grid", new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold, normal = { textColor = Color.white } });
        GUILayout.Space(4);
        GUILayout.BeginHorizontal();
        GUILayout.Label($"Size: {gridSize}x{gridSize}", labelStyle, GUILayout.Width(100));
        // Rounding makes the slider step in whole cells from 4 to 50, and the button label shows
        // the resulting brick count.
        gridSize = Mathf.RoundToInt(GUILayout.HorizontalSlider(gridSize, 4, 50));
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label($"Brick: {gridBrickSize:F0}", labelStyle, GUILayout.Width(100));
        // Brick size snaps to whole units 1 to 4, which keeps grid cell edges on whole-unit
        // coordinates given the rounded centre.
        gridBrickSize = Mathf.Round(GUILayout.HorizontalSlider(gridBrickSize, 1f, 4f));
        GUILayout.EndHorizontal();
        GUILayout.BeginHorizontal();
        GUILayout.Label($"Height: {gridHeight:F1}", labelStyle, GUILayout.Width(100));
        gridHeight = GUILayout.HorizontalSlider(gridHeight, 0.3f, 4f);
        GUILayout.EndHorizontal();
        GUILayout.Space(4);
        if (GUILayout.Button($"Generate ({gridSize * gridSize} bricks)", btnActiveStyle, GUILayout.Height(30)))
            GenerateTerrainGrid();
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Draws the V2 controls. While no smooth terrain is active it offers to create one, and
    /// otherwise it shows its size with flatten and remove actions.
    /// </summary>
    private void DrawV2Panel() {
        GUILayout.Label("Brush Mode", labelStyle);
        GUILayout.BeginHorizontal();
        string[] modeNames = { "Raise", "Lower", "Flatten", "Smooth" };
        for (int i = 0; i < modeNames.Length; i++) {
            GUIStyle style = (int)mode == i ? btnActiveStyle : btnStyle;
            if (GUILayout.Button(modeNames[i], style, GUILayout.Height(28))) mode = (BrushMode)i;
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(8);
        GUILayout.Label($"Radius: {brushRadius:F1}", labelStyle);
        brushRadius = GUILayout.HorizontalSlider(brushRadius, 1f, 15f);
        GUILayout.Space(4);
        GUILayout.Label($"Strength: {brushStrength:F2}", labelStyle);
        brushStrength = GUILayout.HorizontalSlider(brushStrength, 0.05f, 2f);

        GUILayout.Space(8);
        if (brushActive) {
            GUILayout.Label("⬤ Sculpting...", new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold, normal = { textColor = new Color(0.3f, 0.9f, 0.4f) } });
        } else {
            GUILayout.Label("Hold LMB on terrain to sculpt", new GUIStyle(GUI.skin.label) { fontSize = 12, normal = { textColor = new Color(0.5f, 0.5f, 0.65f) } });
        }

        GUILayout.Space(12);
        GUILayout.BeginVertical(sectionStyle);
        GUILayout.Label("Smooth Terrain", new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold, normal = { textColor = Color.white } });
        GUILayout.Space(4);
        if (SmoothTerrain.instance == null || !SmoothTerrain.instance.IsActive) {
            GUILayout.Label("No terrain created yet.", new GUIStyle(GUI.skin.label) { fontSize = 12, normal = { textColor = new Color(0.6f, 0.6f, 0.7f) } });
            GUILayout.Space(4);
            if (GUILayout.Button("Create Smooth Terrain", btnActiveStyle, GUILayout.Height(30))) {
                // When no SmoothTerrain exists a new GameObject is made for it. The next line
                // depends on that component having set SmoothTerrain.instance as it was added.
                if (SmoothTerrain.instance == null) {
                    var obj = new GameObject("SmoothTerrain");
                    obj.AddComponent<SmoothTerrain>();
                }
                SmoothTerrain.instance.CreateTerrain();
            }
        } else {
            GUILayout.Label($"Resolution: {SmoothTerrain.instance.Resolution}x{SmoothTerrain.instance.Resolution}", labelStyle);
            GUILayout.Label($"Size: {SmoothTerrain.instance.TerrainSize}x{SmoothTerrain.instance.TerrainSize}", labelStyle);
            GUILayout.Space(4);
            if (GUILayout.Button("Flatten All", btnStyle, GUILayout.Height(26))) SmoothTerrain.instance.FlattenAll();
            GUILayout.Space(4);
            if (GUILayout.Button("Remove Terrain", new GUIStyle(btnStyle) { normal = { textColor = new Color(1f, 0.5f, 0.5f) } }, GUILayout.Height(26))) SmoothTerrain.instance.RemoveTerrain();
        }
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Builds all panel styles once. The stylesInit flag is set first, so later calls return
    /// immediately and the textures are never rebuilt.
    /// </summary>
    private void InitStyles() {
        if (stylesInit) return;
        stylesInit = true;
        Texture2D bg = MakeTex(1, 1, new Color(0.09f, 0.09f, 0.14f, 0.97f));
        Texture2D sectionBg = MakeTex(1, 1, new Color(0.12f, 0.12f, 0.19f, 0.92f));
        Texture2D btnBg = MakeTex(1, 1, new Color(0.2f, 0.2f, 0.3f));
        Texture2D btnHoverBg = MakeTex(1, 1, new Color(0.28f, 0.28f, 0.42f));
        Texture2D btnActiveBg = MakeTex(1, 1, new Color(0.25f, 0.55f, 0.95f));
        Texture2D tabBg = MakeTex(1, 1, new Color(0.15f, 0.15f, 0.22f));
        Texture2D tabActiveBg = MakeTex(1, 1, new Color(0.22f, 0.5f, 0.88f));
        accentTex = MakeTex(1, 1, new Color(0.25f, 0.55f, 0.95f, 0.7f));

        panelStyle = new GUIStyle(GUI.skin.box) { normal = { background = bg }, padding = new RectOffset(12, 12, 10, 12) };
        headerStyle = new GUIStyle(GUI.skin.label) { fontSize = 15, fontStyle = FontStyle.Bold, normal = { textColor = Color.white } };
        labelStyle = new GUIStyle(GUI.skin.label) { fontSize = 13, normal = { textColor = new Color(0.75f, 0.75f, 0.85f) } };
        closeStyle = new GUIStyle(GUI.skin.button) { fontSize = 14, fontStyle = FontStyle.Bold };
        closeStyle.normal.textColor = new Color(0.8f, 0.4f, 0.4f); closeStyle.hover.textColor = new Color(1f, 0.5f, 0.5f);
        closeStyle.normal.background = MakeTex(1, 1, new Color(0.15f, 0.15f, 0.2f));
        closeStyle.hover.background = MakeTex(1, 1, new Color(0.25f, 0.15f, 0.15f));
        btnStyle = new GUIStyle(GUI.skin.button) { fontSize = 13, margin = new RectOffset(2, 2, 2, 2) };
        btnStyle.normal.background = btnBg; btnStyle.hover.background = btnHoverBg;
        btnStyle.normal.textColor = new Color(0.88f, 0.88f, 0.96f); btnStyle.hover.textColor = Color.white;
        btnActiveStyle = new GUIStyle(GUI.skin.button) { fontSize = 13, fontStyle = FontStyle.Bold, margin = new RectOffset(2, 2, 2, 2) };
        btnActiveStyle.normal.background = btnActiveBg; btnActiveStyle.normal.textColor = Color.white;
        tabStyle = new GUIStyle(GUI.skin.button) { fontSize = 12, margin = new RectOffset(1, 1, 0, 0) };
        tabStyle.normal.background = tabBg; tabStyle.normal.textColor = new Color(0.7f, 0.7f, 0.8f); tabStyle.hover.textColor = Color.white;
        // The active tab copies the normal tab style and overrides only its background, text
        // colour and weight.
        tabActiveStyle = new GUIStyle(tabStyle); tabActiveStyle.normal.background = tabActiveBg; tabActiveStyle.normal.textColor = Color.white; tabActiveStyle.fontStyle = FontStyle.Bold;
        sectionStyle = new GUIStyle(GUI.skin.box) { normal = { background = sectionBg }, padding = new RectOffset(10, 10, 8, 8) };
    }

    /// <summary>
    /// Makes a solid-colour texture of w by h pixels. Every caller uses 1x1, which GUIStyle
    /// stretches to fill a control's background.
    /// </summary>
    private static Texture2D MakeTex(int w, int h, Color c) {
        Color[] p = new Color[w * h]; for (int i = 0; i < p.Length; i++) p[i] = c;
        Texture2D t = new Texture2D(w, h); t.SetPixels(p); t.Apply(); return t;
    }
}
