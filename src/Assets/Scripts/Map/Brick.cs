using UnityEngine;

/// <summary>
/// One brick of a map, in Unity's space: Position is the centre, Y is up,
/// Rotation is in whole degrees around Y.
/// </summary>
public class Brick
{
    public enum ShapeType { cube, slope, wedge, spawnpoint, arch, dome, bars, flag, pole, cylinder, round_slope, vent, sphere }

    public int ID;
    public string Name = "Brick";
    public Vector3 Position = Vector3.zero;
    public Vector3 Scale = Vector3.one;
    public int Rotation = 0;
    public Color BrickColor = Color.white;
    public float Transparency = 1f;
    public bool CollisionEnabled = true;
    public string ScriptCode;
    public ShapeType Shape = ShapeType.cube;
    public string Model;
    public bool Clickable = false;
    public float ClickDistance = 0f;
    public BrickGroup Parent;

    public GameObject gameObject;
    public BrickShape brickShape;

    /// <summary>Applies a changed scale to the brick's object.</summary>
    public void UpdateShape()
    {
        if (MapBuilder.instance != null) MapBuilder.instance.UpdateBrickTransform(this);
    }
}
