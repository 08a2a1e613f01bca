/*
 * Draws an in-game panel with Unity's immediate-mode GUI for signing in, listing, creating and
 * editing sets, and publishing the loaded map into a chosen set. The single mode field decides
 * which screen OnGUI draws each frame, and Update, Toggle, button clicks and async callbacks move
 * it between screens. Sign-in, set fetching, updates and uploads go through the WeldeVioAuth and
 * WeldeVioSetManager singletons, whose status and error strings are shown back in the panel.
 * Publishing serializes the loaded map with ExportMapToBytes into a line-based text format, then
 * hands the bytes to the set manager's upload, whose callback sets a timed status message.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public class WeldeVioPanel : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; any later copy of this component removes itself, so this
    /// points at one panel.
    /// </summary>
    public static WeldeVioPanel instance;

    // ─── UI state ─────────────────────────────────────────────────────
    private float _sw, _sh;
    /// <summary>
    /// Selects the screen OnGUI draws; None means nothing is drawn at all.
    /// </summary>
    private PanelMode mode = PanelMode.None;

    // Login
    private string inputUsername = "";
    private string inputPassword = "";

    // Set creation
    private string newSetName = "";
    private string newSetDescription = "";

    // Set editing
    private int editSetId = -1;
    private string editSetName = "";
    private string editSetDescription = "";
    /// <summary>
    /// Reset to true each time Edit is pressed, not read from the set, so Save Changes sends true
    /// unless the toggle is switched off first.
    /// </summary>
    private bool editSetActive = true;

    // Scroll
    private Vector2 setListScroll;

    // Publish feedback
    private string publishStatus = "";
    /// <summary>
    /// Seconds left before publishStatus is cleared by Update; zero or less means the message stays
    /// until something else replaces it.
    /// </summary>
    private float publishStatusTimer = 0f;

    // Styles
    private bool stylesInit = false;
    private GUIStyle panelStyle, headerStyle, labelStyle, errorStyle;
    private GUIStyle btnStyle, btnActiveStyle, statusStyle, sectionStyle;

    private enum PanelMode { None, Login, SetManager, SetEditor, CreateSet }

    // ─── MonoBehaviour ─────────────────────────────────────────────────

    private void Awake()
    {
        // Destroy(this) removes only this component, not its GameObject.
        if (instance == null) { instance = this; }
        else { Destroy(this); }
    }

    /// <summary>
    /// Handles the F8 shortcut and counts down the publish status message.
    /// </summary>
    private void Update()
    {
        // F8 = toggle the set manager panel (only when editor has login gate passed)
        if (Input.GetKeyDown(KeyCode.F8))
        {
            // F8 does nothing until the login gate reports Ready.
            if (WeldeVioLoginGate.instance != null &&
                WeldeVioLoginGate.instance.Phase == WeldeVioLoginGate.GatePhase.Ready)
            {
                // Any manager-side screen closes on F8; from None or Login it opens the set
                // manager, but only if already logged in, so F8 never opens the login screen.
                if (mode == PanelMode.SetManager || mode == PanelMode.SetEditor || mode == PanelMode.CreateSet)
                {
                    mode = PanelMode.None;
                }
                else if (WeldeVioAuth.instance != null && WeldeVioAuth.instance.IsLoggedIn)
                {
                    mode = PanelMode.SetManager;
                    // A fresh fetch is started each time the manager opens so the list reflects
                    // the server.
                    WeldeVioSetManager.instance?.FetchSets();
                }
            }
        }

        // Publish status timer
        if (publishStatusTimer > 0f)
        {
            // Example: after a 3 s message, about 180 frames at 60 fps bring the timer to zero and
            // the text is cleared.
            publishStatusTimer -= Time.deltaTime;
            if (publishStatusTimer <= 0f) publishStatus = "";
        }
    }

    /// <summary>Called by the editor to toggle the panel open/closed.</summary>
    public void Toggle()
    {
        // Unlike F8, Toggle closes from any open screen, including Login.
        if (mode != PanelMode.None) { mode = PanelMode.None; return; }

        // If not logged in, show login first
        if (WeldeVioAuth.instance != null && WeldeVioAuth.instance.IsLoggedIn)
        {
            mode = PanelMode.SetManager;
            WeldeVioSetManager.instance?.FetchSets();
        }
        else
        {
            mode = PanelMode.Login;
        }
    }

    // ─── OnGUI ─────────────────────────────────────────────────────────

    private void OnGUI()
    {
        // Skipping early also avoids creating styles until the panel is first shown.
        if (mode == PanelMode.None) return;

        // Styles are built here rather than in Awake because they copy GUI.skin, which Unity only
        // allows inside OnGUI.
        InitStyles();
        // Scales the GUI so layouts designed for a 1080-pixel-high screen keep their proportions;
        // a 2160-pixel screen gives scale 2, a 400-pixel screen is clamped to 0.5.
        float scale = Mathf.Clamp(Screen.height / 1080f, 0.5f, 3f);
        Matrix4x4 orig = GUI.matrix;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1));
        // With scale 2 on a 3840x2160 screen the virtual size is 1920x1080, the space every fixed
        // panel width is centred in.
        _sw = Screen.width / scale;
        _sh = Screen.height / scale;

        switch (mode)
        {
            case PanelMode.Login: DrawLogin(); break;
            case PanelMode.SetManager: DrawSetManager(); break;
            case PanelMode.SetEditor: DrawSetEditor(); break;
            case PanelMode.CreateSet: DrawCreateSet(); break;
        }

        // The matrix is restored so GUI drawn by other components afterwards is not scaled.
        GUI.matrix = orig;
    }

    // ─── Panel: Login ──────────────────────────────────────────────────

    private void DrawLogin()
    {
        // The login screen is the only one that also dims the whole screen behind its panel.
        float pw = 380f, ph = 340f;
        Rect r = CenterRect(pw, ph);

        GUI.Box(new Rect(0, 0, _sw, _sh), "", panelStyle); // dim backdrop
        GUILayout.BeginArea(r, panelStyle);

        GUILayout.Label("WeldeVio Workshop", headerStyle);
        GUILayout.Space(4f);
        GUILayout.Label("Sign in to manage your sets", labelStyle);
        GUILayout.Space(16f);

        GUILayout.Label("Username", labelStyle);
        inputUsername = GUILayout.TextField(inputUsername, GUILayout.Height(26f));
        GUILayout.Space(6f);

        GUILayout.Label("Password", labelStyle);
        inputPassword = GUILayout.PasswordField(inputPassword, '*', GUILayout.Height(26f));

        GUILayout.Space(12f);

        var auth = WeldeVioAuth.instance;
        // auth may be null, so the null-conditional access yields null and both message labels are
        // skipped.
        if (!string.IsNullOrEmpty(auth?.LoginError))
        {
            GUILayout.Label(auth.LoginError, errorStyle);
            GUILayout.Space(4f);
        }
        if (!string.IsNullOrEmpty(auth?.LoginStatus))
        {
            GUILayout.Label(auth.LoginStatus, labelStyle);
            GUILayout.Space(4f);
        }

        // The button is disabled with no auth instance or while a login is in flight, which
        // prevents a second Login call and a second waiting coroutine.
        GUI.enabled = auth != null && !auth.IsLoggingIn;
        if (GUILayout.Button(auth != null && auth.IsLoggingIn ? "Logging in..." : "Sign In", btnStyle, GUILayout.Height(36f)))
        {
            // Empty username or password makes the click do nothing, with no message shown.
            if (!string.IsNullOrEmpty(inputUsername) && !string.IsNullOrEmpty(inputPassword))
            {
                auth.Login(inputUsername, inputPassword);
                StartCoroutine(WaitForLogin());
            }
        }
        // GUI.enabled is global state and would otherwise disable every control drawn after this
        // point.
        GUI.enabled = true;

        GUILayout.Space(8f);
        if (GUILayout.Button("Cancel", GUILayout.Height(28f)))
        {
            mode = PanelMode.None;
        }

        GUILayout.EndArea();
    }

    /// <summary>
    /// Polls once per frame until the auth request finishes, then moves to the set manager only on
    /// success.
    /// </summary>
    private IEnumerator WaitForLogin()
    {
        while (WeldeVioAuth.instance.IsLoggingIn) yield return null;
        // On failure the mode stays Login and the LoginError set by auth is shown on the next
        // frame.
        if (WeldeVioAuth.instance.IsLoggedIn && mode == PanelMode.Login) // not if the user cancelled meanwhile
        {
            // The password is cleared only after a successful sign-in; a failed attempt keeps it
            // for retry.
            inputPassword = ""; // clear password
            mode = PanelMode.SetManager;
            WeldeVioSetManager.instance?.FetchSets();
        }
    }

    // ─── Panel: Set Manager ────────────────────────────────────────────

    private void DrawSetManager()
    {
        // Draws the list of sets with refresh, create, edit and publish actions.
        float pw = 460f, ph = 500f;
        Rect r = CenterRect(pw, ph);
        GUILayout.BeginArea(r, panelStyle);

        // Header
        GUILayout.BeginHorizontal();
        GUILayout.Label("My Sets — " + WeldeVioAuth.instance.Username, headerStyle);
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("Logout", GUILayout.Width(60f), GUILayout.Height(24f)))
        {
            // Logout sends the user back to the login screen rather than closing the panel.
            WeldeVioAuth.instance.Logout();
            mode = PanelMode.Login;
        }
        if (GUILayout.Button("X", GUILayout.Width(28f), GUILayout.Height(24f)))
            mode = PanelMode.None;
        GUILayout.EndHorizontal();

        GUILayout.Space(8f);

        // Toolbar
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Refresh", btnStyle, GUILayout.Height(28f)))
            WeldeVioSetManager.instance.FetchSets();
        if (GUILayout.Button("+ New Set", btnActiveStyle, GUILayout.Height(28f)))
        {
            // Create fields are emptied on each entry so a previous draft never reappears.
            newSetName = "";
            newSetDescription = "";
            mode = PanelMode.CreateSet;
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(6f);

        // Status
        var setMgr = WeldeVioSetManager.instance;
        // Status, error and publish messages are independent and can all show at once.
        if (!string.IsNullOrEmpty(setMgr.LastStatus))
            GUILayout.Label(setMgr.LastStatus, statusStyle);
        if (!string.IsNullOrEmpty(setMgr.LastError))
            GUILayout.Label(setMgr.LastError, errorStyle);
        if (!string.IsNullOrEmpty(publishStatus))
            GUILayout.Label(publishStatus, statusStyle);

        GUILayout.Space(4f);

        // Set list
        setListScroll = GUILayout.BeginScrollView(setListScroll, GUILayout.ExpandHeight(true));
        // The empty hint is hidden while a fetch is running so it does not flash before results
        // arrive.
        if (setMgr.Sets.Count == 0 && !setMgr.IsFetching)
            GUILayout.Label("No sets found. Create one!", labelStyle);

        for (int i = 0; i < setMgr.Sets.Count; i++)
        {
            var set = setMgr.Sets[i];
            GUILayout.BeginVertical(sectionStyle);
            GUILayout.BeginHorizontal();
            GUILayout.Label($"[{set.id}] {set.name}", labelStyle, GUILayout.ExpandWidth(true));
            if (GUILayout.Button("Edit", GUILayout.Width(50f), GUILayout.Height(22f)))
            {
                // Edit copies the set's values into separate edit fields; nothing changes on the
                // set itself until Save Changes succeeds.
                editSetId = set.id;
                editSetName = set.name ?? "";
                editSetDescription = set.description ?? "";
                editSetActive = true;
                mode = PanelMode.SetEditor;
            }
            if (GUILayout.Button("Publish", btnActiveStyle, GUILayout.Width(70f), GUILayout.Height(22f)))
            {
                // Publishing from the list uses the set's current name in the status text.
                PublishCurrentMap(set.id, set.name);
            }
            GUILayout.EndHorizontal();
            // Descriptions longer than 80 characters are cut; a 100-character description shows
            // its first 80 characters followed by "...".
            if (!string.IsNullOrEmpty(set.description))
                GUILayout.Label(set.description.Length > 80 ? set.description.Substring(0, 80) + "..." : set.description,
                    new GUIStyle(GUI.skin.label) { fontSize = 11, normal = { textColor = new Color(0.6f, 0.6f, 0.7f) } });
            GUILayout.EndVertical();
            GUILayout.Space(3f);
        }

        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    // ─── Panel: Set Editor ─────────────────────────────────────────────

    private void DrawSetEditor()
    {
        // Edits the set chosen in the list; editSetId must have been set by that Edit button.
        float pw = 420f, ph = 380f;
        Rect r = CenterRect(pw, ph);
        GUILayout.BeginArea(r, panelStyle);

        GUILayout.BeginHorizontal();
        GUILayout.Label($"Edit Set #{editSetId}", headerStyle);
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("X", GUILayout.Width(28f), GUILayout.Height(24f)))
            mode = PanelMode.SetManager;
        GUILayout.EndHorizontal();

        GUILayout.Space(12f);
        GUILayout.Label("Set Name", labelStyle);
        editSetName = GUILayout.TextField(editSetName, GUILayout.Height(26f));

        GUILayout.Space(8f);
        GUILayout.Label("Description", labelStyle);
        editSetDescription = GUILayout.TextArea(editSetDescription, GUILayout.Height(80f));

        GUILayout.Space(8f);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Active (Public)", labelStyle, GUILayout.Width(120f));
        editSetActive = GUILayout.Toggle(editSetActive, editSetActive ? "Yes" : "No");
        GUILayout.EndHorizontal();

        GUILayout.Space(12f);
        var setMgr = WeldeVioSetManager.instance;
        if (!string.IsNullOrEmpty(setMgr.LastError)) GUILayout.Label(setMgr.LastError, errorStyle);
        if (!string.IsNullOrEmpty(setMgr.LastStatus)) GUILayout.Label(setMgr.LastStatus, statusStyle);

        GUILayout.Space(8f);
        GUILayout.BeginHorizontal();
        // Save is disabled while an update request is running, so only one update is sent at a
        // time.
        GUI.enabled = !setMgr.IsUpdating;
        if (GUILayout.Button("Save Changes", btnActiveStyle, GUILayout.Height(32f)))
        {
            // The callback returns to the list only on success; on failure the editor stays open
            // with the manager's LastError shown.
            setMgr.UpdateSet(editSetId, editSetName, editSetDescription, editSetActive,
                (ok) => { if (ok) mode = PanelMode.SetManager; });
        }
        GUI.enabled = true;
        if (GUILayout.Button("Publish Map Here", btnStyle, GUILayout.Height(32f)))
        {
            // Publishes under the name typed in the editor, even if it has not been saved yet.
            PublishCurrentMap(editSetId, editSetName);
        }
        if (GUILayout.Button("Back", GUILayout.Height(32f)))
            mode = PanelMode.SetManager;
        GUILayout.EndHorizontal();

        GUILayout.EndArea();
    }

    // ─── Panel: Create Set ─────────────────────────────────────────────

    private void DrawCreateSet()
    {
        // Builds the create form; a new set is made only through the set manager's CreateSet.
        float pw = 400f, ph = 300f;
        Rect r = CenterRect(pw, ph);
        GUILayout.BeginArea(r, panelStyle);

        GUILayout.Label("Create New Set", headerStyle);
        GUILayout.Space(12f);
        GUILayout.Label("Set Name", labelStyle);
        newSetName = GUILayout.TextField(newSetName, GUILayout.Height(26f));
        GUILayout.Space(8f);
        GUILayout.Label("Description", labelStyle);
        newSetDescription = GUILayout.TextArea(newSetDescription, GUILayout.Height(80f));

        GUILayout.Space(12f);
        var setMgr = WeldeVioSetManager.instance;
        if (!string.IsNullOrEmpty(setMgr.LastError)) GUILayout.Label(setMgr.LastError, errorStyle);
        if (!string.IsNullOrEmpty(setMgr.LastStatus)) GUILayout.Label(setMgr.LastStatus, statusStyle);

        GUILayout.Space(8f);
        GUILayout.BeginHorizontal();
        // Create stays disabled until the name has at least three characters, e.g. "ab" cannot be
        // submitted but "abc" can.
        GUI.enabled = !setMgr.IsCreating && newSetName.Length >= 3;
        if (GUILayout.Button("Create", btnActiveStyle, GUILayout.Height(32f)))
        {
            setMgr.CreateSet(newSetName, newSetDescription, (ok, id) =>
            {
                // The returned id is not used; the list picks up the new set when it is next
                // fetched.
                if (ok) mode = PanelMode.SetManager;
            });
        }
        GUI.enabled = true;
        if (GUILayout.Button("Cancel", GUILayout.Height(32f)))
            mode = PanelMode.SetManager;
        GUILayout.EndHorizontal();

        GUILayout.EndArea();
    }

    // ─── Publish helper ────────────────────────────────────────────────

    private void PublishCurrentMap(int setId, string setName)
    {
        // Checks run in order: a map must be loaded, no upload may be running, and export must
        // produce bytes; each failure sets a short message and returns without uploading.
        if (!EditorMain.instance.MapIsLoaded)
        {
            publishStatus = "No map loaded!";
            publishStatusTimer = 3f;
            return;
        }

        var setMgr = WeldeVioSetManager.instance;
        if (setMgr.IsUploading)
        {
            publishStatus = "Already uploading...";
            publishStatusTimer = 2f;
            return;
        }

        // ExportMapToBytes returns null when serialization throws, which ends here as "Export
        // failed!".
        byte[] data = ExportMapToBytes(EditorMain.instance.LoadedMap);
        if (data == null || data.Length == 0)
        {
            publishStatus = "Export failed!";
            publishStatusTimer = 3f;
            return;
        }

        // A map without a name is uploaded as "map.brk".
        string fileName = (EditorMain.instance.LoadedMap.Name ?? "map") + ".brk";
        publishStatus = $"Publishing to '{setName}'...";
        // The long timer keeps the in-progress message visible while the upload runs; the callback
        // replaces it with a 4 s result message.
        publishStatusTimer = 30f;

        setMgr.UploadBrk(setId, data, fileName, (ok) =>
        {
            publishStatus = ok ? $"Published to '{setName}'!" : "Publish failed!";
            publishStatusTimer = 4f;
        });
    }

    /// <summary>
    /// Serializes a map as UTF-8 text: a fixed header line, a blank line, five scene lines, a blank
    /// line, then one line per brick with tab-indented +KEY lines, then team blocks. Numbers use
    /// the invariant culture so decimals always use a dot whatever the machine's locale.
    /// </summary>
    public static byte[] ExportMapToBytes(Map map)
    {
        try
        {
            // StreamWriter with Encoding.UTF8 writes a byte order mark at the start of the stream,
            // so the returned bytes begin with it.
            using (MemoryStream ms = new MemoryStream())
            using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))
            {
                string versionString = "B R I C K  B I T  W O R K S H O P  V1.1.3";
                sw.WriteLine(versionString);
                sw.WriteLine();

                // Header
                sw.WriteLine(map.AmbientColor.b.ToString(CultureInfo.InvariantCulture) + " " + map.AmbientColor.g.ToString(CultureInfo.InvariantCulture) + " " + map.AmbientColor.r.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(map.BaseplateColor.b.ToString(CultureInfo.InvariantCulture) + " " + map.BaseplateColor.g.ToString(CultureInfo.InvariantCulture) + " " + map.BaseplateColor.r.ToString(CultureInfo.InvariantCulture) + " 1");
                sw.WriteLine(map.SkyColor.r.ToString(CultureInfo.InvariantCulture) + " " + map.SkyColor.g.ToString(CultureInfo.InvariantCulture) + " " + map.SkyColor.b.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(map.BaseplateSize.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine(map.SunIntensity.ToString(CultureInfo.InvariantCulture));
                sw.WriteLine();

                // Bricks
                for (int i = 0; i < map.Bricks.Count; i++)
                {
                    Brick b = map.Bricks[i];
                    // Scale has its Y and Z swapped and is corrected with the negated rotation;
                    // the position is then converted using that corrected scale, so scale must be
                    // computed first.
                    Vector3 correctedScale = Utils.BB.CorrectScale(Utils.Math.SwapYZ(b.Scale), b.Rotation * -1);
                    Vector3 bbPos = Utils.BB.ToBB(b.Position, correctedScale);

                    string line = bbPos.x.ToString(CultureInfo.InvariantCulture) + " " +
                                  bbPos.y.ToString(CultureInfo.InvariantCulture) + " " +
                                  bbPos.z.ToString(CultureInfo.InvariantCulture) + " " +
                                  correctedScale.x.ToString(CultureInfo.InvariantCulture) + " " +
                                  correctedScale.y.ToString(CultureInfo.InvariantCulture) + " " +
                                  correctedScale.z.ToString(CultureInfo.InvariantCulture) + " " +
                                  b.BrickColor.r.ToString(CultureInfo.InvariantCulture) + " " +
                                  b.BrickColor.g.ToString(CultureInfo.InvariantCulture) + " " +
                                  b.BrickColor.b.ToString(CultureInfo.InvariantCulture) + " " +
                                  b.Transparency.ToString(CultureInfo.InvariantCulture);
                    sw.WriteLine(line);

                    // Every brick gets a +NAME line; the other tagged lines appear only when they
                    // differ from the default.
                    sw.WriteLine("\t+NAME " + b.Name);
                    // Rotation is written negated, matching the negation used for the scale
                    // correction above.
                    if (b.Rotation != 0) sw.WriteLine("\t+ROT " + (b.Rotation * -1).ToString(CultureInfo.InvariantCulture));
                    if (b.Shape != Brick.ShapeType.cube) sw.WriteLine("\t+SHAPE " + b.Shape.ToString());
                    if (!b.CollisionEnabled) sw.WriteLine("\t+NOCOLLISION");
                    if (!string.IsNullOrEmpty(b.Model)) sw.WriteLine("\t+MODEL " + b.Model);
                    if (b.Clickable)
                    {
                        string clickLine = "\t+CLICKABLE";
                        // A click distance of zero or less writes a bare +CLICKABLE with no
                        // number.
                        if (b.ClickDistance > 0) clickLine += " " + b.ClickDistance.ToString(CultureInfo.InvariantCulture);
                        sw.WriteLine(clickLine);
                    }
                }

                // Teams
                if (EditorUI.instance != null)
                {
                    for (int i = 0; i < EditorUI.instance.Teams.Count; i++)
                    {
                        sw.WriteLine(">TEAM " + EditorUI.instance.Teams[i].TeamName);
                        Color tc = EditorUI.instance.Teams[i].TeamColor;
                        sw.WriteLine("\t+COLOR " + tc.r.ToString(CultureInfo.InvariantCulture) + " " + tc.g.ToString(CultureInfo.InvariantCulture) + " " + tc.b.ToString(CultureInfo.InvariantCulture));
                    }
                }

                // The writer buffers internally, so without this flush ToArray would miss the last
                // lines.
                sw.Flush();
                return ms.ToArray();
            }
        }
        catch (Exception e)
        {
            // Any exception during serialization is logged and turned into a null result rather
            // than thrown to the caller.
            Debug.LogError("[WeldeVioPanel] Export failed: " + e.Message);
            return null;
        }
    }

    // ─── Styles ────────────────────────────────────────────────────────

    private Rect CenterRect(float w, float h)
    {
        // Centres a w by h rect in virtual units; with a 1920-wide virtual screen a 380-wide panel
        // starts at x = 960 - 190 = 770.
        return new Rect(_sw / 2f - w / 2f, _sh / 2f - h / 2f, w, h);
    }

    private void InitStyles()
    {
        // Styles and their textures are created once and reused on every later frame.
        if (stylesInit) return;
        stylesInit = true;

        Texture2D bg = MakeTex(1, 1, new Color(0.10f, 0.10f, 0.16f, 0.97f));
        Texture2D panelBg = MakeTex(1, 1, new Color(0.15f, 0.15f, 0.22f, 0.9f));
        Texture2D btnNorm = MakeTex(1, 1, new Color(0.25f, 0.25f, 0.35f, 1f));
        Texture2D btnHov = MakeTex(1, 1, new Color(0.30f, 0.30f, 0.42f, 1f));
        Texture2D btnAct = MakeTex(1, 1, new Color(0.22f, 0.55f, 0.95f, 1f));
        Texture2D btnActH = MakeTex(1, 1, new Color(0.18f, 0.45f, 0.85f, 1f));

        panelStyle = new GUIStyle(GUI.skin.box);
        panelStyle.normal.background = bg;
        panelStyle.padding = new RectOffset(20, 20, 20, 20);

        headerStyle = new GUIStyle(GUI.skin.label);
        headerStyle.fontSize = 18;
        headerStyle.fontStyle = FontStyle.Bold;
        headerStyle.normal.textColor = Color.white;

        labelStyle = new GUIStyle(GUI.skin.label);
        labelStyle.fontSize = 13;
        labelStyle.normal.textColor = new Color(0.75f, 0.75f, 0.85f);

        errorStyle = new GUIStyle(GUI.skin.label);
        errorStyle.fontSize = 13;
        errorStyle.normal.textColor = new Color(1f, 0.4f, 0.4f);

        statusStyle = new GUIStyle(GUI.skin.label);
        statusStyle.fontSize = 12;
        statusStyle.normal.textColor = new Color(0.4f, 0.9f, 0.5f);

        btnStyle = new GUIStyle(GUI.skin.button);
        btnStyle.normal.background = btnNorm;
        btnStyle.hover.background = btnHov;
        btnStyle.normal.textColor = new Color(0.85f, 0.85f, 0.95f);
        btnStyle.hover.textColor = Color.white;
        btnStyle.fontSize = 13;

        btnActiveStyle = new GUIStyle(GUI.skin.button);
        btnActiveStyle.normal.background = btnAct;
        btnActiveStyle.hover.background = btnActH;
        btnActiveStyle.normal.textColor = Color.white;
        btnActiveStyle.hover.textColor = Color.white;
        btnActiveStyle.fontSize = 13;
        btnActiveStyle.fontStyle = FontStyle.Bold;

        sectionStyle = new GUIStyle(GUI.skin.box);
        sectionStyle.normal.background = panelBg;
        sectionStyle.padding = new RectOffset(8, 8, 6, 6);
    }

    /// <summary>
    /// Fills a w by h texture with one colour; the 1x1 textures above are stretched by GUIStyle to
    /// fill each background.
    /// </summary>
    private static Texture2D MakeTex(int w, int h, Color col)
    {
        Color[] pix = new Color[w * h];
        for (int i = 0; i < pix.Length; i++) pix[i] = col;
        Texture2D t = new Texture2D(w, h);
        // Apply uploads the pixels set by SetPixels, which otherwise would not show when drawn.
        t.SetPixels(pix); t.Apply(); return t;
    }
}
