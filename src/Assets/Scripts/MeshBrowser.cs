/*
 * Shows a scaled IMGUI panel listing the meshes that WeldeVioSetManager holds for the login gate's
 * selected set, and places a chosen mesh into the map as a brick carrying that geometry. Opening
 * the panel or pressing refresh asks the set manager to fetch the list, and OnGUI reads whatever
 * list it holds. Each row offers Insert when an .obj for that id exists in the local workshop
 * cache, or Get, which runs DownloadAndInsert to fetch the bytes with the auth token, cache them
 * and import them. isDownloading and downloadingAssetId are shared between that coroutine and
 * OnGUI, and statusMsg reports the outcome for a few seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

public class MeshBrowser : MonoBehaviour
{
    public static MeshBrowser instance;
    private bool visible;
    private Vector2 scroll;
    private string statusMsg = "";
    /// <summary>
    /// True while DownloadAndInsert runs; OnGUI disables every row button meanwhile, so the panel
    /// starts one download at a time.
    /// </summary>
    private bool isDownloading;
    private int downloadingAssetId;
    private bool stylesInit;
    private GUIStyle panelStyle, headerStyle, labelStyle, descStyle, cellStyle, btnStyle, statusStyle;
    private GUIStyle refreshBtnStyle, closeBtnStyle;

    /// <summary>
    /// Folder under the project data path holding downloaded meshes as &lt;id&gt;.obj; e.g. id 42
    /// is stored as 42.obj here.
    /// </summary>
    private string cacheFolder;

    public bool IsVisible => visible;

    /// <summary>
    /// The list is refreshed only when the panel opens, not when it closes.
    /// </summary>
    public void Toggle()
    {
        visible = !visible;
        if (visible)
            RefreshMeshList();
    }

    void Awake()
    {
        // The first component claims the singleton slot; the cache folder is set and created for
        // every instance either way.
        if (instance != null) Destroy(this);
        else instance = this;
        cacheFolder = Application.dataPath + "/cache/workshop/";
        // CreateDirectory leaves an existing folder and its cached files in place, so this runs on
        // every start.
        Directory.CreateDirectory(cacheFolder);
    }

    void RefreshMeshList()
    {
        // A fetch is only requested for a selected set id above zero; otherwise the current list
        // is left as it is.
        if (WeldeVioLoginGate.instance == null) return;
        int setId = WeldeVioLoginGate.instance.SelectedSetId;
        if (setId > 0 && WeldeVioSetManager.instance != null)
            WeldeVioSetManager.instance.FetchMeshes(setId);
    }

    void OnGUI()
    {
        if (!visible) return;
        if (WeldeVioLoginGate.instance == null || WeldeVioLoginGate.instance.Phase != WeldeVioLoginGate.GatePhase.Ready) return;

        InitStyles();

        // Layout uses a 1080-pixel-high logical space; e.g. a 1440-pixel screen gives scale 1.33
        // and a 720-pixel screen 0.67, clamped to 0.5..3.
        float scale = Mathf.Clamp(Screen.height / 1080f, 0.5f, 3f);
        Matrix4x4 old = GUI.matrix;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1));
        // Dividing by scale gives logical size, so for any screen between 540 and 3240 pixels high
        // screenH comes out as 1080.
        float screenW = Screen.width / scale;
        float screenH = Screen.height / scale;

        float panelWidth = 280;
        float panelTop = 44 + 8; // toolsbar height + gap
        // Height is capped at 460; at 1080 logical pixels 1080 - 52 - 30 = 998, so the cap
        // applies.
        float panelHeight = Mathf.Min(screenH - panelTop - 30, 460);

        // The panel sits 16 logical pixels from the right edge and 60 from the top.
        GUILayout.BeginArea(new Rect(screenW - panelWidth - 16, 60, panelWidth, panelHeight), panelStyle);

        GUILayout.BeginHorizontal();
        GUILayout.Label("My Meshes", headerStyle);
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("↻", refreshBtnStyle, GUILayout.Width(24), GUILayout.Height(24)))
            RefreshMeshList();
        if (GUILayout.Button("X", closeBtnStyle, GUILayout.Width(24), GUILayout.Height(24)))
            visible = false;
        GUILayout.EndHorizontal();

        GUILayout.Space(4);

        if (!string.IsNullOrEmpty(statusMsg))
        {
            GUILayout.Label(statusMsg, statusStyle);
            GUILayout.Space(4);
        }

        // Read live from the set manager on every pass; a missing manager is treated like an empty
        // list.
        var meshes = WeldeVioSetManager.instance != null ? WeldeVioSetManager.instance.Meshes : null;
        if (meshes == null || meshes.Count == 0)
        {
            GUILayout.Space(12);
            GUILayout.Label("No meshes uploaded yet.\nUse the Mesh button in the toolbar to upload an .obj file.", descStyle);
        }
        else
        {
            scroll = GUILayout.BeginScrollView(scroll, GUILayout.ExpandHeight(true));

            for (int i = 0; i < meshes.Count; i++)
            {
                var mesh = meshes[i];
                // The cache check runs for each row on every GUI pass and decides between Insert
                // and Get.
                bool cached = File.Exists(cacheFolder + mesh.id + ".obj");

                GUILayout.BeginHorizontal(cellStyle);

                GUILayout.BeginVertical();
                GUILayout.Label($"Mesh #{mesh.id}", labelStyle);
                if (!string.IsNullOrEmpty(mesh.created_at))
                    GUILayout.Label(mesh.created_at.Length > 10 ? mesh.created_at.Substring(0, 10) : mesh.created_at, descStyle);
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();

                // Disables the button while any download runs; GUI.enabled is restored right after
                // so the rest of the panel stays active.
                GUI.enabled = !isDownloading;
                string btnLabel;
                // The row being downloaded shows "..." instead of its usual label.
                if (isDownloading && downloadingAssetId == mesh.id) btnLabel = "...";
                else if (cached) btnLabel = "Insert";
                else btnLabel = "Get";
                if (GUILayout.Button(btnLabel, btnStyle, GUILayout.Width(60), GUILayout.Height(26)))
                {
                    if (cached) InsertMeshFromCache(mesh.id);
                    else StartCoroutine(DownloadAndInsert(mesh.id));
                }
                GUI.enabled = true;

                GUILayout.EndHorizontal();
                GUILayout.Space(2);
            }

            GUILayout.EndScrollView();
        }

        GUILayout.EndArea();
        // Restores the matrix so GUI drawn after this panel is not scaled.
        GUI.matrix = old;
    }

    /// <summary>
    /// Sets the shared busy state, waits for WeldeVioAPI.DownloadBytes to report through its
    /// callback, then caches and imports the bytes. The busy flag clears before the 3-second wait,
    /// so buttons re-enable while the status text still shows.
    /// </summary>
    IEnumerator DownloadAndInsert(int assetId)
    {
        isDownloading = true;
        downloadingAssetId = assetId;
        statusMsg = $"Downloading mesh #{assetId}...";

        int setId = WeldeVioLoginGate.instance.SelectedSetId;
        bool ok = false;
        byte[] data = null;

        // The callback only copies the result into locals, and the checks run after the yield
        // returns; the status code is not used.
        yield return WeldeVioAPI.DownloadBytes($"v1/workshop/sets/{setId}/meshes/{assetId}", WeldeVioAuth.instance.Token,
            (success, bytes, code) =>
            {
                ok = success;
                data = bytes;
            });

        if (ok && data != null && data.Length > 0)
        {
            string path = cacheFolder + assetId + ".obj";
            // The bytes are cached before parsing, so the file stays cached even if the import
            // below returns null.
            File.WriteAllBytes(path, data);

            Mesh mesh = FastObjImporter.Instance.ImportFile(path);
            if (mesh != null)
            {
                InsertMeshIntoScene(mesh, assetId);
                statusMsg = $"Inserted mesh #{assetId}";
            }
            else
            {
                statusMsg = "Failed to parse mesh file";
            }
        }
        else
        {
            statusMsg = "Download failed";
        }

        isDownloading = false;
        yield return new WaitForSeconds(3f);
        statusMsg = "";
    }

    /// <summary>
    /// Imports from the cache; if the file is gone since OnGUI checked, it falls back to a
    /// download.
    /// </summary>
    void InsertMeshFromCache(int assetId)
    {
        string path = cacheFolder + assetId + ".obj";
        if (!File.Exists(path))
        {
            statusMsg = "Cache file missing — re-downloading";
            StartCoroutine(DownloadAndInsert(assetId));
            return;
        }

        Mesh mesh = FastObjImporter.Instance.ImportFile(path);
        if (mesh == null) { statusMsg = "Failed to parse cached mesh"; return; }

        InsertMeshIntoScene(mesh, assetId);
        statusMsg = $"Inserted mesh #{assetId}";
        StartCoroutine(ClearStatusAfterDelay(3f));
    }

    /// <summary>
    /// Creates a 1 x 1 x 1 cube brick at the camera target, then gives it the imported mesh with a
    /// plain white texture.
    /// </summary>
    void InsertMeshIntoScene(Mesh mesh, int assetId)
    {
        if (!EditorMain.instance.MapIsLoaded)
            EditorMain.instance.NewMap();

        Camera cam = MapBuilder.instance.mainCam;
        // Same placement as the shape picker: the raycast hit within 500 units, else 10 units
        // ahead through the screen centre, snapped to StudSnap with y kept at 0 or above.
        Vector3 target = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 10f));
        RaycastHit hit;
        if (Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, 500f))
            target = hit.point;

        float snap = SettingsManager.Settings.StudSnap;
        target.x = Mathf.Round(target.x / snap) * snap;
        target.y = Mathf.Round(target.y / snap) * snap;
        target.z = Mathf.Round(target.z / snap) * snap;
        if (target.y < 0f) target.y = 0f;

        Brick brick = new Brick();
        brick.Name = $"Mesh {assetId}";
        brick.Shape = Brick.ShapeType.cube;
        brick.BrickColor = new Color(0.64f, 0.64f, 0.64f);
        brick.Transparency = 1f;
        brick.CollisionEnabled = true;
        brick.Scale = new Vector3(1, 1, 1);
        brick.Position = target;
        brick.Rotation = 0;

        EditorUI.instance.ImportBrick(brick, true);

        Texture2D tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, Color.white);
        tex.Apply();

        // brickShape is only used after the brick has been imported above.
        brick.brickShape.SetAssetGameobject(mesh, tex);

        Debug.Log($"[MeshBrowser] Inserted mesh #{assetId} at {target}");
    }

    /// <summary>
    /// Clears the status after a delay; used on the cache path, while DownloadAndInsert does its
    /// own wait.
    /// </summary>
    IEnumerator ClearStatusAfterDelay(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        statusMsg = "";
    }

    void InitStyles()
    {
        // Built once, on the first GUI pass, because the styles copy GUI.skin.
        if (stylesInit) return;
        stylesInit = true;

        var bg = MakeTex(1, 1, new Color(0.10f, 0.10f, 0.16f, 0.96f));
        var cellBg = MakeTex(1, 1, new Color(0.14f, 0.14f, 0.22f, 0.9f));
        var btnBg = MakeTex(1, 1, new Color(0.20f, 0.44f, 0.82f, 1f));
        var btnHoverBg = MakeTex(1, 1, new Color(0.25f, 0.50f, 0.88f, 1f));
        var iconBg = MakeTex(1, 1, new Color(0.15f, 0.15f, 0.22f, 0.8f));
        var iconHoverBg = MakeTex(1, 1, new Color(0.22f, 0.22f, 0.30f, 0.9f));

        panelStyle = new GUIStyle(GUI.skin.box) { normal = { background = bg }, padding = new RectOffset(10, 10, 10, 10) };
        headerStyle = new GUIStyle(GUI.skin.label) { fontSize = 15, fontStyle = FontStyle.Bold, normal = { textColor = Color.white } };
        labelStyle = new GUIStyle(GUI.skin.label) { fontSize = 12, normal = { textColor = new Color(0.82f, 0.82f, 0.95f) } };
        descStyle = new GUIStyle(GUI.skin.label) { fontSize = 10, normal = { textColor = new Color(0.50f, 0.50f, 0.60f) }, wordWrap = true };
        cellStyle = new GUIStyle(GUI.skin.box) { normal = { background = cellBg }, padding = new RectOffset(8, 8, 6, 6), margin = new RectOffset(0, 0, 1, 1) };
        statusStyle = new GUIStyle(GUI.skin.label) { fontSize = 11, normal = { textColor = new Color(0.50f, 0.88f, 0.50f) } };

        btnStyle = new GUIStyle(GUI.skin.button) { fontSize = 11, fontStyle = FontStyle.Bold, padding = new RectOffset(8, 8, 4, 4) };
        // Setting background textures replaces the skin's button images, so row buttons show as
        // flat blue and lighten on hover.
        btnStyle.normal.background = btnBg;
        btnStyle.hover.background = btnHoverBg;
        btnStyle.normal.textColor = Color.white;
        btnStyle.hover.textColor = Color.white;

        refreshBtnStyle = new GUIStyle(GUI.skin.button) { fontSize = 14, padding = new RectOffset(2, 2, 2, 2) };
        refreshBtnStyle.normal.background = iconBg;
        refreshBtnStyle.hover.background = iconHoverBg;
        refreshBtnStyle.normal.textColor = new Color(0.7f, 0.7f, 0.8f);
        refreshBtnStyle.hover.textColor = Color.white;

        // The close button copies the refresh button's look.
        closeBtnStyle = new GUIStyle(refreshBtnStyle);
    }

    /// <summary>
    /// Fills a w x h texture with one colour; 1 x 1 is enough for a flat background that GUI
    /// stretches.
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
