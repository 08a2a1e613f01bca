using System.IO;
using UnityEngine;

/// <summary>
/// Writes a map to a .brk file. The format itself is written by
/// WeldeVioPanel.ExportMapToBytes, so both publish paths write the same file.
/// </summary>
public static class MapExporter
{
    public static void Export(Map map, string path, Map.MapVersion version, bool log)
    {
        byte[] data = WeldeVioPanel.ExportMapToBytes(map);
        if (data == null) throw new IOException("Could not export map '" + map.Name + "'");
        File.WriteAllBytes(path, data);
        if (log) Debug.Log("[MapExporter] Saved " + map.Bricks.Count + " bricks to " + path);
    }
}
