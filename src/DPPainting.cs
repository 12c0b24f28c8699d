/*
 * Runs one fullscreen shader pass over the camera image. Each frame the radius, radius scale,
 * reference screen height and mask switch are taken from the DPPainting settings. No depth texture
 * is requested, and the effect is excluded from the scene view.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

#region PostEffect
[Serializable]
[PostProcess(typeof(DPPaintingRenderer), PostProcessEvent.AfterStack, "DP/Painting", false)]
public class DPPainting : PostProcessEffectSettings
{
    [Range(0, 10)]
    [Tooltip("Effect Radius")]
    public IntParameter Radius = new IntParameter { value = 0 };
    [Range(0, 10)]
    [Tooltip("Radius Scale")]
    public IntParameter RadiusScale = new IntParameter { value = 1 };
    [Tooltip("Reference Screen Height")]
    public IntParameter ReferenceScreenHeight = new IntParameter { value = 180 };
    [Tooltip("Use the Mask")]
    public BoolParameter UseMask = new BoolParameter { value = false };
}

public class DPPaintingRenderer : PostProcessEffectRenderer<DPPainting>
{
    private Shader _paintShader;
    public override DepthTextureMode GetCameraFlags() { return DepthTextureMode.None; }

    public override void Init()
    {
        // Looked up by name once; every Render call builds its property sheet from this shader.
        _paintShader = Shader.Find("Hidden/DP/DPPainting");
        base.Init();
    }

    public override void Render(PostProcessRenderContext context)
    {
        var sheet = context.propertySheets.Get(this._paintShader);
        // The mask switch reaches the shader as a float: 1 when on, 0 when off.
        sheet.properties.SetFloat("_UseMask", settings.UseMask ? 1 : 0);
        sheet.properties.SetInt("_Radius", this.settings.Radius);
        sheet.properties.SetInt("_RadiusScale", this.settings.RadiusScale);
        sheet.properties.SetInt("_ReferenceScreenHeight", this.settings.ReferenceScreenHeight);

        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
#endregion
