// Stand-in for Unity's engine (UnityEngine): 2D physics queries (ray cast, circle overlap) against axis-aligned box colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;

        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        internal virtual void GetBox(out Vector2 min, out Vector2 max)
        {
            min = max = transform.position;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        internal static readonly List<BoxCollider2D> boxes = new List<BoxCollider2D>();

        [SerializeField] Vector2 m_Size = new Vector2(1f, 1f);

        public BoxCollider2D()
        {
            boxes.Add(this);
        }

        public Vector2 size { get => m_Size; set => m_Size = value; }

        /// <summary>
        /// The box is axis-aligned and built from the world position, the offset and the product of
        /// every local scale up the parents, so rotation is ignored, while in Unity the box turns
        /// with its transform.
        /// </summary>
        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            float sx = 1f, sy = 1f;
            for (Transform t = transform; t != null; t = t.parent)
            {
                sx *= t.localScale.x;
                sy *= t.localScale.y;
            }
            Vector3 p = transform.position;
            float cx = p.x + offset.x * sx, cy = p.y + offset.y * sy;
            float hx = Mathf.Abs(m_Size.x * sx) * 0.5f, hy = Mathf.Abs(m_Size.y * sy) * 0.5f;
            min = new Vector2(cx - hx, cy - hy);
            max = new Vector2(cx + hx, cy + hy);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Only enabled BoxCollider2D objects take part in these queries, while Unity's Physics2D
        /// also sees circle, polygon, edge and other 2D colliders.
        /// </summary>
        static IEnumerable<BoxCollider2D> Boxes(int layerMask)
        {
            boxesCopy.Clear();
            BoxCollider2D.boxes.RemoveAll(b => b == null);
            foreach (var b in BoxCollider2D.boxes)
            {
                if (b.enabled && b.gameObject.activeInHierarchy && (layerMask & (1 << b.gameObject.layer)) != 0)
                {
                    boxesCopy.Add(b);
                }
            }
            return boxesCopy;
        }

        static readonly List<BoxCollider2D> boxesCopy = new List<BoxCollider2D>();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var best = new RaycastHit2D();
            float len = Mathf.Sqrt(direction.x * direction.x + direction.y * direction.y);
            if (len == 0f)
            {
                return best;
            }
            float dx = direction.x / len, dy = direction.y / len;
            float bestT = float.PositiveInfinity;
            foreach (var box in Boxes(layerMask))
            {
                box.GetBox(out var min, out var max);
                float tmin = 0f, tmax = distance;
                if (!Slab(origin.x, dx, min.x, max.x, ref tmin, ref tmax)
                    || !Slab(origin.y, dy, min.y, max.y, ref tmin, ref tmax)
                    || tmin >= bestT)
                {
                    continue;
                }
                bestT = tmin;
                best = new RaycastHit2D
                {
                    collider = box,
                    point = new Vector2(origin.x + dx * tmin, origin.y + dy * tmin),
                    distance = tmin,
                };
            }
            return best;
        }

        static bool Slab(float o, float d, float min, float max, ref float tmin, ref float tmax)
        {
            if (Mathf.Abs(d) < 1e-8f)
            {
                return o >= min && o <= max;
            }
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2)
            {
                (t1, t2) = (t2, t1);
            }
            tmin = Mathf.Max(tmin, t1);
            tmax = Mathf.Min(tmax, t2);
            return tmin <= tmax;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            var hits = new List<Collider2D>();
            foreach (var box in Boxes(layerMask))
            {
                box.GetBox(out var min, out var max);
                float cx = Mathf.Clamp(point.x, min.x, max.x) - point.x, cy = Mathf.Clamp(point.y, min.y, max.y) - point.y;
                if (cx * cx + cy * cy <= radius * radius)
                {
                    hits.Add(box);
                }
            }
            return hits.ToArray();
        }
    }
}
