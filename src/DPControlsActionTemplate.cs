using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// One row of the controls menu: the action's label plus buttons that rebind its primary and
/// secondary key.
/// </summary>
public class DPControlsActionTemplate : MonoBehaviour {

    private Dictionary<string, string> KeyAlias = new Dictionary<string, string>();

    private DPScreenBase parentScreen;

    /// <summary>
    /// Attached to the label text
    /// </summary>
    public TextMeshProUGUI textLabel;

    /// <summary>
    /// Button to change the primary keybind
    /// </summary>
    public Button btnPrimary;

    /// <summary>
    /// Button to change the secondary keybind
    /// </summary>
    public Button btnSecondary;

    /// <summary>
    /// The actionData that's being modified in this element
    /// </summary>
    public DPActionData actionData;

    /// <summary>
    /// Enables the button parent and adds an action to the buttons
    /// Run when the menu is opened to get new input
    /// </summary>
    /// <param name="data">The new data</param>
    /// <param name="screen">The parent screen</param>
    public void SetAction(DPActionData data, Dictionary<string, string> KeyAlias, DPScreenBase screen) {

        // Replaces the empty default alias map; a null map is allowed and just turns aliasing off.
        this.KeyAlias = KeyAlias;
        this.parentScreen = screen;
        actionData = data;

        string waitingKey = "Waiting key...";

        // Start the changing key routine when the primary button is clicked
        btnPrimary.onClick.RemoveAllListeners();
        btnPrimary.onClick.AddListener(() => {
            
            // Prints "Waiting key..." to show the user to change it
            cInput.OnKeyChanged += HandleOnKeyChangedPrimary;
            TextMeshProUGUI tmpText = btnPrimary.GetComponentInChildren<TextMeshProUGUI>();
            if (tmpText != null) {
                tmpText.text = waitingKey;
            }
            
            // Prints "Waiting key..." to show the user to change it
            Text legacyText = btnPrimary.GetComponentInChildren<Text>();
            if (legacyText != null) {
                legacyText.text = waitingKey;
            }

            // Both the TextMeshPro and legacy Text children are updated, so the button works with
            // either kind of label.
            StartCoroutine(ChangeControlCo(true));
        });

        // Bind the secondary button
        btnSecondary.onClick.RemoveAllListeners();
        btnSecondary.onClick.AddListener(() => {

            // Prints "Waiting key..." to show the user to change it
            cInput.OnKeyChanged += HandleOnKeyChangedSecondary;
            TextMeshProUGUI tmpText = btnSecondary.GetComponentInChildren<TextMeshProUGUI>();
            if (tmpText != null) {
                tmpText.text = waitingKey;
            }

            Text legacyText = btnSecondary.GetComponentInChildren<Text>();
            if (legacyText != null) {
                legacyText.text = waitingKey;
            }

            StartCoroutine(ChangeControlCo(false));
        });

        RefreshLabel();

    }

    /// <summary>
    /// Refreshes the text bindings based on the current set data
    /// </summary>
    public void RefreshLabel() {

        // Set the action label text
        textLabel.text = actionData.DisplayLabel;

        UpdateLabel(btnPrimary);
        UpdateLabel(btnSecondary, false);
    }

    /// <summary>
    /// Changes a key
    /// </summary>
    /// <param name="primary"></param>
    /// <returns></returns>
    private IEnumerator ChangeControlCo(bool primary) {
        // Menu input stays disabled until the key-changed handler turns it back on.
        parentScreen.DisableInteration();
        // Waits one frame so the click that opened the rebind is not taken as the new key.
        yield return null;
        // Slot 1 is the primary binding and slot 2 the secondary.
        cInput.ChangeKey(actionData.ActionName, primary ? 1 : 2);
    }

    private void HandleOnKeyChangedPrimary() {
        parentScreen.EnableInteraction();

        Debug.Log("changed primary");
        cInput.OnKeyChanged -= HandleOnKeyChangedPrimary;
        // Saved under the same key that InitControl.Awake loads, so the new binding survives
        // restarts.
        PlayerPrefs.SetString("SETTINGS-CINPUT", cInput.externalInputs);
        UpdateLabel(btnPrimary);
    }

    private void HandleOnKeyChangedSecondary() {
        parentScreen.EnableInteraction();

        Debug.Log("changed secondary");
        cInput.OnKeyChanged -= HandleOnKeyChangedSecondary;
        PlayerPrefs.SetString("SETTINGS-CINPUT", cInput.externalInputs);
        UpdateLabel(btnSecondary, false);
    }

    /// <summary>
    /// Update the label text
    /// </summary>
    /// <param name="button"></param>
    /// <param name="primary"></param>
    private void UpdateLabel(Button button, bool primary = true) {
        string key = cInput.GetText(actionData.ActionName, primary ? 1 : 2);

        // The alias replaces cInput's key name with a display string; names without an alias are
        // shown as they are.
        if (KeyAlias != null && KeyAlias.ContainsKey(key)) {
            key = KeyAlias[key];
        }

        // For TextMeshPro
        TextMeshProUGUI tmpText = button.GetComponentInChildren<TextMeshProUGUI>();
        if (tmpText != null) {
            tmpText.text = key;
        }
        
        // For normal unity text
        Text legacyText = button.GetComponentInChildren<Text>();
        if (legacyText != null) {
            legacyText.text = key;
        }
    }

}
