// Stand-in of Unity's input: the legacy Input class, the Input System's Keyboard and Mouse, the EventSystem
// and TextMesh Pro's input field, all fed by the typed commands of the headless screen.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Members are numbered from zero here, unlike Unity, where each has a fixed value such as Tab
    /// = 9, so casts to and from int give other numbers.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, BackQuote,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static Vector2 mouse = new Vector2(Screen.width / 2f, Screen.height / 2f); // GUI coordinates, top-left origin
        internal static bool mouseHeld;

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static Vector3 mousePosition => new Vector3(mouse.x, Screen.height - mouse.y, 0);
    }
}

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        private readonly System.Func<bool> pressed, pressedThisFrame;
        internal ButtonControl(System.Func<bool> pressed, System.Func<bool> pressedThisFrame)
        {
            this.pressed = pressed;
            this.pressedThisFrame = pressedThisFrame;
        }
        public bool isPressed => pressed();
        public bool wasPressedThisFrame => pressedThisFrame();
    }

    public class Vector2Control
    {
        public Vector2 ReadValue() => Input.mousePosition;
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public ButtonControl tabKey { get; } = Key(KeyCode.Tab);
        private static ButtonControl Key(KeyCode k) => new ButtonControl(() => Input.GetKey(k), () => Input.GetKeyDown(k));
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl(() => Input.mouseHeld, () => Input.mouseHeld && Headless.mousePressedThisFrame);
        public Vector2Control position { get; } = new Vector2Control();
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>The scene's event system. Nothing here is a uGUI element, so the pointer is never over one.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        /// <summary>
        /// Never assigned, so it stays null, unlike Unity, where it follows the selected UI object.
        /// </summary>
        public GameObject currentSelectedGameObject { get; private set; }
        private void Awake() { current = this; }
        public bool IsPointerOverGameObject() => false;
    }
}

namespace TMPro
{
    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}
