using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>An entry of the editor's hierarchy: the world (key -1), a brick or a group.</summary>
public class HierarchyElement
{
    public Map.ElementType Type;
    public object AssociatedObject;

    public HierarchyElement(Map.ElementType type, object associatedObject)
    {
        Type = type;
        AssociatedObject = associatedObject;
    }
}

/// <summary>
/// The editor's selection and hierarchy, its file, gizmo, colour picker and
/// menu actions, and the scene's UI objects.
/// </summary>
public class EditorUI : MonoBehaviour
{
    public static EditorUI instance;

    // Scene UI objects
    public Canvas MainCanvas;
    public GameObject Sidebar;
    public GameObject ConfirmationMenu;
    public GameObject Preferences;
    public GameObject TeamMenuGO;
    public GameObject SaveOptionsPanel;
    public GameObject colorPickerGO;
    public GameObject imageImporterGO;
    public GameObject avatarImporterGO;
    public GameObject[] MenuButtons;
    public GameObject[] ToolbarButtons;

    public ColorPicker colorPicker;
    public RuntimeGizmos.TransformGizmo gizmo;

    public List<HierarchyElement> SelectedElements = new List<HierarchyElement>();
    public Dictionary<int, HierarchyElement> HierarchyElements = new Dictionary<int, HierarchyElement>();
    public bool WorldIsSelected { get; private set; }

    // 1 brick, 2 ambient, 3 baseplate, 4 sky
    private int colorPickerTarget;

    public List<Team> Teams => EditorMain.instance != null && EditorMain.instance.MapIsLoaded ? EditorMain.instance.LoadedMap.Teams : new List<Team>();

    void Awake()
    {
        if (instance == null) instance = this;
        else Destroy(this);
    }

    // ---- Hierarchy and selection ----

    /// <summary>Makes the hierarchy that of the map: the world, its bricks and groups; nothing selected.</summary>
    public void FillHierarchy(Map map)
    {
        SelectedElements.Clear();
        WorldIsSelected = false;
        HierarchyElements.Clear();
        HierarchyElements[-1] = new HierarchyElement(Map.ElementType.World, map);
        foreach (Brick brick in map.Bricks) HierarchyElements[brick.ID] = new HierarchyElement(Map.ElementType.Brick, brick);
        foreach (BrickGroup group in map.Groups) AddHierarchyElement(group);
    }

    public void AddHierarchyElement(BrickGroup group)
    {
        HierarchyElements[group.ID] = new HierarchyElement(Map.ElementType.Group, group);
    }

    /// <summary>Keeps the scene object's name in step with a renamed brick.</summary>
    public void UpdateHierarchyElement(HierarchyElement element)
    {
        if (element.AssociatedObject is Brick brick && brick.gameObject != null) brick.gameObject.name = brick.Name;
    }

    /// <summary>
    /// Selects an element. clearOthers: it becomes the only selected element;
    /// toggle: an element already selected is deselected instead. The Inspector
    /// reads the selection every frame, so range, focus and notify need nothing more here.
    /// </summary>
    public void SelectHierarchyElement(HierarchyElement element, bool clearOthers, bool toggle, bool range, bool focus, bool notify)
    {
        if (clearOthers) SelectedElements.Clear();
        if (toggle && SelectedElements.Contains(element)) SelectedElements.Remove(element);
        else if (!SelectedElements.Contains(element)) SelectedElements.Add(element);
        WorldIsSelected = SelectedElements.Exists(e => e.Type == Map.ElementType.World);
    }

    // ---- Bricks ----

    /// <summary>Adds a default brick at the middle of the baseplate.</summary>
    public void NewBrick()
    {
        ImportBrick(new Brick { Position = new Vector3(0, 0.5f, 0), Scale = new Vector3(2, 1, 4), BrickColor = new Color(0.64f, 0.64f, 0.64f) }, true);
    }

    /// <summary>Adds the brick to the loaded map with a new ID, builds it and puts it in the hierarchy.</summary>
    public void ImportBrick(Brick brick, bool select)
    {
        Map map = EditorMain.instance.LoadedMap;
        brick.ID = ++map.lastID;
        map.Bricks.Add(brick);
        map.MapElements.Add(brick.ID, brick);
        MapBuilder.instance.BuildBrick(brick);
        HierarchyElement element = new HierarchyElement(Map.ElementType.Brick, brick);
        HierarchyElements[brick.ID] = element;
        if (select) SelectHierarchyElement(element, true, false, false, true, true);
    }

    // ---- Colour picker ----

    public void ShowColorPicker(int target)
    {
        colorPickerTarget = target;
        Map map = EditorMain.instance.LoadedMap;
        if (target == 2) colorPicker.SetColor(map.AmbientColor, false);
        else if (target == 3) colorPicker.SetColor(map.BaseplateColor, false);
        else if (target == 4) colorPicker.SetColor(map.SkyColor, false);
        colorPickerGO.SetActive(true);
    }

    /// <summary>Applies a colour picked in the colour picker to its target.</summary>
    public void ApplyPickedColor(Color color)
    {
        Map map = EditorMain.instance.LoadedMap;
        if (colorPickerTarget == 1)
        {
            foreach (HierarchyElement element in SelectedElements)
            {
                if (!(element.AssociatedObject is Brick brick)) continue;
                brick.BrickColor = color;
                MapBuilder.instance.UpdateBrickColor(brick, null);
            }
            return;
        }
        if (colorPickerTarget == 2) map.AmbientColor = color;
        else if (colorPickerTarget == 3) map.BaseplateColor = color;
        else if (colorPickerTarget == 4) map.SkyColor = color;
        MapBuilder.instance.UpdateEnvironment(map);
    }

    // ---- Gizmo ----

    public void ChangeGizmo(int mode)
    {
        gizmo.transformType = mode == 0 ? RuntimeGizmos.TransformType.Move
            : mode == 1 ? RuntimeGizmos.TransformType.Scale
            : RuntimeGizmos.TransformType.Rotate;
    }

    // ---- Files ----

    static readonly SFB.ExtensionFilter[] MapFilter = { new SFB.ExtensionFilter("Brick Map", "brk") };

    public void NewFileButton()
    {
        EditorMain.instance.NewMap();
    }

    public void OpenFileButton(bool log)
    {
        string[] paths = SFB.StandaloneFileBrowser.OpenFilePanel("Open Map", "", MapFilter, false);
        if (paths.Length == 0) return;
        try
        {
            EditorMain.instance.LoadMap(MapParser.Parse(paths[0]), log);
        }
        catch (Exception e)
        {
            Debug.LogError("[EditorUI] Could not open " + paths[0] + ": " + e.Message);
        }
    }

    public void SaveFileButton(bool log)
    {
        if (!EditorMain.instance.MapIsLoaded) return;
        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Save Map", "", EditorMain.instance.LoadedMap.Name, MapFilter);
        if (string.IsNullOrEmpty(path)) return;
        try
        {
            MapExporter.Export(EditorMain.instance.LoadedMap, path, Map.MapVersion.v2, log);
        }
        catch (Exception e)
        {
            Debug.LogError("[EditorUI] Could not save " + path + ": " + e.Message);
        }
    }

    // ---- Menus ----

    public void ShowImageMenu() { imageImporterGO.SetActive(true); }
    public void HideImageMenu() { imageImporterGO.SetActive(false); }
    public void ShowAvatarMenu() { avatarImporterGO.SetActive(true); }
    public void HideAvatarMenu() { avatarImporterGO.SetActive(false); }

    public void ScreenshotButton()
    {
        string folder = Path.Combine(Application.persistentDataPath, "Screenshots");
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, "Screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
        ScreenCapture.CaptureScreenshot(path);
        Debug.Log("[EditorUI] Screenshot saved to " + path);
    }
}
