// Stand-in for Unity's engine (UnityEngine): renderers, animator, particles, trails and rigidbodies (values kept, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingOrder;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public Material sharedMaterial { get => m_Material; set => m_Material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        [SerializeField] float m_Time = 5f;

        public float time { get => m_Time; set => m_Time = value; }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public struct AnimatorStateInfo
    {
        readonly string state;

        internal AnimatorStateInfo(string state)
        {
            this.state = state;
        }

        public bool IsName(string name) => state != null && (name == state || name == "Base Layer." + state);
    }

    public class Animator : Behaviour
    {
        [SerializeField] AnimatorUpdateMode m_UpdateMode;
        string state;

        public AnimatorUpdateMode updateMode { set => m_UpdateMode = value; }

        /// <summary>
        /// Only the state name is stored and layer and normalizedTime are ignored, while Unity uses
        /// them to pick the layer and the start time within the state.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);
    }

    public class ParticleSystem : Component
    {
        [SerializeField] bool m_EmissionEnabled = true;

        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled { get => system.m_EmissionEnabled; set => system.m_EmissionEnabled = value; }
        }
    }

    [Serializable]
    public class Gradient { }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static RigidbodyStepper stepper;

        Vector3 m_AngularVelocity;

        public Rigidbody()
        {
            bodies.Add(this);
        }

        public Vector3 angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = value; Wake(); } }

        static void Wake()
        {
            if (stepper == null)
            {
                var go = new GameObject("RigidbodyStepper");
                Object.DontDestroyOnLoad(go);
                stepper = go.AddComponent<RigidbodyStepper>();
            }
        }

        /// <summary>
        /// Each fixed step only turns active bodies by their angular velocity, with no gravity,
        /// linear velocity, drag or collisions applied, unlike Unity's physics.
        /// </summary>
        internal static void Step(float dt)
        {
            bodies.RemoveAll(b => b == null);
            foreach (var b in bodies)
            {
                if (!b.gameObject.activeInHierarchy)
                {
                    continue;
                }
                float speed = b.m_AngularVelocity.magnitude;
                if (speed > 0f)
                {
                    b.transform.rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, b.m_AngularVelocity / speed) * b.transform.rotation;
                }
            }
        }
    }

    internal class RigidbodyStepper : MonoBehaviour
    {
        void FixedUpdate() => Rigidbody.Step(Time.fixedDeltaTime);
    }
}
