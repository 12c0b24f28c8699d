using UnityEngine;

/// <summary>
/// Saves and loads the state of every PlatformController in PlayerPrefs, as JSON under the
/// object's name.
/// </summary>
public class DPLoadGameManager : SingletonMonoBehaviour<DPLoadGameManager>
{
    public void SaveState()
    {
        foreach (var controller in FindObjectsOfType<PlatformController>())
        {
            var state = new PlatformControllerState();
            controller.SaveState(state);
            PlayerPrefs.SetString(controller.name, JsonUtility.ToJson(state));
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Controllers with nothing saved under their name are left as they are.
    /// </summary>
    public void LoadState()
    {
        foreach (var controller in FindObjectsOfType<PlatformController>())
        {
            string json = PlayerPrefs.GetString(controller.name, "");
            if (string.IsNullOrEmpty(json))
                continue;

            controller.RestoreState(JsonUtility.FromJson<PlatformControllerState>(json));
        }
    }
}
