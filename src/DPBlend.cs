/*
 * Defines a post-processing effect that runs before the stack and blends the camera image with a
 * second texture through the shader found as "Hidden/DP/DPBlend". The settings class holds the
 * volume parameters. The renderer loads the shader once in Init. Each frame it copies those
 * parameters into a property sheet and draws one full-screen pass from source to destination.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(DPBlendRenderer), PostProcessEvent.BeforeStack, "DP/Blend")]
public class DPBlend : PostProcessEffectSettings
{
    [Tooltip("Other Texture to show")]
    public TextureParameter OtherTex = new TextureParameter { defaultState = TextureParameterDefault.Black };

    [Range(0f, 1f), Tooltip("Blend Mix")]
    public FloatParameter BlendMix = new FloatParameter { value = 0.0f };

    [Tooltip("Invert the two textures")]
    public BoolParameter InvertBlend = new BoolParameter { value = false };

    [Tooltip("Use the Mask")]
    public BoolParameter UseMask = new BoolParameter { value = false};
}

public class DPBlendRenderer : PostProcessEffectRenderer<DPBlend>
{
    Shader _blendShader;

    public override DepthTextureMode GetCameraFlags()
    {
        return DepthTextureMode.None;
    }

    public override void Init()
    {
        _blendShader = Shader.Find("Hidden/DP/DPBlend");
        base.Init();
    }

    public override void Render(PostProcessRenderContext context)
    { 
        var sheet = context.propertySheets.Get(_blendShader);

        sheet.properties.SetFloat("_BlendMix", settings.BlendMix);
        // The shader receives both switches as floats, 1 when on and 0 when off.
        sheet.properties.SetFloat("_UseMask", settings.UseMask ? 1 : 0);
        sheet.properties.SetFloat("_InvertBlend", settings.InvertBlend ? 1 : 0);

        if (settings.OtherTex != null) sheet.properties.SetTexture("_OtherTex", settings.OtherTex);
 
        context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
    }

}
