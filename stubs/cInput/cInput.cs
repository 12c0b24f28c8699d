// Stand-in for cInput (cInput, cGUI): actions bound to one or two keys, read through UnityEngine.Input, rebinding and saving.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class cInput
{
    // Action -> {primary, secondary}; axis -> {negative action, positive action}.
    static readonly Dictionary<string, string[]> keys = new Dictionary<string, string[]>();
    static readonly Dictionary<string, string[]> axes = new Dictionary<string, string[]>();
    static KeyCode[] allKeys;
    static string scanAction;
    static int scanSlot, scanFrame;
    static cInputDriver driver;

    public static event Action OnKeyChanged;

    public static void Init()
    {
        if (driver == null)
        {
            GameObject go = new GameObject("cInput");
            UnityEngine.Object.DontDestroyOnLoad(go);
            driver = go.AddComponent<cInputDriver>();
        }
    }

    // Defines an action's default keys; an action already bound (loaded or changed) keeps its keys.
    public static void SetKey(string action, string primary, string secondary)
    {
        if (!keys.ContainsKey(action))
        {
            keys[action] = new[] { primary ?? Keys.None, secondary ?? Keys.None };
        }
    }

    public static void SetAxis(string axis, string negative, string positive)
    {
        if (!axes.ContainsKey(axis))
        {
            axes[axis] = new[] { negative, positive };
        }
    }

    public static void ChangeKey(string action, string primary, string secondary)
    {
        keys[action] = new[] { primary ?? Keys.None, secondary ?? Keys.None };
    }

    // Waits for the next key pressed (from the next frame on), binds it to the slot (1 primary, 2 secondary).
    public static void ChangeKey(string action, int slot)
    {
        if (!keys.ContainsKey(action) || slot < 1 || slot > 2)
        {
            Debug.LogError("cInput: cannot change key " + slot + " of " + action);
            return;
        }
        scanAction = action;
        scanSlot = slot;
        scanFrame = Time.frameCount;
        Init();
    }

    internal static void Scan()
    {
        if (scanAction == null || Time.frameCount == scanFrame)
        {
            return;
        }
        if (allKeys == null)
        {
            allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
        }
        foreach (KeyCode k in allKeys)
        {
            if (k != KeyCode.None && Input.GetKeyDown(k))
            {
                keys[scanAction][scanSlot - 1] = k.ToString();
                scanAction = null;
                if (OnKeyChanged != null)
                {
                    OnKeyChanged();
                }
                return;
            }
        }
    }

    public static bool IsKeyDefined(string action)
    {
        return keys.ContainsKey(action);
    }

    public static bool IsAxisDefined(string axis)
    {
        return axes.ContainsKey(axis);
    }

    public static string GetText(string action, int slot)
    {
        string[] k;
        if (!keys.TryGetValue(action, out k) || slot < 1 || slot > 2)
        {
            return null;
        }
        return k[slot - 1];
    }

    public static bool GetKey(string action)
    {
        return Any(action, Input.GetKey);
    }

    public static bool GetKeyDown(string action)
    {
        return Any(action, Input.GetKeyDown);
    }

    public static bool GetKeyUp(string action)
    {
        return Any(action, Input.GetKeyUp);
    }

    static bool Any(string action, Func<KeyCode, bool> test)
    {
        string[] k;
        if (action == null || !keys.TryGetValue(action, out k))
        {
            return false;
        }
        foreach (string name in k)
        {
            KeyCode code;
            if (!string.IsNullOrEmpty(name) && char.IsLetter(name[0]) && Enum.TryParse(name, out code)
                && code != KeyCode.None && test(code))
            {
                return true;
            }
        }
        return false;
    }

    // Every binding as one string: "action=primary,secondary;...|axis=negative,positive;...".
    public static string externalInputs
    {
        get { return Write(keys) + "|" + Write(axes); }
    }

    static string Write(Dictionary<string, string[]> table)
    {
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<string, string[]> e in table)
        {
            if (sb.Length > 0)
            {
                sb.Append(';');
            }
            sb.Append(e.Key).Append('=').Append(e.Value[0]);
            if (e.Value[1] != null)
            {
                sb.Append(',').Append(e.Value[1]);
            }
        }
        return sb.ToString();
    }

    // Replaces every binding with those of the string; a slot left empty reads back as null.
    public static void LoadExternal(string externString)
    {
        keys.Clear();
        axes.Clear();
        string[] parts = (externString ?? "").Split('|');
        Read(keys, parts[0]);
        if (parts.Length > 1)
        {
            Read(axes, parts[1]);
        }
    }

    static void Read(Dictionary<string, string[]> table, string text)
    {
        foreach (string entry in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = entry.IndexOf('=');
            if (eq <= 0)
            {
                continue;
            }
            string[] v = entry.Substring(eq + 1).Split(',');
            table[entry.Substring(0, eq)] = new[] { Slot(v, 0), Slot(v, 1) };
        }
    }

    static string Slot(string[] v, int i)
    {
        return i < v.Length && v[i].Length > 0 ? v[i] : null;
    }

    internal static void HostReset()
    {
        keys.Clear();
        axes.Clear();
        scanAction = null;
        OnKeyChanged = null;
        driver = null;
        cGUI.cSkin = null;
        cGUI.bgColor = default(Color);
        cGUI.windowMaxSize = default(Vector2);
        cGUI.showingGUI = false;
    }
}

internal sealed class cInputDriver : MonoBehaviour
{
    void Update()
    {
        cInput.Scan();
    }
}

public static class cGUI
{
    public static GUISkin cSkin;
    public static Color bgColor;
    public static Vector2 windowMaxSize;
    public static bool showingGUI;

    public static void ToggleGUI()
    {
        // Only flips the flag and draws nothing, unlike cInput's cGUI, which shows its key-binding
        // window.
        showingGUI = !showingGUI;
    }
}
