// Stand-in for cInput's Keys: key name constants; each value is the UnityEngine.KeyCode name it binds ("None" binds nothing).
public static class Keys
{
    public const string
        A = "A", B = "B", C = "C", D = "D", E = "E", F = "F", G = "G", H = "H", I = "I", J = "J", K = "K",
        L = "L", M = "M", N = "N", O = "O", P = "P", Q = "Q", R = "R", S = "S", T = "T", U = "U", V = "V",
        W = "W", X = "X", Y = "Y", Z = "Z", Alpha0 = "Alpha0", Alpha1 = "Alpha1", Alpha2 = "Alpha2",
        Alpha3 = "Alpha3", Alpha4 = "Alpha4", Alpha5 = "Alpha5", Alpha6 = "Alpha6", Alpha7 = "Alpha7",
        Alpha8 = "Alpha8", Alpha9 = "Alpha9", F1 = "F1", F2 = "F2", F3 = "F3", F4 = "F4", F5 = "F5",
        F6 = "F6", F7 = "F7", F8 = "F8", F9 = "F9", F10 = "F10", F11 = "F11", F12 = "F12",
        UpArrow = "UpArrow", DownArrow = "DownArrow", LeftArrow = "LeftArrow", RightArrow = "RightArrow",
        Space = "Space", Return = "Return", Escape = "Escape", Backspace = "Backspace", Tab = "Tab",
        LeftShift = "LeftShift", RightShift = "RightShift", LeftControl = "LeftControl",
        RightControl = "RightControl", LeftAlt = "LeftAlt", RightAlt = "RightAlt", None = "None",
        XboxA = "JoystickButton0", XboxB = "JoystickButton1", XboxX = "JoystickButton2",
        XboxY = "JoystickButton3", XboxBack = "JoystickButton6", XboxStart = "JoystickButton7";
}
