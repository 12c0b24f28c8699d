using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

/// <summary>
/// On the tooltip template: fills the text and the background colour, and fades the tooltip in and out.
/// </summary>
public class DPTooltipBase : MonoBehaviour
{
    [SerializeField]
    private float fadeTime = 0.2f;

    private CanvasGroup canvasGroup;
    private Tween fade;

    public void Show(string msg, Color textColor, Color bgColor, Action onComplete)
    {
        // Both TextMeshPro and legacy Text labels are filled, so either kind of template works.
        TextMeshProUGUI tmpLabel = GetComponentInChildren<TextMeshProUGUI>(true);
        if (tmpLabel != null)
        {
            tmpLabel.text = msg;
            tmpLabel.color = textColor;
        }

        Text label = GetComponentInChildren<Text>(true);
        if (label != null)
        {
            label.text = msg;
            label.color = textColor;
        }

        Image background = GetComponentInChildren<Image>(true);
        if (background != null)
        {
            background.color = bgColor;
        }

        CanvasGroup.alpha = 0;
        Fade(1, onComplete);
    }

    public void Hide(Action onComplete)
    {
        Fade(0, onComplete);
    }

    CanvasGroup CanvasGroup
    {
        get
        {
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            return canvasGroup;
        }
    }

    void Fade(float alpha, Action onComplete)
    {
        if (fade != null)
            fade.Kill();

        fade = CanvasGroup.DOFade(alpha, fadeTime).SetUpdate(true).OnComplete(() =>
        {
            if (onComplete != null) onComplete();
        });
    }
}
