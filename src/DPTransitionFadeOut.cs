using DG.Tweening;

/// <summary>
/// Default hide transition: fades the screen's CanvasGroup out.
/// </summary>
public class DPTransitionFadeOut : DPScreenTranstionBase
{
    public const float Duration = 0.3f;

    public override Sequence GetTranstion(DPScreenBase screen)
    {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(screen.CanvasGroup.DOFade(0, Duration));
        return sequence;
    }
}
