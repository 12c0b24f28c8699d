// Stand-in for Unity's engine (UnityEngine): shaders, materials and meshes (values kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> names = new List<string>();

        /// <summary>
        /// Any name gives a shader, which is made and cached the first time it is asked for, while
        /// Unity's Shader.Find returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var shader))
            {
                shaders[name] = shader = new Shader { name = name };
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id))
            {
                ids[name] = id = names.Count + 1;
                names.Add(name);
            }
            return id;
        }

        internal static string NameOfID(int id) => id > 0 && id <= names.Count ? names[id - 1] : null;
    }

    public class Material : Object
    {
        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];
        Color[] m_Colors = new Color[0];

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set => m_Vertices = (Vector3[])value.Clone();
        }

        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set
            {
                if (value.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                foreach (int i in value)
                {
                    if (i < 0 || i >= m_Vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                }
                m_Triangles = (int[])value.Clone();
            }
        }

        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set
            {
                if (value.Length != 0 && value.Length != m_Vertices.Length)
                {
                    Debug.LogError("Mesh.colors is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                    return;
                }
                m_Colors = (Color[])value.Clone();
            }
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            m_Colors = new Color[0];
        }
    }
}
