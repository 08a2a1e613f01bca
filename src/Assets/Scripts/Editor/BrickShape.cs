using UnityEngine;

/// <summary>The visible shape of a brick's object.</summary>
public class BrickShape : MonoBehaviour
{
    /// <summary>Shows an imported mesh with its texture in place of the brick's shape.</summary>
    public void SetAssetGameobject(Mesh mesh, Texture2D texture)
    {
        GetComponent<MeshFilter>().mesh = mesh;
        GetComponent<MeshRenderer>().material.mainTexture = texture;
    }
}
