// Stand-in for Unity's engine (UnityEngine): the camera with real orthographic screen math (draws nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> cameras = new List<Camera>();
        /// <summary>
        /// Every camera reports this fixed size as its pixel size, while Unity's pixelWidth and
        /// pixelHeight follow the real screen and the camera's viewport rect.
        /// </summary>
        internal static int screenWidth = 1280, screenHeight = 720;

        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        const float NearClipPlane = 0.3f;
        float m_Aspect = -1f;

        public Camera()
        {
            cameras.Add(this);
        }

        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c == null);
                return cameras.Find(c => c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
            }
        }

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public int pixelWidth => screenWidth;
        public int pixelHeight => screenHeight;
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)screenWidth / screenHeight; set => m_Aspect = value; }

        /// <summary>
        /// Both conversions use orthographic math even when orthographic is false, while Unity uses
        /// a perspective projection for a perspective camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = m_OrthographicSize;
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * h * aspect, (position.y / pixelHeight * 2f - 1f) * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = m_OrthographicSize;
            return new Vector3((local.x / (h * aspect) + 1f) * 0.5f * pixelWidth, (local.y / h + 1f) * 0.5f * pixelHeight, local.z);
        }

        internal bool Sees(Vector3 position)
        {
            Vector3 p = WorldToScreenPoint(position);
            return p.x >= 0f && p.x <= pixelWidth && p.y >= 0f && p.y <= pixelHeight;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, NearClipPlane));
            Vector3 direction = transform.rotation * Vector3.forward;
            return new Ray(origin, direction);
        }
    }

    internal static class AssetsState
    {
        internal static void HostReset()
        {
            Camera.cameras.Clear();
            BoxCollider2D.boxes.Clear();
            Rigidbody.bodies.Clear();
            Rigidbody.stepper = null;
            GUILayout.lastLabel = null;
            Gizmos.color = Color.white;
        }
    }
}
