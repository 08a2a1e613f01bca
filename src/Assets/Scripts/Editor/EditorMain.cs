using UnityEngine;

/// <summary>Holds the loaded map and loads maps into the editor.</summary>
public class EditorMain : MonoBehaviour
{
    public static EditorMain instance;

    public Map LoadedMap { get; private set; }
    public bool MapIsLoaded => LoadedMap != null;

    void Awake()
    {
        if (instance == null) instance = this;
        else Destroy(this);
    }

    /// <summary>A new empty map with the default baseplate and environment.</summary>
    public void NewMap()
    {
        LoadMap(new Map(), false);
    }

    public void LoadMap(Map map, bool log)
    {
        LoadedMap = map;
        MapBuilder.instance.BuildMap(map);
        EditorUI.instance.FillHierarchy(map);
        if (BrickCuller.instance != null) BrickCuller.instance.MarkDirty();
        if (DiscordRPC.instance != null) DiscordRPC.instance.SetPresence("Editing " + map.Name);
        if (log) Debug.Log("[EditorMain] Loaded map '" + map.Name + "' (" + map.Bricks.Count + " bricks)");
    }
}
