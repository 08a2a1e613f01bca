using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Calls the WeldeVio web API. Each call is a coroutine that calls back
/// (ok, body or bytes, HTTP code), sending the bearer token when there is one.
/// </summary>
public static class WeldeVioAPI
{
    /// <summary>The API's base URL: the setting WELDEVIO_API_URL, else the workshop's own address.</summary>
    public static string BaseUrl
    {
        get
        {
            string url = Environment.GetEnvironmentVariable("WELDEVIO_API_URL");
            if (string.IsNullOrEmpty(url)) url = "https://api.workshop-updates.example/";
            // BaseUrl always ends in "/", so callers append an endpoint straight after it. A
            // setting without the trailing slash gets one added.
            return url.EndsWith("/") ? url : url + "/";
        }
    }

    /// <summary>
    /// onComplete runs once the request ends, whether it succeeded or failed, and before the using
    /// block disposes the request. A failed call passes ok false with whatever body and code came
    /// back.
    /// </summary>
    public static IEnumerator Get(string endpoint, string token, Action<bool, string, long> onComplete)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(BaseUrl + endpoint))
        {
            yield return Send(request, token);
            onComplete(request.result == UnityWebRequest.Result.Success, request.downloadHandler.text, request.responseCode);
        }
    }

    public static IEnumerator PostJSON(string endpoint, string json, string token, Action<bool, string, long> onComplete)
    {
        using (UnityWebRequest request = new UnityWebRequest(BaseUrl + endpoint, "POST"))
        {
            // The body is the JSON string encoded as UTF-8. Encoding.GetBytes throws on a null
            // string, so json must not be null.
            request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
            // A UnityWebRequest built from a URL and method has no download handler, so without
            // this line downloadHandler.text would have nothing to read.
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            yield return Send(request, token);
            onComplete(request.result == UnityWebRequest.Result.Success, request.downloadHandler.text, request.responseCode);
        }
    }

    public static IEnumerator DownloadBytes(string endpoint, string token, Action<bool, byte[], long> onComplete)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(BaseUrl + endpoint))
        {
            yield return Send(request, token);
            onComplete(request.result == UnityWebRequest.Result.Success, request.downloadHandler.data, request.responseCode);
        }
    }

    public static IEnumerator UploadFile(string endpoint, string token, string fieldName, byte[] data, string fileName, Action<bool, string, long> onComplete)
    {
        WWWForm form = new WWWForm();
        // The file goes up as one multipart form field, under fieldName and with fileName as its
        // file name.
        form.AddBinaryData(fieldName, data, fileName, "application/octet-stream");
        using (UnityWebRequest request = UnityWebRequest.Post(BaseUrl + endpoint, form))
        {
            yield return Send(request, token);
            onComplete(request.result == UnityWebRequest.Result.Success, request.downloadHandler.text, request.responseCode);
        }
    }

    static IEnumerator Send(UnityWebRequest request, string token)
    {
        // The timeout is in seconds. A request that runs past it ends with a result other than
        // Success.
        request.timeout = 60;
        // A null or empty token sends no Authorization header at all.
        if (!string.IsNullOrEmpty(token)) request.SetRequestHeader("Authorization", "Bearer " + token);
        yield return request.SendWebRequest();
    }
}
