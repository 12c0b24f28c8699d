using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using DG.Tweening;

/// <summary>
/// Full screen fades and flashes, drawn by a DPTransition effect on a global volume of its own.
/// </summary>
public class DPTransitionManager : SingletonMonoBehaviour<DPTransitionManager>
{
    private DPTransition transition;
    private PostProcessVolume volume;
    private Tween tween;

    /// <summary>
    /// The volume is made on first use, with a priority above the scene's own volumes.
    /// </summary>
    private DPTransition Transition
    {
        get
        {
            if (volume == null)
            {
                transition = ScriptableObject.CreateInstance<DPTransition>();
                transition.enabled.Override(true);
                transition.Fade.Override(0);
                volume = PostProcessManager.instance.QuickVolume(gameObject.layer, 100, transition);
                // The screen stays faded while a new scene loads.
                DontDestroyOnLoad(volume.gameObject);
            }

            return transition;
        }
    }

    /// <summary>
    /// Fades to the colour (black by default) after the delay, then calls back.
    /// </summary>
    public void CreateFadeOut(float duration, Color? color = null, Action onComplete = null, float delay = 0)
    {
        Transition.Color.Override(color ?? Color.black);

        Sequence sequence = Begin(0, delay);
        sequence.Append(FadeTo(1, duration));
        sequence.OnComplete(() =>
        {
            if (onComplete != null) onComplete();
        });
    }

    /// <summary>
    /// Fades back from the colour of the last fade out.
    /// </summary>
    public void CreateFadeIn(float duration)
    {
        Begin(1, 0).Append(FadeTo(0, duration));
    }

    /// <summary>
    /// Goes to the colour and back, each half of the duration with the ease.
    /// </summary>
    public void CreateScreenFlash(float duration, Color color, Ease ease)
    {
        Transition.Color.Override(color);

        Sequence sequence = Begin(0, 0);
        sequence.Append(FadeTo(1, duration * 0.5f).SetEase(ease));
        sequence.Append(FadeTo(0, duration * 0.5f).SetEase(ease));
    }

    /// <summary>
    /// A new transition replaces the running one, whose callback is then not called.
    /// </summary>
    private Sequence Begin(float from, float delay)
    {
        if (tween != null)
            tween.Kill();

        Transition.Fade.Override(from);

        Sequence sequence = DOTween.Sequence();
        if (delay > 0)
            sequence.AppendInterval(delay);

        tween = sequence;
        return sequence;
    }

    private Tweener FadeTo(float to, float duration)
    {
        return DOTween.To(() => transition.Fade.value, x => transition.Fade.Override(x), to, duration);
    }

    void OnDestroy()
    {
        if (volume != null)
            RuntimeUtilities.DestroyVolume(volume, true, true);
    }
}
