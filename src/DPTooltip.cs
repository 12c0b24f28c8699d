/*
 * Shows a tooltip through DPScreenManager while the pointer is over the control or the control is
 * selected, and hides it on exit, deselect or disable. Hover and selection share the single
 * goTooltip reference, and any tooltip already shown is hidden before a new one replaces it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DPTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
	ISelectHandler, IDeselectHandler
{
	public string tooltipText;
	/// <summary>
	/// Keeps repeated enter events from stacking tooltips, and makes an exit without a prior enter
	/// do nothing.
	/// </summary>
	private bool entered;
	private GameObject goTooltip;

	public Color textColor = Color.white;
	public Color bgColor = Color.black;
	public Vector2 offset = Vector2.zero;

	public bool InvertTooltipSide;

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (entered)
			return;

		if(goTooltip != null)
			DPScreenManager.Instance.HideTooltip(goTooltip);

		goTooltip = DPScreenManager.Instance.ShowTooltip(transform, tooltipText, textColor, bgColor, offset, InvertTooltipSide);
		entered = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if(!entered)
			return;

		entered = false;

		if (goTooltip != null)
		{
			DPScreenManager.Instance.HideTooltip(goTooltip);
			goTooltip = null;
		} 
	}

	/// <summary>
	/// Selection ignores entered, so selecting a hovered control replaces its hover tooltip.
	/// </summary>
	public void OnSelect(BaseEventData eventData)
	{
		if (goTooltip != null)
			DPScreenManager.Instance.HideTooltip(goTooltip);

		goTooltip = DPScreenManager.Instance.ShowTooltip(transform, tooltipText, textColor, bgColor, offset, InvertTooltipSide);
	}

	// A control disabled or destroyed while hovered or selected gets no exit or deselect, so its
	// tooltip is hidden here.
	void OnDisable()
	{
		entered = false;
		// Passing null works because OnDeselect never reads its argument.
		OnDeselect(null);
	}

	public void OnDeselect(BaseEventData eventData)
	{
		if (goTooltip != null)
		{
			DPScreenManager.Instance.HideTooltip(goTooltip);
			goTooltip = null;
		}
	}
}
