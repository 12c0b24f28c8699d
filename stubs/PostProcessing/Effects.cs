// Stand-in for Unity's Post-processing v2 (UnityEngine.Rendering.PostProcessing): effect settings, renderers, render context, property sheets.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent
    {
        BeforeTransparent = 0,
        BeforeStack = 1,
        AfterStack = 2
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
            this.allowInSceneView = allowInSceneView;
        }
    }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { overrideState = true, value = false };

        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context)
        {
            return enabled.value;
        }
    }

    public abstract class PostProcessEffectRenderer
    {
        // Stand-in only: the context of the last Render call, for tests to read.
        public PostProcessRenderContext LastContext { get; internal set; }

        public virtual void Init() { }

        public virtual DepthTextureMode GetCameraFlags()
        {
            return DepthTextureMode.None;
        }

        public virtual void Release() { }

        public abstract void Render(PostProcessRenderContext context);

        internal abstract void SetSettings(PostProcessEffectSettings settings);
    }

    public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        internal override void SetSettings(PostProcessEffectSettings settings)
        {
            this.settings = (T)settings;
        }
    }

    public sealed class PostProcessRenderContext
    {
        public Camera camera;
        public CommandBuffer command;
        public RenderTargetIdentifier source;
        public RenderTargetIdentifier destination;
        public PropertySheetFactory propertySheets;
        public int width;
        public int height;
        public int screenWidth;
        public int screenHeight;
    }

    public sealed class PropertySheet
    {
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();

        internal PropertySheet() { }
    }

    public sealed class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> m_Sheets = new Dictionary<Shader, PropertySheet>();

        public PropertySheet Get(Shader shader)
        {
            if (shader == null)
                throw new ArgumentException("Invalid shader (null)");
            if (!m_Sheets.TryGetValue(shader, out var sheet))
                m_Sheets[shader] = sheet = new PropertySheet();
            return sheet;
        }
    }

    public static class RuntimeUtilities
    {
        /// <summary>
        /// Unlike Unity's version, which draws a fullscreen triangle into the destination with the
        /// sheet's material, this stub only appends a text line naming source, destination, pass
        /// and the clear flag to cmd.Commands, and the sheet is ignored.
        /// </summary>
        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet sheet, int pass, bool clear = false)
        {
            cmd.Commands.Add("BlitFullscreenTriangle " + source + " -> " + destination + " pass " + pass + (clear ? " clear" : ""));
        }

        public static void DestroyVolume(PostProcessVolume volume, bool destroyProfile, bool destroyGameObject = false)
        {
            if (volume == null)
                return;
            if (destroyProfile)
                Object.Destroy(volume.profile);
            Object.Destroy(destroyGameObject ? (Object)volume.gameObject : volume);
        }
    }
}
