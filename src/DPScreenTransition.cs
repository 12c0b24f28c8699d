/*
 * A Unity asset that names a screen transition and stores its class type, limited to
 * IDPScreenTranstion implementers.
 */
using UnityEngine;
using DG.Tweening;
using TypeReferences;

[CreateAssetMenu (fileName = "DPScreenTranstion", menuName = "DP/Screen Transition", order = 1)]
public class DPScreenTranstion : ScriptableObject
{
	public string Name;

	[ClassImplements(typeof(IDPScreenTranstion))]
	public ClassTypeReference TranstionClass = typeof(DPScreenTranstionBase);
}

public abstract class DPScreenTranstionBase : IDPScreenTranstion
{

	/// <summary>
	/// Subclasses return the DOTween Sequence for the given screen.
	/// </summary>
	public abstract Sequence GetTranstion (DPScreenBase screen);

}
