/*
 * Collects renderers that should distort the image behind them and lets a command buffer draw them
 * in a chosen order. Each DPDistortionEffect hides its own renderer when enabled and registers
 * with the shared DPDistortionManager, which keeps the effects sorted by RenderOrder.
 * PopulateCommandBuffer then records one draw per effect with that renderer's shared material. The
 * DPDistortion settings expose magnitude, down-scale, filtering and a debug view for the
 * post-process renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

/// Post-processing parameters controlling distortion
[Serializable]
[PostProcess(typeof(DPDistortionRenderer), PostProcessEvent.BeforeStack, "DP/Distortion", true)]
public class DPDistortion : PostProcessEffectSettings
{
    [Range(0f, .5f), Tooltip("The magnitude in texels of distortion fx.")]
    public FloatParameter Magnitude = new FloatParameter { value = 0.1f };

    [Range(0, 4), Tooltip("The down-scale factor to apply to the generated texture.")]
    public IntParameter DownScaleFactor = new IntParameter { value = 0 };

    [Tooltip("Use bilinear filtering?")]
    public BoolParameter UseBilinearFiltering = new BoolParameter { value = true };

    [Tooltip("Displays the Distortion Effects in debug view.")]
    public BoolParameter DebugView = new BoolParameter { value = false };
}

/// Attach to any renderer that should distort the imagery behind it
[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class DPDistortionEffect : MonoBehaviour
{
    public int RenderOrder;
    public Renderer Renderer { get; private set; }
    public Material Material { get; private set; }

    private void OnEnable()
    {
        Renderer = GetComponent<Renderer>();
        // Hiding the renderer keeps it out of the normal scene draw, so it is seen only through
        // the distortion command buffer.
        Renderer.enabled = false;
        Material = Renderer.sharedMaterial;

        DPDistortionManager.Instance.Register(this);
    }

    private void OnDisable()
    {
        DPDistortionManager.Instance.Deregister(this);
        // Drawn normally again while the effect is off.
        Renderer.enabled = true;
    }
}

/// Handles registration and execution order of DP distortion effects
public class DPDistortionManager
{
    private static DPDistortionManager _instance;

    public static DPDistortionManager Instance
    {
        get { return _instance = _instance ?? new DPDistortionManager(); }
    }

    private readonly SortedList<int, DPDistortionEffect> _distortionEffects = new SortedList<int, DPDistortionEffect>(new DuplicateKeyComparer<int>());

    public void Register(DPDistortionEffect distortionEffect)
    {
        // RenderOrder is read only here. Changing it while the component is enabled leaves the
        // effect at its old position until it is disabled and enabled again.
        _distortionEffects.Add(distortionEffect.RenderOrder, distortionEffect);
    }

    public void Deregister(DPDistortionEffect distortionEffect)
    {
        _distortionEffects.RemoveAt(_distortionEffects.IndexOfValue(distortionEffect));
    }

    public void PopulateCommandBuffer(CommandBuffer commandBuffer)
    {
        foreach (KeyValuePair<int, DPDistortionEffect> kvp in _distortionEffects)
        {
            commandBuffer.DrawRenderer(kvp.Value.Renderer, kvp.Value.Material);
        }

    }
}
