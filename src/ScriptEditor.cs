/*
 * Draws a full-screen, dark-themed script editor with Unity's immediate-mode GUI, once the login
 * gate reaches its Ready phase. It edits the script list held by ScriptManager.instance, and it
 * can also edit one brick's own script code in a separate tab. Update handles the F8 toggle and
 * Ctrl+S save hotkeys. OnGUI rebuilds the toolbar, tab row, status lines, code area and optional
 * help panel on every GUI event. activeTab indexes ScriptManager's Scripts list. isBrickScriptTab
 * and editingBrick decide whether the code area shows the brick script or the selected managed
 * script.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScriptEditor : MonoBehaviour
{
    /// <summary>
    /// Singleton handle set in Awake; other code uses it to call Toggle, SetActiveTab or
    /// OpenBrickScript.
    /// </summary>
    public static ScriptEditor instance;

    /// <summary>
    /// Only gates drawing and the Ctrl+S hotkey. OnGUI also refuses to draw until the login gate is
    /// Ready, even when this is true.
    /// </summary>
    private bool visible = false;
    public bool IsVisible => visible;

    /// <summary>
    /// Index into ScriptManager.instance.Scripts. It is clamped after a tab is removed, and OnGUI
    /// checks it against the list count before indexing.
    /// </summary>
    private int activeTab = 0;
    private bool showHelp = false;
    private Vector2 codeScroll;
    private Vector2 helpScroll;
    private string renameBuffer = "";
    private bool renaming = false;
    /// <summary>
    /// Brick whose script is open in the extra tab, or null when no brick tab is shown.
    /// </summary>
    private Brick editingBrick = null;
    /// <summary>
    /// Working copy of the brick's script. Each edit is copied straight back to
    /// editingBrick.ScriptCode, so the two stay equal while the tab is open.
    /// </summary>
    private string brickScriptCode = "";
    /// <summary>
    /// When true and editingBrick is set, the code area shows the brick script instead of the
    /// managed script at activeTab.
    /// </summary>
    private bool isBrickScriptTab = false;
    private Vector2 lineNumberScroll;

    /// <summary>
    /// Toggle the editor from external callers.
    /// </summary>
    public void Toggle()
    {
        // Unlike the F8 hotkey in Update, this flips visibility without checking the login gate.
        // OnGUI still draws nothing until the gate is Ready.
        visible = !visible;
    }

    // Dark theme
    private GUIStyle bgStyle, panelStyle, headerStyle, labelStyle;
    private GUIStyle tabStyle, tabActiveStyle, tabAddStyle;
    private GUIStyle codeStyle, toolbarStyle, statusStyle, errorStyle;
    private GUIStyle btnStyle, btnPrimary;
    private GUIStyle helpStyle, helpCodeStyle;
    private GUIStyle lineNumberStyle;
    private GUIStyle tabServerStyle, tabLocalStyle, tabReplicatedStyle, tabStorageStyle, tabDirtyStyle;
    /// <summary>
    /// Set on the first InitStyles call so that the textures and styles are built only once.
    /// </summary>
    private bool stylesInit;

    private void Awake()
    {
        // Destroy(this) removes only this duplicate component, not its GameObject. The first
        // instance stays the singleton.
        if (instance == null) { instance = this; } else { Destroy(this); }
    }

    private void Update()
    {
        // F8 toggles (only when login gate is done).
        if (Input.GetKeyDown(KeyCode.F8)
            && WeldeVioLoginGate.instance != null
            && WeldeVioLoginGate.instance.Phase == WeldeVioLoginGate.GatePhase.Ready)
            visible = !visible;

        // Ctrl+S saves only while the editor is actually visible. If the editor
        // isn't on screen, the hotkey passes through to whatever else wants it.
        if (visible && Input.GetKeyDown(KeyCode.S))
        {
            // Combined with the GetKeyDown(S) check above, this requires S to be pressed while
            // either Control key is held. S alone does not save.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                // The null-conditional makes the hotkey do nothing when no ScriptManager exists.
                ScriptManager.instance?.SaveAllScripts();
            }
        }
    }

    private void OnGUI()
    {
        // Drawing is skipped entirely when hidden, so no layout work runs.
        if (!visible) return;
        if (WeldeVioLoginGate.instance == null
            || WeldeVioLoginGate.instance.Phase != WeldeVioLoginGate.GatePhase.Ready) return;

        // Styles are built here rather than in Awake because GUI.skin can only be read from inside
        // OnGUI.
        InitStyles();
        var sm = ScriptManager.instance;
        // Without a ScriptManager there is nothing to edit, so the editor draws nothing even when
        // visible.
        if (sm == null) return;

        float pad = 40;
        // The panel is inset by pad on every side. For example, a 1920×1080 screen gives a
        // 1840×1000 panel at (40, 40).
        Rect panel = new Rect(pad, pad, Screen.width - pad * 2, Screen.height - pad * 2);

        // A screen-sized box in the translucent bgStyle dims the game behind the panel.
        GUI.Box(new Rect(0, 0, Screen.width, Screen.height), "", bgStyle);
        GUILayout.BeginArea(panel, panelStyle);

        // Top toolbar
        GUILayout.BeginHorizontal(toolbarStyle);
        GUILayout.Label("Script Editor", headerStyle, GUILayout.Width(120));
        GUILayout.Label("Set: " + WeldeVioLoginGate.instance.SelectedSetName, labelStyle, GUILayout.Width(200));
        GUILayout.FlexibleSpace();

        // The unsaved flag belongs to ScriptManager, so it also reflects changes ScriptManager
        // marks itself, not only edits made here.
        if (sm.HasUnsavedChanges)
            GUILayout.Label("● Unsaved", new GUIStyle(GUI.skin.label) { fontSize = 12, normal = { textColor = new Color(1f, 0.7f, 0.2f) } });
        else
            GUILayout.Label("✓ Saved", new GUIStyle(GUI.skin.label) { fontSize = 12, normal = { textColor = new Color(0.4f, 0.9f, 0.5f) } });

        GUILayout.Space(8);
        // Greys out the Save All button while a save is running or when no scripts exist.
        GUI.enabled = !sm.IsSaving && sm.Scripts.Count > 0;
        if (GUILayout.Button(sm.IsSaving ? "Saving..." : "Save All (Ctrl+S)", btnPrimary, GUILayout.Height(26)))
            sm.SaveAllScripts();
        // Restores GUI.enabled so that every later control in this pass stays clickable.
        GUI.enabled = true;

        if (GUILayout.Button("Help", btnStyle, GUILayout.Height(26))) showHelp = !showHelp;
        if (GUILayout.Button("Close", GUILayout.Height(26))) visible = false;
        GUILayout.EndHorizontal();

        // Tabs row
        GUILayout.BeginHorizontal();
        // One tab per script. The active tab uses the highlighted style; other tabs are tinted by
        // script_type, and any unrecognised type gets the server style.
        for (int i = 0; i < sm.Scripts.Count; i++)
        {
            GUIStyle ts;
            if (i == activeTab) ts = tabActiveStyle;
            else switch (sm.Scripts[i].script_type)
            {
                case "local":      ts = tabLocalStyle; break;
                case "replicated": ts = tabReplicatedStyle; break;
                case "server_storage":  ts = tabStorageStyle; break;
                default:           ts = tabServerStyle; break;
            }

            GUILayout.BeginHorizontal(ts);
            string prefix = "📜";
            // Separate from the style switch above, so the active tab keeps its type icon while
            // losing its type colour.
            switch (sm.Scripts[i].script_type)
            {
                case "local":      prefix = "📋"; break;
                case "replicated": prefix = "🔄"; break;
                case "server_storage":  prefix = "💾"; break;
            }

            Color labelColor = (i == activeTab) ? Color.white : new Color(0.7f, 0.7f, 0.8f);
            // Clicking the name goes through SetActiveTab, which also leaves the brick tab.
            if (GUILayout.Button(prefix + " " + sm.Scripts[i].filename, new GUIStyle(GUI.skin.label) { fontSize = 12, normal = { textColor = labelColor } }))
                SetActiveTab(i);

            // Dirty indicator
            if (sm.Scripts[i].isDirty)
                GUILayout.Label("●", tabDirtyStyle, GUILayout.Width(12));

            // The close button removes the script from ScriptManager immediately, with no
            // confirmation.
            if (GUILayout.Button("×", new GUIStyle(GUI.skin.label) { fontSize = 14, normal = { textColor = new Color(0.6f, 0.4f, 0.4f) } }, GUILayout.Width(16)))
            {
                sm.RemoveScript(i);
                // A tab removed before the active one shifts the later tabs left, so activeTab is
                // moved back to stay on the same script. For example, with activeTab 3, removing
                // tab 1 makes it 2.
                if (i < activeTab) activeTab--;
                // When the active tab itself or the last tab is removed, the index is clamped to
                // the new last tab, or to 0 when the list is empty.
                if (activeTab >= sm.Scripts.Count) activeTab = Mathf.Max(0, sm.Scripts.Count - 1);
            }
            GUILayout.EndHorizontal();
        }

        if (GUILayout.Button("+ New Script", tabAddStyle, GUILayout.Height(24)))
        {
            // The new script is appended, so setting activeTab to the last index selects it.
            // Clearing isBrickScriptTab moves the code area off the brick script.
            sm.AddScript();
            activeTab = sm.Scripts.Count - 1;
            isBrickScriptTab = false;
        }

        // Show brick script tab if editing a brick
        if (editingBrick != null)
        {
            GUILayout.Space(8);
            // The brick tab is highlighted only while it is the one being edited, even if
            // editingBrick stays set.
            GUILayout.BeginHorizontal(isBrickScriptTab ? tabActiveStyle : tabStyle);
            if (GUILayout.Button("[Brick] " + editingBrick.Name, new GUIStyle(GUI.skin.label) { fontSize = 12, normal = { textColor = isBrickScriptTab ? new Color(1f, 0.9f, 0.4f) : new Color(0.7f, 0.7f, 0.8f) } }))
                isBrickScriptTab = true;

            if (GUILayout.Button("x", new GUIStyle(GUI.skin.label) { fontSize = 14, normal = { textColor = new Color(0.6f, 0.4f, 0.4f) } }, GUILayout.Width(16)))
            {
                // Writes the working copy back before dropping the brick reference. Clearing both
                // fields hides the brick tab and returns the code area to the script tabs.
                editingBrick.ScriptCode = brickScriptCode;
                editingBrick = null;
                isBrickScriptTab = false;
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        // Status
        if (!string.IsNullOrEmpty(sm.LastStatus))
            GUILayout.Label(sm.LastStatus, statusStyle);
        // Status and error lines are read from ScriptManager each frame and are shown only while
        // non-empty.
        if (!string.IsNullOrEmpty(sm.LastError))
            GUILayout.Label(sm.LastError, errorStyle);

        // Code + Help area
        GUILayout.BeginHorizontal();

        // Code editor
        if (isBrickScriptTab && editingBrick != null)
        {
            // Brick script editor
            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            GUILayout.BeginHorizontal();
            GUILayout.Label("Brick Script:", labelStyle, GUILayout.Width(90));
            GUILayout.Label(editingBrick.Name, new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold, normal = { textColor = new Color(1f, 0.9f, 0.4f) } });
            GUILayout.FlexibleSpace();
            // Counting newline-separated parts gives 1 for an empty string, and "a\nb\n" gives 3,
            // because the trailing newline opens an empty last line.
            int brickLines = brickScriptCode.Split('\n').Length;
            int brickChars = brickScriptCode.Length;
            GUILayout.Label(brickLines + " lines | " + brickChars + " chars", new GUIStyle(GUI.skin.label) { fontSize = 11, normal = { textColor = new Color(0.45f, 0.45f, 0.55f) } });
            GUILayout.EndHorizontal();
            GUILayout.Space(4);

            // codeScroll is shared with the managed-script view, so the scroll position carries
            // over when switching between the brick tab and a script tab.
            codeScroll = GUILayout.BeginScrollView(codeScroll, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true));
            string newBrickCode = GUILayout.TextArea(brickScriptCode, codeStyle, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true));
            // Brick edits go straight into the brick object. They do not set ScriptManager's
            // unsaved or dirty flags, so Save All does not track them.
            if (newBrickCode != brickScriptCode)
            {
                brickScriptCode = newBrickCode;
                editingBrick.ScriptCode = newBrickCode;
            }
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }
        else if (sm.Scripts.Count > 0 && activeTab < sm.Scripts.Count)
        {
            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            GUILayout.BeginHorizontal();
            GUILayout.Label("File:", labelStyle, GUILayout.Width(30));
            string newFilename = GUILayout.TextField(sm.Scripts[activeTab].filename, GUILayout.Height(22), GUILayout.Width(200));
            // Renaming through the text field marks both the whole set and this script as changed.
            if (newFilename != sm.Scripts[activeTab].filename)
            {
                sm.Scripts[activeTab].filename = newFilename;
                sm.HasUnsavedChanges = true;
                sm.Scripts[activeTab].isDirty = true;
            }
            GUILayout.Space(8);
            GUILayout.Label("Type:", labelStyle, GUILayout.Width(35));
            // Only "local" lights the Local button. Every other type, including replicated and
            // server_storage, lights the Server button.
            bool isLocal = sm.Scripts[activeTab].script_type == "local";
            Color serverColor = isLocal ? new Color(0.5f, 0.5f, 0.6f) : new Color(0.3f, 0.8f, 1f);
            Color localColor = isLocal ? new Color(1f, 0.8f, 0.3f) : new Color(0.5f, 0.5f, 0.6f);
            if (GUILayout.Button("Server", new GUIStyle(btnStyle) { normal = { textColor = serverColor } }, GUILayout.Height(22), GUILayout.Width(60)))
            {
                // These two buttons can only set "server" or "local". The other type names are
                // never assigned here.
                sm.Scripts[activeTab].script_type = "server";
                sm.HasUnsavedChanges = true;
                sm.Scripts[activeTab].isDirty = true;
            }
            if (GUILayout.Button("Local", new GUIStyle(btnStyle) { normal = { textColor = localColor } }, GUILayout.Height(22), GUILayout.Width(55)))
            {
                sm.Scripts[activeTab].script_type = "local";
                sm.HasUnsavedChanges = true;
                sm.Scripts[activeTab].isDirty = true;
            }
            GUILayout.FlexibleSpace();
            int lineCount = sm.Scripts[activeTab].code.Split('\n').Length;
            int charCount = sm.Scripts[activeTab].code.Length;
            GUILayout.Label(lineCount + " lines | " + charCount + " chars", new GUIStyle(GUI.skin.label) { fontSize = 11, normal = { textColor = new Color(0.45f, 0.45f, 0.55f) } });
            GUILayout.EndHorizontal();
            GUILayout.Space(4);

            codeScroll = GUILayout.BeginScrollView(codeScroll, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true));
            GUILayout.BeginHorizontal();

            // Line numbers
            string codeContent = sm.Scripts[activeTab].code;
            // Line numbers are drawn as a single label beside the text area, inside the same
            // scroll view, so they scroll together with the code.
            int totalLines = codeContent.Split('\n').Length;
            string lineNums = "";
            // Builds one number per line with a trailing newline. For example, 3 lines give
            // "1\n2\n3\n".
            for (int n = 1; n <= totalLines; n++) lineNums += n + "\n";
            GUILayout.Label(lineNums, lineNumberStyle, GUILayout.Width(40), GUILayout.ExpandHeight(true));

            // Code area
            string newCode = GUILayout.TextArea(codeContent, codeStyle, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true));
            // TextArea returns the edited text. Storing it only when it differs keeps the dirty
            // flags from being set on frames with no edit.
            if (newCode != sm.Scripts[activeTab].code)
            {
                sm.Scripts[activeTab].code = newCode;
                sm.HasUnsavedChanges = true;
                sm.Scripts[activeTab].isDirty = true;
            }
            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }
        else
        {
            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            GUILayout.FlexibleSpace();
            GUILayout.Label("No scripts yet. Click '+ New Script' to create one.", new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter, fontSize = 15,
                normal = { textColor = new Color(0.5f, 0.5f, 0.6f) }
            });
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
        }

        // Help panel
        if (showHelp)
        {
            // The help panel sits to the right of the code area inside the same horizontal group,
            // at a fixed width of 280.
            GUILayout.BeginVertical(helpStyle, GUILayout.Width(280));
            GUILayout.Label("Scripting Reference", new GUIStyle(GUI.skin.label)
            {
                fontSize = 14, fontStyle = FontStyle.Bold, normal = { textColor = Color.white }
            });
            GUILayout.Space(4);

            helpScroll = GUILayout.BeginScrollView(helpScroll);
            // Everything below is fixed reference text for the scripting API that scripts run
            // against. Nothing in it is read or checked by this class.
            GUILayout.Label("Scripts run on Node-Hill (Node.js).", labelStyle);
            GUILayout.Space(8);

            // Each HelpSection call adds a bold title and a block of sample code in the help font.
            HelpSection("Game Events",
                "Game.on('playerJoin', (player) => { })\n" +
                "Game.on('playerLeave', (player) => { })\n" +
                "Game.on('initialSpawn', (player) => { })\n" +
                "Game.on('chatted', (player, msg) => { })"
            );

            HelpSection("Player Properties & Methods",
                "player.username  player.userId\n" +
                "player.score  player.speed  player.jumpPower\n" +
                "player.position  player.scale\n" +
                "player.message(text)\n" +
                "player.setPosition(pos)\n" +
                "player.setSpeed(speed)\n" +
                "player.setJumpPower(power)\n" +
                "player.setScore(value)\n" +
                "player.setScale(x, y, z)\n" +
                "player.topPrint(text, seconds)\n" +
                "player.bottomPrint(text, seconds)\n" +
                "player.centerPrint(text, seconds)\n" +
                "player.prompt(msg)\n" +
                "player.kick(reason)\n" +
                "player.kill()"
            );

            HelpSection("Brick Methods",
                "world.bricks.find('name')\n" +
                "brick.setPosition(x, y, z)\n" +
                "brick.setScale(x, y, z)\n" +
                "brick.setColor(r, g, b)\n" +
                "brick.setModel(assetId)\n" +
                "brick.clone()\n" +
                "brick.destroy()"
            );

            HelpSection("Brick Events (Simulator Essentials)",
                "brick.touching(player => { })\n" +
                "brick.touchingEnded(player => { })\n" +
                "brick.clicked(player => { })\n" +
                "// clicked fires when player clicks brick"
            );

            HelpSection("Creating Bricks",
                "const { Brick } = require('node-hill')\n" +
                "let b = new Brick('ore', [0,5,0], [4,4,4])\n" +
                "b.color = [0, 0.6, 0]\n" +
                "b.clickable = true\n" +
                "world.bricks.add(b)"
            );

            HelpSection("Tools (Equippable Items)",
                "const { Tool } = require('node-hill')\n" +
                "let pick = new Tool('Pickaxe')\n" +
                "pick.model = 12345 // asset id\n" +
                "pick.enabled = true\n" +
                "player.addTool(pick)\n" +
                "pick.on('activated', (player) => { })"
            );

            HelpSection("DataStore (Persistent Data)",
                "// Global data (persists across restarts)\n" +
                "await DataStore.getAsync('key')\n" +
                "await DataStore.setAsync('key', value)\n" +
                "await DataStore.deleteAsync('key')\n\n" +
                "// Per-player data\n" +
                "await DataStore.getPlayerAsync(player.userId, 'key')\n" +
                "await DataStore.setPlayerAsync(player.userId, 'key', val)\n" +
                "await DataStore.deletePlayerAsync(player.userId, 'key')\n\n" +
                "// List all keys\n" +
                "await DataStore.keysAsync('global')\n" +
                "await DataStore.keysAsync('player_' + player.userId)\n\n" +
                "// Example: save coins\n" +
                "let coins = await DataStore.getPlayerAsync(p.userId, 'coins') || 0\n" +
                "await DataStore.setPlayerAsync(p.userId, 'coins', coins + 10)"
            );

            HelpSection("Teams",
                "Game.teams  // array of teams\n" +
                "player.setTeam(team)\n" +
                "let team = Game.teams.find(t => t.name == 'Red')"
            );

            HelpSection("Timers & Utilities",
                "setInterval(() => { }, ms)\n" +
                "setTimeout(() => { }, ms)\n" +
                "console.log(message)\n" +
                "const wait = ms => new Promise(r => setTimeout(r, ms))"
            );

            HelpSection("Modules (require)",
                "// In ReplicatedStorage / ServerStorage:\n" +
                "module.exports = { myFunc() { } }\n\n" +
                "// In ServerScriptService:\n" +
                "const mod = require('./module1.js')"
            );

            HelpSection("Leaderstats (Player List)",
                "// Show stats in the player list\n" +
                "player.setLeaderstat('Coins', 100)\n" +
                "player.setLeaderstat('Level', 5)\n" +
                "player.removeLeaderstat('Coins')\n" +
                "player.clearLeaderstats()"
            );

            HelpSection("GUI (Screen Elements)",
                "// Button (returns netId)\n" +
                "let id = await player.addButton({\n" +
                "  sx: 0.4, sy: 0.45,  // screen position 0-1\n" +
                "  sWidth: 0.2, sHeight: 0.05,\n" +
                "  color: 0xFF0000, text: 'Click Me!'\n" +
                "})\n" +
                "player.on('guiClick', (netid) => { })\n\n" +
                "// Text label\n" +
                "await player.addTextLabel({\n" +
                "  sx: 0.4, sy: 0.3,\n" +
                "  sWidth: 0.2, sHeight: 0.04,\n" +
                "  text: 'Hello!'\n" +
                "})\n\n" +
                "// Frame (colored rect)\n" +
                "await player.addFrame({\n" +
                "  sx: 0.3, sy: 0.3,\n" +
                "  sWidth: 0.4, sHeight: 0.4,\n" +
                "  color: 0x000000, alpha: 0.5\n" +
                "})\n\n" +
                "player.removeGui(id)  // remove one\n" +
                "player.clearGui()     // remove all"
            );

            HelpSection("Sound (Audio)",
                "// 2D sound (client resource pack)\n" +
                "player.playSound('click', 1.0, 1.0)\n\n" +
                "// Looping sound\n" +
                "player.playSoundLoop('music', 0.5, 1.0)\n\n" +
                "// 3D positional sound\n" +
                "player.playSound3D('boom',\n" +
                "  {x:0, y:5, z:0}, 1.0, 1.0, 5, 50)"
            );

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }

    private void InitStyles()
    {
        // OnGUI calls this every pass, so the flag is what keeps the textures and styles from
        // being rebuilt each frame.
        if (stylesInit) return;
        stylesInit = true;

        // Each background is a 1×1 solid-colour texture that GUIStyle stretches over the control.
        Texture2D bgTex = MakeTex(1, 1, new Color(0.02f, 0.02f, 0.05f, 0.92f));
        Texture2D panelTex = MakeTex(1, 1, new Color(0.1f, 0.1f, 0.15f, 0.99f));
        Texture2D toolbarTex = MakeTex(1, 1, new Color(0.14f, 0.14f, 0.2f));
        Texture2D tabTex = MakeTex(1, 1, new Color(0.16f, 0.16f, 0.24f));
        Texture2D tabActTex = MakeTex(1, 1, new Color(0.2f, 0.2f, 0.32f));
        Texture2D helpTex = MakeTex(1, 1, new Color(0.12f, 0.12f, 0.18f));
        Texture2D codeTex = MakeTex(1, 1, new Color(0.08f, 0.08f, 0.12f));
        Texture2D btnTex = MakeTex(1, 1, new Color(0.25f, 0.25f, 0.35f));
        Texture2D btnHovTex = MakeTex(1, 1, new Color(0.3f, 0.3f, 0.42f));
        Texture2D primTex = MakeTex(1, 1, new Color(0.22f, 0.55f, 0.95f));
        Texture2D primHovTex = MakeTex(1, 1, new Color(0.18f, 0.45f, 0.85f));

        bgStyle = new GUIStyle(GUI.skin.box) { normal = { background = bgTex } };
        panelStyle = new GUIStyle(GUI.skin.box) { normal = { background = panelTex }, padding = new RectOffset(0, 0, 0, 0) };
        toolbarStyle = new GUIStyle(GUI.skin.box) { normal = { background = toolbarTex }, padding = new RectOffset(10, 10, 6, 6) };

        headerStyle = new GUIStyle(GUI.skin.label) { fontSize = 15, fontStyle = FontStyle.Bold, normal = { textColor = Color.white } };
        labelStyle = new GUIStyle(GUI.skin.label) { fontSize = 12, normal = { textColor = new Color(0.7f, 0.7f, 0.8f) } };

        tabStyle = new GUIStyle(GUI.skin.box) { normal = { background = tabTex }, padding = new RectOffset(8, 4, 4, 4), margin = new RectOffset(1, 1, 0, 0) };
        tabActiveStyle = new GUIStyle(GUI.skin.box) { normal = { background = tabActTex }, padding = new RectOffset(8, 4, 4, 4), margin = new RectOffset(1, 1, 0, 0) };
        tabAddStyle = new GUIStyle(GUI.skin.button) { fontSize = 12, normal = { textColor = new Color(0.3f, 0.7f, 1f) } };

        // The code area copies the skin's text area and then overrides its background, colour and
        // font. wordWrap is off so long lines scroll sideways instead of wrapping.
        codeStyle = new GUIStyle(GUI.skin.textArea);
        codeStyle.normal.background = codeTex;
        codeStyle.normal.textColor = new Color(0.85f, 0.85f, 0.85f);
        codeStyle.font = Font.CreateDynamicFontFromOSFont("Consolas", 14);
        codeStyle.fontSize = 14;
        codeStyle.wordWrap = false;
        codeStyle.padding = new RectOffset(12, 12, 10, 10);

        statusStyle = new GUIStyle(GUI.skin.label) { fontSize = 11, normal = { textColor = new Color(0.4f, 0.9f, 0.5f) }, padding = new RectOffset(10, 0, 2, 2) };
        errorStyle = new GUIStyle(GUI.skin.label) { fontSize = 11, normal = { textColor = new Color(1f, 0.4f, 0.4f) }, padding = new RectOffset(10, 0, 2, 2) };

        btnStyle = new GUIStyle(GUI.skin.button) { fontSize = 12 };
        btnStyle.normal.background = btnTex;
        btnStyle.hover.background = btnHovTex;
        btnStyle.normal.textColor = new Color(0.85f, 0.85f, 0.95f);
        btnStyle.hover.textColor = Color.white;

        btnPrimary = new GUIStyle(GUI.skin.button) { fontSize = 12, fontStyle = FontStyle.Bold };
        btnPrimary.normal.background = primTex;
        btnPrimary.hover.background = primHovTex;
        btnPrimary.normal.textColor = Color.white;
        btnPrimary.hover.textColor = Color.white;

        helpStyle = new GUIStyle(GUI.skin.box) { normal = { background = helpTex }, padding = new RectOffset(12, 12, 10, 10) };
        helpCodeStyle = new GUIStyle(GUI.skin.label) { fontSize = 12, normal = { textColor = new Color(0.75f, 0.85f, 0.75f) } };
        helpCodeStyle.font = Font.CreateDynamicFontFromOSFont("Consolas", 12);

        // Uses the same font and size as codeStyle, and the same top padding of 10, so each number
        // lines up with its code line.
        lineNumberStyle = new GUIStyle(GUI.skin.label);
        lineNumberStyle.font = Font.CreateDynamicFontFromOSFont("Consolas", 14);
        lineNumberStyle.fontSize = 14;
        lineNumberStyle.normal.textColor = new Color(0.35f, 0.35f, 0.5f);
        lineNumberStyle.alignment = TextAnchor.UpperRight;
        lineNumberStyle.padding = new RectOffset(4, 6, 10, 0);
        lineNumberStyle.wordWrap = false;

        // Tab type colors
        Texture2D serverTex = MakeTex(1, 1, new Color(0.14f, 0.16f, 0.26f));
        Texture2D localTex = MakeTex(1, 1, new Color(0.22f, 0.18f, 0.10f));
        Texture2D repTex = MakeTex(1, 1, new Color(0.10f, 0.20f, 0.16f));
        Texture2D storageTex = MakeTex(1, 1, new Color(0.18f, 0.14f, 0.20f));

        // Each type style copies tabStyle's padding and margins and changes only the background,
        // so tabs of every type have the same size.
        tabServerStyle = new GUIStyle(tabStyle) { normal = { background = serverTex } };
        tabLocalStyle = new GUIStyle(tabStyle) { normal = { background = localTex } };
        tabReplicatedStyle = new GUIStyle(tabStyle) { normal = { background = repTex } };
        tabStorageStyle = new GUIStyle(tabStyle) { normal = { background = storageTex } };
        tabDirtyStyle = new GUIStyle(GUI.skin.label) { fontSize = 10, normal = { textColor = new Color(1f, 0.7f, 0.2f) }, alignment = TextAnchor.MiddleCenter };
    }

    /// <summary>
    /// Indices at or past the script count are ignored. Selecting a script tab always leaves the
    /// brick tab.
    /// </summary>
    public void SetActiveTab(int index)
    {
        if (ScriptManager.instance != null && index < ScriptManager.instance.Scripts.Count)
        { activeTab = index; isBrickScriptTab = false; }
    }

    public void OpenBrickScript(Brick brick)
    {
        // A null brick leaves the editor state unchanged.
        if (brick == null) return;
        editingBrick = brick;
        // A null ScriptCode is treated as empty, so the template below also covers it.
        brickScriptCode = brick.ScriptCode ?? "";

        // Default template if empty
        if (string.IsNullOrEmpty(brickScriptCode))
        {
            // The brick name is placed inside a single-quoted string. Backslashes are escaped
            // first, so the backslash added before each quote is not doubled. For example, the
            // name It's becomes It\'s.
            brickScriptCode =
                "// Script for '" + brick.Name + "'\n" +
                "// Example: Kill part\n" +
                "const brick = world.bricks.find('" + brick.Name.Replace("\\", "\\\\").Replace("'", "\\'") + "');\n" +
                "brick.touching(player => {\n" +
                "    player.kill();\n" +
                "});\n";
            // The template is written into the brick right away, so the brick holds it even if no
            // edit follows.
            brick.ScriptCode = brickScriptCode;
        }

        // Opening a brick script selects its tab and shows the editor. Drawing still waits for the
        // login gate's Ready phase.
        isBrickScriptTab = true;
        visible = true;
    }

    private void HelpSection(string title, string code)
    {
        GUILayout.Space(8);
        // A new title style is created on each call, so it is not cached the way the InitStyles
        // styles are.
        GUILayout.Label(title, new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, normal = { textColor = new Color(0.8f, 0.8f, 0.9f) } });
        GUILayout.Label(code, helpCodeStyle);
    }

    /// <summary>
    /// Fills a w×h texture with one colour. Apply uploads the pixels so GUI styles can draw it.
    /// </summary>
    private static Texture2D MakeTex(int w, int h, Color c)
    {
        Color[] pix = new Color[w * h];
        for (int i = 0; i < pix.Length; i++) pix[i] = c;
        var tex = new Texture2D(w, h);
        tex.SetPixels(pix);
        tex.Apply();
        return tex;
    }
}
