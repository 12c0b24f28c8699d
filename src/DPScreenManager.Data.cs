/*
 * Serializable records that pair a screen or dialog name with its prefab and print themselves for
 * logs, plus a DPScreenManager helper that hands a selection to the current EventSystem.
 */
using System;
using UnityEngine;

[Serializable]
public class DPScreenData
{
    public string ScreenName;
    public DPScreenBase UIPrefab;
    public override string ToString()
    {
        // A screen named Pause with no prefab prints [ Name: Pause, UIPrefab: Empty ]. Unity's
        // null check also treats a destroyed prefab as empty.
        return string.Format("[ Name: {0}, UIPrefab: {1} ]",
            ScreenName,
            ((UIPrefab != null) ? UIPrefab.gameObject.name : "Empty")
        );
    }
}

[Serializable]
public class DPDialogData
{
    public string ScreenName;
    public DPDialogBase UIPrefab;
    public override string ToString()
    {
        return string.Format("[ Name: {0}, UIPrefab: {1} ]",
            ScreenName,
            ((UIPrefab != null) ? UIPrefab.gameObject.name : "Empty")
        );
    }
}

public partial class DPScreenManager
{
    // Null clears the selection.
    void SetSelected(GameObject go)
    {
        // With no current EventSystem, the call does nothing.
        if (UnityEngine.EventSystems.EventSystem.current != null)
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(go);
    }
}
