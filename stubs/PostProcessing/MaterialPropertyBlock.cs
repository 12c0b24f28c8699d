// Stand-in for Unity's engine (UnityEngine): MaterialPropertyBlock (keeps every value set) and DepthTextureMode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public void Clear() => m_Values.Clear();

        public void SetFloat(string name, float value) => m_Values[name] = value;

        public void SetInt(string name, int value) => m_Values[name] = (float)value;

        public void SetVector(string name, Vector4 value) => m_Values[name] = value;

        public void SetColor(string name, Color value) => m_Values[name] = value;

        public void SetTexture(string name, Texture value) => m_Values[name] = value;

        public void SetVectorArray(string name, List<Vector4> values) => m_Values[name] = values.ToArray();

        public float GetFloat(string name) => Get<float>(name);

        public int GetInt(string name) => (int)Get<float>(name);

        public Vector4 GetVector(string name) => Get<Vector4>(name);

        public Color GetColor(string name) => Get<Color>(name);

        public Texture GetTexture(string name) => Get<Texture>(name);

        public Vector4[] GetVectorArray(string name) => Get<Vector4[]>(name);

        /// <summary>
        /// A value set by SetColor and read by GetVector, or the reverse, gives the default here,
        /// while Unity keeps colours and vectors in one vector slot.
        /// </summary>
        T Get<T>(string name)
        {
            return m_Values.TryGetValue(name, out var v) && v is T t ? t : default(T);
        }
    }
}
