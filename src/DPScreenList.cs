/*
 * An asset created from the editor that lists the screen and dialog prefabs the manager spawns,
 * and which screen prefab opens first; ToString prints empty text for any part that is null.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "DPScreenList", menuName = "DP/Screen List File", order = 1)]
public class DPScreenList : ScriptableObject
{
    public DPScreenBase StartScreen;
    public List<DPScreenData> ScreensList;
    public List<DPDialogData> DialogsList;

    public override string ToString()
    {
        return string.Format("[ StartScreen:{0}, ScreensList:{1}, DialogsList:{2} ]",
            StartScreen != null ? StartScreen.ToString() : "",
            ScreensList != null ? ScreensList.ToDebugString() : "",
            DialogsList != null ? DialogsList.ToDebugString() : ""
        );
    }
}
