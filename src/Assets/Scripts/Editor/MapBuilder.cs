using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-axis size bounds for a shape. float.MaxValue on an axis means that axis has no upper limit.
/// </summary>
public class ShapeSizeConstraint
{
    public Vector3 min;
    public Vector3 max;

    public ShapeSizeConstraint(Vector3 min, Vector3 max)
    {
        this.min = min;
        this.max = max;
    }
}

/// <summary>
/// Builds the scene of a map: the baseplate, the environment and one object
/// per brick (BrickGO, box collider, mesh, renderer and BrickShape).
/// </summary>
public class MapBuilder : MonoBehaviour
{
    public static MapBuilder instance;

    public Camera mainCam;
    public Light sun;

    // Shapes whose size is limited, as the parts picker describes them (Y is the file's Z).
    public Dictionary<Brick.ShapeType, ShapeSizeConstraint> ShapeConstraints = new Dictionary<Brick.ShapeType, ShapeSizeConstraint>
    {
        { Brick.ShapeType.arch, new ShapeSizeConstraint(new Vector3(1, 3, 1), new Vector3(float.MaxValue, float.MaxValue, float.MaxValue)) },
        { Brick.ShapeType.dome, new ShapeSizeConstraint(new Vector3(2, 1, 2), new Vector3(2, 1, 2)) },
        { Brick.ShapeType.flag, new ShapeSizeConstraint(new Vector3(1, 1, 1), new Vector3(1, 1, 1)) },
    };

    private GameObject baseplate;
    private GameObject bricksRoot;

    void Awake()
    {
        if (instance == null) instance = this;
        else Destroy(this);
    }

    /// <summary>Replaces the scene with the given map.</summary>
    public void BuildMap(Map map)
    {
        // Destroy takes effect at the end of the frame, so the old bricks still exist alongside
        // the new root until then.
        if (bricksRoot != null) Destroy(bricksRoot);
        bricksRoot = new GameObject("Bricks");
        UpdateEnvironment(map);
        foreach (Brick brick in map.Bricks) BuildBrick(brick);
    }

    public void BuildBrick(Brick brick)
    {
        GameObject go = new GameObject(brick.Name);
        // Every brick hangs under bricksRoot, so destroying the root in BuildMap clears all of
        // them.
        go.transform.SetParent(bricksRoot.transform, false);
        go.AddComponent<BrickGO>().brick = brick;
        go.AddComponent<BoxCollider>();
        go.AddComponent<MeshFilter>().mesh = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
        go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        brick.brickShape = go.AddComponent<BrickShape>();
        // brick.gameObject must be set before the Update calls below, because each of them reads
        // it.
        brick.gameObject = go;
        UpdateBrickTransform(brick);
        UpdateBrickColor(brick, null);
        UpdateBrick(brick);
    }

    public void UpdateEnvironment(Map map)
    {
        if (baseplate == null)
        {
            baseplate = new GameObject("Baseplate");
            baseplate.AddComponent<BoxCollider>();
            baseplate.AddComponent<MeshFilter>().mesh = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
            baseplate.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        }
        // A BaseplateSize of 0 or less hides the baseplate. Its scale is still set.
        baseplate.SetActive(map.BaseplateSize > 0);
        // The baseplate is a unit-tall cube centred at -0.5, so its top face sits at y = 0.
        baseplate.transform.position = new Vector3(0, -0.5f, 0);
        baseplate.transform.localScale = new Vector3(map.BaseplateSize, 1, map.BaseplateSize);
        baseplate.GetComponent<MeshRenderer>().material.color = map.BaseplateColor;
        RenderSettings.ambientLight = map.AmbientColor;
        if (mainCam != null) mainCam.backgroundColor = map.SkyColor;
        // SunIntensity is in hundredths: 100 gives an intensity of 1.
        if (sun != null) sun.intensity = map.SunIntensity / 100f;
    }

    /// <summary>Colours the brick (or the given renderer) with the brick's colour and transparency.</summary>
    public void UpdateBrickColor(Brick brick, MeshRenderer renderer)
    {
        // A null renderer means the brick's own renderer is used. Otherwise the brick's colour
        // goes onto the renderer passed in.
        if (renderer == null) renderer = brick.gameObject.GetComponent<MeshRenderer>();
        Color c = brick.BrickColor;
        // Transparency becomes the alpha channel, so 1 is fully opaque.
        renderer.material.color = new Color(c.r, c.g, c.b, brick.Transparency);
    }

    /// <summary>Applies the brick's collision setting (a brick without collision is still selectable).</summary>
    public void UpdateBrick(Brick brick)
    {
        // Trigger colliders still receive raycasts but block no physics.
        brick.gameObject.GetComponent<BoxCollider>().isTrigger = !brick.CollisionEnabled;
    }

    public void UpdateBrickTransform(Brick brick)
    {
        Transform t = brick.gameObject.transform;
        t.position = brick.Position;
        // Only yaw is applied. Rotation is in degrees about Y.
        t.rotation = Quaternion.Euler(0, brick.Rotation, 0);
        t.localScale = brick.Scale;
        if (BrickCuller.instance != null) BrickCuller.instance.MarkDirty();
    }
}
