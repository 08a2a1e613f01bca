/*
 * Start reads a saved token, and RestoreSession asks v1/auth/me whether it is still good. Login
 * and LoginViaBrowser run DoLogin and DoBrowserLogin as coroutines that wait on WeldeVioAPI, whose
 * callback hands back success, body and status code. Every successful path ends in SignedIn, which
 * fills Token, Username and Membership and writes the token to PlayerPrefs; Forget removes it.
 * IsLoggingIn and IsBrowserPolling are set while their coroutine runs and are checked before a new
 * one starts.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Signs the user in to WeldeVio (password or browser) and keeps the session
/// in PlayerPrefs; a saved session is checked with the server at start.
/// </summary>
public class WeldeVioAuth : MonoBehaviour
{
    public static WeldeVioAuth instance;

    const string SessionKey = "WeldeVio_Session";

    /// <summary>
    /// Being signed in means holding a non-empty token, so Logout, or a restore that fails, leaves
    /// the user signed out.
    /// </summary>
    public bool IsLoggedIn => !string.IsNullOrEmpty(Token);
    public string Token { get; private set; } = "";
    public string Username { get; private set; } = "";
    public int Membership { get; private set; }
    public string LoginStatus { get; private set; } = "";
    public string LoginError { get; private set; } = "";
    public bool IsLoggingIn { get; private set; }
    public bool IsBrowserPolling { get; private set; }

    [Serializable] class LoginRequest { public string username; public string password; }
    [Serializable] class UserInfo { public string username; public int membership; }
    /// <summary>
    /// One reply shape serves every endpoint, and each call reads only the fields it needs; a field
    /// that the reply lacks keeps its default (null or false).
    /// </summary>
    [Serializable] class AuthResponse { public bool success; public string error; public string token; public UserInfo user; public string code; public string url; public string status; }

    void Awake()
    {
        // A second WeldeVioAuth removes only its own component, so instance keeps pointing at the
        // first.
        if (instance == null) instance = this;
        else Destroy(this);
    }

    void Start()
    {
        string saved = PlayerPrefs.GetString(SessionKey, "");
        if (saved != "") StartCoroutine(RestoreSession(saved));
    }

    IEnumerator RestoreSession(string token)
    {
        LoginStatus = "Checking saved session...";
        bool ok = false;
        string body = "";
        long code = 0;
        yield return WeldeVioAPI.Get("v1/auth/me", token, (s, r, c) => { ok = s; body = r; code = c; });

        AuthResponse response = Parse(body);
        if (ok && response != null && response.success) SignedIn(token, response.user);
        else if (code == 401) Forget();
        LoginStatus = "";
    }

    public void Login(string username, string password)
    {
        if (IsLoggingIn) return;
        StartCoroutine(DoLogin(username, password));
    }

    IEnumerator DoLogin(string username, string password)
    {
        IsLoggingIn = true;
        LoginError = "";
        string json = JsonUtility.ToJson(new LoginRequest { username = username, password = password });
        bool ok = false;
        string body = "";
        yield return WeldeVioAPI.PostJSON("v1/auth/login", json, null, (s, r, c) => { ok = s; body = r; });

        AuthResponse response = Parse(body);
        if (ok && response != null && response.success) SignedIn(response.token, response.user);
        else LoginError = response != null && !string.IsNullOrEmpty(response.error) ? response.error : "Could not reach WeldeVio";
        IsLoggingIn = false;
    }

    /// <summary>Opens the sign-in page in the browser and polls until it is approved there.</summary>
    public void LoginViaBrowser()
    {
        if (IsBrowserPolling || IsLoggingIn) return;
        StartCoroutine(DoBrowserLogin());
    }

    IEnumerator DoBrowserLogin()
    {
        IsBrowserPolling = true;
        LoginError = "";
        bool ok = false;
        string body = "";
        yield return WeldeVioAPI.PostJSON("v1/auth/browser/start", "{}", null, (s, r, c) => { ok = s; body = r; });

        AuthResponse start = Parse(body);
        // The start reply must carry a code, because the poll URL is built from it; url is opened
        // as given.
        if (ok && start != null && !string.IsNullOrEmpty(start.code))
        {
            Application.OpenURL(start.url);
            LoginStatus = "Waiting for sign-in in your browser...";
            // The loop also ends when a token appears by another path, such as a password sign-in
            // started meanwhile, and it never runs if a token is already held.
            while (!IsLoggedIn)
            {
                yield return new WaitForSeconds(2f);
                yield return WeldeVioAPI.Get("v1/auth/browser/poll/" + start.code, null, (s, r, c) => { ok = s; body = r; });
                AuthResponse poll = Parse(body);
                if (!ok || poll == null)
                {
                    LoginError = poll != null && !string.IsNullOrEmpty(poll.error) ? poll.error : "Browser sign-in failed";
                    break;
                }
                // Any readable reply whose status is not "approved" keeps polling every two
                // seconds, with no limit on attempts.
                if (poll.status == "approved")
                {
                    SignedIn(poll.token, poll.user);
                    break;
                }
            }
            LoginStatus = "";
        }
        else
        {
            LoginError = "Could not start browser sign-in";
        }
        IsBrowserPolling = false;
    }

    public void Logout()
    {
        Token = "";
        Username = "";
        Membership = 0;
        Forget();
    }

    void SignedIn(string token, UserInfo user)
    {
        Token = token;
        // A reply without user info still signs in, with an empty name and membership 0.
        Username = user != null ? user.username : "";
        Membership = user != null ? user.membership : 0;
        LoginError = "";
        PlayerPrefs.SetString(SessionKey, token);
        PlayerPrefs.Save();
    }

    void Forget()
    {
        PlayerPrefs.DeleteKey(SessionKey);
        PlayerPrefs.Save();
    }

    static AuthResponse Parse(string body)
    {
        // Malformed JSON gives null rather than an exception, and every caller treats null as a
        // failed reply.
        try { return JsonUtility.FromJson<AuthResponse>(body); }
        catch (Exception) { return null; }
    }
}
