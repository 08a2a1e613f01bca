/*
 * Holds the signed-in user's workshop sets and uploaded meshes, and wraps the WeldeVio HTTP
 * endpoints that list, create, update and upload to sets. Most public methods check their own busy
 * flag and the WeldeVioAuth login, then start a coroutine that sets the flag and status text and
 * yields on a WeldeVioAPI request whose callback fills captured locals. The coroutine then parses
 * the body with JsonUtility, clears the flag and calls onComplete. LastError and LastStatus are
 * shared by the operations that set them, so each new operation overwrites the previous one's
 * text. A successful create or update chains into FetchSets to refresh Sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeldeVioSetManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later duplicates remove their own component.
    /// </summary>
    public static WeldeVioSetManager instance;

    // === Data ===
    public List<SetInfo> Sets { get; private set; } = new List<SetInfo>();
    /// <summary>
    /// True while DoFetchSets runs; FetchSets ignores calls made while it is set.
    /// </summary>
    public bool IsFetching { get; private set; }
    public bool IsCreating { get; private set; }
    public bool IsUpdating { get; private set; }
    public bool IsUploading { get; private set; }
    /// <summary>
    /// Cleared at the start of every operation except mesh listing, so it only describes the latest
    /// one.
    /// </summary>
    public string LastError { get; private set; } = "";
    public string LastStatus { get; private set; } = "";

    /// <summary>
    /// Field names match the server's JSON keys because JsonUtility maps by field name; timestamps
    /// stay as raw strings.
    /// </summary>
    [Serializable]
    public class SetInfo
    {
        public int id;
        public string name;
        public string description;
        public string genre;
        public bool is_dedicated;
        public string created_at;
        public string updated_at;
    }

    /// <summary>
    /// A missing data array parses as null and is treated as a failure.
    /// </summary>
    [Serializable] private class SetsResponse { public bool success; public SetInfo[] data; }
    [Serializable] private class CreateSetRequest { public string name; public string description; }
    [Serializable] private class CreateSetResponse { public bool success; public SetIdName set; }
    [Serializable] private class SetIdName { public int id; public string name; }
    /// <summary>
    /// JsonUtility writes every serializable field, so is_active appears as false even if never
    /// assigned; DoUpdateSet uses this type only when isActive has a value.
    /// </summary>
    [Serializable] private class UpdateSetRequest { public string name; public string description; public bool is_active; }
    /// <summary>
    /// A missing asset_id parses as 0, which DoUploadMesh reports as failure.
    /// </summary>
    [Serializable] private class MeshUploadResponse { public bool success; public int asset_id; }
    [Serializable] public class MeshInfo { public int id; public string created_at; }
    [Serializable] private class MeshListResponse { public bool success; public MeshInfo[] data; }
    /// <summary>
    /// Its own flag, separate from IsUploading, so a mesh upload and a BRK upload can run at the
    /// same time.
    /// </summary>
    public bool IsMeshUploading { get; private set; }
    public int LastMeshAssetId { get; private set; }
    public List<MeshInfo> Meshes { get; private set; } = new List<MeshInfo>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    // === Public Methods ===

    public void FetchSets()
    {
        // Dereferences WeldeVioAuth.instance, so the auth object must exist; a refused call starts
        // nothing and sets no error.
        if (IsFetching || !WeldeVioAuth.instance.IsLoggedIn) return;
        StartCoroutine(DoFetchSets());
    }

    public void CreateSet(string name, string description, Action<bool, int> onComplete = null)
    {
        // A refused call never invokes onComplete.
        if (IsCreating || !WeldeVioAuth.instance.IsLoggedIn) return;
        StartCoroutine(DoCreateSet(name, description, onComplete));
    }

    /// <summary>
    /// When isActive is null, is_active is left out of the request body.
    /// </summary>
    public void UpdateSet(int setId, string name, string description, bool? isActive = null, Action<bool> onComplete = null)
    {
        if (IsUpdating || !WeldeVioAuth.instance.IsLoggedIn) return;
        StartCoroutine(DoUpdateSet(setId, name, description, isActive, onComplete));
    }

    public void UploadBrk(int setId, byte[] brkData, string filename = "map.brk", Action<bool> onComplete = null)
    {
        if (IsUploading || !WeldeVioAuth.instance.IsLoggedIn) return;
        StartCoroutine(DoUploadBrk(setId, brkData, filename, onComplete));
    }

    /// <summary>
    /// FetchMeshes is not covered because it keeps no flag.
    /// </summary>
    public bool IsBusy => IsFetching || IsCreating || IsUpdating || IsUploading || IsMeshUploading;

    // === Mesh Upload ===

    public void UploadMesh(int setId, byte[] meshData, string filename, Action<bool, int> onComplete = null)
    {
        if (IsMeshUploading || !WeldeVioAuth.instance.IsLoggedIn) return;
        StartCoroutine(DoUploadMesh(setId, meshData, filename, onComplete));
    }

    private IEnumerator DoUploadMesh(int setId, byte[] meshData, string filename, Action<bool, int> onComplete)
    {
        IsMeshUploading = true;
        LastError = "";
        // Integer division, so 1500 bytes reads "1KB" and anything under 1024 bytes reads "0KB".
        LastStatus = $"Uploading mesh {meshData.Length / 1024}KB...";
        // Reset so a failed upload leaves 0, not an earlier upload's ID.
        LastMeshAssetId = 0;
        bool success = false;
        string response = "";

        // The lambda stores the result in locals that the code after the yield reads.
        yield return WeldeVioAPI.UploadFile(
            $"v1/workshop/sets/{setId}/uploadMesh",
            WeldeVioAuth.instance.Token,
            "mesh", meshData, filename,
            (ok, resp, code) => { success = ok; response = resp; }
        );

        int assetId = 0;
        if (success)
        {
            try
            {
                var parsed = JsonUtility.FromJson<MeshUploadResponse>(response);
                if (parsed != null && parsed.success)
                {
                    assetId = parsed.asset_id;
                    LastMeshAssetId = assetId;
                    LastStatus = $"Mesh uploaded! Asset ID: {assetId}";
                    Debug.Log($"[WeldeVioSetManager] Uploaded mesh to set {setId}, asset ID: {assetId}");
                }
                else
                {
                    LastError = "Mesh upload failed";
                    LastStatus = "";
                }
            }
            catch (Exception e)
            {
                LastError = "Parse error: " + e.Message;
                LastStatus = "";
            }
        }
        else
        {
            LastError = "Mesh upload failed";
            LastStatus = "";
        }

        IsMeshUploading = false;
        // Success is reported only when the request succeeded and asset_id is positive; the
        // callback gets 0 otherwise.
        onComplete?.Invoke(success && assetId > 0, assetId);
    }

    public void FetchMeshes(int setId)
    {
        // No busy flag, so overlapping calls each replace Meshes when they finish and the last one
        // to finish wins.
        if (!WeldeVioAuth.instance.IsLoggedIn) return;
        StartCoroutine(DoFetchMeshes(setId));
    }

    private IEnumerator DoFetchMeshes(int setId)
    {
        bool success = false;
        string response = "";

        yield return WeldeVioAPI.Get(
            $"v1/workshop/sets/{setId}/meshes",
            WeldeVioAuth.instance.Token,
            (ok, resp, code) => { success = ok; response = resp; }
        );

        // On failure Meshes keeps its old contents and no error text is set.
        if (success)
        {
            try
            {
                var parsed = JsonUtility.FromJson<MeshListResponse>(response);
                if (parsed != null && parsed.success && parsed.data != null)
                {
                    // Cleared only after a successful parse, so a bad response never empties the
                    // list.
                    Meshes.Clear();
                    Meshes.AddRange(parsed.data);
                    Debug.Log($"[WeldeVioSetManager] Fetched {Meshes.Count} meshes for set {setId}");
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[WeldeVioSetManager] Mesh list parse error: " + e.Message);
            }
        }
    }

    // === Coroutines ===

    private IEnumerator DoFetchSets()
    {
        IsFetching = true;
        LastError = "";
        LastStatus = "Fetching sets...";

        bool success = false;
        string response = "";
        // Kept so the failure message can show the HTTP status.
        long httpCode = 0;
        
        yield return WeldeVioAPI.Get("v1/workshop/sets", WeldeVioAuth.instance.Token,
            (ok, resp, code) => { success = ok; response = resp; httpCode = code; });

        if (success)
        {
            try
            {
                var parsed = JsonUtility.FromJson<SetsResponse>(response);
                if (parsed != null && parsed.success && parsed.data != null)
                {
                    // The list is replaced, not merged.
                    Sets.Clear();
                    Sets.AddRange(parsed.data);
                    Debug.Log($"[WeldeVioSetManager] Fetched {Sets.Count} sets");
                }
                else
                {
                    LastError = "Failed to parse sets";
                    Debug.LogWarning("[WeldeVioSetManager] Parse fail. Response: " + response);
                }
            }
            catch (Exception e)
            {
                LastError = "Parse error: " + e.Message;
            }
        }
        else
        {
            LastError = $"Failed to fetch sets (HTTP {httpCode})";
            Debug.LogError($"[WeldeVioSetManager] Fetch failed. HTTP {httpCode}, Body: {response}");
        }

        // The flag is cleared and the status emptied on every path, success or failure.
        IsFetching = false;
        LastStatus = "";
    }

    private IEnumerator DoCreateSet(string name, string description, Action<bool, int> onComplete)
    {
        IsCreating = true;
        LastError = "";
        LastStatus = "Creating set...";

        var reqData = new CreateSetRequest { name = name, description = description };
        string json = JsonUtility.ToJson(reqData);

        bool success = false;
        string response = "";
        
        yield return WeldeVioAPI.PostJSON("v1/workshop/sets/create", json, WeldeVioAuth.instance.Token,
            (ok, resp, code) => { success = ok; response = resp; });

        int newSetId = 0;
        if (success)
        {
            try
            {
                var parsed = JsonUtility.FromJson<CreateSetResponse>(response);
                if (parsed != null && parsed.success)
                {
                    newSetId = parsed.set.id;
                    Debug.Log($"[WeldeVioSetManager] Created set '{parsed.set.name}' (ID: {newSetId})");
                    
                    // Refresh the sets list
                    FetchSets();
                }
                else
                {
                    LastError = "Failed to create set";
                }
            }
            catch (Exception e)
            {
                LastError = "Parse error: " + e.Message;
            }
        }
        else
        {
            LastError = "Create request failed";
        }

        IsCreating = false;
        LastStatus = "";
        // A success response without a positive set id is still reported as failure.
        onComplete?.Invoke(success && newSetId > 0, newSetId);
    }

    private IEnumerator DoUpdateSet(int setId, string name, string description, bool? isActive, Action<bool> onComplete)
    {
        IsUpdating = true;
        LastError = "";
        LastStatus = "Updating set...";

        var reqData = new UpdateSetRequest { name = name, description = description };
        if (isActive.HasValue) reqData.is_active = isActive.Value;
        // Without isActive the request leaves is_active out, so the set keeps its state
        string json = isActive.HasValue ? JsonUtility.ToJson(reqData) : JsonUtility.ToJson(new CreateSetRequest { name = name, description = description });

        bool success = false;
        
        yield return WeldeVioAPI.PostJSON($"v1/workshop/sets/{setId}/update", json, WeldeVioAuth.instance.Token,
            (ok, resp, code) => { success = ok; });

        if (success)
        {
            Debug.Log($"[WeldeVioSetManager] Updated set {setId}");
            // Dropped if a fetch is already running, so Sets may still show the old values.
            FetchSets();
        }
        else
        {
            LastError = "Update failed";
        }

        IsUpdating = false;
        LastStatus = "";
        onComplete?.Invoke(success);
    }

    private IEnumerator DoUploadBrk(int setId, byte[] brkData, string filename, Action<bool> onComplete)
    {
        IsUploading = true;
        LastError = "";
        LastStatus = $"Uploading {brkData.Length / 1024}KB...";

        bool success = false;

        yield return WeldeVioAPI.UploadFile(
            $"v1/workshop/sets/{setId}/uploadBrk",
            WeldeVioAuth.instance.Token,
            "brk",
            brkData,
            filename,
            (ok, resp, code) => { success = ok; }
        );

        if (success)
        {
            // "Published!" stays until the next operation resets the status; a failure clears it.
            LastStatus = "Published!";
            Debug.Log($"[WeldeVioSetManager] Uploaded BRK to set {setId}");
        }
        else
        {
            LastError = "Upload failed";
            LastStatus = "";
        }

        IsUploading = false;
        // Called on both paths with the request's success, after the busy flag is cleared.
        onComplete?.Invoke(success);
    }
}
