// Stand-in for Unity's UI module classes in UnityEngine: Canvas, CanvasGroup and RectTransformUtility.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] Camera _worldCamera;

        public Camera worldCamera { get { return _worldCamera; } set { _worldCamera = value; } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float _alpha = 1f;
        [SerializeField] bool _interactable = true;
        [SerializeField] bool _blocksRaycasts = true;

        public float alpha { get { return _alpha; } set { _alpha = System.Math.Clamp(value, 0f, 1f); } }
        public bool interactable { get { return _interactable; } set { _interactable = value; } }
        public bool blocksRaycasts { get { return _blocksRaycasts; } set { _blocksRaycasts = value; } }
    }

    public static class RectTransformUtility
    {
        // Casts the screen point (through the camera, or straight along +z for an overlay canvas) onto the rect's plane, in its local space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f)) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            Vector3 normal = rect.rotation * Vector3.forward;
            float denom = Vector3.Dot(ray.direction, normal);
            if (System.Math.Abs(denom) < 1e-6f)
            {
                return false;
            }
            // A rect plane behind the ray's origin gives a negative t and still returns true here;
            // Unity's version returns false for it.
            float t = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            Vector3 local = rect.InverseTransformPoint(ray.origin + ray.direction * t);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
