// Stand-in of the FastObjImporter plug-in: reads the v, vt, vn and f lines of a Wavefront .obj file into a Mesh
// (polygons fanned into triangles).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class FastObjImporter
{
    private static FastObjImporter instance;
    public static FastObjImporter Instance => instance ?? (instance = new FastObjImporter());

    /// <summary>The mesh of the file, or null when it has no faces.</summary>
    public Mesh ImportFile(string filePath)
    {
        List<Vector3> positions = new List<Vector3>(), normals = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Vector3> outVerts = new List<Vector3>(), outNormals = new List<Vector3>();
        List<Vector2> outUvs = new List<Vector2>();
        List<int> triangles = new List<int>();
        Dictionary<string, int> corners = new Dictionary<string, int>();

        foreach (string raw in File.ReadLines(filePath))
        {
            string[] p = raw.Trim().Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) continue;
            if (p[0] == "v") positions.Add(new Vector3(F(p[1]), F(p[2]), F(p[3])));
            else if (p[0] == "vt") uvs.Add(new Vector2(F(p[1]), F(p[2])));
            else if (p[0] == "vn") normals.Add(new Vector3(F(p[1]), F(p[2]), F(p[3])));
            else if (p[0] == "f")
            {
                int[] face = new int[p.Length - 1];
                for (int i = 1; i < p.Length; i++)
                {
                    if (!corners.TryGetValue(p[i], out int index))
                    {
                        string[] ids = p[i].Split('/');
                        index = outVerts.Count;
                        outVerts.Add(positions[Index(ids[0], positions.Count)]);
                        outUvs.Add(ids.Length > 1 && ids[1] != "" ? uvs[Index(ids[1], uvs.Count)] : Vector2.zero);
                        outNormals.Add(ids.Length > 2 && ids[2] != "" ? normals[Index(ids[2], normals.Count)] : Vector3.zero);
                        corners[p[i]] = index;
                    }
                    face[i - 1] = index;
                }
                for (int i = 1; i + 1 < face.Length; i++) triangles.AddRange(new[] { face[0], face[i], face[i + 1] });
            }
        }
        if (triangles.Count == 0) return null;
        return new Mesh
        {
            name = Path.GetFileNameWithoutExtension(filePath),
            vertices = outVerts.ToArray(),
            uv = outUvs.ToArray(),
            normals = outNormals.ToArray(),
            triangles = triangles.ToArray()
        };
    }

    private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // .obj indices count from 1; negative ones count back from the end.
    private static int Index(string s, int count)
    {
        int i = int.Parse(s, CultureInfo.InvariantCulture);
        return i < 0 ? count + i : i - 1;
    }
}
