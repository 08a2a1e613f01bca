/*
 * Covers map editing through the headless UI: opening and saving .brk files, publishing, gizmo
 * tabs and inserting parts. Choose answers the file dialog by putting a path on Headless.In before
 * the click. Insert adds a shape from the Parts menu and returns the map's last brick, so it
 * depends on new bricks being appended.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class EditingTests : WorkshopTest
{
    /// <summary>
    /// A small map with two bricks, each followed by tab-indented "+" property lines, and two
    /// "&gt;TEAM" entries. The asserts expect AmbientColor (0.2, 0.1, 0) from the first colour line
    /// "0 0.1 0.2", so that line is read in reverse order.
    /// </summary>
    const string TeamsMap = "B R I C K  W O R K S H O P  V0.2.0.0\n\n0 0.1 0.2\n0.2 0.5 0.1 1\n0.4 0.6 0.9\n150\n300\n\n" +
        "0 0 0 4 2 1 1 0 0 1\n\t+NAME Red\n\t+ROT 90\n4 0 0 2 2 2 0 0 1 0.5\n\t+NAME Blue\n\t+SHAPE slope\n" +
        ">TEAM Red Team\n\t+COLOR 1 0 0\n>TEAM Blue Team\n\t+COLOR 0 0 1\n";

    static void Choose(string path, string button)
    {
        Headless.In = new StringReader(path + "\n");
        Headless.Click(button);
    }

    static Brick Insert(string shape)
    {
        Headless.Click("Parts");
        Headless.Click(shape);
        return LoadedMap.Bricks.Last();
    }

    [Fact]
    public void NewClearsTheMapAndSaveThenOpenGivesTheSameBricksColoursAndTeams()
    {
        OpenNewSet();
        string teams = Path.Combine(Data, "teams.brk"), saved = Path.Combine(Data, "saved.brk");
        File.WriteAllText(teams, TeamsMap);
        Choose(teams, "Open");
        Insert("Wedge");
        Choose(saved, "Save");
        Headless.Click("New");
        Shows("0 bricks");
        Choose(saved, "Open");

        Shows("3 bricks");
        // Inserted bricks take the lower-case shape name, so the wedge reads back as "wedge".
        Assert.Equal(new[] { "Red", "Blue", "wedge" }, LoadedMap.Bricks.Select(b => b.Name));
        Assert.Equal(new Color(1, 0, 0), LoadedMap.Bricks[0].BrickColor);
        Assert.Equal(0.5f, LoadedMap.Bricks[1].Transparency);
        Assert.Equal(new[] { "Red Team", "Blue Team" }, LoadedMap.Teams.Select(t => t.TeamName));
        Assert.Equal(new Color(0, 0, 1), LoadedMap.Teams[1].TeamColor);
        Assert.Equal(new Color(0.2f, 0.1f, 0), LoadedMap.AmbientColor);
    }

    [Fact]
    public void PublishUploadsTheMapThatOpeningTheSetAgainGives()
    {
        OpenNewSet();
        Vector3 at = Insert("Cube").Position;
        string blocked = Path.Combine(Application.temporaryCachePath, "publish_1.brk");
        // A directory at the export path makes writing the file fail. The first Publish must then
        // show "Failed", and the second, after the directory is deleted, must succeed.
        Directory.CreateDirectory(blocked); // the export cannot write its file
        Headless.Click("Publish");
        Shows("Failed");
        Directory.Delete(blocked);
        Headless.Click("Publish");
        Shows("Published!");
        Headless.Click("Change Set");
        // Reopening the set loads what was published rather than the local map.
        Headless.Click("Open");
        Assert.Equal(at, LoadedMap.Bricks.Single().Position);
        Assert.Equal("cube", LoadedMap.Bricks.Single().Name);
    }

    [Fact]
    public void TheGizmoTabsSwitchTheGizmosModeAndShowTheActiveOne()
    {
        OpenNewSet();
        // The active tab is shown between asterisks.
        Shows("[*Move*]  #5 [Scale]  #6 [Rotate]");
        Headless.Click("Rotate");
        Assert.Equal(RuntimeGizmos.TransformType.Rotate, EditorUI.instance.gizmo.transformType);
        Headless.Click("Scale");
        Assert.Equal(RuntimeGizmos.TransformType.Scale, EditorUI.instance.gizmo.transformType);
        Shows("[Move]  #5 [*Scale*]  #6 [Rotate]");
    }

    [Fact]
    public void InsertPartFiltersShapesAndInsertsAtTheCameraTargetSnappedAndAboveTheBaseplate()
    {
        OpenNewSet();
        Headless.Key("Tab");
        // The element after "Insert Part" is the search field; "zz" matches no shape.
        Headless.Type(After("Insert Part") + 1, "zz");
        Shows("No matching shapes");
        Headless.Type(After("Insert Part") + 1, "dom");
        Assert.DoesNotContain("Cube", Screen);
        Headless.Click("Dome");
        Brick dome = LoadedMap.Bricks.Single();
        // A dome inserted at the origin with scale (2, 1, 2), resting at y 0.
        Assert.Equal(new Vector3(2, 1, 2), dome.Scale);
        Assert.Equal(new Vector3(0, 0, 0), dome.Position);
        Shows("1 bricks");
        Assert.NotNull(dome.gameObject.GetComponent<BrickGO>());
        Assert.NotEmpty(dome.gameObject.GetComponent<MeshFilter>().mesh.triangles);
        // A ray from (20, 5, 20) straight down must hit the baseplate's collider within 10 units.
        Assert.True(Physics.Raycast(new Vector3(20, 5, 20), Vector3.down, out RaycastHit hit, 10f));
        Assert.NotEmpty(hit.collider.GetComponent<MeshFilter>().mesh.triangles); // the baseplate is drawn
    }

    [Fact]
    public void InsertedPartsSnapToTheStudGridNeverGoBelowZeroAndKeepToTheirShapesLimits()
    {
        OpenNewSet();
        SettingsManager.Settings.StudSnap = 4;
        Transform cam = MapBuilder.instance.mainCam.transform;
        cam.position = new Vector3(5.5f, 20, -27.5f);
        // With StudSnap 4 the target (5.5, 0, 2.5) rounds to the nearest multiple of 4. 5.5 / 4 =
        // 1.375 gives 4, and 2.5 / 4 = 0.625 gives 4.
        Assert.Equal(new Vector3(4, 0, 4), Insert("Cube").Position); // the camera looks at (5.5, 0, 2.5)
        // The minimum and maximum z are both 3, so z is pinned; x and y come out at the minimum of
        // 3.
        MapBuilder.instance.ShapeConstraints[Brick.ShapeType.cube] = new ShapeSizeConstraint(new Vector3(3, 3, 3), new Vector3(5, 5, 3));
        Assert.Equal(new Vector3(3, 3, 3), Insert("Cube").Scale);

        SettingsManager.Settings.StudSnap = 1;
        cam.position = new Vector3(0, -20, -30);
        cam.rotation = Quaternion.LookRotation(-cam.position);
        Assert.Equal(0, Insert("Cube").Position.y); // hits the baseplate's underside at -1
    }
}
