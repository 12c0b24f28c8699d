/*
 * Draws every registered metaball renderer into a screen-sized temporary texture, then runs a
 * fullscreen shader pass over the camera image. DPMetaBall holds the tunable values. Each frame
 * its renderer copies those values onto the shader, binds and clears the texture, and asks the
 * shared DPMetalBallManager to queue the draws. DPMetalBallEffect components hide their own
 * renderer on enable and register with the manager, which keeps them ordered by RenderOrder, so
 * they appear only through this effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

#region PostEffect
[Serializable]
[PostProcess(typeof(DPMetalBallRenderer), PostProcessEvent.AfterStack, "DP/MetaBall", true)]
public class DPMetaBall : PostProcessEffectSettings
{
    [Range(0, 1)]
    [Tooltip("Cutoff")]
    public FloatParameter Cutoff = new FloatParameter {value=0.3f};
    [Range(0, 1)]
    [Tooltip("Transparency")]
    public FloatParameter Transparency = new FloatParameter {value=0.8f};
    [Range(0, 1)]
    [Tooltip("Min Opacity")]
    public FloatParameter MinOpacity = new FloatParameter {value=0.35f};
    [Tooltip("Hightlight Color")]
    public ColorParameter HightlightColor = new ColorParameter { value = new Color32(0xFF, 0x60, 0x60, 0xFF) };

    [Tooltip("Highlight Position")]
    public Vector4Parameter HighlightPosition = new Vector4Parameter { value = new Vector4(0.55f, 0.83f, 0f, 0f) };
    [Range(0, 1)]
    [Tooltip("Highlight Strength")]
    public FloatParameter HighlightStrength = new FloatParameter {value=0.22f};
    [Range(0, 1)]
    [Tooltip("Highlight Factor")]
    public FloatParameter HightlightFactor = new FloatParameter {value=0.18f};
    [Range(0, 1)]
    [Tooltip("Highlight Factor")]
    public FloatParameter HighlightSize = new FloatParameter {value=0.7f};
    [Range(0, 0.50f)]
    [Tooltip("Distortion Strength")]
    public FloatParameter DistortionStrength = new FloatParameter {value=0.05f};
    [Range(0, 4)]
    [Tooltip("The down-scale factor to apply to the generated texture.")]
    public IntParameter DownScaleFactor = new IntParameter { value = 0 };
    [Tooltip("Use bilinear filtering?")]
    public BoolParameter UseBilinearFiltering = new BoolParameter { value = true };

    [Tooltip("Displays the Lighting Effects in debug view.")]
    public BoolParameter DebugView = new BoolParameter { value = false };
}

public class DPMetalBallRenderer : PostProcessEffectRenderer<DPMetaBall>
{
    private int _globalMetaballTexID;
    private Shader _metalballShader;
    public override DepthTextureMode GetCameraFlags() { return DepthTextureMode.Depth; }

    public override void Init()
    {
        // Cached once so that each frame's GetTemporaryRT and SetRenderTarget use the integer ID
        // rather than the string.
        _globalMetaballTexID = Shader.PropertyToID("_GlobalMetaballTex");
        _metalballShader = Shader.Find("Hidden/DP/DPMetaBall");
        base.Init();
    }

    public override void Render(PostProcessRenderContext context)
    {
        // Every frame the settings are copied onto the property sheet for the shader found in
        // Init; each parameter object converts implicitly to its plain value.
        var sheet = context.propertySheets.Get(this._metalballShader);
        sheet.properties.SetFloat("_Cutoff", this.settings.Cutoff);
        sheet.properties.SetFloat("_Transparency", this.settings.Transparency);
        sheet.properties.SetFloat("_MinOpacity", this.settings.MinOpacity);
        sheet.properties.SetColor("_HightlightColor", this.settings.HightlightColor);
        sheet.properties.SetVector("_HighlightPosition", this.settings.HighlightPosition);
        sheet.properties.SetFloat("_HighlightStrength", this.settings.HighlightStrength);
        sheet.properties.SetFloat("_HightlightFactor", this.settings.HightlightFactor);
        sheet.properties.SetFloat("_HighlightSize", this.settings.HighlightSize);
        sheet.properties.SetFloat("_DistortionStrength", this.settings.DistortionStrength);
        
        // With DebugView on, no texture is allocated or bound, so the manager's draws land on
        // whatever target the command buffer already has set.
        if (!settings.DebugView)
        {
            // Allocating under the global ID also exposes the texture to shaders by that name; no
            // depth buffer is requested, and the size follows DownScaleFactor.
            context.command.GetTemporaryRT(_globalMetaballTexID, context.camera.pixelWidth >> settings.DownScaleFactor, context.camera.pixelHeight >> settings.DownScaleFactor, 0, settings.UseBilinearFiltering ? FilterMode.Bilinear : FilterMode.Point, RenderTextureFormat.ARGB32);
            context.command.SetRenderTarget(_globalMetaballTexID);
            // Clears color only, not depth, to the fixed color shown, so pixels that no metaball
            // covers keep that value.
            context.command.ClearRenderTarget(false, true, new Color(0.5f, 0.5f, 0f, 1f));
        }
        // Queues the draws in ascending RenderOrder into the bound target; this call has to come
        // after the target setup and before the blit.
        DPMetalBallManager.Instance.PopulateCommandBuffer(context.command);
        // Pass 0 of the sheet's shader renders source into destination with a single fullscreen
        // triangle.
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
#endregion

#region Effect
/// <summary>
/// Runs in edit mode as well, so the renderer is hidden and registered in the editor as well as in
/// play.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class DPMetalBallEffect : MonoBehaviour
{
    public Renderer Renderer { get; private set; }
    public Material Material { get; private set; }
    public int RenderOrder = 0;

    private void OnEnable()
    {
        Renderer = GetComponent<Renderer>();
        // Hidden from the normal camera pass, so the object shows only where the manager draws it
        // with Material.
        Renderer.enabled = false;
        // sharedMaterial is the material asset itself, not a per-renderer copy, and it is captured
        // only once here.
        Material = Renderer.sharedMaterial;
        // RenderOrder is read only at this point; changing it while the component is enabled does
        // not move the entry until the component is disabled and enabled again.
        DPMetalBallManager.Instance.Register(this);
    }

    private void OnDisable()
    {
        DPMetalBallManager.Instance.Deregister(this);
        // Drawn normally again while the effect is off.
        Renderer.enabled = true;
    }
}
#endregion

#region Manager
public class DPMetalBallManager
{
    /// <summary>
    /// Entries are kept sorted by RenderOrder key through the given comparer, so enumeration yields
    /// them in key order.
    /// </summary>
    private readonly SortedList<int, DPMetalBallEffect> _metalballEffects = new SortedList<int, DPMetalBallEffect>(new DuplicateKeyComparer<int>());
    private static DPMetalBallManager _instance;

    public static DPMetalBallManager Instance
    {
        get
        {
            // Created lazily on first access and then shared by every effect component and the
            // renderer; nothing shown ever resets it.
            if (_instance == null) _instance = new DPMetalBallManager();
            return _instance;
        }
    }

    public void Register(DPMetalBallEffect metalballEffect)
    {
        _metalballEffects.Add(metalballEffect.RenderOrder, metalballEffect);
    }

    public void Deregister(DPMetalBallEffect metalballEffect)
    {
        // Looks the entry up by component reference rather than by its RenderOrder key.
        _metalballEffects.RemoveAt(_metalballEffects.IndexOfValue(metalballEffect));
    }

    public void PopulateCommandBuffer(CommandBuffer commandBuffer)
    {
        foreach (var metalballEffect in _metalballEffects)
            commandBuffer.DrawRenderer(metalballEffect.Value.Renderer, metalballEffect.Value.Material);
    }
}
#endregion
