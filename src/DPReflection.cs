/*
 * Renders two screen-sized textures each frame, one from registered reflection surfaces and one
 * from registered reflection objects, then runs a fullscreen shader pass over the camera image.
 * DPReflectionManager keeps the two groups in separate lists ordered by RenderOrder. Surface and
 * object components add themselves on enable and remove themselves on disable. The renderer binds
 * and clears each texture before asking the manager for that group's draws, so the call order
 * decides which texture each group lands in. Surface components hide their own renderer in play
 * mode; object components leave theirs visible.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Rendering;

#region PostEffect
[Serializable]
[PostProcess(typeof(DPReflectionRenderer), PostProcessEvent.AfterStack, "DP/Reflection", true)]
public class DPReflection : PostProcessEffectSettings
{
    [Tooltip("Reflection offset")]
    public Vector2Parameter ReflectionOffset = new Vector2Parameter { value = Vector2.zero };

    [Range(0, 1)]
    [Tooltip("Reflection Scale")]
    public FloatParameter ReflectionScale = new FloatParameter { value = 1.0f };
    [Range(0, 4)]
    [Tooltip("The down-scale factor to apply to the generated texture.")]
    public IntParameter DownScaleFactor = new IntParameter { value = 0 };
    [Tooltip("Use bilinear filtering?")]
    public BoolParameter UseBilinearFiltering = new BoolParameter { value = true };

    [Tooltip("Displays the Lighting Effects in debug view.")]
    public BoolParameter DebugView = new BoolParameter { value = false };
}

public class DPReflectionRenderer : PostProcessEffectRenderer<DPReflection>
{
    private int _globalReflectionTexID;
    private int _globalReflectionObjectTexID;
    private Shader _reflectionShader;
    public override DepthTextureMode GetCameraFlags() { return DepthTextureMode.Depth;}

    public override void Init()
    {
        _globalReflectionTexID = Shader.PropertyToID("_globalReflectionTex");
        _globalReflectionObjectTexID = Shader.PropertyToID("_globalReflectionObjectTex");
        _reflectionShader = Shader.Find("Hidden/DP/DPReflection");
        base.Init();
    }

    public override void Render(PostProcessRenderContext context)
    {
        var sheet = context.propertySheets.Get(this._reflectionShader);
        // The Vector2 offset is widened to a Vector4, with z and w set to 0, for SetVector.
        sheet.properties.SetVector("_ReflectionOffset", (Vector4)this.settings.ReflectionOffset);
        sheet.properties.SetFloat("_ReflectionScale", this.settings.ReflectionScale);


        // When DebugView is on, neither texture is allocated or bound, and both groups draw into
        // whatever target the command buffer already has.
        if (!settings.DebugView)
        {
            // The size is shifted by DownScaleFactor, so at 1 a 1280x720 camera gives 640x360. The
            // texture is cleared to transparent black, leaving alpha 0 wherever no surface draws.
            context.command.GetTemporaryRT(_globalReflectionTexID, context.camera.pixelWidth >> settings.DownScaleFactor, context.camera.pixelHeight >> settings.DownScaleFactor, 0, settings.UseBilinearFiltering ? FilterMode.Bilinear : FilterMode.Point, RenderTextureFormat.ARGB32);
            context.command.SetRenderTarget(_globalReflectionTexID);
            context.command.ClearRenderTarget(false, true, Color.clear);
        }
        // Surface draws are queued while the first texture is bound; they have to stay before the
        // second SetRenderTarget, or they would land in the object texture.
        DPReflectionManager.Instance.PopulateSurfacesCommandBuffer(context.command);

        if (!settings.DebugView)
        { 
            // The second texture has the same size and filtering and is bound only after all
            // surface draws are queued.
            context.command.GetTemporaryRT(_globalReflectionObjectTexID, context.camera.pixelWidth >> settings.DownScaleFactor, context.camera.pixelHeight >> settings.DownScaleFactor, 0, settings.UseBilinearFiltering ? FilterMode.Bilinear : FilterMode.Point, RenderTextureFormat.ARGB32);
            context.command.SetRenderTarget(_globalReflectionObjectTexID);
            context.command.ClearRenderTarget(false, true, Color.clear);
        }
        // Object draws go into whichever target is bound at this point: the object texture
        // normally, or the existing target in debug view.
        DPReflectionManager.Instance.PopulateObjectsCommandBuffer(context.command);

        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
#endregion

#region Manager
public class DPReflectionManager
{
    /// <summary>
    /// The two lists are independent, each sorted by RenderOrder through the supplied comparer;
    /// which list a component joins depends on its component type.
    /// </summary>
    private readonly SortedList<int, DPReflectionSurfaceEffect> _reflectionSurfacesEffects = new SortedList<int, DPReflectionSurfaceEffect>(new DuplicateKeyComparer<int>());
    private readonly SortedList<int, DPReflectionObjectEffect> _reflectionObjectEffects = new SortedList<int, DPReflectionObjectEffect>(new DuplicateKeyComparer<int>());
    private static DPReflectionManager _instance;

    public static DPReflectionManager Instance 
    {
        get 
        { 
            if (_instance == null) _instance = new DPReflectionManager();
            return _instance; 
        } 
    }

    public void RegisterReflectionSurface(DPReflectionSurfaceEffect reflectionEffect)
    {
        _reflectionSurfacesEffects.Add(reflectionEffect.RenderOrder, reflectionEffect);
    }

    public void DeregisterReflectionSurface(DPReflectionSurfaceEffect reflectionEffect)
    {
        // Looks the entry up by component reference rather than by its RenderOrder key.
        _reflectionSurfacesEffects.RemoveAt(_reflectionSurfacesEffects.IndexOfValue(reflectionEffect));
    }

    public void RegisterReflectionObject(DPReflectionObjectEffect reflectionEffect)
    {
        _reflectionObjectEffects.Add(reflectionEffect.RenderOrder, reflectionEffect);
    }

    public void DeregisterReflectionObject(DPReflectionObjectEffect reflectionEffect)
    {
        _reflectionObjectEffects.RemoveAt(_reflectionObjectEffects.IndexOfValue(reflectionEffect));
    }

    public void PopulateSurfacesCommandBuffer(CommandBuffer commandBuffer)
    {
        // Each surface is drawn with the material captured when it registered, in ascending
        // RenderOrder.
        foreach (var reflection in _reflectionSurfacesEffects)
            commandBuffer.DrawRenderer(reflection.Value.Renderer, reflection.Value.Material);
    }

    public void PopulateObjectsCommandBuffer(CommandBuffer commandBuffer)
    {
        foreach (var reflection in _reflectionObjectEffects)
            commandBuffer.DrawRenderer(reflection.Value.Renderer, reflection.Value.Material);
    }
}                      

// render the suface reflection
[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class DPReflectionSurfaceEffect : MonoBehaviour
{
    public Renderer Renderer { get; private set; }
    public Material Material { get; private set; }
    public int RenderOrder = 0;

    private void OnEnable()
    {
        Renderer = GetComponent<Renderer>();
        // In play mode the surface is hidden, so it shows only through the reflection texture; in
        // edit mode it stays drawn normally.
        if (Application.isPlaying == true)
        {
            Renderer.enabled = false;
        }
        else
        {
            Renderer.enabled = true;
        }        
        // The material is captured once here, so swapping the renderer's material later does not
        // change what the manager draws until the component is re-enabled.
        Material = Renderer.sharedMaterial;
        DPReflectionManager.Instance.RegisterReflectionSurface(this);
    }

    private void OnDisable()
    {
        DPReflectionManager.Instance.DeregisterReflectionSurface(this);
        // Drawn normally again while the effect is off.
        Renderer.enabled = true;
    }
}

// render the object reflection
[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class DPReflectionObjectEffect : MonoBehaviour
{
    public Renderer Renderer { get; private set; }
    public Material Material { get; private set; }
    public int RenderOrder = 0;

    private void OnEnable()
    {
        Renderer = GetComponent<Renderer>();
        // This component never disables the object's renderer, so the object is drawn normally and
        // again into the object texture.
        Material = Renderer.sharedMaterial;
        DPReflectionManager.Instance.RegisterReflectionObject(this);
    }

    private void OnDisable()
    {
        // Only deregisters; the renderer's enabled state is never touched by this component.
        DPReflectionManager.Instance.DeregisterReflectionObject(this);
    }
}
#endregion
