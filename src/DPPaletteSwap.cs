/*
 * Swaps palettes in the camera image with one fullscreen shader pass. A DPPaletteSwapPalette asset
 * holds a base color list and numbered alternatives. Its OnValidate keeps each alternative the
 * same length as the base and refreshes the Vector4 copies the shader needs. Each frame the
 * renderer sends the base list as _OriginalPalette and the list chosen by PaletteIndex as
 * _NewPalette.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

#region PostEffect
[Serializable]
[PostProcess(typeof(DPPaletteSwapRenderer), PostProcessEvent.AfterStack, "DP/Palette Swap", true)]
public class DPPaletteSwap : PostProcessEffectSettings
{
    [Tooltip("Palette Texture")]
    public DPPaletteSwapPaletteParameter PaletteFile = new DPPaletteSwapPaletteParameter();
    [Range(0, 4)]
    [Tooltip("The Palette Index.")]
    public IntParameter PaletteIndex = new IntParameter { value = 0 };
    [Tooltip("Use the Mask")]
    public BoolParameter UseMask = new BoolParameter { value = false };

    /// <summary>
    /// Returning false when PaletteIndex is 0 makes the stack skip the effect, so Render runs only
    /// for index 1 and up.
    /// </summary>
    public override bool IsEnabledAndSupported(PostProcessRenderContext context)
    {
        return enabled.value && PaletteIndex.value > 0;
    }
}

public class DPPaletteSwapRenderer : PostProcessEffectRenderer<DPPaletteSwap>
{
    private Shader _paletteSwapShader;
    public override DepthTextureMode GetCameraFlags() { return DepthTextureMode.Depth; }

    public override void Init()
    {
        _paletteSwapShader = Shader.Find("Hidden/DP/DPPaletteSwap");
        base.Init();
    }

    public override void Render(PostProcessRenderContext context)
    {
        var sheet = context.propertySheets.Get(this._paletteSwapShader);
        sheet.properties.SetFloat("_UseMask", settings.UseMask ? 1 : 0);
        // Without a palette asset neither array is set, but the blit still runs.
        if (this.settings.PaletteFile != null && this.settings.PaletteFile.value != null)
        {
            sheet.properties.SetVectorArray("_OriginalPalette", this.settings.PaletteFile.value.BasePalette.colorAsFloats);
            if (this.settings.PaletteIndex == 0)
            {
                sheet.properties.SetVectorArray("_NewPalette", this.settings.PaletteFile.value.BasePalette.colorAsFloats);
            }
            else if (this.settings.PaletteIndex <= this.settings.PaletteFile.value.Palettes.Length)
            {
                // The index is 1-based into Palettes: with three palettes, index 2 picks
                // Palettes[1], while index 4 exceeds the length and falls back to the base list
                // below.
                sheet.properties.SetVectorArray("_NewPalette", this.settings.PaletteFile.value.Palettes[this.settings.PaletteIndex - 1].colorAsFloats);
            }
            else
            {
                sheet.properties.SetVectorArray("_NewPalette", this.settings.PaletteFile.value.BasePalette.colorAsFloats);
            }
        }

        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
#endregion

#region Parameter
[Serializable]
public sealed class DPPaletteSwapPaletteParameter: ParameterOverride<DPPaletteSwapPalette> { }

[Serializable]
public class DPPaletteSwapColorList
{
    public string Name;
    public List<Color> colors;
    /// <summary>
    /// Rebuilt from colors by UpdateColorFloatArray because SetVectorArray takes Vector4 values;
    /// editing colors leaves this list stale until that method runs.
    /// </summary>
    [HideInInspector] public List<Vector4> colorAsFloats;

    public void UpdateColorFloatArray()
    {
        colorAsFloats = new List<Vector4>();
        for (int i = 0; i < colors.Count; i++)
        {
            var c = colors[i];
            colorAsFloats.Add(new Vector4(c.r, c.g, c.b, c.a));
        }
    }
}
#endregion

#region PostEffect Palette
[CreateAssetMenu(fileName = "DPPalette", menuName = "DP/PostProcess Palette File", order = 1)]
public class DPPaletteSwapPalette : ScriptableObject
{
    public string PaletteName;
    public DPPaletteSwapColorList BasePalette = new DPPaletteSwapColorList();
    public DPPaletteSwapColorList[] Palettes;

    /// <summary>
    /// Called by the editor when the asset changes. It trims or pads each custom list to the base
    /// count, then rebuilds its floats. For example, with a base of 4 colors, a palette of 6 loses
    /// its last 2, and a palette of 2 gains 2 default colors with every channel at 0.
    /// </summary>
    private void OnValidate()
    {
        // base
        if (this.BasePalette != null)
        {
            this.BasePalette.UpdateColorFloatArray();
            this.BasePalette.Name = "BasePalette";
        }
            
        // custom
        if (this.Palettes != null)
        {
            for(int i = 0; i < this.Palettes.Length; i++)
            {
                if (this.BasePalette != null)
                    this.Resize(this.Palettes[i].colors, this.BasePalette.colors.Count);
                this.Palettes[i].UpdateColorFloatArray();
            }
        }
    }

    /// <summary>
    /// When shrinking it removes the tail; when growing it raises Capacity once and appends sz
    /// minus Count copies of c. Equal sizes leave the list untouched.
    /// </summary>
    public void Resize<T>(List<T> list, int sz, T c)
    {
        int cur = list.Count;
        if (sz < cur)
            list.RemoveRange(sz, cur - sz);
        else if (sz > cur)
        {
            if (sz > list.Capacity)
                list.Capacity = sz;
            list.AddRange(System.Linq.Enumerable.Repeat(c, sz - cur));
        }
    }
    public void Resize<T>(List<T> list, int sz) where T : new()
    {
        // Only one new T() is created per call, so for a class T every padded slot would refer to
        // that same instance.
        Resize(list, sz, new T());
    }
}
#endregion
