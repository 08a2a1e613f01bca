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

public abstract class WorkshopTest : IAsyncLifetime
{
    protected WorkshopServer Server;
    protected readonly StringWriter Log = new StringWriter();
    protected readonly string Data = Path.Combine(Path.GetTempPath(), "weldevio-test-" + Guid.NewGuid().ToString("N"));
    protected virtual WorkshopServerOptions Options => new WorkshopServerOptions();

    public async Task InitializeAsync()
    {
        Server = await WorkshopServer.StartAsync(Options);
        Environment.SetEnvironmentVariable("WELDEVIO_API_URL", Server.Url);
        Headless.DataRoot = Data;
        Headless.Out = Log;
        SettingsManager.Settings = new SettingsManager.EditorSettings { DiscordRP = false };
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
        Headless.Settle(60);
    }

    protected static string Screen => Headless.Show();

    /// <summary>The number of the first control drawn after the label.</summary>
    protected static int After(string label)
    {
        var all = Headless.Elements.ToList();
        int at = all.FindIndex(e => e.Text == label);
        Assert.True(at >= 0, "no '" + label + "' on screen:\n" + Screen);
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

    protected async Task<string> Post(string url, params (string, string)[] form)
    {
        using HttpClient http = new HttpClient();
        var content = new FormUrlEncodedContent(form.Select(f => new System.Collections.Generic.KeyValuePair<string, string>(f.Item1, f.Item2)));
        return await (await http.PostAsync(url, content)).Content.ReadAsStringAsync();
    }
}
