/*
 * Gates the editor behind a sign-in and set-selection flow drawn with immediate-mode GUI, moving
 * Phase from Login to SetPicker to Ready. Start waits for WorkshopUpdater to finish checking and
 * for WeldeVioAuth to settle, then skips the sign-in panel if a session already exists. While
 * Phase is not Ready, Update keeps the editor sidebar hidden and the main canvas off, and OnGUI
 * draws the screen for the current phase over a dimmed backdrop. Opening or creating a set fetches
 * its scripts, downloads its map into EditorMain, and only then sets Phase to Ready and restores
 * the canvas; ReturnToSetPicker sends the flow back to the picker.
 */
using System.Collections;
using UnityEngine;

public class WeldeVioLoginGate : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; a later duplicate removes its own component and leaves
    /// this value unchanged.
    /// </summary>
    public static WeldeVioLoginGate instance;

    /// <summary>
    /// OnGUI draws one screen for each phase except Ready, where it draws nothing and the editor's
    /// own canvas takes over.
    /// </summary>
    public enum GatePhase { Login, NoMembership, SetPicker, Ready }
    public GatePhase Phase { get; private set; } = GatePhase.Login;
    /// <summary>
    /// Zero until a set is chosen, and reset to zero by ReturnToSetPicker; SelectSet writes it
    /// before the map download starts, so it already holds the new id while Phase is still
    /// SetPicker.
    /// </summary>
    public int SelectedSetId { get; private set; } = 0;
    public string SelectedSetName { get; private set; } = "";

    /// <summary>
    /// Toggled by the "+ Create New Set" button to show or hide the inline creation form.
    /// </summary>
    private bool showCreateSet = false;
    private Vector2 setScroll;

    /// <summary>
    /// Text field contents must live in fields because IMGUI returns the edited string on each
    /// OnGUI call; inputPass is cleared once a login succeeds.
    /// </summary>
    private string inputUser = "";
    private string inputPass = "";
    private string newSetName = "";
    private string newSetDesc = "";
    /// <summary>
    /// Set for the whole of DownloadAndLoadSet so SelectSet ignores further Open or Create results
    /// until the current map has loaded.
    /// </summary>
    private bool isLoadingMap = false;
    private string loadingStatus = "";

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroys only this component, not the GameObject it sits on.
            Destroy(this);
        }
    }

    void Start()
    {
        StartCoroutine(WaitForAuthRestore());
    }

    /// <summary>
    /// When no WorkshopUpdater exists, both updater checks are skipped; when one exists and
    /// finishes in any state other than UpToDate, the coroutine stops and the gate stays on Login
    /// without drawing.
    /// </summary>
    IEnumerator WaitForAuthRestore()
    {
        while (WorkshopUpdater.instance != null && WorkshopUpdater.instance.State == WorkshopUpdater.UpdateState.Checking)
        {
            yield return null;
        }
        if (WorkshopUpdater.instance != null && WorkshopUpdater.instance.State != WorkshopUpdater.UpdateState.UpToDate)
        {
            yield break;
        }
        // After a half-second pause, a non-empty LoginStatus is treated as auth work still in
        // progress and waited out frame by frame.
        yield return new WaitForSeconds(0.5f);
        while (WeldeVioAuth.instance != null && !string.IsNullOrEmpty(WeldeVioAuth.instance.LoginStatus))
        {
            yield return null;
        }
        // If no session is present, Phase stays Login and the sign-in panel is shown.
        if (WeldeVioAuth.instance != null && WeldeVioAuth.instance.IsLoggedIn)
        {
            GoToPostLogin();
        }
    }

    void GoToPostLogin()
    {
        // Phase changes before FetchSets, so the picker draws on the next OnGUI with whatever list
        // the manager holds while the fetch runs.
        Phase = GatePhase.SetPicker;
        if (WeldeVioSetManager.instance != null)
        {
            WeldeVioSetManager.instance.FetchSets();
        }
    }

    void Update()
    {
        // These states are reapplied every frame rather than once, so the sidebar and canvas
        // return to them even if something else turns them back on.
        if (Phase != GatePhase.Ready)
        {
            // Always hide sidebar during login/set picker
            bool confirmOpen = EditorUI.instance != null && EditorUI.instance.ConfirmationMenu != null
                && EditorUI.instance.ConfirmationMenu.activeSelf;
            if (EditorUI.instance != null && EditorUI.instance.Sidebar != null)
            {
                EditorUI.instance.Sidebar.SetActive(false);
            }
            // Hide UI during login flow unless a confirmation dialog is open
            if (EditorUI.instance != null && EditorUI.instance.MainCanvas != null && !confirmOpen)
            {
                EditorUI.instance.MainCanvas.enabled = false;
            }
            // Allow clicks through to any open confirmation dialog popup
            if (EditorUI.instance != null && EditorUI.instance.MainCanvas != null && confirmOpen)
            {
                EditorUI.instance.MainCanvas.enabled = true;
            }
        }
        else
        {
            // In Ready the canvas is re-enabled only when found disabled, and the sidebar is kept
            // off in every phase.
            if (EditorUI.instance != null && EditorUI.instance.MainCanvas != null && !EditorUI.instance.MainCanvas.enabled)
            {
                EditorUI.instance.MainCanvas.enabled = true;
            }
            // Keep sidebar hidden
            if (EditorUI.instance != null && EditorUI.instance.Sidebar != null && EditorUI.instance.Sidebar.activeSelf)
            {
                EditorUI.instance.Sidebar.SetActive(false);
            }
        }
    }

    void OnGUI()
    {
        if (Phase == GatePhase.Ready)
        {
            return;
        }
        // Nothing is drawn while a WorkshopUpdater exists and is not UpToDate.
        if (WorkshopUpdater.instance != null && WorkshopUpdater.instance.State != WorkshopUpdater.UpdateState.UpToDate)
        {
            return;
        }

        // Style creation reads GUI.skin, which Unity only allows inside OnGUI, so it happens here
        // rather than in Awake or Start.
        InitStyles();

        // Drawn first so the panel lays over it; with bgStyle's 0.96 alpha the editor behind is
        // almost fully covered.
        GUI.Box(new Rect(0, 0, Screen.width, Screen.height), "", bgStyle);

        switch (Phase)
        {
            case GatePhase.Login:
                DrawLoginGate();
                break;
            case GatePhase.NoMembership:
                DrawNoMembership();
                break;
            case GatePhase.SetPicker:
                DrawSetPicker();
                break;
        }
    }

    // ---- Login Screen ----

    void DrawLoginGate()
    {
        float panelW = 400;
        float panelH = 380;
        // Centres the panel: on a 1920x1080 screen the 400x380 area starts at x = 960 - 200 = 760
        // and y = 540 - 190 = 350.
        GUILayout.BeginArea(new Rect((Screen.width / 2f) - (panelW / 2f), (Screen.height / 2f) - (panelH / 2f), panelW, panelH), panelStyle);

        GUILayout.Label("WeldeVio-Workshop", headerStyle);
        GUILayout.Space(4);
        GUILayout.Label("Sign in to get started", subtitleStyle);
        GUILayout.Space(16);

        GUILayout.Label("Username", labelStyle);
        inputUser = GUILayout.TextField(inputUser, GUILayout.Height(26));
        GUILayout.Space(6);

        GUILayout.Label("Password", labelStyle);
        inputPass = GUILayout.PasswordField(inputPass, '*', GUILayout.Height(26));
        GUILayout.Space(12);

        WeldeVioAuth auth = WeldeVioAuth.instance;

        if (auth != null && !string.IsNullOrEmpty(auth.LoginError))
        {
            GUILayout.Label(auth.LoginError, errorStyle);
            GUILayout.Space(4);
        }

        if (auth != null && !string.IsNullOrEmpty(auth.LoginStatus))
        {
            GUILayout.Label(auth.LoginStatus, subtitleStyle);
            GUILayout.Space(4);
        }

        // Disables the Sign In button when auth is missing or a login is in flight, and its
        // caption switches to "Signing in..."; GUI.enabled is restored to true below so the
        // browser and Quit buttons stay clickable.
        GUI.enabled = auth != null && !auth.IsLoggingIn;
        if (GUILayout.Button(auth != null && auth.IsLoggingIn ? "Signing in..." : "Sign In", btnPrimary, GUILayout.Height(38)))
        {
            // An empty username or password makes the click do nothing and shows no message.
            if (!string.IsNullOrEmpty(inputUser) && !string.IsNullOrEmpty(inputPass))
            {
                auth.Login(inputUser, inputPass);
                StartCoroutine(WaitForLogin());
            }
        }
        GUI.enabled = true;

        GUILayout.Space(6);
        if (GUILayout.Button("Sign In via Browser", btnStyle, GUILayout.Height(30)))
        {
            if (auth != null)
            {
                auth.LoginViaBrowser();
            }
            // Started even when auth is null; its loop then ends at once, IsLoggedIn is not
            // checked, and the gate stays on Login.
            StartCoroutine(WaitForLogin());
        }

        GUILayout.Space(8);

        if (GUILayout.Button("Quit", btnStyle, GUILayout.Height(26)))
        {
            Application.Quit();
        }

        GUILayout.Space(4);
        // Version label
        GUIStyle versionStyle = new GUIStyle(GUI.skin.label);
        versionStyle.alignment = TextAnchor.MiddleCenter;
        versionStyle.fontSize = 11;
        versionStyle.normal.textColor = new Color(0.4f, 0.4f, 0.5f);
        GUILayout.Label("v" + Application.version, versionStyle);

        GUILayout.EndArea();
    }

    /// <summary>
    /// Polls until neither a password login nor browser polling is running; on failure Phase stays
    /// Login and the panel shows LoginError on the next draw.
    /// </summary>
    IEnumerator WaitForLogin()
    {
        while (WeldeVioAuth.instance != null && (WeldeVioAuth.instance.IsLoggingIn || WeldeVioAuth.instance.IsBrowserPolling))
        {
            yield return null;
        }

        if (WeldeVioAuth.instance != null && WeldeVioAuth.instance.IsLoggedIn)
        {
            // The password is dropped from memory only after a successful login; a failed attempt
            // leaves it in the field for retry.
            inputPass = "";
            GoToPostLogin();
        }
    }

    // ---- No Membership Screen ----

    void DrawNoMembership()
    {
        float panelW = 420;
        float panelH = 260;
        GUILayout.BeginArea(new Rect((Screen.width / 2f) - (panelW / 2f), (Screen.height / 2f) - (panelH / 2f), panelW, panelH), panelStyle);

        GUILayout.Label("Membership Required", headerStyle);
        GUILayout.Space(8);
        GUILayout.Label("WeldeVio Workshop requires an active membership.\nPlease subscribe on the website to access the editor.", labelStyle);
        GUILayout.Space(16);

        if (GUILayout.Button("Open Membership Page", btnPrimary, GUILayout.Height(34)))
        {
            Application.OpenURL("https://www.workshop-portal.example/membership");
        }

        GUILayout.Space(8);
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Logout", btnStyle, GUILayout.Height(28)))
        {
            // Logout returns to the sign-in panel; the username field keeps its contents.
            WeldeVioAuth.instance.Logout();
            Phase = GatePhase.Login;
        }
        if (GUILayout.Button("Quit", btnStyle, GUILayout.Height(28)))
        {
            Application.Quit();
        }
        GUILayout.EndHorizontal();

        GUILayout.EndArea();
    }

    // ---- Set Picker Screen ----

    void DrawSetPicker()
    {
        float panelW = 500;
        float panelH = 520;
        GUILayout.BeginArea(new Rect((Screen.width / 2f) - (panelW / 2f), (Screen.height / 2f) - (panelH / 2f), panelW, panelH), panelStyle);

        GUILayout.BeginHorizontal();
        GUILayout.Label("Welcome, " + WeldeVioAuth.instance.Username, headerStyle);
        GUILayout.FlexibleSpace();
        // Dropping to Login here also aborts any map download in progress, because
        // DownloadAndLoadSet checks that Phase is still SetPicker once the bytes arrive.
        if (GUILayout.Button("Logout", GUILayout.Width(60), GUILayout.Height(24)))
        {
            WeldeVioAuth.instance.Logout();
            Phase = GatePhase.Login;
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(4);
        GUILayout.Label("Choose a set to work on", subtitleStyle);
        GUILayout.Space(12);

        WeldeVioSetManager mgr = WeldeVioSetManager.instance;

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Refresh", btnStyle, GUILayout.Height(28)))
        {
            if (mgr != null)
            {
                mgr.FetchSets();
            }
        }
        if (GUILayout.Button("+ Create New Set", btnPrimary, GUILayout.Height(28)))
        {
            // Both fields are cleared on every toggle, so reopening the form always starts empty.
            showCreateSet = !showCreateSet;
            newSetName = "";
            newSetDesc = "";
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(6);

        if (showCreateSet)
        {
            GUILayout.BeginVertical(sectionStyle);
            GUILayout.Label("New Set Name", labelStyle);
            newSetName = GUILayout.TextField(newSetName, GUILayout.Height(24));
            GUILayout.Space(4);
            GUILayout.Label("Description", labelStyle);
            newSetDesc = GUILayout.TextArea(newSetDesc, GUILayout.Height(50));
            GUILayout.Space(6);
            GUILayout.BeginHorizontal();
            // Create is enabled only with a manager present, no creation under way and a name of
            // at least three characters: "ab" leaves it disabled, "abc" enables it.
            GUI.enabled = mgr != null && !mgr.IsCreating && newSetName.Length >= 3;
            if (GUILayout.Button("Create", btnPrimary, GUILayout.Height(28)))
            {
                // The callback reads the newSetName field when it runs, so SelectSet gets whatever
                // the field holds at that moment; on failure the form stays open.
                mgr.CreateSet(newSetName, newSetDesc, (ok, id) =>
                {
                    if (ok)
                    {
                        showCreateSet = false;
                        SelectSet(id, newSetName);
                    }
                });
            }
            GUI.enabled = true;
            if (GUILayout.Button("Cancel", GUILayout.Height(28)))
            {
                showCreateSet = false;
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.Space(6);
        }

        if (mgr != null && !string.IsNullOrEmpty(mgr.LastStatus))
        {
            GUILayout.Label(mgr.LastStatus, subtitleStyle);
        }

        if (mgr != null && !string.IsNullOrEmpty(mgr.LastError))
        {
            GUILayout.Label(mgr.LastError, errorStyle);
        }

        GUILayout.Space(4);

        setScroll = GUILayout.BeginScrollView(setScroll, GUILayout.ExpandHeight(true));

        // The empty message is withheld while a fetch is running, so it does not flash before the
        // list arrives.
        if (mgr != null && mgr.Sets.Count == 0 && !mgr.IsFetching)
        {
            GUILayout.Space(20);
            GUIStyle emptyStyle = new GUIStyle(GUI.skin.label);
            emptyStyle.alignment = TextAnchor.MiddleCenter;
            emptyStyle.fontSize = 14;
            emptyStyle.normal.textColor = new Color(0.5f, 0.5f, 0.6f);
            GUILayout.Label("No sets found. Create one above!", emptyStyle);
        }

        if (mgr != null)
        {
            for (int i = 0; i < mgr.Sets.Count; i++)
            {
                WeldeVioSetManager.SetInfo set = mgr.Sets[i];

                GUILayout.BeginHorizontal(sectionStyle);

                GUILayout.BeginVertical();
                GUIStyle nameStyle = new GUIStyle(GUI.skin.label);
                nameStyle.fontSize = 14;
                nameStyle.fontStyle = FontStyle.Bold;
                nameStyle.normal.textColor = Color.white;
                GUILayout.Label(set.name, nameStyle);

                if (!string.IsNullOrEmpty(set.description))
                {
                    GUIStyle descStyle = new GUIStyle(GUI.skin.label);
                    descStyle.fontSize = 11;
                    descStyle.normal.textColor = new Color(0.55f, 0.55f, 0.65f);
                    // Descriptions over 60 characters are cut: a 75-character text shows its first
                    // 60 plus "...", while exactly 60 is shown whole.
                    string trimmed = set.description.Length > 60 ? set.description.Substring(0, 60) + "..." : set.description;
                    GUILayout.Label(trimmed, descStyle);
                }
                GUILayout.EndVertical();

                GUILayout.FlexibleSpace();

                // Open stays clickable during a download; SelectSet ignores the click while
                // isLoadingMap is set.
                if (GUILayout.Button("Open", btnPrimary, GUILayout.Width(70), GUILayout.Height(30)))
                {
                    SelectSet(set.id, set.name);
                }

                GUILayout.EndHorizontal();
                GUILayout.Space(3);
            }
        }

        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Records the chosen set, starts the script fetch and the map download side by side, and
    /// leaves the phase change to DownloadAndLoadSet once the map is in EditorMain.
    /// </summary>
    void SelectSet(int id, string name)
    {
        if (isLoadingMap) return; // a set's map is still downloading
        SelectedSetId = id;
        SelectedSetName = name;

        // Auto-fetch scripts and download map for this set
        if (ScriptManager.instance != null)
        {
            // Not waited for; the scripts arrive on whatever schedule ScriptManager keeps,
            // independent of the map.
            ScriptManager.instance.FetchScripts(id);
        }

        StartCoroutine(DownloadAndLoadSet(id, name));
    }

    /// <summary>
    /// Ends in one of three ways: a parsed map, a blank map named after the set (on 404, other
    /// failures or a parse error), or an early stop if the user logged out; the blank and parsed
    /// cases both finish by entering Ready.
    /// </summary>
    IEnumerator DownloadAndLoadSet(int id, string name)
    {
        isLoadingMap = true;
        loadingStatus = "Downloading map...";

        bool success = false;
        byte[] brkData = null;
        long httpCode = 0;

        // Yields on the API coroutine; the callback copies the result into locals read after it
        // completes.
        yield return WeldeVioAPI.DownloadBytes(
            "v1/workshop/sets/" + id + "/downloadBrk",
            WeldeVioAuth.instance.Token,
            (ok, data, code) =>
            {
                success = ok;
                brkData = data;
                httpCode = code;
            }
        );

        // Logout during the download sets Phase to Login, so the result is discarded and the
        // picker state is left alone.
        if (Phase != GatePhase.SetPicker) // logged out while downloading
        {
            isLoadingMap = false;
            loadingStatus = "";
            yield break;
        }

        // A successful response with an empty body is not parsed and falls to the final branch,
        // logging its status code before creating a blank map.
        if (success && brkData != null && brkData.Length > 0)
        {
            loadingStatus = "Loading map...";
            // One frame passes between the status change and the synchronous parse below.
            yield return null;

            try
            {
                // MapParser.Parse takes a file path, so the bytes go to the temporary cache first;
                // the file is named by set id, so reopening the same set overwrites it.
                string tempPath = System.IO.Path.Combine(Application.temporaryCachePath, "set_" + id + ".brk");
                System.IO.File.WriteAllBytes(tempPath, brkData);

                Map map = MapParser.Parse(tempPath);
                // The set's name replaces whatever name the file carried.
                map.Name = name;

                EditorMain.instance.LoadMap(map, true);
                // Size uses integer division, so a 1,500-byte map logs as 1KB and anything under
                // 1,024 bytes logs as 0KB.
                Debug.Log("[WeldeVioLoginGate] Loaded map for set '" + name + "' (" + (brkData.Length / 1024) + "KB)");
            }
            catch (System.Exception ex)
            {
                Debug.LogError("[WeldeVioLoginGate] Failed to parse map: " + ex.Message);
                // A parse failure still opens the editor, with a blank map carrying the set name.
                EditorMain.instance.LoadMap(new Map { Name = name }, false);
            }
        }
        else if (httpCode == 404)
        {
            Debug.Log("[WeldeVioLoginGate] No existing map for set '" + name + "', creating new map");
            EditorMain.instance.LoadMap(new Map { Name = name }, false);
        }
        else
        {
            Debug.LogWarning("[WeldeVioLoginGate] Failed to download map (HTTP " + httpCode + "), creating new map");
            EditorMain.instance.LoadMap(new Map { Name = name }, false);
        }

        // Every branch that loaded a map reaches here; setting Ready stops Update from hiding the
        // canvas and OnGUI from drawing the gate.
        isLoadingMap = false;
        loadingStatus = "";
        Phase = GatePhase.Ready;
        if (EditorUI.instance != null)
        {
            EditorUI.instance.MainCanvas.enabled = true;
            EditorUI.instance.Sidebar.SetActive(false);
            // Reparenting runs before the toolbar is hidden, and both run only after the map is
            // loaded and the canvas is on.
            ReparentPopupsToCanvas();
            AdjustCanvasForWorkshopToolbar();
        }

        Debug.Log("[WeldeVioLoginGate] Selected set '" + name + "' (ID: " + id + ")");
    }

    // Move global popups (confirmation, preferences, etc.) to be children of the canvas
    void ReparentPopupsToCanvas()
    {
        // SetParent with worldPositionStays true keeps each popup where it appears on screen; each
        // one is skipped when its reference is null.
        if (EditorUI.instance == null) return;
        Transform canvasRoot = EditorUI.instance.MainCanvas.transform;
        if (EditorUI.instance.colorPickerGO != null) EditorUI.instance.colorPickerGO.transform.SetParent(canvasRoot, true);
        if (EditorUI.instance.avatarImporterGO != null) EditorUI.instance.avatarImporterGO.transform.SetParent(canvasRoot, true);
        if (EditorUI.instance.imageImporterGO != null) EditorUI.instance.imageImporterGO.transform.SetParent(canvasRoot, true);
        if (EditorUI.instance.ConfirmationMenu != null) EditorUI.instance.ConfirmationMenu.transform.SetParent(canvasRoot, true);
        if (EditorUI.instance.Preferences != null) EditorUI.instance.Preferences.transform.SetParent(canvasRoot, true);
        if (EditorUI.instance.TeamMenuGO != null) EditorUI.instance.TeamMenuGO.transform.SetParent(canvasRoot, true);
        if (EditorUI.instance.SaveOptionsPanel != null) EditorUI.instance.SaveOptionsPanel.transform.SetParent(canvasRoot, true);
    }

    // Hide stock menu and toolbar buttons in workshop mode
    void AdjustCanvasForWorkshopToolbar()
    {
        // Hides the parent of the first element in each button array, which also hides every
        // sibling under that same parent.
        if (EditorUI.instance == null) return;
        if (EditorUI.instance.MenuButtons != null && EditorUI.instance.MenuButtons.Length > 0)
        {
            Transform menuButtonsParent = EditorUI.instance.MenuButtons[0].transform.parent;
            if (menuButtonsParent != null) menuButtonsParent.gameObject.SetActive(false);
        }
        if (EditorUI.instance.ToolbarButtons != null && EditorUI.instance.ToolbarButtons.Length > 0)
        {
            Transform toolButtonsParent = EditorUI.instance.ToolbarButtons[0].transform.parent;
            if (toolButtonsParent != null) toolButtonsParent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clears the selection and sets SetPicker, so the next Update hides the canvas and sidebar
    /// again and OnGUI redraws the picker; the loaded map is not touched here, and rich presence is
    /// cleared when that component exists.
    /// </summary>
    public void ReturnToSetPicker()
    {
        Phase = GatePhase.SetPicker;
        SelectedSetId = 0;
        SelectedSetName = "";
        if (DiscordRPC.instance != null) DiscordRPC.instance.ClearPresence();
        if (WeldeVioSetManager.instance != null)
        {
            WeldeVioSetManager.instance.FetchSets();
        }
    }

    /// <summary>
    /// Styles are built once, on the first OnGUI call that reaches InitStyles, and reused
    /// afterwards.
    /// </summary>
    bool stylesReady = false;
    GUIStyle bgStyle;
    GUIStyle panelStyle;
    GUIStyle headerStyle;
    GUIStyle labelStyle;
    GUIStyle errorStyle;
    GUIStyle btnStyle;
    GUIStyle btnPrimary;
    GUIStyle sectionStyle;
    GUIStyle subtitleStyle;

    void InitStyles()
    {
        if (stylesReady)
        {
            return;
        }
        // Marked ready before building, so later calls return at once.
        stylesReady = true;

        // Each 1x1 texture is stretched by GUIStyle into a flat fill; alpha below 1 lets the
        // editor show faintly through.
        Texture2D bgTex = MakeTex(1, 1, new Color(0.05f, 0.05f, 0.08f, 0.96f));
        Texture2D panelTex = MakeTex(1, 1, new Color(0.12f, 0.12f, 0.18f, 0.98f));
        Texture2D sectionTex = MakeTex(1, 1, new Color(0.16f, 0.16f, 0.24f, 0.9f));
        Texture2D btnTex = MakeTex(1, 1, new Color(0.25f, 0.25f, 0.35f, 1f));
        Texture2D btnHoverTex = MakeTex(1, 1, new Color(0.3f, 0.3f, 0.42f, 1f));
        Texture2D accentTex = MakeTex(1, 1, new Color(0.22f, 0.55f, 0.95f, 1f));
        Texture2D accentHoverTex = MakeTex(1, 1, new Color(0.18f, 0.45f, 0.85f, 1f));

        bgStyle = new GUIStyle(GUI.skin.box);
        bgStyle.normal.background = bgTex;

        panelStyle = new GUIStyle(GUI.skin.box);
        panelStyle.normal.background = panelTex;
        panelStyle.padding = new RectOffset(24, 24, 24, 24);

        headerStyle = new GUIStyle(GUI.skin.label);
        headerStyle.fontSize = 20;
        headerStyle.fontStyle = FontStyle.Bold;
        headerStyle.normal.textColor = Color.white;

        subtitleStyle = new GUIStyle(GUI.skin.label);
        subtitleStyle.fontSize = 13;
        subtitleStyle.normal.textColor = new Color(0.6f, 0.6f, 0.72f);

        labelStyle = new GUIStyle(GUI.skin.label);
        labelStyle.fontSize = 13;
        labelStyle.normal.textColor = new Color(0.75f, 0.75f, 0.85f);

        errorStyle = new GUIStyle(GUI.skin.label);
        errorStyle.fontSize = 13;
        errorStyle.normal.textColor = new Color(1f, 0.4f, 0.4f);

        btnStyle = new GUIStyle(GUI.skin.button);
        btnStyle.normal.background = btnTex;
        btnStyle.hover.background = btnHoverTex;
        btnStyle.normal.textColor = new Color(0.85f, 0.85f, 0.95f);
        btnStyle.hover.textColor = Color.white;
        btnStyle.fontSize = 13;

        btnPrimary = new GUIStyle(GUI.skin.button);
        btnPrimary.normal.background = accentTex;
        btnPrimary.hover.background = accentHoverTex;
        btnPrimary.normal.textColor = Color.white;
        btnPrimary.hover.textColor = Color.white;
        btnPrimary.fontSize = 13;
        btnPrimary.fontStyle = FontStyle.Bold;

        sectionStyle = new GUIStyle(GUI.skin.box);
        sectionStyle.normal.background = sectionTex;
        sectionStyle.padding = new RectOffset(10, 10, 8, 8);
    }

    /// <summary>
    /// Fills all w*h pixels with one colour, then Apply uploads them so the texture can be drawn;
    /// with w = h = 1, as every caller here passes, the array holds a single entry.
    /// </summary>
    static Texture2D MakeTex(int w, int h, Color c)
    {
        Color[] pix = new Color[w * h];
        for (int i = 0; i < pix.Length; i++)
        {
            pix[i] = c;
        }
        Texture2D t = new Texture2D(w, h);
        t.SetPixels(pix);
        t.Apply();
        return t;
    }
}
