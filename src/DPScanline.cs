/*
 * Draws a scanline effect over the final image once the post-processing stack has run. The
 * renderer finds its hidden shader and builds a small striped texture once in Init. Each Render
 * then copies the four slider values and the textures onto the shader's property sheet and blits
 * source to destination with pass 0.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(DPScanlineRenderer), PostProcessEvent.AfterStack, "DP/Scanline")]
public class DPScanline : PostProcessEffectSettings {
	[Range(0, 1), Tooltip("Displacement Speed")]
	public FloatParameter Displacement;

	[Range(0, 1), Tooltip("Mask Blend")]
	public FloatParameter MaskBlend;

	[Range(0, 180), Tooltip("Mask Size")]
	public FloatParameter MaskSize;

	[Range(-0.06f, 0.06f), Tooltip("CRT Distortion")]
	public FloatParameter Distortion;
	public TextureParameter CRTDistortionTex;

	public DPScanline() {
		Displacement = new FloatParameter { value = 0.1f };
		MaskBlend = new FloatParameter { value = 0 };
		MaskSize = new FloatParameter { value = 1 };
		Distortion = new FloatParameter { value = 0 };
		CRTDistortionTex = new TextureParameter();
	}
}

public class DPScanlineRenderer : PostProcessEffectRenderer<DPScanline> {
	private Shader _scanlineShader;

	private Texture2D _scanLineTexture;

	/// <summary>
	/// Asks the camera to produce a depth texture while this effect is active.
	/// </summary>
	public override DepthTextureMode GetCameraFlags() {
		return DepthTextureMode.Depth;
	}

	public override void Init() {
		_scanlineShader = Shader.Find("Hidden/DP/DPScanline");

		// The texture must be created before UpdateScanlineTexture, which writes into the field
		// and would fail on null.
		CreateScanlineTexture();

		UpdateScanlineTexture();
		
		base.Init();
	}

	private void CreateScanlineTexture() {
		// Repeat wrap tiles the stripes across any UV range, and bilinear filtering blends between
		// the two rows instead of leaving a hard edge.
		_scanLineTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false) {
			hideFlags = HideFlags.DontSave,
			wrapMode = TextureWrapMode.Repeat,
			filterMode = FilterMode.Bilinear
		};
	}

	/// <summary>
	/// Row 0 is white and row 1 is black, so one tile holds one light line and one dark line; Apply
	/// uploads the pixels.
	/// </summary>
	private void UpdateScanlineTexture() {
		_scanLineTexture.SetPixel(0, 0, Color.white);
		_scanLineTexture.SetPixel(1, 0, Color.white);
		_scanLineTexture.SetPixel(0, 1, Color.black);
		_scanLineTexture.SetPixel(1, 1, Color.black);
		_scanLineTexture.Apply();
	}

	public override void Render(PostProcessRenderContext context) {
		var sheet = context.propertySheets.Get(_scanlineShader);
		sheet.properties.SetTexture("_ScanLineTex", _scanLineTexture);
		sheet.properties.SetFloat("_Displacement", settings.Displacement);
		sheet.properties.SetFloat("_MaskBlend", settings.MaskBlend);
		sheet.properties.SetFloat("_MaskSize", settings.MaskSize);
		sheet.properties.SetFloat("_Distortion", settings.Distortion);
		if (settings.CRTDistortionTex.value != null) sheet.properties.SetTexture("_CRTDistortionTex", settings.CRTDistortionTex);

		context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
	}
}
