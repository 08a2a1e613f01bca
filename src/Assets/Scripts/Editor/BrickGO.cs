using UnityEngine;

/// <summary>Links a brick's scene object back to its Brick.</summary>
public class BrickGO : MonoBehaviour
{
    public Brick brick;
}
