/*
 * Drives the editor's brick culling and both terrain tools through on-screen clicks and settled
 * frames, then checks what the scene shows. Load builds a map from cube positions and hands it to
 * the editor. It then settles the frames, so visibility has been worked out before any assertion.
 * Bricks are indexed in load order, and Block fixes that order so tests can pick bricks by index.
 * Visibility is judged only by whether each brick's MeshRenderer is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SceneTests : WorkshopTest
{
    static bool Rendered(Brick b) => b.gameObject.GetComponent<MeshRenderer>().enabled;

    static Map Load(IEnumerable<Vector3> cubes)
    {
        Map map = new Map();
        foreach (Vector3 at in cubes)
        {
            // IDs come from pre-incrementing the map's own lastID, so each brick in one call gets
            // a distinct ID. The same brick goes into both the ordered Bricks list and the
            // MapElements lookup keyed by that ID.
            Brick b = new Brick { ID = ++map.lastID, Position = at };
            map.Bricks.Add(b);
            map.MapElements.Add(b.ID, b);
        }
        EditorMain.instance.LoadMap(map, false);
        Headless.Settle();
        return map;
    }

    /// <summary>
    /// Order is x outermost, then y, then z, with y lifted by one. For n = 3 the index is 9x + 3y +
    /// z: index 13 is (1,2,1), the middle cube, and index 16 is (1,3,1), the cube above it.
    /// </summary>
    static IEnumerable<Vector3> Block(int n) =>
        from x in Enumerable.Range(0, n) from y in Enumerable.Range(0, n) from z in Enumerable.Range(0, n) select new Vector3(x, y + 1, z);

    [Fact]
    public void ACubeClosedInOnAllSixFacesIsHiddenUntilANeighbourMoves()
    {
        OpenNewSet();
        Map map = Load(Block(3));
        Brick centre = map.Bricks[13], top = map.Bricks[16];
        Assert.False(Rendered(centre));
        // Of the 27 cubes only the middle one touches a cube on every face, so 26 stay rendered.
        Assert.Equal(26, map.Bricks.Count(Rendered));

        // Moving the top cube to (1,6,1) opens the middle cube's upper face. The transform update
        // and a settle are both done before visibility is checked again.
        top.Position += new Vector3(0, 3, 0);
        MapBuilder.instance.UpdateBrickTransform(top);
        Headless.Settle();
        Assert.True(Rendered(centre));
    }

    [Fact]
    public void CullingNeedsTenCubesUnrotatedCubeNeighboursAndHidesFarBricksOnlyOnLargeMaps()
    {
        OpenNewSet();
        Vector3[] plus = { new Vector3(1, 2, 1), new Vector3(0, 2, 1), new Vector3(2, 2, 1), new Vector3(1, 1, 1), new Vector3(1, 3, 1), new Vector3(1, 2, 0), new Vector3(1, 2, 2) };
        // Seven cubes, the middle one with all six neighbours, stay below the ten-cube minimum, so
        // nothing is culled.
        Assert.True(Rendered(Load(plus).Bricks[0]));
        Vector3[] far = { new Vector3(9, 1, 9), new Vector3(11, 1, 9), new Vector3(13, 1, 9) };
        // The three spaced-out cubes bring the count to ten, indices 7 to 9, and the enclosed
        // middle cube is now hidden.
        Assert.False(Rendered(Load(plus.Concat(far)).Bricks[0]));
        LoadedMap.Bricks[9].Scale = new Vector3(0.4f, 0.4f, 0.4f); // a small cube alone is not its own neighbour
        MapBuilder.instance.UpdateBrickTransform(LoadedMap.Bricks[9]);
        Headless.Settle();
        Assert.True(Rendered(LoadedMap.Bricks[9]));

        // Bricks 1 and 2 are the middle cube's neighbours at (0,2,1) and (2,2,1). Once one is a
        // slope and the other is rotated, neither counts as a cube neighbour.
        Load(plus.Concat(far));
        LoadedMap.Bricks[1].Shape = Brick.ShapeType.slope;
        LoadedMap.Bricks[2].Rotation = 90;
        MapBuilder.instance.UpdateBrickTransform(LoadedMap.Bricks[2]);
        Headless.Settle();
        Assert.True(Rendered(LoadedMap.Bricks[0]));

        // Doubling the positions spaces the 512 cubes two apart, with y running from 2 to 16. One
        // more cube far off at x = 300 makes 513.
        Map map = Load(Block(8).Select(p => p * 2).Append(new Vector3(300, 1, 0)));
        Assert.Equal(513, map.Bricks.Count);
        Assert.False(Rendered(map.Bricks.Last()));
        Assert.True(Rendered(map.Bricks[0]));
        // With the camera moved near the lone cube, the distance hiding swaps: the far cube shows
        // and the first block cube hides.
        MapBuilder.instance.mainCam.transform.position = new Vector3(300, 20, -30);
        Headless.Settle();
        Assert.True(Rendered(map.Bricks.Last()));
        Assert.False(Rendered(map.Bricks[0]));
        // 413 bricks remain.
        map.Bricks.RemoveRange(400, 100);
        Headless.Settle();
        Assert.True(Rendered(map.Bricks[0])); // a small map again: nothing stays distance-hidden
    }

    [Fact]
    public void TerrainV1GeneratesAGridAndTheBrushRaisesAndLowersTheBricksUnderTheMouseWhileHeld()
    {
        OpenNewSet();
        Headless.Click("Terrain");
        // The size control starts at 20x20. Setting it to 4 gives a 4 by 4 grid, matching the 16
        // bricks on the Generate button.
        Headless.Set(After("Size: 20x20"), 4);
        Headless.Set(After("Radius: 3.0"), 2);
        Headless.Click("Generate (16 bricks)");
        Shows("16 bricks");
        float flat = LoadedMap.Bricks.Sum(b => b.Scale.y);

        Headless.Mouse("down", 960, 795);
        Shows("Painting...");
        Headless.Mouse("up", 960, 795);
        float raised = LoadedMap.Bricks.Sum(b => b.Scale.y);
        Assert.True(raised > flat);
        // At least one brick keeps height 1 after the stroke. The tallest brick's y position
        // equals half its height, to three decimal places.
        Assert.Contains(LoadedMap.Bricks, b => b.Scale.y == 1);
        Assert.Equal(LoadedMap.Bricks.Max(b => b.Scale.y) / 2, LoadedMap.Bricks.OrderBy(b => b.Scale.y).Last().Position.y, 3);

        Headless.Click("Lower");
        Headless.Mouse("down", 960, 795);
        Headless.Mouse("up", 960, 795);
        Assert.True(LoadedMap.Bricks.Sum(b => b.Scale.y) < raised);
    }

    [Fact]
    public void TerrainV2IsCreatedSculptedFlattenedHiddenByTheV1TabAndRemoved()
    {
        OpenNewSet();
        Headless.Key("F9");
        Headless.Click("V2 Smooth Terrain");
        Headless.Click("Create Smooth Terrain");
        Shows("Resolution: 129x129");
        Shows("Size: 100x100");
        TerrainData data = SmoothTerrain.instance.GetComponentInChildren<Terrain>().terrainData;
        // Dragging the panel's header moves it to the point where Raise is then clicked.
        Vector2 header = Headless.Find("☰ Terrain Tools").Point;
        Headless.Mouse("down", header.x, header.y);
        Headless.Mouse("move", 960, 800);
        Headless.Mouse("up", 960, 800);
        Headless.Click("Raise");
        Assert.Equal(0, data.GetHeights(0, 0, 129, 129).Cast<float>().Max()); // dragging and clicking the panel sculpts nothing behind it

        Headless.Mouse("down", 960, 540);
        Headless.Mouse("up", 960, 540);
        // Sample 64 is the middle of indices 0 to 128, so the clicked point raised the middle
        // while the corner stayed at zero.
        Assert.True(data.GetHeights(64, 64, 1, 1)[0, 0] > 0);
        Assert.Equal(0, data.GetHeights(0, 0, 1, 1)[0, 0]);
        Headless.Click("Flatten All");
        Assert.Equal(0, data.GetHeights(64, 64, 1, 1)[0, 0]);

        Headless.Click("V1 Brick Terrain");
        Assert.Null(SmoothTerrain.instance.GetComponentInChildren<Terrain>());
        Headless.Click("V2 Smooth Terrain");
        // The texture is read before removal so it can be checked afterwards; Unity's == treats
        // destroyed objects as null.
        Texture2D grass = data.terrainLayers[0].diffuseTexture;
        Headless.Click("Remove Terrain");
        Shows("No terrain created yet.");
        Assert.True(data == null && grass == null); // destroyed with the terrain, not left in memory
    }
}
