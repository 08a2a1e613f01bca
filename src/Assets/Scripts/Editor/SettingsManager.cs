/// <summary>The editor's settings, with their defaults.</summary>
public static class SettingsManager
{
    public class EditorSettings
    {
        public float StudSnap = 1f;     // grid that inserted parts snap to
        public bool DiscordRP = true;   // Discord Rich Presence on or off
    }

    public static EditorSettings Settings = new EditorSettings();
}
