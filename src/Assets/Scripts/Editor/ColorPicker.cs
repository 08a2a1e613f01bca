using UnityEngine;

/// <summary>
/// The colour picker's view: R, G and B sliders. A colour picked here is
/// applied to the picker's target by EditorUI.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    public Color CurrentColor { get; private set; } = Color.white;

    public void SetColor(Color color, bool notify)
    {
        CurrentColor = color;
        if (notify && EditorUI.instance != null) EditorUI.instance.ApplyPickedColor(color);
    }

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(Screen.width / 2f - 130, 120, 260, 150), GUI.skin.box);
        GUILayout.Label("Color");
        Color c = CurrentColor;
        float r = Channel("R", c.r), g = Channel("G", c.g), b = Channel("B", c.b);
        if (r != c.r || g != c.g || b != c.b) SetColor(new Color(r, g, b), true);
        if (GUILayout.Button("Close")) gameObject.SetActive(false);
        GUILayout.EndArea();
    }

    float Channel(string label, float value)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, GUILayout.Width(20));
        value = GUILayout.HorizontalSlider(value, 0f, 1f);
        GUILayout.EndHorizontal();
        return value;
    }
}
