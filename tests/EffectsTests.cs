/*
 * Tests that each post-processing effect setting, run through a quick volume for one frame, pushes
 * its values into its shader property sheet and records the expected commands. The helpers build a
 * main camera, enabled settings assets, and scene effect objects whose renderers get drawn by the
 * matching effect. Each assert reads the last recorded context of a setting's renderer from the
 * volume's Renderers map. After any settings change, Frames must run before reading, because the
 * commands and properties reflect only the last rendered frame.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

public class EffectsTests : WorldTest
{
    const string Dest = "_PostProcessDestination";
    /// <summary>
    /// Most effects end with this full-screen pass from the camera target into the destination
    /// using pass 0, as the loop in the first test asserts.
    /// </summary>
    const string Blit0 = "BlitFullscreenTriangle CameraTarget -> " + Dest + " pass 0";

    public EffectsTests()
    {
        Make<Camera>("Cam").gameObject.tag = "MainCamera";
    }

    /// <summary>
    /// Each asset starts enabled while every other parameter keeps its default, and later asserts
    /// rely on those defaults, such as Saturation 0.5 and Displacement 0.1.
    /// </summary>
    static T S<T>() where T : PostProcessEffectSettings
    {
        var s = ScriptableObject.CreateInstance<T>();
        s.enabled.value = true;
        return s;
    }

    // The effect's RenderOrder is set before it wakes, as in a scene.
    static T Fx<T>(string name, int order) where T : MonoBehaviour
    {
        var go = new GameObject(name);
        go.SetActive(false);
        // The material is named after the object, so draw commands read as "DrawRenderer D1
        // D1Mat".
        go.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = name + "Mat" };
        var fx = go.AddComponent<T>();
        Set(fx, "RenderOrder", order);
        go.SetActive(true);
        return fx;
    }

    /// <summary>
    /// This reads the commands of the renderer's last context, so it only shows what the most
    /// recent frame recorded.
    /// </summary>
    static List<string> Cmds(PostProcessVolume v, PostProcessEffectSettings s) => v.Renderers[s].LastContext.command.Commands;

    /// <summary>
    /// The property sheet is looked up by the shader "Hidden/DP/" plus the given name, for example
    /// "Hidden/DP/DPBlend".
    /// </summary>
    static MaterialPropertyBlock P(PostProcessVolume v, PostProcessEffectSettings s, string shader) =>
        v.Renderers[s].LastContext.propertySheets.Get(Shader.Find("Hidden/DP/" + shader)).properties;

    static DPPaletteSwapColorList List(params Color[] c) => new DPPaletteSwapColorList { Name = "P", colors = c.ToList() };

    // The editor runs OnValidate when the asset is edited.
    static DPPaletteSwapPalette Palette()
    {
        // The base palette has three colours, while the two palettes have one and five colours, so
        // OnValidate must pad one and trim the other.
        var p = ScriptableObject.CreateInstance<DPPaletteSwapPalette>();
        p.BasePalette = List(Color.red, Color.green, Color.blue);
        p.Palettes = new[] { List(Color.white), List(Color.black, Color.black, Color.black, Color.black, Color.black) };
        typeof(DPPaletteSwapPalette).GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(p, null);
        return p;
    }

    /// <summary>
    /// Colours become r,g,b,a vectors to match what GetVectorArray returns.
    /// </summary>
    static Vector4[] V(params Color[] c) => c.Select(x => new Vector4(x.r, x.g, x.b, x.a)).ToArray();

    [Fact]
    public void PostProcessing_EffectsPushSettingsAndRecordPasses()
    {
        // D2 is created before D1 but has a higher order, so the expected draw order D1 then D2
        // shows sorting by RenderOrder rather than by creation.
        var d2 = Fx<DPDistortionEffect>("D2", 2);
        var d1 = Fx<DPDistortionEffect>("D1", 1);
        Fx<DPMetalBallEffect>("Blob", 0);
        var water = Fx<DPReflectionSurfaceEffect>("Water", 0);
        var hero = Fx<DPReflectionObjectEffect>("Hero", 0);
        var blur = S<DPBlur>();
        var blend = S<DPBlend>(); blend.BlendMix.value = 0.25f; blend.InvertBlend.value = true;
        var color = S<DPColorOp>(); color.Hue.value = 0.3f; color.UseMask.value = true;
        var dist = S<DPDistortion>(); dist.Magnitude.value = 0.2f; dist.DownScaleFactor.value = 1;
        var paint = S<DPPainting>(); paint.Radius.value = 4;
        var pal = S<DPPaletteSwap>(); pal.PaletteFile.value = Palette(); pal.PaletteIndex.value = 1;
        var scan = S<DPScanline>(); scan.MaskSize.value = 90;
        var trans = S<DPTransition>(); trans.Fade.value = 0.5f; trans.Color.value = Color.red;
        var meta = S<DPMetaBall>(); meta.Cutoff.value = 0.4f;
        var refl = S<DPReflection>(); refl.ReflectionOffset.value = new Vector2(1, 2);
        var vol = PostProcessManager.instance.QuickVolume(0, 100, blur, blend, color, dist, paint, pal, scan, trans, meta, refl);
        Frames(1);

        // All ten settings get a renderer here because the palette index is 1; the last test shows
        // that index 0 gets none.
        Assert.Equal(10, vol.Renderers.Count);
        foreach (var s in new PostProcessEffectSettings[] { blend, color, dist, paint, pal, scan, trans, meta, refl })
            Assert.Equal(Blit0, Cmds(vol, s).Last());
        // The last three blur commands are this blit, a release and EndSample, so index ^3 picks
        // the blit.
        Assert.Equal("Blit _BlurPostProcessEffect1 -> " + Dest, Cmds(vol, blur)[^3]);
        Assert.Equal((0.25f, 1f, 0f), (P(vol, blend, "DPBlend").GetFloat("_BlendMix"), P(vol, blend, "DPBlend").GetFloat("_InvertBlend"), P(vol, blend, "DPBlend").GetFloat("_UseMask")));
        var c = P(vol, color, "DPColorOp");
        Assert.Equal((0.3f, 0.5f, 1f), (c.GetFloat("_Hue"), c.GetFloat("_Saturation"), c.GetFloat("_UseMask")));
        Assert.Equal(0.2f, P(vol, dist, "DPDistortion").GetFloat("_Magnitude"));
        Assert.Equal((4, 1, 180), (P(vol, paint, "DPPainting").GetInt("_Radius"), P(vol, paint, "DPPainting").GetInt("_RadiusScale"), P(vol, paint, "DPPainting").GetInt("_ReferenceScreenHeight")));
        // Index 1 selects the single-white list, padded with default colours to the base length of
        // three.
        Assert.Equal(V(Color.white, default, default), P(vol, pal, "DPPaletteSwap").GetVectorArray("_NewPalette"));
        var sc = P(vol, scan, "DPScanline");
        Assert.Equal((90f, 0.1f), (sc.GetFloat("_MaskSize"), sc.GetFloat("_Displacement")));
        var lines = (Texture2D)sc.GetTexture("_ScanLineTex");
        // In column 1, row 0 is white and row 1 is black.
        Assert.Equal((Color.white, Color.black), (lines.GetPixel(1, 0), lines.GetPixel(1, 1)));
        var tr = P(vol, trans, "DPTransition");
        Assert.Equal((Color.red, 0.5f), (tr.GetColor("_Color"), tr.GetFloat("_Fade")));
        Assert.Equal(0.4f, P(vol, meta, "DPMetaBall").GetFloat("_Cutoff"));
        Assert.Equal(new Vector4(1, 2, 0, 0), P(vol, refl, "DPReflection").GetVector("_ReflectionOffset"));

        // registered renderers are drawn into their targets in render order
        Assert.Equal(new[] { "GetTemporaryRT _GlobalDistortionTex 640x360 Bilinear ARGB32", "SetRenderTarget _GlobalDistortionTex",
            "ClearRenderTarget False True RGBA(0.000, 0.000, 0.000, 0.000)", "DrawRenderer D1 D1Mat", "DrawRenderer D2 D2Mat", Blit0 }, Cmds(vol, dist));
        Assert.Contains("DrawRenderer Blob BlobMat", Cmds(vol, meta));
        var r = Cmds(vol, refl);
        Assert.Equal(new[] { "SetRenderTarget _globalReflectionTex", "DrawRenderer Water WaterMat", "SetRenderTarget _globalReflectionObjectTex", "DrawRenderer Hero HeroMat" },
            r.Where(x => x.StartsWith("SetRender") || x.StartsWith("Draw")));
        // Per this assert, after registration the distortion and surface objects have their own
        // renderers disabled, while the reflection object's renderer stays on.
        Assert.Equal((false, false, true), (d1.GetComponent<Renderer>().enabled, water.GetComponent<Renderer>().enabled, hero.GetComponent<Renderer>().enabled));
        // Disabling the effect component drops its renderer from the next frame's draw list.
        d1.enabled = false;
        Frames(1);
        Assert.Equal(new[] { "DrawRenderer D2 D2Mat" }, Cmds(vol, dist).Where(x => x.StartsWith("Draw")));
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void Blur_OffsetsTargetsAndPassesForBothModes()
    {
        var blur = S<DPBlur>();
        blur.BlurIterations.value = 2;
        var vol = PostProcessManager.instance.QuickVolume(0, 100, blur);
        // Each mode uses its own pair of blur passes: 1 and 2 for standard, 3 and 4 for SGX.
        foreach (var (mode, p1, p2) in new[] { (DPBlurRenderer.Mode.StandardGaussian, 1, 2), (DPBlurRenderer.Mode.SgxGaussian, 3, 4) })
        {
            blur.Mode.value = mode;
            Frames(1);
            const string B = "_BlurPostProcessEffect";
            string rt = "GetTemporaryRT {0} 640x360 Bilinear Default", bl = "BlitFullscreenTriangle {0} -> {1} pass {2}", rel = "ReleaseTemporaryRT {0}";
            var expected = new List<string> { "BeginSample DPBlur", string.Format(rt, B), string.Format(bl, "CameraTarget", B, 0) };
            string src = B;
            // Two iterations give four blits that alternate passes. With the standard mode this
            // runs B to B0 with pass 1, B0 to B1 with pass 2, B1 to B2 with pass 1 and B2 to B3
            // with pass 2, and each step releases its source.
            for (int i = 0; i < 4; i++)
            {
                expected.Add(string.Format(rt, B + i));
                expected.Add(string.Format(bl, src, B + i, i % 2 == 0 ? p1 : p2));
                expected.Add(string.Format(rel, src));
                src = B + i;
            }
            // After the loop src is B3, which is blitted to the destination and then released.
            expected.AddRange(new[] { "Blit " + src + " -> " + Dest, string.Format(rel, src), "EndSample DPBlur" });
            Assert.Equal(expected, Cmds(vol, blur));
            // The parameter vector is the same in both modes.
            Assert.Equal(new Vector4(2.5f, -2.5f, 0, 0), P(vol, blur, "DPBlur").GetVector("_Parameter"));
        }
    }

    [Fact]
    public void PaletteSwap_PadsPalettesFallsBackAndSkipsIndexZero()
    {
        var palette = Palette();
        Assert.Equal("BasePalette", palette.BasePalette.Name);
        // Padding fills missing entries with default colours, up to the base palette's three.
        Assert.Equal(new[] { Color.white, default, default }, palette.Palettes[0].colors);
        Assert.Equal(3, palette.Palettes[1].colors.Count);
        Assert.Equal(V(Color.black, Color.black, Color.black), palette.Palettes[1].colorAsFloats);

        var pal = S<DPPaletteSwap>();
        pal.PaletteFile.value = palette;
        var vol = PostProcessManager.instance.QuickVolume(0, 100, pal);
        Frames(1);
        // Index 0 means no swap, so no renderer is created for this setting.
        Assert.False(vol.Renderers.ContainsKey(pal));
        // Index 2 is the trimmed black palette. Index 3 is past the two palettes, so the effect
        // falls back to the base colours.
        foreach (var (index, expected) in new[] { (2, V(Color.black, Color.black, Color.black)), (3, V(Color.red, Color.green, Color.blue)) })
        {
            pal.PaletteIndex.value = index;
            Frames(1);
            var props = P(vol, pal, "DPPaletteSwap");
            Assert.Equal(expected, props.GetVectorArray("_NewPalette"));
            // The original palette is always the base palette, whatever the index.
            Assert.Equal(V(Color.red, Color.green, Color.blue), props.GetVectorArray("_OriginalPalette"));
        }
    }
}
