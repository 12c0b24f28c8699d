/*
 * Builds a PixelMask from maskTexture and the offsets on Awake and sets it as the sibling
 * DPEntity's mask, only when a texture is assigned.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(DPEntity))]
[AddComponentMenu("DP/Image Mask")]
public class ImageMask : MonoBehaviour
{
	public Texture2D maskTexture;
	public int MaskOffsetX;
	public int MaskOffsetY;

	PixelMask mask;

	public PixelMask GetPixelMask()
	{
		return mask;
	}
	void Awake ()
	{
		DPEntity e = GetComponent<DPEntity> ();
		if (e != null && maskTexture != null) {
			e.mask = mask = new PixelMask (maskTexture, MaskOffsetX, MaskOffsetY);
		}
	}
}
