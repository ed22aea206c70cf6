// Stand-in for Unity's UnityEngine.Input and Touch: no keys pressed and no touches; the mouse is where the host (the start, a test)
// puts it and its buttons are pressed as the host sets them, read from the next frame on.
namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
    }

    public static class Input
    {
        static readonly bool[] s_MouseHeld = new bool[3];
        static readonly int[] s_MouseChangedFrame = new int[3];

        public static Vector3 mousePosition { get; set; }
        public static bool mousePresent => true;
        public static bool anyKey => false;
        public static string inputString => "";
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 acceleration => Vector3.zero;

        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds.");
        /// <summary>
        /// Every key reads as up in GetKey, GetKeyDown and GetKeyUp here, and an unknown key name
        /// is accepted, unlike Unity, which reports the keyboard and throws ArgumentException for a
        /// name it does not know.
        /// </summary>
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetKeyUp(string name) => false;
        // The host presses or releases a mouse button (0 left, 1 right, 2 middle): GetMouseButton reads it from the next frame on,
        // GetMouseButtonDown or Up is true for that frame.
        public static void SetMouseButton(int button, bool down)
        {
            if (s_MouseHeld[button] == down) return;
            s_MouseHeld[button] = down;
            s_MouseChangedFrame[button] = Time.frameCount + 1;
        }
        internal static void ResetMouse()
        {
            mousePosition = Vector3.zero;
            System.Array.Clear(s_MouseHeld);
            System.Array.Clear(s_MouseChangedFrame);
        }
        public static bool GetMouseButton(int button) => s_MouseHeld[button] == (Time.frameCount >= s_MouseChangedFrame[button]);
        public static bool GetMouseButtonDown(int button) => s_MouseHeld[button] && Time.frameCount == s_MouseChangedFrame[button];
        public static bool GetMouseButtonUp(int button) => !s_MouseHeld[button] && Time.frameCount == s_MouseChangedFrame[button];
        /// <summary>
        /// GetButtonDown and GetAxis give false and 0 for any name here, unlike Unity, which reads
        /// its input settings and throws ArgumentException for a button or axis that is not set up
        /// there.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => false;
        public static float GetAxis(string axisName) => 0f;
        public static void ResetInputAxes() { }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Exclaim = 33, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma, Minus, Period, Slash,
        Colon = 58, Semicolon, Less, Equals, Greater, Question, At,
        LeftBracket = 91, Backslash, RightBracket, Caret, Underscore, BackQuote,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe, RightCurlyBracket, Tilde,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print, SysReq, Break, Menu,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }
}
