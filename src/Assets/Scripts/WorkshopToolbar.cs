/*
 * Draws an IMGUI toolbar across the top of the screen once the login gate reports Ready, scaled
 * against a 1080-pixel-high reference. On every OnGUI pass it reads state from other singletons
 * (EditorUI, InsertPartsPicker, ScriptEditor, TerrainBrush, OutputConsole, MeshBrowser,
 * EditorMain) to highlight tabs, and forwards clicks to their methods. Two coroutines do the
 * longer work: DoMeshUpload reads a picked model file and passes it to
 * WeldeVioSetManager.UploadMesh, and DoPublish exports the loaded map to a temp file and sends it
 * through UploadBrk. Their progress reaches the bar through the meshStatus and publishStatus
 * strings, and isMeshUploading and isPublishing stop a second run from starting. Styles and
 * textures are built on the first drawing pass and reused afterwards.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Top toolbar for WeldeVio Workshop with set name, tabs, and Publish button.
/// Uses IMGUI for a polished dark theme with gradients and rounded corners.
/// </summary>
public class WorkshopToolbar : MonoBehaviour
{
    /// <summary>
    /// Singleton reference assigned in Awake; the first instance wins.
    /// </summary>
    public static WorkshopToolbar instance;

    /// <summary>
    /// Bar height in reference pixels, before the GUI.matrix scale is applied; the background box
    /// and the accent line both use it.
    /// </summary>
    public const float BAR_H = 52f;
    /// <summary>
    /// Set on the first InitStyles call so the textures and styles are created only once.
    /// </summary>
    bool stylesInit;
    GUIStyle barStyle, btnStyle, btnActiveStyle, btnFileStyle, btnPublishStyle;
    GUIStyle labelStyle, setLabelStyle, dimLabelStyle, countLabelStyle, verLabelStyle;
    Texture2D accentLineTex, separatorVertTex;
    /// <summary>
    /// An empty string means no publish label is drawn; DoPublish sets it and clears it again.
    /// </summary>
    string publishStatus = "";
    bool isPublishing;
    bool isMeshUploading;
    string meshStatus = "";

    void Awake()
    {
        // A duplicate destroys only its own component, not its GameObject.
        if (instance == null) { instance = this; }
        else { Destroy(this); }
    }

    void OnGUI()
    {
        // Nothing is drawn, and InitStyles is not run, until the gate reaches the Ready phase.
        if (WeldeVioLoginGate.instance == null || WeldeVioLoginGate.instance.Phase != WeldeVioLoginGate.GatePhase.Ready) { return; }

        InitStyles();

        // Scale factor from screen height, e.g. 1440 / 1080 = 1.333; a 400-pixel screen clamps to
        // 0.5 and a 4320-pixel screen clamps to 3.
        float s = Mathf.Clamp(Screen.height / 1080f, 0.5f, 3f);
        var saved = GUI.matrix;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, 1f));
        // Width in scaled units, so the bar still spans the full screen, e.g. 1920 / 1.333 = 1440.
        float w = Screen.width / s;

        // Background
        GUI.Box(new Rect(0, 0, w, BAR_H), "", barStyle);
        // A 1-unit accent line along the bottom edge of the bar.
        GUI.DrawTexture(new Rect(0, BAR_H - 1, w, 1), accentLineTex);

        // The layout area is inset 14 units left and right and 8 from the top, giving a 36-unit
        // row inside the 52-unit bar.
        GUILayout.BeginArea(new Rect(14, 8, w - 28, 36));
        GUILayout.BeginHorizontal();

        // Set name
        GUILayout.Label(WeldeVioLoginGate.instance.SelectedSetName, setLabelStyle, GUILayout.Height(34));

        GUILayout.Space(10);
        DrawSeparator();

        // File actions
        if (DrawFileBtn("New")) { if (EditorUI.instance != null) { EditorUI.instance.NewFileButton(); } }
        if (DrawFileBtn("Open")) { if (EditorUI.instance != null) { EditorUI.instance.OpenFileButton(true); } }
        if (DrawFileBtn("Save")) { if (EditorUI.instance != null) { EditorUI.instance.SaveFileButton(true); } }
        GUILayout.Space(4);
        DrawSeparator();

        // Gizmo modes
        int gizmoMode = 0;
        // gizmoMode stays 0 (Move) when there is no gizmo or its type is something else; 0, 1 and
        // 2 match the indices passed to ChangeGizmo below.
        if (EditorUI.instance != null && EditorUI.instance.gizmo != null)
        {
            var tt = EditorUI.instance.gizmo.transformType;
            if (tt == RuntimeGizmos.TransformType.Move) { gizmoMode = 0; }
            else if (tt == RuntimeGizmos.TransformType.Scale) { gizmoMode = 1; }
            else if (tt == RuntimeGizmos.TransformType.Rotate) { gizmoMode = 2; }
        }
        if (DrawTab("Move", gizmoMode == 0)) { if (EditorUI.instance != null) { EditorUI.instance.ChangeGizmo(0); } }
        if (DrawTab("Scale", gizmoMode == 1)) { if (EditorUI.instance != null) { EditorUI.instance.ChangeGizmo(1); } }
        if (DrawTab("Rotate", gizmoMode == 2)) { if (EditorUI.instance != null) { EditorUI.instance.ChangeGizmo(2); } }
        GUILayout.Space(4);
        DrawSeparator();

        // Tool tabs
        bool partsActive = InsertPartsPicker.instance != null && InsertPartsPicker.instance.IsVisible;
        // Each tool tab is highlighted from its panel's IsVisible, and a click calls Toggle, so
        // the same tab both opens and closes the panel.
        if (DrawTab("Parts", partsActive)) { if (InsertPartsPicker.instance != null) { InsertPartsPicker.instance.Toggle(); } }

        bool scriptActive = ScriptEditor.instance != null && ScriptEditor.instance.IsVisible;
        if (DrawTab("Scripts", scriptActive)) { if (ScriptEditor.instance != null) { ScriptEditor.instance.Toggle(); } }

        bool terrainActive = TerrainBrush.instance != null && TerrainBrush.instance.IsVisible;
        if (DrawTab("Terrain", terrainActive)) { if (TerrainBrush.instance != null) { TerrainBrush.instance.Toggle(); } }

        bool consoleActive = OutputConsole.instance != null && OutputConsole.instance.IsVisible;
        if (DrawTab("Output", consoleActive)) { if (OutputConsole.instance != null) { OutputConsole.instance.Toggle(); } }

        GUILayout.Space(4);
        DrawSeparator();

        // Tool tabs — toggle (click again to close)
        bool imageActive = EditorUI.instance != null && EditorUI.instance.imageImporterGO != null && EditorUI.instance.imageImporterGO.activeSelf;
        // These panels have no Toggle, so the tab reads the importer GameObject's activeSelf and
        // calls Hide or Show to match.
        if (DrawTab("Image", imageActive)) { if (EditorUI.instance != null) { if (imageActive) EditorUI.instance.HideImageMenu(); else EditorUI.instance.ShowImageMenu(); } }
        bool avatarActive = EditorUI.instance != null && EditorUI.instance.avatarImporterGO != null && EditorUI.instance.avatarImporterGO.activeSelf;
        if (DrawTab("Avatar", avatarActive)) { if (EditorUI.instance != null) { if (avatarActive) EditorUI.instance.HideAvatarMenu(); else EditorUI.instance.ShowAvatarMenu(); } }
        if (GUILayout.Button("Screenshot", btnFileStyle, GUILayout.Height(34))) { if (EditorUI.instance != null) { EditorUI.instance.ScreenshotButton(); } }

        // Upload Mesh — membership required (file picker + mesh browser toggle)
        if (WeldeVioAuth.instance != null && WeldeVioAuth.instance.Membership > 0)
        {
            // The Mesh tab stays highlighted while an upload runs; clicking it then does nothing
            // because OpenMeshFilePicker returns early.
            if (DrawTab("Mesh", isMeshUploading)) { OpenMeshFilePicker(); }
            bool meshActive = MeshBrowser.instance != null && MeshBrowser.instance.IsVisible;
            if (DrawTab("Meshes", meshActive)) { if (MeshBrowser.instance != null) { MeshBrowser.instance.Toggle(); } }
        }

        GUILayout.Space(4);
        DrawSeparator();

        // Script button (shows when brick is selected)
        if (EditorUI.instance != null && EditorUI.instance.SelectedElements.Count > 0)
        {
            // Only the first Brick in the selection is used, even when several are selected.
            bool hasBrick = false;
            Brick selBrick = null;
            for (int i = 0; i < EditorUI.instance.SelectedElements.Count; i++)
            {
                if (EditorUI.instance.SelectedElements[i].Type == Map.ElementType.Brick)
                {
                    selBrick = EditorUI.instance.SelectedElements[i].AssociatedObject as Brick;
                    hasBrick = true;
                    break;
                }
            }
            if (hasBrick && selBrick != null)
            {
                // A non-empty ScriptCode switches both the label and the highlighted style, so the
                // button shows whether the brick already has a script.
                bool hasScript = !string.IsNullOrEmpty(selBrick.ScriptCode);
                if (GUILayout.Button(hasScript ? "⚡ Script" : "+ Script", hasScript ? btnActiveStyle : btnFileStyle, GUILayout.Height(34)))
                {
                    if (ScriptEditor.instance != null)
                    {
                        ScriptEditor.instance.OpenBrickScript(selBrick);
                    }
                }
            }
        }

        // Pushes every control after this point against the right edge of the bar.
        GUILayout.FlexibleSpace();

        // Brick count
        int brickCount = 0;
        // Shows 0 bricks whenever no map is loaded.
        if (EditorMain.instance != null && EditorMain.instance.MapIsLoaded && EditorMain.instance.LoadedMap != null)
        { brickCount = EditorMain.instance.LoadedMap.Bricks.Count; }
        GUILayout.Label(string.Format("{0} bricks", brickCount), countLabelStyle, GUILayout.Height(34));
        GUILayout.Space(10);

        // Mesh status
        if (!string.IsNullOrEmpty(meshStatus))
        {
            GUILayout.Label(meshStatus, labelStyle, GUILayout.Height(34));
            GUILayout.Space(6);
        }

        // Publish status
        if (!string.IsNullOrEmpty(publishStatus))
        {
            GUILayout.Label(publishStatus, labelStyle, GUILayout.Height(34));
            GUILayout.Space(6);
        }

        // Publish button
        GUI.enabled = !isPublishing && EditorMain.instance != null && EditorMain.instance.MapIsLoaded;
        if (GUILayout.Button(isPublishing ? "Publishing..." : "Publish", btnPublishStyle, GUILayout.Height(34)))
        { PublishMap(); }
        GUI.enabled = true;
        GUILayout.Space(6);

        // Change Set
        if (GUILayout.Button("Change Set", btnStyle, GUILayout.Height(34)))
        { WeldeVioLoginGate.instance.ReturnToSetPicker(); }

        GUILayout.Space(8);

        // Version
        GUILayout.Label("v" + Application.version, verLabelStyle, GUILayout.Height(34));

        GUILayout.EndHorizontal();
        GUILayout.EndArea();

        // Restores the saved matrix so GUI drawn after this in the same pass is not scaled.
        GUI.matrix = saved;
    }

    /// <summary>
    /// Returns the click result; an active tab also gets a 2-unit accent strip along the inside
    /// bottom of its button rect, inset 2 units on each side.
    /// </summary>
    bool DrawTab(string label, bool isActive)
    {
        GUIStyle style = isActive ? btnActiveStyle : btnStyle;
        bool clicked = GUILayout.Button(label, style, GUILayout.Height(34));
        if (isActive)
        {
            Rect r = GUILayoutUtility.GetLastRect();
            GUI.DrawTexture(new Rect(r.x + 2, r.yMax - 2, r.width - 4, 2), accentLineTex);
        }
        return clicked;
    }

    bool DrawFileBtn(string label)
    {
        return GUILayout.Button(label, btnFileStyle, GUILayout.Height(34));
    }

    /// <summary>
    /// Reserves a 1-by-24 rect between two 4-unit gaps; shifting it down 5 centres it in the
    /// 34-unit row, since (34 - 24) / 2 = 5.
    /// </summary>
    void DrawSeparator()
    {
        GUILayout.Space(4);
        Rect r = GUILayoutUtility.GetRect(1, 24, GUILayout.Width(1));
        r.y += 5;
        GUI.DrawTexture(r, separatorVertTex);
        GUILayout.Space(4);
    }

    // --- Mesh upload ---

    /// <summary>
    /// Opens a file picker to select a 3D model (.obj, .fbx, .gltf, .glb) and
    /// uploads it directly to WeldeVio via the set manager.
    /// </summary>
    void OpenMeshFilePicker()
    {
        // Guards against a second upload while one is running.
        if (isMeshUploading) { return; }

        SFB.ExtensionFilter[] filters = new SFB.ExtensionFilter[]
        {
            new SFB.ExtensionFilter("Mesh Files", "obj", "fbx", "gltf", "glb")
        };

        // Single-file selection; a cancelled dialog gives a null, empty or blank result, and the
        // next line treats all three as a cancel.
        string[] paths = SFB.StandaloneFileBrowser.OpenFilePanel("Import Mesh", "", filters, false);
        if (paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0])) { return; }

        string filePath = paths[0];
        StartCoroutine(DoMeshUpload(filePath));
    }

    /// <summary>
    /// Shows each stage of a mesh upload in meshStatus while isMeshUploading is true, then clears
    /// the message after a delay.
    /// </summary>
    IEnumerator DoMeshUpload(string filePath)
    {
        isMeshUploading = true;
        meshStatus = "Reading mesh...";

        int setId = WeldeVioLoginGate.instance.SelectedSetId;
        // With no set selected, the flag is cleared before waiting, so another upload can start
        // during the 2-second message.
        if (setId <= 0)
        {
            meshStatus = "No set selected";
            isMeshUploading = false;
            yield return new WaitForSeconds(2f);
            meshStatus = "";
            yield break;
        }

        byte[] fileData = null;
        string fileName = System.IO.Path.GetFileName(filePath);

        // C# does not allow yield return inside a try block that has a catch clause, so the read
        // error is only recorded here and the waiting happens after the block.
        try
        {
            fileData = System.IO.File.ReadAllBytes(filePath);
        }
        catch (System.Exception ex)
        {
            meshStatus = "Error: " + ex.Message;
            isMeshUploading = false;
        }

        // The read failed only if the catch ran, which is the only place in this path that clears
        // the flag and sets an "Error:" status.
        if (!isMeshUploading && meshStatus.StartsWith("Error:"))
        {
            yield return new WaitForSeconds(3f);
            meshStatus = "";
            yield break;
        }

        // Size uses integer division, so 1500 bytes shows as 1KB and any file under 1024 bytes
        // shows as 0KB.
        meshStatus = string.Format("Uploading {0} ({1}KB)...", fileName, fileData.Length / 1024);

        bool uploadDone = false;
        bool uploadOk = false;
        int assetId = 0;

        // The callback writes into the coroutine's locals, and the loop below polls uploadDone
        // once per frame until the callback has run.
        WeldeVioSetManager.instance.UploadMesh(setId, fileData, fileName, (bool ok, int id) =>
        {
            uploadOk = ok;
            assetId = id;
            uploadDone = true;
        });

        while (!uploadDone) { yield return null; }

        if (uploadOk)
        {
            meshStatus = string.Format("Mesh uploaded! Asset ID: {0}", assetId);
            Debug.Log(string.Format("[WorkshopToolbar] Mesh uploaded: {0} -> Asset ID {1}", fileName, assetId));
        }
        else
        {
            meshStatus = "Mesh upload failed";
        }

        // The flag is cleared before the 5-second wait; the check afterwards clears the message
        // only if no new upload started in the meantime, so a newer status is not wiped.
        isMeshUploading = false;
        yield return new WaitForSeconds(5f);
        if (!isMeshUploading) { meshStatus = ""; }
    }

    // --- Publish ---

    void PublishMap()
    {
        // Ignores clicks while a publish is in progress, when no map is loaded, or when the
        // selected set id is not positive.
        if (isPublishing) { return; }
        if (!EditorMain.instance.MapIsLoaded) { return; }

        int setId = WeldeVioLoginGate.instance.SelectedSetId;
        if (setId <= 0) { return; }

        StartCoroutine(DoPublish(setId));
    }

    IEnumerator DoPublish(int setId)
    {
        isPublishing = true;
        publishStatus = "Saving...";

        // Export map
        string tempPath = System.IO.Path.Combine(Application.temporaryCachePath, string.Format("publish_{0}.brk", setId));
        byte[] fileData;
        try
        {
            // Exports in map version v2 and reads the bytes back; any exception from either step
            // ends the publish with "Failed".
            MapExporter.Export(EditorMain.instance.LoadedMap, tempPath, Map.MapVersion.v2, false);
            fileData = System.IO.File.ReadAllBytes(tempPath);
        }
        catch (System.Exception e)
        {
            publishStatus = "Failed";
            Debug.LogError(string.Format("[WorkshopToolbar] Publish failed: {0}", e.Message));
            isPublishing = false;
            yield break;
        }
        publishStatus = string.Format("Uploading {0}KB...", fileData.Length / 1024);
        // Yields one frame so the "Uploading" label is drawn before the upload call is made.
        yield return null;

        // Upload directly as build
        WeldeVioSetManager.instance.UploadBrk(setId, fileData, "map.brk", (bool ok) =>
        {
            publishStatus = ok ? "Published!" : "Failed";
            Debug.Log(ok ? string.Format("[WorkshopToolbar] Published to set {0}", setId) : "[WorkshopToolbar] Publish failed");
        });

        // Completion is taken from the set manager's IsUploading flag, while the callback above
        // only sets the result text.
        while (WeldeVioSetManager.instance.IsUploading)
        { yield return null; }

        // As with meshes, the flag is cleared before the 3-second wait and the status is cleared
        // only if no new publish has started.
        isPublishing = false;
        yield return new WaitForSeconds(3f);
        if (!isPublishing) { publishStatus = ""; }
    }

    // --- Styles ---

    void InitStyles()
    {
        if (stylesInit) { return; }
        stylesInit = true;

        // Gradient textures
        var barTex = MakeGradientTex(4, 52, new Color(0.08f, 0.08f, 0.13f, 0.98f), new Color(0.06f, 0.06f, 0.10f, 0.98f));
        accentLineTex = MakeTex(1, 1, new Color(0.30f, 0.58f, 1f, 0.35f));
        separatorVertTex = MakeTex(1, 1, new Color(0.30f, 0.30f, 0.42f, 0.3f));

        // Button textures
        var btnNormalTex = MakeRoundedTex(32, 32, new Color(0.12f, 0.12f, 0.19f, 0.85f), 6);
        var btnHoverTex = MakeRoundedTex(32, 32, new Color(0.17f, 0.17f, 0.27f, 0.95f), 6);
        var btnActiveTex = MakeRoundedTex(32, 32, new Color(0.20f, 0.44f, 0.82f, 1f), 6);
        var btnActiveHoverTex = MakeRoundedTex(32, 32, new Color(0.25f, 0.50f, 0.88f, 1f), 6);
        var fileBtnTex = MakeRoundedTex(32, 32, new Color(0.10f, 0.10f, 0.16f, 0.75f), 6);
        var fileHoverTex = MakeRoundedTex(32, 32, new Color(0.15f, 0.15f, 0.24f, 0.9f), 6);
        var publishTex = MakeRoundedTex(32, 32, new Color(0.13f, 0.50f, 0.26f, 1f), 6);
        var publishHoverTex = MakeRoundedTex(32, 32, new Color(0.10f, 0.42f, 0.20f, 1f), 6);

        barStyle = new GUIStyle(GUI.skin.box) { normal = { background = barTex } };

        btnStyle = new GUIStyle(GUI.skin.button)
        {
            fontSize = 13,
            padding = new RectOffset(12, 12, 6, 6),
            margin = new RectOffset(2, 2, 0, 0),
            border = new RectOffset(8, 8, 8, 8)
        };
        btnStyle.normal.background = btnNormalTex;
        btnStyle.hover.background = btnHoverTex;
        btnStyle.active.background = btnActiveTex;
        btnStyle.normal.textColor = new Color(0.70f, 0.70f, 0.80f);
        btnStyle.hover.textColor = new Color(0.92f, 0.92f, 0.98f);

        // The active and file styles copy btnStyle's font, padding, margin and border, then
        // replace only the backgrounds and text colours.
        btnActiveStyle = new GUIStyle(btnStyle);
        btnActiveStyle.normal.background = btnActiveTex;
        btnActiveStyle.hover.background = btnActiveHoverTex;
        btnActiveStyle.normal.textColor = Color.white;
        btnActiveStyle.hover.textColor = Color.white;
        btnActiveStyle.fontStyle = FontStyle.Bold;

        btnFileStyle = new GUIStyle(btnStyle);
        btnFileStyle.normal.background = fileBtnTex;
        btnFileStyle.hover.background = fileHoverTex;
        btnFileStyle.normal.textColor = new Color(0.58f, 0.58f, 0.68f);
        btnFileStyle.hover.textColor = new Color(0.85f, 0.85f, 0.94f);
        btnFileStyle.fontSize = 12;
        btnFileStyle.padding = new RectOffset(10, 10, 6, 6);

        // The Publish style is built from the default skin instead of btnStyle, so it gets its own
        // bold text and wider horizontal padding.
        btnPublishStyle = new GUIStyle(GUI.skin.button)
        {
            fontSize = 13,
            fontStyle = FontStyle.Bold,
            padding = new RectOffset(16, 16, 6, 6),
            margin = new RectOffset(2, 2, 0, 0),
            border = new RectOffset(8, 8, 8, 8)
        };
        btnPublishStyle.normal.background = publishTex;
        btnPublishStyle.hover.background = publishHoverTex;
        btnPublishStyle.normal.textColor = Color.white;
        btnPublishStyle.hover.textColor = Color.white;

        labelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 12,
            alignment = TextAnchor.MiddleLeft,
            normal = { textColor = new Color(0.50f, 0.88f, 0.50f) }
        };

        setLabelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 14,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleLeft,
            normal = { textColor = new Color(0.82f, 0.82f, 0.95f) }
        };

        dimLabelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 11,
            alignment = TextAnchor.MiddleLeft,
            normal = { textColor = new Color(0.40f, 0.40f, 0.52f) }
        };

        countLabelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 12,
            alignment = TextAnchor.MiddleRight,
            normal = { textColor = new Color(0.50f, 0.58f, 0.72f) }
        };

        verLabelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 10,
            alignment = TextAnchor.MiddleRight,
            normal = { textColor = new Color(0.32f, 0.32f, 0.45f) }
        };
    }

    /// <summary>
    /// A solid single-colour texture, filled through one SetPixels call.
    /// </summary>
    static Texture2D MakeTex(int w, int h, Color c)
    {
        var pix = new Color[w * h];
        for (int i = 0; i < pix.Length; i++) { pix[i] = c; }
        var tex = new Texture2D(w, h);
        tex.SetPixels(pix);
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Texture rows start at the bottom, so row 0 gets the bottom colour and the last row reaches
    /// 51/52 of the way to the top colour for h = 52.
    /// </summary>
    static Texture2D MakeGradientTex(int w, int h, Color top, Color bottom)
    {
        var tex = new Texture2D(w, h);
        for (int y = 0; y < h; y++)
        {
            Color c = Color.Lerp(bottom, top, (float)y / h);
            for (int x = 0; x < w; x++) { tex.SetPixel(x, y, c); }
        }
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Pixels in each radius-by-radius corner square are kept only if they lie within radius of
    /// that corner's circle centre; every other pixel is filled solid.
    /// </summary>
    static Texture2D MakeRoundedTex(int w, int h, Color c, int radius)
    {
        var tex = new Texture2D(w, h);
        Color clear = new Color(0, 0, 0, 0);
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                bool inside = true;
                // Corner test for w = 32 and radius 6: the bottom-left centre is (6, 6), so pixel
                // (0, 0) gives 36 + 36 = 72 > 36 and is cleared, while (2, 2) gives 16 + 16 = 32
                // and is kept; the right-hand centres sit at x = w - radius - 1 = 25.
                if (x < radius && y < radius) { inside = ((radius - x) * (radius - x) + (radius - y) * (radius - y)) <= radius * radius; }
                else if (x >= w - radius && y < radius) { inside = ((x - (w - radius - 1)) * (x - (w - radius - 1)) + (radius - y) * (radius - y)) <= radius * radius; }
                else if (x < radius && y >= h - radius) { inside = ((radius - x) * (radius - x) + (y - (h - radius - 1)) * (y - (h - radius - 1))) <= radius * radius; }
                else if (x >= w - radius && y >= h - radius) { inside = ((x - (w - radius - 1)) * (x - (w - radius - 1)) + (y - (h - radius - 1)) * (y - (h - radius - 1))) <= radius * radius; }
                tex.SetPixel(x, y, inside ? c : clear);
            }
        }
        tex.Apply();
        return tex;
    }
}
