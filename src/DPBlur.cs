/*
 * Blurs the camera image before the stack. The renderer shrinks the source into a temporary
 * target, runs a chosen number of vertical-then-horizontal blur pass pairs on it, and copies the
 * result to the destination. The Mode setting picks between two sets of blur passes in the same
 * shader. Every blit goes through one property sheet, whose offset vector is rewritten before each
 * iteration.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(DPBlurRenderer), PostProcessEvent.BeforeStack, "DP/Blur")]
public class DPBlur : PostProcessEffectSettings
{
    public BlurModeParameter Mode = new BlurModeParameter();

    [Range(1, 4), Tooltip("Blur Down sample")]
    public IntParameter Downsample = new IntParameter { value = 1 };

    [Range(1, 4), Tooltip("Blur Iterations")]
    public IntParameter BlurIterations = new IntParameter { value = 1 };

    [Range(0f, 20f), Tooltip("Blur Size")]
    public FloatParameter BlurSize = new FloatParameter { value = 3.0f };
}

[Serializable]
public sealed class BlurModeParameter : ParameterOverride<DPBlurRenderer.Mode> { }

public class DPBlurRenderer : PostProcessEffectRenderer<DPBlur>
{
    public enum Mode
    {
        StandardGaussian,
        SgxGaussian
    }

    public enum Pass
    {
        Downsample,
        BlurVertical,
        BlurHorizontal
    }

    Shader _blurShader;

    public override DepthTextureMode GetCameraFlags()
    {
        return DepthTextureMode.Depth;
    }

    public override void Init()
    {
        _blurShader = Shader.Find("Hidden/DP/DPBlur");
        base.Init();
    }

    public override void Render(PostProcessRenderContext context)
    {
        var cmd = context.command;


        cmd.BeginSample("DPBlur");


        var downsample = settings.Downsample.value;
        var blurIterations = settings.BlurIterations.value;
        var blurSize = settings.BlurSize.value;

        // Each downsample step halves the targets and the blur offset with them. Downsample 1 on a
        // 1920x1080 camera gives 960x540 targets and invLength 0.5, so a BlurSize of 3 becomes an
        // offset of 1.5.
        var invLength = 1f / ((float)(1 << downsample));

        var width = context.width >> downsample;
        var height = context.height >> downsample;
        

        var sheet = context.propertySheets.Get(_blurShader);
        sheet.properties.Clear();
        sheet.properties.SetVector("_Parameter", new Vector4(blurSize * invLength, -blurSize * invLength, 0.0f, 0.0f));

        var currentRT = Shader.PropertyToID("_BlurPostProcessEffect");
        cmd.GetTemporaryRT(currentRT, width, height, 0, FilterMode.Bilinear);
        cmd.BlitFullscreenTriangle(context.source, currentRT, sheet, (int)Pass.Downsample);


        var sgx = settings.Mode.value == Mode.SgxGaussian;

        // The SgxGaussian passes sit two slots after the standard ones, so that mode uses passes 3
        // and 4 instead of 1 and 2, while pass 0 is shared by both modes.
        var passOffset = sgx ? 2 : 0;
        var blurPass = (int)Pass.BlurVertical + passOffset;
        var finalBlurPass = (int)Pass.BlurHorizontal + passOffset;

        var buffer = 0;
        for (int i = 0; i < blurIterations; i++)
        {


            // Each later iteration widens the offset by one more unit: with a base offset of 1.5,
            // iteration 0 uses 1.5 and iteration 1 uses 2.5.
            var radiusModifier = ((float)i) ;


            sheet.properties.SetVector("_Parameter", new Vector4(blurSize * invLength + radiusModifier, -blurSize * invLength - radiusModifier, 0f, 0f));

            // Vertical blur
            var rt2 = Shader.PropertyToID("_BlurPostProcessEffect" + (buffer++));
            // Each blur pass writes to a new temporary target and frees the one it read, so source
            // and destination never coincide and currentRT always holds the latest result.
            cmd.GetTemporaryRT(rt2, width, height, 0, FilterMode.Bilinear);
            cmd.BlitFullscreenTriangle(currentRT, rt2, sheet, blurPass);
            cmd.ReleaseTemporaryRT(currentRT);
            currentRT = rt2;


            // Horizontal blur
            rt2 = Shader.PropertyToID("_BlurPostProcessEffect" + (buffer++));
            cmd.GetTemporaryRT(rt2, width, height, 0, FilterMode.Bilinear);
            cmd.BlitFullscreenTriangle(currentRT, rt2, sheet, finalBlurPass);
            cmd.ReleaseTemporaryRT(currentRT);
            currentRT = rt2;

        }

        // currentRT is still allocated here and is freed only after this final copy.
        cmd.Blit(currentRT, context.destination);

        cmd.ReleaseTemporaryRT(currentRT);



        cmd.EndSample("DPBlur");
    }
}
