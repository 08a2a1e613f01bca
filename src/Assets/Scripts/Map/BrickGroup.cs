using System.Collections.Generic;

/// <summary>A named group of map elements; Children are their IDs.</summary>
public class BrickGroup
{
    public int ID;
    public string Name = "Group";
    public List<int> Children = new List<int>();
    public BrickGroup Parent;
}
