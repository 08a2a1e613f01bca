// Starts the workshop server stand-in on a loopback port and the program's scene as examples/Workshop
// builds it, each test with its own data folder; the tests drive it through the engine stand-in's screen.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Headless state and the API URL variable are process-wide, which is why tests do not run in
/// parallel.
/// </summary>
public abstract class WorkshopTest : IAsyncLifetime
{
    protected WorkshopServer Server;
    protected readonly StringWriter Log = new StringWriter();
    /// <summary>
    /// Each test instance gets its own data folder, so stored sessions and downloads never leak
    /// between tests.
    /// </summary>
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "weldevio-test-" + Guid.NewGuid().ToString("N"));

    public async Task InitializeAsync()
    {
        Headless.DataRoot = Data;
        Headless.Out = Log;
        // The settings are replaced before every start so none carry over from an earlier test.
        SettingsManager.Settings = new SettingsManager.EditorSettings { DiscordRP = false };
        await Restart(new WorkshopServerOptions());
    }

    /// <summary>A new server with these settings, and the program started against it.</summary>
    protected async Task Restart(WorkshopServerOptions options)
    {
        // The URL variable must be set before Start, because the scene reads it as it is built.
        Headless.Reset();
        if (Server != null) await Server.DisposeAsync();
        Server = await WorkshopServer.StartAsync(options);
        Environment.SetEnvironmentVariable("WELDEVIO_API_URL", Server.Url);
        Start();
    }

    public async Task DisposeAsync()
    {
        Headless.Reset();
        await Server.DisposeAsync();
        Directory.Delete(Data, true);
    }

    /// <summary>A fresh scene, as at the program's start.</summary>
    protected static void Start()
    {
        Headless.Reset();
        WorkshopScene.Build();
        // Sixty frames give the startup requests time to finish.
        Headless.Settle(60);
    }

    protected static string Screen => Headless.Show();

    protected static void Shows(string text)
    {
        string screen = Screen;
        Assert.True(screen.Contains(text), "'" + text + "' is not on screen:\n" + screen);
    }

    /// <summary>The number of the first control drawn after the label.</summary>
    protected static int After(string label)
    {
        var all = Headless.Elements.ToList();
        int at = all.FindIndex(e => e.Text == label);
        Assert.True(at >= 0, "no '" + label + "' on screen:\n" + Screen);
        // Labels carry number 0, so the first element with a positive number is the control. First
        // throws if none follows.
        return all.Skip(at + 1).First(e => e.Number > 0).Number;
    }

    protected static void SignIn(string password = "bricks123")
    {
        Headless.Type(After("Username"), "builder");
        Headless.Type(After("Password"), password);
        Headless.Click("Sign In");
    }

    /// <summary>Signs in, creates a set through the picker and opens it in the editor.</summary>
    protected static void OpenNewSet(string name = "Castle")
    {
        SignIn();
        Headless.Click("+ Create New Set");
        Headless.Type(After("New Set Name"), name);
        Headless.Click("Create");
        Assert.Equal(WeldeVioLoginGate.GatePhase.Ready, WeldeVioLoginGate.instance.Phase);
    }

    protected static Map LoadedMap => EditorMain.instance.LoadedMap;

    /// <summary>What another client of the workshop does: a call with the signed-in user's token.</summary>
    protected async Task<HttpResponseMessage> Call(string endpoint, HttpContent content = null)
    {
        using HttpClient http = new HttpClient();
        http.DefaultRequestHeaders.Add("Authorization", "Bearer " + WeldeVioAuth.instance.Token);
        // A null body sends a GET; anything else is POSTed.
        return content == null ? await http.GetAsync(Server.Url + endpoint) : await http.PostAsync(Server.Url + endpoint, content);
    }

    protected Task<HttpResponseMessage> UploadMap(int set, byte[] brk)
    {
        MultipartFormDataContent form = new MultipartFormDataContent();
        // The server reads the map from the "brk" form part.
        form.Add(new ByteArrayContent(brk), "brk", "map.brk");
        return Call("v1/workshop/sets/" + set + "/uploadBrk", form);
    }

    /// <summary>
    /// This is a browser-style form post, so it carries no token.
    /// </summary>
    protected async Task<string> Post(string url, params (string, string)[] form)
    {
        using HttpClient http = new HttpClient();
        var content = new FormUrlEncodedContent(form.Select(f => new System.Collections.Generic.KeyValuePair<string, string>(f.Item1, f.Item2)));
        return await (await http.PostAsync(url, content)).Content.ReadAsStringAsync();
    }
}
