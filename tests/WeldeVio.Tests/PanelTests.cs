/*
 * Drives the editor's panels with the mouse and keyboard. It covers the explorer tree with
 * drag-and-drop, moving and resizing panels and keeping their layout, the inspector for the world,
 * bricks and groups, and the image, avatar and screenshot buttons. Drag presses, moves one point,
 * moves to the target and releases. The explorer test relies on a short move being taken as a
 * click rather than a drop.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PanelTests : WorkshopTest
{
    /// <summary>
    /// The one-point move gives a motion event at the start point before the jump to the target.
    /// </summary>
    static void Drag(Vector2 from, Vector2 to)
    {
        Headless.Mouse("down", from.x, from.y);
        Headless.Mouse("move", from.x + 1, from.y);
        Headless.Mouse("move", to.x, to.y);
        Headless.Mouse("up", to.x, to.y);
    }

    [Fact]
    public void TheExplorerAddsAndSelectsBricksGroupsAndScriptsAndDropsThemOnTheSelection()
    {
        OpenNewSet();
        // Clicking the element after "Workspace" leaves the map's brick selected, shown between
        // asterisks.
        Headless.Click(After("Workspace"));
        Shows("1 bricks");
        Shows("*Brick*");
        Headless.Click("+ Group");
        Headless.Click("📁 New Group");
        Shows("Children: 0");
        // Dropping the brick onto the group makes the group its Parent.
        Drag(Headless.Find("🧱 Brick").Point, Headless.Find("📁 New Group").Point);
        Shows("Children: 1");
        Assert.Same(LoadedMap.Groups.Single(), LoadedMap.Bricks.Single().Parent);
        Headless.Click("🧱 Brick");
        Drag(Headless.Find("🧱 Brick").Point, Headless.Find("🧱 Brick").Point + new Vector2(2, 0)); // a click that slips by 2 points
        Assert.Same(LoadedMap.Groups.Single(), LoadedMap.Bricks.Single().Parent);

        Headless.Click(After("ServerScriptService"));
        Headless.Click(After("ReplicatedStorage"));
        Headless.Click(After("ServerStorage"));
        Assert.True(ScriptEditor.instance.IsVisible);
        // Each service's button adds a script of its own type. The names share one counter:
        // main.js, module2.js, store3.js.
        Assert.Equal(new[] { "server", "replicated", "server_storage" }, ScriptManager.instance.Scripts.Select(s => s.script_type));
        Shows("📜 main.js");
        Shows("📜 module2.js");
        Shows("📜 store3.js");
        Headless.Click("Close");

        Headless.Click("🧱 Brick");
        // Dropping a script onto the selected brick copies its code into the brick, marks the
        // brick with ⚡ and opens a [Brick] tab.
        Drag(Headless.Find("📜 main.js").Point, Headless.Find("🧱 Brick").Point);
        Assert.Equal(ScriptManager.instance.Scripts[0].code, LoadedMap.Bricks.Single().ScriptCode);
        Shows("🧱⚡ Brick");
        Shows("[Brick] Brick");
        Headless.Type(Headless.Elements.First(e => e.Kind == "area").Number, "mine");

        Headless.Click("Close");
        // A two-point slip on main.js counts as a click, not a drop.
        Drag(Headless.Find("📜 main.js").Point, Headless.Find("📜 main.js").Point + new Vector2(2, 0));
        Headless.Click(Headless.Find("🧱⚡ Brick").Number - 1); // its ▶ shows the brick's script row
        // Dropping the brick's own script row must not overwrite its code, so "mine" stays.
        Drag(Headless.Find("📜 Script").Point, new Vector2(900, 600)); // the selected brick's own script onto itself
        Assert.Equal("mine", LoadedMap.Bricks.Single().ScriptCode);
    }

    [Fact]
    public void ThePanelsMoveSnapAndResizeByMouseAndKeepTheirPlaceAfterARestart()
    {
        OpenNewSet();
        Vector2 title = Headless.Find("Explorer").Point;
        Drag(title, title + new Vector2(400, 200));
        // Moving the panel by (400, 200) takes it from (20, 60) to (420, 260).
        Assert.Equal(new Vector2(420, 260), new Vector2(Headless.Find("Explorer").Rect.x, Headless.Find("Explorer").Rect.y));
        Drag(title + new Vector2(400, 200), title + new Vector2(-2, 200));
        // The rect would land at x 18, and it snaps to 10 instead.
        Assert.Equal(10, Headless.Find("Explorer").Rect.x); // snapped to the screen's edge
        // Dragging the corner grip resizes the panel. After the restart, the grip sits 12 points
        // up and left of where it was dropped.
        Drag(new Vector2(276, 656), new Vector2(376, 706));

        // Start restarts the editor, so the checks below read the layout restored from saved
        // state.
        Start();
        Headless.Click("Open");
        Assert.Equal(new Vector2(10, 260), new Vector2(Headless.Find("Explorer").Rect.x, Headless.Find("Explorer").Rect.y));
        Assert.Equal(376 - 12, Headless.Elements.First(e => e.Text == "⋱").Rect.x);
        Assert.Equal(706 - 12, Headless.Elements.First(e => e.Text == "⋱").Rect.y);
    }

    [Fact]
    public void TheInspectorEditsTheWorldABrickAndAGroupAndAPickedColourIsApplied()
    {
        OpenNewSet();
        Headless.Click("Workspace");
        Shows("World Properties");
        Headless.Click(After("Ambient"));
        // Setting R, G and B in the picker updates both the map and the scene's ambient light.
        Headless.Set(After("R"), 1);
        Headless.Set(After("G"), 0);
        Headless.Set(After("B"), 0);
        Assert.Equal(new Color(1, 0, 0), LoadedMap.AmbientColor);
        Assert.Equal(new Color(1, 0, 0), RenderSettings.ambientLight);
        Headless.Click("Close");
        Headless.Type(After("Size"), "50");
        Assert.Equal(50, LoadedMap.BaseplateSize);

        Headless.Click(After("Workspace"));
        Brick brick = LoadedMap.Bricks.Single();
        Headless.Type(After("Name"), "Tower");
        Shows("🧱 Tower");
        Headless.Type(After("Position"), "5");
        Assert.Equal(5, brick.gameObject.transform.position.x);
        Headless.Type(After("Position"), "5.125");
        // An empty field leaves the value as it was.
        Headless.Type(After("Position"), "");
        Assert.Equal(5.125f, brick.Position.x); // neither rounded to the field's 5.13 nor cleared to 0
        Headless.Type(After("Rotation"), "370");
        // 370 degrees wraps to 10.
        Assert.Equal(10, brick.Rotation);
        Headless.Type(After("Alpha"), "300");
        // A value of 300 is clamped to 255 in the field.
        Shows("Alpha  #" + After("Alpha") + " {255}");
        Headless.Type(After("Alpha"), "51");
        // Alpha runs from 0 to 255, so 51 / 255 gives a Transparency of 0.2.
        Assert.Equal(0.2f, brick.Transparency);
        Headless.Click(After("Color"));
        Headless.Set(After("G"), 0);
        Assert.Equal(0f, brick.BrickColor.g);
        // The material keeps the brick's colour, with alpha equal to Transparency.
        Assert.Equal(new Color(brick.BrickColor.r, 0, brick.BrickColor.b, 0.2f), brick.gameObject.GetComponent<MeshRenderer>().material.color);
        Headless.Click(After("Collision"));
        // Turning collision off makes the box collider a trigger.
        Assert.True(brick.gameObject.GetComponent<BoxCollider>().isTrigger);
        Headless.Click("+ Add Script");
        Shows("[Brick] Tower");
        Assert.Contains("world.bricks.find('Tower')", brick.ScriptCode);

        Headless.Click("+ Group");
        Headless.Click("📁 New Group");
        Headless.Type(After("Name"), "Walls");
        Shows("📁 Walls");
        Shows("Children: 0");
        // Adding the brick to a selection that holds the group mixes element types.
        EditorUI.instance.SelectHierarchyElement(EditorUI.instance.HierarchyElements[brick.ID], false, false, false, true, true);
        Headless.Frame();
        Shows("Multiple element types selected");
        // Clearing the selection list directly shows "No selection" after the next frame.
        EditorUI.instance.SelectedElements.Clear();
        Headless.Frame();
        Shows("No selection");
    }

    [Fact]
    public void TheImageAndAvatarMenusOpenAndCloseAndScreenshotWritesAnImage()
    {
        OpenNewSet();
        Headless.Click("Image");
        Assert.True(EditorUI.instance.imageImporterGO.activeSelf);
        Shows("[*Image*]");
        Headless.Click("Image");
        Assert.False(EditorUI.instance.imageImporterGO.activeSelf);
        Headless.Click("Avatar");
        Assert.True(EditorUI.instance.avatarImporterGO.activeSelf);
        Headless.Click("Avatar");
        Assert.False(EditorUI.instance.avatarImporterGO.activeSelf);

        Headless.Click("Screenshot");
        // The file path is read from the log line the screenshot writes.
        string path = Regex.Match(Log.ToString(), "Screenshot saved to (.*)").Groups[1].Value.Trim();
        // The first four bytes must be the PNG signature.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(path).Take(4));
    }
}
