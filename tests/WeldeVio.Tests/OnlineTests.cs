/*
 * Covers the features that talk to the workshop server: the script editor saving to a set, brick
 * scripts, and uploading and browsing meshes. Code finds the first text area, which holds the
 * script body. BecomeMember grants membership on the server, then restarts and reopens the set,
 * because the [Mesh] entry only appears after that reload.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class OnlineTests : WorkshopTest
{
    static int Code => Headless.Elements.First(e => e.Kind == "area").Number;

    [Fact]
    public async Task TheScriptEditorSavesRenamedTypedScriptsToTheSetAndKeepsBrickScriptEdits()
    {
        OpenNewSet();
        Headless.Click("Scripts");
        Shows("No scripts yet");
        Headless.Click("+ New Script");
        Headless.Click("+ New Script");
        Shows("📜 main.js");
        Shows("● Unsaved");
        Headless.Click("×");
        Headless.Click("+ New Script");
        // Closing main.js's tab does not free its number, so the next script is script3.js.
        Shows("📜 script3.js"); // not a second script2.js
        Headless.Click("+ New Script");
        Headless.Click("📜 script3.js");
        // Closing a tab to the left of the active one must keep script3.js in the File field.
        Headless.Click("×"); // a tab left of the active one
        Assert.Equal("script3.js", Headless.Elements.Single(e => e.Number == After("File:")).Text);
        Headless.Click("×");
        Headless.Type(After("File:"), "game.js");
        Headless.Click("Local");
        // Quotes, a tab and backslashes check that the code survives saving and loading unchanged.
        string code = "say(\"hi\");\n\tpath = 'C:\\\\maps';";
        Headless.Type(Code, code);
        Shows("1 / 2 / ");
        Headless.Key("ctrl+S");
        Shows("✓ Saved");
        Assert.Contains("\"filename\":\"game.js\"", await (await Call("v1/workshop/sets/1/scripts")).Content.ReadAsStringAsync());

        Headless.Click("Change Set");
        Headless.Click("Open");
        ScriptManager.ScriptFile saved = ScriptManager.instance.Scripts.Single();
        Assert.Equal(("game.js", "local", code), (saved.filename, saved.script_type, saved.code));
        Headless.Click("Help");
        Shows("Scripting Reference");
        Headless.Click("+ New Script");
        // The reloaded game.js counts as saved, so only the new script shows the unsaved dot.
        Assert.Single(Headless.Elements, e => e.Text == "●"); // only the new script's tab, not the saved game.js

        Headless.Click("Parts");
        Headless.Click("Cube");
        Headless.Click("🧱 cube");
        Headless.Type(After("Name"), "Bob's cube");
        Headless.Click("+ Script");
        Shows("[Brick] Bob's cube");
        // The generated template escapes the apostrophe in the brick's name.
        Assert.Contains("world.bricks.find('Bob\\'s cube')", Headless.Elements.First(e => e.Kind == "area").Text);
        Headless.Type(Code, "brick.kill();");
        // Typing in a brick's tab writes straight into the brick's ScriptCode.
        Assert.Equal("brick.kill();", LoadedMap.Bricks.Single().ScriptCode);
        Headless.Click("📋 game.js");
        Assert.Equal(code, Headless.Elements.First(e => e.Kind == "area").Text);
        Headless.Click("[Brick] Bob's cube");
        Assert.Equal("brick.kill();", Headless.Elements.First(e => e.Kind == "area").Text);
    }

    /// <summary>
    /// Writes an OBJ with one four-vertex face. Once loaded, that face becomes two triangles, or
    /// six indices.
    /// </summary>
    static string MeshFile(string folder)
    {
        string obj = Path.Combine(folder, "quad.obj");
        File.WriteAllText(obj, "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvt 0 0\nf 1/1 2/1 3/1 4/1\n");
        return obj;
    }

    void BecomeMember()
    {
        OpenNewSet();
        Assert.DoesNotContain("[Mesh]", Screen);
        Server.SetMembership("builder", 1);
        Start();
        Headless.Click("Open");
        Shows("[Mesh]");
    }

    [Fact]
    public void AMemberUploadsAMeshChosenInTheFileDialogAndSeesItsAssetId()
    {
        BecomeMember();
        Headless.In = new StringReader(MeshFile(Data) + "\n");
        Headless.Click("Mesh");
        Shows("Mesh uploaded! Asset ID: 1");
    }

    [Fact]
    public void TheMeshesBrowserGetsCachesAndInsertsASetsMeshAsAMeshBrick()
    {
        BecomeMember();
        Headless.In = new StringReader(MeshFile(Data) + "\n");
        Headless.Click("Mesh");
        Headless.Click("Meshes");
        Shows("Mesh #1");
        Headless.Click("Get");
        Brick brick = LoadedMap.Bricks.Single();
        Assert.Equal("Mesh 1", brick.Name);
        Assert.Equal(6, brick.gameObject.GetComponent<MeshFilter>().mesh.triangles.Length);
        // Getting a mesh caches its file under the asset ID.
        Assert.True(File.Exists(Path.Combine(Application.dataPath, "cache", "workshop", "1.obj")));
        Headless.Click("Insert");
        Shows("2 bricks");
        Headless.Click("X");
        Assert.False(MeshBrowser.instance.IsVisible);
    }

    [Fact]
    public void AMeshUploadIsRefusedWithoutMembership()
    {
        OpenNewSet();
        bool? uploaded = null;
        // Calls the upload directly without membership. Settle lets the request finish before the
        // callback's result is checked.
        WeldeVioSetManager.instance.UploadMesh(1, File.ReadAllBytes(MeshFile(Data)), "quad.obj", (ok, id) => uploaded = ok);
        Headless.Settle();
        Assert.False(uploaded);
        Assert.Equal("Mesh upload failed", WeldeVioSetManager.instance.LastError);
    }
}
