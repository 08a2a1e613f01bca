using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A brick map: its environment, bricks, groups and teams.
/// MapElements holds every brick and group by its ID.
/// </summary>
public class Map
{
    public enum ElementType { World, Brick, Group }
    public enum MapVersion { v2 }

    public string Name = "Untitled";
    public Color AmbientColor = new Color(0.5f, 0.5f, 0.5f);
    public Color BaseplateColor = new Color(0.2f, 0.55f, 0.2f);
    public Color SkyColor = new Color(0.45f, 0.7f, 0.95f);
    public int BaseplateSize = 100;
    public int SunIntensity = 400;

    public List<Brick> Bricks = new List<Brick>();
    public List<BrickGroup> Groups = new List<BrickGroup>();
    public List<Team> Teams = new List<Team>();
    public Dictionary<int, object> MapElements = new Dictionary<int, object>();
    public int lastID = 0;
}
