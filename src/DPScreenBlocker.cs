using UnityEngine;
using DG.Tweening;

/// <summary>
/// The layer between the screens and the dialogs: shown and taking raycasts while a dialog is open.
/// </summary>
public class DPScreenBlocker : MonoBehaviour
{
    [SerializeField]
    private float fadeTime = 0.3f;

    private CanvasGroup canvasGroup;
    private Tween fade;

    public void BlockScreens()
    {
        Fade(1, true);
    }

    public void UnblockScreens()
    {
        Fade(0, false);
    }

    void Fade(float alpha, bool block)
    {
        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();

        canvasGroup.blocksRaycasts = block;

        // A new fade replaces one still running, so the last request wins.
        if (fade != null)
            fade.Kill();
        fade = canvasGroup.DOFade(alpha, fadeTime).SetUpdate(true);
    }
}
