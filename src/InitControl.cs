using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Controls initialization
/// </summary>
public class InitControl : MonoBehaviour {

    /// <summary>
    /// Lists the actions to register; every entry's key1 and key2 should name a member of Keys.
    /// </summary>
    [SerializeField, Expandable]
    private DPControlsAction actionList;

    private Color menuColor = new Color(0.09f, 0.77f, 1f, 1f);

    /// <summary>
    /// Lets you grab a field from "Keys" without bumping with errors if it doesn't exist
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="type"></param>
    /// <param name="member"></param>
    /// <returns></returns>
    private T GetValue<T>(Type type, string member) {
        FieldInfo field = type.GetField(member);
        if (field != null)
            return (T)field.GetValue(null);
        PropertyInfo property = type.GetProperty(member);
        if (property != null)
            return (T)property.GetValue(null);
        return default(T);
    }

    /// <summary>
    /// Assigns the controls from cInput to the actions to the project
    /// </summary>
    private void AssignControls() {
        for (int i = 0; i < actionList.ActionList.Length; i++) {
            DPActionData action = actionList.ActionList[i];

            // Get action from Keys class and assign it to the input if it succeeds
            string key1 = GetValue<string>(typeof(Keys), action.key1);
            string key2 = GetValue<string>(typeof(Keys), action.key2);

            // An action that already exists, for example from saved prefs, keeps its stored keys.
            // Only the slots that come back null fall back to the defaults.
            if (cInput.IsKeyDefined(action.ActionName)) {

                // Grab the key from cInput. If it is null, use default.
                string primaryKey = cInput.GetText(action.ActionName, 1) == null ? key1 : cInput.GetText(action.ActionName, 1);
                string secondaryKey = cInput.GetText(action.ActionName, 2) == null ? key2 : cInput.GetText(action.ActionName, 2);

                cInput.ChangeKey(action.ActionName, primaryKey, secondaryKey);

            } else {
                cInput.SetKey(action.ActionName, key1, key2);
            }

        }

        // Assign additional default keys
        cInput.SetAxis("Horizontal", "Left", "Right");
        cInput.SetAxis("Vertical", "Down", "Up");
        cInput.SetKey("Submit", "Return", Keys.XboxA);
        cInput.SetKey("Cancel", "Backspace", Keys.XboxB);
        cInput.SetKey("PauseMenu", "Escape", Keys.XboxStart);
    }

    private void Awake() {
        // A defined Horizontal axis means initialization already ran, for example when this object
        // appears again after a scene load, so it is not done twice.
        if (cInput.IsAxisDefined("Horizontal")) {
            Debug.Log("cInput already initialized!");
            return;
        }

        // Initialize the library
        cInput.Init();

        // Load from prefs
        string externalData = PlayerPrefs.GetString("SETTINGS-CINPUT", null);
        if (externalData != null && !string.IsNullOrEmpty(externalData)) {
            Debug.Log("Loading input settings from PlayerPrefs");
            cInput.LoadExternal(externalData);
        }

        // Initialize controls
        AssignControls();
        
        // Set the GUI properties to the game style
        cGUI.cSkin = null;
        cGUI.bgColor = this.menuColor;
        // Style for cInput's built-in rebind window, which F1 toggles.
        cGUI.windowMaxSize = new Vector2(1024, 1024);
    }

    #region Debug stuff

    /// <summary>
    /// Function keys trigger test actions: F1 the cInput window, F2 to F4 camera shakes, F5 to F8
    /// fades and flashes, F9 and F10 load and save, F11 and F12 load and unload an additive scene.
    /// </summary>
    private void Update() {
        // Debug stuff
        if (Input.GetKeyDown(KeyCode.F1)) {
            cGUI.ToggleGUI();
        }

        // Debug stuff
        if (Input.GetKeyDown(KeyCode.F2)) {
            DPCameraShake.Instance.ShakeCamera(0);
        }

        if (Input.GetKeyDown(KeyCode.F3)) {
            DPCameraShake.Instance.ShakeCamera(1);
        }

        if (Input.GetKeyDown(KeyCode.F4)) {
            DPCameraShake.Instance.ShakeCamera(2);
        }

        // Debug stuff
        if (Input.GetKeyDown(KeyCode.F5)) {
            DPTransitionManager.Instance.CreateFadeIn(2);
        }

        if (Input.GetKeyDown(KeyCode.F6)) {
            DPTransitionManager.Instance.CreateFadeOut(2);
        }

        if (Input.GetKeyDown(KeyCode.F7)) {
            DPTransitionManager.Instance.CreateScreenFlash(0.2f, Color.white, DG.Tweening.Ease.Linear);
        }

        if (Input.GetKeyDown(KeyCode.F8)) {
            DPTransitionManager.Instance.CreateScreenFlash(0.2f, Color.white, DG.Tweening.Ease.Flash);
        }

        // Debug stuff, load / save game
        if (Input.GetKeyDown(KeyCode.F9)) {
            DPLoadGameManager.Instance.LoadState();
        }

        // Debug stuff, load / save game
        if (Input.GetKeyDown(KeyCode.F10)) {
            DPLoadGameManager.Instance.SaveState();
        }

        // Debug stuff, load scene additive
        if (Input.GetKeyDown(KeyCode.F11)) {
            DPLoadScreenAdditive.Instance.LoadLevel("TestAdditive",  () => {
                Debug.Log("Finished load scene additive");
            });
        }

        // Debug stuff, load scene additive
        if (Input.GetKeyDown(KeyCode.F12)) {
            DPLoadScreenAdditive.Instance.UnloadLevel("TestAdditive", () => {

            });
        }
    }

    #endregion
}
