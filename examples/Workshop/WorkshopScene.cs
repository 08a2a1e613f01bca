// The host's part of the start: creates what the Unity scene of WeldeVio Workshop holds (the managers and
// panels on one object, the editor objects, the camera, an EventSystem and the scene's UI objects wired into
// EditorUI), as the engine would load it.
using UnityEngine;
using UnityEngine.EventSystems;

public static class WorkshopScene
{
    public static void Build()
    {
        // Application.version returns this string, so it is set first; ToString(3) keeps the
        // major, minor and build numbers, e.g. 1.4.2 from 1.4.2.0.
        Headless.Version = typeof(WorkshopScene).Assembly.GetName().Version.ToString(3);

        GameObject cameraGO = new GameObject("Main Camera");
        Camera camera = cameraGO.AddComponent<Camera>();
        cameraGO.transform.position = new Vector3(0, 20, -30);
        // LookRotation of the negated position aims the camera from (0, 20, -30) straight at the
        // world origin.
        cameraGO.transform.rotation = Quaternion.LookRotation(-cameraGO.transform.position);
        // The gizmo lives on the camera object; EditorUI gets this same component below, so
        // ChangeGizmo can switch its mode.
        RuntimeGizmos.TransformGizmo gizmo = cameraGO.AddComponent<RuntimeGizmos.TransformGizmo>();
        Light sun = new GameObject("Sun").AddComponent<Light>();
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // uGUI objects of the scene (the workshop's IMGUI panels draw over them)
        Canvas canvas = new GameObject("MainCanvas").AddComponent<Canvas>();
        GameObject menuButtons = UIObject("MenuButtons", canvas, true);
        GameObject toolbarButtons = UIObject("ToolbarButtons", canvas, true);
        // The colour picker starts hidden; EditorUI.ShowColorPicker activates it and its own Close
        // button hides it again.
        GameObject colorPickerGO = UIObject("ColorPicker", canvas, false);

        GameObject root = new GameObject("WeldeVio");
        root.AddComponent<OutputConsole>();
        MapBuilder builder = root.AddComponent<MapBuilder>();
        builder.mainCam = camera;
        builder.sun = sun;
        root.AddComponent<EditorMain>();
        EditorUI ui = root.AddComponent<EditorUI>();
        ui.MainCanvas = canvas;
        ui.Sidebar = UIObject("Sidebar", canvas, true);
        ui.ConfirmationMenu = UIObject("ConfirmationMenu", canvas, false);
        ui.Preferences = UIObject("Preferences", canvas, false);
        ui.TeamMenuGO = UIObject("TeamMenu", canvas, false);
        ui.SaveOptionsPanel = UIObject("SaveOptionsPanel", canvas, false);
        ui.imageImporterGO = UIObject("ImageImporter", canvas, false);
        ui.avatarImporterGO = UIObject("AvatarImporter", canvas, false);
        ui.colorPickerGO = colorPickerGO;
        // The ColorPicker sits on the object held in colorPickerGO, so hiding that object also
        // stops the picker's OnGUI from drawing.
        ui.colorPicker = colorPickerGO.AddComponent<ColorPicker>();
        // File and Edit, and Move and Scale below, are children of their bar objects, which are
        // themselves under the canvas.
        ui.MenuButtons = new[] { UIObject("File", menuButtons.transform, true), UIObject("Edit", menuButtons.transform, true) };
        ui.ToolbarButtons = new[] { UIObject("Move", toolbarButtons.transform, true), UIObject("Scale", toolbarButtons.transform, true) };
        ui.gizmo = gizmo;

        root.AddComponent<WorkshopUpdater>();
        root.AddComponent<WeldeVioAuth>();
        root.AddComponent<WeldeVioSetManager>();
        root.AddComponent<ScriptManager>();
        root.AddComponent<WeldeVioLoginGate>();
        root.AddComponent<WorkshopToolbar>();
        root.AddComponent<DockablePanels>();
        root.AddComponent<InsertPartsPicker>();
        root.AddComponent<TerrainBrush>();
        root.AddComponent<MeshBrowser>();
        root.AddComponent<ScriptEditor>();
        root.AddComponent<WeldeVioPanel>();
        root.AddComponent<BrickCuller>();
        root.AddComponent<DiscordRPC>();
    }

    /// <summary>
    /// Parent may be the canvas or a Transform, since both are Components; SetParent with false
    /// keeps the new object's local position, rotation and scale rather than its world ones.
    /// </summary>
    static GameObject UIObject(string name, Component parent, bool active)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        // Inactive objects are the scene's hidden panels, and they stay hidden until code sets
        // them active.
        go.SetActive(active);
        return go;
    }
}
