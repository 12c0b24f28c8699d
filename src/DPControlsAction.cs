/*
 * Defines per-action key binding data and an asset listing it, which is read at startup to
 * register each action's keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DPActionData {
    public string ActionName;
    public string DisplayLabel;
    /// <summary>
    /// Names a public static member of Keys, looked up by reflection; an unknown name gives null.
    /// </summary>
    public string key1;
    public string key2;
    public bool Show = true;
}

[CreateAssetMenu(fileName = "DPControlsActionList", menuName = "DP/Controls Action List File", order = 1)]
public class DPControlsAction : ScriptableObject {

    /// <summary>
    /// Holds the action list data
    /// </summary>
    public DPActionData[] ActionList;

}
