/*
 * Keeps an in-memory list of script files for one workshop set, loads it from the server and
 * writes it back in a single bulk request. FetchScripts and SaveAllScripts each start a coroutine
 * guarded by the IsFetching or IsSaving flag, and they report results through LastError and
 * LastStatus instead of exceptions. AddScript and RemoveScript change only the local list and set
 * HasUnsavedChanges, so nothing reaches the server until SaveAllScripts runs. After a successful
 * save it fetches again, so the list is rebuilt from the server's reply. CurrentSetId ties the
 * list to one set, and fetching a different set first empties the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Manages the JavaScript scripts of a workshop set.
/// The API returns a unified list with a script_type field.
/// </summary>
public class ScriptManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys only its own component, not its GameObject.
    /// </summary>
    public static ScriptManager instance;

    /// <summary>
    /// The list order is the order sent by a bulk save, and each successfully parsed fetch replaces
    /// the whole list.
    /// </summary>
    public List<ScriptFile> Scripts { get; private set; } = new List<ScriptFile>();
    /// <summary>
    /// Zero until the first FetchScripts, and SaveAllScripts refuses to run while it is zero.
    /// </summary>
    public int CurrentSetId { get; private set; }
    public bool IsFetching { get; private set; }
    public bool IsSaving { get; private set; }
    public string LastError { get; private set; } = "";
    public string LastStatus { get; private set; } = "";
    /// <summary>
    /// The public setter lets editing code flag changes; a successful load or save clears it.
    /// </summary>
    public bool HasUnsavedChanges { get; set; }

    [System.Serializable]
    public class ScriptFile
    {
        public int id;
        public string filename;
        public string code;
        public int sortOrder;
        public string script_type = "server"; // "server", "replicated" or "server_storage"
        /// <summary>
        /// AddScript sets this and a successful save clears it; fetched entries start false.
        /// </summary>
        public bool isDirty; // changed since the last load or save
    }

    private void Awake()
    {
        if (instance == null) instance = this;
        else Destroy(this);
    }

    // ---- Fetch ----
    public void FetchScripts(int setId)
    {
        // Returns silently while a fetch is running or the user is logged out, so the caller gets
        // no signal that nothing happened.
        if (IsFetching || !WeldeVioAuth.instance.IsLoggedIn) return;
        if (setId != CurrentSetId) Scripts.Clear(); // another set's scripts must not be saved to this one
        CurrentSetId = setId;
        StartCoroutine(DoFetch(setId));
    }

    private IEnumerator DoFetch(int setId)
    {
        IsFetching = true;
        LastError = ""; LastStatus = "Loading scripts...";

        bool success = false;
        string response = "";

        // The callback only copies its results into the locals; the coroutine resumes once the
        // request finishes and checks them here, and the status code is ignored.
        yield return WeldeVioAPI.Get($"v1/workshop/sets/{setId}/scripts", WeldeVioAuth.instance.Token,
            (ok, resp, code) => { success = ok; response = resp; });

        if (success)
        {
            try
            {
                // JsonUtility needs a top-level object, so the reply is read as {"data":[...]};
                // missing fields take default values.
                var r = JsonUtility.FromJson<ScriptsResponse>(response);
                // If the reply fails to parse, FromJson throws before this line, and the previous
                // list survives.
                Scripts.Clear();
                if (r != null && r.data != null)
                {
                    for (int i = 0; i < r.data.Length; i++)
                    {
                        Scripts.Add(new ScriptFile
                        {
                            id = r.data[i].id,
                            filename = r.data[i].filename,
                            code = r.data[i].code,
                            sortOrder = r.data[i].sort_order,
                            script_type = string.IsNullOrEmpty(r.data[i].script_type) ? "server" : r.data[i].script_type
                        });
                    }
                }
                HasUnsavedChanges = false;
                Debug.Log($"[ScriptManager] Loaded {Scripts.Count} scripts for set {setId}");
            }
            catch (System.Exception e)
            {
                LastError = "Parse error: " + e.Message;
            }
        }
        else
        {
            LastError = "Failed to load scripts";
        }

        // Both flags are reset on success, parse failure and request failure, so another fetch can
        // always start.
        IsFetching = false;
        LastStatus = "";
    }

    // ---- Save All ----
    public void SaveAllScripts(System.Action<bool> onComplete = null)
    {
        // Needs a set chosen through FetchScripts first; a call made while a save is running is
        // dropped.
        if (IsSaving || CurrentSetId == 0) return;
        StartCoroutine(DoSaveAll(onComplete));
    }

    private IEnumerator DoSaveAll(System.Action<bool> onComplete)
    {
        IsSaving = true;
        LastError = ""; LastStatus = "Saving scripts...";

        // The body is built once before the request, so the list as it stands at this moment is
        // what gets sent.
        string bulkJson = BuildBulkJson();

        bool success = false;
        yield return WeldeVioAPI.PostJSON($"v1/workshop/sets/{CurrentSetId}/scripts/bulk", bulkJson,
            WeldeVioAuth.instance.Token, (ok, resp, code) => { success = ok; });

        if (success)
        {
            HasUnsavedChanges = false;
            foreach (ScriptFile s in Scripts) s.isDirty = false;
            LastStatus = "Saved!";
            Debug.Log("[ScriptManager] Scripts saved");
            // Re-fetch to confirm what the server actually has
            FetchScripts(CurrentSetId);
        }
        else
        {
            LastError = "Save failed";
            LastStatus = "";
        }

        // The re-fetch above is only started, so onComplete can run before the reloaded list
        // arrives.
        IsSaving = false;
        onComplete?.Invoke(success);
    }

    /// <summary>
    /// Writes {"scripts":[{"filename":..,"code":..,"script_type":..},...]} by hand; id and
    /// sortOrder are not sent, only list order. An empty list gives {"scripts":[]}.
    /// </summary>
    private string BuildBulkJson()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("{\"scripts\":[");
        for (int i = 0; i < Scripts.Count; i++)
        {
            if (i > 0) sb.Append(",");
            sb.Append("{\"filename\":\"");
            sb.Append(EscapeJson(Scripts[i].filename));
            sb.Append("\",\"code\":\"");
            sb.Append(EscapeJson(Scripts[i].code));
            sb.Append("\",\"script_type\":\"");
            sb.Append(EscapeJson(Scripts[i].script_type));
            sb.Append("\"}");
        }
        sb.Append("]}");
        return sb.ToString();
    }

    /// <summary>
    /// Backslashes are escaped first so the backslashes added for quotes, newlines and tabs are not
    /// doubled again. For example, a"b becomes a\"b, and null or empty input becomes "".
    /// </summary>
    private static string EscapeJson(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        return s
            .Replace("\\", "\\\\")
            .Replace("\"", "\\\"")
            .Replace("\n", "\\n")
            .Replace("\r", "\\r")
            .Replace("\t", "\\t");
    }

    // ---- Script list management ----
    public void AddScript(string filename = null, string scriptType = "server")
    {
        if (string.IsNullOrEmpty(filename))
        {
            // The next number whose name no script has yet (an earlier script may have been removed)
            for (int n = Scripts.Count + 1; string.IsNullOrEmpty(filename) || Scripts.Exists(s => s.filename == filename); n++)
            {
                // Any type other than "server" or "replicated" gets store names. Example: with
                // main.js and script2.js present, n starts at 3, gives script3.js, which is free,
                // and the loop ends; main.js is used only when the list is empty.
                if (scriptType == "server")
                    filename = n == 1 ? "main.js" : $"script{n}.js";
                else if (scriptType == "replicated")
                    filename = $"module{n}.js";
                else
                    filename = $"store{n}.js";
            }
        }

        // An unknown scriptType gets the server template but keeps its own script_type value.
        string defaultCode;
        if (scriptType == "replicated")
        {
            defaultCode =
"// " + filename + " (ReplicatedStorage)\n" +
"// Shared module - require() this from other scripts\n\n" +
"module.exports = {\n" +
"    // Add shared functions/data here\n" +
"};\n";
        }
        else if (scriptType == "server_storage")
        {
            defaultCode =
"// " + filename + " (ServerStorage)\n" +
"// Server-only module - require() this from server scripts\n\n" +
"module.exports = {\n" +
"    // Add server-only functions/data here\n" +
"};\n";
        }
        else
        {
            defaultCode =
"// " + filename + "\n\n" +
"Game.on('playerJoin', (player) => {\n" +
"    player.message('Welcome!');\n" +
"});\n";
        }

        // sortOrder is the count before the add, which equals the new entry's index.
        Scripts.Add(new ScriptFile
        {
            id = 0, // new, unsaved
            filename = filename,
            code = defaultCode,
            sortOrder = Scripts.Count,
            script_type = scriptType,
            isDirty = true
        });
        HasUnsavedChanges = true;
    }

    /// <summary>
    /// An out-of-range index is ignored; a removal reaches the server only through the next
    /// SaveAllScripts.
    /// </summary>
    public void RemoveScript(int index)
    {
        if (index >= 0 && index < Scripts.Count)
        {
            Scripts.RemoveAt(index);
            HasUnsavedChanges = true;
        }
    }

    // ---- JSON models ----
    [System.Serializable] private class ScriptsResponse { public ScriptData[] data; }
    /// <summary>
    /// The field names match the snake_case JSON keys because JsonUtility maps values by field
    /// name.
    /// </summary>
    [System.Serializable] private class ScriptData
    {
        public int id;
        public string filename;
        public string code;
        public int sort_order;
        public string script_type;
    }
}
