/*
 * Gates the app behind a minimum-version check. At startup a coroutine fetches a tag and an
 * optional download URL from the API, then compares the tag numerically with Application.version.
 * Only if the running build is older does a second coroutine stream an installer to the temp
 * cache, launch it and quit. The coroutines talk to the overlay only through State,
 * DownloadProgress, LatestTag, DownloadUrl and ErrorMessage, which OnGUI reads every frame. Any
 * failure during the check resolves to UpToDate so the app keeps running, while download or launch
 * failures move to Error, where the overlay offers retry, manual download or quit.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Checks the server's minimum version endpoint on startup, and if the
/// running version is outdated, downloads the installer and triggers
/// a silent restart.
/// </summary>
public class WorkshopUpdater : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later duplicates remove only their own component in
    /// Awake, not their GameObject.
    /// </summary>
    public static WorkshopUpdater instance;

    /// <summary>
    /// JsonUtility fills these public fields by matching their names to the JSON keys, so tag and
    /// download_url must keep these exact spellings; a missing key leaves the field null.
    /// </summary>
    [Serializable]
    private class MinVersionResponse
    {
        public string tag;
        public string download_url;
    }

    /// <summary>
    /// Checking and UpToDate leave the screen untouched; the other four states make OnGUI cover the
    /// screen with the update overlay.
    /// </summary>
    public enum UpdateState
    {
        Checking,
        UpToDate,
        UpdateRequired,
        Downloading,
        Installing,
        Error
    }

    public UpdateState State { get; private set; }
    /// <summary>
    /// Fraction from 0 to 1, copied from the request each frame while downloading and forced to 1
    /// once the download succeeds.
    /// </summary>
    public float DownloadProgress { get; private set; }
    public string LatestTag { get; private set; } = "";
    /// <summary>
    /// Empty means DownloadAndInstall falls back to the API's default Windows installer endpoint.
    /// </summary>
    public string DownloadUrl { get; private set; } = "";
    public string ErrorMessage { get; private set; } = "";

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            return;
        }

        Destroy(this);
    }

    private void Start()
    {
        StartCoroutine(CheckForUpdate());
    }

    private IEnumerator CheckForUpdate()
    {
        State = UpdateState.Checking;

        string url = WeldeVioAPI.BaseUrl + "v1/workshop/minimumVersion";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.SetRequestHeader("Accept", "application/json");
            // Seconds; a timeout counts as a failed request and lands in the branch below.
            request.timeout = 10;

            yield return request.SendWebRequest();

            // A failed check is treated as up to date, so an unreachable server never blocks the
            // app.
            if (request.result != UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.LogWarning($"[WorkshopUpdater] Version check failed: {request.error}");
                State = UpdateState.UpToDate;
                yield break;
            }

            try
            {
                MinVersionResponse response = JsonUtility.FromJson<MinVersionResponse>(request.downloadHandler.text);
                // An empty or keyless body parses to an empty tag and ends the check without an
                // update.
                if (response == null || string.IsNullOrEmpty(response.tag))
                {
                    State = UpdateState.UpToDate;
                    yield break;
                }

                LatestTag = response.tag;
                DownloadUrl = response.download_url ?? "";

                // Compare: strip leading 'v' from both, parse as comparable versions
                string currentVer = Application.version.TrimStart('v', 'V');
                // For example a tag of v1.4.2 becomes 1.4.2 before comparison; TrimStart removes
                // every leading v or V, not just one.
                string serverVer = response.tag.TrimStart('v', 'V');

                // Only a strictly older running version triggers the update; an equal or newer
                // build, e.g. 1.5.0 against a server tag of 1.4.9, stays UpToDate.
                if (CompareVersions(currentVer, serverVer) < 0)
                {
                    UnityEngine.Debug.Log($"[WorkshopUpdater] Update required: {Application.version} → {response.tag}");
                    State = UpdateState.UpdateRequired;
                    StartCoroutine(DownloadAndInstall());
                }
                else
                {
                    UnityEngine.Debug.Log($"[WorkshopUpdater] Up to date ({Application.version})");
                    State = UpdateState.UpToDate;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"[WorkshopUpdater] Failed to parse version response: {e.Message}");
                State = UpdateState.UpToDate;
            }
        }
    }

    private IEnumerator DownloadAndInstall()
    {
        State = UpdateState.Downloading;
        DownloadProgress = 0f;

        string url = string.IsNullOrEmpty(DownloadUrl)
            ? WeldeVioAPI.BaseUrl + "v1/workshop/downloadInstaller/windows"
            : DownloadUrl;

        // A fixed file name, so every attempt, Retry included, reuses the same path in the temp
        // cache; errors while deleting an old copy are swallowed.
        string tempPath = Path.Combine(Application.temporaryCachePath, "WeldeVio-WorkshopSetup.exe");

        // Remove any previously downloaded installer
        try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // Streams the body straight to disk instead of memory; removeFileOnAbort deletes a
            // partial file if the request is aborted.
            request.downloadHandler = new DownloadHandlerFile(tempPath) { removeFileOnAbort = true };
            request.timeout = 300; // 5 minutes

            var op = request.SendWebRequest();

            // Polls once per frame rather than yielding the operation, so DownloadProgress, and
            // the bar drawn from it, advances during the download.
            while (!op.isDone)
            {
                DownloadProgress = request.downloadProgress;
                yield return null;
            }

            // Error switches the overlay to DrawErrorUI, whose Retry button runs this coroutine
            // again from the start.
            if (request.result != UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.LogError($"[WorkshopUpdater] Download failed: {request.error}");
                ErrorMessage = "Download failed: " + request.error;
                State = UpdateState.Error;
                yield break;
            }
        }

        DownloadProgress = 1f;
        UnityEngine.Debug.Log($"[WorkshopUpdater] Installer downloaded to {tempPath}");

        // Launch installer detached, then quit our app so files aren't locked
        State = UpdateState.Installing;

        // Yielding a frame lets OnGUI draw the Installing message before the installer starts and
        // the app quits.
        yield return null; // let one frame finish

        bool launched = false;
        try
        {
            // UseShellExecute lets the operating system open the downloaded executable directly;
            // the switches are passed to the installer unchanged and interpreted only by it.
            var psi = new ProcessStartInfo
            {
                FileName = tempPath,
                Arguments = "/VERYSILENT /SUPPRESSMSGBOXES /CLOSEAPPLICATIONS /RESTARTAPPLICATIONS /NORESTART",
                UseShellExecute = true
            };
            Process.Start(psi);
            launched = true;
            UnityEngine.Debug.Log("[WorkshopUpdater] Installer launched, quitting application.");
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"[WorkshopUpdater] Failed to launch installer: {e.Message}");
            ErrorMessage = "Failed to launch installer: " + e.Message;
            State = UpdateState.Error;
        }

        // Quits only after a successful launch, otherwise the Error overlay stays up; the
        // one-second wait separates starting the installer from closing this app.
        if (launched)
        {
            // Give the installer a moment to start, then close
            yield return new WaitForSeconds(1f);
            Application.Quit();
        }
    }

    /// <summary>
    /// Compares dot-separated numeric parts left to right, treating a missing or non-numeric part
    /// as 0. For 1.2 against 1.10 the first parts tie, then 2 &lt; 10 gives -1. 1.2 against 1.2.0
    /// gives 0, and in 2.0-beta the second part fails to parse and counts as 0.
    /// </summary>
    private static int CompareVersions(string a, string b)
    {
        var ap = a.Split('.');
        var bp = b.Split('.');

        for (int i = 0; i < Mathf.Max(ap.Length, bp.Length); i++)
        {
            int av = 0, bv = 0;
            if (i < ap.Length) int.TryParse(ap[i], out av);
            if (i < bp.Length) int.TryParse(bp[i], out bv);

            if (av < bv) return -1;
            if (av > bv) return 1;
        }
        return 0;
    }

    // ---------------------------------------------------------------- UI

    private bool stylesInit;
    private GUIStyle bgStyle;
    private GUIStyle panelStyle;
    private GUIStyle headerStyle;
    private GUIStyle labelStyle;
    private GUIStyle errorStyle;
    private GUIStyle btnPrimary;
    private GUIStyle btnStyle;
    private GUIStyle verStyle;
    private GUIStyle progressBgStyle;
    private GUIStyle progressFillStyle;

    private void OnGUI()
    {
        // Only the four update-related states draw anything; while Checking or UpToDate the app's
        // own UI is left alone.
        if (State != UpdateState.UpdateRequired && State != UpdateState.Downloading &&
            State != UpdateState.Installing && State != UpdateState.Error)
            return;

        InitStyles();

        // Lays out in a virtual space 1080 pixels high. At a height of 2160 the scale is 2, so a
        // 3840-wide screen becomes 1920 by 1080. The clamp keeps the scale between 0.5 and 3.
        float scale = Mathf.Clamp(Screen.height / 1080f, 0.5f, 3f);
        var prev = GUI.matrix;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));

        float w = Screen.width / scale;
        float h = Screen.height / scale;

        // The full-screen box is drawn first so the nearly opaque backdrop sits behind the panel
        // and hides the app beneath.
        GUI.Box(new Rect(0, 0, w, h), "", bgStyle);

        float panelW = 440f, panelH = 320f;
        float panelX = w / 2f - panelW / 2f;
        float panelY = h / 2f - panelH / 2f;
        GUILayout.BeginArea(new Rect(panelX, panelY, panelW, panelH), panelStyle);

        if (State == UpdateState.Error)
        {
            DrawErrorUI();
        }
        else
        {
            DrawUpdateUI();
        }

        GUILayout.Space(6);
        GUILayout.Label("v" + Application.version, verStyle);

        GUILayout.EndArea();
        // Restores the previous matrix so the scaling applies only to this overlay.
        GUI.matrix = prev;
    }

    private void DrawUpdateUI()
    {
        GUILayout.Label("Updating Workshop", headerStyle);
        GUILayout.Space(8);

        string status;
        if (State == UpdateState.UpdateRequired || State == UpdateState.Downloading)
        {
            // UpdateRequired lasts only until DownloadAndInstall sets Downloading, so the
            // preparing text may show briefly or not at all; a progress of 0.456 rounds to 46%.
            string pct = State == UpdateState.UpdateRequired ? "Preparing update..." : $"Downloading update... {Mathf.RoundToInt(DownloadProgress * 100)}%";
            status = $"A new version is available ({LatestTag}).\nCurrent version: {Application.version}\n\n{pct}";
        }
        else if (State == UpdateState.Installing)
        {
            status = "Installing update...\n\nThe application will restart shortly.";
        }
        else
        {
            // OnGUI sends Error to DrawErrorUI, so this branch only guards against any other
            // state.
            return;
        }

        GUILayout.Label(status, labelStyle);

        // Progress bar
        if (State == UpdateState.UpdateRequired || State == UpdateState.Downloading)
        {
            GUILayout.Space(12);
            Rect barRect = GUILayoutUtility.GetRect(0, 20, GUILayout.ExpandWidth(true));
            GUI.Box(barRect, "", progressBgStyle);
            // The fill is inset 2 pixels on each side. In the 392-wide content area left by the
            // panel's 24-pixel padding, that is 388 times the progress, e.g. 194 at 50%.
            GUI.Box(new Rect(barRect.x + 2, barRect.y + 2, (barRect.width - 4) * DownloadProgress, barRect.height - 4), "", progressFillStyle);
        }
    }

    private void DrawErrorUI()
    {
        GUILayout.Label("Update Failed", headerStyle);
        GUILayout.Space(8);

        GUILayout.Label(ErrorMessage, errorStyle);
        GUILayout.Space(16);

        if (GUILayout.Button("Retry", btnPrimary, GUILayout.Height(34)))
        {
            ErrorMessage = "";
            // Restarts the whole download, which clears any earlier installer file and sets
            // Downloading, replacing this error view.
            StartCoroutine(DownloadAndInstall());
        }
        GUILayout.Space(6);

        if (GUILayout.Button("Download Manually", btnStyle, GUILayout.Height(28)))
        {
            // Uses the server-provided URL when one was received, otherwise a fixed page.
            Application.OpenURL(
                string.IsNullOrEmpty(DownloadUrl)
                    ? "https://www.workshop-updates.example/workshop"
                    : DownloadUrl
            );
        }
        GUILayout.Space(6);

        if (GUILayout.Button("Quit", btnStyle, GUILayout.Height(28)))
        {
            Application.Quit();
        }
    }

    private void InitStyles()
    {
        // Styles are built once and lazily here because GUI.skin may only be accessed from inside
        // OnGUI.
        if (stylesInit) return;
        stylesInit = true;

        var bgTex = MakeTex(1, 1, new Color(0.05f, 0.05f, 0.08f, 0.97f));
        var panelTex = MakeTex(1, 1, new Color(0.12f, 0.12f, 0.18f, 0.98f));
        var btnTex = MakeTex(1, 1, new Color(0.25f, 0.25f, 0.35f, 1f));
        var btnHoverTex = MakeTex(1, 1, new Color(0.3f, 0.3f, 0.42f, 1f));
        var accentTex = MakeTex(1, 1, new Color(0.22f, 0.55f, 0.95f, 1f));
        var accentHoverTex = MakeTex(1, 1, new Color(0.18f, 0.45f, 0.85f, 1f));
        var darkTex = MakeTex(1, 1, new Color(0.08f, 0.08f, 0.12f, 1f));
        var fillTex = MakeTex(1, 1, new Color(0.22f, 0.55f, 0.95f, 1f));

        bgStyle = new GUIStyle(GUI.skin.box) { normal = { background = bgTex } };
        panelStyle = new GUIStyle(GUI.skin.box);
        panelStyle.normal.background = panelTex;
        panelStyle.padding = new RectOffset(24, 24, 24, 24);

        headerStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 20,
            fontStyle = FontStyle.Bold,
            normal = { textColor = new Color(1f, 0.85f, 0.3f) }
        };

        labelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 13,
            wordWrap = true,
            normal = { textColor = new Color(0.75f, 0.75f, 0.85f) }
        };

        errorStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 13,
            wordWrap = true,
            normal = { textColor = new Color(1f, 0.4f, 0.4f) }
        };

        btnPrimary = new GUIStyle(GUI.skin.button);
        btnPrimary.normal.background = accentTex;
        btnPrimary.hover.background = accentHoverTex;
        btnPrimary.normal.textColor = Color.white;
        btnPrimary.hover.textColor = Color.white;
        btnPrimary.fontSize = 14;
        btnPrimary.fontStyle = FontStyle.Bold;

        btnStyle = new GUIStyle(GUI.skin.button);
        btnStyle.normal.background = btnTex;
        btnStyle.hover.background = btnHoverTex;
        btnStyle.normal.textColor = new Color(0.85f, 0.85f, 0.95f);
        btnStyle.hover.textColor = Color.white;
        btnStyle.fontSize = 13;

        verStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleCenter,
            fontSize = 11,
            normal = { textColor = new Color(0.4f, 0.4f, 0.5f) }
        };

        progressBgStyle = new GUIStyle(GUI.skin.box)
        {
            normal = { background = darkTex }
        };
        progressFillStyle = new GUIStyle(GUI.skin.box)
        {
            normal = { background = fillTex }
        };
    }

    /// <summary>
    /// Fills a texture with one colour; the 1x1 textures made here are stretched by each GUIStyle
    /// to fill its box, and Apply uploads the pixels so they render.
    /// </summary>
    private static Texture2D MakeTex(int w, int h, Color c)
    {
        var pix = new Color[w * h];
        for (int i = 0; i < pix.Length; i++) pix[i] = c;
        var tex = new Texture2D(w, h);
        tex.SetPixels(pix);
        tex.Apply();
        return tex;
    }
}
