using DG.Tweening;

/// <summary>
/// A screen transition: builds the sequence that animates the given screen.
/// </summary>
public interface IDPScreenTranstion
{
    Sequence GetTranstion(DPScreenBase screen);
}
