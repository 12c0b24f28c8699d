// Stand-in for Unity's engine (UnityEngine): Input (keys and mouse position fed by the host) and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, which reads the keyboard and mouse, keys and the mouse position here change
    /// only through the host. Queue records key events, and NextFrame applies them at the start of
    /// each step. A press (op 0) holds its key for one frame, then reports it released on the next.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), once = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, int op)> queue = new List<(KeyCode, int)>();
        internal static Vector3 mouse;

        public static Vector3 mousePosition => mouse;
        public static bool anyKeyDown => down.Count > 0;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        // op: 0 press for one frame, 1 hold, 2 release; applied at the start of the next frame.
        internal static void Queue(KeyCode key, int op)
        {
            lock (queue)
            {
                queue.Add((key, op));
            }
        }

        internal static void NextFrame()
        {
            down.Clear();
            up.Clear();
            foreach (var k in once)
            {
                held.Remove(k);
                up.Add(k);
            }
            once.Clear();
            lock (queue)
            {
                foreach (var (k, op) in queue)
                {
                    if (op == 2)
                    {
                        if (held.Remove(k))
                        {
                            up.Add(k);
                        }
                    }
                    else if (held.Add(k))
                    {
                        down.Add(k);
                        if (op == 0)
                        {
                            once.Add(k);
                        }
                    }
                }
                queue.Clear();
            }
        }

        internal static void HostReset()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            once.Clear();
            lock (queue)
            {
                queue.Clear();
            }
            mouse = Vector3.zero;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma, Minus, Period, Slash,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon, Semicolon, Less, Equals, Greater, Question, At,
        LeftBracket = 91, Backslash, RightBracket, Caret, Underscore, BackQuote,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket, Pipe, RightCurlyBracket, Tilde, Delete,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand, LeftCommand, LeftWindows, RightWindows, AltGr, Help = 315, Print, SysReq, Break, Menu,
        RightApple = RightCommand, LeftApple = LeftCommand,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        /// <summary>
        /// Unity's KeyCode also has per-joystick button codes (Joystick1Button0 and on), which this
        /// enum leaves out.
        /// </summary>
        JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
        JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
        JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
    }
}
