// Stand-in for Cinemachine: virtual camera following its target, lens, framing transposer and impulse sources (kept, not shaken).
using UnityEngine;

namespace Cinemachine
{
    [System.Serializable]
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow;
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 10f };

        // Plays the brain's part: the view follows the target on x/y and takes the lens size.
        void LateUpdate()
        {
            if (Follow != null)
            {
                Vector3 f = Follow.position;
                transform.position = new Vector3(f.x, f.y, transform.position.z);
            }
            Camera cam = GetComponent<Camera>();
            if (cam == null)
            {
                cam = Camera.main;
                if (cam == null)
                {
                    return;
                }
                Vector3 p = transform.position;
                cam.transform.position = new Vector3(p.x, p.y, cam.transform.position.z);
            }
            cam.orthographicSize = m_Lens.OrthographicSize;
        }
    }

    public class CinemachineFramingTransposer : MonoBehaviour
    {
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public Vector3 LastImpulse;
        public int ImpulseCount;

        public void GenerateImpulse()
        {
            GenerateImpulse(Vector3.down);
        }

        public void GenerateImpulse(Vector3 velocity)
        {
            LastImpulse = velocity;
            ImpulseCount++;
            Debug.Log("Cinemachine impulse from " + name + ": " + velocity);
        }
    }
}
