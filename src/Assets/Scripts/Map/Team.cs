/*
 * Holds a map team's name and colour, which MapParser fills from >TEAM lines.
 */
using UnityEngine;

public class Team
{
    public string TeamName = "Team";
    public Color TeamColor = Color.white;
}
