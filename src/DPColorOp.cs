/*
 * Applies a colour adjustment to the camera image before the stack. It hands hue, saturation,
 * brightness, contrast, luminance and a mask switch to the shader found as "Hidden/DP/DPColorOp",
 * then draws one full-screen pass. All five adjustments are ranged 0 to 1 in the inspector; what
 * each value does to the picture is decided by the shader.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(DPColorOpRenderer), PostProcessEvent.BeforeStack, "DP/ColorOp", true)]
public class DPColorOp : PostProcessEffectSettings
{
    [Range(0f, 1f), Tooltip("Hue")]
    public FloatParameter Hue = new FloatParameter { value = 0.0f };

    [Range(0f, 1f), Tooltip("Saturation")]
    public FloatParameter Saturation = new FloatParameter { value = 0.5f };

    [Range(0f, 1f), Tooltip("Brightness")]
    public FloatParameter Brightness = new FloatParameter { value = 0.5f };

    [Range(0f, 1f), Tooltip("Contrast")]
    public FloatParameter Contrast = new FloatParameter { value = 0.5f };

    [Range(0f, 1f), Tooltip("Luminance")]
    public FloatParameter Luminance = new FloatParameter { value = 0.0f };

    [Tooltip("Use the Mask")]
    public BoolParameter UseMask = new BoolParameter { value = false };
}

public class DPColorOpRenderer : PostProcessEffectRenderer<DPColorOp>
{
    Shader _colorOpShader;

    public override DepthTextureMode GetCameraFlags()
    {
        return DepthTextureMode.None;
    }

    public override void Init()
    {
        _colorOpShader = Shader.Find("Hidden/DP/DPColorOp");
        base.Init();
    }

    public override void Render(PostProcessRenderContext context)
    { 
        // All six values are set again on every frame, so changes in the volume take effect on the
        // next render.
        var sheet = context.propertySheets.Get(_colorOpShader);

        sheet.properties.SetFloat("_Hue", settings.Hue);
        sheet.properties.SetFloat("_Saturation", settings.Saturation);
        sheet.properties.SetFloat("_Brightness", settings.Brightness);
        sheet.properties.SetFloat("_Contrast", settings.Contrast);
        sheet.properties.SetFloat("_Luminance", settings.Luminance);
        // The mask switch reaches the shader as a float, 1 when on and 0 when off, since the
        // property sheet has no boolean setter.
        sheet.properties.SetFloat("_UseMask", settings.UseMask ? 1 : 0);
        context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
    }

}
