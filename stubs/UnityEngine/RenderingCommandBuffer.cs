// Stand-in for Unity's engine (UnityEngine.Rendering): a command buffer that records its commands as text (nothing is rendered).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType { PropertyName = -4, RenderTexture = -2, None = 0, CurrentActive = 1, CameraTarget = 2 }

    public struct RenderTargetIdentifier : IEquatable<RenderTargetIdentifier>
    {
        readonly BuiltinRenderTextureType type;
        readonly int nameID;
        readonly Texture texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            this.type = type;
            nameID = -1;
            texture = null;
        }

        public RenderTargetIdentifier(int nameID)
        {
            type = BuiltinRenderTextureType.PropertyName;
            this.nameID = nameID;
            texture = null;
        }

        public RenderTargetIdentifier(string name) : this(Shader.PropertyToID(name)) { }

        public RenderTargetIdentifier(Texture tex)
        {
            type = BuiltinRenderTextureType.RenderTexture;
            nameID = -1;
            texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(string name) => new RenderTargetIdentifier(name);
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);

        public bool Equals(RenderTargetIdentifier other) => type == other.type && nameID == other.nameID && ReferenceEquals(texture, other.texture);
        public override bool Equals(object obj) => obj is RenderTargetIdentifier other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(type, nameID, texture);

        public override string ToString()
        {
            switch (type)
            {
                case BuiltinRenderTextureType.PropertyName:
                    return Shader.NameOfID(nameID) ?? "#" + nameID;
                case BuiltinRenderTextureType.RenderTexture:
                    return ReferenceEquals(texture, null) ? "null" : string.IsNullOrEmpty(texture.name) ? texture.GetType().Name : texture.name;
                default:
                    return type.ToString();
            }
        }
    }

    public class CommandBuffer
    {
        public readonly List<string> Commands = new List<string>();

        public void BeginSample(string name) => Commands.Add("BeginSample " + name);
        public void EndSample(string name) => Commands.Add("EndSample " + name);

        /// <summary>
        /// depthBuffer is left out of the recorded line, so two requests that differ only in depth
        /// bits record the same text, whereas Unity allocates a depth buffer with the requested
        /// bits.
        /// </summary>
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            Commands.Add($"GetTemporaryRT {new RenderTargetIdentifier(nameID)} {width}x{height} {filter} {format}");
        }

        public void ReleaseTemporaryRT(int nameID) => Commands.Add($"ReleaseTemporaryRT {new RenderTargetIdentifier(nameID)}");
        public void SetRenderTarget(RenderTargetIdentifier rt) => Commands.Add($"SetRenderTarget {rt}");

        /// <summary>
        /// depth is not recorded, so the value Unity would clear the depth buffer to leaves no
        /// trace in Commands.
        /// </summary>
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            Commands.Add($"ClearRenderTarget {clearDepth} {clearColor} {backgroundColor}");
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat = null, int pass = -1)
        {
            Commands.Add($"Blit {source} -> {dest}" + (mat == null ? "" : $" {mat.name} {pass}"));
        }

        /// <summary>
        /// submeshIndex and shaderPass are not recorded, so draws of different submeshes or passes
        /// of the same renderer and material give identical lines, whereas Unity draws only the
        /// requested submesh and pass.
        /// </summary>
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1)
        {
            Commands.Add($"DrawRenderer {(renderer == null ? "null" : renderer.name)} {(material == null ? "null" : material.name)}");
        }
    }
}
