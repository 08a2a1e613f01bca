/*
 * Checks that the map exporter and parser agree, and that the parser rejects malformed files. The
 * round trip builds a map whose three bricks between them cover rotation, shape, transparency,
 * collision, clicking and a model. It exports the map as v2, parses the file back and compares
 * every field. The theory feeds hand-written broken files and expects any exception.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MapFileTests : WorkshopTest
{
    [Fact]
    public void AnExportedMapParsesBackToTheSameBricksEnvironmentAndTeams()
    {
        OpenNewSet();
        Map map = new Map { AmbientColor = new Color(0.1f, 0.2f, 0.3f), BaseplateColor = new Color(0.4f, 0.5f, 0.6f), SkyColor = new Color(0.7f, 0.8f, 0.9f), BaseplateSize = 64, SunIntensity = 250 };
        map.Bricks.Add(new Brick { Name = "Turned", Position = new Vector3(1.5f, 2, -3.25f), Scale = new Vector3(3, 4, 1), Rotation = 90, BrickColor = new Color(0.25f, 0.5f, 0.75f), Transparency = 0.5f });
        map.Bricks.Add(new Brick { Name = "Ramp", Position = new Vector3(0, 0.5f, 0), Scale = new Vector3(2, 1, 4), Rotation = 180, Shape = Brick.ShapeType.round_slope });
        map.Bricks.Add(new Brick { Name = "Ghost door", Position = new Vector3(-4, 1, 7), Scale = new Vector3(1, 2, 1), CollisionEnabled = false, Clickable = true, ClickDistance = 12.5f, Model = "4021" });
        map.Teams.Add(new Team { TeamName = "Red", TeamColor = new Color(1, 0, 0) });
        map.Teams.Add(new Team { TeamName = "Blue", TeamColor = new Color(0, 0, 1) });
        EditorMain.instance.LoadMap(map, false);
        string path = Path.Combine(Data, "round.brk");
        MapExporter.Export(map, path, Map.MapVersion.v2, false);

        Map back = MapParser.Parse(path);
        Assert.Equal((map.AmbientColor, map.BaseplateColor, map.SkyColor, 64, 250), (back.AmbientColor, back.BaseplateColor, back.SkyColor, back.BaseplateSize, back.SunIntensity));
        // Parsing numbers the bricks from 1 in file order and sets lastID to the last number. It
        // also keys MapElements by that ID, so element 3 is the same object as the third brick.
        Assert.Equal(new[] { 1, 2, 3 }, back.Bricks.Select(b => b.ID));
        Assert.Equal(3, back.lastID);
        Assert.Same(back.Bricks[2], back.MapElements[3]);
        foreach (var (a, b) in map.Bricks.Zip(back.Bricks))
        {
            Assert.Equal((a.Name, a.Position, a.Scale, a.Rotation, a.Shape), (b.Name, b.Position, b.Scale, b.Rotation, b.Shape));
            Assert.Equal((a.BrickColor, a.Transparency, a.CollisionEnabled, a.Clickable, a.ClickDistance, a.Model), (b.BrickColor, b.Transparency, b.CollisionEnabled, b.Clickable, b.ClickDistance, b.Model));
        }
        Assert.Equal(map.Teams.Select(t => (t.TeamName, t.TeamColor)), back.Teams.Select(t => (t.TeamName, t.TeamColor)));
    }

    /// <summary>
    /// The cases cover: no header, an environment that stops after the 100 line, a +NAME with no
    /// brick before it, a non-numeric last field, and an unknown shape.
    /// </summary>
    [Theory]
    [InlineData("not a brick map")]
    [InlineData("B R I C K  W O R K S H O P  V0.2.0.0\n\n0 0 0\n0 0 0 1\n0 0 0\n100\n")]
    [InlineData("B R I C K  W O R K S H O P  V0.2.0.0\n\n0 0 0\n0 0 0 1\n0 0 0\n100\n400\n\n\t+NAME orphan\n")]
    [InlineData("B R I C K  W O R K S H O P  V0.2.0.0\n\n0 0 0\n0 0 0 1\n0 0 0\n100\n400\n\n0 0 0 1 1 1 1 1 1 one\n")]
    [InlineData("B R I C K  W O R K S H O P  V0.2.0.0\n\n0 0 0\n0 0 0 1\n0 0 0\n100\n400\n\n0 0 0 1 1 1 1 1 1 1\n\t+SHAPE teapot\n")]
    public void ABrokenFileThrows(string text)
    {
        // A GUID file name keeps the theory's cases from sharing a file.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".brk");
        File.WriteAllText(path, text);
        Assert.ThrowsAny<Exception>(() => MapParser.Parse(path));
        File.Delete(path);
    }
}
