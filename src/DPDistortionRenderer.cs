using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

/// Renders the registered distortion effects into a global texture, then distorts the image with it
public class DPDistortionRenderer : PostProcessEffectRenderer<DPDistortion>
{
    private int _globalDistortionTexID;
    private Shader _distortionShader;

    public override void Init()
    {
        _globalDistortionTexID = Shader.PropertyToID("_GlobalDistortionTex");
        _distortionShader = Shader.Find("Hidden/DP/DPDistortion");
        base.Init();
    }

    public override void Render(PostProcessRenderContext context)
    {
        var sheet = context.propertySheets.Get(_distortionShader);
        sheet.properties.SetFloat("_Magnitude", settings.Magnitude);

        if (!settings.DebugView)
        {
            context.command.GetTemporaryRT(_globalDistortionTexID, context.camera.pixelWidth >> settings.DownScaleFactor, context.camera.pixelHeight >> settings.DownScaleFactor, 0, settings.UseBilinearFiltering ? FilterMode.Bilinear : FilterMode.Point, RenderTextureFormat.ARGB32);
            context.command.SetRenderTarget(_globalDistortionTexID);
            context.command.ClearRenderTarget(false, true, Color.clear);
        }
        DPDistortionManager.Instance.PopulateCommandBuffer(context.command);
        context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
    }
}
