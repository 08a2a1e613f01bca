/*
 * Drives set management through the picker and the F8 panel, while Call makes direct API requests
 * with the signed-in token. This lets the tests change server state behind the program and check
 * what the screens then show. They also check how opening a set copes with a missing, unparsable
 * or unreachable map or scripts.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class SetTests : WorkshopTest
{
    [Fact]
    public void ThePickerCreatesASetFromThreeCharactersOpensItAndListsItWithItsDescriptionCut()
    {
        SignIn();
        Headless.Click("+ Create New Set");
        Headless.Type(After("New Set Name"), "ab");
        // With a two-character name the Create control, number 6, is shown disabled; three
        // characters enable it.
        Shows("#6 [*Create*] (disabled)");
        Headless.Type(After("New Set Name"), "abc");
        Headless.Type(After("Description"), new string('d', 70));
        Headless.Click("Create");
        Assert.Equal("abc", WeldeVioLoginGate.instance.SelectedSetName);
        Shows("*abc*  #1 [New]");

        Headless.Click("Change Set");
        Shows("abc");
        // A 70-character description is listed as its first 60 characters plus "...", and no run
        // of 61 appears anywhere on screen.
        Shows(new string('d', 60) + "...");
        Assert.DoesNotContain(new string('d', 61), Screen);
    }

    [Fact]
    public async Task ChangeSetGoesBackToTheRefreshedListAndRefreshFetchesItAgain()
    {
        OpenNewSet("First");
        // This set is made through the API, not the program, so it only appears if the picker
        // fetches the list again.
        await Call("v1/workshop/sets/create", new StringContent("{\"name\":\"Second\",\"description\":\"\"}", Encoding.UTF8, "application/json"));
        Headless.Click("Change Set");
        Assert.Equal(WeldeVioLoginGate.GatePhase.SetPicker, WeldeVioLoginGate.instance.Phase);
        Shows("*Second*");
        Shows("*First*");
        await Call("v1/workshop/sets/create", new StringContent("{\"name\":\"Third\",\"description\":\"\"}", Encoding.UTF8, "application/json"));
        // Third was created after the picker was shown, so it appears only once Refresh fetches
        // again.
        Headless.Click("Refresh");
        Shows("*Third*");
    }

    [Fact]
    public async Task OpeningASetLoadsItsStoredMapAndScriptsAndANewMapWhenThereIsNoneOrItIsBroken()
    {
        OpenNewSet("Empty");
        Assert.Equal("Empty", LoadedMap.Name);
        Assert.Empty(LoadedMap.Bricks);
        Assert.Contains("No existing map for set 'Empty'", Log.ToString());

        Headless.Click("Parts");
        Headless.Click("Cube");
        // The exported one-cube map is stored on the server as set 1's map, next to one server
        // script.
        byte[] brk = WeldeVioPanel.ExportMapToBytes(LoadedMap);
        await UploadMap(1, brk);
        await Call("v1/workshop/sets/1/scripts/bulk", new StringContent("{\"scripts\":[{\"filename\":\"main.js\",\"code\":\"x\",\"script_type\":\"server\"}]}"));
        // New empties the editor first, so the single brick seen after reopening must come from
        // the server.
        Headless.Click("New");
        Assert.Empty(LoadedMap.Bricks);
        Headless.Click("Change Set");
        Headless.Click("Open");
        Assert.Single(LoadedMap.Bricks);
        Assert.Equal("Empty", LoadedMap.Name);
        Assert.Equal("main.js", ScriptManager.instance.Scripts.Single().filename);
        Shows("Explorer");
        Shows("Inspector");

        // Replacing the stored map with bytes that do not parse should log a failure and give an
        // empty map that keeps the set's name.
        await UploadMap(1, Encoding.UTF8.GetBytes("not a map"));
        Headless.Click("Change Set");
        Headless.Click("Open");
        Assert.Contains("Failed to parse map", Log.ToString());
        Assert.Empty(LoadedMap.Bricks);
        Assert.Equal("Empty", LoadedMap.Name);

        await Call("v1/workshop/sets/create", new StringContent("{\"name\":\"Other\"}"));
        Headless.Click("Change Set");
        // Starting a server and disposing it at once yields the URL of a server no longer running,
        // and the program is pointed at it.
        WorkshopServer gone = await WorkshopServer.StartAsync(new WorkshopServerOptions());
        await gone.DisposeAsync();
        System.Environment.SetEnvironmentVariable("WELDEVIO_API_URL", gone.Url);
        Headless.Click(After("Other")); // its scripts cannot be fetched
        Assert.Equal("Other", LoadedMap.Name);
        Assert.Empty(ScriptManager.instance.Scripts); // not the first set's main.js, to be saved over Other's
    }

    [Fact]
    public async Task TheF8PanelEditsASetAndPublishesTheMapToIt()
    {
        OpenNewSet("Old");
        WeldeVioSetManager.instance.UpdateSet(1, "Old", "A description");
        Headless.Settle();
        // The set list is read straight from the server's response text.
        Assert.Contains("\"is_active\":true", await (await Call("v1/workshop/sets")).Content.ReadAsStringAsync()); // an update without the flag leaves the set active
        Headless.Click("Parts");
        Headless.Click("Cube");
        Headless.Key("F8");
        Shows("My Sets — builder");
        Headless.Click("Edit");
        Headless.Type(After("Set Name"), "Renamed");
        Headless.Type(After("Description"), "Now with a tower");
        // Choosing Yes flips the radio pair, which then shows No unselected.
        Headless.Click("Yes");
        Shows("( ) No");
        Headless.Click("Save Changes");
        Shows("[1] Renamed");
        Shows("Now with a tower");

        // The second control after the set's label publishes the loaded map. The stored bytes must
        // equal a fresh export of it.
        Headless.Click(After("[1] Renamed") + 1);
        Shows("Published to 'Renamed'!");
        Assert.Equal(WeldeVioPanel.ExportMapToBytes(LoadedMap), await (await Call("v1/workshop/sets/1/downloadBrk")).Content.ReadAsByteArrayAsync());
        Headless.Click("+ New Set");
        Headless.Type(After("Set Name"), "Another");
        Headless.Click("Create");
        Shows("[2] Another");

        // After logout the panel asks for credentials again, and signing in there restores the set
        // list.
        Headless.Click("Logout");
        Shows("Sign in to manage your sets");
        Headless.Type(After("Username"), "builder");
        Headless.Type(After("Password"), "bricks123");
        Headless.Click("Sign In");
        Shows("My Sets — builder");
    }
}
