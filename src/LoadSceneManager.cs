using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Shows load progress and, once loading ends, either fades out right away or waits for any key
/// when the load was started with manual activation.
/// </summary>
public class LoadSceneManager : MonoBehaviour {

    [SerializeField]
    private TextMeshProUGUI textLoadingPercentage;

    [SerializeField]
    private Image sliderProgress;

    [SerializeField]
    private CanvasGroup loadingGroup;

    [SerializeField]
    private CanvasGroup pressKeyGroup;

    private bool manualActivation;
    private bool finishedLoading;

    private void Start() {
        // Attach to the load screen events
        DPLoadScreen.Instance.OnStartedLoading += Instance_OnStartedLoading;
        DPLoadScreen.Instance.OnFinishedLoading += Instance_OnFinishedLoading;

        // Set the ui stuff to 0 per default. The ui will activate it when needed.
        if (loadingGroup != null) {
            // Both groups start invisible and only fade in when the load events arrive.
            loadingGroup.alpha = 0;
        }

        if (pressKeyGroup != null) {
            pressKeyGroup.alpha = 0;
        }
    }

    /// <summary>
    /// Fade out the screen and activate the scene to load. This is useful once the loading is 100% 
    /// if manual activation is set to true in the scene loading parameters
    /// </summary>
    private void FadeOut() {
        // ActivateScene runs in the fade's completion callback, so the new scene appears only once
        // the screen is fully black.
        DPTransitionManager.Instance.CreateFadeOut(1, Color.black, () => {
            DPLoadScreen.Instance.ActivateScene();
        }, 0f);
    }

    private void Instance_OnStartedLoading(bool manual) {
        manualActivation = manual;
        ShowLoadingGroup();
    }

    private void Update() {
        // Attach the action to fade out only if we got to manually activate the sceen per
        // scene loading parameters and the loading is done
        if (manualActivation && DPLoadScreen.Instance.Progress == 100 && Input.anyKeyDown && !finishedLoading) {
            finishedLoading = true; // We don't want this to be executed twice
            HidePressKeyGroup();
            FadeOut();
        }

        // Runs every frame, whether or not anything is loading.
        UpdateText();

    }

    private void Instance_OnFinishedLoading() {

        if (manualActivation) {
            // If the scene activation is manual, we want to stay put in this scene and wait until the
            // key is pressed, in other words, we wait until Update gets called to call fadeout.
            // We also want to show the key is pressed to continue group
            HideLoadingGroup();
            ShowPressKeyGroup();
        } else {
            // If the scene activaton is automatic, we want to fade out and let the scene activate on its own
            // We also want to not show the status bar group
            finishedLoading = true;
            HideLoadingGroup();
            FadeOut();
        }

    }

    private void HideLoadingGroup() {
        // Hide the status bar group with a nice fade
        if (loadingGroup != null) {
            loadingGroup.DOFade(0, 1);
        }
    }

    private void ShowLoadingGroup() {
        // Fade the status bar group in
        if (loadingGroup != null) {
            loadingGroup.DOFade(1, 1);
        }
    }

    private void HidePressKeyGroup() {
        // Hide the "press key" group with a nice fade
        if (pressKeyGroup != null) {
            pressKeyGroup.DOFade(0, 1);
        }
    }

    private void ShowPressKeyGroup() {
        // Fade the "press key" group in
        if (pressKeyGroup != null) {
            pressKeyGroup.DOFade(1, 1);
        }
    }

    private void UpdateText() {
        // Update progress text ui
        if (textLoadingPercentage != null) {
            textLoadingPercentage.text = string.Format("Loading: {0}", DPLoadScreen.Instance.Progress);
        }

        // Update progress slider
        if (sliderProgress != null) {
            // Progress is read on a 0 to 100 scale, so 50 becomes a fill of 0.5.
            sliderProgress.fillAmount = DPLoadScreen.Instance.Progress * 0.01f;
        }
    }
}
