/*
 * Draws a full-screen transition over the final image once the post-processing stack has run. The
 * settings hold a colour, cutoff and fade sliders, two flags and two optional textures. Each
 * Render writes them onto the hidden shader's property sheet and blits source to destination with
 * pass 0.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(DPTransitionRenderer), PostProcessEvent.AfterStack, "DP/Transition")]
public class DPTransition : PostProcessEffectSettings {
	[Tooltip("Trasition Color")]
	public ColorParameter Color;

	[Range(0, 1), Tooltip("Cutoff")]
	public FloatParameter Cutoff;

	[Tooltip("Distort Pixels")]
	public BoolParameter Distort;
	
	[Tooltip("Transition Texture")]
	public TextureParameter Texture;
	
	[Tooltip("Use Top Texture?")]
	public BoolParameter UseTopTexture;
	
	[Tooltip("Transition Texture")]
	public TextureParameter TopTexture;

	[Range(0, 1), Tooltip("Fade")]
	public FloatParameter Fade;

	public DPTransition() {
		// Defaults are an opaque black colour, cutoff and fade at zero, both flags off and no
		// textures.
		Color = new ColorParameter { value = new Color(0,0,0, 1) };
		Cutoff = new FloatParameter { value = 0 };
		Distort = new BoolParameter { value = false };
		Texture = new TextureParameter();
		UseTopTexture = new BoolParameter { value = false };
		TopTexture = new TextureParameter();
		Fade = new FloatParameter { value = 0 };
	}
}

public class DPTransitionRenderer : PostProcessEffectRenderer<DPTransition> {
	private Shader _transitionShader;

	public override DepthTextureMode GetCameraFlags() {
		return DepthTextureMode.Depth;
	}

	public override void Init() {
		_transitionShader = Shader.Find("Hidden/DP/DPTransition");
		
		base.Init();
	}

	public override void Render(PostProcessRenderContext context) {
		var sheet = context.propertySheets.Get(_transitionShader);
		sheet.properties.SetColor("_Color", settings.Color);
		sheet.properties.SetFloat("_Cutoff", settings.Cutoff);
		sheet.properties.SetFloat("_Fade", settings.Fade);
		// Shader properties take floats, so each flag is passed as 1 for true and 0 for false.
		sheet.properties.SetFloat("_Distort", settings.Distort ? 1 : 0);
		sheet.properties.SetFloat("_UseTopTexture", settings.UseTopTexture ? 1 : 0);
		// Each texture is bound only when one is assigned in the settings.
		if (settings.Texture.value != null) sheet.properties.SetTexture("_TransitionTex", settings.Texture);
		if (settings.TopTexture.value != null) sheet.properties.SetTexture("_TopTex", settings.TopTexture);

		context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
	}
}
