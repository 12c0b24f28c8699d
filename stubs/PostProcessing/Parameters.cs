// Stand-in for Unity's Post-processing v2 (UnityEngine.Rendering.PostProcessing): effect parameters.
using System;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum TextureParameterDefault
    {
        None,
        Black,
        White,
        Transparent,
        Lum511
    }

    [Serializable]
    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(ParameterOverride<T> prop)
        {
            return prop.value;
        }
    }

    [Serializable]
    public sealed class IntParameter : ParameterOverride<int> { }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float> { }

    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool> { }

    [Serializable]
    public sealed class ColorParameter : ParameterOverride<Color> { }

    [Serializable]
    public sealed class Vector4Parameter : ParameterOverride<Vector4> { }

    [Serializable]
    public sealed class Vector2Parameter : ParameterOverride<Vector2>
    {
        public static implicit operator Vector4(Vector2Parameter prop)
        {
            return new Vector4(prop.value.x, prop.value.y, 0f, 0f);
        }
    }

    [Serializable]
    public sealed class TextureParameter : ParameterOverride<Texture>
    {
        public TextureParameterDefault defaultState = TextureParameterDefault.Black;
    }
}
