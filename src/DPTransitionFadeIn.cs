using DG.Tweening;

/// <summary>
/// Default show transition: fades the screen's CanvasGroup in.
/// </summary>
public class DPTransitionFadeIn : DPScreenTranstionBase
{
    public const float Duration = 0.3f;

    public override Sequence GetTranstion(DPScreenBase screen)
    {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(screen.CanvasGroup.DOFade(1, Duration));
        return sequence;
    }
}
