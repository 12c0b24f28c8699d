/*
 * A base component for screens and dialogs that manages how they become visible or hidden and
 * whether they accept input. On Awake it finds the RectTransform, CanvasGroup and Animator, or
 * adds them. It starts the screen fully transparent and ignoring input, and creates optional show
 * and hide transition objects from the serialized transition settings. Show and Hide build a
 * DOTween Sequence from those objects, or from a default fade when none was created. They play it
 * on unscaled time and call back when it completes. Input is switched separately through
 * DisableInteration and EnableInteraction; the transitions themselves never enable it.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(Animator))]
public class DPScreenBase : MonoBehaviour
{
    RectTransform rectTransform;
    CanvasGroup canvasGroup;
    Animator animator;

    [Header("Transition Settings")]
    [SerializeField] DPScreenTranstion TranstionShow;
    [SerializeField] DPScreenTranstion TranstionHide;

    [Header("Other Settings")]
    public Selectable defaultFirstSelected;

    /// <summary>
    /// Created by reflection in InitializeScreen; while null, Show and Hide fall back to
    /// DPTransitionFadeIn and DPTransitionFadeOut.
    /// </summary>
    protected DPScreenTranstionBase transitionShow;   
    protected DPScreenTranstionBase transitionHide;

    public RectTransform RectTransform { get { return rectTransform; } }
    public CanvasGroup CanvasGroup { get { return canvasGroup; } }
    public Animator Animator { get { return animator; } }

    void InitializeScreen()
    {
        rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            rectTransform = gameObject.AddComponent<RectTransform>();
        }

        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        // Until a transition changes alpha and EnableInteraction is called, the screen is
        // invisible and lets clicks pass through.
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        animator = GetComponent<Animator>();
        if (animator == null)
        {
            animator = gameObject.AddComponent<Animator>();
        }
        // Unscaled time keeps animations running when Time.timeScale is 0, matching
        // SetUpdate(true) on the tween sequences.
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;

        if (TranstionShow != null && TranstionShow.TranstionClass != null)
        {
            // The type must have a public parameterless constructor; if it does not derive from
            // DPScreenTranstionBase, the `as` cast yields null and the default fade is used.
            this.transitionShow = Activator.CreateInstance(TranstionShow.TranstionClass) as DPScreenTranstionBase;
        }
        if (TranstionHide != null && TranstionHide.TranstionClass != null)
        {
            this.transitionHide = Activator.CreateInstance(TranstionHide.TranstionClass) as DPScreenTranstionBase;
        }
    }

    /// <summary>
    /// Overrides must call base.Awake, or the cached components stay null and DisableInteration
    /// throws.
    /// </summary>
    protected virtual void Awake()
    {
        InitializeScreen();
    }

    public void DisableInteration()
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    public void EnableInteraction()
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// A new Sequence is built on every call. onComplete fires only when the sequence reaches its
    /// end, and the manager relies on that callback to finish opening a screen.
    /// </summary>
    public virtual void Show(Action onComplete)
    {
        Sequence transition = transitionShow != null ? transitionShow.GetTranstion(this) : new DPTransitionFadeIn().GetTranstion(this);
        transition.OnComplete(() =>
        {
            if (onComplete != null) onComplete();
        });
        transition.SetUpdate(true);
        transition.Play();
    }

    /// <summary>
    /// Hiding leaves the GameObject active; the manager deactivates it in this method's completion
    /// callback.
    /// </summary>
    public virtual void Hide(Action onComplete)
    {
        Sequence transition = transitionHide != null ? transitionHide.GetTranstion(this) : new DPTransitionFadeOut().GetTranstion(this);
        transition.OnComplete(() =>
        {
            if (onComplete != null) onComplete();
        });
        transition.SetUpdate(true);
        transition.Play();
    }

}
